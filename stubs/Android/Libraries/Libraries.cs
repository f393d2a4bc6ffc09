// Stands in for the Android parts of the libraries the head starts: the Grial UI kit (GrialKit, FormsHelper),
// UXDivers.Effects, FFImageLoading's CachedImageRenderer, SettingsView's SettingsViewInit,
// Plugin.CurrentActivity, Plugin.Permissions, Xamarin.Essentials.Platform, MSAL's
// AuthenticationContinuationHelper and the Mobile Apps client's CurrentPlatform. Nothing is rendered here,
// so renderer set-ups have nothing to do; permissions are answered by the Xamarin.Essentials stand-in and
// sign-in returns through MSAL's browser redirect, so no activity result carries them.
using System;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace UXDivers.Artina.Shared.Droid
{
    public static class GrialKit
    {
        /// <summary>The kit's licence check stays in force: no licence is made or shipped, so none is granted.</summary>
        public static void Init(Activity activity, string licenseResourceName) =>
            Console.WriteLine("GrialKit: no licence granted (" + licenseResourceName + " is not shipped); the UI kit stand-in runs unlicensed");

        public static void NotifyConfigurationChanged(Configuration newConfig)
        {
        }
    }

    public static class FormsHelper
    {
        /// <summary>Loading the assembly is all it does, and naming the type at the call site has done that.</summary>
        public static void ForceLoadingAssemblyContainingType(Type type)
        {
        }
    }
}

namespace UXDivers.Effects
{
    /// <summary>The effects library's entry type; the app applies none of its effects.</summary>
    public static class Effects
    {
    }
}

namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        public static void Init(bool? enableFastRenderer)
        {
        }
    }
}

namespace AiForms.Renderers.Droid
{
    public static class SettingsViewInit
    {
        public static void Init()
        {
        }
    }
}

namespace Plugin.CurrentActivity
{
    public sealed class CrossCurrentActivity
    {
        public static CrossCurrentActivity Current { get; } = new CrossCurrentActivity();

        /// <summary>The activity last handed to Init, null before that.</summary>
        public Activity Activity { get; private set; }

        public void Init(Application application)
        {
        }

        public void Init(Activity activity, Bundle bundle) => Activity = activity;
    }
}

namespace Plugin.Permissions
{
    public sealed class PermissionsImplementation
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static void Init(Activity activity, Bundle bundle)
        {
        }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}

namespace Microsoft.Identity.Client
{
    public static class AuthenticationContinuationHelper
    {
        public static void SetAuthenticationContinuationEventArgs(int requestCode, Result resultCode, global::Android.Content.Intent data)
        {
        }
    }
}

namespace Microsoft.WindowsAzure.MobileServices
{
    public static class CurrentPlatform
    {
        public static void Init()
        {
        }
    }
}
