/*
 * Holds the badge's text and two colours as bindable properties. Each CLR property reads and
 * writes through GetValue and SetValue, so a binding, a style and a direct assignment all change
 * the same stored value.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsalio
{
    /// <summary>
    /// A small rounded count, such as the number of samples in a category.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Badge : ContentView
    {
        /// <summary>
        /// The default is null, so a badge whose text is never set has no text.
        /// </summary>
        public static readonly BindableProperty BadgeTextProperty =
            BindableProperty.Create(nameof(BadgeText), typeof(string), typeof(Badge), null);

        /// <summary>
        /// Without a colour set by the page, the text is white.
        /// </summary>
        public static readonly BindableProperty BadgeTextColorProperty =
            BindableProperty.Create(nameof(BadgeTextColor), typeof(Color), typeof(Badge), Color.White);

        /// <summary>
        /// The background defaults to red, so with neither colour set the badge is white on red.
        /// </summary>
        public static readonly BindableProperty BadgeBackgroundColorProperty =
            BindableProperty.Create(nameof(BadgeBackgroundColor), typeof(Color), typeof(Badge), Color.Red);

        public Badge()
        {
            InitializeComponent();
        }

        public string BadgeText
        {
            get { return (string)GetValue(BadgeTextProperty); }
            set { SetValue(BadgeTextProperty, value); }
        }

        public Color BadgeTextColor
        {
            get { return (Color)GetValue(BadgeTextColorProperty); }
            set { SetValue(BadgeTextColorProperty, value); }
        }

        public Color BadgeBackgroundColor
        {
            get { return (Color)GetValue(BadgeBackgroundColorProperty); }
            set { SetValue(BadgeBackgroundColorProperty, value); }
        }
    }
}
