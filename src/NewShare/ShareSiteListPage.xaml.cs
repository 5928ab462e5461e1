/*
 * Lets the user pick the site to upload photos to. On arrival the list is bound to
 * MobileBlogService.CurrentSites, and the page goes straight back if no photos are waiting.
 * Picking a site makes it current and, if the site has a user ID, awaits LoginCheck. Success opens
 * the upload detail page. Error codes "101" and "-1" lead to sign-in, through a popup for OAuth
 * sites or the login page for others, and any other error shows a connection popup.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using System.Net.NetworkInformation;

namespace FunShot.NewShare
{
    //ShareSiteListPage Class
    public partial class ShareSiteListPage : PhoneApplicationPage
    {
        #region "Private Attributes"
        /// <summary>
        /// Holds the picked site's ID after the selection handler ends, so the OAuth popup's button
        /// handler can put it into the next page's URI.
        /// </summary>
        private string currentSiteID = "";
        #endregion

        #region "Constructor"
        //Constructor
        public ShareSiteListPage()
        {
            InitializeComponent();
        }
        #endregion

        #region "Event"
        //lstSites_SelectionChanged
        //Raised when select item on list box
        private async void lstSites_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Setting SelectedIndex back to -1 at the end raises this event again; this check
            // makes that second call do nothing.
            if (lstSites.SelectedIndex != -1)
            {
                //Open loading control
                ctrLoading.BeginAnimation();
                SiteData siteData = (SiteData)((ListBox)sender).SelectedItem;
                currentSiteID = siteData.ID;
                //Get current site
                MobileBlogService.Instance.SetCurrentSite(currentSiteID);
                bool result = false;
                // A site with no stored user ID skips LoginCheck and gets error code "-1", which
                // the branch below treats like a login failure.
                if (!String.IsNullOrEmpty(siteData.UserID))
                {
                    //ログインチェックを行う
                    try
                    {
                        // An exception leaves result false, so the error code checked below is
                        // whatever the service recorded last.
                        result = await MobileBlogService.Instance.LoginCheck(currentSiteID);

                    }
                    catch(Exception)
                    {

                    }

                }
                else
                {
                    //ログインしていない場合
                    MobileBlogService.Instance.SetLastErrorCode("-1");
                }


                if (result == true)
                {
                    //Close loading control
                    ctrLoading.StopAnimation();
                    //Get choosed site and post photo
                    try
                    {
                        // An InvalidOperationException from Navigate is caught and ignored,
                        // leaving the user on the list.
                        NavigationService.Navigate(new Uri("/NewShare/ShareUploadDetailPage.xaml?siteID=" + currentSiteID, UriKind.Relative));
                    }
                    catch (InvalidOperationException)
                    {
                    }
                }
                else
                {
                    //Close loading control
                    ctrLoading.StopAnimation();
                    // Both codes send the user to sign in: "-1" is the code set above for a site
                    // without a user ID, and "101" is read from the service.
                    if(MobileBlogService.Instance.GetLastErrorCode() == "101" || MobileBlogService.Instance.GetLastErrorCode() == "-1")
                    {
                        //ログインしていない場合はログインページに遷移させるqrvの出者滝によって、表示メッセージを切り替える
                        //OAuthタイプ出勤会によって表示ページを切り替える
                        if (siteData.IsOAuthLogin)
                        {
                            ctrPopUp.Title = siteData.Name;
                            ctrPopUp.Message = FunShot.Resources.Resource.WP7_FUNSHOT_ALLOWCONNECTION;
                            ctrPopUp.PopType = FunShot.Controls.PopUpControl.PopUpType.ONEBUTTON;
                            ctrPopUp.FirstButtonText = FunShot.Resources.Resource.WP7_FUNSHOT_CONNECT;
                            // Earlier handlers are cleared first, so repeated selections do not
                            // add more handlers to the same popup.
                            ctrPopUp.SetEventNull();
                            ctrPopUp.FirstButtonClick += new RoutedEventHandler(ctrPopUp_LogInButtonClick);
                            ctrPopUp.Show();
                        }
                        else
                        {
                            // mode=DirectUpload makes the login page open the upload detail page
                            // after a successful sign-in.
                            NavigationService.Navigate(new Uri("/NewShare/ShareLogInPage.xaml?siteID=" + currentSiteID + "&mode=DirectUpload", UriKind.Relative));
                        }
                    }
                    else
                    {
                        ctrPopUp.Title = siteData.Name;
                        ctrPopUp.Message = FunShot.Resources.Resource.WP7_FUNSHOT_ERRMSGCONNECT;
                        ctrPopUp.PopType = FunShot.Controls.PopUpControl.PopUpType.ONEBUTTON;
                        ctrPopUp.FirstButtonText = FunShot.Resources.Resource.WP7_FUNSHOT_DONE;
                        ctrPopUp.SetEventNull();
                        // The handler attached here has an empty body.
                        ctrPopUp.FirstButtonClick += new RoutedEventHandler(ctrPopUp_OKButtonClick);
                        ctrPopUp.Show();

                    }
                }

                // Clearing the selection lets the same site be picked again later.
                lstSites.SelectedIndex = -1;
                    
            }
        }

        //OnNavigatedTo
        //Raised when navigate to page
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            //List Site
            lstSites.ItemsSource = null;
            // Setting null first makes the list rebind even when CurrentSites returns the same
            // collection object.
            lstSites.ItemsSource = MobileBlogService.Instance.CurrentSites;

            // With no photos to upload, the page leaves at once. GoBack throws
            // InvalidOperationException when there is no back entry; that is caught, and the page
            // stays.
            if ((MobileBlogService.Instance.GetUploadPhotos()).Count == 0)
            {
                try
                {
                    NavigationService.GoBack();
                }
                catch (System.InvalidOperationException)
                { 
                }
            }
            
            base.OnNavigatedTo(e);
        }

        //OnBackKeyPress
        //Raised when press device backkey
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // An open popup is closed and the back navigation cancelled, so the first back press
            // only dismisses it.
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

        //ctrPopUp_OKButtonClick
        //Raised when click Done on popup message
        private void ctrPopUp_OKButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            
        }

        //ctrPopUp_LogInButtonClick
        //Raised when click Login button on popup message
        private void ctrPopUp_LogInButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // mode=DirectUpload is passed on to the OAuth login page together with the picked
            // site's ID.
            NavigationService.Navigate(new Uri("/NewShare/ShareOAuthLogInPage.xaml?siteID=" + currentSiteID + "&mode=DirectUpload", UriKind.Relative));
        }

        #endregion
    }

}
