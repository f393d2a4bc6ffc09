/*
 * Builds a XAML-compiled page that hides the navigation bar when shown inside a NavigationPage.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsalio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomNavBarPage : ContentPage
    {
        public CustomNavBarPage()
        {
            InitializeComponent();

            // Only has an effect when this page sits inside a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
