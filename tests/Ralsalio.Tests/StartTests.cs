using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autofac;
using Ralsalio.AndroidHost;
using Ralsalio.Helpers;
using Ralsalio.Interfaces;
using Ralsalio.IoC;
using Xamarin.Forms;
using Xunit;

namespace Ralsalio.Tests
{
    /// <summary>
    /// Belongs to the same "App" collection as SignInTests, so xUnit never runs these tests in
    /// parallel with them on the one app instance.
    /// </summary>
    [Collection("App")]
    public class StartTests
    {
        readonly AppFixture app;

        public StartTests(AppFixture app) => this.app = app;

        [Fact]
        public void SignUpShowsTabs()
        {
            Flows.SignedOut();
            var id = Flows.SignUp("Start Person");
            // The sign-up flow ends once the backend holds a profile under the new user id.
            Assert.True(app.State.Profiles.ContainsKey(id));
        }

        [Fact]
        public void SignedOutStartShowsLoginOverRoot()
        {
            Flows.SignedOut();
            // The restart must run on the main thread because it rebuilds
            // Application.Current.MainPage.
            Ui.Run(() => HostSetup.Restart());
            Ui.OnScreen<LoginPage>();
            Ui.Run(() =>
            {
                Assert.IsType<RootPage>(Application.Current.MainPage);
                // Signed out, the login form is pushed as the only modal page, on top of RootPage
                // rather than in its place.
                Assert.IsType<LoginPage>(Application.Current.MainPage.Navigation.ModalStack.Single());
            });
        }

        [Fact]
        public void StoredUserStartsOnTabs()
        {
            const string name = "Start Stored Person";
            Flows.SignedOut();
            var id = Flows.SignUp(name);
            // The session token is kept so the test can later check that the restart reuses it and
            // then replaces it.
            var token = Ui.Run(() => Settings.AuthToken);
            // Android ends the process: its chat connection closes, and the next process has a client
            // without a user. The settings store keeps the id and token.
            Ui.Run(() =>
            {
                // Both steps mimic a dead process: the chat link and the client's user are gone,
                // while Settings still holds the id and token.
                RalsalioManager.DisconnecFromChatServices();
                RalsalioManager.DefaultManager.CurrentClient.LogoutAsync().Wait();
            });
            // The tabs' renewed sign-in reads this name from the environment, so it must be set
            // before the restart.
            Ui.Device("RALSALIO_SIGNIN_USER", name);
            var user = Ui.Run(() =>
            {
                HostSetup.Restart();
                return RalsalioManager.DefaultManager.CurrentClient.CurrentUser;
            });
            // Right after the restart the client's user is rebuilt from stored Settings alone,
            // with no new sign-in.
            Assert.Equal((id, token), (user?.UserId, user?.MobileServiceAuthenticationToken));

            // Waits up to 60 seconds for a TabsPage that already has its children, because the
            // tabs fill in after the page first appears.
            var tabs = Ui.Eventually(() => HostSetup.Activity.PagesOnScreen.OfType<TabsPage>().SingleOrDefault(t => t.Children.Count > 0), 60);
            Ui.OnScreen<UserListPage>(60);
            // The tabs sign the person in again (TabsPage.OnAppearing), which gives a new session token.
            Ui.Until(() => Settings.AuthToken != token, 60);
            Ui.Run(() =>
            {
                Assert.Equal(new[] { "People", "Messages" }, tabs.Children.Select(c => c.Title));
                Assert.IsType<RootPage>(HostSetup.Activity.PagesOnScreen[0]);
                // An empty modal stack shows that the login page was never pushed for a stored
                // user.
                Assert.Empty(Application.Current.MainPage.Navigation.ModalStack);
            });
        }

        [Fact]
        public void SleepAndResumeReachTheApp()
        {
            Flows.SignedOut();
            var id = Flows.SignUp("Start Sleeper");
            // The field is matched ignoring case, and null is returned while the profile has no
            // such field yet.
            string LastActivity() => app.State.Profiles[id].FirstOrDefault(p => p.Key.Equals("LastActivityDateTime", StringComparison.OrdinalIgnoreCase)).Value?.ToString();
            var before = LastActivity();
            var notices = new List<string>();
            Ui.Run(() =>
            {
                var messaging = AppContainer.Container.Resolve<IMessagingService>();
                // The list itself is the subscriber key, and each handler records the order in
                // which the notices arrive.
                messaging.SubscribeToAppSleep(notices, s => notices.Add("sleep"));
                messaging.SubscribeToAppResume(notices, s => notices.Add("resume"));
            });

            HostSetup.Sleep();
            // OnSleep stamps the signed-in person's last activity on the backend.
            Ui.Until(() => LastActivity() != before);
            HostSetup.Resume();

            // Exactly one notice of each kind, in this order, proves each one is delivered once to
            // the subscriber.
            Assert.Equal(new[] { "sleep", "resume" }, Ui.Run(() => notices.ToArray()));
        }

        [Fact]
        public async System.Threading.Tasks.Task ConversationDatabaseOpensInFilesFolder()
        {
            var items = await Ui.Run(() => App.ConversationDatabase).GetItemsAsync();
            Assert.NotNull(items);
            // The database file sits under the fixture's home folder, in Documents.
            Assert.True(File.Exists(Path.Combine(app.Home, "Documents", "RalsalioChatDatabase.db3")));
        }
    }
}
