using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ralsalio.Custom
{
    /// <summary>
    /// True when the bound string has text, so a notice shows only while there is one.
    /// </summary>
    public class StringNullOrEmptyBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !string.IsNullOrEmpty(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
