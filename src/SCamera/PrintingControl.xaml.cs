/*
 * Plays a printing effect over a supplied image. Run starts a 100 ms delay. After it, the control
 * becomes visible, slides gridPrinting down from -500 to 0 over 1.2 s and plays a sound. When the
 * slide finishes, AnimationCompleted is raised and the control collapses 300 ms later. From Run
 * until it collapses, a separate timer calls FrameworkDispatcher.Update, which XNA sound playback
 * needs outside an XNA game loop. SetImage is meant to be called before Run.
 */
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace FunShot.SCamera
{
    public partial class PrintingControl : UserControl
    {
        #region private속성
        private Storyboard storyboard;
        private DispatcherTimer timer;
        private DispatcherTimer timerDelay;

        private DispatcherTimer frameworkDispatcherTimer;
        #endregion

        public event EventHandler AnimationCompleted;

        #region Init
        public PrintingControl()
        {
            InitializeComponent();
            // Targets gridPrinting, so it must follow InitializeComponent.
            CreateAnimation();

            timer = new DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 0, 0, 300);
            timer.Tick += new EventHandler(timer_Tick);

            timerDelay = new DispatcherTimer();
            timerDelay.Interval = new TimeSpan(0, 0, 0, 0, 100);
            timerDelay.Tick += new EventHandler(timerDelay_Tick);

            frameworkDispatcherTimer = new DispatcherTimer();

            // TimeSpan.FromTicks(), TimeSpan(0, 0, 0, 0, 33) 등의 시간은 FrameworkDispatcher.Update() 호출 지연이 발생함
            // 약 0.03초 수준 딜레이
            // 반드시 TimeSpan.FromTicks(333333) 값 딱 필요함.
            frameworkDispatcherTimer.Interval = TimeSpan.FromTicks(333333);  

            frameworkDispatcherTimer.Tick += new EventHandler(frameworkDispatcherTimer_Tick);

            // Pumps the XNA framework once before any sound is created.
            FrameworkDispatcher.Update();
        }

        // Frame 애니메이션 만들기
        private void CreateAnimation()
        {
            // Frame 애니메이션
            storyboard = new Storyboard();
            storyboard.Completed += new EventHandler(storyboard_Completed);

            // The animation targets this transform's Y. It is built once and reused by every
            // Begin.
            gridPrinting.RenderTransform = new TranslateTransform();

            // 위에서 아래
            DoubleAnimation wipeUp = new DoubleAnimation();
            wipeUp.From = -500;
            wipeUp.To = 0;
            wipeUp.Duration = new Duration(TimeSpan.FromSeconds(1.2));

            Storyboard.SetTarget(wipeUp, gridPrinting.RenderTransform);
            Storyboard.SetTargetProperty(wipeUp, new PropertyPath(TranslateTransform.YProperty));

            storyboard.Children.Add(wipeUp);
        }
        #endregion

        private void storyboard_Completed(object sender, EventArgs e)
        {
            // The hide timer starts first, so handlers of AnimationCompleted run while the image
            // is still visible.
            timer.Start();

            if (AnimationCompleted != null)
                AnimationCompleted(sender, e);
        }

        #region 타이머 Tick 메서드
        private void frameworkDispatcherTimer_Tick(object sender, EventArgs e)
        {
            FrameworkDispatcher.Update();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // Stopped on its first tick so that it acts as a one-shot delay.
            timer.Stop();
            // 인쇄 이미지 화면 숨기기
            Visibility = Visibility.Collapsed;

            // Ends the update pumping, so each Run has to start it again.
            frameworkDispatcherTimer.Stop();
        }

        private void timerDelay_Tick(object sender, EventArgs e)
        {
            timerDelay.Stop();

            // Restores visibility after a previous run collapsed the control.
            if (Visibility == Visibility.Collapsed)
            {
                Visibility = Visibility.Visible;
            }
            storyboard.Begin();

            // 효과음
            System.IO.Stream sound = TitleContainer.OpenStream("FunShot_PostviewEffect.wav");

            // The sound is read from the app package on every run, and the stream is closed once
            // SoundEffect has loaded it.
            SoundEffect effect = SoundEffect.FromStream(sound);
            sound.Close();

            FrameworkDispatcher.Update();
            effect.Play();
        }
        #endregion

        public void SetImage(WriteableBitmap wb)
        {
            imagePrinting.Source = wb;
        }

        public void Run()
        {
            // timerDelay fires once, while the update timer keeps ticking until the control hides.
            timerDelay.Start();
            frameworkDispatcherTimer.Start();
        }
    }
}
