/*
 * A loading indicator whose caption can be shown or hidden and whose progress bar is added and
 * removed while it runs. BeginAnimation and StopAnimation share the child list of the panel: each
 * call checks how many children the panel holds before changing it. The pair assumes the panel
 * starts with exactly one child from the markup. That count keeps a second BeginAnimation from
 * adding another bar and a second StopAnimation from removing that original child.
 */
namespace FunShot.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    
    public partial class LoadingControl : UserControl
    {
        #region Constructors and Destructors

        public LoadingControl()
        {
            this.InitializeComponent();
        }

        #endregion Constructors and Destructors

        #region Fields

        private Style MyPerformanceStyle;

        private bool _CaptionVisible = true;

        #endregion Fields
        #region Properties

        public bool CaptionVisible
        {
            get
            {
                return this._CaptionVisible;
            }

            // Only tbLabel is switched here, so its visibility matches the stored value only after
            // the setter has run once.
            set
            {
                this._CaptionVisible = value;
                this.tbLabel.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        #endregion Properties
        #region Public Methods

        public void BeginAnimation()
        {
            this.Loading.Visibility = Visibility.Visible;

            //Try find the resource for style "PerformanceProgressBar"
            Style TryFindStyle = (Style)Application.Current.Resources["PerformanceProgressBar"];

            // Fails before any visibility change other than Loading, so a missing style surfaces
            // at the first BeginAnimation call.
            if (TryFindStyle == null)
            {
                throw new InvalidOperationException("The style was not found.");
            }

            ProgressBar MyCreatedPerformanceProgressBar;

            MyCreatedPerformanceProgressBar = new ProgressBar(); 
            MyCreatedPerformanceProgressBar.IsIndeterminate = true;
            MyCreatedPerformanceProgressBar.Style = TryFindStyle;
            // Inserting at index 0 puts the bar ahead of the existing child; with two children
            // already present the newly built bar is simply discarded.
            if (this.panel.Children.Count == 1)
            {
                this.panel.Children.Insert(0, MyCreatedPerformanceProgressBar);
            }
        }

        public void StopAnimation()
        {
            this.Loading.Visibility = Visibility.Collapsed;
            // Removes the bar at index 0 only when BeginAnimation added one.
            if (this.panel.Children.Count == 2)
            {
                this.panel.Children.RemoveAt(0);
            }
        }

        #endregion Public Methods
        #region Methods

        /// <summary>
        /// Looks up the style on the first call and reuses it afterwards; builds an indeterminate
        /// bar with a 25-pixel top margin.
        /// </summary>
        private ProgressBar Create()
        {
            if (MyPerformanceStyle == null)
            {
                MyPerformanceStyle = (Style)Application.Current.Resources["PerformanceProgressBar"];
            }

            return new ProgressBar() { Margin = new Thickness(0, 25, 0, 0), IsIndeterminate = true, Style = MyPerformanceStyle };
        }

        #endregion Methods
    }
}
