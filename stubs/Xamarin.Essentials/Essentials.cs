// Stands in for Xamarin.Essentials, the device's platform layer, on the Android device this host
// plays. What the person at the device decides comes from settings: RALSALIO_DEVICE_THEME
// (Light|Dark|Unspecified, default Light) and RALSALIO_DENY_PERMISSIONS (comma list of the
// permission classes the person denies; every other permission is granted). Opening the settings
// screen and sharing are written to stdout. (Platform.Init and OnRequestPermissionsResult belong
// to the Android stand-in.)
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum AppTheme
    {
        Unspecified,
        Light,
        Dark
    }

    public static class AppInfo
    {
        public static AppTheme RequestedTheme
        {
            get
            {
                var theme = Environment.GetEnvironmentVariable("RALSALIO_DEVICE_THEME");
                return string.IsNullOrEmpty(theme) ? AppTheme.Light : (AppTheme)Enum.Parse(typeof(AppTheme), theme, true);
            }
        }

        /// <summary>Opens the device's settings screen for this app.</summary>
        public static void ShowSettingsUI() => Console.WriteLine("[Device] app settings screen opened");
    }

    public sealed class DevicePlatform
    {
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        readonly string name;

        DevicePlatform(string name)
        {
            this.name = name;
        }

        public override string ToString() => name;
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;
    }

    public enum PermissionStatus
    {
        Denied,
        Granted
    }

    public static class Permissions
    {
        public abstract class BasePermission
        {
        }

        public class Photos : BasePermission
        {
        }

        public class StorageRead : BasePermission
        {
        }

        public class LocationWhenInUse : BasePermission
        {
        }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission =>
            Task.FromResult(StatusOf(typeof(TPermission)));

        /// <summary>The person answers the request as RALSALIO_DENY_PERMISSIONS says.</summary>
        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission =>
            Task.FromResult(StatusOf(typeof(TPermission)));

        static PermissionStatus StatusOf(Type permission) =>
            (Environment.GetEnvironmentVariable("RALSALIO_DENY_PERMISSIONS") ?? "").Split(',').Any(p => p.Trim() == permission.Name)
                ? PermissionStatus.Denied : PermissionStatus.Granted;
    }

    public class ShareTextRequest
    {
        public string Uri { get; set; }

        public string Title { get; set; }

        public string Subject { get; set; }

        public string Text { get; set; }
    }

    public static class Share
    {
        /// <summary>The request last handed to the device's share sheet.</summary>
        public static ShareTextRequest LastRequest { get; private set; }

        public static Task RequestAsync(ShareTextRequest request)
        {
            LastRequest = request;
            Console.WriteLine($"[Share] {request.Title} | {request.Subject} | {request.Text} | {request.Uri}");
            return Task.CompletedTask;
        }
    }

    public enum DisplayOrientation
    {
        Unknown,
        Portrait,
        Landscape
    }

    public struct DisplayInfo
    {
        public DisplayInfo(DisplayOrientation orientation)
        {
            Orientation = orientation;
        }

        public DisplayOrientation Orientation { get; }
    }

    public class DisplayInfoChangedEventArgs : EventArgs
    {
        public DisplayInfoChangedEventArgs(DisplayInfo displayInfo)
        {
            DisplayInfo = displayInfo;
        }

        public DisplayInfo DisplayInfo { get; }
    }

    public static class DeviceDisplay
    {
        /// <summary>The device is a phone held upright; it is never turned.</summary>
        public static DisplayInfo MainDisplayInfo { get; } = new DisplayInfo(DisplayOrientation.Portrait);

#pragma warning disable CS0067 // never raised: the device is never turned
        public static event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged;
#pragma warning restore CS0067
    }
}
