/*
 * One-way binding converter that upper-cases a string using the invariant culture and ignores the
 * culture argument. Any value that is not a string, null included, converts to null, and
 * ConvertBack throws NotImplementedException.
 */
using System;
using System.Windows.Data;

namespace Yelper.Phone.ValueConverters
{
    public class ToUpperConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if (value is string) {
                return ((string)value).ToUpperInvariant();
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
