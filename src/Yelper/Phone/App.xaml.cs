/*
 * Ties the phone app's lifecycle to one shared YelperApp in YelperStatic.App: launching creates
 * it, activation reuses or creates it and loads saved state, and deactivation saves that state.
 * Both paths re-check credentials when some are stored. The navigation frame is built once and
 * becomes the root visual after its first navigation.
 */
using System;
using System.Diagnostics;
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Yelper.API;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Info;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Yelper.Phone
{
    public partial class App : Application
    {
        private bool phoneApplicationInitialized = false;

        public PhoneApplicationFrame RootFrame { get; private set; }

        public App()
        {
            UnhandledException += Application_UnhandledException;
            InitializeComponent();
            // Must follow InitializeComponent, which loads the application resources that supply
            // the UriMapper read during frame setup.
            InitializePhoneApplication();
        }
        
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            // Launching never calls Load, so a new launch starts without restoring saved state;
            // only activation restores it.
            YelperStatic.App = new YelperApp();
            
            if(YelperStatic.App.HasCredentials)
                YelperStatic.App.CheckCurrentCredentialsAsync();
        }
        
        
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            // The instance may still exist when the process was kept in memory, so it is created
            // only when null.
            if(YelperStatic.App == null)
                YelperStatic.App = new YelperApp();
            LoadSettings();
            
            if(YelperStatic.App.HasCredentials)
                YelperStatic.App.CheckCurrentCredentialsAsync();
        }

        
        
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            // Saving happens only here; the Closing handler below does nothing.
            SaveSettings();
        }
        
        
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
        }
        private void RootFrame_NavigationFailed(object sender, System.Windows.Navigation.NavigationFailedEventArgs e)
        {
            // Only pauses an attached debugger; nothing marks the error handled.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                System.Diagnostics.Debugger.Break();
            }
        }
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                System.Diagnostics.Debugger.Break();
            }
        }

        private void LoadSettings()
        {
            YelperStatic.App.Load();
        }

        private void SaveSettings()
        {
            YelperStatic.App.Save();
        }
        
        private void YelpTap(object sender, Microsoft.Phone.Controls.GestureEventArgs e)
        {
            // The as casts yield null for a DataContext that is not a Yelp, leaving SelectedYelp
            // null.
            YelperStatic.App.SelectedYelp = (sender as FrameworkElement).DataContext as Yelp;
            
            // Relative address resolved through the UriMapper assigned during frame setup.
            RootFrame.Navigate(new Uri("/YelpDetail", UriKind.Relative));
        }

        #region Phone application initialization
        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return;

            RootFrame = new PhoneApplicationFrame();
            RootFrame.UriMapper = Resources["UriMapper"] as System.Windows.Navigation.UriMapper;
            RootFrame.Navigated += CompleteInitializePhoneApplication;
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            phoneApplicationInitialized = true;
        }

        private void CompleteInitializePhoneApplication(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // Setting RootVisual only after the first navigation avoids showing an empty frame;
            // unsubscribing makes this run once.
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }
        #endregion
    }
}
