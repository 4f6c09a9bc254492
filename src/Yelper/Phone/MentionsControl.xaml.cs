/*
 * Content for the mentions pivot item; YelperApp sets that item's DataContext to itself.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Yelper.Phone
{
    public partial class MentionsControl : UserControl
    {
        // Constructor
        public MentionsControl()
        {
            InitializeComponent();
        }
    }
}
