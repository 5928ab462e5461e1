/*
 * Loads an HTML file packaged with the app and shows it in the OSLBrowser control once the page
 * has loaded.
 */
using System;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Resources;
using Microsoft.Phone.Controls;
using FunShot.Resources;
using System.IO;
namespace FunShot
{
    public partial class OSLPage : PhoneApplicationPage
    {
        public OSLPage()
        {
            InitializeComponent();

            // The file is read each time Loaded fires, not once in the constructor.
            this.Loaded += new RoutedEventHandler(OSLPage_Loaded);
        }

        void OSLPage_Loaded(object sender, RoutedEventArgs e)
        {
            StreamResourceInfo sri = Application.GetResourceStream(new Uri("Funshot_OpenSourceAnnouncement.html", UriKind.Relative));

            using StreamReader sr = new StreamReader(sri.Stream);
            // The whole file is read into one string before navigation. The using declaration
            // disposes the reader when the handler returns.
            this.OSLBrowser.NavigateToString(sr.ReadToEnd());
        }
    }
}
