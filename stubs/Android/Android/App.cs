// Stands in for Android.App: the application and activity base classes with the lifecycle calls the head
// overrides, the manifest attributes, and the notification manager. The notification manager keeps the
// notifications posted on a created channel (a later one with the same id replaces the earlier one) until
// they are cancelled, so the host and tests can read them. Instrumentation is the host's handle for the
// lifecycle calls Android makes on an activity.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public bool Debuggable { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class UsesFeatureAttribute : Attribute
    {
        public UsesFeatureAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public bool Required { get; set; }
    }

    public class Application : Context
    {
        protected Application(IntPtr javaReference, JniHandleOwnership transfer)
        {
            // The app's files folder exists from the install on.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify));
            Context = this;
        }

        /// <summary>The application's context, set when Android creates the application.</summary>
        public static Context Context { get; private set; }

        public virtual void OnCreate()
        {
        }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    public class Activity : Context
    {
        public Window Window { get; } = new Window();

        /// <summary>There is no screen, so the theme styles nothing.</summary>
        public void SetTheme(int resid)
        {
        }

        /// <summary>Only asked for on API 19 and below; this device runs a later one.</summary>
        public void Recreate() => throw new NotSupportedException("Recreate is not supported on API " + (int)Build.VERSION.SdkInt);

        /// <summary>
        /// These lifecycle bases are empty here, so an override that skips the base call runs on
        /// unnoticed. On Android, skipping super in onCreate, onPause or onResume throws
        /// SuperNotCalledException.
        /// </summary>
        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnNewIntent(Intent intent)
        {
        }

        protected internal virtual void OnPause()
        {
        }

        protected internal virtual void OnResume()
        {
        }

        public virtual void OnConfigurationChanged(Configuration newConfig)
        {
        }

        protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }

    public static class Instrumentation
    {
        /// <summary>
        /// Each call goes straight to the activity's override on the calling thread. None of the
        /// state bookkeeping that Android's Instrumentation does around these lifecycle calls
        /// happens here.
        /// </summary>
        public static void CallActivityOnCreate(Activity activity, Bundle savedInstanceState) => activity.OnCreate(savedInstanceState);

        public static void CallActivityOnNewIntent(Activity activity, Intent intent) => activity.OnNewIntent(intent);

        public static void CallActivityOnPause(Activity activity) => activity.OnPause();

        public static void CallActivityOnResume(Activity activity) => activity.OnResume();
    }

    public enum NotificationImportance
    {
        High = 4
    }

    [Flags]
    public enum NotificationDefaults
    {
        Sound = 1,
        Vibrate = 2
    }

    public enum NotificationPriority
    {
        Default = 0
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000,
        Immutable = 0x04000000
    }

    public sealed class PendingIntent
    {
        PendingIntent(Intent intent)
        {
            Intent = intent;
        }

        public Intent Intent { get; }

        /// <summary>
        /// requestCode and flags are ignored, so the same intent always yields a fresh wrapper. On
        /// Android they decide whether an existing PendingIntent is reused or updated, and OneShot
        /// lets it fire only once.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(intent);
    }

    public sealed class NotificationChannel
    {
        /// <summary>
        /// The importance is dropped, so every channel behaves the same here. Android stores the
        /// importance on the channel, and it controls whether notifications on that channel sound
        /// or peek.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }
        public string Name { get; }
        public string Description { get; set; }
    }

    public sealed class Notification
    {
        public int Id { get; internal set; }
        public string ChannelId { get; internal set; }
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        public string SubText { get; internal set; }
        public int SmallIcon { get; internal set; }
        public Bitmap LargeIcon { get; internal set; }
        public Android.Net.Uri Sound { get; internal set; }
        public int Defaults { get; internal set; }
        public int Priority { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }
    }

    public sealed class NotificationManager
    {
        static readonly NotificationManager instance = new NotificationManager();

        readonly HashSet<string> channels = new HashSet<string>();
        readonly List<Notification> posted = new List<Notification>();

        public static NotificationManager FromContext(Context context) => instance;

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (posted)
                channels.Add(channel.Id);
        }

        public void Notify(int id, Notification notification)
        {
            lock (posted)
            {
                if (!channels.Contains(notification.ChannelId))
                {
                    Console.Error.WriteLine("E/NotificationService: No Channel found for channel " + notification.ChannelId);
                    return;
                }
                notification.Id = id;
                posted.RemoveAll(n => n.Id == id);
                posted.Add(notification);
            }
        }

        /// <summary>The notifications shown, oldest first.</summary>
        public IReadOnlyList<Notification> ActiveNotifications
        {
            get
            {
                lock (posted)
                    return posted.ToList();
            }
        }

        public void CancelAll()
        {
            lock (posted)
                posted.Clear();
        }
    }
}
