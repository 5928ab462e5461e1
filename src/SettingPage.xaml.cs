/*
 * Drives the settings page: the disclaimer and version text, the help-info checkbox and the list
 * of sites from MobileBlogService. Picking a site starts an async login check. The result sends
 * the user to account settings, to the login page, to an OAuth connect popup, or to an error
 * popup. The selected site ID lives in a field because the popup's button handler reads it later.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using FunShot.Resources;
using Microsoft.Xna.Framework.Media;
using FunShot.NewShare;
using Microsoft.Phone.Tasks;
using FunShot.Controls;
using System.IO.IsolatedStorage;
using System.ComponentModel;

namespace FunShot {
   public partial class SettingPage : PhoneApplicationPage {
      /// <summary>
      /// Set on each selection, before any popup appears, so that ctrPopUp_LogInButtonClick
      /// navigates for the same site.
      /// </summary>
      string currentSiteID = ""; // OpenSocial 사이트 연결시 사용됨

      public SettingPage() {
         InitializeComponent();
      }

       /// <summary>
       /// 페이지 초기화
       /// </summary>
      private void InitializePage() {

         txbDisclaimer.Text = Resource.WP7_FUNSHOT_SETTINGS_DISCLAIMERTEXT_01 + Resource.WP7_FUNSHOT_SETTINGS_DISCLAIMERTEXT_02;
         txbDisclaimer2.Text = Resource.WP7_FUNSHOT_SETTINGS_DISCLAIMERTEXT_03 + Resource.WP7_FUNSHOT_SETTINGS_DISCLAIMERTEXT_04;

         tbxVersion.Text = Resource.WP7_FUNSHOT_SETTINGS_VERSION + " : " + Settings.Version;
         chbHelp.IsChecked = Settings.Instance.ShowHelpInfo;
      }

      /// <summary>
      /// While the popup is open, the back key only closes it, and cancelling keeps the user on the
      /// page.
      /// </summary>
      protected override void OnBackKeyPress(CancelEventArgs e) {
         if (ctrPopUp.IsShowing) {
            ctrPopUp.Close();
            if (e != null) {
               e.Cancel = true;
            }
         }
         base.OnBackKeyPress(e);
      }

      protected override void OnNavigatedTo(NavigationEventArgs e) {
         InitializePage();
         // Clearing ItemsSource first makes the list rebind even when the same collection instance
         // is assigned again.
         lstSites.ItemsSource = null;
         lstSites.ItemsSource = MobileBlogService.Instance.CurrentSites;

         base.OnNavigatedTo(e);
      }

      private void HyperlinkButton_Click(object sender, RoutedEventArgs e) {
         WebBrowserTask task = new WebBrowserTask();
         task.Uri = new Uri("http://www.vendor.example/support");
         task.Show();
      }

      /// <summary>
      /// 계정  로그인 확인 후 셋팅으로 이동
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private async void lstSites_SelectionChanged(object sender, SelectionChangedEventArgs e) {
         if (lstSites.SelectedIndex != -1) {

            SiteData site = (SiteData)(sender as ListBox).SelectedItem;
            currentSiteID = site.ID;

            ctrLoading.BeginAnimation();

            bool isLogin = false;

            // If the check throws, isLogin stays false and control falls into the error branch,
            // which reads the last error code.
            try {
               isLogin = await MobileBlogService.Instance.LoginCheck(currentSiteID);
            }catch(Exception){
               ctrLoading.StopAnimation();
            }
            if(isLogin) {
               ctrLoading.StopAnimation();
               // After the await, navigation happens only if this page is still the current
               // source.
               if(NavigationService.CurrentSource.ToString().Contains("SettingPage")) {
                  NavigationService.Navigate(new Uri("/NewShare/ShareAccountSettingPage.xaml?siteID=" + currentSiteID, UriKind.Relative));
               }
            } else {
               ctrLoading.StopAnimation();
               // Code "101" leads to a login flow. OAuth sites get a connect popup, and other
               // sites open the login page directly. Any other code marks the site as current and
               // shows an error popup instead.
               if(MobileBlogService.Instance.GetLastErrorCode() == "101") {

                  if(NavigationService.CurrentSource.ToString().Contains("SettingPage")) {
                     if (site.IsOAuthLogin) {
                        ctrPopUp.Title = site.Name;
                        ctrPopUp.Message = Resource.WP7_FUNSHOT_ALLOWCONNECTION;
                        ctrPopUp.PopType = PopUpControl.PopUpType.ONEBUTTON;
                        ctrPopUp.FirstButtonText = Resource.WP7_FUNSHOT_CONNECT;
                        // Earlier handlers are cleared first, so repeated selections do not stack
                        // them on the popup.
                        ctrPopUp.SetEventNull();
                        ctrPopUp.FirstButtonClick += new System.Windows.RoutedEventHandler(ctrPopUp_LogInButtonClick);
                        ctrPopUp.Show();
                     } else {
                        NavigationService.Navigate(new Uri("/NewShare/ShareLogInPage.xaml?siteID=" + currentSiteID, UriKind.Relative));
                     }
                  }
               } else {
                  MobileBlogService.Instance.SetCurrentSite(currentSiteID);

                  ctrPopUp.Title = site.Name;
                  ctrPopUp.Message = Resource.WP7_FUNSHOT_ERRMSGCONNECT;
                  ctrPopUp.PopType = PopUpControl.PopUpType.ONEBUTTON;
                  ctrPopUp.FirstButtonText = Resource.WP7_FUNSHOT_DONE;
                  // Earlier handlers are cleared here as well, so the OK handler is attached only
                  // once.
                  ctrPopUp.SetEventNull();
                  ctrPopUp.FirstButtonClick += new System.Windows.RoutedEventHandler(ctrPopUp_OKButtonClick);
                  ctrPopUp.Show();
               }

               
            }
            // Clearing the selection lets the same site be picked again. The SelectionChanged
            // event this raises is ignored by the -1 guard.
            lstSites.SelectedIndex = -1;
         }
      }

      private void ctrPopUp_OKButtonClick(object sender, RoutedEventArgs e) {
         
      }

      private void ctrPopUp_LogInButtonClick(object sender, RoutedEventArgs e) {
         // Uses the ID stored at selection time, since the click arrives after the selection
         // handler has returned.
         NavigationService.Navigate(new Uri("/NewShare/ShareOAuthLogInPage.xaml?siteID=" + currentSiteID, UriKind.Relative));
      }

      
      private void chbHelp_Checked(object sender, RoutedEventArgs e) {
         // Comparing with true turns an indeterminate null into false. App saves Settings when the
         // app is deactivated or closed.
         Settings.Instance.ShowHelpInfo = ((sender as CheckBox).IsChecked == true);
      }

      private void HyperlinkBtnOSL_Click(object sender, RoutedEventArgs e) {
         // If navigation throws InvalidOperationException, it is swallowed and the user stays on
         // this page.
         try {
            NavigationService.Navigate(new Uri("/OSLPage.xaml", UriKind.Relative));
         }catch (InvalidOperationException) {
         }
      }
   }
}
