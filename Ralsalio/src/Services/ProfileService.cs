/*
 * Wraps backend API calls made through RalsalioManager.DefaultManager.CurrentClient for profiles,
 * user locations, nearby users, removal, blocking, reporting and importing social-media data. Most
 * methods catch any exception, log it with ErrorLoggingService.LogError and return false, null or
 * empty lists instead of throwing. GetAllNearbyProfilesAsync reads the "AppSettings" JSON from
 * Application properties and passes it to the private GetUserLocationsAsync. It then turns each
 * returned location into a display User paired with its Profile, using IFileService for unread
 * chat counts. UpdateBadgeText later refreshes those counts on the same User objects. Several
 * calls return early without contacting the server when Settings.IsLoggedIn is false.
 */
using Autofac;
using Newtonsoft.Json;
using Plugin.Geolocator.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading.Tasks;
using Ralsalio.Authentication;
using Ralsalio.Helpers;
using Ralsalio.Interfaces;
using Ralsalio.Interfaces.Chat;
using Ralsalio.IoC;
using Ralsalio.Models;
using Ralsalio.Services.Logging;
using Xamarin.Forms;

namespace Ralsalio.Services
{
    public class ProfileService : IProfileService
    {
        /// <summary>
        /// Static, so it is shared by every ProfileService instance; each GetAllNearbyProfilesAsync
        /// call replaces it with the latest server result.
        /// </summary>
        private static List<UserLocation> _nearbyUsers = new List<UserLocation>();
        /// <summary>
        /// Used only to count chat messages between the current user and another user for badge
        /// text.
        /// </summary>
        private readonly IFileService _fileService;

        public ProfileService(IFileService fileService)
        {
            _fileService = fileService;
        }

        /// <summary>
        /// Creates new user if user not exists. Else Update.
        /// </summary>
        public async Task<bool> UpdateProfileAsync(Profile profile)
        {
            try
            {
                // The profile is posted as the request body and the server's bool is returned as
                // is; any exception is logged and turns into false.
                return await RalsalioManager.DefaultManager.CurrentClient.InvokeApiAsync<Profile, bool>("Profile/AddOrUpdateProfile", profile, HttpMethod.Post, null);
            }
            catch (Exception ex)
            {
                ErrorLoggingService.LogError(ex);
                return false;
            }
        }

        /// <summary>
        /// Updates user location
        /// </summary>
        /// <param name="longitude">User location longitude</param>
        /// <param name="latitude">User location latitude</param>
        /// <param name="userId">User ID</param>
        /// <returns>Successful work or not</returns>
        public async Task<bool> UpdateUserLocationAsync(string longitude, string latitude, string userId)
        {
            try
            {
                // No request is made when nobody is logged in, and the caller sees false just as
                // for a failed call.
                if (!Settings.IsLoggedIn)
                    return false;

                var userLocation = new Dictionary<string, string>();
                userLocation.Add("userId", userId);
                userLocation.Add("longitude", longitude);
                userLocation.Add("latitude", latitude);

                // The bool the server returns is discarded, so true only means the call finished
                // without an exception, not that the server accepted the update.
                await RalsalioManager.DefaultManager.CurrentClient.InvokeApiAsync<bool>("Location/UserLocation", HttpMethod.Post, userLocation);
                return true;
            }
            catch (Exception ex)
            {
                ErrorLoggingService.LogError(ex);
                return false;
            }
        }

        /// <summary>
        ///  Returns users based on their longitude and latitude
        /// </summary>
        /// <param name="longitude">User location longitude</param>
        /// <param name="latitude">User location latitude</param>
        /// <returns>List of UserLocation</returns>
        private async Task<List<UserLocation>> GetUserLocationsAsync(Setting setting, string longitude, string latitude)
        {
            try
            {
                if (!Settings.IsLoggedIn)
                    return new List<UserLocation>();

                // The Setting object is the request body, and the coordinates go in the parameters
                // dictionary together with a fixed "false" for test users. Not being logged in or
                // any failure both give an empty list.
                return await RalsalioManager.DefaultManager.CurrentClient.InvokeApiAsync<Setting, List<UserLocation>>("Profile/GetUsers", setting, HttpMethod.Post, new Dictionary<string, string>
                {
                    { "longitude", longitude },
                    { "latitude", latitude },
                    { "showTestUsers","false" }
                });
            }
            catch (Exception ex)
            {
                ErrorLoggingService.LogError(ex);
                return new List<UserLocation>();
            }
        }

        /// <summary>
        /// Gets user profile by using profile id as string
        /// </summary>
        /// <param name="id">Profile id</param>
        /// <returns>null or Profile. null means no profile found</returns>
        public async Task<Profile> GetProfileByIdAsync(string id, bool isSignUp = false)
        {
            try
            {
                // During sign-up the profile may be fetched before login completes; a null id
                // always yields null without a request.
                if ((!Settings.IsLoggedIn && !isSignUp) || id == null)
                    return null;

                return await RalsalioManager.DefaultManager.CurrentClient.InvokeApiAsync<Profile>("Profile/GetProfile", HttpMethod.Get, new Dictionary<string, string>()
                {
                    {"profileId",id }
                });
            }
            catch (HttpRequestException httpException)
            {
                ErrorLoggingService.LogError(httpException);

                // An HttpRequestException is logged and the identical request is sent once more.
                // Because this retry runs inside a catch block, a second failure is not caught by
                // the clause below and propagates to the caller.
                return await RalsalioManager.DefaultManager.CurrentClient.InvokeApiAsync<Profile>("Profile/GetProfile", HttpMethod.Get, new Dictionary<string, string>()
                {
                    {"profileId",id }
                });
            }
            catch (Exception ex)
            {
                ErrorLoggingService.LogError(ex);
                return null;
            }
        }

        public async Task<bool> RemoveProfileByObjectIdAsync(Guid objectId)
        {
            try
            {
                // The object id is sent as its string form on a GET request; any exception gives
                // false.
                return await RalsalioManager.DefaultManager.CurrentClient.InvokeApiAsync<bool>("Profile/RemoveUser", HttpMethod.Get, new Dictionary<string, string>()
                {
                    {"objectId",objectId.ToString() }
                });
            }
            catch (Exception ex)
            {
                ErrorLoggingService.LogError(ex);
                return false;
            }
        }

        public async Task<(List<User>, List<Profile>)> GetAllNearbyProfilesAsync(Position currentUserPosition)
        {
            // The lifetime scope is disposed when the method returns, on both the success and the
            // failure path.
            using (var scope = IoC.AppContainer.Container.BeginLifetimeScope())
            {
                var chatService = scope.Resolve<IChatServices>();
                var users = new List<User>();
                var profiles = new List<Profile>();
                try
                {
                    // A missing "AppSettings" key or invalid JSON throws here, and the catch below
                    // returns the still-empty lists.
                    var settings = JsonConvert.DeserializeObject<Setting>(Application.Current.Properties["AppSettings"].ToString());

                    // The coordinates are turned into strings with double.ToString(), which
                    // formats using the current culture.
                    _nearbyUsers = await GetUserLocationsAsync(settings, currentUserPosition.Longitude.ToString(), currentUserPosition.Latitude.ToString());

                    // users and profiles are filled in step, so index i in each refers to the same
                    // nearby location.
                    foreach (var nearbyLocation in _nearbyUsers)
                    {
                        //User image for list view
                        var userImageUrl = string.Empty;
                        // With no image name the URL stays empty, Uri.TryCreate fails below, and
                        // the placeholder image is used instead.
                        if (!string.IsNullOrWhiteSpace(nearbyLocation.Profile.ImageName))
                            userImageUrl = ImageService.GetProfileImagePath(nearbyLocation.Profile.ImageName);

                        var messageCount = await _fileService.GetChatMessageCountForUsersAsync(nearbyLocation.UserId, Settings.UserId);
                        var imagePathIsUri = Uri.TryCreate(userImageUrl, UriKind.Absolute, out Uri uriResult);
                        // Names longer than 10 characters are cut to 7 plus "...", so an 11-letter
                        // name shows its first 7 letters and "...". The first location in the list
                        // is always marked online. A missing distance becomes 0; otherwise it is
                        // divided by 1000 when metric and by 1609.344 when not. For example,
                        // 3218.688 becomes 3.218688 metric or 2 non-metric. Remote images are
                        // cached for five days.
                        var newUser = new User
                        {
                            Name = nearbyLocation.Profile.Username?.Length > 10 ? nearbyLocation.Profile.Username?.Substring(0, 7) + "..." : nearbyLocation.Profile.Username,
                            BackgroundColor = Color.FromHex("#921243"),
                            BackgroundImage = !imagePathIsUri ? (ImageSource)new FileImageSource() { File = "loading_placeholder.png" } : new UriImageSource { CachingEnabled = true, CacheValidity = new TimeSpan(5, 0, 0, 0), Uri = uriResult },
                            Icon = "\uE7FD",
                            IsOnline = _nearbyUsers.IndexOf(nearbyLocation) == 0 ? true : nearbyLocation.Profile.IsOnline,
                            BadgeText = messageCount > 0 ? messageCount.ToString() : "",
                            Id = nearbyLocation.Profile.Id,
                            Distance = !nearbyLocation.Distance.HasValue ? 0 : settings.IsMetricSystemUsed ? nearbyLocation.Distance / 1000 : nearbyLocation.Distance / 1609.344
                        };
                        users.Add(newUser);
                        profiles.Add(nearbyLocation.Profile);
                    }

                    return (users, profiles);
                }
                catch (Exception ex)
                {
                    ErrorLoggingService.LogError(ex);
                    // If an exception occurs partway through the loop, the users already built are
                    // returned, with profiles still matching them index for index.
                    return (users, profiles);
                }
            }
        }

        /// <summary>
        /// Updates the BadgeText of the passed User objects in place, using an empty string when
        /// there are no messages. It returns a new list holding those same objects. There is no
        /// catch here, so a failure from the file service propagates to the caller.
        /// </summary>
        public async Task<List<User>> UpdateBadgeText(List<User> UserList)
        {
            var updatedList = new List<User>();
            foreach (var user in UserList)
            {
                var messageCount = await _fileService.GetChatMessageCountForUsersAsync(user.Id, Settings.UserId);
                user.BadgeText = messageCount > 0 ? messageCount.ToString() : "";
                updatedList.Add(user);
            }
            return updatedList;
        }

        public async Task<Profile> GetUserProfileByToken(UserContext userContext)
        {
            try
            {
                // new Guid throws if UserIdentifier is not a valid GUID; the catch turns that into
                // a null result.
                StoredLoggedInUserProfile profile = new StoredLoggedInUserProfile
                {
                    Email = userContext.EmailAddress,
                    ObjectId = new Guid(userContext.UserIdentifier)
                };

                // A null name or the literal "unknown" leaves Username unset. A name containing a
                // space contributes only its first word, so a two-word name becomes its first
                // word.
                if (userContext.Name != null && userContext.Name != "unknown")
                {
                    profile.Username = userContext.Name.Contains(" ") ? userContext.Name.Split(' ').First() : userContext.Name;
                }

                // The profile Id comes from the "UserId" endpoint rather than from the token.
                profile.Id = await RalsalioManager.DefaultManager.CurrentClient.InvokeApiAsync<string>("UserId", HttpMethod.Get, null);

                return profile;
            }
            catch (Exception ex)
            {
                ErrorLoggingService.LogError(ex);
                return null;
            }
        }

        /// <summary>
        /// async void lets the caller fire and forget but not await completion. Failures are only
        /// logged.
        /// </summary>
        public async void BlockUser(string userId)
        {
            try
            {
                await RalsalioManager.DefaultManager.CurrentClient.InvokeApiAsync("Profile/BlockUser", HttpMethod.Get, new Dictionary<string, string>()
                {
                    {"userId",userId }
                });
            }
            catch (Exception ex)
            {
                ErrorLoggingService.LogError(ex);
            }

        }

        /// <summary>
        /// Same pattern as BlockUser: the call is fire-and-forget and any failure is only logged.
        /// </summary>
        public async void ReportUser(string userId)
        {
            try
            {
                await RalsalioManager.DefaultManager.CurrentClient.InvokeApiAsync("Profile/ReportUser", HttpMethod.Get, new Dictionary<string, string>()
                {
                    {"userId",userId }
                });
            }
            catch (Exception ex)
            {
                ErrorLoggingService.LogError(ex);
            }

        }

        public async Task<Profile> GetSocialMediaData()
        {
            try
            {
                var response = await RalsalioManager.DefaultManager.CurrentClient
                    .InvokeApiAsync<UserInfo>("UserInfo/GetUserInfo", HttpMethod.Get, null);

                if (response is null)
                    return null;

                int? age = null;
                // The age is the elapsed time added to year 1, minus one year. A span of 25 years
                // and a few days lands in year 26, giving 25. An unparsable birthday leaves Age
                // null.
                if (DateTime.TryParse(response.Birthday, out DateTime dateTimestamp))
                {
                    var now = DateTime.Now;
                    var zeroTime = new DateTime(1, 1, 1);
                    var span = now - dateTimestamp;
                    age = (zeroTime + span).Year - 1;
                }
                var userProfile = new Profile
                {
                    Id = response.Id,
                    Gender = response.Gender != null ? response.Gender.First().ToString().ToUpper() + response.Gender.Substring(1) : null,
                    Age = age,
                    Email = response.Email
                };

                if (response.ImageUri != null)
                {
                    // The image bytes are downloaded synchronously, wrapped in a stream and
                    // uploaded. ImageName is whatever name ImageService.UploadProfileImage
                    // returns.
                    using (WebClient client = new WebClient())
                    {
                        userProfile.ImageName = await ImageService.UploadProfileImage(new MemoryStream(client.DownloadData(response.ImageUri)));
                    }
                }

                return userProfile;
            }
            catch (Exception ex)
            {
                ErrorLoggingService.LogError(ex);
                return null;
            }
        }

        private string GetUserId(IPrincipal user)
        {
            // The result has the form "authType|userId", where authType comes from the first
            // identity. The cast throws when user is not a ClaimsPrincipal, and a missing
            // NameIdentifier claim throws on .Value.
            ClaimsPrincipal AzureUser = (ClaimsPrincipal)user;
            string authType = AzureUser.Identities.FirstOrDefault()?.AuthenticationType;
            string userId = AzureUser.FindFirst(ClaimTypes.NameIdentifier).Value;
            return authType + "|" + userId;
        }
    }
}
