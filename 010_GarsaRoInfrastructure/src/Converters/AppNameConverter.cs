using System;
using System.Globalization;
using System.Windows.Data;

namespace GarsaRo.Infrastructure.Converters
{
    /// <summary>
    /// Gives the short application name from the ApplicationNameShort resource; when that
    /// resource is missing or empty, from APPLICATION_NAME_SHORT of the configuration.
    /// </summary>
    public class AppNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string name = value as string;
            if (String.IsNullOrEmpty(name))
                name = ConfigurationData.APPLICATION_NAME_SHORT;
            return name;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
