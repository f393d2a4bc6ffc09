/*
 * Shows the user's message threads. The view model and messaging service come from the Autofac
 * container. The list reloads when the page appears, on pull-to-refresh, when a new unread message
 * arrives and when the app resumes. Tapping a row or choosing More opens a chat page built from
 * the thread's other party and the cached user profile. Appearing, disappearing and resuming also
 * clear notifications and send a clear-unread signal.
 */
using System;
using Autofac;
using Autofac.Core;
using Microsoft.AppCenter.Analytics;
using System.Collections.Generic;
using Ralsalio.Interfaces;
using Ralsalio.Models;
using Ralsalio.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using NavigationPage = Xamarin.Forms.NavigationPage;
using ListView = Xamarin.Forms.ListView;

namespace Ralsalio {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MessagesListPage : ContentPage {
		/// <summary>
		/// Filled from the manager the first time the page appears and kept afterwards;
		/// OnItemTapped checks it for null before using it.
		/// </summary>
		private StoredLoggedInUserProfile _loggedInUser;
		private readonly IMessagingService _messagingService;

		public MessagesListPage ()
		{
			InitializeComponent ();
			NavigationPage.SetHasNavigationBar (this, false);
			using (ILifetimeScope scope = IoC.AppContainer.Container.BeginLifetimeScope()) {
				BindingContext = scope.Resolve<IMessagesViewModel>();
				_messagingService = scope.Resolve<IMessagingService>();
				// Both handlers cast BindingContext to the concrete MessagesViewModel, so they
				// rely on the resolved IMessagesViewModel being that type.
				_messagingService.SubscribeToNewUnreadMessage (this, async (sender, chatMessage) => {
					await (BindingContext as MessagesViewModel).LoadDataAsync ();
				});
				// On resume the list is reloaded before notifications are cleared and the
				// clear-unread signal is sent, the same order OnAppearing uses.
				_messagingService.SubscribeToAppResume (this, async (sender) => {
					await (BindingContext as MessagesViewModel).LoadDataAsync ();
                    await RalsalioManager.DefaultManager.ClearNotifications();
					_messagingService.SendClearUnreadMessages ();
				});
			}
		}

		public async void OnMore (object sender, EventArgs e)
		{
			// CommandParameter carries the Message bound to the row whose context menu was used.
			var message = (sender as MenuItem).CommandParameter as Message;
			string loggedInUserImageNamePath = ImageService.GetProfileImagePath (_loggedInUser.ImageName);
			await Navigation.PushAsync (
				new ChatMessagesListPage (
									message.OtherPartyUserId,
									 _loggedInUser.Username,
									  _loggedInUser.Id,
								   loggedInUserImageNamePath,
								   message.From.Name));
		}

		/// <summary>
		/// Removes the whole thread with the other party through the view model, not a single
		/// message.
		/// </summary>
		public void OnDelete (object sender, EventArgs e)
		{
			var message = (sender as MenuItem).CommandParameter as Message;
			(BindingContext as MessagesViewModel).DeleteMessageThread(message.OtherPartyUserId);
		}

		public async void OnItemTapped(object sender, EventArgs e) {
          try 
          {
             // A missing sender or a profile not yet loaded is reported to analytics instead of
             // opening a chat.
             if (sender == null || this._loggedInUser == null) {
                   Analytics.TrackEvent ("Messages List Item Tap Issue", new Dictionary<string, string> { { "sender", sender?.ToString() }, { "loggedInUser", this._loggedInUser?.ToString() } } );
				  return;
			  }
		      Message message = (Message)((ListView)sender).SelectedItem;
			  var loggedInUserImageNamePath = ImageService.GetProfileImagePath (_loggedInUser.ImageName);
			  await Navigation.PushAsync (new ChatMessagesListPage (
				 message.OtherPartyUserId, 
				_loggedInUser.Username,
                   _loggedInUser.Id,
				loggedInUserImageNamePath,
				message.From.Name));
          }
          catch (Exception ex) 
          {
              // Any failure while reading the selection or navigating is logged here instead of
              // leaving the async void handler.
              Services.Logging.ErrorLoggingService.LogError(ex);
          }
		}

        protected override async void OnAppearing() {
            base.OnAppearing();
            // The list reloads on every appearance, before the user profile is cached.
            await (BindingContext as MessagesViewModel).LoadDataAsync ();
            if (_loggedInUser == null) {
				_loggedInUser = RalsalioManager.DefaultManager.LoggedInUserProfile;
			}
          await RalsalioManager.DefaultManager.ClearNotifications(); 
            _messagingService.SendClearUnreadMessages ();
        }

        protected override async void OnDisappearing() {
            base.OnDisappearing();
            await RalsalioManager.DefaultManager.ClearNotifications();
            _messagingService.SendClearUnreadMessages ();
        }

		/// <summary>
		/// EndRefresh runs only after the reload finishes, which stops the list's refresh
		/// indicator.
		/// </summary>
		public async void OnRefreshing (object sender, EventArgs e)
		{
			await (this.BindingContext as MessagesViewModel).LoadDataAsync ();
			(sender as ListView).EndRefresh ();            
		}
	}
}
