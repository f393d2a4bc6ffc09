/*
 * Code-behind for a reusable list item view whose layout comes from compiled XAML.
 */
using FFImageLoading.Forms;
using UXDivers.Artina.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsalio
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CategoriesListWithImagesItemTemplate : ContentView
	{
		public CategoriesListWithImagesItemTemplate()
		{
			// Builds the XAML-defined children; without this call the view stays empty.
			InitializeComponent();
		}
	}
}
