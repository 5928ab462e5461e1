/*
 * Signs the user in to one blog site through MobileBlogService. OnNavigatedTo reads siteID and
 * mode from the query string and makes that site current. The Done button, or Enter in the
 * password box, checks that both fields are filled, disables both app bar buttons, shows the
 * loading control and awaits Login. On success, mode picks the next page; on failure, a one-button
 * popup shows the service's last error, and closing that popup by its button or the back key
 * enables the buttons again.
 */
using System;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;


namespace FunShot.NewShare
{
    public partial class ShareLogInPage : PhoneApplicationPage
    {
        //Properties
        string siteID = "";
        /// <summary>
        /// "Upload" and "DirectUpload" each lead to a specific page after sign-in; any other value,
        /// including the empty default, goes back or to the main page.
        /// </summary>
        string mode = "";


        //Global variable
        ApplicationBar appBar;
        /// <summary>
        /// Besides guarding the button itself, btnDone.IsEnabled is the busy flag that
        /// pwbPassWord_KeyUp checks before it starts a sign-in.
        /// </summary>
        ApplicationBarIconButton btnDone;
        ApplicationBarIconButton btnCancel;


        //Constructor
        public ShareLogInPage()
        {
            InitializeComponent();

            appBar = new ApplicationBar();
            // The bar is assigned to the page before the buttons are added; the later Add calls go
            // through ApplicationBar, which is now this same object.
            ApplicationBar = appBar;
            appBar.IsMenuEnabled = false;
            appBar.IsVisible = true;
            appBar.Opacity = 1.0;

            //add appBar
            btnDone = new ApplicationBarIconButton(new Uri("/Images/appbtn_check.png", UriKind.RelativeOrAbsolute));
            btnDone.Text = FunShot.Resources.Resource.WP7_FUNSHOT_DONE;
            btnDone.Click += new EventHandler(btnDone_Click);
            btnCancel = new ApplicationBarIconButton(new Uri("/Images/appbtn_cancel.png", UriKind.RelativeOrAbsolute));
            btnCancel.Text = FunShot.Resources.Resource.WP7_FUNSHOT_CANCEL;
            btnCancel.Click += new EventHandler(btnCancel_Click);
            ApplicationBar.Buttons.Add(btnDone);
            ApplicationBar.Buttons.Add(btnCancel);


            //define event handle
            this.ctrPopUp.FirstButtonClick += new RoutedEventHandler(ctrPopUp_FirstButtonClick);
        }

 
        //Event Procedures
        #region "Events"
        //popup click event
        private void ctrPopUp_FirstButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // A failed sign-in leaves both buttons disabled, so dismissing the error popup is one
            // of the two places that turns them back on.
            btnDone.IsEnabled = true;
            btnCancel.IsEnabled = true;
        }

        private void txbEmail_KeyUp(object sender, KeyEventArgs e)
        {
            //When key 'Next' is press
            if (e.Key == Key.Enter)
            {
                // An empty email keeps focus in the email box instead of moving on to the
                // password.
                if (txbEmail.Text.Length == 0)
                {
                    txbEmail.Focus();
                }
                else
                {
                    pwbPassWord.Focus();
                }
            }
        }

        private async void pwbPassWord_KeyUp(object sender, KeyEventArgs e)
        {
            // The checks run in order: an empty email is handled before an empty password, and
            // Enter starts a sign-in only when both are filled.
            if (txbEmail.Text.Length == 0 && e.Key == Key.Enter)
            {
                txbEmail.Focus();
            }
            else if (pwbPassWord.Password.Length == 0 && e.Key == Key.Enter)
            {
                pwbPassWord.Focus();
            }
            else if (e.Key == Key.Enter && ctrPopUp.IsShowing == false && btnDone.IsEnabled)
            {
                // A sign-in starts only while the current page URI contains this page's name.
                // Otherwise the popup shows whatever error the service last recorded, and Login is
                // not called.
                if (NavigationService.CurrentSource.ToString().Contains("ShareLogInPage"))
                {
                    bool result = false;
                    try
                    {
                        // Both app bar buttons stay disabled until the popup's button or the back
                        // key turns them on again, and Enter is taken only while Done is enabled,
                        // so a sign-in cannot start twice.
                        btnDone.IsEnabled = false;
                        btnCancel.IsEnabled = false;
                        //Open loading control
                        ctrLoading.BeginAnimation();
                        // IsKeepLogin is set on the current site before Login runs; a box whose
                        // IsChecked is false or null counts as false.
                        MobileBlogService.Instance.CurrentSite.IsKeepLogin = chbSave.IsChecked == true;
                        // Any exception is caught and ignored, leaving result false, so a thrown
                        // error ends in the error popup showing the service's last error message.
                        result = await MobileBlogService.Instance.Login(siteID, txbEmail.Text, pwbPassWord.Password);

                    }
                    catch (Exception)
                    {
                        
                    }

                    //Close loading control
                    ctrLoading.StopAnimation();
                    if (result)
                    {
                        if (mode == "Upload")
                        {
                            NavigationService.Navigate(new Uri("/NewShare/ShareBrowsingPage.xaml?referer=Login", UriKind.RelativeOrAbsolute));
                        }
                        else if (mode == "DirectUpload")
                        {
                            NavigationService.Navigate(new Uri("/NewShare/ShareUploadDetailPage.xaml?referer=Login", UriKind.RelativeOrAbsolute));
                        }
                        else
                        {
                            // With no back entry to return to, the main page is opened instead.
                            if (NavigationService.CanGoBack)
                            {
                                NavigationService.GoBack();
                            }
                            else
                            {
                                NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.RelativeOrAbsolute));
                            }
                        }

                    }
                    else
                    {
                        ctrPopUp.Title = FunShot.Resources.Resource.WP7_FUNSHOT_ERROR;
                        // The popup text comes from MobileBlogService, so it describes the last
                        // error the service recorded.
                        ctrPopUp.Message = MobileBlogService.Instance.GetLastError();
                        ctrPopUp.PopType = FunShot.Controls.PopUpControl.PopUpType.ONEBUTTON;
                        ctrPopUp.Show();
                    }

                }
                else
                {
                    ctrPopUp.Title = FunShot.Resources.Resource.WP7_FUNSHOT_ERROR;
                    ctrPopUp.Message = MobileBlogService.Instance.GetLastError();
                    ctrPopUp.PopType = FunShot.Controls.PopUpControl.PopUpType.ONEBUTTON;
                    ctrPopUp.Show();
                }
            }
        }  
        //OnNavigatedTo
        //Raised when navigate to form
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            //Get Application Parameters
            if (NavigationContext.QueryString.ContainsKey("siteID"))
            {
                // get selected siteID
                siteID = NavigationContext.QueryString["siteID"];
            }
            // A missing key leaves the field as it was, so a visit without these keys keeps the
            // empty defaults.
            if (NavigationContext.QueryString.ContainsKey("mode"))
            {
                // get mode
                mode = NavigationContext.QueryString["mode"];
            }
            //Get data from mobile blog service
            MobileBlogService.Instance.SetCurrentSite(siteID);
            // SetCurrentSite must run first, because the title is built from CurrentSite: the site
            // name in upper case, followed by the settings title text.
            ApplicationTitle.Text = MobileBlogService.Instance.CurrentSite.Name.ToUpper() + " " + FunShot.Resources.Resource.WP7_FUNSHOT_SETTINGS_TITLE;

            base.OnNavigatedTo(e);
        }

        //OnBackKeyPress
        //Raised when press device backkey
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // While the popup is open, the back key only closes it: navigation is cancelled and
            // both buttons are enabled again for another try.
            if (ctrPopUp.IsShowing)
            {
                btnDone.IsEnabled = true;
                btnCancel.IsEnabled = true;
                ctrPopUp.Close();
                if (e != null)
                {
                    e.Cancel = true;
                }
            }
            base.OnBackKeyPress(e);
        }

        //BtnDone click
        private async void btnDone_Click(object sender, EventArgs e)
        {
            // Same validation and sign-in flow as the Enter key in the password box, but without
            // that path's page and busy checks.
            if (txbEmail.Text.Length == 0)
            {
                txbEmail.Focus();
            }
            else if (pwbPassWord.Password.Length == 0)
            {
                pwbPassWord.Focus();
            }
            else
            {
                bool result = false;
                try
                {
                    btnDone.IsEnabled = false;
                    btnCancel.IsEnabled = false;
                    //Open loading control
                    ctrLoading.BeginAnimation();
                    MobileBlogService.Instance.CurrentSite.IsKeepLogin = chbSave.IsChecked == true;
                    result = await MobileBlogService.Instance.Login(siteID, txbEmail.Text, pwbPassWord.Password);
                }
                catch (Exception) 
                {
                }
                ctrLoading.StopAnimation();
                // Same three-way routing by mode as in pwbPassWord_KeyUp; on success the buttons
                // stay disabled because the page is being left.
                if (result)
                {
                    if(mode == "Upload")
                    {
                        NavigationService.Navigate(new Uri("/NewShare/ShareBrowsingPage.xaml?referer=Login", UriKind.RelativeOrAbsolute));
                    }
                    else if(mode =="DirectUpload")
                    {
                        NavigationService.Navigate(new Uri("/NewShare/ShareUploadDetailPage.xaml?referer=Login", UriKind.RelativeOrAbsolute));
                    }
                    else
                    {
                        if (NavigationService.CanGoBack)
                        {
                            NavigationService.GoBack();
                        }
                        else
                        {
                            NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.RelativeOrAbsolute));
                        }
                    }
                }
                else
                {
                    //Show error message
                    ctrPopUp.Title = FunShot.Resources.Resource.WP7_FUNSHOT_ERROR;
                    ctrPopUp.Message = MobileBlogService.Instance.GetLastError();
                    ctrPopUp.PopType = FunShot.Controls.PopUpControl.PopUpType.ONEBUTTON;
                    ctrPopUp.Show();
                }
            }
        }

        //BtnCancel Clicked       
        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Cancel goes back; with no back entry there is nowhere to go, and it does nothing.
            if (NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
        }

        #endregion
    }
}
