/*
 * A tile whose look is set by three bool flags (defaulting to true, false and false) and a text
 * colour (defaulting to white). A tap hands the bound user and the tile's own Navigation to
 * SamplesListFromCategoryPage.NavigateToUser.
 */
using System;
using Ralsalio.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsalio
{
    /// <summary>
    /// The tile of one nearby user: photo or colour, name, online dot, unread badge and distance.
    /// A tap opens the profile cards at that user.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserListItemTemplate : ContentView
    {
        public static readonly BindableProperty ShowBackgroundImageProperty =
            BindableProperty.Create(nameof(ShowBackgroundImage), typeof(bool), typeof(UserListItemTemplate), true);

        public static readonly BindableProperty ShowBackgroundColorProperty =
            BindableProperty.Create(nameof(ShowBackgroundColor), typeof(bool), typeof(UserListItemTemplate), false);

        public static readonly BindableProperty ShowiconColoredCircleBackgroundProperty =
            BindableProperty.Create(nameof(ShowiconColoredCircleBackground), typeof(bool), typeof(UserListItemTemplate), false);

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(UserListItemTemplate), Color.White);

        public UserListItemTemplate()
        {
            // InitializeComponent builds the children declared in the XAML half of this partial
            // class, so it must run before the tile has anything to show or bind.
            InitializeComponent();
        }

        public bool ShowBackgroundImage
        {
            get { return (bool)GetValue(ShowBackgroundImageProperty); }
            set { SetValue(ShowBackgroundImageProperty, value); }
        }

        public bool ShowBackgroundColor
        {
            get { return (bool)GetValue(ShowBackgroundColorProperty); }
            set { SetValue(ShowBackgroundColorProperty, value); }
        }

        public bool ShowiconColoredCircleBackground
        {
            get { return (bool)GetValue(ShowiconColoredCircleBackgroundProperty); }
            set { SetValue(ShowiconColoredCircleBackgroundProperty, value); }
        }

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        /// <summary>
        /// BindingContext must be a User or null when the tile is tapped, or the cast throws
        /// InvalidCastException. Because the handler is async void, that exception and any failure
        /// inside NavigateToUser reach no caller; they surface on the synchronization context
        /// instead.
        /// </summary>
        async void OnTileTapped(object sender, EventArgs e)
        {
            await SamplesListFromCategoryPage.NavigateToUser((User)BindingContext, Navigation);
        }
    }
}
