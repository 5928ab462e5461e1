/*
 * Runs the camera page: a help overlay, the application bar, and captures from the shutter key or
 * a tap, taken at once or after a three-step countdown. Arriving at the page rebuilds the bar,
 * refreshes the controls from Settings and starts a one-shot timer that runs the camera; leaving
 * stops both. A finished capture pauses the control and offers save or cancel; saving opens recent
 * photos or, in multi-shot mode with shots left, returns to shooting. While IsFull is set, Back is
 * consumed by the page; otherwise the control is disposed and the page goes back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Threading;
using Microsoft.Devices;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using FunShot.Resources;
using FunShot.SCamera;

namespace FunShot
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Ticks every 500 ms during a countdown; timerCnt holds the digit on screen, counting down
        /// from 3, and the tick after it reaches 1 takes the photo, about 1.5 s after the start.
        /// </summary>
        DispatcherTimer timerCapture = null;
        private int timerCnt;
        /// <summary>
        /// One-shot timer with a 1 ms interval whose tick stops it and runs the camera, so Run
        /// happens on a later dispatcher pass rather than inside OnNavigatedTo.
        /// </summary>
        DispatcherTimer timerRunCameraControl = null;
        Camera camera;

        // Constructor
        public MainPage()
        {
            InitializeComponent();
            this.timerCapture = new DispatcherTimer();
            this.timerCapture.Interval = new TimeSpan(0, 0, 0, 0, 500);
            this.timerCapture.Tick += timerCapture_Tick;

            this.timerRunCameraControl = new DispatcherTimer();
            this.timerRunCameraControl.Interval = new TimeSpan(0, 0, 0, 0, 1);
            this.timerRunCameraControl.Tick += timerRunCameraControl_Tick;

            this.timerCnt = 3;

            cameraControl.ModeChanged += cameraControl_ModeChanged;
            cameraControl.CaptureCompleted += cameraControl_CaptureCompleted;
            cameraControl.CaptureStarted += cameraControl_CaptureStarted;

            Microsoft.Devices.CameraButtons.ShutterKeyPressed += CameraButtons_ShutterKeyPressed;

			// While the help overlay is up, gridDisable is shown with it and the bar is hidden;
			// the Unloaded hook restores both once the overlay leaves the tree.
			if (Settings.Instance.ShowHelpInfo)
            {
				gridDisable.Visibility = Visibility.Visible;
				gridHelpInfo.Visibility = Visibility.Visible;
				gridHelpInfo.Unloaded += new RoutedEventHandler(gridHelpInfo_Unloaded);

				ApplicationBar.IsVisible = false;
			}
			else
			{
				gridDisable.Visibility = Visibility.Collapsed;
				gridHelpInfo.Visibility = Visibility.Collapsed;

				ApplicationBar.IsVisible = true;
			}
        }

        #region timer event

        void timerCapture_Tick(object sender, EventArgs e)
        {
            // The screen shows 3, 2, 1; on the tick after 1 the capture fires, the count resets
            // for the next run and the timer stops itself.
            if (this.timerCnt == 1)
            {
                this.cameraControl.Capture();

                this.timerCnt = 3;
                this.timerCapture.Stop();
            }
            else
            {
                this.timerCnt--;

                txtCapture.Text = this.timerCnt.ToString();
            }
        }

        void timerRunCameraControl_Tick(object sender, EventArgs e)
        {
            // Stopped first so the camera is run once per arrival, not every millisecond.
            this.timerRunCameraControl.Stop();
            cameraControl.Run(false);
        }

        #endregion

        #region help info event
		/// <summary>
		/// Raised when chbDontShow_Checked or btnHelp_Click removes gridHelpInfo from LayoutRoot.
		/// </summary>
		private void gridHelpInfo_Unloaded(object sender, RoutedEventArgs e)
		{
			gridDisable.Visibility = Visibility.Collapsed;
			ApplicationBar.IsVisible = true;
		}
        #endregion

        #region Application Bar

        /// <summary>
        /// Rebuilds the main bar from scratch: an optional change-frame button in multi-shot mode,
        /// then switch camera, then recent photos. The recent button's index follows that order, 2
        /// with the frame button and 1 without; LoadUI repeats this rule, so the two must change
        /// together.
        /// </summary>
        private void AddMainIconButton()
        {
            ApplicationBar.Buttons.Clear();

            int iRecentButtonIndex = 1;  

            if (Settings.Instance.ShotMode == SHOTMODE.MULTISHOT)
            {
                iRecentButtonIndex = 2;

                ApplicationBarIconButton icon = new ApplicationBarIconButton(new Uri("/Images/appbtn_change_frame.png", UriKind.Relative));
                icon.Text = Resource.WP7_FUNSHOT_CHANGEFRAME;
                icon.Click += btnChangeFrame_Click;
                ApplicationBar.Buttons.Add(icon);
            }

            ApplicationBarIconButton iconSwitchCamera = new ApplicationBarIconButton(new Uri("/Images/appbtn_switch_camera.png", UriKind.Relative));
            iconSwitchCamera.Text = Resource.WP7_FUNSHOT_SWITCHCAMERA;
            iconSwitchCamera.Click += btnSwitchCamera_Click;

            // Switching is offered only when there are at least two video capture devices.
            if (CaptureDeviceConfiguration.GetAvailableVideoCaptureDevices().Count < 2)
            {
                iconSwitchCamera.IsEnabled = false;
            }

            ApplicationBar.Buttons.Add(iconSwitchCamera);

            ApplicationBarIconButton icon1 = new ApplicationBarIconButton(new Uri("/Images/appbtn_recent_photo.png", UriKind.Relative));
            icon1.Text = Resource.WP7_FUNSHOT_RECENTPHOTO;
            icon1.Click += btnRecentPhoto_Click;
            ApplicationBar.Buttons.Add(icon1);

            // Recent photos is enabled only once Settings records at least one shot.
            if (Settings.Instance.ShotCount == 0)
            {
                (ApplicationBar.Buttons[iRecentButtonIndex] as ApplicationBarIconButton).IsEnabled = false;
            }
            else
            {
                (ApplicationBar.Buttons[iRecentButtonIndex] as ApplicationBarIconButton).IsEnabled = true;
            }
        }

        private void AddSaveCancelIconButton()
        {
            ApplicationBar.Buttons.Clear();

            ApplicationBarIconButton icon1 = new ApplicationBarIconButton(new Uri("/Images/appbtn_done.png", UriKind.Relative));
            icon1.Text = Resource.WP7_FUNSHOT_SAVE;
            icon1.Click += btnSave_Click;

            ApplicationBarIconButton icon2 = new ApplicationBarIconButton(new Uri("/Images/appbtn_cancel.png", UriKind.Relative));
            icon2.Text = Resource.WP7_FUNSHOT_CANCEL;
            icon2.Click += btnCancel_Click;

            ApplicationBar.Buttons.Add(icon1);
            ApplicationBar.Buttons.Add(icon2);
        }

        /// <summary>
        /// Syncs the visible controls with Settings: shot-mode texts and images, the shots-left
        /// label, the recent button's state and the timer button. It indexes into
        /// ApplicationBar.Buttons, so AddMainIconButton must run first, as it does in OnNavigatedTo
        /// and btnShotMode_Click.
        /// </summary>
        public void LoadUI()
        {
            int iRecentButtonIndex = 1;


            if (Settings.Instance.ShotMode == SHOTMODE.SINGLESHOT)
            {
                txtMultiShotMode.Visibility = Visibility.Collapsed;
                txtShotLeft.Visibility = Visibility.Collapsed;
                txtSingleShotMode.Visibility = Visibility.Visible;

                btnShotMode.NormalImage = new BitmapImage(new Uri("/Images/DarkTheme/funbooth_switch_control_single.png", UriKind.Relative));
                btnShotMode.PressedImage = new BitmapImage(new Uri("/Images/DarkTheme/funbooth_switch_control_single.png", UriKind.Relative));
            }
            else if (Settings.Instance.ShotMode == SHOTMODE.MULTISHOT)
            {
                iRecentButtonIndex = 2;

                this.cameraControl.SetFrame(Settings.Instance.FrameType);
                txtMultiShotMode.Visibility = Visibility.Visible;
                txtShotLeft.Visibility = Visibility.Visible;
                txtSingleShotMode.Visibility = Visibility.Collapsed;

                btnShotMode.NormalImage = new BitmapImage(new Uri("/Images/DarkTheme/funbooth_switch_control_multi.png", UriKind.Relative));
                btnShotMode.PressedImage = new BitmapImage(new Uri("/Images/DarkTheme/funbooth_switch_control_multi.png", UriKind.Relative));

                // GetLastCount fills the shots-left text: 1 picks the singular resource, and any
                // other value replaces "{0}" in the plural one, so 3 gives the plural text with 3.
                if (this.cameraControl.GetLastCount() == 1)
                {
                    this.txtShotLeft.Text = Resource.WP7_FUNSHOT_ONESHOTLEFT;
                }
                else
                {
                    this.txtShotLeft.Text = Resource.WP7_FUNSHOT_NSHOTSLEFT.Replace("{0}", this.cameraControl.GetLastCount().ToString());
                }
            }

            if (Settings.Instance.ShotCount == 0)
            {
                (ApplicationBar.Buttons[iRecentButtonIndex] as ApplicationBarIconButton).IsEnabled = false;
            }
            else
            {
                (ApplicationBar.Buttons[iRecentButtonIndex] as ApplicationBarIconButton).IsEnabled = true;
            }

            if (Settings.Instance.UseTimer)
            {
                btnTimer.NormalImage = new BitmapImage(new Uri("/Images/DarkTheme/button_ready_timer_on.png", UriKind.Relative));
                btnTimer.PressedImage = new BitmapImage(new Uri("/Images/DarkTheme/button_ready_timer_on.png", UriKind.Relative));

                txbTimer.Text = Resource.WP7_FUNSHOT_ON;
                txtCapture.Text = Resource.WP7_FUNSHOT_START;
            }
            else
            {
                btnTimer.NormalImage = new BitmapImage(new Uri("/Images/DarkTheme/button_ready_timer_off.png", UriKind.Relative));
                btnTimer.PressedImage = new BitmapImage(new Uri("/Images/DarkTheme/button_ready_timer_off.png", UriKind.Relative));

                txbTimer.Text = Resource.WP7_FUNSHOT_OFF;
                txtCapture.Text = Resource.WP7_FUNSHOT_SHOT;
            }
        }

        #endregion

        #region Application Event

        /// <summary>
        /// When IsFull is set and a result is paused, the result is discarded first: overlays are
        /// hidden, the bar is rebuilt and the control is cleared. ShowFullImage(false) is then
        /// called and the navigation is cancelled.
        /// </summary>
        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            if (this.cameraControl.IsFull == true)
            {
                if (this.cameraControl.IsPause == true)
                {
                    this.cameraControl.IsPause = false;
                    this.gridCapture.Visibility = Visibility.Collapsed;
                    this.gridTimer.Visibility = Visibility.Collapsed;

                    AddMainIconButton();

                    this.cameraControl.Clear();
                }

                this.cameraControl.ShowFullImage(false);
                // The null check lets the method run without event args.
                if (e != null)
                {
                    e.Cancel = true;
                }
            }
            else
            {
                this.cameraControl.Dispose();

                base.OnBackKeyPress(e);
            }
        }

        /// <summary>
        /// Runs on every arrival, including a return from another page, so the bar and labels are
        /// rebuilt from the current Settings.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            AddMainIconButton();
            LoadUI();
            timerRunCameraControl.Start();
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Stopping the start timer keeps a pending Run from firing after the page is left.
            this.timerRunCameraControl.Stop();
            this.cameraControl.Stop();

            base.OnNavigatedFrom(e);
        }
        #endregion

        #region Layout Event
        /// <summary>
        /// Switches the mode through the control, then rebuilds the bar and reloads the UI; LoadUI
        /// re-reads Settings.Instance.ShotMode and sets the mode images again, so its images are
        /// the ones that stay.
        /// </summary>
        private void btnShotMode_Click(object sender, RoutedEventArgs e)
        {
            if (Settings.Instance.ShotMode == SHOTMODE.SINGLESHOT)
            {
                this.cameraControl.SetShotMode(SHOTMODE.MULTISHOT);
                btnShotMode.NormalImage = new BitmapImage(new Uri("/Images/DarkTheme/funbooth_switch_control_multi.png", UriKind.Relative));
                btnShotMode.PressedImage = new BitmapImage(new Uri("/Images/DarkTheme/funbooth_switch_control_multi.png", UriKind.Relative));
            }
            else
            {
                this.cameraControl.SetShotMode(SHOTMODE.SINGLESHOT);
                btnShotMode.NormalImage = new BitmapImage(new Uri("/Images/DarkTheme/funbooth_switch_control_single.png", UriKind.Relative));
                btnShotMode.PressedImage = new BitmapImage(new Uri("/Images/DarkTheme/funbooth_switch_control_single.png", UriKind.Relative));
            }

            AddMainIconButton();
            LoadUI();
        }

        /// <summary>
        /// A finished capture pauses the control, swaps the capture overlay for the save and cancel
        /// buttons and resets the capture label.
        /// </summary>
        void cameraControl_CaptureCompleted(object sender, EventArgs e)
        {
            this.cameraControl.IsPause = true;
            this.gridCapture.Visibility = Visibility.Collapsed;
            this.gridTimer.Visibility = Visibility.Collapsed;
            this.btnSave.Visibility = Visibility.Visible;
            this.btnCancel.Visibility = Visibility.Visible;
            if (Settings.Instance.UseTimer)
            {
                this.txtCapture.Text = Resource.WP7_FUNSHOT_START;
            }
            else
            {
                this.txtCapture.Text = Resource.WP7_FUNSHOT_SHOT;
            }
            // 22 is the idle label size; Capture uses 30 for the countdown digits.
            this.txtCapture.FontSize = 22;
        }

        /// <summary>
        /// Re-enables camera switching after a capture starts, since btnSwitchCamera_Click disabled
        /// it; the button is found by its localized label.
        /// </summary>
        void cameraControl_CaptureStarted(object sender, EventArgs e)
        {
            // The switch button is found by its label text and the loop stops at the first match;
            // the device-count check repeats AddMainIconButton's rule.
            foreach (ApplicationBarIconButton icon in this.ApplicationBar.Buttons)
            {
                if (icon.Text == Resource.WP7_FUNSHOT_SWITCHCAMERA)
                {
                    if (CaptureDeviceConfiguration.GetAvailableVideoCaptureDevices().Count < 2)
                    {
                        icon.IsEnabled = false;
                    }
                    else
                    {
                        icon.IsEnabled = true;
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// With IsFull set, the capture and timer overlays appear and the bar is hidden. Otherwise
        /// the bar returns, any countdown stops, the capture label resets and save and cancel are
        /// hidden.
        /// </summary>
        void cameraControl_ModeChanged(object sender, EventArgs e)
        {
            if (this.cameraControl.IsFull == true)
            {
                ellipseCapture.Fill = (Brush)Application.Current.Resources["PhoneAccentBrush"];
                this.gridCapture.Visibility = Visibility.Visible;
                this.gridTimer.Visibility = Visibility.Visible;

                ApplicationBar.IsVisible = false;
            }
            else
            {
                this.gridCapture.Visibility = Visibility.Collapsed;
                this.gridTimer.Visibility = Visibility.Collapsed;

                ApplicationBar.IsVisible = true;

                this.timerCapture.Stop();

                if (Settings.Instance.UseTimer)
                {
                    this.txtCapture.Text = Resource.WP7_FUNSHOT_START;
                }
                else
                {
                    this.txtCapture.Text = Resource.WP7_FUNSHOT_SHOT;
                }
                this.txtCapture.FontSize = 22;

                this.btnSave.Visibility = Visibility.Collapsed;
                this.btnCancel.Visibility = Visibility.Collapsed;
            }
        }

        private void btnChangeFrame_Click(object sender, EventArgs e)
        {
            // A navigation that throws InvalidOperationException is ignored and the page stays
            // where it is.
            try
            {
                NavigationService.Navigate(new Uri("/SelectFramePage.xaml", UriKind.Relative));
            }
            catch (InvalidOperationException) { }
        }

        private void btnRecentPhoto_Click(object sender, EventArgs e)
        {
            // The control is cleared before the page leaves for recent photos.
            this.cameraControl.Clear();
            try
            {
                NavigationService.Navigate(new Uri("/RecentPhotosPage.xaml", UriKind.Relative));
            }
            catch (InvalidOperationException) { }
        }

        private void btnSwitchCamera_Click(object sender, EventArgs e)
        {
            (sender as ApplicationBarIconButton).IsEnabled = false;
            cameraControl.Run(true);
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // Save reports whether the result is complete; when it is, the control is reset and
            // recent photos opens with the ShowPrinting query. When it is not and the mode is
            // multi-shot, shooting resumes with updated shots-left text; in single-shot mode
            // nothing more happens.
            bool isComplete = this.cameraControl.Save();

            if (isComplete)
            {
                this.cameraControl.IsPause = false;
                this.cameraControl.ShowFullImage(false);

                this.txtShotLeft.Visibility = Visibility.Collapsed;

                this.cameraControl.Clear();

                try
                {
                    NavigationService.Navigate(new Uri("/RecentPhotosPage.xaml?ShowPrinting", UriKind.Relative));
                }
                catch (InvalidOperationException) { }
            }
            else
            {
                if (Settings.Instance.ShotMode == SHOTMODE.MULTISHOT)
                {
                    this.cameraControl.IsPause = false;

                    if (this.cameraControl.GetLastCount() == 1)
                    {
                        this.txtShotLeft.Text = Resource.WP7_FUNSHOT_ONESHOTLEFT;
                    }
                    else
                    {
                        this.txtShotLeft.Text = Resource.WP7_FUNSHOT_NSHOTSLEFT.Replace("{0}", this.cameraControl.GetLastCount().ToString());
                    }

                    this.cameraControl.ShowFullImage(false);

                    AddMainIconButton();
                }
            }
        }

        /// <summary>
        /// Discards the pending result: unpauses, calls ShowFullImage(false), hides the overlays,
        /// rebuilds the bar, clears the control and refreshes the shots-left text.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.cameraControl.IsPause = false;
            this.cameraControl.ShowFullImage(false);

            this.gridCapture.Visibility = Visibility.Collapsed;
            this.gridTimer.Visibility = Visibility.Collapsed;
            this.btnSave.Visibility = Visibility.Collapsed;
            this.btnCancel.Visibility = Visibility.Collapsed;

            AddMainIconButton();
            this.cameraControl.Clear();
            if (this.cameraControl.GetLastCount() == 1)
            {
                this.txtShotLeft.Text = Resource.WP7_FUNSHOT_ONESHOTLEFT;
            }
            else
            {
                this.txtShotLeft.Text = Resource.WP7_FUNSHOT_NSHOTSLEFT.Replace("{0}", this.cameraControl.GetLastCount().ToString());
            }
        }


		private void chbDontShow_Checked(object sender, RoutedEventArgs e)
		{
			// Persisting the choice lets the constructor hide the overlay next time; removing the
			// grid also triggers gridHelpInfo_Unloaded.
			Settings.Instance.ShowHelpInfo = false;
			LayoutRoot.Children.Remove(gridHelpInfo);
		}

		private void btnHelp_Click(object sender, RoutedEventArgs e)
		{
			LayoutRoot.Children.Remove(gridHelpInfo);
		}

        #endregion

        #region capture
        /// <summary>
        /// Shared by the shutter key and taps on gridCapture, and acts only while IsFull is set and
        /// no result is paused. With the timer on, one call starts the countdown at 3 in a larger
        /// font and the next call cancels it; with the timer off, the control captures at once.
        /// </summary>
        private void Capture()
        {
            if (this.cameraControl.IsFull == true && this.cameraControl.IsPause == false)
            {
                ellipseCapture.Fill = (Brush)Application.Current.Resources["PhoneAccentBrush"];

                if (Settings.Instance.UseTimer)
                {
                    if (this.timerCapture.IsEnabled == false)
                    {
                        this.timerCapture.Start();

                        this.timerCnt = 3;

                        txtCapture.Text = this.timerCnt.ToString();
                        txtCapture.FontSize = 30;
                    }
                    else
                    {
                        this.timerCapture.Stop();

                        txtCapture.Text = Resource.WP7_FUNSHOT_START;
                        txtCapture.FontSize = 22;
                    }
                }
                else
                {
                    this.cameraControl.Capture();
                }
            }
        }

        void CameraButtons_ShutterKeyPressed(object sender, EventArgs e)
        {
            Capture();
        }

        private void gridCapture_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            Capture();
        }

        private void gridCapture_MouseEnter(object sender, MouseEventArgs e)
        {
            // White while the pointer is over the capture circle; leaving restores the accent
            // colour.
            ellipseCapture.Fill = new SolidColorBrush(Colors.White);
        }

        private void gridCapture_MouseLeave(object sender, MouseEventArgs e)
        {
            ellipseCapture.Fill = (Brush)Application.Current.Resources["PhoneAccentBrush"];
        }

        private void btnTimer_Click(object sender, RoutedEventArgs e)
        {
            // Ignored during a countdown, so the timer setting cannot change while one is running.
            if (this.timerCapture.IsEnabled)
            {
                return;
            }

            Settings.Instance.UseTimer = !Settings.Instance.UseTimer;

            if (Settings.Instance.UseTimer)
            {
                btnTimer.NormalImage = new BitmapImage(new Uri("/Images/DarkTheme/button_ready_timer_on.png", UriKind.Relative));
                btnTimer.PressedImage = new BitmapImage(new Uri("/Images/DarkTheme/button_ready_timer_on.png", UriKind.Relative));

                txbTimer.Text = Resource.WP7_FUNSHOT_ON;
                txtCapture.Text = Resource.WP7_FUNSHOT_START;
            }
            else
            {
                btnTimer.NormalImage = new BitmapImage(new Uri("/Images/DarkTheme/button_ready_timer_off.png", UriKind.Relative));
                btnTimer.PressedImage = new BitmapImage(new Uri("/Images/DarkTheme/button_ready_timer_off.png", UriKind.Relative));

                txbTimer.Text = Resource.WP7_FUNSHOT_OFF;
                txtCapture.Text = Resource.WP7_FUNSHOT_SHOT;
            }
        }

        #endregion
    }
}
