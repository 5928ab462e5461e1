/*
 * Lets the user pick one of twelve frame layouts from a grid of thumbnails. The constructor
 * renders each layout from the camera control's frame infos into a button, drawing the current
 * frame with the accent brush and the rest with the foreground brush. A click repaints the old and
 * new thumbnails, passes the new frame to the camera control and the shared settings, then goes
 * back; clicking the current frame only goes back.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Shapes;
using FunShot.Resources;
using System.IO.IsolatedStorage;

namespace FunShot
{
    public partial class SelectFramePage : Microsoft.Phone.Controls.PhoneApplicationPage
    {
        /// <summary>
        /// Index of the thumbnail drawn with the accent brush; it starts from CameraControl and is
        /// updated together with it on a click.
        /// </summary>
        private int SelectedFrame;

        private Image[] imgFrames = new Image[12];
        private Button[] btnFrames = new Button[12];

        public SelectFramePage()
        {
            InitializeComponent();
            
            SelectedFrame = FunShot.SCamera.CameraControl.Instance.GetCurrentFrameIndex();

            for(int i = 0; i < imgFrames.Length; i++)
            {
                imgFrames[i] = new Image();
                imgFrames[i].Stretch = Stretch.Fill;

                if (i == SelectedFrame)
                {
                    imgFrames[i].Source = MakeFrameInfoButton(FunShot.SCamera.CameraControl.Instance.frameInfos[i], Application.Current.Resources["PhoneAccentBrush"] as SolidColorBrush);
                }
                else
                {
                    imgFrames[i].Source = MakeFrameInfoButton(FunShot.SCamera.CameraControl.Instance.frameInfos[i], Application.Current.Resources["PhoneForegroundBrush"] as SolidColorBrush);
                }

                // Tag carries the frame index that btnFrame_Click reads back.
                btnFrames[i] = new Button() 
                { Width = 96, Height = 160, Name = i.ToString(), Tag = i, Padding = new Thickness(-12), BorderThickness = new Thickness(0) };

                btnFrames[i].Click += new RoutedEventHandler(btnFrame_Click);

                // Lays the buttons out three to a row, 148 px apart across and 176 px apart down;
                // frame 7 lands in column 1, row 2, at (192, 434).
                btnFrames[i].SetValue(Canvas.LeftProperty, (double)(44 + 148 * (i % 3)));
                btnFrames[i].SetValue(Canvas.TopProperty, (double)(82 + 176 * (i / 3)));

                btnFrames[i].Content = imgFrames[i];
                canvas.Children.Add(btnFrames[i]);
            }
        }
        
        // 페이지로 이동할 때 실행합니다.
        override protected void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        /// <summary>
        /// Renders a frame layout to a bitmap. A canvas the size of the full frame is filled with
        /// brushLine, and each shot slot is covered by a rectangle in the phone background brush,
        /// so only the borders show the given color. A null frame info yields null, which leaves
        /// the thumbnail blank.
        /// </summary>
        public WriteableBitmap MakeFrameInfoButton(FunShot.SCamera.FrameInfo fi, Brush brushLine)
        {
            if (fi == null)
            {
                return null;
            }

            Canvas c = new Canvas() { Width = fi.FullFrameRect.Width, Height = fi.FullFrameRect.Height, Background = brushLine };

            for (int i = 0; i < fi.GetFrameMaxShot(); i++)
            {
                Rectangle rectShot = new Rectangle() 
                { Width = fi._FrameRects[i].Width, Height = fi._FrameRects[i].Height, 
                    Fill = Application.Current.Resources["PhoneBackgroundBrush"] as SolidColorBrush, 
                    StrokeStartLineCap = PenLineCap.Round,
                };
                rectShot.SetValue(Canvas.LeftProperty, fi._FrameRects[i].Left);
                rectShot.SetValue(Canvas.TopProperty, fi._FrameRects[i].Top);

                c.Children.Add(rectShot);
            }

            // The identity scale renders the canvas at its own size, and the Stretch.Fill image
            // then scales it to the button.
            WriteableBitmap wbFrameInfo = new WriteableBitmap(c, 
                new ScaleTransform() { ScaleX=1, ScaleY=1 });

            return wbFrameInfo;
        }

        private void btnFrame_Click(object sender, RoutedEventArgs e)
        {
            int nFrameIndex = (int)((sender as Button).Tag);

            // The old thumbnail must be repainted before SelectedFrame is overwritten, because
            // SelectedFrame is the only record of which thumbnail that is.
            if (nFrameIndex != SelectedFrame)
            {
                // Update Button States
                imgFrames[SelectedFrame].Source = MakeFrameInfoButton(FunShot.SCamera.CameraControl.Instance.frameInfos[SelectedFrame], Application.Current.Resources["PhoneForegroundBrush"] as SolidColorBrush);
                imgFrames[nFrameIndex].Source = MakeFrameInfoButton(FunShot.SCamera.CameraControl.Instance.frameInfos[nFrameIndex], Application.Current.Resources["PhoneAccentBrush"] as SolidColorBrush);

                // Update SelectFrame
                SelectedFrame = nFrameIndex;
                FunShot.SCamera.CameraControl.Instance.SetFrame(nFrameIndex);

                // Only the in-memory setting changes here; this handler does not call
                // Settings.Save.
                Settings.Instance.FrameType = nFrameIndex;
            }

            // Return to Editor Page
            NavigationService.GoBack();
        }
    }
}
