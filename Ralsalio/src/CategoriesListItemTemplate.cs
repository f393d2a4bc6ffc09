/*
 * Content view whose visual tree is built from its paired XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsalio {
	public partial class CategoriesListItemTemplate : global::Xamarin.Forms.ContentView {
		
		public 
		CategoriesListItemTemplate() {
			// Named XAML children stay null until this call runs.
			InitializeComponent();
		}
	}
}
