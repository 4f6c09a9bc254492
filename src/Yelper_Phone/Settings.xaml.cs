/*
 * Settings page whose code only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace Yelper_Phone
{
    public partial class Settings : PhoneApplicationPage
    {
        public Settings() {
            InitializeComponent();
        }
    }
}
