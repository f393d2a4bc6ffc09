// Stands in for the Grial UI kit's value converters (assembly UXDivers.Artina.Shared.Base): a bool
// negation and a bool-to-value mapping.
using System;
using System.Globalization;
using Xamarin.Forms;

namespace UXDivers.Artina.Shared
{
    public class NegateBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is true);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is true);
    }

    public class BooleanToObjectConverter<T> : IValueConverter
    {
        public T TrueValue { get; set; }

        public T FalseValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is true ? TrueValue : FalseValue;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Equals(value, TrueValue);
    }
}
