/*
 * Handles sign-in, sign-out and account removal on top of a B2C authentication service and the API
 * authorization singleton. Sign-in must go through B2C first, because its id token is what the API
 * login consumes. Logout awaits each teardown step in order and clears the stored user id, auth
 * token, cached user and profile lists and saved app settings last. A failing step therefore
 * leaves those values untouched.
 */
using System;
using System.Threading.Tasks;
using Ralsalio.Authentication;
using Ralsalio.Helpers;
using Ralsalio.Interfaces;
using Ralsalio.Interfaces.Authentication;
using Ralsalio.Models;
using Ralsalio.Services.Logging;

namespace Ralsalio.Services
{
    public class LoginService : ILoginService
    {
        private readonly IProfileService _profileService;
        private readonly IB2CAuthenticationService _b2CAuthenticationService;

        public LoginService(IProfileService profileService, IB2CAuthenticationService b2CAuthenticationService)
        {
            _profileService = profileService;
            _b2CAuthenticationService = b2CAuthenticationService;
        }

        public async Task<UserContext> LogIn()
        {
            try
            {
                var userContext = await _b2CAuthenticationService.SignInAsync();

                await APIAuthorizationService.Instance.LoginAsync(userContext.IdToken);

                return userContext;
            }
            catch (Exception e)
            {
                // Any failure from either sign-in clears the stored user id, and the exception
                // then goes on to the caller.
                Settings.UserId = null;
                throw e;
            }
        }

        public async Task Logout()
        {
            RalsalioManager.DisconnecFromChatServices();

            await App.ConversationDatabase.DeleteAllConversations();

            await RalsalioManager.DefaultManager.ClearNotifications();

            await _b2CAuthenticationService.SignOutAsync();

            await APIAuthorizationService.Instance.LogOutAsync();
            
            Settings.UserId = null;
            Settings.AuthToken = null;

            RalsalioManager.DefaultManager.UsersList = new System.Collections.Generic.List<User>();
            RalsalioManager.DefaultManager.AllProfilesList = new System.Collections.Generic.List<Profile>();
            RalsalioManager.DefaultManager.LoggedInUserProfile = new StoredLoggedInUserProfile();
            // Default settings replace the saved ones only when the key already exists, and no key
            // is added otherwise.
            if(Xamarin.Forms.Application.Current.Properties.ContainsKey("AppSettings"))
                Xamarin.Forms.Application.Current.Properties["AppSettings"] = Newtonsoft.Json.JsonConvert.SerializeObject(new Setting());
        }

        public async Task ResetPasswordAsync()
        {
            await _b2CAuthenticationService.ResetPasswordAsync();
        }

        public async Task<bool> RemoveAccount()
        {
            try
            {
                // The && short-circuits, so with no ObjectId the service is never called and false
                // is returned; exceptions are logged and also give false.
                return RalsalioManager.DefaultManager.LoggedInUserProfile.ObjectId.HasValue &&
                       await _profileService.RemoveProfileByObjectIdAsync(RalsalioManager.DefaultManager.LoggedInUserProfile.ObjectId.Value);
            }
            catch (Exception e)
            {
                ErrorLoggingService.LogError(e);
                return false;
            }
        }
    }
}
