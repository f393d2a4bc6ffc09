/*
 * Chat message view whose tap handler reads a user id from the tap parameter, looks up that user's
 * distance among the manager's dashboard users, and opens that user through the detail page's
 * navigation stack.
 */
using Ralsalio.Models;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsalio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatRightMessageItemTemplate : ContentView
    {
        /// <summary>
        /// Set while a navigation is awaited so that repeated taps are ignored until it finishes;
        /// cleared in finally so a failed navigation doesn't block later taps.
        /// </summary>
        private bool _processingTap;
        public ChatRightMessageItemTemplate()
        {
            InitializeComponent();
        }
        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            var tappedEventArgs = e as TappedEventArgs;
            var userId = tappedEventArgs.Parameter.ToString();
            if (!string.IsNullOrEmpty(userId))
            {
                // Stays null when no dashboard user has this id, and then null is passed instead
                // of a distance string.
                double? distance = RalsalioManager.DefaultManager.DashboardUsers.FirstOrDefault(d => d.Id == userId)?.Distance;
                if (_processingTap)
                {
                    return;
                }
                else
                {
                    _processingTap = true;
                    try
                    {
                        var navigation = ((Application.Current.MainPage as MasterDetailPage).Detail as NavigationPage).Navigation;
                        await ChatMessagesListPage.NavigateToUser(userId, distance.HasValue ? distance.ToString() : null, navigation);
                    }
                    finally
                    {
                        _processingTap = false;
                    }
                }
            }
        }
    }
}
