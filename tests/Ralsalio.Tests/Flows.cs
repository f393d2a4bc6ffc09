// The steps that many tests share, done as a person does them at the screen.
using System;
using System.IO;
using System.Linq;
using Ralsalio.AndroidHost;
using Ralsalio.Helpers;
using Ralsalio.Resx;
using Ralsalio.Views.Logins;
using Xamarin.Forms;

namespace Ralsalio.Tests
{
    static class Flows
    {
        /// <summary>A small PNG photo the person picks (RALSALIO_PICK_PHOTO).</summary>
        public static string Photo(string name = "photo.png")
        {
            var path = Path.Combine(Path.GetTempPath(), "ralsalio-" + name);
            File.WriteAllBytes(path, Convert.FromBase64String(
                "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg=="));
            return path;
        }

        /// <summary>Taps sign-in on LoginPage as the named person and waits until the sign-in has ended.</summary>
        public static LoginPage SignIn(string name, string action = null)
        {
            var page = Ui.OnScreen<LoginPage>();
            Ui.Device("RALSALIO_SIGNIN_USER", name);
            Ui.Device("RALSALIO_SIGNIN_ACTION", action);
            Ui.Click(Ui.Named<Button>(page, "emailLoginButton"));
            Ui.Until(() => !RalsalioManager.DefaultManager.IsInAuthenticationProgress || Ui.Named<View>(page, "secondPage").IsVisible || Ui.Named<View>(page, "thirdPage").IsVisible, 60);
            Ui.Until(() => Ui.Named<View>(page, "emailLoginButton").IsVisible || Ui.Named<View>(page, "secondPage").IsVisible || Ui.Named<View>(page, "thirdPage").IsVisible, 60);
            Ui.Device("RALSALIO_SIGNIN_ACTION", null); // the choice was made at this sign-in's page only
            return page;
        }

        /// <summary>Fills the details form of LoginPage, picking a photo, and continues to the terms.</summary>
        public static void FillDetails(LoginPage page, int age = 30, string gender = "Female", string orientation = "Straight", string diet = "Vegan", string description = "Likes lentils")
        {
            Ui.Run(() =>
            {
                page.FindByName<Picker>("agePicker").SelectedItem = age.ToString();
                page.FindByName<Picker>("genderPicker").SelectedItem = gender;
                page.FindByName<Picker>("orientationPicker").SelectedItem = orientation;
                page.FindByName<Picker>("dietPicker").SelectedItem = diet;
                page.FindByName<Entry>("descriptionEntry").Text = description;
            });
            Ui.Device("RALSALIO_PICK_PHOTO", Photo());
            Ui.Tap(Ui.Named<View>(page, "profileImage"));
            Ui.Until(() => !page.FindByName<View>("imageMissingLabel").IsVisible);
            Ui.Click(Ui.WithText<Button>(page, AppResources.StringSignUpContinue));
            Ui.Until(() => page.FindByName<View>("thirdPage").IsVisible);
        }

        /// <summary>A new person signs up (sign-in, details form, terms) and the tabs show. Returns the profile id.</summary>
        public static string SignUp(string name, int age = 30, string gender = "Female", string orientation = "Straight", string diet = "Vegan")
        {
            var page = SignIn(name);
            FillDetails(page, age, gender, orientation, diet);
            AcceptTerms(page);
            return Settings.UserId;
        }

        /// <summary>
        /// Accepts the terms on LoginPage; the tabs show and sign the person in once more (TabsPage.OnAppearing),
        /// which is waited for, as a person waits for the browser: a sign-in started meanwhile would share its
        /// redirect port.
        /// </summary>
        public static void AcceptTerms(LoginPage page)
        {
            var token = Settings.AuthToken;
            Ui.Click(Ui.Named<Button>(page, "acceptButton"));
            Ui.OnScreen<UserListPage>(60);
            TabsSignedInAgain(token);
        }

        /// <summary>Presses back to the tabs and waits until they have signed the person in once more, as after the terms.</summary>
        public static void BackToTabs()
        {
            var token = Settings.AuthToken;
            Ui.Back();
            TabsSignedInAgain(token);
        }

        /// <summary>Waits until the tabs, back on screen, have signed the person in once more: a new session token replaced this one.</summary>
        public static void TabsSignedInAgain(string tokenBefore) => Ui.Until(() => Settings.AuthToken != tokenBefore, 60);

        /// <summary>Whoever is signed in logs out, so that LoginPage is on screen.</summary>
        public static void SignedOut()
        {
            if (!(Ui.Run(() => HostSetup.Activity.PagesOnScreen.LastOrDefault()) is LoginPage))
                Logout();
        }

        /// <summary>Logs out through the main menu's LogoutPage; LoginPage shows.</summary>
        public static void Logout()
        {
            Ui.Run(() =>
            {
                var root = (RootPage)Application.Current.MainPage;
                root.IsPresented = true;
                var groups = ((SamplesViewModel)root.BindingContext).SamplesGroupedByCategory;
                int group = groups.FindIndex(g => g.Exists(s => s.PageType == typeof(LogoutPage)));
                root.Master.Descendants().OfType<ListView>().Single().NotifyRowTapped(group, groups[group].FindIndex(s => s.PageType == typeof(LogoutPage)));
            });
            var logout = Ui.OnScreen<LogoutPage>();
            Ui.Click(Ui.Named<Button>(logout, "LogoutButton"));
            Ui.OnScreen<LoginPage>(60);
        }
    }
}
