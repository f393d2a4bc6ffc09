/*
 * Shows a grid of users near the device, loaded through the view model that is set as
 * BindingContext. The constructor decides whether the first appearance must fetch with a location,
 * and messages from other pages set flags that force such a fetch on the next OnAppearing.
 * OnAppearing either loads without a position, or gets location permission, loads from the last
 * known position and then from a fresh fix obtained by SetUserLocationAsync, which also uploads
 * that fix through the profile service. The _isWaitingOnLocation and _loadedUsersFirstTime flags
 * stop OnAppearing from starting another load while one is pending or after one has returned
 * users. Display changes reset the grid's column count.
 */
using Autofac;
using Ralsalio.Custom;
using Xamarin.Forms;
using Ralsalio.Models;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Plugin.Geolocator.Abstractions;
using Ralsalio.Services.Logging;
using Microsoft.AppCenter.Analytics;
using Plugin.Geolocator;
using Ralsalio.Helpers;
using Ralsalio.Interfaces;
using Ralsalio.IoC;

namespace Ralsalio
{
    public partial class UserListPage : ContentPage
    {
        /// <summary>
        /// True while a permission request or position fix is pending, so an OnAppearing during
        /// that wait starts no second load; OnAppearing's finally block clears it.
        /// </summary>
        bool _isWaitingOnLocation;
        /// <summary>
        /// Set only when a load returned at least one user; while true, OnAppearing loads nothing,
        /// and the message handlers clear it to allow a reload.
        /// </summary>
        bool _loadedUsersFirstTime;
        /// <summary>
        /// When true, OnAppearing takes the location path and passes a position to LoadUsersAsync.
        /// It is not cleared after a load, so every later load also takes that path.
        /// </summary>
        bool _forceUserListPull;

        /// <summary>
        /// Holds the count from the latest load or Users change; ShowWarningMessages reads it.
        /// </summary>
        int _usersCount;

        public string AdUnitId { get; private set; }         

        public UserListPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            // The scope ends when this block exits; the view model stays referenced through
            // BindingContext.
            using (var scope = AppContainer.Container.BeginLifetimeScope())
            {
                BindingContext = scope.Resolve<IUserListViewModel>();
            }

            // The first appearance uses location only if both cached lists in the manager are
            // empty; if either has items, it loads with no position.
            _forceUserListPull = (!RalsalioManager.DefaultManager.UsersList.Any() && !RalsalioManager.DefaultManager.AllProfilesList.Any()) ? true : false;

            // Each of these three handlers makes the next OnAppearing fetch with location by
            // setting the force flag and clearing the loaded flag.
            MessagingCenter.Subscribe<SettingsPage>(this, "ForceUpdateUserList", (sender) =>
            {
                _forceUserListPull = true;
                _loadedUsersFirstTime = false;
            });

            MessagingCenter.Subscribe<ProfilePage>(this, "ForceUpdateUserList", (sender) =>
            {
                _forceUserListPull = true;
                _loadedUsersFirstTime = false;
            });

            MessagingCenter.Subscribe<ProfileListTemplate>(this, "ForceUpdateUserList", (sender) =>
            {
                _forceUserListPull = true;
                _loadedUsersFirstTime = false;
            });

            MessagingCenter.Subscribe<ProfileEdit>(this, "ForceUpdateUserList", (sender) =>
            {
                // Also empties the manager's cached user list before the forced reload.
                RalsalioManager.DefaultManager.UsersList = new List<User>();
                _forceUserListPull = true;
                _loadedUsersFirstTime = false;
            }); 

            // Badge changes call ReloadUsers at once, whatever the appearance flags are.
            MessagingCenter.Subscribe<ChatViewModel>(this, "BadgeTextChanged", async (sender) =>
            {
                await ((UserListViewModel)BindingContext).ReloadUsers();
            });

            MessagingCenter.Subscribe<RalsalioManager>(this, "BadgeTextChanged", async (sender) =>
            {
                await ((UserListViewModel)BindingContext).ReloadUsers();
            });

            ((UserListViewModel)BindingContext).PropertyChanged += UserListViewModel_PropertyChanged;
            // UpdateUserListItemsLayout runs only on later display changes; it is not called here
            // for the starting display.
            DeviceDisplay.MainDisplayInfoChanged += UpdateUserListItemsLayout;

        }

        private void UserListViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The count is read again whenever the view model reports a new Users value, which can
            // show the single-user warning.
            if (e.PropertyName == "Users")
            {
                _usersCount = ((UserListViewModel)BindingContext).Users.Count;
                ShowWarningMessages();
            }
        }

        /// <summary>
        /// An async void override: errors in the try block are logged below, and the finally block
        /// restores the visible controls.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The warning starts hidden on each appearance and comes back only through
            // ShowWarningMessages.
            labelWarning.IsVisible = false;

            // Loads only for a logged-in user, with no pending location wait, no sign-in in
            // progress, and no earlier load that returned users.
            if (Settings.IsLoggedIn
                && !_isWaitingOnLocation
                && !RalsalioManager.DefaultManager.IsInAuthenticationProgress
                && !_loadedUsersFirstTime)
            {
                try
                {
                    // Prevent interaction with the grid by disabling it while loading
                    refreshView.IsEnabled = false;
                    // The grid is centered while only the loading label and indicator show; the
                    // finally block sets it back to Fill.
                    UsersGrid.VerticalOptions = LayoutOptions.Center;
                    refreshView.IsVisible = false;
                    adMobView.IsVisible = false;


                    labelLoading.IsVisible = true;
                    DashboardIndicator.IsVisible = true;
                    DashboardIndicator.Start();
                    if (!_forceUserListPull)
                    {
                        // A load that returns zero users leaves the loaded flag false, so the next
                        // appearance tries again.
                        _usersCount = await ((UserListViewModel)BindingContext).LoadUsersAsync(null, false);
                        _loadedUsersFirstTime = _usersCount > 0 ? true : false;
                    }
                    else
                    {
                        IGeolocator locator = CrossGeolocator.Current;

                        // The waiting flag is set before the permission prompt so an OnAppearing
                        // during the prompt does not start a second load.
                        var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                        if (status != PermissionStatus.Granted)
                        {
                            _isWaitingOnLocation = true;
                            status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                        }

                        if (status == PermissionStatus.Granted)
                        {
                            if (locator.IsGeolocationAvailable && locator.IsGeolocationEnabled)
                            {
                                // The cached position gives a fast first list; the UI is shown at
                                // once, before the slower fresh fix is awaited.
                                Position lastKnownLocation = await locator.GetLastKnownLocationAsync();

                                if (lastKnownLocation != null)
                                {
                                    _usersCount = await ((UserListViewModel)BindingContext).LoadUsersAsync(lastKnownLocation, true);
                                    _loadedUsersFirstTime = _usersCount > 0 ? true : false;
                                    DashboardIndicator.Stop();
                                    DashboardIndicator.IsVisible = false;
                                    labelLoading.IsVisible = false;
                                    refreshView.IsVisible = true;
                                    adMobView.IsVisible = true;
                                    UsersGrid.VerticalOptions = LayoutOptions.Fill;
                                }

                                // SetUserLocationAsync checks permission again, waits up to 30
                                // seconds for a fix and uploads it, returning null on any failure.
                                Position currentLocation = await SetUserLocationAsync();

                                // Loads from the current fix when there was no last known
                                // position or when the fix differs from it.
                                if (currentLocation != null && (lastKnownLocation == null || lastKnownLocation.Longitude != currentLocation.Longitude || lastKnownLocation.Latitude != currentLocation.Latitude))
                                {
                                    // For example, if the last known and current fixes have the
                                    // same latitude and longitude, this second load is skipped and
                                    // the first load's count stands.
                                    _usersCount = await ((UserListViewModel)BindingContext).LoadUsersAsync(currentLocation, true);
                                    _loadedUsersFirstTime = _usersCount > 0 ? true : false;
                                }

                                // If neither load ran, the tracked count is whatever _usersCount
                                // held before this appearance.
                                var metadata = new Dictionary<string, string> { { "UserCount", _usersCount.ToString() } };

                                if (_usersCount > 0)
                                {
                                    Analytics.TrackEvent("Users loaded", metadata);
                                }
                                else
                                {
                                    Analytics.TrackEvent("No users loaded", metadata);
                                }

                            }
                            else
                            {
                                await DisplayAlert("Location unavailable", "Your location could not be determined at this time.", "Close");
                            }

                        }
                        else
                        {
                            // With permission refused, the user is offered the app's system
                            // settings page, since the app cannot grant itself location access.
                            var answer = await DisplayAlert("Location unavailable", "Tendrils requires location access in order to display people near you.", "Turn on location services", "Cancel");

                            if (answer)
                                AppInfo.ShowSettingsUI();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are only logged; the user sees no alert for them.
                    ErrorLoggingService.LogError(ex);
                }
                finally
                {
                    // Runs on every path, including the alert branches, so the list and ad are
                    // always shown again and the waiting flag is cleared.
                    refreshView.IsEnabled = true;
                    DashboardIndicator.Stop();
                    DashboardIndicator.IsVisible = false;
                    labelLoading.IsVisible = false;
                    refreshView.IsVisible = true;
                    adMobView.IsVisible = true;
                    UsersGrid.VerticalOptions = LayoutOptions.Fill;
                    _isWaitingOnLocation = false;
                }
            }
        }

        void UpdateUserListItemsLayout(object sender, DisplayInfoChangedEventArgs e)
        {
            // Phones get 3 columns upright and 6 sideways, tablets 6 and 12; unknown or other
            // orientations get 3. On other idioms, portrait and landscape leave the layout
            // unchanged.
            switch (e.DisplayInfo.Orientation)
            {
                case DisplayOrientation.Unknown:
                    ListUsers.ItemsLayout = new GridItemsLayout(3, ItemsLayoutOrientation.Vertical) { VerticalItemSpacing = 1, HorizontalItemSpacing = 1 };
                    break;
                case DisplayOrientation.Portrait:
                    if (Device.Idiom == TargetIdiom.Phone) ListUsers.ItemsLayout = new GridItemsLayout(3, ItemsLayoutOrientation.Vertical) { VerticalItemSpacing = 1, HorizontalItemSpacing = 1 };
                    else if (Device.Idiom == TargetIdiom.Tablet) ListUsers.ItemsLayout = new GridItemsLayout(6, ItemsLayoutOrientation.Vertical) { VerticalItemSpacing = 1, HorizontalItemSpacing = 1 };
                    break;
                case DisplayOrientation.Landscape:
                    if (Device.Idiom == TargetIdiom.Phone) ListUsers.ItemsLayout = new GridItemsLayout(6, ItemsLayoutOrientation.Vertical) { VerticalItemSpacing = 1, HorizontalItemSpacing = 1 };
                    else if (Device.Idiom == TargetIdiom.Tablet) ListUsers.ItemsLayout = new GridItemsLayout(12, ItemsLayoutOrientation.Vertical) { VerticalItemSpacing = 1, HorizontalItemSpacing = 1 };
                    break;
                default:
                    ListUsers.ItemsLayout = new GridItemsLayout(3, ItemsLayoutOrientation.Vertical) { VerticalItemSpacing = 1, HorizontalItemSpacing = 1 };
                    break;
            }
        }

        async Task<Position> SetUserLocationAsync()
        {
            try
            {
                var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                if (status != PermissionStatus.Granted)
                {
                    status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                }

                if (status == PermissionStatus.Granted)
                {
                    IGeolocator locator = CrossGeolocator.Current;

                    // The early returns below leave this flag true; OnAppearing's finally block
                    // clears it.
                    _isWaitingOnLocation = true;

                    if (!locator.IsGeolocationAvailable || !locator.IsGeolocationEnabled)
                    {
                        await DisplayAlert("Location not available", "Your location is currently not " +
                            "available. Please, reload and try again later.", "OK");
                        return null;
                    }

                    if (!CrossGeolocator.IsSupported)
                    {
                        await DisplayAlert("No location", "Your device doesn't support location services.", "OK");
                        return null;
                    }

                    // Waits up to 30 seconds for a fix; failures reach the catch blocks below.
                    Position position = await locator.GetPositionAsync(TimeSpan.FromSeconds(30), null);

                    _isWaitingOnLocation = false;

                    using (var scope = AppContainer.Container.BeginLifetimeScope())
                    {
                        // Sends longitude before latitude, both as strings formatted with the
                        // current culture, for the signed-in user.
                        await scope.Resolve<IProfileService>().UpdateUserLocationAsync(position.Longitude.ToString(), position.Latitude.ToString(), Settings.UserId);
                    }

                    return position;

                }
                else
                {
                    _isWaitingOnLocation = false;
                    await DisplayAlert("Location Denied", "Please turn location services on.", "OK");
                    return null;
                }

            }
            catch (GeolocationException)
            {
                // Location errors show an alert without logging; other exceptions below are logged
                // and show the same alert.
                _isWaitingOnLocation = false;
                await DisplayAlert("No location", "Please turn location services on.", "OK");
                return null;
            }
            catch (Exception ex)
            {
                _isWaitingOnLocation = false;
                ErrorLoggingService.LogError(ex);
                await DisplayAlert("No location", "Please turn location services on.", "OK");
                return null;
            }
        }

        void ShowWarningMessages()
        {
            // Shows the warning for exactly one user only; for any other count the label stays as
            // OnAppearing left it.
            if (_usersCount == 1)
            {
                labelWarning.IsVisible = true;
            }
        }

    }
}
