/*
 * Account settings page for one sharing site. On arrival it reads siteID from the query string,
 * makes that site current in MobileBlogService, and shows the site name and stored user ID in
 * boxes that are disabled for display only. The clear button logs out through the service while a
 * loading animation runs. Success navigates back, and failure shows the error popup. The hardware
 * back key closes that popup first when it is open.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using FunShot.Resources;
using FunShot.NewShare;
using System.ComponentModel;
using FunShot.Controls;

namespace FunShot.NewShare
{
    public partial class ShareAccountSettingPage : PhoneApplicationPage
    {
        #region Member
        private string siteID = "";
        #endregion
        #region Constructor
        public ShareAccountSettingPage()
        {
            InitializeComponent();
        }
        #endregion
        #region Cycle Event
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // If the query has no siteID, the field keeps its last value, which starts as an empty
            // string, and that value is passed to SetCurrentSite.
            if (NavigationContext.QueryString.ContainsKey("siteID"))
            {
                siteID = NavigationContext.QueryString["siteID"];
            }

            MobileBlogService.Instance.SetCurrentSite(siteID);
            SiteData siteData = MobileBlogService.Instance.CurrentSite;

            // When there is no current site, the title and email keep their markup values, but
            // both boxes are still disabled.
            if (siteData != null)
            {
                ApplicationTitle.Text = siteData.Name.ToUpper() + " " + FunShot.Resources.Resource.WP7_FUNSHOT_SETTINGS_TITLE;


                if (string.IsNullOrEmpty(siteData.UserID))
                {
                    txbEmail.Text = FunShot.Resources.Resource.WP7_FUNSHOT_SETTINGS_NOINFO;
                }
                else
                {
                    txbEmail.Text = siteData.UserID;
                }
            }
            txbEmail.IsEnabled = false;
            pwbPassWord.IsEnabled = false;
        }
        #endregion
        #region Button Event
        private async void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // The site is read at click time. A null site throws inside the try below, so it ends
            // up as a failed logout.
            SiteData siteData = MobileBlogService.Instance.CurrentSite;
            bool result = false;
            ctrLoading.BeginAnimation();
            // Any exception from Logout leaves result false and leads to the error popup.
            try
            {
                result = await MobileBlogService.Instance.Logout(siteData.ID, siteData.UserID);
            }
            catch (Exception)
            {

            }
            ctrLoading.StopAnimation();

            if (result)
            {
                // After the await, the code acts only if the current URI still names this page.
                if (NavigationService.CurrentSource.ToString().Contains("ShareAccountSettingPage"))
                {
                    if (NavigationService.CanGoBack)
                    {
                        NavigationService.GoBack();
                    }
                }
            }

            else
            {
                if (NavigationService.CurrentSource.ToString().Contains("ShareAccountSettingPage"))
                {
                    ctrPopUp.Title = FunShot.Resources.Resource.WP7_FUNSHOT_ERROR;
                    ctrPopUp.Message = "";
                    ctrPopUp.PopType = PopUpControl.PopUpType.ONEBUTTON;
                    ctrPopUp.Show();
                }
            }
        }
        #endregion
        #region Hardware Button Event
        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            // An open popup consumes the back press: it is closed and navigation is cancelled.
            // Otherwise the press passes to the base class.
            if (ctrPopUp.IsShowing)
            {
                ctrPopUp.Close();

                if (e != null)
                {
                    e.Cancel = true;
                }
            }
            base.OnBackKeyPress(e);
        }
        #endregion
    }
}
