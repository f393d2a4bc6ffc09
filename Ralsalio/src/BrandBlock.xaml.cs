/*
 * Code-behind for a content view whose layout comes from compiled XAML.
 */
using Autofac;
using UXDivers.Artina.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsalio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BrandBlock : ContentView
	{
		public BrandBlock()
		{
			// Builds the XAML-declared children; named elements stay null until this runs.
			InitializeComponent ();
		}
	}
}
