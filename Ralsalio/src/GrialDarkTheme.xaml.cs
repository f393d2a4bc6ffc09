/*
 * Code-behind that builds a Xamarin.Forms resource dictionary from its paired XAML markup.
 */
using Xamarin.Forms;

namespace Ralsalio
{
    public partial class GrialDarkTheme : ResourceDictionary
    {
        public GrialDarkTheme()
        {
            InitializeComponent();
        }
    }
}
