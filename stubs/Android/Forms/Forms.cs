// Stands in for the start of Xamarin.Forms' Android platform (Forms.Init in Xamarin.Forms.Platform.Android).
// It gives Xamarin.Forms what a platform gives it: the main thread (Android.OS.Looper) for
// BeginInvokeOnMainThread, timers and the animation ticker; the phone idiom and its screen; the system
// resources; Application.Properties kept in a file in the files folder (Environment.SpecialFolder.Personal);
// and the [assembly: ExportRenderer] and [assembly: Dependency] classes of the loaded assemblies.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            DependencyService.Register<IDeserializer, PropertiesDeserializer>();
            // Registers the renderers and hands the loaded assemblies to DependencyService.
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    sealed class AndroidPlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();

        static Looper Main => Looper.MainLooper;

        public bool IsInvokeRequired => !Main.IsCurrentThread;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => (OSAppTheme)Enum.Parse(typeof(OSAppTheme), global::Xamarin.Essentials.AppInfo.RequestedTheme.ToString());

        public void BeginInvokeOnMainThread(Action action) => Main.Post(action);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            void Tick()
            {
                if (callback())
                    Main.PostDelayed(Tick, interval);
            }
            Main.PostDelayed(Tick, interval);
        }

        public Ticker CreateTicker() => new LooperTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));

        /// <summary>Text sizes in scaled pixels.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Caption: return 12;
                case NamedSize.Body: return 16;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 24;
                case NamedSize.Header: return 96;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);

        /// <summary>Nothing is drawn, so no view has a native size.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();

        /// <summary>Image caches (UriImageSource) keep their files in the files folder's cache.</summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => new CacheFolder();

        public void OpenUriAction(Uri uri) => throw new NotSupportedException("the app opens no URI through Xamarin.Forms");

        public void QuitApplication() => throw new NotSupportedException("the app does not quit itself");
    }

    /// <summary>A 1080 x 1920 pixel phone at 420 dpi, held upright.</summary>
    sealed class AndroidDeviceInfo : DeviceInfo
    {
        public AndroidDeviceInfo()
        {
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(1080 / ScalingFactor, 1920 / ScalingFactor);

        public override double ScalingFactor => 2.625;
    }

    /// <summary>Ticks animations on the main thread about 60 times a second while any runs.</summary>
    sealed class LooperTicker : Ticker
    {
        // Bumped by each enable and disable, so only the loop of the latest enable ticks.
        int run;

        protected override void EnableTimer() => Tick(++run);

        protected override void DisableTimer() => run++;

        void Tick(int current) => Looper.MainLooper.PostDelayed(() =>
        {
            if (current != run)
                return;
            SendSignals(-1);
            Tick(current);
        }, TimeSpan.FromMilliseconds(16));
    }

    /// <summary>The app's cache folder, in the files folder.</summary>
    sealed class CacheFolder : IIsolatedStorageFile
    {
        static string Full(string path) => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "cache", path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }

    sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>The app names none of the device styles (Device.Styles), so none are added.</summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    sealed class PropertiesDeserializer : IDeserializer
    {
        static readonly DataContractSerializer serializer = new DataContractSerializer(typeof(Dictionary<string, object>));

        static string PropertiesFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ApplicationProperties.xml");

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            lock (serializer)
            {
                if (!File.Exists(PropertiesFile))
                    return Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object>());
                using (var stream = File.OpenRead(PropertiesFile))
                    return Task.FromResult((IDictionary<string, object>)serializer.ReadObject(stream));
            }
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            lock (serializer)
            {
                using (var stream = File.Create(PropertiesFile))
                    serializer.WriteObject(stream, new Dictionary<string, object>(properties));
            }
            return Task.CompletedTask;
        }
    }
}
