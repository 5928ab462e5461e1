/*
 * A panel that shows a site's name, its icon and, optionally, a user ID. Each setter stores its
 * value and updates the matching named element right away, so setters need InitializeComponent to
 * have run first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace FunShot.Controls
{
    public partial class SitePanelControl : UserControl
    {
        #region Member
        private bool userInfo = false;
        private string site = string.Empty;
        private string id = string.Empty;
        private string iconUrl = string.Empty;
        #endregion

        #region Property
        public bool UserInfo
        {
            get { return userInfo; }
            set { userInfo = value;
            // UserInfo only changes whether txbID is visible. ID sets its text separately, so the
            // two can be set in either order.
            if (userInfo) { txbID.Visibility = System.Windows.Visibility.Visible; }
            else { txbID.Visibility = System.Windows.Visibility.Collapsed; }
            }
        }
        public string Site
        {
            get { return site; }
            set { site = value;
            txbSite.Text = site;
            }
        }
        public string ID
        {
            get { return id; }
            set { id = value;
            txbID.Text = id;
            }
        }
        public string IconUrl
        {
            get { return iconUrl; }
            set
            {
                iconUrl = value;
                // The string is parsed as a relative Uri. A null value throws
                // ArgumentNullException, and an absolute address throws UriFormatException.
                imgSite.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(iconUrl, UriKind.Relative));
            }
        }
        #endregion
        #region Constructor
        public SitePanelControl()
        {
            InitializeComponent();
        }
        #endregion
    }
}
