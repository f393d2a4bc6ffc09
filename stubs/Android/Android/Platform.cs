// Stands in for the smaller Android and Java namespaces the head calls: Android.Graphics, Android.Media,
// Android.Net, Android.Util (Log writes to stderr, as logcat), Android.Views, Android.Widget,
// Android.Runtime and Java.Util.
using System;
using Android.Content;
using Android.Content.Res;

namespace Android.Graphics
{
    public sealed class Bitmap
    {
        internal Bitmap(int resourceId)
        {
            ResourceId = resourceId;
        }

        public int ResourceId { get; }
    }

    public static class BitmapFactory
    {
        /// <summary>
        /// Nothing is decoded: the bitmap only records the resource id. Android decodes the
        /// resource and returns null when it cannot.
        /// </summary>
        public static Bitmap DecodeResource(Resources res, int id) => new Bitmap(id);
    }
}

namespace Android.Media
{
    public enum RingtoneType
    {
        Notification = 2
    }

    public static class RingtoneManager
    {
        public static global::Android.Net.Uri GetDefaultUri(RingtoneType type) => global::Android.Net.Uri.Parse("content://settings/system/notification_sound");
    }
}

namespace Android.Net
{
    public sealed class Uri
    {
        readonly string uri;

        Uri(string uri)
        {
            this.uri = uri;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => uri;
    }
}

namespace Android.Util
{
    public static class Log
    {
        public static int Debug(string tag, string msg)
        {
            Console.Error.WriteLine("D/" + tag + ": " + msg);
            return 0;
        }
    }
}

namespace Android.Views
{
    public enum WindowFeatures
    {
        ActionBar = 8
    }

    public sealed class Window
    {
        /// <summary>
        /// Always true. On Android, requesting a feature after content has been added throws
        /// AndroidRuntimeException.
        /// </summary>
        public bool RequestFeature(WindowFeatures featureId) => true;
    }

    public class View
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context)
        {
        }

        public class LayoutParams
        {
            public const int FillParent = -1;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; }
            public int Height { get; }
        }
    }
}

namespace Android.Widget
{
    public static class LinearLayout
    {
        public class LayoutParams : global::Android.Views.ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class ResourceIdManager
    {
        /// <summary>The head's resource ids are final constants here, so there is nothing to update.</summary>
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Java.Util
{
    public sealed class Locale
    {
        readonly string tag;

        public Locale(string tag)
        {
            this.tag = tag;
        }

        public override bool Equals(object obj) => obj is Locale other && other.tag == tag;

        public override int GetHashCode() => tag.GetHashCode();

        public override string ToString() => tag;
    }
}
