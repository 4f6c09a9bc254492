/*
 * Phone page whose code-behind only loads its XAML layout when constructed.
 */
using Microsoft.Phone.Controls;

namespace Yelper_Phone
{
    public partial class About : PhoneApplicationPage
    {
        public About() {
            InitializeComponent();
        }
    }
}
