using System;
using System.Globalization;
using System.Windows.Data;

namespace GarsaRo.Infrastructure.Converters
{
    /// <summary>
    /// Gives the short application name from the ApplicationNameShort resource as it is.
    /// </summary>
    public class AppNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
