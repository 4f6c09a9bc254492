/*
 * Binding converter that turns a DateTime into a short age label, measured against the current UTC
 * time. Values that are not DateTime give null, and ConvertBack throws.
 */
using System;
using System.Windows.Data;

namespace Yelper.Phone.ValueConverters
{
    public class YelpTimeAgoFormatter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if (value is DateTime) {
                var time = (DateTime)value;
                // Subtraction ignores DateTime.Kind, so the value must already be UTC for the age
                // to be right; a future time makes diff negative, fails every test and falls
                // through to the last branch, e.g. "-5 second".
                var diff = DateTime.UtcNow - time;

                if (diff.TotalHours > 24) {
                    return string.Format("{0:d MMM}", time);
                } else if (diff.TotalHours >= 1.5) {
                    return string.Format("{0:0} hours", diff.TotalHours);
                } else if (diff.TotalHours >= 1) {
                    return string.Format("{0:0} hour", diff.TotalHours);
                } else if (diff.TotalMinutes >= 1.5) {
                    return string.Format("{0:0} mins", diff.TotalMinutes);
                } else if (diff.TotalMinutes >= 1) {
                    return string.Format("{0:0} min", diff.TotalMinutes);
                } else if (diff.TotalSeconds >= 1.5) {
                    return string.Format("{0:0} seconds", diff.TotalSeconds);
                } else {
                    return string.Format("{0:0} second", diff.TotalSeconds);
                }
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
