// The chat (text and photos), receiving, and the conversation list, through the app's pages with
// the other person as a second hub client; then the rules these jobs rest on.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json.Nodes;
using Autofac;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Ralsalio.AndroidHost;
using Ralsalio.Data;
using Ralsalio.Helpers;
using Ralsalio.Interfaces;
using Ralsalio.Interfaces.Chat;
using Ralsalio.IoC;
using Ralsalio.Models;
using Ralsalio.Services;
using Ralsalio.Views.Messages;
using Xamarin.Forms;
using Xunit;

namespace Ralsalio.Tests
{
    /// <summary>The other person: a hub client signed in with the session token the backend gave them.</summary>
    sealed class OtherPerson : IDisposable
    {
        /// <summary>
        /// Connects to the in-process server's HTTP URL that AppFixture set through
        /// RALSALIO_APPLICATION_URL.
        /// </summary>
        readonly HubConnection connection = new HubConnection(Constants.ApplicationURL);
        readonly IHubProxy hub;
        /// <summary>
        /// Buffers every ReceiveMessage push from the hub until Next takes it, so messages that
        /// arrive before Next is called are not lost.
        /// </summary>
        readonly BlockingCollection<(string From, string Message, string ImageName)> received = new();

        public string Id { get; }

        public string Name { get; }

        public OtherPerson(string id, string name, string token)
        {
            Id = id;
            Name = name;
            // The hub checks X-ZUMO-AUTH against the server's Sessions, so the header must be
            // added before Start.
            connection.Headers.Add("X-ZUMO-AUTH", token);
            hub = connection.CreateHubProxy("ChatHub");
            // The handler is registered before Start, so pushes arriving right after connecting
            // are caught. Start().Wait() blocks until the connection is up.
            hub.On<string, string, string>("ReceiveMessage", (from, message, imageName) => received.Add((from, message, imageName)));
            connection.Start().Wait();
        }

        /// <summary>
        /// Sends with an empty image name. The result is the hub's answer: true only when the
        /// recipient was connected and the message was delivered.
        /// </summary>
        public bool Send(string toUserId, string message) => hub.Invoke<bool>("Send", toUserId, message, "").GetAwaiter().GetResult();

        /// <summary>
        /// Waits up to 30 seconds for the next pushed message and throws TimeoutException if none
        /// comes.
        /// </summary>
        public (string From, string Message, string ImageName) Next() =>
            received.TryTake(out var message, TimeSpan.FromSeconds(30)) ? message : throw new TimeoutException("no message came");

        public void Dispose() => connection.Dispose();
    }

    [Collection("App")]
    public class ChatTests
    {
        readonly AppFixture app;

        public ChatTests(AppFixture app) => this.app = app;

        /// <summary>
        /// Resolved from the container on each access; the container returns the same chat service
        /// whose connection the app uses.
        /// </summary>
        static IChatServices Hub => AppContainer.Container.Resolve<IChatServices>();

        /// <summary>
        /// Reads the local conversation database, blocking on the query.
        /// </summary>
        static ChatItem[] Stored(string me, string other) => App.ConversationDatabase.GetConversationAsync(me, other).Result.ToArray();

        /// <summary>Someone else signs up and leaves, then the person signs up and the hub connects; the other one comes back as a hub client.</summary>
        OtherPerson Pair(string name, out string me)
        {
            Flows.SignedOut();
            string other = Flows.SignUp("Other of " + name);
            // The other person's session token is taken from the server before Logout. Per its
            // summary, the hub client signs in with it after the app has logged out.
            string token = app.State.Sessions.First(s => s.Value == other).Key;
            Flows.Logout();
            me = Flows.SignUp(name);
            // Waits for the app's own hub connection, so messages from the other person can be
            // received.
            Ui.Until(() => Hub.IsConnected);
            return new OtherPerson(other, app.State.Profiles[other]["Username"].ToString(), token);
        }

        /// <summary>Opens the chat as the people list's chat button does.</summary>
        static ChatMessagesListPage OpenChat(string otherId, string otherName)
        {
            Ui.Run(() =>
            {
                var me = RalsalioManager.DefaultManager.LoggedInUserProfile;
                // Pushes the chat page onto the root page's Detail navigation, passing the
                // logged-in profile's name, id and photo URI along with the other person's id and
                // name.
                return ((RootPage)Application.Current.MainPage).Detail.Navigation.PushAsync(new ChatMessagesListPage(otherId, me.Username, me.Id, me.ProfilePhotoURI, otherName));
            });
            return Ui.OnScreen<ChatMessagesListPage>();
        }

        [Fact]
        public void ChatLoadsHistorySendsTextAndPhoto()
        {
            using var other = Pair("Chat Sender", out string me);
            Assert.True(other.Send(me, "Hello there"));
            // A delivered message is stored locally as soon as it arrives, even before the chat
            // page is open.
            Ui.Until(() => Stored(me, other.Id).Length == 1);

            var page = OpenChat(other.Id, other.Name);
            var chat = (ChatViewModel)page.BindingContext;
            // Opening the chat loads the stored row as the one inbound message and marks it read
            // in the database.
            Ui.Until(() => chat.Messages.Count == 1 && Stored(me, other.Id)[0].IsRead);
            Assert.True(chat.Messages[0].IsInbound);
            // An empty ChatServicesNotification means no connection problem is shown.
            Assert.True(Ui.Run(() => Hub.IsConnected && chat.ChatServicesNotification == ""));

            var entry = Ui.Named<Entry>(page, "messageEntry");
            var send = Ui.Named<View>(page, "sendMessageButton");
            // An empty entry cannot be sent. Typing text turns the command on, with no photo
            // involved.
            Assert.False(Ui.Run(() => chat.SendMessage.CanExecute(entry.Text)));
            Ui.Run(() => entry.Text = "Hi back");
            Assert.True(Ui.Run(() => chat.SendMessage.CanExecute(entry.Text)));
            Ui.Tap(send);
            // The other person gets the sender's id, the text and an empty image name.
            Assert.Equal((me, "Hi back", ""), other.Next());
            // After a delivered send, the entry is cleared, the message is appended, and an
            // outbound row is stored with the other person as OtherPartyUserId.
            Ui.Until(() => entry.Text == "" && chat.Messages.Last().Body == "Hi back");
            Ui.Until(() => Stored(me, other.Id).Any(i => i.Body == "Hi back" && !i.IsInbound && i.FromUserId == me && i.OtherPartyUserId == other.Id));

            Ui.Device("RALSALIO_PICK_PHOTO", Flows.Photo());
            Ui.Tap(Ui.Named<View>(page, "pictureButton"));
            // Once the picked photo is shown, send is allowed even though the entry is empty.
            Ui.Until(() => chat.ShowImage && chat.SendMessage.CanExecute(entry.Text));
            Ui.Tap(send);
            var (from, _, imageName) = other.Next();
            Assert.Equal(me, from);
            // A photo message carries the name of a blob uploaded to the "conversationimages"
            // container.
            var blob = CloudStorageAccount.Parse(Constants.StorageConnectionString).CreateCloudBlobClient()
                .GetContainerReference("conversationimages").GetBlobReference(imageName);
            Assert.True(blob.ExistsAsync().Result);
            Ui.Until(() => chat.ShowMessageEntry && chat.Messages.Last().ImageURL == ImageService.GetConversationImagePath(imageName));
            // A photo message's body is "Media", which ChatMessage hides in favour of the image.
            Assert.Equal(new[] { "Hello there", "Hi back", "Media" }, Ui.Run(() => chat.Messages.Select(m => m.Body).ToArray()));

            var list = Ui.Named<ListView>(page, "chatMessageList");
            // Tapping the last row, the photo, opens it full screen; tapping the image returns to
            // the chat.
            Ui.Run(() => list.NotifyRowTapped(chat.Messages.Count - 1, null));
            var full = Ui.OnScreen<FullScreen>();
            Ui.Tap(Ui.Named<Image>(full, "image"));
            Ui.OnScreen<ChatMessagesListPage>();
        }

        [Fact]
        public void SendThatIsNotDeliveredKeepsTheTextAndPhoto()
        {
            Flows.SignedOut();
            string me = Flows.SignUp("Chat Unheard");
            // No hub client uses this id, so no send to it can be delivered.
            var page = OpenChat("sid:nobody-online", "Nobody");
            var chat = (ChatViewModel)page.BindingContext;
            Ui.Until(() => Hub.IsConnected);
            var entry = Ui.Named<Entry>(page, "messageEntry");
            Ui.Run(() => entry.Text = "Anyone there?");
            Ui.Tap(Ui.Named<View>(page, "sendMessageButton"));
            // An undelivered send shows this notification and keeps the typed text and the enabled
            // send button.
            Ui.Until(() => chat.ChatServicesNotification == "Message could not be delivered");
            Assert.Equal("Anyone there?", Ui.Run(() => entry.Text));
            Assert.True(Ui.Run(() => chat.SendButtonEnabled));

            // A photo that was not delivered is kept, and sent whole again on the next tap.
            var photos = CloudStorageAccount.Parse(Constants.StorageConnectionString).CreateCloudBlobClient().GetContainerReference("conversationimages");
            // Creates the container if needed, so listing it works in blob storage that has never
            // held a chat photo.
            photos.CreateIfNotExistsAsync().Wait();
            string[] Uploaded() => photos.ListBlobsSegmentedAsync(null).Result.Results.OfType<CloudBlockBlob>().Select(b => b.Name).ToArray();
            // Blob names before the photo is picked; only names added later count as this photo's
            // uploads.
            var before = Uploaded();
            Ui.Device("RALSALIO_PICK_PHOTO", Flows.Photo());
            Ui.Tap(Ui.Named<View>(page, "pictureButton"));
            Ui.Until(() => chat.ShowImage);
            // Each tap uploads the kept photo again under a new name, so after the first tap there
            // is one new blob and after the second there are two.
            for (int tries = 1; tries <= 2; tries++)
            {
                Ui.Tap(Ui.Named<View>(page, "sendMessageButton"));
                Ui.Until(() => chat.SendButtonEnabled && Uploaded().Except(before).Count() == tries);
            }
            Assert.True(Ui.Run(() => chat.ShowImage));
            // Every new blob holds the whole photo, byte for byte.
            foreach (var name in Uploaded().Except(before))
            {
                var bytes = new MemoryStream();
                photos.GetBlockBlobReference(name).DownloadToStreamAsync(bytes).Wait();
                Assert.Equal(File.ReadAllBytes(Flows.Photo()), bytes.ToArray());
            }
            // Undelivered messages, text or photo, are never stored locally.
            Assert.Empty(Stored(me, "sid:nobody-online"));
        }

        [Fact]
        public void ReceivedMessageIsStoredShownAndNotifiedWhileAsleep()
        {
            using var other = Pair("Chat Receiver", out string me);
            var chat = (ChatViewModel)OpenChat(other.Id, other.Name).BindingContext;
            int badges = 0;
            // Counts BadgeTextChanged messages from RalsalioManager; this test object is the
            // subscriber, so it can be unsubscribed in finally.
            Ui.Run(() => MessagingCenter.Subscribe<RalsalioManager>(this, "BadgeTextChanged", _ => badges++));
            try
            {
                Assert.True(other.Send(me, "Are you there?"));
                Ui.Until(() => chat.Messages.Any(m => m.Body == "Are you there?" && m.IsInbound && m.From.Name == other.Name));
                var row = Stored(me, other.Id).Single();
                // The inbound row holds the other person as both sender and OtherPartyUserId. It
                // is stored unread although the chat is open, and the other person's name and
                // avatar are in the To columns.
                Assert.Equal((true, false, me, other.Id, other.Id, other.Name), (row.IsInbound, row.IsRead, row.ToUserId, row.FromUserId, row.OtherPartyUserId, row.ToUserName));
                Assert.Equal(ImageService.GetProfileImagePath(app.State.Profiles[other.Id]["ImageName"].ToString()), row.ToAvatar);
                Ui.Until(() => badges > 0);

                // While the app sleeps, an arriving message becomes a device notification with the
                // text and "From" plus the sender's name.
                HostSetup.Sleep();
                Assert.True(other.Send(me, "Wake up"));
                Ui.Until(() => HostSetup.Notifications.Any(n => n.Text == "Wake up" && n.SubText == "From " + other.Name));
            }
            finally
            {
                // Resumes the app and drops the subscription even when an assertion fails, so
                // later tests start awake and uncounted.
                HostSetup.Resume();
                Ui.Run(() => MessagingCenter.Unsubscribe<RalsalioManager>(this, "BadgeTextChanged"));
            }
        }

        [Fact]
        public void ConversationListShowsOpensAndDeletesThreads()
        {
            using var other = Pair("Chat Lister", out string me);
            Assert.True(other.Send(me, "First"));
            Assert.True(other.Send(me, "Second"));
            Ui.Until(() => Stored(me, other.Id).Length == 2);
            // Posts a local notification, so showing the conversation list can be seen to clear
            // it.
            Ui.Run(() => DependencyService.Get<INotifications>().SendLocalNotification("Second", other.Id, other.Name));

            var tabs = Ui.Run(() => HostSetup.Activity.PagesOnScreen.OfType<TabsPage>().Last());
            var shown = DateTime.UtcNow;
            // The second tab holds the conversation list.
            Ui.Run(() => tabs.CurrentPage = tabs.Children[1]);
            try
            {
                var page = Ui.OnScreen<MessagesListPage>();
                var threads = (MessagesViewModel)page.BindingContext;
                // Showing the list clears the device's notifications and asks the backend to clear
                // this user's notifications, recorded at or after the switch.
                Ui.Until(() => HostSetup.Notifications.Count == 0 && app.State.NotificationsCleared.TryGetValue(me, out var cleared) && cleared >= shown);
                var row = Ui.Eventually(() => threads.Messages.SingleOrDefault());
                // The two messages make a single thread: the sender's name, the last body, and 2
                // as its count before reading.
                Assert.Equal((other.Name, "Second", 2u, other.Id), (row.From.Name, row.Body, row.ThreadCount, row.OtherPartyUserId));

                var list = Ui.Named<ListView>(page, "MessageThreads");
                Ui.Run(() => list.NotifyRowTapped(0, null));
                Assert.Equal(other.Name, Ui.OnScreen<ChatMessagesListPage>().Title);
                // Opening the thread marks every row read, so the count drops to 0 after going
                // back.
                Ui.Until(() => Stored(me, other.Id).All(i => i.IsRead));
                Ui.Run(() => page.Navigation.PopAsync());
                Ui.OnScreen<MessagesListPage>();
                Ui.Until(() => threads.Messages.Single().ThreadCount == 0);

                // Fires the row's destructive context action, which deletes the thread from the
                // list and from the local database.
                Ui.Run(() => ((IMenuItemController)((ViewCell)list.TemplatedItems[0]).ContextActions.Single(m => m.IsDestructive)).Activate());
                Ui.Until(() => threads.Messages.Count == 0 && Stored(me, other.Id).Length == 0);
                Ui.Run(() => list.BeginRefresh());
                // A refresh does not bring the deleted thread back.
                Ui.Until(() => !list.IsRefreshing && threads.Messages.Count == 0);

                // A notification posted while the list is on screen must be gone once the tab
                // switch in finally has run.
                Ui.Run(() => DependencyService.Get<INotifications>().SendLocalNotification("Later", other.Id, other.Name));
            }
            finally
            {
                // Returns to the first tab even on failure, so later tests find the people list.
                Ui.Run(() => tabs.CurrentPage = tabs.Children[0]);
            }
            Ui.Until(() => HostSetup.Notifications.Count == 0);
        }

        [Fact]
        public void SendNeedsTheHubAndTextOrPhoto()
        {
            Flows.SignedOut();
            Flows.SignUp("Chat Rules");
            Ui.Until(() => Hub.IsConnected);
            // Builds a chat view model directly through the container's factory for a made-up
            // other party, with the current user id.
            var chat = Ui.Run(() => AppContainer.Container.Resolve<ChatViewModel.Factory>()(false, "sid:someone",
                new ChatUser("Me", new UriImageSource { Uri = new Uri("http://127.0.0.1/me.png") }, Settings.UserId)));
            Assert.False(Ui.Run(() => chat.SendMessage.CanExecute("")));
            Assert.True(Ui.Run(() => chat.SendMessage.CanExecute("Hi")));
            // Picking a photo tells the send button to ask again.
            int asks = 0;
            chat.SendMessage.CanExecuteChanged += (s, e) => asks++;
            // Setting ImageStream raises CanExecuteChanged exactly once, and a photo allows
            // sending with null text.
            Ui.Run(() => chat.ImageStream = new MemoryStream(new byte[1]));
            Assert.Equal(1, asks);
            Assert.True(Ui.Run(() => chat.SendMessage.CanExecute(null)));

            Ui.Run(RalsalioManager.DisconnecFromChatServices);
            // After disconnecting, nothing can be sent and the notification reads "Disconnected".
            Ui.Until(() => !chat.SendMessage.CanExecute("Hi") && chat.ChatServicesNotification == "Disconnected");
            // Reconnects, so later tests find the hub connected.
            RalsalioManager.ConnectToChatServicesAsync().Wait();
        }

        /// <summary>
        /// The body is hidden only when it is exactly "Media" or null, and the image is shown only
        /// when the URL is non-empty; "Social Media here" stays visible.
        /// </summary>
        [Theory]
        [InlineData("Hello", null, true, false)]
        [InlineData("Media", "http://127.0.0.1/p.png", false, true)]
        [InlineData("Social Media here", "", true, false)]
        [InlineData(null, null, false, false)]
        public void ChatMessageShowsBodyUnlessMediaAndImageWhenItHasAUrl(string body, string imageURL, bool bodyShown, bool imageShown)
        {
            var message = new ChatMessage(null, "b", DateTime.Now, body, imageURL);
            Assert.Equal((bodyShown, imageShown, imageShown), (message.IsBodyAvailable, message.IsImageAvailable, message.ImageSource != null));
        }

        [Fact]
        public void FileServiceMapsRowsByDirectionAndGroupsThreads()
        {
            string me = "sid:files-me", other = "sid:files-other";
            var files = AppContainer.Container.Resolve<IFileService>();
            // The rows are saved in the order Bare, In, Out. In is two minutes old and Out one
            // minute old.
            foreach (var item in new[]
            {
                // A thread whose last message has no avatar, listed before the next one.
                new ChatItem { Body = "Bare", FromUserId = me, ToUserId = "sid:files-bare", OtherPartyUserId = "sid:files-bare", When = DateTime.Now },
                new ChatItem { Body = "In", FromUserId = other, ToUserId = me, OtherPartyUserId = other, IsInbound = true, ToUserName = "Them", ToAvatar = "http://127.0.0.1/them.png", When = DateTime.Now.AddMinutes(-2) },
                new ChatItem { Body = "Out", FromUserId = me, ToUserId = other, OtherPartyUserId = other, FromUserName = "Me", FromAvatar = "http://127.0.0.1/me.png", ToUserName = "Them", ToAvatar = "http://127.0.0.1/them.png", When = DateTime.Now.AddMinutes(-1) },
            })
                App.ConversationDatabase.SaveChatMessagesAsync(item).Wait();

            foreach (var messages in new[] { files.GetChatMessageListAsync(me, other).Result, files.GetRecentChatMessageListAsync(me, other).Result })
            {
                // Both list methods return In before Out. An inbound row takes its name and avatar
                // from the To columns, an outbound row from the From columns, and both give the
                // direction.
                Assert.Equal(new[] { ("Them", other, "http://127.0.0.1/them.png", true), ("Me", me, "http://127.0.0.1/me.png", false) },
                    messages.Select(m => (m.From.Name, m.From.UserId, m.From.Avatar.Uri.AbsoluteUri, m.IsInbound)));
            }
            var thread = files.GetDistinctChatMessageListAsync().Result.Single(t => t.OtherPartyUserId == other);
            // The thread shows the other party's name, the body of its latest row ("Out") and its
            // row count of 2.
            Assert.Equal(("Them", "Out", 2u), (thread.From.Name, thread.Body, thread.ThreadCount));
            // A thread whose last row has no avatar still gets an avatar object, with a null Uri.
            Assert.Null(files.GetDistinctChatMessageListAsync().Result.Single(t => t.OtherPartyUserId == "sid:files-bare").From.Avatar.Uri);

            files.DeleteChatMessageThread(other);
            files.DeleteChatMessageThread("sid:files-bare");
            // Deleting a thread completes later, so this polls until both threads' rows are gone.
            Ui.Until(() => Stored(me, other).Length == 0 && Stored(me, "sid:files-bare").Length == 0);
        }

        [Fact]
        public void HubAnswersSendsAndRefusesStrangers()
        {
            // Sessions are written straight into the server's State; no sign-up is needed to talk
            // to the hub.
            app.State.Sessions["chat-token-a"] = "sid:hub-a";
            app.State.Sessions["chat-token-b"] = "sid:hub-b";
            using var http = new HttpClient { BaseAddress = new Uri(Constants.ApplicationURL) };
            // SignalR protocol 2.1 over server-sent events, with the connection data naming
            // ChatHub; every request repeats it.
            const string query = "?clientProtocol=2.1&transport=serverSentEvents&connectionData=%5B%7B%22Name%22%3A%22ChatHub%22%7D%5D";
            string Negotiate(string token)
            {
                var request = new HttpRequestMessage(HttpMethod.Get, "/signalr/negotiate" + query);
                request.Headers.Add("X-ZUMO-AUTH", token);
                var answer = http.Send(request);
                // Returns the ConnectionToken on success, or the status code's name, such as
                // "Unauthorized".
                return answer.StatusCode == HttpStatusCode.OK ? JsonNode.Parse(answer.Content.ReadAsStringAsync().Result)["ConnectionToken"].ToString() : answer.StatusCode.ToString();
            }
            HttpResponseMessage Call(string token, string connection, string path, string body = null)
            {
                var request = new HttpRequestMessage(body == null ? HttpMethod.Get : HttpMethod.Post, path + query + "&connectionToken=" + connection);
                request.Headers.Add("X-ZUMO-AUTH", token);
                if (body != null)
                    request.Content = new ByteArrayContent(System.Text.Encoding.UTF8.GetBytes("data=" + Uri.EscapeDataString(body)));
                // Only waits for the headers, so the long-lived connect stream can be read line by
                // line while other calls are made.
                return http.Send(request, HttpCompletionOption.ResponseHeadersRead);
            }

            // Both a missing token and one that is not in Sessions are refused during negotiate.
            Assert.Equal("Unauthorized", Negotiate(null));
            Assert.Equal("Unauthorized", Negotiate("not-a-session"));
            string a = Negotiate("chat-token-a"), b = Negotiate("chat-token-b");
            // Sending to b before b has connected returns R false, meaning not delivered.
            Assert.Equal("""{"I":"4","R":false}""", Call("chat-token-a", a, "/signalr/send", """{"I":"4","H":"ChatHub","M":"Send","A":["sid:hub-b","Hi",""]}""").Content.ReadAsStringAsync().Result);
            // Calling a method the hub does not have answers with an error field E.
            Assert.Contains("\"E\":", Call("chat-token-a", a, "/signalr/send", """{"I":"5","H":"ChatHub","M":"Shout","A":["Hi"]}""").Content.ReadAsStringAsync().Result);

            using var stream = new StreamReader(Call("chat-token-b", b, "/signalr/connect").Content.ReadAsStream());
            // The first event on connect is the init message with cursor 1 and no messages.
            Assert.Equal("""data: {"C":"1","S":1,"M":[]}""", stream.ReadLine());
            // Once b is connected, the send is delivered (R true), and b's stream gets
            // ReceiveMessage with a's id, the text and the image name.
            Assert.Equal("""{"I":"6","R":true}""", Call("chat-token-a", a, "/signalr/send", """{"I":"6","H":"ChatHub","M":"Send","A":["sid:hub-b","Hi","pic"]}""").Content.ReadAsStringAsync().Result);
            // Skips the empty line that ends the previous event.
            stream.ReadLine();
            Assert.Equal("""data: {"C":"2","M":[{"H":"ChatHub","M":"ReceiveMessage","A":["sid:hub-a","Hi","pic"]}]}""", stream.ReadLine());
        }
    }

    /// <summary>
    /// Uses only its own database file, so it needs neither the app nor the collection fixture.
    /// </summary>
    public class ChatRuleTests
    {
        [Fact]
        public void ConversationQueriesMatchBothDirectionsAndMarkThemRead()
        {
            // A fresh database in a new temporary folder, unaffected by other tests.
            var db = new ConversationDatabase(Path.Combine(Directory.CreateTempSubdirectory("ralsalio-chat-").FullName, "chat.db3"));
            foreach (var (from, to, body) in new[] { ("a", "b", "1"), ("b", "a", "2"), ("a", "c", "3"), ("c", "b", "4") })
                db.SaveChatMessagesAsync(new ChatItem { FromUserId = from, ToUserId = to, Body = body }).Wait();

            // A conversation holds the rows of both directions between the two ids and no others.
            // The count is the same with the ids swapped.
            Assert.Equal(new[] { "1", "2" }, db.GetConversationAsync("a", "b").Result.Select(i => i.Body).OrderBy(b => b));
            Assert.Equal(2, db.GetConversationCount("b", "a").Result);
            // Three rows involve b, yet 2 is expected here, so this count is not simply every row
            // that b appears in.
            Assert.Equal(2, db.GetConversationForUserCount("b").Result);
            db.SetReadStatusForConversation("a", "b", true).Wait();
            // Rows start unread. Marking the a–b conversation read leaves only rows 3 and 4
            // unread.
            Assert.Equal(new[] { "3", "4" }, db.GetItemsNotRead().Result.Select(i => i.Body).OrderBy(b => b));
        }
    }
}
