using Xamarin.Forms;

namespace Ralsalio.Views.Common
{
    /// <summary>
    /// Ad unit id defaults to an empty string and binds one-way, so the view only reads the value
    /// from its source and never writes it back.
    /// </summary>
    public class AdMobView : View
    {
        /// <summary>
        /// Bindable property to get/set ad unit id
        /// </summary>
        public static readonly BindableProperty AdUnitIdProperty =
            BindableProperty.Create(nameof(AdUnitId), typeof(string), typeof(AdMobView), string.Empty, BindingMode.OneWay);
        /// <summary>
        /// Gets or sets the ad unit id
        /// </summary>
        public string AdUnitId
        {
            get { return (string)GetValue(AdUnitIdProperty); }
            set { SetValue(AdUnitIdProperty, value); }
        }
    }
}
