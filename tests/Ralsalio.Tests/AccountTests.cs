// Editing one's profile with a new photo, deleting the account and logging out, through the app's
// pages; and the rules they rest on: ImageService against azurite, LoginService.RemoveAccount and Logout.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Microsoft.WindowsAzure.Storage;
using Ralsalio.Helpers;
using Ralsalio.Interfaces;
using Ralsalio.Interfaces.Chat;
using Ralsalio.IoC;
using Ralsalio.Models;
using Ralsalio.Resx;
using Ralsalio.Services;
using Xamarin.Forms;
using Xunit;
using CarouselPage = Ralsalio.Views.UserList.CarouselPage;

namespace Ralsalio.Tests
{
    /// <summary>
    /// Joins the "App" collection, so xUnit gives these tests the one shared AppFixture and runs
    /// them one after another against the same running app and server state.
    /// </summary>
    [Collection("App")]
    public class AccountTests
    {
        /// <summary>
        /// Gives direct access to the in-process server's State (Profiles, Sessions, Installations,
        /// Locations), which these tests both read and change to steer the backend's answers.
        /// </summary>
        readonly AppFixture app;

        public AccountTests(AppFixture app) => this.app = app;

        /// <summary>
        /// Builds a new blob client from the connection string on each call and blocks on
        /// ExistsAsync. Profile photos live in the "profileimages" container under their ImageName,
        /// so a missing blob after a save or delete shows the old photo was removed.
        /// </summary>
        static bool BlobExists(string name) => CloudStorageAccount.Parse(Constants.StorageConnectionString).CreateCloudBlobClient()
            .GetContainerReference("profileimages").GetBlockBlobReference(name).ExistsAsync().GetAwaiter().GetResult();

        /// <summary>A new person signs up where the device has a position, so the people list shows their own tile.</summary>
        string SignUpHere(string name)
        {
            // Starts from a signed-out app, so SignUp goes through the login page from its first
            // step.
            Flows.SignedOut();
            // Gives the device a position before signing up, because the people list only shows
            // one's own tile when a position is known.
            Ui.Device("RALSALIO_DEVICE_POSITION", "52.37,4.89");
            // Returns the new user's id, which keys app.State.Profiles and matches User.Id on the
            // people list.
            return Flows.SignUp(name);
        }

        /// <summary>Taps one's own tile on the people list; returns one's own profile card.</summary>
        static View OwnCard(string id)
        {
            var tiles = Ui.Named<CollectionView>(Ui.OnScreen<UserListPage>(), "ListUsers");
            // The list fills asynchronously from the backend, so this polls with the longer wait
            // of 60 until the user with this id is in ItemsSource.
            var me = Ui.Eventually(() => tiles.ItemsSource?.Cast<User>().FirstOrDefault(u => u.Id == id), 60);
            Ui.Tap(Ui.Item(tiles, me));
            var page = Ui.OnScreen<CarouselPage>();
            // The CarouselView is only set as the page's Content some time after the page appears,
            // so this polls for it.
            var cards = Ui.Eventually(() => page.Content as CarouselView);
            // Single throws unless exactly one card has ShowEditControls; that card is one's own
            // profile.
            return Ui.Item(cards, Ui.Run(() => cards.ItemsSource.Cast<CarouselProfile>().Single(p => p.ShowEditControls)));
        }

        /// <summary>Taps Edit on one's own profile card.</summary>
        static ProfileEdit OpenProfileEdit(string id)
        {
            // Finds the Edit label on one's own card and taps its parent view rather than the
            // label itself.
            Ui.Tap((View)Ui.WithText<Label>(OwnCard(id), AppResources.StringEditProfile).Parent);
            return Ui.OnScreen<ProfileEdit>();
        }

        [Fact]
        public void EditWithNewPhotoShowsInBackendAndCard()
        {
            var id = SignUpHere("Edit Person");
            // Stored profiles are dictionaries of field name to value; this copy is read again
            // after the save because the entry is replaced.
            var stored = app.State.Profiles[id];
            string oldImage = stored["ImageName"].ToString();
            // Confirms the first photo's blob exists, so its absence after the save proves the
            // save deleted it.
            Assert.True(BlobExists(oldImage));

            var edit = OpenProfileEdit(id);
            Ui.Run(() =>
            {
                // The edit form must come up holding the values stored at sign-up, including the
                // photo as a UriImageSource at the stored image's path.
                Assert.Equal(stored["Username"].ToString(), edit.FindByName<AiForms.Renderers.EntryCell>("usernameEntry").ValueText);
                Assert.Equal("30", edit.FindByName<Picker>("agePicker").SelectedItem);
                Assert.Equal("Female", edit.FindByName<Picker>("genderPicker").SelectedItem);
                Assert.Equal("Straight", edit.FindByName<Picker>("orientationPicker").SelectedItem);
                Assert.Equal("Vegan", edit.FindByName<Picker>("dietPicker").SelectedItem);
                Assert.Equal("Likes lentils", edit.FindByName<AiForms.Renderers.EntryCell>("descriptionEntry").ValueText);
                Assert.Equal(ImageService.GetProfileImagePath(oldImage), ((UriImageSource)edit.FindByName<Image>("profileImage").Source).Uri.ToString());
                // Changes four fields; gender and orientation stay as they were.
                edit.FindByName<AiForms.Renderers.EntryCell>("usernameEntry").ValueText = "Edith";
                edit.FindByName<Picker>("agePicker").SelectedItem = "41";
                edit.FindByName<Picker>("dietPicker").SelectedItem = "Vegetarian";
                edit.FindByName<AiForms.Renderers.EntryCell>("descriptionEntry").ValueText = "Likes beans";
            });
            // Sets the file that the device's photo picker will hand back when the image is
            // tapped.
            Ui.Device("RALSALIO_PICK_PHOTO", Flows.Photo("edited.png"));
            Ui.Tap(Ui.Named<View>(edit, "profileImage"));
            // The image source changes from UriImageSource to StreamImageSource only once the
            // picked photo has loaded, so saving before then would send no new photo.
            Ui.Until(() => edit.FindByName<Image>("profileImage").Source is StreamImageSource);
            Ui.Click(Ui.Named<Button>(edit, "saveButton"));

            // A successful save returns to the profile carousel.
            var cards = Ui.OnScreen<CarouselPage>();
            stored = app.State.Profiles[id];
            string newImage = stored["ImageName"].ToString();
            // The new photo is uploaded under a new name instead of overwriting the old blob.
            Assert.NotEqual(oldImage, newImage);
            Assert.Equal(("Edith", "41", "Vegetarian", "Likes beans"), (stored["Username"].ToString(), stored["Age"].ToString(), stored["Diet"].ToString(), stored["Description"].ToString()));
            Assert.False(BlobExists(oldImage));
            Assert.True(BlobExists(newImage));
            // The app's in-memory profile must carry the new image name, its full URI and the new
            // username without reloading.
            var loggedIn = Ui.Run(() => RalsalioManager.DefaultManager.LoggedInUserProfile);
            Assert.Equal((newImage, ImageService.GetProfileImagePath(newImage), "Edith"), (loggedIn.ImageName, loggedIn.ProfilePhotoURI, loggedIn.Username));

            // Back on the people list, which reloads, one's own card shows the edit.
            Ui.Run(() => cards.Navigation.PopAsync());
            var tiles = Ui.Named<CollectionView>(Ui.OnScreen<UserListPage>(), "ListUsers");
            // The people list reloads on return; this waits up to 60 until one's own tile's
            // background points at the new image name.
            Ui.Until(() => tiles.ItemsSource?.Cast<User>().Any(u => u.Id == id && u.BackgroundImage is UriImageSource photo && photo.Uri.ToString().EndsWith(newImage)) == true, 60);
            var card = OwnCard(id);
            Ui.Run(() =>
            {
                // The card's BindingContext is the CarouselProfile it shows.
                var shown = (CarouselProfile)card.BindingContext;
                Assert.Equal(("Edith", newImage), (shown.Username, shown.ImageName));
                Assert.Equal(ImageService.GetProfileImagePath(newImage), shown.ProfileImage.Uri.ToString());
            });

            // A later save with another photo that the backend refuses (the session has ended) keeps the page
            // and the photo the backend holds.
            Ui.Tap((View)Ui.WithText<Label>(card, AppResources.StringEditProfile).Parent);
            edit = Ui.OnScreen<ProfileEdit>();
            Ui.Device("RALSALIO_PICK_PHOTO", Flows.Photo("refused.png"));
            Ui.Tap(Ui.Named<View>(edit, "profileImage"));
            Ui.Until(() => edit.FindByName<Image>("profileImage").Source is StreamImageSource);
            // The token is read before its session is removed, so the finally block can put the
            // same session back.
            var token = Settings.AuthToken;
            // Removing the session from the server's State makes the backend refuse every call
            // made with this token.
            app.State.Sessions.TryRemove(token, out _);
            try
            {
                Ui.Click(Ui.Named<Button>(edit, "saveButton"));
                // Waits until the save button is enabled again, which marks the end of the refused
                // save.
                Ui.Until(() => edit.FindByName<Button>("saveButton").IsEnabled);
            }
            finally
            {
                // Restores the session even when an assertion fails, so the user stays signed in
                // on the backend for later tests.
                app.State.Sessions[token] = id;
            }
            // A refused save leaves the edit page on screen, and the backend keeps the earlier
            // image name and blob.
            Assert.Same(edit, Ui.OnScreen<ProfileEdit>());
            Assert.Equal(newImage, app.State.Profiles[id]["ImageName"].ToString());
            Assert.True(BlobExists(newImage));
        }

        [Theory]
        [InlineData(true, "User account has been successfully deleted")]
        [InlineData(false, "Could not delete account. Contact us directly at support@alvotia.com")]
        public void DeleteAccountShowsLoginWithItsOutcome(bool backendAgrees, string message)
        {
            // The flag is part of the name, so the two cases sign up distinct people.
            var id = SignUpHere("Delete Person " + backendAgrees);
            // Signing up registered a notification installation tagged with this user id.
            Assert.Contains(app.State.Installations.Values, i => i["userId"].ToString() == id);
            if (!backendAgrees)
                app.State.Profiles[id]["ObjectId"] = Guid.NewGuid().ToString();
            var edit = OpenProfileEdit(id);
            // Waits until the backend holds a location for the user, so the agreeing case can show
            // that the delete removes it.
            Ui.Until(() => app.State.Locations.ContainsKey(id));

            Ui.Click(Ui.Named<Button>(edit, "deleteButton"));

            var login = Ui.OnScreen<LoginPage>(60);
            Assert.Equal(message, Ui.Named<Label>(login, "labelCannotAuthorize").Text);
            // The profile and the location go away only when the backend agrees. The installation
            // and the local login are removed in both cases.
            Assert.Equal(!backendAgrees, app.State.Profiles.ContainsKey(id));
            Assert.Equal(!backendAgrees, app.State.Locations.ContainsKey(id));
            Assert.DoesNotContain(app.State.Installations.Values, i => i["userId"].ToString() == id);
            Assert.False(Settings.IsLoggedIn);
        }

        [Fact]
        public async Task LogoutFromMenuForgetsUserAndSignInWorksAgain()
        {
            var id = SignUpHere("Logout Person");
            // Adds a local chat row, so the logout can be shown to empty the conversation
            // database.
            await App.ConversationDatabase.SaveChatMessagesAsync(new ChatItem { FromUserId = id, ToUserId = "sid:other", Body = "hi" });

            Flows.Logout();

            Assert.False(Settings.IsLoggedIn);
            // After logout the app's profile has no ObjectId left.
            Assert.Null(Ui.Run(() => RalsalioManager.DefaultManager.LoggedInUserProfile.ObjectId));
            Assert.Empty(await App.ConversationDatabase.GetItemsAsync());
            Assert.DoesNotContain(app.State.Installations.Values, i => i["userId"].ToString() == id);

            // Signing in again: the stored profile is complete, so only the terms are asked.
            var login = Flows.SignIn("Logout Person");
            Flows.AcceptTerms(login);
            Assert.Equal(id, Settings.UserId);
        }

        [Fact]
        public void DecliningTheTermsLogsOut()
        {
            Flows.SignedOut();
            // Creates a person with a finished profile, then logs out, so that a returning sign-in
            // can follow on the same page.
            var returner = Flows.SignUp("Returning Person");
            Flows.Logout();
            // A new name leads to the details form and then to the terms page, where the person
            // declines.
            var login = Flows.SignIn("Decline Person");
            Flows.FillDetails(login, description: "Declined form");

            Ui.Click(Ui.Named<Button>(login, "declineButton"));

            // Declining resets the login page to its first step: the email button is visible again
            // and the terms page is hidden.
            Ui.Until(() => login.FindByName<View>("emailLoginButton").IsVisible && !login.FindByName<View>("thirdPage").IsVisible);
            Assert.False(Settings.IsLoggedIn);
            // Declining also clears the mobile client's current user, not only the local setting.
            Assert.Null(RalsalioManager.DefaultManager.CurrentClient.CurrentUser);
            Assert.Same(login, Ui.OnScreen<LoginPage>());

            // Someone who signed up before signs in on the same page: accepting the terms saves nothing of the
            // declined form over their profile.
            var stored = app.State.Profiles[returner];
            // Snapshots the returning person's stored fields, to show that the declined form's
            // values are not written over them.
            var before = (stored["Username"].ToString(), stored["Description"].ToString(), stored["ImageName"].ToString());
            Flows.SignIn("Returning Person");
            // The same login page shows the terms page for the returning person.
            Assert.True(Ui.Run(() => login.FindByName<View>("thirdPage").IsVisible));
            Flows.AcceptTerms(login);
            stored = app.State.Profiles[returner];
            Assert.Equal(before, (stored["Username"].ToString(), stored["Description"].ToString(), stored["ImageName"].ToString()));
        }

        /// <summary>
        /// Logout disconnects chat and deletes the local rows first, clears notifications on the backend while
        /// still signed in there, then signs out of B2C and the backend and only then forgets the user.
        /// </summary>
        [Fact]
        public async Task LogoutClearsNotificationsBeforeSigningOut()
        {
            var id = SignUpHere("Order Person");
            var chat = AppContainer.Container.Resolve<IChatServices>();
            // Waits for the hub connection, so the disconnect during logout can be observed.
            Ui.Until(() => chat.IsConnected, 60);
            await App.ConversationDatabase.SaveChatMessagesAsync(new ChatItem { FromUserId = "sid:other", ToUserId = id, Body = "hi" });
            // The server records when notifications were cleared. That time being at or after this
            // point proves the clearing happened during this logout.
            var before = DateTime.UtcNow;

            // Logout is resolved from its own lifetime scope and run through Ui.Run; the task it
            // returns is awaited.
            using (var scope = AppContainer.Container.BeginLifetimeScope())
                await Ui.Run(() => scope.Resolve<ILoginService>().Logout());

            // Clearing notifications needs a valid backend session, so a recorded time here shows
            // it ran before the sign-out.
            Assert.True(app.State.NotificationsCleared.TryGetValue(id, out var cleared) && cleared >= before);
            Assert.False(chat.IsConnected);
            Assert.Empty(await App.ConversationDatabase.GetItemsAsync());
            Assert.Null(RalsalioManager.DefaultManager.CurrentClient.CurrentUser);
            // Logout leaves UserId and AuthToken as empty strings, not null.
            Assert.Equal(("", ""), (Settings.UserId, Settings.AuthToken));
        }

        /// <summary>RemoveAccount asks the backend only with an object id, and gives false when the call fails.</summary>
        [Fact]
        public async Task RemoveAccountIsFalseWithoutObjectIdOrWhenTheCallFails()
        {
            var id = SignUpHere("Remove Person");
            var login = AppContainer.Container.Resolve<ILoginService>();
            // Keeps the real profile, whose ObjectId lets RemoveAccount reach the backend, so it
            // can be put back after the two failing calls.
            var profile = Ui.Run(() => RalsalioManager.DefaultManager.LoggedInUserProfile);

            // A profile with only an Id has no ObjectId, so RemoveAccount returns false without
            // asking the backend, and the profile stays.
            Ui.Run(() => RalsalioManager.DefaultManager.LoggedInUserProfile = new StoredLoggedInUserProfile { Id = id });
            Assert.False(await Ui.Run(() => login.RemoveAccount()));
            Assert.True(app.State.Profiles.ContainsKey(id));

            string token = RalsalioManager.DefaultManager.CurrentClient.CurrentUser.MobileServiceAuthenticationToken;
            // With the session removed, the backend call fails and RemoveAccount returns false
            // instead of throwing.
            app.State.Sessions.TryRemove(token, out _);
            Ui.Run(() => RalsalioManager.DefaultManager.LoggedInUserProfile = profile);
            Assert.False(await Ui.Run(() => login.RemoveAccount()));
            Assert.True(app.State.Profiles.ContainsKey(id));
            // Puts the session back so the third call can succeed and delete the stored profile.
            app.State.Sessions[token] = id;

            Assert.True(await Ui.Run(() => login.RemoveAccount()));
            Assert.False(app.State.Profiles.ContainsKey(id));
        }

        /// <summary>Profile photos go to azurite under new ten-character names; removing deletes the blob and never fails.</summary>
        [Fact]
        public async Task ImageServiceUploadsUnderNewNamesAndRemoves()
        {
            // Flows.Photo() with no argument gives the default photo file.
            byte[] photo = File.ReadAllBytes(Flows.Photo());
            // Uploading the same bytes twice gives two names, each ten uppercase letters or
            // digits.
            string first = await ImageService.UploadProfileImage(new MemoryStream(photo));
            string second = await ImageService.UploadProfileImage(new MemoryStream(photo));

            Assert.Matches("^[A-Z0-9]{10}$", first);
            Assert.NotEqual(first, second);
            // Downloading by name returns exactly the uploaded bytes, and the public path is
            // Constants.ProfileImagePath followed by the name.
            Assert.Equal(photo, await ImageService.GetProfileImage(first));
            Assert.Equal(Constants.ProfileImagePath + first, ImageService.GetProfileImagePath(first));

            // RemoveProfileImage returns true whether or not the blob exists, and also for a null
            // or empty name. Removing one name leaves the other blob in place.
            Assert.True(await ImageService.RemoveProfileImage(first));
            Assert.False(BlobExists(first));
            Assert.True(BlobExists(second));
            Assert.True(await ImageService.RemoveProfileImage(first));
            Assert.True(await ImageService.RemoveProfileImage(null));
            Assert.True(await ImageService.RemoveProfileImage(""));
        }
    }
}
