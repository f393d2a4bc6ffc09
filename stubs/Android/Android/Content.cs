// Stands in for Android.Content, Android.Content.PM and Android.Content.Res: the context every activity,
// service and application is, intents with their extras, and the configuration the head reads.
using System;
using System.Collections.Generic;
using System.Globalization;
using Android.App;
using Android.Content.Res;

namespace Android.Content
{
    public abstract class Context
    {
        public const string NotificationService = "notification";

        public Resources Resources { get; } = new Resources();

        public object GetSystemService(string name) => name == NotificationService ? NotificationManager.FromContext(this) : null;
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x04000000
    }

    public class Intent
    {
        readonly Dictionary<string, string> extras = new Dictionary<string, string>();

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        /// <summary>The activity the intent starts.</summary>
        public Type Component { get; }

        public ActivityFlags Flags { get; private set; }

        public IReadOnlyDictionary<string, string> Extras => extras;

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            extras[name] = value;
            return this;
        }

        /// <summary>The extra of that name, or null when the intent has none.</summary>
        public string GetStringExtra(string name) => extras.TryGetValue(name, out var value) ? value : null;
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    public enum LaunchMode
    {
        SingleTop = 1
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        UiMode = 0x200,
        ScreenSize = 0x400
    }
}

namespace Android.Content.Res
{
    public sealed class Resources
    {
        public Configuration Configuration { get; } = new Configuration();
    }

    public sealed class Configuration
    {
        /// <summary>The device's language, taken from the process culture.</summary>
        public Java.Util.Locale Locale { get; } = new Java.Util.Locale(CultureInfo.CurrentCulture.Name);
    }
}
