using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ralsalio.Custom
{
    /// <summary>
    /// Shows a text in capitals, as the section titles of the settings forms do.
    /// </summary>
    public class ToUpperConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.ToString().ToUpper();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
