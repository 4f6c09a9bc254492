/*
 * Holds the single YelperApp instance shared by the pages and lifecycle handlers; it stays null
 * until assigned.
 */
using System.Windows;
using Microsoft.Phone.Controls;
using System.IO.IsolatedStorage;
using Yelper.API;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Yelper.Phone
{
    public static class YelperStatic
    {
        public static YelperApp App
        {
            get;
            set;
        }
    }
}
