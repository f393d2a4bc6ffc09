/*
 * Read-only display data for a sample category: Xamarin.Forms Color, background image, badge,
 * icon, name and samples.
 */
using Xamarin.Forms;

namespace Ralsalio.Interfaces
{
    public interface ISampleCategoryViewModel
    {
        Color BackgroundColor { get; }
        string BackgroundImage { get; }
        int Badge { get; }
        string Icon { get;}
        string Name { get;}
        System.Collections.Generic.List<Models.Sample> SamplesList { get; }
    }
}
