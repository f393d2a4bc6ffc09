// Push notifications in the Android head, as the start joins it: FCM's token and the device's
// registration on the backend, FCM messages and chat messages while the app sleeps posting notifications
// (tapped, one opens the sender's chat), and clearing them, a chat message to a device off the hub pushed to
// it through the backend and FCM; then the rules they rest on (the notification's intent, registration only
// with a token).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Autofac;
using Firebase.Messaging;
using Ralsalio.AndroidHost;
using Ralsalio.Droid;
using Ralsalio.Helpers;
using Ralsalio.Interfaces.Chat;
using Ralsalio.IoC;
using Xamarin.Forms;
using Xunit;

namespace Ralsalio.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, so these tests do not overlap with
    /// the other "App" classes while they change shared static state such as Settings.FCMToken,
    /// Console.Out and the posted notifications.
    /// </summary>
    [Collection("App")]
    public class PushTests
    {
        /// <summary>
        /// The fixture xUnit hands in; its State holds the backend's installations, profiles,
        /// sessions and cleared-notification times that the tests seed and inspect.
        /// </summary>
        readonly AppFixture app;

        public PushTests(AppFixture app) => this.app = app;

        /// <summary>The backend's push installation of that person, or null.</summary>
        JsonObject Installed(string userId) => app.State.Installations.Values.FirstOrDefault(i => i["userId"]?.ToString() == userId);

        /// <summary>
        /// SingleOrDefault gives null when no notification has the text and throws when two have
        /// it, so each test posts message texts of its own.
        /// </summary>
        static Android.App.Notification Posted(string text) => HostSetup.Notifications.SingleOrDefault(n => n.Text == text);

        /// <summary>
        /// Wraps the data in a RemoteMessage and hands it to the FCM receiver as if FCM had
        /// delivered it.
        /// </summary>
        static void Deliver(Dictionary<string, string> data) => FirebaseCloudMessaging.Deliver(new RemoteMessage("1234567890", data));

        [Fact]
        public void SignedInDeviceIsRegisteredWithItsFcmToken()
        {
            Flows.SignedOut();
            // The token Start hands back is already stored in Settings.FCMToken before anyone
            // signs in, and registration reads it from there.
            Assert.Equal(FirebaseCloudMessaging.Start(), Settings.FCMToken);
            string me = Flows.SignUp("Push Person");
            // Registration follows sign-up without the test asking for it and can lag behind it.
            // The null-conditional reads cover the time before the installation exists.
            Ui.Until(() => Installed(me)?["pushChannel"]?.ToString() == Settings.FCMToken);
            Assert.Equal("gcm", Installed(me)["platform"].ToString());

            // A refreshed token must both replace the stored one and re-register the device, which
            // shows when pushChannel follows the new value.
            string token = FirebaseCloudMessaging.NewToken();
            Assert.Equal(token, Settings.FCMToken);
            Ui.Until(() => Installed(me)?["pushChannel"]?.ToString() == token);
        }

        [Fact]
        public void TabsPageRegistersAnUnregisteredDevice()
        {
            Flows.SignedOut();
            string me = Flows.SignUp("Push Tabs Person");
            Ui.Until(() => Installed(me) != null);
            // The installation is gone as soon as unregistering returns, so the next line checks
            // at once.
            Assert.True(Ui.Run(() => HostSetup.Activity.UnregisterForNotificationsAsync()).Result);
            Assert.Null(Installed(me));

            // The tabs come on screen again when the person comes back from the settings.
            Ui.Click(Ui.Run(() => HostSetup.Activity.PagesOnScreen.OfType<TabsPage>().Last().ToolbarItems[1]));
            Ui.OnScreen<SettingsPage>();
            // Coming back to the tabs is what registers the device again, on the backend and in
            // the device's own flag.
            Flows.BackToTabs();
            Ui.Until(() => Installed(me) != null && HostSetup.Activity.IsRegisteredForNotification());
        }

        [Fact]
        public void FcmMessagePostsANotificationThatOpensTheSendersChat()
        {
            int badges = 0;
            var listener = new object();
            // The listener object is the subscriber's identity. Unsubscribing it in finally
            // removes just this handler, so later tests do not keep bumping a stale counter.
            MessagingCenter.Subscribe<RalsalioManager>(listener, "BadgeTextChanged", sender => badges++);
            try
            {
                Deliver(new Dictionary<string, string> { ["message"] = "Fancy a lentil stew?", ["senderUserId"] = "sid:push-sender" });
                var posted = Posted("Fancy a lentil stew?");
                Assert.Equal("New message received", posted.Title);
                // The tap target is MainActivity, with the FCM field senderUserId carried over as
                // the "senderId" extra.
                Assert.Equal(typeof(MainActivity), posted.ContentIntent.Intent.Component);
                Assert.Equal("sid:push-sender", posted.ContentIntent.Intent.Extras["senderId"]);
                Ui.Until(() => badges > 0);
            }
            finally
            {
                MessagingCenter.Unsubscribe<RalsalioManager>(listener, "BadgeTextChanged");
            }
        }

        [Fact]
        public void FcmMessageWithoutSenderOpensNothingAndWithoutTextPostsNothing()
        {
            Deliver(new Dictionary<string, string> { ["message"] = "From nobody" });
            // A message with no senderUserId still posts its notification, but with no
            // ContentIntent, so tapping it opens nothing.
            Assert.Null(Posted("From nobody").ContentIntent);

            int count = HostSetup.Notifications.Count;
            var output = new StringWriter();
            var stdout = Console.Out;
            // Console output is captured because a message with no "message" key is reported as a
            // "[Crashes] error" line. Deliver itself does not throw, or this test would fail here.
            Console.SetOut(output);
            try
            {
                Deliver(new Dictionary<string, string> { ["senderUserId"] = "sid:push-sender" });
            }
            finally
            {
                // Restored in finally so a failing Deliver cannot leave Console redirected for the
                // tests that follow.
                Console.SetOut(stdout);
            }
            Assert.Equal(count, HostSetup.Notifications.Count);
            Assert.Contains("[Crashes] error System.Collections.Generic.KeyNotFoundException", output.ToString());
        }

        [Fact]
        public void ChatMessageWhileAsleepPostsANotificationThatOpensTheSendersChat()
        {
            Flows.SignedOut();
            string me = Flows.SignUp("Push Sleeper");
            // The friend's message has to reach this device over the chat connection, so the test
            // waits for it before sending.
            Ui.Until(() => AppContainer.Container.Resolve<IChatServices>().IsConnected);
            string friend = "sid:push-friend", token = Guid.NewGuid().ToString("N");
            // The seeded profile supplies the "Push Friend" name shown in the SubText. The session
            // lets OtherPerson act as the friend with that token.
            app.State.Profiles[friend] = new JsonObject { ["id"] = friend, ["Username"] = "Push Friend" };
            app.State.Sessions[token] = friend;
            using var other = new OtherPerson(friend, "Push Friend", token);

            HostSetup.Sleep();
            // Taken before the send, so the check of NotificationsCleared at the end cannot be met
            // by a clear left over from an earlier test.
            var slept = DateTime.UtcNow;
            Android.App.Notification posted;
            try
            {
                // Send returns true because the sleeping app is still connected, unlike the false
                // of the offline test below. The notification comes from the chat message itself.
                Assert.True(other.Send(me, "Still up?"));
                posted = Ui.Eventually(() => Posted("Still up?"));
                Assert.Equal(("New message received", "From Push Friend"), (posted.Title, posted.SubText));
            }
            catch
            {
                // Resumed only on failure. On success, tapping the notification below brings the
                // app back.
                HostSetup.Resume();
                throw;
            }
            // Tapped, it brings the app back with the sender's chat on screen.
            HostSetup.TapNotification(posted);
            Assert.Equal("Push Friend", Ui.OnScreen<ChatMessagesListPage>().Title);
            // The messages list clears the notifications on resume, on the device and on the backend.
            Ui.Until(() => HostSetup.Notifications.Count == 0 && app.State.NotificationsCleared.TryGetValue(me, out var cleared) && cleared >= slept);
        }

        [Fact]
        public void MessageThatReachesNoConnectionIsPushedToTheRecipientsRegisteredDevice()
        {
            Flows.SignedOut();
            string me = Flows.SignUp("Push Offline Person");
            Ui.Until(() => Installed(me) != null);
            string friend = "sid:push-offline-friend", token = Guid.NewGuid().ToString("N");
            app.State.Sessions[token] = friend;
            using var other = new OtherPerson(friend, "Offline Friend", token);
            var activity = HostSetup.Activity;
            // With the app off the chat services the message reaches no connection, so the backend
            // has to push it.
            RalsalioManager.DisconnecFromChatServices();
            try
            {
                Assert.True(Ui.Run(() => activity.UnregisterForNotificationsAsync()).Result);
                // Send returns false because no connection took the message. With no installation,
                // nothing should be posted for it.
                Assert.False(other.Send(me, "Nobody registered"));
                Assert.True(Ui.Run(() => activity.RegisterForNotificationsAsync()).Result);
                Assert.False(other.Send(me, "Pushed to you"));
                // FCM hands the pushes over in order, so one for the unregistered device would be there by now.
                Assert.Equal(friend, Ui.Eventually(() => Posted("Pushed to you")).ContentIntent.Intent.Extras["senderId"]);
                Assert.Null(Posted("Nobody registered"));
            }
            finally
            {
                // Reconnects whatever the outcome, so the tests after this one find the app on the
                // chat services again.
                RalsalioManager.ConnectToChatServicesAsync().Wait();
            }
        }

        [Fact]
        public void RegistrationNeedsAToken()
        {
            Flows.SignedOut();
            string me = Flows.SignUp("Push Tokenless Person");
            Ui.Until(() => Installed(me) != null);
            var activity = HostSetup.Activity;
            // Kept so finally can put the real token back for later tests.
            string token = Settings.FCMToken;
            Assert.True(Ui.Run(() => activity.UnregisterForNotificationsAsync()).Result);
            try
            {
                Settings.FCMToken = "";
                // With an empty token, registration returns false. It leaves the device flag off
                // and creates no installation.
                Assert.False(Ui.Run(() => activity.RegisterForNotificationsAsync()).Result);
                Assert.False(activity.IsRegisteredForNotification());
                Assert.Null(Installed(me));
            }
            finally
            {
                Settings.FCMToken = token;
            }
        }
    }
}
