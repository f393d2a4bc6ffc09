/*
 * Lists the samples of one category through a view model built from the category id; a tap stores
 * the tapped sample in SampleCoordinator and awaits its own navigation. A static helper opens a
 * carousel page for a user.
 */
using System.Threading.Tasks;
using System.Xml.Serialization;
using Ralsalio.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsalio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SamplesListFromCategoryPage : ContentPage
    {
        /// <summary>
        /// Set while a tap is handled, so taps arriving during the awaited navigation are ignored;
        /// finally resets it even if navigation throws.
        /// </summary>
        private bool _processingSelection;

        public SamplesListFromCategoryPage(int categoryId)
        {
            InitializeComponent();

            
            BindingContext = new SampleCategoryViewModel(categoryId);
        }
        async void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (_processingSelection)
            {
                return;
            }

            _processingSelection = true;

            try
            {
                var listview = (ListView)sender;
                var sample = listview.SelectedItem;


                if (sample != null)
                {
                    SampleCoordinator.SelectedSample = (Sample)sample;

                    await ((Sample)sample).NavigateToSample(Navigation);

                    // Runs only after navigation completes, clearing the row highlight.
                    listview.SelectedItem = null;
                }
            }
            finally
            {
                _processingSelection = false;
            }

        }


        public async static Task NavigateToUser(User user, INavigation navigation)
        {
            // The user's Id is passed to the carousel page as a string.
            await navigation.PushAsync(new Views.UserList.CarouselPage(user.Id.ToString()));
        }
    }
}
