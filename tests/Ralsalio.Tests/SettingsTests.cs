// The filter settings, the main menu and its pages, the theme and share, through the app's pages as
// the start joins them; then the rules they rest on (Setting.Equals, saving only on a change, SettingsService).
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using AiForms.Renderers;
using Autofac;
using Newtonsoft.Json;
using Ralsalio.AndroidHost;
using Ralsalio.Interfaces;
using Ralsalio.IoC;
using Ralsalio.Models;
using Xamarin.Forms;
using Xunit;
using EntryCell = AiForms.Renderers.EntryCell;
using SwitchCell = AiForms.Renderers.SwitchCell;

namespace Ralsalio.Tests
{
    /// <summary>
    /// Shares the "App" collection, so these tests never run alongside the push and rules tests
    /// that use the same app.
    /// </summary>
    [Collection("App")]
    public class SettingsTests
    {
        /// <summary>
        /// These are names of cells on SettingsPage, in the order Shown reports them.
        /// </summary>
        static readonly string[] Switches = { "switchVegans", "switchVegetarians", "switchMale", "switchFemale", "genderOther", "switchGay", "switchLesbian", "switchStraight", "switchBi", "switchOther" };
        static readonly string[] Entries = { "minAgeEntry", "maxAgeEntry", "minDistanceEntry", "maxDistanceEntry" };

        readonly AppFixture app;

        public SettingsTests(AppFixture app) => this.app = app;

        /// <summary>
        /// The last TabsPage on screen is the one whose toolbar is tapped. Index 1 opens the
        /// settings and index 0 shares.
        /// </summary>
        static TabsPage Tabs() => Ui.Run(() => HostSetup.Activity.PagesOnScreen.OfType<TabsPage>().Last());

        /// <summary>
        /// Reads back what was saved under "AppSettings", not what the page shows.
        /// </summary>
        static Setting Stored() => Ui.Run(() => JsonConvert.DeserializeObject<Setting>(Application.Current.Properties["AppSettings"].ToString()));

        /// <summary>Taps the settings button of the tabs' toolbar.</summary>
        static SettingsPage OpenSettings()
        {
            Ui.Click(Ui.Run(() => Tabs().ToolbarItems[1]));
            return Ui.OnScreen<SettingsPage>();
        }

        /// <summary>What the page shows: the switches that are on, then the entries' texts.</summary>
        static string Shown(SettingsPage page) => Ui.Run(() => string.Join(" ",
            Switches.Where(n => page.FindByName<SwitchCell>(n).On).Concat(Entries.Select(n => page.FindByName<EntryCell>(n).ValueText))));

        /// <summary>Types the text into an entry of the page and taps done.</summary>
        static void Enter(SettingsPage page, string cell, string text) => Ui.Run(() =>
        {
            // Each EntryCell holds one Entry. Setting its text and then sending Completed is the
            // point at which the page takes or refuses the value.
            var entry = page.FindByName<EntryCell>(cell).View.Descendants().OfType<Entry>().Single();
            entry.Text = text;
            entry.SendCompleted();
        });

        [Fact]
        public void FilterSettingsAreKeptAndReloadThePeopleList()
        {
            // Someone near the place the person signs up at: a straight vegan man of 40.
            string neighbour = "sid:settings-neighbour";
            // The neighbour has the same position as the device, so only the age filter set below
            // can take them out of the list.
            app.State.Profiles[neighbour] = new JsonObject { ["id"] = neighbour, ["Username"] = "Neighbour", ["Age"] = 40, ["Gender"] = "Male", ["Orientation"] = "Straight", ["Diet"] = "Vegan" };
            app.State.Locations[neighbour] = (-41.29, 174.78);
            Ui.Device("RALSALIO_DEVICE_POSITION", "-41.29,174.78");
            Flows.SignedOut();
            string me = Flows.SignUp("Settings Person", gender: "Female", orientation: "Straight");
            var people = (UserListViewModel)Ui.OnScreen<UserListPage>().BindingContext;
            Ui.Until(() => people.Users?.Any(u => u.Id == neighbour) == true);

            var page = OpenSettings();
            // The defaults for a straight woman: vegans, vegetarians, men and straight on, ages 18
            // to 99 and distance 0 to 160. They match the "Straight", "Female" row of the theory
            // below.
            Assert.Equal("switchVegans switchVegetarians switchMale switchStraight 18 99 0 160", Shown(page));
            Assert.Equal("DISTANCE RANGE IN KM", Ui.Run(() => page.FindByName<Section>("distanceRangeSection").Title));
            Enter(page, "minAgeEntry", "16");
            // 16 is below the lowest age allowed, so the entry goes back to 18.
            Assert.Equal("18", Ui.Run(() => page.FindByName<EntryCell>("minAgeEntry").ValueText));
            Enter(page, "maxAgeEntry", "35");
            // Non-numeric text is refused, and the maximum stays 35, as the stored values show.
            Enter(page, "maxAgeEntry", "thirty");

            Flows.BackToTabs();
            // Back on the tabs, the list reloads. The neighbour, aged 40, falls outside 18 to 35,
            // while the person's own entry stays.
            Ui.Until(() => people.Users?.Any(u => u.Id == neighbour) == false && people.Users.Any(u => u.Id == me), 60);
            var stored = Stored();
            Assert.Equal((18, 35), (stored.MinAge, stored.MaxAge));
            // Properties are written to ApplicationProperties.xml under the fixture's home, and
            // only after a delay, so the file is polled.
            Ui.Until(() => File.ReadAllText(Path.Combine(app.Home, "Documents", "ApplicationProperties.xml")).Contains("\"MinAge\":18,\"MaxAge\":35"));
        }

        [Fact]
        public void LeavingUnchangedSettingsSavesNothing()
        {
            Ui.Device("RALSALIO_DEVICE_POSITION", "-43.53,172.63");
            Flows.SignedOut();
            Flows.SignUp("Settings Unchanged Person");
            // As stored on a device whose region counts in miles.
            Ui.Run(() => Application.Current.Properties["AppSettings"] = JsonConvert.SerializeObject(new Setting { ShowGenderMale = true, ShowStraightOrientation = true }));
            // Kept as a reference. Assert.Same below then proves nothing was written, not just
            // that an equal value was.
            var before = Ui.Run(() => Application.Current.Properties["AppSettings"]);
            int reloads = 0;
            var listener = new object();
            MessagingCenter.Subscribe<SettingsPage>(listener, "ForceUpdateUserList", sender => reloads++);
            try
            {
                var page = OpenSettings();
                // IsMetricSystemUsed is false in the stored setting, so the section counts in
                // miles.
                Assert.Equal("DISTANCE RANGE IN MILES", Ui.Run(() => page.FindByName<Section>("distanceRangeSection").Title));
                // Each change is either refused (16, "far") or undone (the vegans switch). The
                // settings stay equal to the stored ones, so leaving saves nothing and sends no
                // ForceUpdateUserList.
                Enter(page, "minAgeEntry", "16");
                Enter(page, "maxDistanceEntry", "far");
                Ui.Run(() => page.FindByName<SwitchCell>("switchVegans").On = false);
                Ui.Run(() => page.FindByName<SwitchCell>("switchVegans").On = true);
                Flows.BackToTabs();
                Assert.Same(before, Ui.Run(() => Application.Current.Properties["AppSettings"]));
                Assert.Equal(0, Ui.Run(() => reloads));
            }
            finally
            {
                MessagingCenter.Unsubscribe<SettingsPage>(listener, "ForceUpdateUserList");
            }
        }

        [Fact]
        public void SettingsAreEqualWhenTheirFiltersAre()
        {
            Assert.True(new Setting().Equals(new Setting { IsMetricSystemUsed = true, ShowTestUsers = true }));
            // Every property but IsMetricSystemUsed is flipped, if bool, or raised by one, if int.
            // Each change must break equality in both directions. The cast expects every such
            // property to be bool or int.
            foreach (var filter in typeof(Setting).GetProperties().Where(p => p.Name != nameof(Setting.IsMetricSystemUsed)))
            {
                var changed = new Setting();
                filter.SetValue(changed, filter.PropertyType == typeof(bool) ? !(bool)filter.GetValue(changed) : (object)((int)filter.GetValue(changed) + 1));
                Assert.False(new Setting().Equals(changed), filter.Name);
                Assert.False(changed.Equals(new Setting()), filter.Name);
            }
        }

        /// <summary>The person's own orientation and gender set whom the filter shows (M F O genders; S G L B O orientations).</summary>
        [Theory]
        [InlineData("Straight", "Male", "F", "S")]
        [InlineData("Straight", "Female", "M", "S")]
        [InlineData("Straight", "Other", "MFO", "S")]
        [InlineData("Gay", "Male", "M", "G")]
        [InlineData("Gay", "Female", "F", "L")]
        [InlineData("Gay", "Other", "MFO", "SGLBO")]
        [InlineData("Lesbian", "Male", "F", "L")]
        [InlineData("Bi", "Female", "MFO", "GLB")]
        [InlineData("Other", "Male", "MFO", "SGLBO")]
        [InlineData("Unknown", "Male", "", "")]
        public void SettingsServiceFiltersByOwnOrientationAndGender(string orientation, string gender, string genders, string orientations)
        {
            // The original value is put back in finally so later tests see the app's own settings.
            var saved = Ui.Run(() => Application.Current.Properties["AppSettings"]);
            try
            {
                // MinAge 30 is seeded to show the service keeps values it doesn't filter on. It
                // still rewrites IsMetricSystemUsed from the region.
                Ui.Run(() => Application.Current.Properties["AppSettings"] = JsonConvert.SerializeObject(new Setting { MinAge = 30 }));
                Ui.Run(() => AppContainer.Container.Resolve<ISettingsService>().UpdateAppSettingsAsync(orientation, gender)).Wait();
                var s = Stored();
                // Worked example from the rows above: "Bi", "Female" turns on all three genders
                // and the gay, lesbian and bi orientations. "Unknown" turns every switch off.
                Assert.Equal(genders, (s.ShowGenderMale ? "M" : "") + (s.ShowGenderFemale ? "F" : "") + (s.ShowGenderOther ? "O" : ""));
                Assert.Equal(orientations, (s.ShowStraightOrientation ? "S" : "") + (s.ShowGayOrienatation ? "G" : "") + (s.ShowLesbianOrienatation ? "L" : "")
                    + (s.ShowBiOrientation ? "B" : "") + (s.ShowOtherOrienation ? "O" : ""));
                Assert.Equal((30, System.Globalization.RegionInfo.CurrentRegion.IsMetric), (s.MinAge, s.IsMetricSystemUsed));
            }
            finally
            {
                Ui.Run(() => Application.Current.Properties["AppSettings"] = saved);
            }
        }

        [Fact]
        public void SettingsServiceSwitchesOrientationsOnOnly()
        {
            var saved = Ui.Run(() => Application.Current.Properties["AppSettings"]);
            try
            {
                var service = AppContainer.Container.Resolve<ISettingsService>();
                Ui.Run(() => Application.Current.Properties["AppSettings"] = JsonConvert.SerializeObject(new Setting()));
                // Run twice: the genders are replaced each time (men for Bi, then only women for
                // Straight). The orientations switched on for Bi stay on, and Straight adds its
                // own.
                Ui.Run(() => service.UpdateAppSettingsAsync("Bi", "Male")).Wait();
                Ui.Run(() => service.UpdateAppSettingsAsync("Straight", "Male")).Wait();
                var s = Stored();
                Assert.Equal((false, true, false), (s.ShowGenderMale, s.ShowGenderFemale, s.ShowGenderOther));
                Assert.True(s.ShowStraightOrientation && s.ShowBiOrientation && s.ShowGayOrienatation && s.ShowLesbianOrienatation);
            }
            finally
            {
                Ui.Run(() => Application.Current.Properties["AppSettings"] = saved);
            }
        }

        [Fact]
        public void MainMenuOpensEachPageInTheDetail()
        {
            Flows.SignedOut();
            Flows.SignUp("Menu Person");
            var root = Ui.Run(() => (RootPage)Application.Current.MainPage);
            var menu = (SamplesViewModel)root.BindingContext;
            // The single ListView of the master pane holds the menu, grouped by category as
            // SamplesGroupedByCategory is.
            var list = Ui.Run(() => root.Master.Descendants().OfType<ListView>().Single());
            for (int group = 0; group < menu.SamplesGroupedByCategory.Count; group++)
            {
                for (int item = 0; item < menu.SamplesGroupedByCategory[group].Count; item++)
                {
                    var sample = menu.SamplesGroupedByCategory[group][item];
                    Ui.Run(() =>
                    {
                        // The flyout is opened first, and the condition below demands that the tap
                        // closes it again.
                        root.IsPresented = true;
                        list.NotifyRowTapped(group, item);
                    });
                    // The right page counts only once it is on screen with the flyout closed, and
                    // it must sit on the Detail's navigation stack.
                    var page = Ui.Eventually(() => HostSetup.Activity.PagesOnScreen.LastOrDefault(p => p.GetType() == sample.PageType && !root.IsPresented));
                    Assert.Contains(page, Ui.Run(() => root.Detail.Navigation.NavigationStack));
                    if (page is WebViewPage)
                        Assert.Equal("http://app.example/home", Ui.Run(() => ((UrlWebViewSource)page.Descendants().OfType<WebView>().Single().Source).Url));
                    // Going back to the tabs after each item lets every tap start from the same
                    // place.
                    Flows.BackToTabs();
                }
            }

            // A category heading opens the category's list.
            Ui.Run(() => root.IsPresented = true);
            // Taps the header view of the second group, which opens that category's list.
            Ui.Tap(Ui.Run(() => ((ViewCell)((ITemplatedItemsList<Cell>)list.TemplatedItems).GetGroup(1).HeaderContent).View));
            var category = (SampleCategoryViewModel)Ui.OnScreen<SamplesListFromCategoryPage>().BindingContext;
            Assert.Equal(menu.SamplesCategories[1].Name, category.Name);
            Assert.Equal(menu.SamplesCategories[1].SamplesList.Select(s => s.PageType), category.SamplesList.Select(s => s.PageType));
            // Opening the category closes the flyout.
            Assert.False(Ui.Run(() => root.IsPresented));
            Flows.BackToTabs();
        }

        [Fact]
        public void DeviceThemeChangePicksTheThemeDictionary()
        {
            try
            {
                // App.Init picked the theme of the device as the start found it (Light).
                Ui.Until(() => Application.Current.Resources.MergedDictionaries.Single() is GrialLightTheme);
                // With the device theme set to Dark, ThemeChanged swaps the single merged
                // dictionary for the dark one. "Unspecified" then falls back to the light one.
                Ui.Device("RALSALIO_DEVICE_THEME", "Dark");
                HostSetup.ThemeChanged();
                Ui.Until(() => Application.Current.Resources.MergedDictionaries.Single() is GrialDarkTheme);
                Ui.Device("RALSALIO_DEVICE_THEME", "Unspecified");
                HostSetup.ThemeChanged();
                Ui.Until(() => Application.Current.Resources.MergedDictionaries.Single() is GrialLightTheme);
            }
            finally
            {
                // Clearing the value and signalling again leaves the theme as the start found it,
                // for the tests that follow.
                Ui.Device("RALSALIO_DEVICE_THEME", null);
                HostSetup.ThemeChanged();
            }
        }

        [Fact]
        public void ShareHandsTheShareTextToTheDevice()
        {
            Flows.SignedOut();
            Flows.SignUp("Share Person");
            // The last request is kept so that only a request made after the tap counts. The
            // comparison is by reference.
            var before = Xamarin.Essentials.Share.LastRequest;
            Ui.Click(Ui.Run(() => Tabs().ToolbarItems[0]));
            var shared = Ui.Eventually(() => Xamarin.Essentials.Share.LastRequest != before ? Xamarin.Essentials.Share.LastRequest : null);
            // Toolbar item 0 shares this title, the download link and a text that begins with the
            // invitation checked on the next line.
            Assert.Equal(("Tendrils - Vegan Dating", "http://app.example/home/download"), (shared.Title, shared.Uri));
            Assert.StartsWith("I'm using Tendrils to connect and chat with other vegans", shared.Text);
        }
    }
}
