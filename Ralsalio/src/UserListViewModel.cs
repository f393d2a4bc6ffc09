/*
 * Loads the list of nearby users for a view from the device's position, and copies the result into
 * the shared RalsalioManager.DefaultManager caches. The refresh command runs the full flow:
 * location permission, geolocator checks, a position fix, a profile service lookup and then a
 * location upload for Settings.UserId. LoadUsersAsync is a lighter entry that can reuse the cached
 * list. ReloadUsers only passes the cached list through the profile service again. Each path that
 * assigns Users raises a change notification for it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Ralsalio.Custom;
using Ralsalio.Helpers;
using Ralsalio.Interfaces;
using Ralsalio.IoC;
using Ralsalio.Models;
using Ralsalio.Services.Logging;
using Xamarin.Essentials;

namespace Ralsalio
{
    public class UserListViewModel : ObservableObject, IUserListViewModel
    {
        /// <summary>
        /// Passed to the error logger as the source location for each exception logged here.
        /// </summary>
        private const string PathString = "/Users/runner/work/1/s/Ralsalio/Ralsalio/ViewModels/UserListViewModel.cs";

        private readonly IProfileService _profileService;

        public List<User> Users { get; set; }

        public IAsyncCommand RefreshCommand { get; private set; }

        public UserListViewModel(IProfileService profileService)
            : base(true)
        {
            _profileService = profileService;
            // The command can run only while CanExecuteSubmit reports that the view model is not
            // busy.
            RefreshCommand = new AsyncCommand(ExecuteRefreshCommandAsync, CanExecuteSubmit);
        }

        private bool CanExecuteSubmit()
        {
            return !IsBusy;
        }

        private async Task ExecuteRefreshCommandAsync()
        {
            try
            {
                IsBusy = true;

                var locator = CrossGeolocator.Current;

                // The user is asked only when the when-in-use permission is not already granted,
                // and the resulting status decides the branch below.
                var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                if (status != PermissionStatus.Granted)
                {
                    status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                }

                if (status == PermissionStatus.Granted)
                {
                    // Check locator supported / enabled
                    if (!locator.IsGeolocationAvailable || !locator.IsGeolocationEnabled)
                    {
                        Users = new List<User>();
                        NotifyPropertyChanged(nameof(Users));
                        return;
                    }
                    // Check locator supported / enabled
                    if (!CrossGeolocator.IsSupported)
                    {
                        Users = new List<User>();
                        NotifyPropertyChanged(nameof(Users));
                        return;
                    }

                    // Waits up to 30 seconds for a fresh fix, then falls back to the last known
                    // position when none arrives.
                    var position = await locator.GetPositionAsync(TimeSpan.FromSeconds(30));
                    if (position == null)
                    {
                        position = await locator.GetLastKnownLocationAsync();
                    }
                    var (users, profiles) = await _profileService.GetAllNearbyProfilesAsync(position);
                    // Refresh writes both the users cache and the dashboard list, whereas
                    // LoadUsersAsync updates only UsersList.
                    RalsalioManager.DefaultManager.UsersList = RalsalioManager.DefaultManager.DashboardUsers = Users = users;
                    RalsalioManager.DefaultManager.AllProfilesList = profiles;
                    NotifyPropertyChanged(nameof(Users));

                    // Update User location
                    await _profileService.UpdateUserLocationAsync(position.Longitude.ToString(), position.Latitude.ToString(), Settings.UserId);
                }
                else
                {
                    Users = new List<User>();
                    NotifyPropertyChanged(nameof(Users));
                    // When permission is denied, the list is left empty and the app's system
                    // settings page is opened so the user can grant it there.
                    AppInfo.ShowSettingsUI();
                    return;
                }
            }
            catch (GeolocationException ex)
            {
                Users = new List<User>();
                NotifyPropertyChanged(nameof(Users));

                ErrorLoggingService.LogError(ex, nameof(ExecuteRefreshCommandAsync), PathString, null);
            }
            catch (Exception ex)
            {
                ErrorLoggingService.LogError(ex, nameof(ExecuteRefreshCommandAsync), PathString, null);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Returns how many users are shown. For example, with forcePull false and three cached
        /// users it returns 3 without querying location or the service. Exceptions are not caught
        /// here and reach the caller.
        /// </summary>
        public async Task<int> LoadUsersAsync(Position position, bool forcePull)
        {
            IsBusy = true;
            try
            {
                if (!forcePull && RalsalioManager.DefaultManager.UsersList.Any())
                {
                    Users = RalsalioManager.DefaultManager.UsersList;
                }
                else
                {
                    // A caller-supplied position skips the geolocator entirely.
                    if (position == null)
                    {
                        var locator = CrossGeolocator.Current;
                        position = await locator.GetPositionAsync(TimeSpan.FromSeconds(30));
                        if (position == null)
                        {
                            position = await locator.GetLastKnownLocationAsync();
                        }
                    }
                    var (users, profiles) = await _profileService.GetAllNearbyProfilesAsync(position);
                    RalsalioManager.DefaultManager.UsersList = Users = users;
                    RalsalioManager.DefaultManager.AllProfilesList = profiles;
                }
                NotifyPropertyChanged(nameof(Users));

                return Users.Count();
            }
            finally
            {
                // Reset on every path, so a failed load does not keep the refresh command disabled.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Reprocesses the cached list for badge text, using a profile service resolved from a
        /// short-lived scope that is disposed when the call completes. It does not set IsBusy.
        /// </summary>
        public async Task ReloadUsers()
        {
            try
            {
                using (ILifetimeScope scope = AppContainer.Container.BeginLifetimeScope())
                {
                    var profileService = scope.Resolve<IProfileService>();

                    Users = RalsalioManager.DefaultManager.UsersList = await profileService.UpdateBadgeText(RalsalioManager.DefaultManager.UsersList);
                }
                NotifyPropertyChanged(nameof(Users));
            }
            catch (Exception ex)
            {
                ErrorLoggingService.LogError(ex, nameof(ReloadUsers), PathString, null);
            }
        }

        protected override void OnCultureChanged(CultureInfo culture)
        {
            // Raising Users again lets bindings re-render text that depends on the culture.
            NotifyPropertyChanged(nameof(Users));
        }
    }
}
