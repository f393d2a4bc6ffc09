// Stands in for the Grial UI kit's CircleImage and Button views. Without the kit's platform
// renderers they are drawn as a plain Xamarin.Forms Image and Button; CircleImage keeps its border
// settings as bindable properties so styles and resources can set them.
using Xamarin.Forms;

namespace UXDivers.Artina.Shared
{
    public class CircleImage : Image
    {
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(CircleImage), Color.Default);

        public static readonly BindableProperty BorderThicknessProperty =
            BindableProperty.Create(nameof(BorderThickness), typeof(double), typeof(CircleImage), 0d);

        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }

        public double BorderThickness
        {
            get { return (double)GetValue(BorderThicknessProperty); }
            set { SetValue(BorderThicknessProperty, value); }
        }
    }

    public class Button : Xamarin.Forms.Button
    {
    }
}
