/*
 * Shows recent photos. When opened with a ShowPrinting query key, it first plays a printing
 * animation of the last camera shot, and only afterward shows the photo view and application bar.
 * Share puts the selected saved picture into MobileBlogService's upload list and moves on to site
 * selection; the other buttons go back or open settings.
 */
namespace FunShot
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using Microsoft.Phone.Controls;
    using Microsoft.Phone.Shell;
    using Microsoft.Phone.Tasks;
    using Microsoft.Xna.Framework.Media;
    using FunShot.NewShare;

    public partial class RecentPhotosPage : PhoneApplicationPage
    {
        public RecentPhotosPage()
        {
            InitializeComponent();

            ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).Text = FunShot.Resources.Resource.WP7_FUNSHOT_SHARE;
            ((ApplicationBarMenuItem)ApplicationBar.MenuItems[0]).Text = FunShot.Resources.Resource.WP7_FUNSHOT_SETTINGS_TITLE;
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            if (NavigationContext.QueryString.ContainsKey("ShowPrinting"))
            {
                viewControl.Visibility = System.Windows.Visibility.Collapsed;
                ApplicationBar.IsVisible = false;

                printingControl.SetImage(SCamera.CameraControl.Instance.GetSavedBitmap());
                printingControl.Run();
                
                // The handler restores what was hidden above, so the photo view and application
                // bar return only after the printing animation ends.
                printingControl.AnimationCompleted += printingControl_AnimationCompleted;

                // Clearing the query keeps the animation from replaying when the page is reached
                // again by back navigation.
                NavigationContext.QueryString.Clear();
            }

            base.OnNavigatedTo(e);
        }

        private void printingControl_AnimationCompleted(object sender, EventArgs e)
        {
            viewControl.Visibility = System.Windows.Visibility.Visible;
            ApplicationBar.IsVisible = true;
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            base.OnBackKeyPress(e); 
        }

        private void btnReTake_Click(object sender, RoutedEventArgs e)
        {
            if (NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
        }

        private void btnSetting_Click(object sender, EventArgs e)
        {
            try
            {
                NavigationService.Navigate(new Uri("/SettingPage.xaml", UriKind.Relative));
            }
            catch (InvalidOperationException)
            {
            }
        }

        private void btnShare_Click(object sender, EventArgs e)
        {
            try
            {   
                MediaLibrary myMediaLibrary = new MediaLibrary();

                // The list is emptied first so only the picture chosen now is uploaded, and
                // GetSelectedFileIndex indexes SavedPictures directly.
                MobileBlogService.Instance.ClearUploadPhotos();

                //사용자가 선택한 사진을 서비스의 upload photo 리스트에 추가한다
                MobileBlogService.Instance.AddToUploadPhotos(myMediaLibrary.SavedPictures[viewControl.GetSelectedFileIndex()]);

                var slideTransition = new SlideTransition { Mode = SlideTransitionMode.SlideLeftFadeOut };

                var transition = slideTransition.GetTransition(this);
                // The transition stops itself when it completes; Navigate is called right after
                // Begin without waiting for it.
                transition.Completed += (_, _) =>
                {
                    transition.Stop();
                };
                transition.Begin();

                NavigationService.Navigate(new Uri("/NewShare/ShareSiteListPage.xaml", UriKind.Relative));
            }
            catch (InvalidOperationException)
            {
            }
        }
    }
}
