using System;
using Autofac;
using Ralsalio.Helpers;
using Ralsalio.IoC;
using Ralsalio.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsalio
{
    /// <summary>
    /// The app's main page: the tabs in a navigation page as the detail, the main menu as the
    /// master. The chat templates rely on Detail being a NavigationPage.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RootPage : MasterDetailPage
    {
        public RootPage(bool showLogin)
        {
            InitializeComponent();

            using (var scope = AppContainer.Container.BeginLifetimeScope())
            {
                BindingContext = scope.Resolve<SamplesViewModel>();
            }

            Detail = new Xamarin.Forms.NavigationPage(new TabsPage());

            // TabsPage builds its tabs only for a signed-in user, so they are built again whenever
            // the sign-in page closes with one: at the first start and after a logout.
            Application.Current.ModalPopped += OnModalPopped;

            if (showLogin)
                Navigation.PushModalAsync(new LoginPage());
        }

        void OnModalPopped(object sender, ModalPoppedEventArgs e)
        {
            if (e.Modal is LoginPage && Settings.IsLoggedIn)
                Detail = new Xamarin.Forms.NavigationPage(new TabsPage());
        }

        async void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            var sample = (Sample)e.Item;
            // Clearing the selection lets the same entry be tapped again.
            ((ListView)sender).SelectedItem = null;
            SampleCoordinator.SelectedSample = sample;
            IsPresented = false;
            await sample.NavigateToSample(Detail.Navigation);
        }

        async void OnCategoryTapped(object sender, EventArgs e)
        {
            IsPresented = false;
            await Detail.Navigation.PushAsync(new SamplesListFromCategoryPage((int)((TappedEventArgs)e).Parameter));
        }
    }
}
