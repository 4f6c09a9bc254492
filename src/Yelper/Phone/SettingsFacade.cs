/*
 * Typed static accessors over the application's isolated storage settings, one string key per
 * value: each getter returns null when its key is absent and casts the stored object otherwise,
 * and each setter writes to the dictionary without saving. Explicit saving goes through Save or
 * ClearCredentials.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.IO.IsolatedStorage;
using Yelper.API;

namespace Yelper.Phone
{
    public static class SettingsFacade
    {
        /// <summary>
        /// The application-wide settings store; every property reads and writes this one
        /// dictionary.
        /// </summary>
        static IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
        
        const string USERNAME = "Username";
        const string PASSWORD = "Password";
        const string SELECTED_YELP = "SelectedYelp";
        const string SELECTED_USER = "SelectedUser";
        const string USERNAME_TEMP = "UsernameTemp";
        const string PASSWORD_TEMP = "PasswordTemp";
        
        public static String Username
        {
            get
            {
                // The Contains check avoids the KeyNotFoundException the indexer throws for a
                // missing key; a stored value of another type would make the cast throw.
                return settings.Contains(USERNAME) ? (string)settings[USERNAME] : null;
            }
            set
            {
                settings[USERNAME] = value;
            }
        }
        public static String Password
        {
            get
            {
                return settings.Contains(PASSWORD) ? (string)settings[PASSWORD] : null;
            }
            set
            {
                settings[PASSWORD] = value;
            }
        }
        public static Yelp SelectedYelp
        {
            get
            {
                return settings.Contains(SELECTED_YELP) ? (Yelp)settings[SELECTED_YELP] : null;
            }
            set
            {
                // The stored Yelp must be serializable by the settings store for a later Save to
                // succeed.
                settings[SELECTED_YELP] = value;
            }
        }
        public static User SelectedUser
        {
            get
            {
                return settings.Contains(SELECTED_USER) ? (User)settings[SELECTED_USER] : null;
            }
            set
            {
                settings[SELECTED_USER] = value;
            }
        }
        public static String UsernameTemp
        {
            get
            {
                return settings.Contains(USERNAME_TEMP) ? (string)settings[USERNAME_TEMP] : null;
            }
            set
            {
                settings[USERNAME_TEMP] = value;
            }
        }
        public static String PasswordTemp
        {
            get
            {
                return settings.Contains(PASSWORD_TEMP) ? (string)settings[PASSWORD_TEMP] : null;
            }
            set
            {
                settings[PASSWORD_TEMP] = value;
            }
        }
        /// <summary>
        /// Removes both the saved and temporary credential pairs but keeps the selected yelp and
        /// user, then saves at once so the removal persists.
        /// </summary>
        public static void ClearCredentials()
        {
            if (settings.Contains(USERNAME))
                settings.Remove(USERNAME);
            if (settings.Contains(PASSWORD))
                settings.Remove(PASSWORD);
            if (settings.Contains(USERNAME_TEMP))
                settings.Remove(USERNAME_TEMP);
            if (settings.Contains(PASSWORD_TEMP))
                settings.Remove(PASSWORD_TEMP);
            
            settings.Save();
        }
        /// <summary>
        /// Needed after setter calls to write changes to storage immediately.
        /// </summary>
        public static void Save()
        {
            settings.Save();
        }
    }
}
