/*
 * User control whose code-behind only loads its XAML-defined content when constructed.
 */
using System.Windows.Controls;

namespace Yelper.Phone
{
    public partial class PublicTimelineControl : UserControl
    {
        // Constructor
        public PublicTimelineControl()
        {
            InitializeComponent();
        }
    }
}
