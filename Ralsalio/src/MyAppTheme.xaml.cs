/*
 * Loads this theme's resource entries from the paired XAML at construction.
 */
using System.CodeDom.Compiler;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Ralsalio
{
	public partial class MyAppTheme : ResourceDictionary
	{
		public MyAppTheme()
		{
			InitializeComponent();
		}
	}
}
