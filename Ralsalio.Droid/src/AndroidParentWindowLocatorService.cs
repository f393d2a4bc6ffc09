/*
 * Registered as a dependency service, it gives shared authentication code the foreground activity,
 * as tracked by the CurrentActivity plugin, to use as its parent window.
 */
using Ralsalio.Authentication;
using Xamarin.Forms;
using Ralsalio.Droid;

[assembly: Dependency(typeof(AndroidParentWindowLocatorService))]

namespace Ralsalio.Droid
{
    class AndroidParentWindowLocatorService : IParentWindowLocatorService
    {
        public object GetCurrentParentWindow()
        {
            return Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;
        }
    }
}
