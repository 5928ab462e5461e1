// Stand-in for the phone's shell (Microsoft.Phone.*, System.Windows.Navigation): the frame that
// makes pages from their XAML and keeps them on a back stack, the application bar, the application
// service's lifetime events, tasks and device properties.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Navigation;

namespace System.Windows.Navigation
{
    public enum NavigationMode { New, Back, Forward, Refresh, Reset }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);
    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(object content, Uri uri) { Content = content; Uri = uri; }
        public object Content { get; }
        public Uri Uri { get; }
        public NavigationMode NavigationMode { get; internal set; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        internal NavigationFailedEventArgs(Uri uri, Exception exception) { Uri = uri; Exception = exception; }
        public Uri Uri { get; }
        public Exception Exception { get; }
        public bool Handled { get; set; }
    }

    public class JournalEntry
    {
        internal JournalEntry(Uri source, Microsoft.Phone.Controls.PhoneApplicationPage page) { Source = source; Page = page; }
        public Uri Source { get; }
        internal Microsoft.Phone.Controls.PhoneApplicationPage Page { get; }
    }

    public class NavigationContext
    {
        internal NavigationContext(IDictionary<string, string> query) { QueryString = query; }
        public IDictionary<string, string> QueryString { get; }
    }

    public sealed class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;
        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame) { this.frame = frame; }

        public bool Navigate(Uri source) => frame.Navigate(source);
        public void GoBack() => frame.GoBack();
        public bool CanGoBack => frame.CanGoBack;
        public Uri CurrentSource => frame.CurrentSource;
        public IEnumerable<JournalEntry> BackStack => frame.BackStack;
        public JournalEntry RemoveBackEntry() => frame.RemoveBackEntry();
    }
}

namespace Microsoft.Phone.Controls
{
    public enum SupportedPageOrientation { Portrait = 1, Landscape = 2, PortraitOrLandscape = 3 }
    public enum PageOrientation { None = 0, Portrait = 1, Landscape = 2, PortraitUp = 5, PortraitDown = 9, LandscapeLeft = 18, LandscapeRight = 34 }

    public class PhoneApplicationPage : UserControl
    {
        public SupportedPageOrientation SupportedOrientations { get; set; } = SupportedPageOrientation.Portrait;
        public PageOrientation Orientation { get; set; } = PageOrientation.Portrait;
        public Microsoft.Phone.Shell.IApplicationBar ApplicationBar { get; set; }
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; } = new NavigationContext(new Dictionary<string, string>());

        protected virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected virtual void OnNavigatedFrom(NavigationEventArgs e) { }
        protected virtual void OnBackKeyPress(CancelEventArgs e) { }

        internal void NavigatedTo(NavigationEventArgs e) => OnNavigatedTo(e);
        internal void NavigatedFrom(NavigationEventArgs e) => OnNavigatedFrom(e);
        internal void BackKeyPress(CancelEventArgs e) => OnBackKeyPress(e);
    }

    /// <summary>Makes the page for a URI from the app's XAML of that path and keeps the pages left
    /// behind on a back stack. A navigation happens on the UI loop's next turn, as on the phone.</summary>
    public class PhoneApplicationFrame : ContentControl
    {
        private readonly List<JournalEntry> backStack = new List<JournalEntry>();
        private readonly NavigationService service;
        private bool pending;

        public PhoneApplicationFrame() { service = new NavigationService(this); }

        public event NavigatedEventHandler Navigated;
        public event NavigationFailedEventHandler NavigationFailed;

        public Uri CurrentSource { get; private set; }
        public bool CanGoBack => backStack.Count > 0;
        public IEnumerable<JournalEntry> BackStack => Enumerable.Reverse(backStack).ToList();
        internal PhoneApplicationPage CurrentPage => Content as PhoneApplicationPage;

        public bool Navigate(Uri source)
        {
            Claim();
            Dispatcher.BeginInvoke(() => Show(source, NavigationMode.New));
            return true;
        }

        public void GoBack()
        {
            if (!CanGoBack) throw new InvalidOperationException("There is no entry in the back stack to go back to.");
            Claim();
            Dispatcher.BeginInvoke(() => Show(null, NavigationMode.Back));
        }

        public JournalEntry RemoveBackEntry()
        {
            if (backStack.Count == 0) return null;
            JournalEntry last = backStack[backStack.Count - 1];
            backStack.RemoveAt(backStack.Count - 1);
            return last;
        }

        private void Claim()
        {
            if (pending) throw new InvalidOperationException("Navigation is already in progress.");
            pending = true;
        }

        private void Show(Uri source, NavigationMode mode)
        {
            pending = false;
            PhoneApplicationPage page;
            if (mode == NavigationMode.Back)
            {
                JournalEntry entry = RemoveBackEntry();
                source = entry.Source;
                page = entry.Page;
            }
            else
            {
                try { page = CreatePage(source); }
                catch (Exception ex)
                {
                    var failed = new NavigationFailedEventArgs(source, ex);
                    NavigationFailed?.Invoke(this, failed);
                    if (!failed.Handled) throw;
                    return;
                }
            }
            PhoneApplicationPage old = CurrentPage;
            if (old != null)
            {
                old.NavigatedFrom(new NavigationEventArgs(page, source) { NavigationMode = mode });
                if (mode == NavigationMode.New) backStack.Add(new JournalEntry(CurrentSource, old));
            }
            CurrentSource = source;
            page.NavigationService = service;
            if (mode == NavigationMode.New) page.NavigationContext = new NavigationContext(Query(source));
            Content = page;
            var args = new NavigationEventArgs(page, source) { NavigationMode = mode };
            Navigated?.Invoke(this, args);
            page.NavigatedTo(args);
        }

        /// <summary>The page whose XAML has this path, made through its x:Class.</summary>
        private static PhoneApplicationPage CreatePage(Uri source)
        {
            string path = source.OriginalString.Split('?')[0].TrimStart('/');
            Type type = PhoneStandIn.XamlLoader.ClassOf(Application.Current.GetType().Assembly, path)
                ?? throw new InvalidOperationException("No XAML for " + path);
            return (PhoneApplicationPage)Activator.CreateInstance(type);
        }

        private static Dictionary<string, string> Query(Uri source)
        {
            var query = new Dictionary<string, string>();
            string s = source.OriginalString;
            int q = s.IndexOf('?');
            if (q < 0) return query;
            foreach (string pair in s.Substring(q + 1).Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string key = Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq));
                query[key] = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1));
            }
            return query;
        }

        /// <summary>The back key: the page may cancel; otherwise go back, or answer false to close the app.</summary>
        internal bool BackKey()
        {
            var e = new CancelEventArgs();
            CurrentPage?.BackKeyPress(e);
            if (e.Cancel) return true;
            if (!CanGoBack) return false;
            if (!pending) GoBack();
            return true;
        }

        /// <summary>The app goes to the background (leaving: true) or returns.</summary>
        internal void Obscure(bool leaving)
        {
            PhoneApplicationPage page = CurrentPage;
            if (page == null) return;
            var args = new NavigationEventArgs(leaving ? null : page, leaving ? new Uri("app://external/", UriKind.Absolute) : CurrentSource) { NavigationMode = leaving ? NavigationMode.New : NavigationMode.Back };
            if (leaving) page.NavigatedFrom(args); else page.NavigatedTo(args);
        }
    }

    [ContentProperty("Items")]
    public class Pivot : Selector
    {

        internal override IEnumerable<UIElement> ShownChildren => SelectedItem is UIElement e ? new[] { e } : Enumerable.Empty<UIElement>();

        internal override void OnItemsChanged()
        {
            base.OnItemsChanged();
            if (SelectedIndex < 0 && Items.Count > 0) ResetSelection(0);
        }
    }

    public class PivotItem : ContentControl { }

    public class WrapPanel : Panel { }

    public class NavigatingEventArgs : CancelEventArgs
    {
        internal NavigatingEventArgs(Uri uri) { Uri = uri; }
        public Uri Uri { get; }
    }

    public class NotifyEventArgs : EventArgs
    {
        public string Value { get; internal set; }
    }

    public class WebBrowserNavigationException : Exception
    {
        internal WebBrowserNavigationException(string message) : base(message) { }
    }

    public enum SlideTransitionMode { SlideUpFadeIn, SlideUpFadeOut, SlideDownFadeIn, SlideDownFadeOut, SlideLeftFadeIn, SlideLeftFadeOut, SlideRightFadeIn, SlideRightFadeOut }

    public interface ITransition
    {
        event EventHandler Completed;
        void Begin();
        void Stop();
    }

    /// <summary>The toolkit's slide: its transition completes after its duration.</summary>
    public class SlideTransition
    {
        public SlideTransitionMode Mode { get; set; }

        /// <summary>
        /// The element and Mode are ignored: nothing moves or fades, and Completed simply follows a
        /// fixed 250 ms after Begin, whereas the toolkit's transition animates the element.
        /// </summary>
        public ITransition GetTransition(UIElement element) => new Transition();

        private class Transition : ITransition
        {
            private System.Windows.Threading.DispatcherTimer timer;
            public event EventHandler Completed;
            public void Begin() { Stop(); timer = System.Windows.Threading.DispatcherTimer.Once(TimeSpan.FromMilliseconds(250), () => Completed?.Invoke(this, EventArgs.Empty)); }
            public void Stop() { timer?.Stop(); }
        }
    }
}

namespace Microsoft.Phone.Shell
{
    public interface IApplicationBar
    {
        bool IsVisible { get; set; }
        bool IsMenuEnabled { get; set; }
        double Opacity { get; set; }
        IList Buttons { get; }
        IList MenuItems { get; }
    }

    public interface IApplicationBarMenuItem
    {
        bool IsEnabled { get; set; }
        string Text { get; set; }
        event EventHandler Click;
    }

    [ContentProperty("Buttons")]
    public class ApplicationBar : IApplicationBar
    {
        public bool IsVisible { get; set; } = true;
        public bool IsMenuEnabled { get; set; } = true;
        public double Opacity { get; set; } = 1;
        /// <summary>
        /// Any number of buttons can be added here; the phone's application bar allows at most four
        /// and throws on a fifth.
        /// </summary>
        public IList Buttons { get; } = new List<object>();
        public IList MenuItems { get; } = new List<object>();
    }

    public class ApplicationBarMenuItem : IApplicationBarMenuItem
    {
        public ApplicationBarMenuItem() { }
        public ApplicationBarMenuItem(string text) { Text = text; }
        public bool IsEnabled { get; set; } = true;
        public string Text { get; set; }
        public event EventHandler Click;
        internal void RaiseClick() => Click?.Invoke(this, EventArgs.Empty);
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public ApplicationBarIconButton() { }
        public ApplicationBarIconButton(Uri iconUri) { IconUri = iconUri; }
        public Uri IconUri { get; set; }
    }

    public enum IdleDetectionMode { Enabled, Disabled }

    public class LaunchingEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }
    public class ActivatedEventArgs : EventArgs { }
    public class DeactivatedEventArgs : EventArgs { }

    /// <summary>The app's lifetime events, which the host raises.</summary>
    public class PhoneApplicationService
    {
        public PhoneApplicationService() { Current = this; }
        public static PhoneApplicationService Current { get; private set; }

        public IdleDetectionMode UserIdleDetectionMode { get; set; }

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ClosingEventArgs> Closing;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;

        internal void RaiseLaunching() => Launching?.Invoke(this, new LaunchingEventArgs());
        internal void RaiseClosing() => Closing?.Invoke(this, new ClosingEventArgs());
        internal void RaiseActivated() => Activated?.Invoke(this, new ActivatedEventArgs());
        internal void RaiseDeactivated() => Deactivated?.Invoke(this, new DeactivatedEventArgs());
    }

    public static class SystemTray
    {
        public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.RegisterAttached("IsVisible", typeof(bool), typeof(SystemTray), new PropertyMetadata(true));
    }
}

namespace Microsoft.Phone.Tasks
{
    /// <summary>Opens a page in the phone's browser: the host prints its address; nothing is fetched.</summary>
    public sealed class WebBrowserTask
    {
        public Uri Uri { get; set; }
        public void Show() => PhoneStandIn.Phone.Print("WebBrowserTask: " + Uri);
    }
}

namespace Microsoft.Phone.Info
{
    public static class DeviceExtendedProperties
    {
        private static readonly Dictionary<string, object> values = new Dictionary<string, object>
        {
            ["DeviceName"] = "PhoneStandIn",
        };

        /// <summary>
        /// Only DeviceName is known, and it has a fixed value. Any other name makes the dictionary
        /// throw KeyNotFoundException, while the phone also reports properties such as
        /// DeviceManufacturer.
        /// </summary>
        public static object GetValue(string propertyName) => values[propertyName];
    }
}
