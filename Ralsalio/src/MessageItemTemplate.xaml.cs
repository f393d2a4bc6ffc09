/*
 * Code-behind for a Xamarin.Forms ContentView whose layout is defined in XAML.
 */
using Xamarin.Forms;

namespace Ralsalio
{
	public partial class MessageItemTemplate : ContentView
	{
		public MessageItemTemplate()
		{
			// Builds the child elements declared in the XAML; without this the view stays empty.
			InitializeComponent();
		}
	}
}
