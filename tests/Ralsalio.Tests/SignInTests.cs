// Sign in and sign up through LoginPage against the stand-in servers, and the rules the sign-in
// rests on (claims, login payload, required profile details, filter settings, AuthenticationProvider).
using System.Buffers.Text;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Autofac;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using Ralsalio.Authentication;
using Ralsalio.Helpers;
using Ralsalio.Interfaces;
using Ralsalio.Interfaces.Authentication;
using Ralsalio.Models;
using Ralsalio.Services;
using Ralsalio.Services.Authentication;
using Xamarin.Forms;
using Xunit;

namespace Ralsalio.Tests
{
    [Collection("App")]
    public class SignInTests
    {
        readonly AppFixture app;

        public SignInTests(AppFixture app) => this.app = app;

        /// <summary>
        /// FindByName gives null for a name it does not know, so a misspelt name fails with an
        /// exception here instead of reading as hidden.
        /// </summary>
        static bool Visible(LoginPage page, string name) => Ui.Run(() => page.FindByName<View>(name).IsVisible);

        /// <summary>
        /// Services come from the app's own Autofac container, as the app registered them.
        /// </summary>
        static T Resolve<T>() => IoC.AppContainer.Container.Resolve<T>();

        [Fact]
        public async Task NewPersonSignsUpWithPhoto()
        {
            Flows.SignedOut();
            // The arguments are the full name, the age, the gender, the orientation and the diet.
            var id = Flows.SignUp("SignIn Newcomer", 41, "Male", "Bi", "Vegetarian");

            var profile = app.State.Profiles[id];
            // The stored Username is the first word of the full name: "SignIn Newcomer" gives
            // "SignIn".
            Assert.Equal("SignIn", (string)profile["Username"]);
            Assert.Equal(41, (int)profile["Age"]);
            Assert.Equal("Vegetarian", (string)profile["Diet"]);
            var image = (string)profile["ImageName"];
            Assert.False(string.IsNullOrEmpty(image));
            // The image the backend stores under ImageName must equal the picked photo file byte
            // for byte.
            Assert.Equal(File.ReadAllBytes(Flows.Photo()), await ImageService.GetProfileImage(image));

            // The filter follows the form's orientation and gender (SettingsService; its cases: SettingsTests).
            var filter = JsonConvert.DeserializeObject<Setting>(Ui.Run(() => Application.Current.Properties["AppSettings"].ToString()));
            // For Male and Bi the tuple reads male, female, other, bi, gay, lesbian, straight, so
            // every gender and every orientation except straight is shown.
            Assert.Equal((true, true, true, true, true, true, false), (filter.ShowGenderMale, filter.ShowGenderFemale, filter.ShowGenderOther,
                filter.ShowBiOrientation, filter.ShowGayOrienatation, filter.ShowLesbianOrienatation, filter.ShowStraightOrientation));
        }

        [Fact]
        public void ReturningPersonGoesStraightToTerms()
        {
            Flows.SignedOut();
            var id = Flows.SignUp("SignIn Returner");
            Flows.Logout();

            var page = Flows.SignIn("SignIn Returner");
            // A person whose profile already holds the required details skips the details form
            // (secondPage) and lands on the terms (thirdPage).
            Assert.True(Visible(page, "thirdPage"));
            Assert.False(Visible(page, "secondPage"));
            Flows.AcceptTerms(page);
            // After the terms are accepted, Settings.UserId is the same id as at sign-up, so the
            // earlier backend user was found again.
            Assert.Equal(id, Settings.UserId);
        }

        [Fact]
        public void ForgotPasswordResetsThenSignsIn()
        {
            Flows.SignedOut();
            var id = Flows.SignUp("SignIn Forgetful");
            Flows.Logout();

            var page = Flows.SignIn("SignIn Forgetful", "forgot_password");
            // The id token from that path carries tfp B2C_1_Password_Reset, yet the page still
            // goes on to the terms as for a normal sign-in.
            Assert.Contains(app.State.IdTokens.Values, c => (string)c["name"] == "SignIn Forgetful" && (string)c["tfp"] == "B2C_1_Password_Reset");
            Assert.True(Visible(page, "thirdPage"));
            Flows.AcceptTerms(page);
            Assert.Equal(id, Settings.UserId);
        }

        [Fact]
        public void CancelledSignInSaysSo()
        {
            Flows.SignedOut();
            var page = Flows.SignIn("SignIn Canceller", "cancel");
            // The reason is shown to the person, and the email login button comes back so they can
            // try again.
            Assert.Equal("The authentication was cancelled", Ui.Run(() => page.FindByName<Label>("labelCannotAuthorize").Text));
            Assert.True(Visible(page, "emailLoginButton"));
            // A cancelled sign-in records no backend identity for the name, and Settings still
            // reads as logged out.
            Assert.DoesNotContain(app.State.Identities.Values, c => (string)c["name"] == "SignIn Canceller");
            Assert.False(Settings.IsLoggedIn);
        }

        /// <summary>UpdateUserInfo reads the id token's claims, and the backend login sends that id token as access_token.</summary>
        [Fact]
        public async Task LogInReadsClaimsAndOpensBackendSession()
        {
            Flows.SignedOut();
            Ui.Device("RALSALIO_SIGNIN_USER", "SignIn Claims Person");
            var login = Resolve<ILoginService>();
            var user = await Ui.Run(() => login.LogIn());
            try
            {
                // IdTokens is keyed by the raw id token, so this lookup gives the claims the token
                // was issued with.
                var claims = app.State.IdTokens[user.IdToken];
                Assert.True(user.IsLoggedOn);
                Assert.Equal("SignIn Claims Person", user.Name);
                Assert.Equal((string)claims["oid"], user.UserIdentifier);
                // The address is the name lowercased with its spaces removed, under ralsalio.test.
                Assert.Equal("signinclaimsperson@ralsalio.test", user.EmailAddress);
                Assert.False(string.IsNullOrEmpty(user.AccessToken));

                // Sessions maps the session token saved in Settings.AuthToken to the backend user
                // id.
                var userId = app.State.Sessions[Settings.AuthToken];
                Assert.Equal(RalsalioManager.DefaultManager.CurrentClient.CurrentUser.UserId, userId);
                // Same, not merely Equal: the backend stored the very claims object of this id
                // token, so this token is the one that reached it.
                Assert.Same(claims, app.State.Identities[userId]);
            }
            finally
            {
                // Logging out in finally keeps a failed assertion from leaving the person signed
                // in for the next test.
                await Ui.Run(() => login.Logout());
            }
        }

        /// <summary>
        /// A required field left empty keeps the form from going on, so nothing is saved; without an age
        /// the profile is saved with Age 0, and as that is not all the required details the next sign-in
        /// opens the form again instead of the terms.
        /// </summary>
        [Fact]
        public void RequiredDetailsDecideFormOrTerms()
        {
            Flows.SignedOut();
            var page = Flows.SignIn("SignIn Incomplete");
            Assert.True(Visible(page, "secondPage"));
            // Only the diet and the photo are given, so other required fields stay empty.
            Ui.Run(() => page.FindByName<Picker>("dietPicker").SelectedItem = "Vegan");
            Ui.Device("RALSALIO_PICK_PHOTO", Flows.Photo());
            Ui.Tap(Ui.Named<View>(page, "profileImage"));
            // Waiting until the missing-image label hides confirms that the photo was taken before
            // Continue is pressed.
            Ui.Until(() => !page.FindByName<View>("imageMissingLabel").IsVisible);
            Ui.Click(Ui.WithText<Button>(page, Resx.AppResources.StringSignUpContinue));
            Assert.False(Visible(page, "thirdPage"));
            // The user id is already set after sign-in, yet no profile is stored under it.
            var id = Settings.UserId;
            Assert.False(app.State.Profiles.ContainsKey(id));

            Flows.FillDetails(page, age: 0);
            Flows.AcceptTerms(page);
            // The profile is saved even though its age is zero.
            Assert.Equal(0, (int)app.State.Profiles[id]["Age"]);

            Flows.Logout();
            page = Flows.SignIn("SignIn Incomplete");
            // Age 0 counts as missing, so the second sign-in reopens the form instead of showing
            // the terms.
            Assert.True(Visible(page, "secondPage"));
            Assert.False(Visible(page, "thirdPage"));
            Flows.FillDetails(page, age: 25);
            Flows.AcceptTerms(page);
            // Filling the form again updates the same profile id rather than creating a new one.
            Assert.Equal(25, (int)app.State.Profiles[id]["Age"]);
        }

        /// <summary>
        /// AuthenticationProvider asks MSAL silently for the account the app signed in. With the app's own
        /// Constants.PublicScopes ({""}) MSAL refuses before it looks at its cache ("At least one scope needs
        /// to be requested"), so no header is added; with a real API scope the header comes from the
        /// account's cached sign-in.
        /// </summary>
        [Fact]
        public async Task AuthenticationProviderAddsHeaderFromMsalCache()
        {
            Flows.SignedOut();
            Ui.Device("RALSALIO_SIGNIN_USER", "SignIn Graph Person");
            var b2c = Resolve<IB2CAuthenticationService>();
            var user = await Ui.Run(() => b2c.SignInAsync());
            try
            {
                // The private MSAL client is read by reflection, so the test sees the same token
                // cache the sign-in filled.
                var msal = (IPublicClientApplication)typeof(B2CAuthenticationService)
                    .GetField("_publicClientApplication", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(b2c);
                // Single requires exactly one cached account after the sign-in.
                var account = (await msal.GetAccountsAsync()).Single();

                var request = new HttpRequestMessage(HttpMethod.Get, "https://graph.example/me");
                var refused = await Assert.ThrowsAsync<MsalUiRequiredException>(() => new AuthenticationProvider(msal, Constants.PublicScopes, account).AuthenticateRequestAsync(request));
                Assert.Contains("scope", refused.Message);
                // A refused call leaves the request untouched.
                Assert.False(request.Headers.Contains("Authorization"));

                await new AuthenticationProvider(msal, new[] { "https://ralsalio.test/api/read" }, account).AuthenticateRequestAsync(request);
                var header = request.Headers.Authorization;
                Assert.Equal("Bearer", header.Scheme);
                // The bearer token is a JWT: its second dot-separated part is the base64url
                // payload holding oid and scp.
                var claims = JsonNode.Parse(Base64Url.DecodeFromChars(header.Parameter.Split('.')[1]));
                Assert.Equal(user.UserIdentifier, (string)claims["oid"]);
                Assert.Contains("https://ralsalio.test/api/read", (string)claims["scp"]);

                // Asked again, MSAL answers from its cache: the same token.
                var again = new HttpRequestMessage(HttpMethod.Get, "https://graph.example/me");
                await new AuthenticationProvider(msal, new[] { "https://ralsalio.test/api/read" }, account).AuthenticateRequestAsync(again);
                // AuthenticationHeaderValue equality compares both the scheme and the token, so
                // equal headers mean the cached token was reused.
                Assert.Equal(header, again.Headers.Authorization);
            }
            finally
            {
                // Signing out in finally keeps the account from staying in MSAL's cache for later
                // tests.
                await Ui.Run(() => b2c.SignOutAsync());
            }
        }
    }
}
