/*
 * Xamarin.Forms view whose constructor only loads its markup-defined layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsalio
{
    public partial class FriendItemTemplate : ContentView
    {
        public FriendItemTemplate()
        {
            // Creates the declared child elements; anything touching them must follow.
            InitializeComponent();
        }
    }
}
