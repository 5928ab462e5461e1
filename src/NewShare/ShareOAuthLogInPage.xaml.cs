/*
 * Signs the user in to a blog site through OAuth in an embedded browser, then moves on according
 * to the requested mode. OnNavigatedTo reads siteID and mode from the query, selects the site in
 * MobileBlogService, asks it for a login URL and loads that URL in OAuthBrowser. Navigating
 * watches for a URL containing loginSuccess and sets isLogInCheck. The next Navigated call then
 * asks the service to confirm the login, saves it, and opens an upload page, goes back or goes
 * home. Failures show a one-button error popup whose OK goes back.
 */
namespace FunShot.NewShare
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using Microsoft.Phone.Controls;
    using Microsoft.Xna.Framework.Media;

    public partial class ShareOAuthLogInPage : PhoneApplicationPage
    {
        /// <summary>
        /// Both stay empty when the query lacks the key, and an empty siteID is still passed to
        /// SetCurrentSite.
        /// </summary>
        string siteID = "";
        string mode = "";

        public ShareOAuthLogInPage()
        {
            InitializeComponent();
        }

        protected override async void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            if (NavigationContext.QueryString.ContainsKey("siteID"))
            {
                siteID = NavigationContext.QueryString["siteID"];
            }

            if (NavigationContext.QueryString.ContainsKey("mode"))
            {
                mode = NavigationContext.QueryString["mode"];
            }
            
            MobileBlogService.Instance.SetCurrentSite(siteID);

            // 팝업 닫기
            if (ctrPopUp.IsShowing)
            {
                ctrPopUp.Close();
            }

            try
            {
                // Any exception in this block, from reading the site name to the awaited
                // LoginOAuth call, ends in the catch below, which shows the error popup.
                ApplicationTitle.Text = MobileBlogService.Instance.CurrentSite.Name.ToUpper() + " " + FunShot.Resources.Resource.WP7_FUNSHOT_SETTINGS_TITLE;

                if (MobileBlogService.Instance.CurrentSite != null)
                {
                    ctrLoading.BeginAnimation();
                    // 로그인 페이지 만들고 로딩중 띄우고 로그인 성공되면, 로그인 브라우저 띄우기	이후는 navigated 에서 처리.
                    // OAuth에서는 로그인 페이지 불러오기	
                    string url = await MobileBlogService.Instance.LoginOAuth(MobileBlogService.Instance.CurrentSite.ID);

                    // An empty URL counts as a connection failure, and the loading animation is
                    // stopped here; otherwise the browser's Navigated or NavigationFailed handler
                    // stops it.
                    if (url != "")
                    {
                        OAuthBrowser.Navigate(new Uri(url, UriKind.Absolute));
                    }
                    else
                    {
                        ctrLoading.StopAnimation();
                        ctrPopUp.Title = FunShot.Resources.Resource.WP7_FUNSHOT_ERROR;
                        ctrPopUp.Message = FunShot.Resources.Resource.WP7_FUNSHOT_ERRMSGCONNECT;
                        ctrPopUp.PopType = Controls.PopUpControl.PopUpType.ONEBUTTON;
                        // The handler is removed before it is added, so repeated errors run GoBack
                        // once.
                        ctrPopUp.btnOK.Click -= new RoutedEventHandler(btnOK_Click);
                        ctrPopUp.btnOK.Click +=new RoutedEventHandler(btnOK_Click);
                        ctrPopUp.Show();
                    }
                }
            }
            catch (Exception)
            {
                ctrLoading.StopAnimation();
                ctrPopUp.Title = FunShot.Resources.Resource.WP7_FUNSHOT_ERROR;
                ctrPopUp.Message = FunShot.Resources.Resource.WP7_FUNSHOT_ERRMSGCONNECT;
                ctrPopUp.PopType = Controls.PopUpControl.PopUpType.ONEBUTTON;
                ctrPopUp.btnOK.Click -= new RoutedEventHandler(btnOK_Click);
                ctrPopUp.btnOK.Click +=new RoutedEventHandler(btnOK_Click);
                ctrPopUp.Show();
            }

            // Because the method is async void, this base call runs only after LoginOAuth has
            // finished or thrown.
            base.OnNavigatedTo(e);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // With no back entry, the OK button does nothing and the page stays.
            if (NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
        }

        private void OAuthBrowser_ScriptNotify(object sender, NotifyEventArgs e)
        {
        }

        /// <summary>
        /// Set by OAuthBrowser_Navigating when the browser heads to a loginSuccess URL; until then,
        /// Navigated only stops the loading animation.
        /// </summary>
        private bool isLogInCheck = false;

        private async void OAuthBrowser_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            ctrLoading.StopAnimation();

            if (isLogInCheck == true)
            {
                bool isLogin = false;

                try
                {
                    // An exception from LoginCheck is swallowed and leaves isLogin false, so it
                    // ends in the error popup just like a rejected login.
                    isLogin = await MobileBlogService.Instance.LoginCheck(MobileBlogService.Instance.CurrentSite.ID);
                }
                catch (Exception)
                {                    
                }
                
                if(isLogin)
                {
                    // The site's user ID is set to the localized secure-login text, and Save is
                    // called before the page navigates away.
                    MobileBlogService.Instance.SetUserIDtoSite(MobileBlogService.Instance.CurrentSite.ID, FunShot.Resources.Resource.WP7_FUNSHOT_SETTINGS_SECURELOGIN );
                    MobileBlogService.Instance.Save();
                    
                    // "Upload" opens ShareBrowsingPage and "DirectUpload" opens
                    // ShareUploadDetailPage, both with referer=Login; any other mode, including
                    // empty, goes back, or goes to MainPage when there is no back entry.
                    if (mode == "Upload")
                    {
                        NavigationService.Navigate(new Uri("/NewShare/ShareBrowsingPage.xaml?siteID=" + MobileBlogService.Instance.CurrentSite.ID + "&referer=Login", UriKind.Relative));
                    }
                    else if (mode == "DirectUpload")
                    {
                        NavigationService.Navigate(new Uri("/NewShare/ShareUploadDetailPage.xaml?siteID=" + MobileBlogService.Instance.CurrentSite.ID + "&referer=Login", UriKind.Relative));
                    }
                    else
                    {
                        if (NavigationService.CanGoBack)
                        {
                            NavigationService.GoBack();
                        }
                        else
                        {
                            NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
                        }
                    }

                }
                else
                {
                    ctrPopUp.Title = FunShot.Resources.Resource.WP7_FUNSHOT_ERROR;
                    ctrPopUp.Message = FunShot.Resources.Resource.WP7_FUNSHOT_ERRMSGCONNECT;
                    ctrPopUp.PopType = Controls.PopUpControl.PopUpType.ONEBUTTON;
                    ctrPopUp.btnOK.Click -= new RoutedEventHandler(btnOK_Click);
                    ctrPopUp.btnOK.Click +=new RoutedEventHandler(btnOK_Click);
                    ctrPopUp.Show();
                }
            }
        }

        private void OAuthBrowser_Navigating(object sender, NavigatingEventArgs e)
        {
            ctrLoading.BeginAnimation();

            WebBrowser webBrowser = sender as WebBrowser;

            // This is a substring test on the whole absolute URI, so loginSuccess anywhere in the
            // address, including its query, arms the check and hides the browser.
            if (e.Uri.AbsoluteUri.Contains("loginSuccess"))
            {
                isLogInCheck = true;
                webBrowser.Visibility = Visibility.Collapsed;
            }
            else
            {
                // A javascript back request from the login page leaves this page; GoBack throws
                // InvalidOperationException when there is no back entry, and that is ignored.
                if (e.Uri.ToString().Equals("javascript:self.history.back()"))
                {
                    try
                    {
                        NavigationService.GoBack();
                    }
                    catch (InvalidOperationException)
                    {
                    }
                }
            }
        }

        private void OAuthBrowser_NavigationFailed(object sender, System.Windows.Navigation.NavigationFailedEventArgs e)
        {
            ctrLoading.StopAnimation();
            
            // Other failure kinds only stop the loading animation.
            if (e.Exception is WebBrowserNavigationException)
            {
                ctrPopUp.Title = FunShot.Resources.Resource.WP7_FUNSHOT_ERROR;
                ctrPopUp.Message = FunShot.Resources.Resource.WP7_FUNSHOT_ERRMSGCONNECT;
                ctrPopUp.PopType = Controls.PopUpControl.PopUpType.ONEBUTTON;
                ctrPopUp.btnOK.Click -= new RoutedEventHandler(btnOK_Click);
                ctrPopUp.btnOK.Click +=new RoutedEventHandler(btnOK_Click);
                ctrPopUp.Show();
            }
        }
    }
}
