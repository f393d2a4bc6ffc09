/*
 * Xamarin.Forms page whose content is built from its XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsalio {
	public partial class CommonViewsPage : ContentPage {
		public CommonViewsPage ()
		{
			// Builds the XAML-declared views; must run before they are used.
			InitializeComponent ();
		}
	}
}
