// The people nearby (UserListPage), the profile cards (CarouselPage), the profile page, block and
// report, and the rules they rest on (the backend's GetUsers, ProfileService's tiles, CarouselViewModel,
// UserListViewModel). The other people are seeded in the backend; each test lives at its own latitude on
// longitude -150, ten degrees from the others, so no test sees another's people.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Autofac;
using Newtonsoft.Json;
using Plugin.Geolocator.Abstractions;
using Ralsalio.AndroidHost;
using Ralsalio.Helpers;
using Ralsalio.Interfaces;
using Ralsalio.IoC;
using Ralsalio.Models;
using Ralsalio.Resx;
using Ralsalio.ViewModels;
using UXDivers.Artina.Shared;
using Xamarin.Forms;
using Xunit;
using ActionSheetArguments = Xamarin.Forms.Internals.ActionSheetArguments;
using AlertArguments = Xamarin.Forms.Internals.AlertArguments;
using CardsPage = Ralsalio.Views.UserList.CarouselPage;
using SwitchCell = AiForms.Renderers.SwitchCell;

namespace Ralsalio.Tests
{
    [Collection("App")]
    public class PeopleTests
    {
        /// <summary>
        /// Every seeded person and every device position uses this longitude, so each distance
        /// depends only on the difference in latitude.
        /// </summary>
        const double Lon = -150;

        /// <summary>Kilometres in one step (0.01 degree of latitude) on the backend's earth (radius 6371 km).</summary>
        const double KmPerStep = 6371 * Math.PI / 180 / 100;

        /// <summary>
        /// The unit the UI tests expect follows the region the test process runs under.
        /// </summary>
        static readonly bool Metric = RegionInfo.CurrentRegion.IsMetric;

        readonly AppFixture app;

        /// <summary>
        /// The shared fixture whose State holds the seeded backend's profiles, locations, sessions,
        /// blocks and reports.
        /// </summary>
        public PeopleTests(AppFixture app) => this.app = app;

        /// <summary>A vegan straight man of 35 in the backend, the given steps south of the latitude.</summary>
        string Seed(string name, double lat, double steps, string diet = "Vegan", string imageName = null)
        {
            // A fresh id on each call, so seeds with the same name never collide.
            var id = "sid:" + Guid.NewGuid().ToString("N");
            // Written straight into the backend's state; seeded people are never online.
            app.State.Profiles[id] = new JsonObject
            {
                ["Id"] = id, ["Username"] = name, ["Age"] = 35, ["Gender"] = "Male", ["Orientation"] = "Straight",
                ["Diet"] = diet, ["Description"] = "Cooks dal", ["ImageName"] = imageName, ["IsOnline"] = false
            };
            // Steps are hundredths of a degree south. For example, Seed(name, 50, 20) stands at
            // (49.8, -150).
            app.State.Locations[id] = (lat - steps / 100, Lon);
            return id;
        }

        /// <summary>The person at the device stands at the latitude, signs up and sees the People tab.</summary>
        UserListPage SignUpAt(double? lat, string name, out string me)
        {
            // Each test starts from LoginPage whatever the test before it left on screen.
            Flows.SignedOut();
            // The person first closes what earlier visits left on screen.
            while (Ui.Run(() => HostSetup.Activity.DialogsOnScreen.FirstOrDefault()) is object left)
                HostSetup.Answer(left is AlertArguments alert ? alert.Cancel : ((ActionSheetArguments)left).Cancel);
            // Sent as "lat,lon" in invariant culture, for example "50,-150". A null latitude
            // clears the value, which is how the no-position test gets a device without a
            // position.
            Ui.Device("RALSALIO_DEVICE_POSITION", lat.HasValue ? FormattableString.Invariant($"{lat},{Lon}") : "");
            // SignUp returns Settings.UserId, the profile id the backend knows this person by.
            me = Flows.SignUp(name);
            return Ui.OnScreen<UserListPage>();
        }

        /// <summary>
        /// Ui.Eventually keeps polling while this returns null. It stops once the list holds
        /// exactly count users and the loading label is hidden. The count includes the person at
        /// the device.
        /// </summary>
        static List<User> Loaded(UserListPage page, int count) =>
            Ui.Eventually(() => page.BindingContext is UserListViewModel vm && vm.Users?.Count == count && !page.FindByName<View>("labelLoading").IsVisible ? vm.Users : null, 60);

        /// <summary>
        /// Finds the view CollectionView "ListUsers" shows for that user.
        /// </summary>
        static View Tile(UserListPage page, User user) => Ui.Item(Ui.Named<CollectionView>(page, "ListUsers"), user);

        /// <summary>Taps a tile; the cards show, built.</summary>
        static (CardsPage, CarouselView, CarouselViewModel) OpenCards(UserListPage page, User user)
        {
            Ui.Tap(Tile(page, user));
            var cards = Ui.OnScreen<CardsPage>();
            // The carousel is polled because the cards page may still be building its content
            // after it shows.
            return (cards, Ui.Eventually(() => cards.Content as CarouselView), (CarouselViewModel)cards.BindingContext);
        }

        /// <summary>
        /// Waits, with a limit of 60, for the first dialog on screen that is of type T.
        /// </summary>
        static T Dialog<T>() where T : class => Ui.Eventually(() => HostSetup.Activity.DialogsOnScreen.FirstOrDefault() as T, 60);

        /// <summary>
        /// Starts the work on the main thread, then blocks the test thread until the task
        /// completes. GetResult rethrows the task's own exception rather than an
        /// AggregateException.
        /// </summary>
        static T Await<T>(Func<Task<T>> work) => Ui.Run(work).GetAwaiter().GetResult();

        [Fact]
        public void PeopleTabShowsMatchingNearPeople()
        {
            const double lat = 50;
            var ana = Seed("Ana", lat, 1);
            var bo = Seed("Bo", lat, 20);
            Seed("Far", lat, 300);
            Seed("Veg", lat, 5, "Vegetarian");
            var page = SignUpAt(lat, "People Tab", out var me);
            // Four users: the person, plus the people 1, 5 and 20 steps away. The person 300 steps
            // away (about 334 km) is beyond the default range, which the three-user check below
            // confirms.
            Loaded(page, 4);
            // The backend must have stored the device's exact position for this person before the
            // settings change.
            Ui.Until(() => app.State.Locations.TryGetValue(me, out var at) && at == (lat, Lon));

            // The person leaves vegetarians out in the settings and comes back to the list.
            var tabs = Ui.Run(() => HostSetup.Activity.PagesOnScreen.OfType<TabsPage>().Single());
            // The second toolbar item of the tabs opens SettingsPage.
            Ui.Click(tabs.ToolbarItems[1]);
            var settings = Ui.OnScreen<SettingsPage>();
            Ui.Run(() => settings.FindByName<SwitchCell>("switchVegetarians").On = false);
            // Waits for the tabs to sign in again before reading the list, so the reload reflects
            // the changed setting.
            Flows.BackToTabs();
            var users = Loaded(page, 3);

            // The person comes first, then the others nearest first.
            Assert.Equal(new[] { me, ana, bo }, users.Select(u => u.Id));
            // With 1.609344 km per mile, one step is 1.112 km or 0.691 miles, and 20 steps are
            // 22.24 km or 13.82 miles, checked to three decimals.
            double unit = Metric ? 1 : 1.609344;
            Assert.Equal(KmPerStep / unit, users[1].Distance.Value, 3);
            Assert.Equal(20 * KmPerStep / unit, users[2].Distance.Value, 3);
            var tile = Tile(page, users[1]);
            Ui.WithText<Label>(tile, "Ana");
            // The tile shows the distance to one decimal in the current culture, so 1.112 shows as
            // 1.1 and 0.691 as 0.7.
            Ui.WithText<Label>(tile, Metric ? 1.1.ToString() : 0.7.ToString());
        }

        [Fact]
        public void TileOpensCardsAtThatPerson()
        {
            const double lat = 40;
            Seed("Cy", lat, 1);
            Seed("Dee", lat, 2);
            var page = SignUpAt(lat, "People Cards", out var me);
            // Index 2 of the loaded list is the person two steps away, since the list runs me,
            // then one step, then two steps.
            var (cards, carousel, vm) = OpenCards(page, Loaded(page, 3)[2]);

            // The cards open at the tapped person's index, and the title shows that person's name.
            Assert.Equal(2, Ui.Run(() => carousel.Position));
            Assert.Equal("Dee", Ui.Run(() => cards.Title));
            var dee = Ui.Item(carousel, vm.CarouselProfiles[2]);
            // Two steps are 2.22 km, which shows as "2 kilometers away", or 1.38 miles, which
            // shows as "1 mile away".
            Ui.WithText<Label>(dee, Metric ? "2 kilometers away" : "1 mile away");
            Assert.True(Ui.Run(() => ((View)Ui.WithText<Label>(dee, AppResources.LabelReport).Parent).IsVisible));
            var mine = Ui.Item(carousel, vm.CarouselProfiles[0]);
            // The person's own card, at index 0, offers Edit Profile and hides Report.
            Assert.True(Ui.Run(() => ((View)Ui.WithText<Label>(mine, AppResources.StringEditProfile).Parent).IsVisible));
            Assert.False(Ui.Run(() => ((View)Ui.WithText<Label>(mine, AppResources.LabelReport).Parent).IsVisible));

            // A swipe to the card before.
            Ui.Run(() => carousel.Position = 1);
            // Setting the position to 1 stands in for a swipe; both the title and the view model
            // must follow it.
            Ui.Until(() => cards.Title == "Cy" && vm.CurrentPosition == 1);
        }

        [Fact]
        public void BlockOnCardDropsPersonFromList()
        {
            const double lat = 30;
            var eve = Seed("Eve", lat, 1);
            var page = SignUpAt(lat, "People Block", out var me);
            var (_, carousel, vm) = OpenCards(page, Loaded(page, 2)[1]);

            // The card shown is the one at the view model's current position, which is the tapped
            // person.
            var card = Ui.Item(carousel, vm.CarouselProfiles[vm.CurrentPosition]);
            Ui.Tap((View)Ui.WithText<Label>(card, AppResources.LabelReport).Parent);
            Assert.Equal("Block or report user", Dialog<ActionSheetArguments>().Title);
            var token = Settings.AuthToken;
            HostSetup.Answer("Block");

            Ui.OnScreen<UserListPage>();
            // Once blocked, the person drops out and only the signed-in person is left.
            Assert.Equal(new[] { me }, Loaded(page, 1).Select(u => u.Id));
            Flows.TabsSignedInAgain(token);
            // The backend must record a block with this person as reporter and the seeded person
            // as target.
            Assert.Contains(app.State.Blocks, b => b.ReporterUserId == me && b.UserId == eve);
            Ui.Until(() => page.FindByName<View>("labelWarning").IsVisible);
        }

        [Fact]
        public void ProfilePageFromChatAvatarShowsPersonAndReports()
        {
            const double lat = 20;
            var fay = Seed("Fay", lat, 1);
            var page = SignUpAt(lat, "People Profile", out var me);
            Loaded(page, 2);

            // A message from Fay is on the device; the person pulls the list to refresh it.
            App.ConversationDatabase.SaveChatMessagesAsync(new ChatItem { FromUserId = fay, ToUserId = me, OtherPartyUserId = fay, Body = "Hi", When = DateTime.Now, IsInbound = true }).Wait();
            // Refreshing picks up the stored inbound message, and the badge of "1" counts it.
            Ui.Run(() => ((UserListViewModel)page.BindingContext).RefreshCommand.Execute(null));
            Ui.Until(() => RalsalioManager.DefaultManager.DashboardUsers.Any(u => u.Id == fay && u.BadgeText == "1"));

            // The avatar of Fay's message in the chat opens her profile.
            var message = Ui.Run(() => new ChatLeftMessageItemTemplate { BindingContext = new ChatMessage(new ChatUser("Fay", null, fay), me, DateTime.Now, "Hi") });
            // A left-side message template is built by hand and its avatar tapped, as in the chat.
            Ui.Tap(Ui.Run(() => message.Descendants().OfType<CircleImage>().Single()));
            var profile = Ui.OnScreen<ProfilePage>();
            Ui.Until(() => profile.FindByName<Label>("headerUsername").Text == "Fay");
            // The values come from the seed: 35, Male, Straight, Vegan. The bubble repeats the one
            // unread message.
            Assert.Equal(new[] { "35", "Male", "Straight", "Vegan", "1 mile away", "1" },
                new[] { "labelAge", "labelGender", "labelOrientation", "labelDiet", "DistanceLabel", "chatBubbleLabel" }.Select(n => Ui.Named<Label>(profile, n).Text));

            Ui.Tap(Ui.Named<View>(profile, "blockLayout"));
            Dialog<ActionSheetArguments>();
            HostSetup.Answer("Report");
            // Choosing Report leads to a second dialog, an alert, before the report is sent.
            Assert.Equal("Report user", Dialog<AlertArguments>().Title);
            HostSetup.Answer("Close");
            Ui.Until(() => app.State.Reports.Any(r => r.ReporterUserId == me && r.UserId == fay));
            // Returns to the tabs and waits for the new sign-in, so the next test's sign-in does
            // not overlap it.
            Flows.BackToTabs();
        }

        [Fact]
        public void WithoutPositionPeopleTabSaysLocationUnavailable()
        {
            SignUpAt(null, "People Nowhere", out var me);
            // With no device position the tab raises an alert instead of loading people.
            var alert = Dialog<AlertArguments>();
            Assert.Equal("Location unavailable", alert.Title);
            HostSetup.Answer(alert.Cancel);
            // Without a position, no location is stored for the person.
            Assert.False(app.State.Locations.ContainsKey(me));
        }

        [Fact]
        public async Task GetUsersFiltersBySettingAndDistanceNearestFirst()
        {
            const double lat = 10;
            // The caller stands exactly at the latitude, zero steps away.
            var me = Seed("Caller", lat, 0);
            var token = Guid.NewGuid().ToString();
            // A session made by hand maps this token to the caller; the request sends it in
            // X-ZUMO-AUTH.
            app.State.Sessions[token] = me;
            var near = Seed("Near", lat, 1);
            var mid = Seed("Mid", lat, 5);
            var far = Seed("Far", lat, 100);
            Seed("Close", lat, 0.05);
            Seed("Veg", lat, 2, "Vegetarian");
            // Each entry changes one field on a fresh person two steps away so the filter drops
            // them: Female, Gay, age 70 over MaxAge 60, or a test user while showTestUsers is
            // false.
            foreach (var (key, value) in new (string, JsonNode)[] { ("Gender", "Female"), ("Orientation", "Gay"), ("Age", 70), ("TestUser", true) })
                app.State.Profiles[Seed("Other", lat, 2)][key] = value;
            // A person the caller has blocked, also two steps away.
            app.State.Blocks.Enqueue((me, Seed("Blocked", lat, 2), DateTime.UtcNow));
            // A profile whose location is removed, so it has no distance.
            app.State.Locations.TryRemove(Seed("Nowhere", lat, 2), out _);

            using var http = new HttpClient();
            async Task<JsonArray> GetUsers(bool metric)
            {
                // Male, straight, non-vegetarian people aged up to 60, from 1 to 100 units away,
                // in kilometres or miles as metric says.
                var setting = new Setting { ShowGenderMale = true, ShowStraightOrientation = true, ShowVegetarians = false, MaxAge = 60, MinDistance = 1, MaxDistance = 100, IsMetricSystemUsed = metric };
                var request = new HttpRequestMessage(HttpMethod.Post, $"{Constants.ApplicationURL}/api/Profile/GetUsers?longitude={Lon}&latitude={lat}&showTestUsers=false")
                {
                    Content = new StringContent(JsonConvert.SerializeObject(setting), Encoding.UTF8, "application/json")
                };
                request.Headers.Add("X-ZUMO-AUTH", token);
                var response = await http.SendAsync(request);
                response.EnsureSuccessStatusCode();
                return (JsonArray)JsonNode.Parse(await response.Content.ReadAsStringAsync());
            }

            // 1 to 100 km: near (1.1 km) and mid (5.6 km); far (111 km) is too far, close (56 m) too near.
            var rows = await GetUsers(true);
            // The caller is listed first even at distance 0, below MinDistance; the others follow
            // nearest first.
            Assert.Equal(new[] { me, near, mid }, rows.Select(r => (string)r["userId"]));
            // The raw distance is in metres: 5 steps are 5 × 1111.95, about 5560 m, compared to
            // whole metres.
            Assert.Equal(5 * KmPerStep * 1000, (double)rows[2]["distance"], 0);
            Assert.Equal("Mid", (string)rows[2]["profile"]["Username"]);
            // 1 to 100 miles: mid (3.5 miles) and far (69 miles); near (0.7 miles) is too near.
            Assert.Equal(new[] { me, mid, far }, (await GetUsers(false)).Select(r => (string)r["userId"]));
        }

        [Fact]
        public void ProfileServiceMakesTilesInTheSettingsUnit()
        {
            const double lat = 0;
            var max = Seed("Maximiliano", lat, 5, imageName: "max.png");
            var bo = Seed("Bo", lat, 20);
            var page = SignUpAt(lat, "People Tiles", out var me);
            Loaded(page, 3);
            var service = AppContainer.Container.Resolve<IProfileService>();
            var stored = Ui.Run(() => Application.Current.Properties["AppSettings"]);
            try
            {
                foreach (var (metric, unit) in new[] { (true, 1), (false, 1.609344) })
                {
                    var setting = JsonConvert.DeserializeObject<Setting>(stored.ToString());
                    setting.IsMetricSystemUsed = metric;
                    Ui.Run(() => Application.Current.Properties["AppSettings"] = JsonConvert.SerializeObject(setting));
                    // Runs the service on the main thread and waits for its users and profiles.
                    var (users, profiles) = Await(() => service.GetAllNearbyProfilesAsync(new Position { Latitude = lat, Longitude = Lon }));

                    // Users and profiles come in the same order: the person, then nearest first.
                    Assert.Equal(new[] { me, max, bo }, users.Select(u => u.Id));
                    Assert.Equal(new[] { me, max, bo }, profiles.Select(p => p.Id));
                    // Only the person at the device is online.
                    Assert.Equal(new[] { true, false, false }, users.Select(u => u.IsOnline));
                    // Long names are cut to seven letters plus "...", so "Maximiliano" becomes
                    // "Maximil..."; short names stay whole.
                    Assert.Equal(new[] { "Maximil...", "Bo" }, users.Skip(1).Select(u => u.Name));
                    // Five steps are 5.56 km or 3.455 miles, in the unit set for this pass.
                    Assert.Equal(5 * KmPerStep / unit, users[1].Distance.Value, 3);
                    Assert.Equal(new Uri(Constants.ProfileImagePath + "max.png"), ((UriImageSource)users[1].BackgroundImage).Uri);
                    // With no image name, the tile uses the placeholder file instead of a URI.
                    Assert.Equal("loading_placeholder.png", ((FileImageSource)users[2].BackgroundImage).File);
                }
            }
            finally
            {
                // The stored settings are put back even when an assertion fails, so later tests
                // see the person's own settings.
                Ui.Run(() => Application.Current.Properties["AppSettings"] = stored);
            }
        }

        [Theory]
        [InlineData(true, "0 meters away|300 meters away|1 kilometer away|2 kilometers away")]
        [InlineData(false, "0 feet away|1584 feet away|1 mile away|2 miles away")]
        public void CarouselViewModelTextsDistancesAndFollowsSwipes(bool metric, string texts)
        {
            var manager = RalsalioManager.DefaultManager;
            // The app's lists and settings are saved to be restored in finally.
            var (users, profiles, stored) = Ui.Run(() => (manager.UsersList, manager.AllProfilesList, Application.Current.Properties["AppSettings"]));
            // Distances in the settings' unit. In kilometres, 0.3 shows as 300 meters and 2.4 as 2
            // kilometers. In miles, 0.3 × 5280 gives 1584 feet.
            var distances = new[] { 0, 0.3, 1, 2.4 };
            var ids = distances.Select(_ => Guid.NewGuid().ToString()).ToList();
            try
            {
                // The lists are set and read in one go on the main thread, so no reload of the app's own lists comes between.
                var (vm, load) = Ui.Run(() =>
                {
                    Application.Current.Properties["AppSettings"] = JsonConvert.SerializeObject(new Setting { IsMetricSystemUsed = metric });
                    manager.AllProfilesList = ids.Select((id, i) => new Profile { Id = id, Username = "P" + i }).ToList();
                    manager.UsersList = ids.Select((id, i) => new User { Id = id, Distance = distances[i] }).ToList();
                    // The factory takes the id to open at; ids[2] is the third profile, named
                    // "P2".
                    var model = AppContainer.Container.Resolve<CarouselViewModel.Factory>()(ids[2]);
                    // Loading starts in the same main-thread run, then the test thread waits for
                    // it below.
                    return (model, model.LoadProfiles());
                });
                load.GetAwaiter().GetResult();

                Assert.Equal(texts.Split('|'), vm.CarouselProfiles.Select(p => p.Distance));
                Assert.Equal((2, "P2"), (vm.CurrentPosition, vm.CurrentUsername));
                var changed = new List<string>();
                // Records every property change so the swipe's notification of CurrentUsername can
                // be checked.
                vm.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
                Ui.Run(() => vm.PositionChangedCommand.Execute(3));
                // After moving to position 3, the earlier position 2 becomes PreviousPosition.
                Assert.Equal((3, 2, "P3"), (vm.CurrentPosition, vm.PreviousPosition, vm.CurrentUsername));
                Assert.Contains(nameof(vm.CurrentUsername), changed);
            }
            finally
            {
                Ui.Run(() =>
                {
                    (manager.UsersList, manager.AllProfilesList) = (users, profiles);
                    Application.Current.Properties["AppSettings"] = stored;
                });
            }
        }

        [Fact]
        public void UserListViewModelUsesCacheUnlessForcedOrEmpty()
        {
            const double lat = -10;
            var gil = Seed("Gil", lat, 1);
            var page = SignUpAt(lat, "People Cache", out var me);
            Loaded(page, 2);
            var manager = RalsalioManager.DefaultManager;
            // A view model instance resolved apart from the one on the page, so its loads can be
            // driven directly.
            var vm = (UserListViewModel)AppContainer.Container.Resolve<IUserListViewModel>();
            // Sets the app's cached list and starts the load in one main-thread run, then returns
            // the number of users the load reports.
            int Load(List<User> cache, Position position, bool force)
            {
                return Await(() =>
                {
                    manager.UsersList = cache;
                    return vm.LoadUsersAsync(position, force);
                });
            }

            var cached = new List<User> { new User { Id = "cached" } };
            // A non-empty cache that is not forced is used as it is, the same list object.
            Assert.Equal(1, Load(cached, null, false));
            Assert.Same(cached, vm.Users);
            // Forced, at the device's position.
            Assert.Equal(2, Load(cached, null, true));
            Assert.Equal(new[] { me, gil }, vm.Users.Select(u => u.Id));
            // The fetched users, and their profiles, become the app's cached lists.
            Assert.Same(vm.Users, manager.UsersList);
            Assert.Equal(new[] { me, gil }, manager.AllProfilesList.Select(p => p.Id));
            // An empty cache loads at the given position, 4 degrees from Gil: only the person.
            Assert.Equal(1, Load(new List<User>(), new Position { Latitude = lat - 4, Longitude = Lon }, false));
            Assert.Equal(me, vm.Users.Single().Id);
            // A forced load fails while the device's location is off; the list can be refreshed after it.
            Ui.Device("RALSALIO_DEVICE_POSITION", "");
            // With the device position cleared, a forced load throws GeolocationException.
            Assert.Throws<GeolocationException>(() => Load(cached, null, true));
            // The refresh command must still be executable after the failed load.
            Assert.True(Ui.Run(() => vm.RefreshCommand.CanExecute()));
        }
    }
}
