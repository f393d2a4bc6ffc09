using Xamarin.Forms;

namespace Ralsalio
{
	public partial class CustomRenderersPage : ContentPage
	{
		/// <summary>
		/// Builds the page by loading its layout from the paired XAML markup.
		/// </summary>
		public CustomRenderersPage()
		{
			// Must run first; named XAML elements are null until it returns.
			InitializeComponent();
		}
	}
}
