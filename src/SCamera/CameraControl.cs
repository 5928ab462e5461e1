/*
 * Drives a live camera preview that feeds each frame through a set of twelve distortion effects
 * and can capture photos into the phone's picture library. A capture source delivers frames
 * through a video sink to Process, which crops and rotates each frame into portrait. It then
 * renders either the four effect tiles on the current pivot page or the single enlarged effect
 * image. Tapping a tile selects that effect and animates the full image open from the tile's
 * corner, and tapping the full image animates it closed. Captures go through Capture and the
 * completion handler into the current single or multi shot, and saved files are numbered from a
 * scan of the library at startup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Xml.Linq;
using System.Diagnostics;
using FunShot.Effects;
using FunShot.Resources;
using Microsoft.Phone.Controls;
using Microsoft.Xna.Framework.Media;
using System.Windows.Threading;
using Microsoft.Xna.Framework.Audio;

namespace FunShot.SCamera
{
    public partial class CameraControl : UserControl
    {
        /// <summary>
        /// Created once in Load and reused by every Run; Dispose sets it to null, after which Run
        /// does nothing.
        /// </summary>
        private CaptureSource captureSource = null;
        /// <summary>
        /// Replaced on every Run and released by Stop or Dispose, so at most one sink is attached
        /// at a time.
        /// </summary>
        MyVideoSink videoSink = null;
        /// <summary>
        /// Raised from the IsFull setter with a null sender.
        /// </summary>
        public event EventHandler ModeChanged;
        public event EventHandler CaptureCompleted;
        /// <summary>
        /// Handed on to each new video sink in Run, so the sink raises it to this control's
        /// subscribers.
        /// </summary>
        public event EventHandler CaptureStarted;

        /// <summary>
        /// Ordered to match the tile indexes 0 to 11 and the names in strEffect.
        /// </summary>
        EffectBase[] effects;
        /// <summary>
        /// Index into effects of the effect used for the full image and for new shots.
        /// </summary>
        int currentEffectIndex;
        /// <summary>
        /// Holds the shot being composed: a SingleShot or a MultiShot, chosen from
        /// Settings.Instance.ShotMode.
        /// </summary>
        Shot currentShot;
        private bool _isFull = false;
        /// <summary>
        /// Last bitmap given to SaveToSavedPictures, returned by GetSavedBitmap.
        /// </summary>
        private WriteableBitmap wbSaved = null;
        /// <summary>
        /// Twelve collage layouts; currentFrameIndex picks one of them.
        /// </summary>
        public FrameInfo[] frameInfos;
        private int currentFrameIndex;
        /// <summary>
        /// While true, Process ignores frames and tile taps are ignored.
        /// </summary>
        public bool IsPause = false;
        /// <summary>
        /// Process sets this back to false when it finishes a frame.
        /// </summary>
        public bool IsProcessing = false;
        /// <summary>
        /// After Load, this holds the highest number found in saved file names, and MakeFileName
        /// counts up from it.
        /// </summary>
        public int nShotName;

        /// <summary>
        /// One storyboard, reused for both opening and closing the full image; btnImage_Click sets
        /// the From and To values before each Begin.
        /// </summary>
        private Storyboard storyboard;
        DoubleAnimation aniScaleX;
        DoubleAnimation aniScaleY;
        DoubleAnimation aniCenterX;
        DoubleAnimation aniCenterY;
        DoubleAnimation aniOpacity;
        /// <summary>
        /// When true, Run picks the second capture device and Process flips the frame vertically
        /// after rotating it.
        /// </summary>
        public bool IsFFCMode
        {
            get
            {
                return isFFCMode;
            }
            set
            {
                isFFCMode = value;
            }
        }
        

        /// <summary>
        /// Builds five 0.3 second animations that all target a new ScaleTransform placed on
        /// imgFull, plus imgFull's opacity. It must run after InitializeComponent, since it uses
        /// imgFull.
        /// </summary>
        private void CreateAnimation()
        {
            storyboard = new Storyboard();
            storyboard.Completed += storyboard_Completed;
            imgFull.RenderTransform = new ScaleTransform();

            Duration _duration = new Duration(TimeSpan.FromSeconds(0.3));

            aniScaleX = new DoubleAnimation();
            aniScaleX.Duration = _duration;
            // Exponential ease-out with exponent 2 makes the scale change fast at first and slow
            // near its end; the centre animations use the same curve.
            aniScaleX.EasingFunction = new ExponentialEase() { Exponent = 2, EasingMode = EasingMode.EaseOut };
            Storyboard.SetTarget(aniScaleX, imgFull.RenderTransform);
            Storyboard.SetTargetProperty(aniScaleX, new PropertyPath(ScaleTransform.ScaleXProperty));


            aniScaleY = new DoubleAnimation();
            aniScaleY.Duration = _duration;
            aniScaleY.EasingFunction = new ExponentialEase() { Exponent = 2, EasingMode = EasingMode.EaseOut };
            Storyboard.SetTarget(aniScaleY, imgFull.RenderTransform);
            Storyboard.SetTargetProperty(aniScaleY, new PropertyPath(ScaleTransform.ScaleYProperty));

            aniCenterX = new DoubleAnimation();
            aniCenterX.Duration = _duration;
            aniCenterX.EasingFunction = new ExponentialEase() { Exponent = 2, EasingMode = EasingMode.EaseOut };
            Storyboard.SetTarget(aniCenterX, imgFull.RenderTransform);
            Storyboard.SetTargetProperty(aniCenterX, new PropertyPath(ScaleTransform.CenterXProperty));

            aniCenterY = new DoubleAnimation();
            aniCenterY.Duration = _duration;
            aniCenterY.EasingFunction = new ExponentialEase() { Exponent = 2, EasingMode = EasingMode.EaseOut };
            Storyboard.SetTarget(aniCenterY, imgFull.RenderTransform);
            Storyboard.SetTargetProperty(aniCenterY, new PropertyPath(ScaleTransform.CenterYProperty));

            // The opacity animation has no easing function, so it runs linearly.
            aniOpacity = new DoubleAnimation();
            aniOpacity.Duration = _duration;
            Storyboard.SetTarget(aniOpacity, imgFull);
            Storyboard.SetTargetProperty(aniOpacity, new PropertyPath(Grid.OpacityProperty));

            storyboard.Children.Add(aniScaleX);
            storyboard.Children.Add(aniScaleY);
            storyboard.Children.Add(aniCenterX);
            storyboard.Children.Add(aniCenterY);
            storyboard.Children.Add(aniOpacity);
        }

        /// <summary>
        /// Runs when either animation ends; only after a close, when IsFull is false, are the
        /// overlay elements collapsed, so they stay visible while the image shrinks.
        /// </summary>
        void storyboard_Completed(object sender, EventArgs e)
        {
            if (!IsFull)
            {
                ShowFullImage(false);
            }
        }

        /// <summary>
        /// Shows or hides the full-image overlay and sets IsFull to match. In multi shot mode it
        /// also shows the frame indicator and two shade rectangles that darken the part of imgFull
        /// outside the cropped area of the current frame slot.
        /// </summary>
        public void ShowFullImage(bool bShow)
        {
            this.IsFull = bShow;
            if (bShow)
            {
                gridDisable.Visibility = System.Windows.Visibility.Visible;
                imgFull.Visibility = System.Windows.Visibility.Visible;
                rtFull.Visibility = System.Windows.Visibility.Visible;
                txtEffect.Visibility = System.Windows.Visibility.Visible;
                if (Settings.Instance.ShotMode == SHOTMODE.MULTISHOT)
                {
                    imgFrameIndicator.Source = (currentShot as MultiShot).GetFrameIndicator();
                    imgFrameIndicator.Visibility = Visibility.Visible;
                    Rect rect = (currentShot as MultiShot).GetCroppedRectangle();
                    // A cropped width of exactly 360 puts the shades above and below the crop,
                    // otherwise at its left and right. For example, if imgFull were 360 by 600 and
                    // the crop 360 by 450, each shade would be 360 by 75.
                    if (rect.Width == 360)
                    {
                        rtShade1.Width = rect.Width;
                        rtShade1.Height = (imgFull.Height - rect.Height) / 2;
                        rtShade2.Width = rect.Width;
                        rtShade2.Height = (imgFull.Height - rect.Height) / 2;
                    }
                    else {
                        rtShade1.Width = (imgFull.Width - rect.Width) / 2;
                        rtShade1.Height = rect.Height;
                        rtShade2.Width = (imgFull.Width - rect.Width) / 2;
                        rtShade2.Height = rect.Height;
                    }
                    // The left and top margin push rtShade2 into the bottom-right corner of
                    // imgFull. In the example above its top margin would be 600 - 75 = 525.
                    rtShade2.Margin = new Thickness(imgFull.Width - rtShade2.Width, imgFull.Height - rtShade2.Height, 0, 0);
                    rtShade1.Visibility = System.Windows.Visibility.Visible;
                    rtShade2.Visibility = System.Windows.Visibility.Visible;
                }
            }
            else
            {
                gridDisable.Visibility = System.Windows.Visibility.Collapsed;
                imgFull.Visibility = System.Windows.Visibility.Collapsed;
                rtFull.Visibility = System.Windows.Visibility.Collapsed;
                txtEffect.Visibility = System.Windows.Visibility.Collapsed;
                // The multi shot elements are only hidden when the mode is still MULTISHOT at hide
                // time.
                if (Settings.Instance.ShotMode == SHOTMODE.MULTISHOT)
                {
                    imgFrameIndicator.Visibility = Visibility.Collapsed;
                    imgFrameIndicator.Source = null;
                    rtShade1.Visibility = System.Windows.Visibility.Collapsed;
                    rtShade2.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Twelve tiles spread over three pivot pages of four: strEffect holds the display names,
        /// and images, rects, texts and buttons hold each tile's parts.
        /// </summary>
        string[] strEffect = new string[12];
        Canvas[] canvas = new Canvas[3];
        Image[] images = new Image[12];
        Button[] buttons = new Button[12];
        Rectangle[] rects = new Rectangle[12];
        TextBlock[] texts = new TextBlock[12];
        /// <summary>
        /// The order of calls matters: Load fills strEffect before the effect array reads the
        /// names, and CreateAnimation needs imgFull from InitializeComponent.
        /// </summary>
        public CameraControl()
        {
            InitializeComponent();
            // Set before anything else, so the static Instance refers to this control from the
            // start of Load.
            Instance = this;
            Load();
            // Index 3 is a second EffectTwirl built with -10 and takes the twist name. Every other
            // index has its own effect class.
            effects = new EffectBase[]{ 
                new EffectBulge(){EffectName = strEffect[0]},
                new EffectPinch(){EffectName = strEffect[1]},
                new EffectTwirl(){EffectName = strEffect[2]},
                new EffectTwirl(-10){EffectName = strEffect[3]},
                new EffectSqueeze(){EffectName = strEffect[4]},
                new EffectStretch(){EffectName = strEffect[5]},
                new EffectMirror(){EffectName = strEffect[6]},
                new EffectKaleidoscope(){EffectName = strEffect[7]},
                new EffectTunnel(){EffectName = strEffect[8]},
                new EffectThermal(){EffectName = strEffect[9]},
                new EffectFrameType(FRAMETYPE.SPOTLIGHT){EffectName = strEffect[10]},
                new EffectDot(){EffectName = strEffect[11]}};

            // Each layout has a full rectangle of 96 by 160 or 76 by 160, and slots inset by 3
            // with a 2 pixel gap between them. In layout 0, the first slot spans y 3 to 79, the
            // second starts at 81 and ends at 157, and 3 is left below within the 160 height.
            frameInfos = new FrameInfo[]{ 
                new FrameInfo(), 
                new FrameInfo(),
                new FrameInfo(),
                new FrameInfo(),
                new FrameInfo(),
                new FrameInfo(),
                new FrameInfo(),
                new FrameInfo(),
                new FrameInfo(),
                new FrameInfo(),
                new FrameInfo(),
                new FrameInfo()
            };

            frameInfos[0].FullFrameRect = new Rect(0, 0, 96, 160);
            frameInfos[0].AddFrameRect(new Rect(3, 3, 90, 76));
            frameInfos[0].AddFrameRect(new Rect(3, 81, 90, 76));

            frameInfos[1].FullFrameRect = new Rect(0, 0, 96, 160);
            frameInfos[1].AddFrameRect(new Rect(3, 3, 44, 154));
            frameInfos[1].AddFrameRect(new Rect(49, 3, 44, 154));

            frameInfos[2].FullFrameRect = new Rect(0, 0, 76, 160);
            frameInfos[2].AddFrameRect(new Rect(3, 3, 70, 76));
            frameInfos[2].AddFrameRect(new Rect(3, 81, 70, 76));

            frameInfos[3].FullFrameRect = new Rect(0, 0, 76, 160);
            frameInfos[3].AddFrameRect(new Rect(3, 3, 70, 50));
            frameInfos[3].AddFrameRect(new Rect(3, 55, 70, 50));
            frameInfos[3].AddFrameRect(new Rect(3, 107, 70, 50));

            frameInfos[4].FullFrameRect = new Rect(0, 0, 96, 160);
            frameInfos[4].AddFrameRect(new Rect(3, 3, 44, 76));
            frameInfos[4].AddFrameRect(new Rect(49, 3, 44, 76));
            frameInfos[4].AddFrameRect(new Rect(3, 81, 44, 76));
            frameInfos[4].AddFrameRect(new Rect(49, 81, 44, 76));


            frameInfos[5].FullFrameRect = new Rect(0, 0, 76, 160);
            frameInfos[5].AddFrameRect(new Rect(3, 3, 70, 37));
            frameInfos[5].AddFrameRect(new Rect(3, 42, 70, 37));
            frameInfos[5].AddFrameRect(new Rect(3, 81, 70, 37));
            frameInfos[5].AddFrameRect(new Rect(3, 120, 70, 37));


            // Layouts 6 to 8 pair one large 60 by 102 slot with five small ones, placing the large
            // slot in a different corner in each.
            frameInfos[6].FullFrameRect = new Rect(0, 0, 96, 160);
            frameInfos[6].AddFrameRect(new Rect(33, 3, 60, 102));
            frameInfos[6].AddFrameRect(new Rect(3, 3, 28, 50));
            frameInfos[6].AddFrameRect(new Rect(3, 55, 28, 50));
            frameInfos[6].AddFrameRect(new Rect(3, 107, 28, 50));
            frameInfos[6].AddFrameRect(new Rect(33, 107, 30, 50));
            frameInfos[6].AddFrameRect(new Rect(65, 107, 28, 50));

            frameInfos[7].FullFrameRect = new Rect(0, 0, 96, 160);
            frameInfos[7].AddFrameRect(new Rect(3, 55, 60, 102));
            frameInfos[7].AddFrameRect(new Rect(3, 3, 28, 50));
            frameInfos[7].AddFrameRect(new Rect(33, 3, 30, 50));
            frameInfos[7].AddFrameRect(new Rect(65, 3, 28, 50));
            frameInfos[7].AddFrameRect(new Rect(65, 55, 28, 50));
            frameInfos[7].AddFrameRect(new Rect(65, 107, 28, 50));

            frameInfos[8].FullFrameRect = new Rect(0, 0, 96, 160);
            frameInfos[8].AddFrameRect(new Rect(3, 3, 60, 102));
            frameInfos[8].AddFrameRect(new Rect(65, 3, 28, 50));
            frameInfos[8].AddFrameRect(new Rect(65, 55, 28, 50));
            frameInfos[8].AddFrameRect(new Rect(3, 107, 28, 50));
            frameInfos[8].AddFrameRect(new Rect(33, 107, 30, 50));
            frameInfos[8].AddFrameRect(new Rect(65, 107, 28, 50));

            frameInfos[9].FullFrameRect = new Rect(0, 0, 96, 160);
            frameInfos[9].AddFrameRect(new Rect(3, 3, 44, 50));
            frameInfos[9].AddFrameRect(new Rect(49, 3, 44, 50));
            frameInfos[9].AddFrameRect(new Rect(3, 55, 44, 50));
            frameInfos[9].AddFrameRect(new Rect(49, 55, 44, 50));
            frameInfos[9].AddFrameRect(new Rect(3, 107, 44, 50));
            frameInfos[9].AddFrameRect(new Rect(49, 107, 44, 50));

            frameInfos[10].FullFrameRect = new Rect(0, 0, 96, 160);
            frameInfos[10].AddFrameRect(new Rect(3, 3, 28, 76));
            frameInfos[10].AddFrameRect(new Rect(33, 3, 30, 76));
            frameInfos[10].AddFrameRect(new Rect(65, 3, 28, 76));
            frameInfos[10].AddFrameRect(new Rect(3, 81, 28, 76));
            frameInfos[10].AddFrameRect(new Rect(33, 81, 30, 76));
            frameInfos[10].AddFrameRect(new Rect(65, 81, 28, 76));

            frameInfos[11].FullFrameRect = new Rect(0, 0, 96, 160);
            frameInfos[11].AddFrameRect(new Rect(3, 3, 28, 50));
            frameInfos[11].AddFrameRect(new Rect(33, 3, 30, 50));
            frameInfos[11].AddFrameRect(new Rect(65, 3, 28, 50));
            frameInfos[11].AddFrameRect(new Rect(3, 55, 28, 50));
            frameInfos[11].AddFrameRect(new Rect(33, 55, 30, 50));
            frameInfos[11].AddFrameRect(new Rect(65, 55, 28, 50));
            frameInfos[11].AddFrameRect(new Rect(3, 107, 28, 50));
            frameInfos[11].AddFrameRect(new Rect(33, 107, 30, 50));
            frameInfos[11].AddFrameRect(new Rect(65, 107, 28, 50));

            // The same shot type choice is made again in Clear and SetShotMode.
            if (SHOTMODE.SINGLESHOT == Settings.Instance.ShotMode)
            {
                currentShot = new SingleShot();
            }
            else
            {
                currentShot = new MultiShot();
            }
            CreateAnimation();
            // The FPS text is hidden from the start.
            tbFPS.Visibility = Visibility.Collapsed;
        }


        /// <summary>
        /// Sets up capture, the XNA pump timer, the page dots, the effect names and the twelve
        /// tiles. It then scans the saved pictures to seed file numbering.
        /// </summary>
        private void Load()
        {
            captureSource = new CaptureSource();
            captureSource.CaptureImageCompleted += captureSource_CaptureImageCompleted;
            IsPause = false;

            frameworkDispatcherTimer = new System.Windows.Threading.DispatcherTimer();
            
            // 333333 ticks of 100 ns is about 33 ms. The timer only runs between Capture and the
            // capture completion.
            frameworkDispatcherTimer.Interval = TimeSpan.FromTicks(333333);
            frameworkDispatcherTimer.Tick += new EventHandler(frameworkDispatcherTimer_Tick);
            // Pumps the XNA framework once at load, before the timer takes over during captures.
            Microsoft.Xna.Framework.FrameworkDispatcher.Update();

            // One dot per pivot page; the first starts white because page 0 is shown first.
            Ellipse[] ellipses = new Ellipse[]{ new Ellipse(){Width = 8, Height = 8, Fill = new SolidColorBrush(Colors.White)}, 
                new Ellipse(){Width = 8, Height = 8, Fill = new SolidColorBrush(Color.FromArgb(255, 77, 77, 77))}, 
                new Ellipse(){Width = 8, Height = 8, Fill = new SolidColorBrush(Color.FromArgb(255, 77, 77, 77))} };
            strEffect[0] = Resource.WP7_FUNSHOT_EFFECTBULGE;
            strEffect[1] = Resource.WP7_FUNSHOT_EFFECTPINCH;
            strEffect[2] = Resource.WP7_FUNSHOT_EFFECTTWIRL;
            strEffect[3] = Resource.WP7_FUNSHOT_EFFECTTWIST;
            strEffect[4] = Resource.WP7_FUNSHOT_EFFECTSQUEEZE;
            strEffect[5] = Resource.WP7_FUNSHOT_EFFECTSTRETCH;
            strEffect[6] = Resource.WP7_FUNSHOT_EFFECTMIRROR;
            strEffect[7] = Resource.WP7_FUNSHOT_EFFECTKALEIDOSCOPE;
            strEffect[8] = Resource.WP7_FUNSHOT_EFFECTLIGHTTUNNEL;
            strEffect[9] = Resource.WP7_FUNSHOT_EFFECTTHERMALCAMERA;
            strEffect[10] = Resource.WP7_FUNSHOT_EFFECTSPOTLIGHT;
            strEffect[11] = Resource.WP7_FUNSHOT_EFFECTDOT;
            

            for (int i = 0; i < ellipses.Length; i++)
            {
                gridEffectIndicator.Children.Add(ellipses[i]);
                // Dots go into columns 0, 2 and 4, so the odd columns space them apart.
                Grid.SetColumn(ellipses[i], i * 2);
            }

            for (int i = 0; i < canvas.Length; i++)
            {
                // Each page canvas is 370 by 610, which fits two 180-wide tiles with a 10 gap and
                // two 300-high tiles with a 10 gap.
                canvas[i] = new Canvas { Width = 370, Height = 610 };
            }

            // Tile i goes on canvas i / 4, in the right column when i is odd and in the bottom row
            // when i % 4 is 2 or 3. For example, tile 6 sits at left 0, top 310 on canvas 1. The
            // image, border, label and button share the same position.
            for (int i = 0; i < images.Length; i++)
            {
                images[i] = new Image { Width = 180, Height = 300, Stretch = Stretch.Fill };
                images[i].SetValue(Canvas.LeftProperty, (double)(i % 2 == 1 ? 190 : 0));
                images[i].SetValue(Canvas.TopProperty, (double)((i % 4 == 2 || i % 4 == 3) ? 310 : 0));
                canvas[i / 4].Children.Add(images[i]);

                rects[i] = new Rectangle { Width = 180, Height = 300, Stroke = new SolidColorBrush(Color.FromArgb(255, 204, 204, 204)), StrokeThickness = 2 };
                rects[i].SetValue(Canvas.LeftProperty, (double)(i % 2 == 1 ? 190 : 0));
                rects[i].SetValue(Canvas.TopProperty, (double)((i % 4 == 2 || i % 4 == 3) ? 310 : 0));
                canvas[i / 4].Children.Add(rects[i]);

                texts[i] = new TextBlock { Text = strEffect[i], Width = 180, Height = 60, FontFamily = new FontFamily("Segoe WP Semibold"), FontSize = 22,
                Foreground = new SolidColorBrush(Colors.White), TextAlignment = TextAlignment.Left,
                VerticalAlignment = VerticalAlignment.Bottom,
                TextWrapping = TextWrapping.Wrap, CacheMode = new BitmapCache()};
                texts[i].SetValue(Canvas.LeftProperty, (double)(i % 2 == 1 ? 190 : 0));
                // Names shorter than 16 characters sit 35 pixels above the tile's bottom; longer
                // names sit 30 pixels higher still.
                if (texts[i].Text.Length < 16)
                {
                    texts[i].SetValue(Canvas.TopProperty, (double)((i % 4 == 2 || i % 4 == 3) ? 575 : 265));
                }
                else
                {
                    texts[i].SetValue(Canvas.TopProperty, (double)((i % 4 == 2 || i % 4 == 3) ? 545 : 235));
                }
                canvas[i / 4].Children.Add(texts[i]);

                // Each button is invisible (opacity 0) and covers its tile. Its Content carries
                // the tile index as text, which btnImage_Click parses back.
                buttons[i] = new Button { Width = 180, Height = 300, Name = i.ToString(), Content = i.ToString(), Opacity = 0d };
                buttons[i].Click += new RoutedEventHandler(btnImage_Click);
                buttons[i].SetValue(Canvas.LeftProperty, (double)(i % 2 == 1 ? 190 : 0));
                buttons[i].SetValue(Canvas.TopProperty, (double)((i % 4 == 2 || i % 4 == 3) ? 310 : 0));
                canvas[i / 4].Children.Add(buttons[i]);
            }

            // Queued on the dispatcher, so the three pages join the pivot on a later pass of the
            // UI thread rather than during the constructor.
            Dispatcher.BeginInvoke(() =>
            {
                Thickness thickness = new Thickness();
                thickness.Left = 0;
                thickness.Top = -10;
                thickness.Right = 0;
                thickness.Bottom = 0;

                pivotViewer.Items.Add(new PivotItem{Margin = thickness, Content = canvas[0] });
                pivotViewer.Items.Add(new PivotItem { Margin = thickness, Content = canvas[1] });
                pivotViewer.Items.Add(new PivotItem { Margin = thickness, Content = canvas[2] });
            });
            
            this.pivotViewer.ManipulationCompleted += new EventHandler<System.Windows.Input.ManipulationCompletedEventArgs>(pivotViewer_ManipulationCompleted);

            // Counts saved pictures whose names contain FS_ and keeps the largest five-digit
            // number read after the first three characters. Names whose number fails to parse are
            // neither counted nor compared.
            MediaLibrary mediaLibrary = new MediaLibrary();
            PictureCollection pictureCollection = mediaLibrary.SavedPictures;

            int nLast = 0;
            for (int i = 0; i < pictureCollection.Count; i++)
            {
                if (pictureCollection[i].Name.Contains("FS_"))
                {
                    try
                    {
                        if (nLast < int.Parse(pictureCollection[i].Name.Substring(3, 5)))
                            nLast = int.Parse(pictureCollection[i].Name.Substring(3, 5));
                        nShotName++;
                        
                    }
                    catch (FormatException)
                    {
                    }
                }
            }
            // For example, with FS_00007.jpg and FS_00012.jpg saved, ShotCount becomes 2 and
            // nShotName becomes 12, so the next file is FS_00013.jpg.
            Settings.Instance.ShotCount = nShotName;
            nShotName = nLast;
        }
        /// <summary>
        /// Greys the first three children of gridEffectIndicator and whitens the one at the pivot's
        /// selected index. This relies on the dots from Load being those first children.
        /// </summary>
        void RefreshIndicator()
        {
            for (int i = 0; i < 3; i++)
            {
                (gridEffectIndicator.Children[i] as Ellipse).Fill = new SolidColorBrush(Color.FromArgb(255, 77, 77, 77));
            }
            (gridEffectIndicator.Children[pivotViewer.SelectedIndex] as Ellipse).Fill = new SolidColorBrush(Colors.White);
        }

        /// <summary>
        /// Keeps the XNA framework pumped so the shutter sound effect can play while a capture is
        /// pending.
        /// </summary>
        void frameworkDispatcherTimer_Tick(object sender, EventArgs e)
        {
            Microsoft.Xna.Framework.FrameworkDispatcher.Update();
        }

        /// <summary>
        /// Swipes change the pivot page, so the dots are refreshed when a manipulation ends.
        /// </summary>
        void pivotViewer_ManipulationCompleted(object sender, System.Windows.Input.ManipulationCompletedEventArgs e)
        {
            RefreshIndicator();
        }

        /// <summary>
        /// Wraps around: going back from page 0 selects the last page.
        /// </summary>
        private void btnPrevEffects_Click(object sender, RoutedEventArgs e)
        {
            if (pivotViewer.SelectedIndex == 0)
                pivotViewer.SelectedIndex = pivotViewer.Items.Count - 1;
            else
                pivotViewer.SelectedIndex--;
            RefreshIndicator();
        }

        /// <summary>
        /// Increments both the total shot count and the running number. For example, nShotName 12
        /// gives FS_00013.jpg, with the number padded to five digits by the format.
        /// </summary>
        public string MakeFileName()
        {
            Settings.Instance.ShotCount++;
            nShotName += 1;
            return string.Format("FS_{0:00000}.jpg", nShotName);
        }

        /// <summary>
        /// Wraps around: going forward from the last page selects page 0.
        /// </summary>
        private void btnNextEffects_Click(object sender, RoutedEventArgs e)
        {
            if (pivotViewer.SelectedIndex == pivotViewer.Items.Count - 1)
                pivotViewer.SelectedIndex = 0;
            else
                pivotViewer.SelectedIndex++;
            RefreshIndicator();
        }
        public bool IsFull
        {
            get
            {
                return _isFull;
            }
            // ModeChanged fires on every assignment, even when the value is unchanged.
            set
            {
                _isFull = value;
                if (ModeChanged != null)
                {
                    ModeChanged.Invoke(null, EventArgs.Empty);
                }
            }
        }
        private bool isFFCMode;
        private System.Windows.Threading.DispatcherTimer frameworkDispatcherTimer;

        /// <summary>
        /// Set by the constructor to the most recently created control.
        /// </summary>
        public static CameraControl Instance;

        /// <summary>
        /// Restarts capture, optionally switching between the two cameras first. Stop runs first,
        /// so only one sink is ever attached.
        /// </summary>
        public void Run(bool bSwitch)
        {
            if (captureSource != null)
            {
                // Stops the source and lets the sink of an earlier run go.
                Stop();

                if (bSwitch == true)
                {
                    // The camera flag is toggled before the device is chosen, so a switch takes
                    // effect in this same call.
                    IsFFCMode = !IsFFCMode;
                }
                // Device index 1 is used for the front-facing mode and index 0 otherwise; both
                // come from the available device list.
                captureSource.VideoCaptureDevice = IsFFCMode ? CaptureDeviceConfiguration.GetAvailableVideoCaptureDevices()[1] :
                    CaptureDeviceConfiguration.GetAvailableVideoCaptureDevices()[0];

                videoSink = new MyVideoSink(this) { CaptureSource = captureSource };
                // This adds the delegate the CaptureStarted event holds right now, so handlers
                // subscribed to this control later are not included.
                videoSink.CaptureStarted += CaptureStarted;
                // With ReuseBuffer, the sink's sample buffer is reused from frame to frame rather
                // than given anew for each sample.
                videoSink.AllocationMode = SampleAllocationMode.ReuseBuffer;
                // Capture only starts when device access is already allowed or the user grants it
                // now; otherwise the sink is attached but no frames arrive.
                if ((CaptureDeviceConfiguration.AllowedDeviceAccess || CaptureDeviceConfiguration.RequestDeviceAccess()))
                {
                    captureSource.Start();
                }
            }
        }

        /// <summary>
        /// Stops the source if it is running and detaches both the device and the sink. The capture
        /// source itself is kept for the next Run.
        /// </summary>
        public void Stop()
        {
            if (captureSource != null)
            {
                if (captureSource.State == CaptureState.Started)
                    captureSource.Stop();
                captureSource.VideoCaptureDevice = null;
            }
            if (videoSink != null)
            {
                videoSink.CaptureSource = null;
                videoSink.CaptureStarted -= CaptureStarted;
                videoSink = null;
            }
        }

        /// <summary>
        /// Does what Stop does and also sets captureSource to null, so Run becomes a no-op
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            if (captureSource != null)
            {
                if (captureSource.State == CaptureState.Started)
                    captureSource.Stop();
                captureSource.VideoCaptureDevice = null;
                captureSource = null;
            }
            if (videoSink != null)
            {
                videoSink.CaptureSource = null;
                videoSink.CaptureStarted -= CaptureStarted;
                videoSink = null;
            }
        }

        

        /// <summary>
        /// Turns one camera frame into portrait effect output. In grid mode it renders the four
        /// tiles of the current page at 90 by 150; in full mode it renders the current effect into
        /// imgFull at 180 by 300.
        /// </summary>
        public void Process(WriteableBitmap wb)
        {
            if (IsPause)
                return;

            if (!IsFull)
            {
                Image img1 = new Image { Width = 160, Height = 120 };
                img1.Source = wb;
                // Renders the frame through an Image element sized 160 by 120; the indexing below
                // treats wb1 as 160 pixels wide.
                WriteableBitmap wb1 = new WriteableBitmap(img1, new ScaleTransform
                {
                    ScaleX = 1,
                    ScaleY = 1
                });
                WriteableBitmap wb2 = new WriteableBitmap(90, 150);
                if (!IsFFCMode)
                {
                    // Takes rows 15 to 104 and columns 5 to 154 of wb1 and rotates them clockwise
                    // into the 90 by 150 wb2. Source row 15, column 5 lands at x 104 - 15 = 89, y
                    // 0, the top-right corner.
                    for (int i = 15; i < 90 + 15; i++)
                    {
                        for (int j = 5; j < 150 + 5; j++)
                        {
                            wb2.Pixels[(j - 5) * 90 + (104 - i)] = wb1.Pixels[i * 160 + j];
                        }
                    }
                }
                else
                {
                    // The same crop and rotation, but y is 154 - j instead of j - 5, so the front
                    // camera image is also flipped top to bottom.
                    for (int i = 15; i < 90 + 15; i++)
                    {
                        for (int j = 5; j < 150 + 5; j++)
                        {
                            wb2.Pixels[(154 - j) * 90 + (104 - i)] = wb1.Pixels[i * 160 + j];
                        }
                    }
                }
                int pageIndex = pivotViewer.SelectedIndex;
                // Only the visible page's tiles are processed. For example, page 1 updates effects
                // 4 to 7.
                for (int i = 4 * pageIndex; i < 4 * (pageIndex + 1); i++)
                {
                    images[i].Source = GetEffects()[i].Process(wb2);
                }
            }
            else
            {
                Image img1 = new Image { Width = 300, Height = 225 };
                img1.Source = wb;
                WriteableBitmap wb1 = new WriteableBitmap(img1, new ScaleTransform
                {
                    ScaleX = 1,
                    ScaleY = 1
                });
                // Full mode crops rows 22 to 201 of the 300 by 225 render and all 300 columns,
                // then rotates them the same way into 180 by 300.
                WriteableBitmap wb2 = new WriteableBitmap(180, 300);
                if (!IsFFCMode)
                {
                    for (int i = 22; i < 180 + 22; i++)
                    {
                        for (int j = 0; j < 300; j++)
                        {
                            wb2.Pixels[j * 180 + (201 - i)] = wb1.Pixels[i * 300 + j];
                        }
                    }
                }
                else
                {
                    for (int i = 22; i < 180 + 22; i++)
                    {
                        for (int j = 0; j < 300; j++)
                        {
                            wb2.Pixels[(299 - j) * 180 + (201 - i)] = wb1.Pixels[i * 300 + j];
                        }
                    }
                }
                // The full image always shows the current effect, chosen by the last tile tapped.
                imgFull.Source = GetCurrentEffect().Process(wb2);
            }
            // Cleared on both paths, but not when IsPause made the method return early.
            IsProcessing = false;
        }

        /// <summary>
        /// Wraps the captured bitmap with the current effect as a SingleShot and adds it to the
        /// current shot.
        /// </summary>
        public void AddShot(WriteableBitmap wb)
        {
            currentShot.Add(new SingleShot(wb, GetCurrentEffect()));
        }

        /// <summary>
        /// Deletes the current shot and starts a fresh one for the current mode. If the mode is
        /// neither single nor multi shot, currentShot is left null.
        /// </summary>
        public void Clear()
        {
            currentShot.Delete();
            currentShot = null;

            if (SHOTMODE.SINGLESHOT == Settings.Instance.ShotMode)
            {
                currentShot = new SingleShot();
            }
            else if (SHOTMODE.MULTISHOT == Settings.Instance.ShotMode)
            {
                currentShot = new MultiShot();
            }
        }

        public EffectBase[] GetEffects()
        {
            return effects;
        }

        public EffectBase GetCurrentEffect()
        {
            return effects[currentEffectIndex];
        }

        public EffectBase GetEffect(int effectIndex)
        {
            return effects[effectIndex];
        }

        /// <summary>
        /// Stores the index as given; GetCurrentEffect later indexes effects with it.
        /// </summary>
        public void SetEffect(int effectIndex)
        {
            currentEffectIndex = effectIndex;
        }

        /// <summary>
        /// The first effect whose name matches wins; an unknown name leaves the current effect
        /// unchanged.
        /// </summary>
        public void SetEffect(string effectName)
        {
            for (int i = 0; i < effects.Length; i++)
            {
                if (effects[i].EffectName == effectName)
                {
                    currentEffectIndex = i;
                    break;
                }
            }
        }

        /// <summary>
        /// Saves the mode to settings and starts a new empty shot. Unlike Clear, it does not call
        /// Delete on the previous shot.
        /// </summary>
        public void SetShotMode(SHOTMODE shotMode)
        {
            Settings.Instance.ShotMode = shotMode;

            if (SHOTMODE.SINGLESHOT == shotMode)
            {
                currentShot = new SingleShot();
            }
            else if (SHOTMODE.MULTISHOT == shotMode)
            {
                currentShot = new MultiShot();
            }
        }

        public WriteableBitmap GetSavedBitmap()
        {
            return wbSaved;
        }

        /// <summary>
        /// Encodes the bitmap as a JPEG at quality 85 with orientation 0 and stores it in the media
        /// library under the next FS_ number. A null bitmap is ignored and uses up no number.
        /// </summary>
        public void SaveToSavedPictures(WriteableBitmap wb)
        {

            if (wb == null)
                return;
            wbSaved = wb;
            string strFileName = MakeFileName();

            var stream = new System.IO.MemoryStream();
            wb.SaveJpeg(stream, wb.PixelWidth, wb.PixelHeight, 0, 85);

            // SaveJpeg leaves the stream position at its end, so it is rewound before the library
            // reads it.
            stream.Seek(0, System.IO.SeekOrigin.Begin);

            MediaLibrary library = new MediaLibrary();
            library.SavePicture(strFileName, stream);

            stream.Close();
        }


        /// <summary>
        /// Hands the save on to the current shot and returns its result.
        /// </summary>
        public bool Save()
        {
            return currentShot.Save();
        }
        /// <summary>
        /// Starts the XNA pump before the asynchronous capture so the shutter sound can play when
        /// the capture completes.
        /// </summary>
        public void Capture()
        {
            frameworkDispatcherTimer.Start();
            captureSource.CaptureImageAsync();
        }

        /// <summary>
        /// Plays the shutter sound, adds the captured image to the current shot, raises
        /// CaptureCompleted and stops the pump timer.
        /// </summary>
        private void captureSource_CaptureImageCompleted(object sender, CaptureImageCompletedEventArgs e)
        {
            // With no CaptureCompleted subscribers, the result is dropped: no sound, no shot, and
            // the pump timer keeps running.
            if (CaptureCompleted != null)
            {
                Stream stream = Microsoft.Xna.Framework.TitleContainer.OpenStream("Shutter.wav");
                SoundEffect effect = SoundEffect.FromStream(stream);
                stream.Close();
                // One extra pump just before Play, in addition to the timer.
                Microsoft.Xna.Framework.FrameworkDispatcher.Update();
                effect.Play();
                AddShot(e.Result);
                CaptureCompleted.Invoke(sender, e);
                frameworkDispatcherTimer.Stop();
            }
        }

        /// <summary>
        /// Opens the full image from a tile button or closes it when the sender is imgFull or a
        /// shade. The scale animations run between 0.5 and 1 with a fade. The scale centre sits on
        /// the corner that matches the tile's position in the grid.
        /// </summary>
        private void btnImage_Click(object sender, RoutedEventArgs e)
        {
            if (IsPause)
                return;
            // The centre resets to the top-left corner on every tap; the checks below may move it
            // to the right or bottom edge.
            aniCenterX.From = 0.0;
            aniCenterX.To = 0.0;
            aniCenterY.From = 0.0;
            aniCenterY.To = 0.0;

            if (sender == imgFull || sender == rtShade1 || sender == rtShade2)
            {
                aniOpacity.From = 1.0;
                aniOpacity.To = 0.0;
                aniScaleX.From = 1.0;
                aniScaleX.To = 0.5;
                aniScaleY.From = 1.0;
                aniScaleY.To = 0.5;
                rtFull.Visibility = System.Windows.Visibility.Collapsed;
                rtShade1.Visibility = System.Windows.Visibility.Collapsed;
                rtShade2.Visibility = System.Windows.Visibility.Collapsed;
                txtEffect.Visibility = System.Windows.Visibility.Collapsed;

                if (Settings.Instance.ShotMode == SHOTMODE.MULTISHOT)
                {
                    imgFrameIndicator.Visibility = Visibility.Collapsed;
                    imgFrameIndicator.Source = null;
                }
            }
            else
            {
                // The tile index comes from the button's Content text set in Load.
                int nIndex = int.Parse(((sender as Button).Content).ToString());
                txtEffect.Text = effects[nIndex].EffectName;
                SetEffect(nIndex);
                // The tile's latest effect output is shown at once, until Process starts filling
                // imgFull in full mode.
                imgFull.Source = images[nIndex].Source;
                aniOpacity.From = 0.0;
                aniOpacity.To = 1.0;
                aniScaleX.From = 0.5;
                aniScaleX.To = 1.0;
                aniScaleY.From = 0.5;
                aniScaleY.To = 1.0;
            }

            // Uses the same odd-column and bottom-row rule as the tile layout. For example, effect
            // 7 (7 % 2 = 1, 7 % 4 = 3) grows from the bottom-right corner, and effect 0 grows from
            // the top-left corner.
            if (currentEffectIndex % 2 == 1)
            {
                aniCenterX.From = imgFull.Width;
                aniCenterX.To = imgFull.Width;
            }
            if (currentEffectIndex % 4 > 1)
            {
                aniCenterY.From = imgFull.Height;
                aniCenterY.To = imgFull.Height;
            }

            // On close, the overlay stays visible until storyboard_Completed hides it. On open,
            // ShowFullImage makes it visible before the animation starts.
            if (sender == imgFull || sender == rtShade1 || sender == rtShade2)
            {
                storyboard.Begin();
                IsFull = false;
            }
            else
            {
                ShowFullImage(true);
                storyboard.Begin();
                IsFull = true;
            }
        }

        /// <summary>
        /// Changing the frame layout clears the current shot, so a multi shot always starts empty
        /// in its new layout.
        /// </summary>
        public void SetFrame(int frameIndex)
        {
            currentFrameIndex = frameIndex;
            Clear();
        }
        public FrameInfo GetCurrentFrame()
        {
            return frameInfos[currentFrameIndex];
        }

        public int GetCurrentFrameIndex()
        {
            return currentFrameIndex;
        }


        /// <summary>
        /// Returns -1 in single shot mode; otherwise it asks the current MultiShot for its count.
        /// </summary>
        public int GetLastCount()
        {
            if (SHOTMODE.SINGLESHOT == Settings.Instance.ShotMode)
            {
                return -1;
            }
            return (currentShot as MultiShot).GetLastCount();
        }
    }
}
