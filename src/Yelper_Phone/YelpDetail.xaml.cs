/*
 * Detail page bound to YelperApp.SelectedYelp as it stands at construction; later changes to that
 * property do not reach the page.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace Yelper_Phone
{
    public partial class YelpDetail : PhoneApplicationPage
    {
        public YelpDetail()
        {
            InitializeComponent();

            this.DataContext = Yelper.Phone.YelperStatic.App.SelectedYelp;
        }
    }
}
