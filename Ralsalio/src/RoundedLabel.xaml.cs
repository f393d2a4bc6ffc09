/*
 * Holds the label's text and line-break mode as bindable properties. Each CLR wrapper stores
 * through GetValue and SetValue, so bindings and assignments share one value.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsalio
{
    /// <summary>
    /// A text on a rounded background in the theme's colour, such as the "new" mark of a menu entry.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RoundedLabel : ContentView
    {
        /// <summary>
        /// The default is null, so the label is empty until a text is set or bound.
        /// </summary>
        public static readonly BindableProperty RoundedLabelTextProperty =
            BindableProperty.Create(nameof(RoundedLabelText), typeof(string), typeof(RoundedLabel), null);

        /// <summary>
        /// Text wraps at word boundaries unless a page chooses another LineBreakMode.
        /// </summary>
        public static readonly BindableProperty RoundedLabelLineBreakModeProperty =
            BindableProperty.Create(nameof(RoundedLabelLineBreakMode), typeof(LineBreakMode), typeof(RoundedLabel), LineBreakMode.WordWrap);

        public RoundedLabel()
        {
            InitializeComponent();
        }

        public string RoundedLabelText
        {
            get { return (string)GetValue(RoundedLabelTextProperty); }
            set { SetValue(RoundedLabelTextProperty, value); }
        }

        public LineBreakMode RoundedLabelLineBreakMode
        {
            get { return (LineBreakMode)GetValue(RoundedLabelLineBreakModeProperty); }
            set { SetValue(RoundedLabelLineBreakModeProperty, value); }
        }
    }
}
