/*
 * A user control that shows its Text as a row of wrapping words and turns each absolute URI into a
 * hyperlink. Setting the Text dependency property calls OnTextChanged, which rebuilds WrapPanel's
 * children from scratch, so the panel always matches the latest text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace Yelper.Phone
{
    public partial class LinkTextBlock : UserControl
    {
        public string Text {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof (string), typeof (LinkTextBlock), new PropertyMetadata(OnTextChanged));

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var instance = d as LinkTextBlock;
            if (instance != null) {
                instance.buildControl();
            }
        }

        private void buildControl() {
            WrapPanel.Children.Clear();

            var textContent = this.Text;
            // Null text leaves the panel empty, because the children were already cleared above.
            if (textContent == null) return;

            // Splitting with StringSplitOptions.None keeps empty pieces: "a  b" gives "a", "" and
            // "b", and the empty piece becomes a TextBlock holding one space.
            foreach (string currentString in textContent.Split(new[] {" ", Environment.NewLine},StringSplitOptions.None))
            {
                // Only absolute, well-formed URIs become links; relative paths stay plain text.
                if (Uri.IsWellFormedUriString(currentString, UriKind.Absolute))
                {
                    // The trailing space on each piece keeps the words apart inside the wrap
                    // panel, and each piece copies this control's FontSize.
                    WrapPanel.Children.Add(new HyperlinkButton { Content = currentString + " ",
                        Style = Application.Current.Resources["HyperlinkButtonStyleWrapped"] as Style,
                        TargetName="_blank", 
                        NavigateUri = new Uri(currentString, UriKind.Absolute),
                        FontSize = this.FontSize});
                }
                else
                {
                    WrapPanel.Children.Add(new TextBlock { Text = currentString + " ", TextWrapping = TextWrapping.Wrap, FontSize = this.FontSize});
                }
            }
        }
        
        // Constructor
        public LinkTextBlock() {
            InitializeComponent();
        }
    }
}
