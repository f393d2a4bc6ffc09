/*
 * Exposes the persisted user id, auth token, selected tab and FCMToken as static properties backed
 * by the settings plugin, along with a theme switcher. Each getter reads the stored value on every
 * access and falls back to a default when the key is absent. Each setter writes straight through.
 * IsLoggedIn is derived from UserId, so blanking UserId counts as logged out. SetTheme swaps the
 * application's merged resource dictionaries on the main thread.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Ralsalio.Helpers
{
    public static class Settings
    {
        /// <summary>
        /// These are the storage keys. Renaming one leaves its value stored under the old key,
        /// where it is no longer read.
        /// </summary>
        const string UserIdKey = "userid";
        const string AuthTokenKey = "authtoken";
        const string TabSelectedKey = "tabselected";
        const string FCMTokenKey = "fcmToken";

        static readonly string UserIdDefault = string.Empty;
        static readonly string AuthTokenDefault = string.Empty;
        /// <summary>
        /// Returned when no tab has been saved yet.
        /// </summary>
        static readonly string TabSelectedDefault = "People";
        static readonly string FCMTokenDefault = string.Empty;

        public static void SetTheme(Theme theme)
        {
            // Posted to the main thread because resource changes restyle live UI. SetTheme returns
            // before the switch takes place.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Each case clears every merged dictionary first, so only one theme dictionary is
                // merged afterwards. Theme.Custom and any unlisted value fall through to the
                // default theme.
                switch (theme)
                {
                    case Theme.Dark:
                        Application.Current.Resources.MergedDictionaries.Clear();
                        Application.Current.Resources.MergedDictionaries.Add(new GrialDarkTheme());
                        break;

                    case Theme.Enterprise:
                        Application.Current.Resources.MergedDictionaries.Clear();
                        Application.Current.Resources.MergedDictionaries.Add(new GrialEnterpriseTheme());
                        break;

                    case Theme.Light:
                        Application.Current.Resources.MergedDictionaries.Clear();
                        Application.Current.Resources.MergedDictionaries.Add(new GrialLightTheme());
                        break;

                    default:
                        Application.Current.Resources.MergedDictionaries.Clear();
                        Application.Current.Resources.MergedDictionaries.Add(new MyAppTheme());
                        break;
                }
            });
        }

        static ISettings AppSettings
        {
            get
            {
                // Fetched on every access rather than cached.
                return CrossSettings.Current;
            }
        }

        public static string AuthToken
        {
            get
            {
                return AppSettings.GetValueOrDefault(AuthTokenKey, AuthTokenDefault);
            }

            set
            {
                AppSettings.AddOrUpdateValue(AuthTokenKey, value);
            }
        }

        public static bool IsLoggedIn
        {
            get
            {
                // A UserId of only spaces counts as logged out, the same as the empty default.
                return !string.IsNullOrWhiteSpace(UserId);
            }
        }

        public static string UserId
        {
            get
            {
                return AppSettings.GetValueOrDefault(UserIdKey, UserIdDefault);
            }

            set
            {
                AppSettings.AddOrUpdateValue(UserIdKey, value);
            }
        }
        
        internal static string TabSelected
        {
            get
            {
                return AppSettings.GetValueOrDefault(TabSelectedKey, TabSelectedDefault);
            }

            set
            {
                AppSettings.AddOrUpdateValue(TabSelectedKey, value);
            }
        }

        public static string FCMToken
        {
            get
            {
                return AppSettings.GetValueOrDefault(FCMTokenKey, FCMTokenDefault);
            }

            set
            {
                AppSettings.AddOrUpdateValue(FCMTokenKey, value);
            }
        }
    }
}
