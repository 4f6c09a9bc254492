/*
 * Content for the my-timeline pivot item; YelperApp sets that item's DataContext to itself.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Yelper.Phone
{
    public partial class MyTimelineControl : UserControl
    {
        // Constructor
        public MyTimelineControl()
        {
            InitializeComponent();
        }
    }
}
