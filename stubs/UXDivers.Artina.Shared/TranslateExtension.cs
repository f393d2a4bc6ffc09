// Stands in for the Grial UI kit's Translate markup extension ({artina:Translate Key}): looks the
// key up as a property of the string resources object the app puts in its resources under
// "DefaultStringResources".
using System;
using System.Globalization;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace UXDivers.Artina.Shared
{
    public enum TranslateMode
    {
        Default,
        Uppercase
    }

    [ContentProperty(nameof(Key))]
    public class TranslateExtension : IMarkupExtension<string>
    {
        public string Key { get; set; }

        public TranslateMode Mode { get; set; }

        public IValueConverter Converter { get; set; }

        public string ProvideValue(IServiceProvider serviceProvider)
        {
            var resources = Application.Current.Resources["DefaultStringResources"];
            var property = resources.GetType().GetProperty(Key, BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance);
            var text = (string)property.GetValue(resources);

            if (Mode == TranslateMode.Uppercase)
                text = text?.ToUpper(CultureInfo.CurrentUICulture);

            if (Converter != null)
                text = Converter.Convert(text, typeof(string), null, CultureInfo.CurrentUICulture)?.ToString();

            return text;
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}
