/*
 * Shows one editable panel per photo in the upload list and sends those photos one after another
 * when the upload button is pressed. InitializePage builds the panels in list order, so panel i
 * and photo i share an index; UploadPictures depends on this when it copies each panel's title
 * into its photo before sending. During the upload a popup shows progress, and the same popup then
 * shows the result. The field cts holds the cancellation source for the current run. The cancel
 * button, the popup's button, the back key and leaving the page all cancel it.
 */
using FunShot.Controls;
using FunShot.Resources;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace FunShot.NewShare
{
    public partial class ShareUploadDetailPage : PhoneApplicationPage
    {
        /// <summary>
        /// Null until the first upload and replaced on every run, so each cancel path checks for
        /// null first.
        /// </summary>
        private CancellationTokenSource cts;
        private ApplicationBar appBar;
        ApplicationBarIconButton btnUpload, btnCancel;

        public ShareUploadDetailPage()
        {
            InitializeComponent();
            // Needs wplDetail, so it must run after InitializeComponent.
            this.InitializePage();

            appBar = new ApplicationBar();
            this.ApplicationBar = appBar;

            appBar.IsMenuEnabled = false;
            appBar.IsVisible = true;
            appBar.Opacity = 1.0;

            btnUpload = new ApplicationBarIconButton(new Uri("/Images/appbtn_check.png", UriKind.Relative));
            btnUpload.Text = Resource.WP7_FUNSHOT_UPLOAD;
            btnUpload.Click += new EventHandler(btnUpload_Click);

            btnCancel = new ApplicationBarIconButton(new Uri("/Images/appbtn_cancel.png", UriKind.Relative));
            btnCancel.Text = Resource.WP7_FUNSHOT_CANCEL;
            btnCancel.Click += new EventHandler(btnCancel_Click);

            ApplicationBar.Buttons.Add(btnUpload);
            ApplicationBar.Buttons.Add(btnCancel);

            Loaded += new RoutedEventHandler(ShareUploadDetailPage_Loaded);
        }

        private void ShareUploadDetailPage_Loaded(object sender, RoutedEventArgs e)
        {
        }

        public void InitializePage()
        {
            // Becomes each panel's PictureIndex, which equals its position in wplDetail.Children
            // and in the photo list.
            int i = 0;

            // Clearing first means a repeated call rebuilds the panels instead of adding
            // duplicates.
            wplDetail.Children.Clear();
            foreach (PhotoData item in MobileBlogService.Instance.GetUploadPhotos())
            {
                UploadPanelControl uc = new UploadPanelControl();
                uc.PictureIndex = i;
                uc.SetImageSource(item.Photo.GetThumbnail());
                uc.DataContext = item;
                i++;

                wplDetail.Children.Add(uc);
            }
        }

        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            // While the popup is up, back closes it, cancels any running upload and keeps the user
            // on the page by setting e.Cancel. With no popup, back navigates as usual.
            if (ctrPopUp.IsShowing)
            {
                ctrPopUp.Close();

                if (cts != null)
                {
                    cts.Cancel();
                }

                if (e != null)
                {
                    e.Cancel = true;
                }

                btnUpload.IsEnabled = true;
                btnCancel.IsEnabled = true;
            }

            base.OnBackKeyPress(e);
        }

        // 로그인 페이지 처리. 가끔 Login 창이 한번더 보였다가 되돌아가는 경우가 있어 추가
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // The login page's back entry is dropped so back does not return to it. Blanking
            // referer stops a later OnNavigatedTo on this same page instance from removing another
            // entry.
            if (NavigationContext.QueryString.ContainsKey("referer") && NavigationContext.QueryString["referer"] == "Login")
            {
                NavigationService.RemoveBackEntry();
                NavigationContext.QueryString["referer"] = "";
            }

            base.OnNavigatedTo(e);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Unlike the back key, this cannot stop the navigation; it only closes the popup and
            // stops a running upload.
            if (ctrPopUp.IsShowing)
            {
                ctrPopUp.Close();

                if (cts != null)
                {
                    cts.Cancel();
                }
            }

            base.OnNavigatedFrom(e);
        }

        private void NavigateToMainPage()
        {
            // Does nothing when the back stack is empty.
            if (NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
        }

        private void wplDetail_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Scrolling is off when the panels fit: with the viewer 600 tall, content 550 disables
            // it and content 700 sets it to Auto.
            if (sclDetail.Height >= e.NewSize.Height)
            {
                sclDetail.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
            }
            else
            {
                sclDetail.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            }
        }

        private async void btnUpload_Click(object sender, EventArgs e)
        {
            // UploadBegin
            btnUpload.IsEnabled = false;
            btnCancel.IsEnabled = false;
            // Moves focus off any title box being edited before the titles are read.
            sclDetail.Focus();

            ctrPopUp.Message = string.Empty;
            // Its single button is wired to btnCancel_Click, which cancels and then goes back.
            ctrPopUp.PopType = PopUpControl.PopUpType.ONEBUTTON;
            ctrPopUp.IsShowProgressBar = true;
            ctrPopUp.FirstButtonText = Resource.WP7_FUNSHOT_CANCEL;
            // The handlers of an earlier upload are cleared first, so one popup click runs
            // btnCancel_Click once.
            ctrPopUp.SetEventNull();
            ctrPopUp.FirstButtonClick += new RoutedEventHandler(btnCancel_Click);
            ctrPopUp.Show();

            bool result = false;
            try
            {
                // Any exception counts as a failed upload, so the popup always reaches a result
                // state.
                result = await UploadPictures();
            }
            catch (Exception)
            {
                result = false;
            }

            // UploadResult
            if (result)
            {
                // On both outcomes the popup stays open. Its button now reads Done but is still
                // wired to btnCancel_Click, so pressing it goes back.
                ctrPopUp.IsShowProgressBar = false;
                ctrPopUp.Title = Resource.WP7_FUNSHOT_UPLOADED;
                ctrPopUp.FirstButtonText = Resource.WP7_FUNSHOT_DONE;

                //이전 Form 에서 다시 Upload하면 복수의 이미지가 같이 올라가는 현상 방지
                if (NavigationService.BackStack.Count() > 2)
                {
                    // RemoveBackEntry drops the newest back entry, so going back skips the
                    // previous form once more than two entries are stacked.
                    NavigationService.RemoveBackEntry();
                }
            }
            else
            {
                ctrPopUp.IsShowProgressBar = false;
                ctrPopUp.Title = Resource.WP7_FUNSHOT_UPLOADFAILED;
                ctrPopUp.FirstButtonText = Resource.WP7_FUNSHOT_DONE;
            }

            btnUpload.IsEnabled = true;
            btnCancel.IsEnabled = true;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Cancelling signals the token given to UploadPhoto and makes the loop stop before the
            // next photo.
            btnUpload.IsEnabled = true;
            btnCancel.IsEnabled = true;

            if (cts != null)
            {
                cts.Cancel();
            }

            NavigateToMainPage();
        }

        private async Task<bool> UploadPictures()
        {
            // A fresh source per run keeps an earlier cancel from stopping this upload.
            cts = new System.Threading.CancellationTokenSource();

            for (int i = 0; i < MobileBlogService.Instance.GetUploadPhotos().Count; i++)
            {
                if (cts.IsCancellationRequested)
                {
                    return false;
                }

                // With 3 photos, the second pass (i = 1) shows the uploading text followed by
                // "(2/3)".
                ctrPopUp.Title = Resource.WP7_FUNSHOT_UPLOADING + " (" + (i + 1).ToString() + "/" + MobileBlogService.Instance.GetUploadPhotos().Count + ")";

                // Assumes Children[i] is photo i's panel, as built by InitializePage.
                MobileBlogService.Instance.GetUploadPhotos()[i].Title = ((UploadPanelControl)wplDetail.Children[i]).txbTitle.Text;

                bool upload = false;
                try
                {
                    upload = await MobileBlogService.Instance.UploadPhoto(MobileBlogService.Instance.CurrentSite, MobileBlogService.Instance.GetUploadPhotos()[i], cts.Token);
                }
                catch (Exception)
                {
                    upload = false;
                }

                // Stops at the first failure. With 3 photos, if photo 2 fails the result is false,
                // photo 1 stays sent and photo 3 is never tried.
                if (!upload)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
