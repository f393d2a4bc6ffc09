/*
 * Backs a XAML-defined Xamarin.Forms view and builds its layout when the view is constructed.
 */
using Plugin.Media;
using Ralsalio.Models;
using Ralsalio.Services;
using UXDivers.Artina.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;

namespace Ralsalio
{
    public partial class RecentChatItemTemplate : ContentView
    {
        public RecentChatItemTemplate()
        {
            // Builds the XAML layout; named elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
