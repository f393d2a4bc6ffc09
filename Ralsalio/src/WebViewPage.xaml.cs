/*
 * A page that only loads its XAML-defined content.
 */
using Xamarin.Forms;

namespace Ralsalio
{
    public partial class WebViewPage : ContentPage
    {
        public WebViewPage()
        {
            InitializeComponent();
        }
    }
}
