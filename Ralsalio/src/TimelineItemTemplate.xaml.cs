/*
 * Code-behind for a Xamarin.Forms view whose layout comes from build-time compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ralsalio.Services;
using Ralsalio.Helpers;
using Ralsalio.Models;

namespace Ralsalio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimelineItemTemplate : ContentView
    {
        public TimelineItemTemplate()
        {
            // Builds the XAML-declared content, so named elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
