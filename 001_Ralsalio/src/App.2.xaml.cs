using Ralsalio.Views;
using Ralsalio.Resources;
using Xamarin.Forms;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Ralsalio.Helpers;
using Microsoft.Identity.Client;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Ralsalio.Models;
using Xamarin.Forms.Xaml;
using Ralsalio.Services;

namespace Ralsalio
{
    public partial class App : Application
    {
    }
}
