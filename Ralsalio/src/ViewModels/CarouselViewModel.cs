using System.Threading.Tasks;
using System.Windows.Input;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Ralsalio.Models;
using Ralsalio.Interfaces;
using System.Linq;
using Ralsalio.Services;
using System;
using Ralsalio.Helpers;
using Newtonsoft.Json;
using System.Globalization;

namespace Ralsalio.ViewModels
{
    /// <summary>
    /// Builds the swipeable profile list and tracks which profile is shown. The position and
    /// username are plain properties, so every change must be followed by an explicit
    /// NotifyPropertyChanged.
    /// </summary>
    public class CarouselViewModel : ObservableObject, ICarouselViewModel
    {
        /// <summary>
        /// Autofac supplies IFileService, and the caller passes only the selected user id.
        /// </summary>
        public delegate CarouselViewModel Factory(string selectedUserId);

        private readonly IFileService _fileService;
        /// <summary>
        /// The identification number of the selected profile.
        /// </summary>
        private string _selectedUserId;

        /// <summary>
        /// The profiles that are shown in the carousel.
        /// </summary>
        public ObservableCollection<CarouselProfile> CarouselProfiles { get; set; }

        /// <summary>
        /// The username associated with the selected profile
        /// </summary>
        public string CurrentUsername { get; set; }

        /// <summary>
        /// The index of the selected profile.
        /// </summary>
        public int CurrentPosition { get; set; }

        /// <summary>
        /// The previously selected profile index.
        /// </summary>
        public int PreviousPosition { get; set; }

        /// <summary>
        /// Each read creates a new Command instance.
        /// </summary>
        public ICommand PositionChangedCommand { get { return new Command<int>(PositionChanged); } }

        public CarouselViewModel(string selectedUserId, IFileService fileService) : base(true)
        {
            _fileService = fileService;
            _selectedUserId = selectedUserId;
            CarouselProfiles = new ObservableCollection<CarouselProfile>();
            // -1 means no profile is selected until LoadProfiles has run.
            CurrentPosition = -1;
        }

        /// <summary>
        /// Loads the profiles based on the selected user id.
        /// </summary>
        /// <returns></returns>
        public async Task LoadProfiles()
        {
            // The selected id must be set before loading, because the initial position is found by
            // this id.
            if (_selectedUserId == null)
            {
                throw new NullReferenceException("_selectedUserId is required. Use Initialize method for this.");
            }
            var profiles = RalsalioManager.DefaultManager.AllProfilesList;
            var users = RalsalioManager.DefaultManager.UsersList;

            var currentUserId = Settings.UserId;
            // Application properties must already hold "AppSettings" as JSON; a missing key throws
            // KeyNotFoundException.
            var settings = JsonConvert.DeserializeObject<Setting>(Application.Current.Properties["AppSettings"].ToString());

            foreach (var profile in profiles)
            {
                // Counts are awaited one profile at a time, so load time grows with the number of
                // profiles.
                var chatMessageCount = await _fileService.GetChatMessageCountForUsersAsync(currentUserId, profile.Id);

                // Every profile needs a matching entry in UsersList with a Distance value, or this
                // line throws.
                var distance = users.FirstOrDefault(d => d.Id == profile.Id).Distance.Value;
                var distanceText = GetDistanceText(distance, settings.IsMetricSystemUsed);

                // Images are cached for five days, so a changed profile image at the same path can
                // stay stale that long.
                var profileImage = new UriImageSource { CachingEnabled = true, CacheValidity = TimeSpan.FromDays(5), Uri = new Uri(ImageService.GetProfileImagePath(profile.ImageName)) };

                var carouselProfile = new CarouselProfile
                {
                    Id = profile.Id,
                    Age = profile.Age,
                    Description = profile.Description,
                    Orientation = profile.Orientation,
                    Diet = profile.Diet,
                    Gender = profile.Gender,
                    ImageName = profile.ImageName,
                    IsOnline = profile.IsOnline,
                    Username = profile.Username,
                    MessageCount = chatMessageCount.ToString(),
                    ShowInteractionControls = profile.Id != currentUserId,
                    ShowEditControls = profile.Id == currentUserId,
                    Distance = distanceText,
                    ProfileImage = profileImage
                };



                CarouselProfiles.Add(carouselProfile);
            }

            // The selected id must be among the loaded profiles. Otherwise selectedProfile is
            // null, the position becomes -1 and the Username read throws.
            var selectedProfile = CarouselProfiles.FirstOrDefault(p => p.Id == _selectedUserId);
            CurrentPosition = CarouselProfiles.IndexOf(selectedProfile);
            CurrentUsername = selectedProfile.Username;

            // Items were added without replacing the collection, so the notifications force the
            // carousel to bind to the filled list and jump to the selected index.
            NotifyPropertyChanged(nameof(CarouselProfiles));
            NotifyPropertyChanged(nameof(CurrentPosition));
            NotifyPropertyChanged(nameof(CurrentUsername));
        }

        /// <summary>
        /// Returns the distance of the nearby profile with units.
        /// </summary>
        /// <param name="distance"></param>
        /// <returns></returns>
        private string GetDistanceText(double distance, bool isMetricSystemUsed)
        {
            // Rounds to whole units before choosing the unit. For example, 2.4 gives "2 miles
            // away" or "2 kilometers away". Under one unit the unrounded value is converted to
            // feet or meters, so 0.5 miles gives "2640 feet away".
            var rawDistance = distance;
            distance = Math.Round(distance, 0);
            string unit = string.Empty;

            // The same number is labelled in miles or kilometers; no conversion between the two
            // happens here.
            if (!isMetricSystemUsed)
            {
                if (distance < 1)
                {
                    distance = Math.Round(rawDistance * 5280, 0);
                    unit = distance > 1 || distance == 0 ? "feet" : "foot";
                }
                else if (distance == 1)
                {
                    unit = "mile";
                }
                else if (distance > 1)
                {
                    unit = "miles";
                }

                return distance.ToString() + " " + unit + " away";
            }

            if (distance < 1)
            {
                distance = Math.Round(rawDistance * 1000, 0);
                unit = distance > 1 || distance == 0 ? "meters" : "meter";
            }
            else if (distance == 1)
            {
                unit = "kilometer";
            }
            else if (distance > 1)
            {
                unit = "kilometers";
            }

            return distance.ToString() + " " + unit + " away";
        }

        /// <summary>
        /// Notifies that the profiles changed when the culture changes.
        /// </summary>
        /// <param name="culture">CultureInfo</param>
        protected override void OnCultureChanged(CultureInfo culture)
        {
            NotifyPropertyChanged(nameof(CarouselProfiles));
        }

        /// <summary>
        /// Mehod that updates related properties when position changes.
        /// </summary>
        /// <param name="position">The index in carousel of the profile.</param>
        private void PositionChanged(int position)
        {
            // The old position must be saved before it is overwritten.
            PreviousPosition = CurrentPosition;
            CurrentPosition = position;
            // ElementAt throws if the position is outside the loaded profiles.
            CurrentUsername = CarouselProfiles.ElementAt(position).Username;

            NotifyPropertyChanged(nameof(CurrentUsername));
            NotifyPropertyChanged(nameof(CurrentPosition));
        }
    }
}
