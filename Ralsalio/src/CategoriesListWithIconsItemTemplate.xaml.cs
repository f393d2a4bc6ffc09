/*
 * Code-behind for an item template whose XAML layout is compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace Ralsalio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CategoriesListWithIconsItemTemplate
    {
        public CategoriesListWithIconsItemTemplate()
        {
            // Builds the XAML-declared elements; without this call the template shows nothing.
            InitializeComponent();
        }
    }
}
