/*
 * A Xamarin.Forms page whose layout comes from its partial XAML markup.
 */
using Xamarin.Forms;

namespace Ralsalio
{
	public partial class CustomRenderersPage : ContentPage
	{
		public CustomRenderersPage ()
		{
			// Builds the XAML-declared content, so it must run before named elements are used.
			InitializeComponent ();
		}
	}
}
