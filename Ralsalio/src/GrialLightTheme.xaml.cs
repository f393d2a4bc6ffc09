/*
 * Builds a theme resource dictionary whose entries load from its paired XAML.
 */
using System.CodeDom.Compiler;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Ralsalio
{
	public partial class GrialLightTheme : ResourceDictionary
	{
		public GrialLightTheme()
		{
			InitializeComponent();
		}
	}
}
