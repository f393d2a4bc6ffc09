using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsalio
{
    /// <summary>
    /// A navigation bar drawn in the page itself, for pages that hide the NavigationPage bar.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomNavBar : ContentView
    {
        public CustomNavBar()
        {
            InitializeComponent();
        }

        async void OnBackTapped(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
