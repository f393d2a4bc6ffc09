using System;
using System.Threading.Tasks;
using Ralsalio.Interfaces;
using Xamarin.Forms;

namespace Ralsalio.Models
{
    /// <summary>
    /// One entry of the main menu: its name, icon and the page it opens.
    /// </summary>
    public class Sample : ISampleService
    {
        public string BackgroundImage { get; set; }

        public string Icon { get; set; }

        public bool IsNew { get; set; }

        public string Name { get; set; }

        public Type PageType { get; set; }

        /// <summary>
        /// Pushes a new instance of PageType, which needs a parameterless constructor.
        /// </summary>
        public async Task NavigateToSample(INavigation navigation)
        {
            await navigation.PushAsync((Page)Activator.CreateInstance(PageType));
        }
    }
}
