/*
 * Handles taps on a left-side chat message by finding the tapped user's distance among the
 * dashboard users and opening that user's page on the detail navigation stack, dropping taps while
 * a navigation runs.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace Ralsalio
{
	public partial class ChatLeftMessageItemTemplate : ContentView
	{
		bool _processingTap;
		public ChatLeftMessageItemTemplate()
		{
			InitializeComponent ();
		}

		async void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
		{
			var userId = (e as TappedEventArgs).Parameter?.ToString ();
			if (!string.IsNullOrEmpty(userId))
			{
				var userDistance = RalsalioManager.DefaultManager.DashboardUsers.FirstOrDefault (d => d.Id == userId)?.Distance;
				// The guard comes after the lookup, and the finally block clears it even if
				// navigation throws.
				if (_processingTap)
					return;
				_processingTap = true;
				try
				{
					// An unknown user or missing distance is passed as null.
					await ChatMessagesListPage.NavigateToUser(userId, userDistance.HasValue ? userDistance.ToString() : null, ((Xamarin.Forms.Application.Current.MainPage as Xamarin.Forms.MasterDetailPage).Detail as Xamarin.Forms.NavigationPage).Navigation);
				}
				finally
				{
					_processingTap = false;
				}
			}
		}
	}
}
