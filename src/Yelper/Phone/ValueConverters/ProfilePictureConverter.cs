/*
 * Binding converter that turns a profile image file name into a BitmapImage. A null or empty name
 * gives the bundled /nophoto.png; any other name is appended to PICTURE_LOCATION. ConvertBack
 * returns null.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Yelper.Phone.ValueConverters
{
    public class ProfilePictureConverter : IValueConverter
    {
        const string PICTURE_LOCATION = "http://www.microblog.example/Content/profileimages/";

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // The string cast throws for any value that is not a string or null.
            if (String.IsNullOrEmpty((string)value)) {
                return new BitmapImage(new Uri("/nophoto.png", UriKind.Relative));
            }

            return new BitmapImage(new Uri(PICTURE_LOCATION + value));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            return null;
        }
    }
}
