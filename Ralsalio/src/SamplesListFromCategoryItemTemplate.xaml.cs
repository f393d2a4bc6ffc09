/*
 * Code-behind for a Xamarin.Forms content view whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsalio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SamplesListFromCategoryItemTemplate : ContentView
    {
        public SamplesListFromCategoryItemTemplate()
        {
            // Builds the controls declared in the paired XAML markup.
            InitializeComponent();
        }
    }
}
