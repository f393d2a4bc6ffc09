// Stands in for the Grial UI kit's OnOrientation markup extensions: a value chosen by the device's
// idiom (phone or tablet) and orientation. The app is in landscape when its main page is wider than
// tall; other idioms, and cases with no value given, take Default, and without Default the target
// property keeps its own default value.
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace UXDivers.Artina.Shared
{
    public abstract class OnOrientation<T> : IMarkupExtension<T> where T : struct
    {
        // The values are kept as T? so an unset one can be told apart; the properties are plain T,
        // because XamlC converts attribute text such as "Fill" only into the type itself.
        T? _default, _portraitPhone, _landscapePhone, _portraitTablet, _landscapeTablet;

        public T Default { get => _default.GetValueOrDefault(); set => _default = value; }

        public T PortraitPhone { get => _portraitPhone.GetValueOrDefault(); set => _portraitPhone = value; }

        public T LandscapePhone { get => _landscapePhone.GetValueOrDefault(); set => _landscapePhone = value; }

        public T PortraitTablet { get => _portraitTablet.GetValueOrDefault(); set => _portraitTablet = value; }

        public T LandscapeTablet { get => _landscapeTablet.GetValueOrDefault(); set => _landscapeTablet = value; }

        public T ProvideValue(IServiceProvider serviceProvider)
        {
            var page = Application.Current?.MainPage;
            var landscape = page != null && page.Width > page.Height;

            T? value = null;
            if (Device.Idiom == TargetIdiom.Phone)
                value = landscape ? _landscapePhone : _portraitPhone;
            else if (Device.Idiom == TargetIdiom.Tablet)
                value = landscape ? _landscapeTablet : _portraitTablet;

            if ((value ?? _default) is T chosen)
                return chosen;

            var target = serviceProvider?.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
            return target?.TargetProperty is BindableProperty property && property.DefaultValue is T unset ? unset : default(T);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }

    public class OnOrientationDouble : OnOrientation<double>
    {
    }

    public class OnOrientationLayoutOptions : OnOrientation<LayoutOptions>
    {
    }
}
