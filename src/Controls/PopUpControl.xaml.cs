/*
 * A popup panel whose properties write straight through to named child elements: the title and
 * message text, two buttons, a progress bar and the stpMove panel. Show and Close start the
 * OpenPopUp and ClosePopUp storyboards from the markup and keep an IsShowing flag in step with the
 * last call. Callers set the content, call Show, and subscribe to FirstButtonClick or
 * SecondButtonClick. Each button closes the popup first and then raises its event with the control
 * as sender. SetEventNull clears both events at once.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using FunShot.Resources;

namespace FunShot.Controls
{
    public partial class PopUpControl : UserControl
    {
        #region DependencyProperty
        /// <summary>
        /// Defines the Width Property
        /// </summary>
        public static readonly DependencyProperty PanelWidthProperty = DependencyProperty.RegisterAttached(
            "Width", typeof(double),
            typeof(PopUpControl),
            null);
        #endregion

        #region enum
        public enum PopUpType
        {
            ONEBUTTON,
            TWOBUTTON
        }
        #endregion

        #region member
        /// <summary>
        /// Set only by Show and cleared only by Close. It tracks the last call made, not whether
        /// the storyboard has finished.
        /// </summary>
        private bool isShowing = false;
        private bool isShowProgressBar = false;
        private string _title = null;
        private string _message = null;
        private PopUpType popType;
        private string firstButtonText = string.Empty;
        private string secondButtonText = string.Empty;
        #endregion

        #region Property
        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                txtTitle.Text = value;
            }
        }
        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                txtMessage.Text = value;
            }
        }
        public PopUpType PopType
        {
            get { return popType; }
            // Like the other setters, this touches named elements, so it needs InitializeComponent
            // to have run. With one button, Cancel is collapsed and OK takes the full 440. With
            // two buttons, each gets 200.
            set
            {
                popType = value;
                if (popType == PopUpType.ONEBUTTON)
                {
                    this.btnCANCEL.Visibility = System.Windows.Visibility.Collapsed;
                    this.btnOK.Width = 440;
                }
                else
                {
                    this.btnCANCEL.Visibility = System.Windows.Visibility.Visible;
                    this.btnCANCEL.Width = 200;
                    this.btnOK.Width = 200;
                }
            }
        }
        public bool IsShowing
        {
            get
            {
                return this.isShowing;
            }
        }
        public string FirstButtonText
        {
            get
            {
                return firstButtonText;
            }
            set
            {
                firstButtonText = value;
                btnOK.Content = firstButtonText;
            }
        }
        public string SecondButtonText
        {
            get
            {
                return secondButtonText;
            }
            set
            {
                secondButtonText = value;
                btnCANCEL.Content = secondButtonText;
            }
        }
        /// <summary>
        /// Gets/sets Width
        /// </summary>
        public double PanelWidth
        {
            get { return (double)GetValue(PanelWidthProperty); }
            set
            {
                SetValue(PanelWidthProperty, value);
                // Reads the stored value back rather than using value, so stpMove gets whatever
                // the dependency property actually holds.
                double width = (double)GetValue(PanelWidthProperty);
                stpMove.Width = width;
            }
        }
        public bool IsShowProgressBar
        {
            get { return isShowProgressBar; }
            set
            {
                isShowProgressBar = value;
                // The bar is indeterminate only while it is visible, so its animation is turned
                // off when it is collapsed.
                if (isShowProgressBar)
                {
                    pgbTest.Visibility = Visibility.Visible;
                    pgbTest.IsIndeterminate = true;
                }
                else
                {
                    pgbTest.IsIndeterminate = false;
                    pgbTest.Visibility = Visibility.Collapsed;
                }
            }
        }
        #endregion

        #region Constructor
        public PopUpControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Event
        public event RoutedEventHandler FirstButtonClick;
        public event RoutedEventHandler SecondButtonClick;
        #endregion

        #region Methods
        public void Show()
        {
            OpenPopUp.Begin();
            isShowing = true;
        }
        public void Close()
        {
            ClosePopUp.Begin();
            isShowing = false;
        }
        #endregion

        #region Button Events
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Close runs before the handler, so the handler sees IsShowing as false. It may call
            // Show to open the popup again.
            this.Close();

            // With no subscribers, the click only closes the popup. Handlers get a fresh
            // RoutedEventArgs, not the button's e.
            if (FirstButtonClick != null)
            {
                FirstButtonClick(this, new RoutedEventArgs());
            }
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();

            if (SecondButtonClick != null)
            {
                SecondButtonClick(this, new RoutedEventArgs());
            }
        }
        #endregion
        /// <summary>
        /// Sets each event to null, which removes every subscriber rather than a single one.
        /// </summary>
        public void SetEventNull()
        {
            this.FirstButtonClick = null;
            this.SecondButtonClick = null;
        }
    }
}
