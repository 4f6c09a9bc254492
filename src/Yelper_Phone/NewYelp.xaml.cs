/*
 * Page for writing a yelp. The app-bar button posts the text box contents through
 * YelperApp.AddYelpAsync, and the page goes back once AddYelpCompleted reports success. The layout
 * is bound to the shared YelperApp, and the completion handler is attached only while the page is
 * navigated to.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using Yelper.API;

namespace Yelper_Phone
{
    public partial class NewYelp : PhoneApplicationPage
    {
        public NewYelp()
        {
            InitializeComponent();

            LayoutRoot.DataContext = Yelper.Phone.YelperStatic.App;
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e) {
            Yelper.Phone.YelperStatic.App.AddYelpCompleted += new EventHandler<System.ComponentModel.AsyncCompletedEventArgs>(App_AddYelpCompleted);

            base.OnNavigatedTo(e);
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e) {
            Yelper.Phone.YelperStatic.App.AddYelpCompleted -= new EventHandler<System.ComponentModel.AsyncCompletedEventArgs>(App_AddYelpCompleted);

            base.OnNavigatedFrom(e);
        }

        void App_AddYelpCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e) {
            Dispatcher.BeginInvoke(() => {
                // On error the page stays open and keeps the text; no message is shown here.
                if (e.Error != null) return;
                Yelper.Phone.YelperStatic.App.AddYelpCompleted -= new EventHandler<System.ComponentModel.AsyncCompletedEventArgs>(App_AddYelpCompleted);
                NavigationService.GoBack();
            });
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e) {
            TextBoxYelp.Focus();
            // Builds a new brush from the colour of the PhoneForegroundBrush entry in the page's
            // Resources.
            TextBoxYelp.CaretBrush = new SolidColorBrush((Resources["PhoneForegroundBrush"] as SolidColorBrush).Color);
        }

        private void ApplicationBarIconButton_Click(object sender, EventArgs e) {
            // Every '#' is replaced by 'λ' before posting, e.g. "#tag" is sent as "λtag"; tapping
            // again while a save is pending is dropped by AddYelpAsync.
            Yelper.Phone.YelperStatic.App.AddYelpAsync(new Yelp() { Message = TextBoxYelp.Text.Replace('#', 'λ') });
        }
    }
}
