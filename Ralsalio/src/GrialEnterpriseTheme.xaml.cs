/*
 * Same pattern: the constructor fills this resource dictionary with entries declared in its XAML.
 */
using Xamarin.Forms;

namespace Ralsalio
{
    public partial class GrialEnterpriseTheme : ResourceDictionary
    {
        public GrialEnterpriseTheme()
        {
            InitializeComponent();
        }
    }
}
