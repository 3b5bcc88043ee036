/*
 * Turns a contact name into its grouping key for the list view: the name's first character
 * upper-cased with invariant rules, returned as a char. Null, empty or whitespace-only names and
 * non-string values give an empty string. For "zeta" the key is 'Z', and for "  ab" a leading
 * space makes the key ' '.
 */
namespace GarsaRo.Modules.Contacts
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    /// <summary>
    /// Get the first char of the contacts name and use it as groupname
    /// </summary>
    [ValueConversion(typeof(string), typeof(string))]
    public class ContactsListGroupByName : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var v = (string)value;
                if (string.IsNullOrWhiteSpace(v))
                {
                    return string.Empty;
                }
                return v.ToUpperInvariant()[0];
            }
            catch
            {
            }
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
