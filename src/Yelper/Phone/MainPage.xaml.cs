/*
 * Main pivot page whose items and data come from the shared YelperApp; refreshes and page loads
 * only ask it to fetch a timeline asynchronously. A login status handler switches the first menu
 * item between sign in and sign out and enables the first icon button only while logged in, and
 * that menu item logs out or opens the login page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Yelper.API;

namespace Yelper.Phone
{
    public partial class MainPage : PhoneApplicationPage
    {
        // Constructor
        public MainPage()
        {
            InitializeComponent();
            
            PivotControl.ItemsSource = YelperStatic.App.PivotItems;
            YelperStatic.App.LoginStatusChanged += new EventHandler<EventArgs<LoginStatus>>(App_LoginStatusChanged);
        }

        void App_LoginStatusChanged(object sender, EventArgs<LoginStatus> e)
        {
            // Application bar updates run through the dispatcher so they happen on the UI thread
            // whichever thread raises the event.
            Deployment.Current.Dispatcher.BeginInvoke(
                () => {
                    // Index 0 is the first menu item and first icon button as declared in the page
                    // markup; reordering them there changes what these casts touch.
                    if(e.Value == LoginStatus.LoggedIn)
                    {
                        ((ApplicationBarMenuItem)ApplicationBar.MenuItems[0]).Text = "Sign out";
                        ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).IsEnabled = true;
                    }
                    else
                    {
                        ((ApplicationBarMenuItem)ApplicationBar.MenuItems[0]).Text = "Sign in";
                        ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).IsEnabled = false;
                    }
                }
            );
        }
        
        private void NewYelpApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/NewYelp", UriKind.Relative));
        }
        
        private void RefreshApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            // Pivot indexes 0 to 2 map to public timeline, own timeline and mentions; any other
            // index does nothing, so adding a pivot item needs a case here.
            switch(PivotControl.SelectedIndex)
            {
                case 0:
                    LoadPublicTimeline();
                    break;
                case 1:
                    LoadMyTimeline();
                    break;
                case 2:
                    LoadMyMentions();
                    break;
            }
        }
        
        private void AboutApplicationBarMenuItem_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/About", UriKind.Relative));
        }
        
        private void SignOutApplicationBarMenuItem_Click(object sender, EventArgs e)
        {
            if(YelperStatic.App.LoginStatus == LoginStatus.LoggedIn)
                YelperStatic.App.Logout();
            else
                NavigationService.Navigate(new Uri("/Login", UriKind.Relative));
        }
        
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Loading fetches only the public timeline, whatever pivot item is selected.
            LoadPublicTimeline();
        }
        
        private void LoadPublicTimeline()
        {
            YelperStatic.App.LoadPublicTimelineAsync();
        }
        
        private void LoadMyTimeline()
        {
            YelperStatic.App.LoadMyTimelineAsync();
        }
        
        private void LoadMyMentions()
        {
            YelperStatic.App.LoadMyMentionsAsync();
        }
    }
}
