/*
 * Describes one sample's display data and page Type, and navigates to it through a Xamarin.Forms
 * INavigation.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Ralsalio.Interfaces
{
    public interface ISampleService
    {
        string BackgroundImage { get; }
        string Icon { get; }
        bool IsNew { get; }
        string Name { get; }
        Type PageType { get; }
        Task NavigateToSample(INavigation navigation);
    }
}
