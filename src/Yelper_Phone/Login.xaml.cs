/*
 * Login page that passes the typed username and password to YelperApp.CheckCredentialsAsync and
 * waits for CheckCredentialsCompleted. It subscribes when navigated to and unsubscribes when
 * navigated away from. While a check is pending, the button is disabled and the progress bar
 * spins. On failure the button is re-enabled. On success the credentials are remembered if the box
 * is checked, and the page goes back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Yelper.API;
using System.ComponentModel;

namespace Yelper_Phone
{
    public partial class Login : PhoneApplicationPage
    {
        // Constructor
        public Login() {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e) {
            Yelper.Phone.YelperStatic.App.CheckCredentialsCompleted += new EventHandler<AsyncCompletedEventArgs>(YelperAPI_CheckCredentialsCompleted);
            
            base.OnNavigatedTo(e);
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e) {
            // A new delegate for the same method and instance removes the earlier subscription,
            // because delegate equality compares both.
            Yelper.Phone.YelperStatic.App.CheckCredentialsCompleted -= new EventHandler<AsyncCompletedEventArgs>(YelperAPI_CheckCredentialsCompleted);

            base.OnNavigatedFrom(e);
        }

        private void Button_Click(object sender, RoutedEventArgs e) {
            ButtonLogin.IsEnabled = false;
            ProgressBar.IsIndeterminate = true;
            Yelper.Phone.YelperStatic.App.CheckCredentialsAsync(TextBoxUsername.Text, PasswordBox.Password);
        }

        void YelperAPI_CheckCredentialsCompleted(object sender, AsyncCompletedEventArgs e) {
            // The event may arrive off the UI thread, so every control change goes through the
            // dispatcher.
            Dispatcher.BeginInvoke(()=>{
                ProgressBar.IsIndeterminate = false;
            });

            if (e.Error != null) {
                //fouten
                Dispatcher.BeginInvoke(() => {
                    ButtonLogin.IsEnabled = true;
                });
            } else{
                //login correct
                
                Dispatcher.BeginInvoke(() => {
                    if (CheckBoxRememberMe.IsChecked == true) {
                        Yelper.Phone.YelperStatic.App.SaveCredentials();
                    }
                    // Unsubscribes before GoBack; the second removal in OnNavigatedFrom then finds
                    // no match and does nothing.
                    Yelper.Phone.YelperStatic.App.CheckCredentialsCompleted -= new EventHandler<AsyncCompletedEventArgs>(YelperAPI_CheckCredentialsCompleted);
                    NavigationService.GoBack();
                });
                
            }
        }
    }
}
