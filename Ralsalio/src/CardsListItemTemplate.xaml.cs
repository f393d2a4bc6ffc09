/*
 * Xamarin.Forms ContentView whose layout comes from its paired XAML markup.
 */
using Xamarin.Forms;

namespace Ralsalio
{
    public partial class CardsListItemTemplate : ContentView
    {
        public CardsListItemTemplate()
        {
            // Builds the XAML-declared children; named elements are unset before this.
            InitializeComponent();
        }
    }
}
