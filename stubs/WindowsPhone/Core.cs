// Stand-in for the phone's Silverlight runtime (System.Windows): dependency properties, elements,
// resources and the Application object. Written from the app's calls; nothing is laid out or drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Resources;
using System.Windows.Threading;

namespace System.Windows.Markup
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream, string contentType) { Stream = stream; ContentType = contentType; }
        public Stream Stream { get; }
        public string ContentType { get; }
    }
}

namespace System.Windows.Interop
{
    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
        public bool EnableRedrawRegions { get; set; }
    }

    public class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
    }
}

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum TextAlignment { Center, Left, Right, Justify }
    public enum TextWrapping { NoWrap, Wrap }

    public struct FontWeight { internal int Weight; }
    public static class FontWeights
    {
        public static FontWeight Bold => new FontWeight { Weight = 700 };
    }

    public struct Thickness
    {
        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public struct Size
    {
        public Size(double width, double height) { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct Rect
    {
        public Rect(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
        public Rect(Point location, Size size) : this(location.X, location.Y, size.Width, size.Height) { }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Left => X;
        public double Top => Y;
        public double Right => X + Width;
        public double Bottom => Y + Height;
    }

    public struct Duration
    {
        public Duration(TimeSpan timeSpan) { TimeSpan = timeSpan; HasTimeSpan = true; }
        public TimeSpan TimeSpan { get; }
        public bool HasTimeSpan { get; }
        public static implicit operator Duration(TimeSpan timeSpan) => new Duration(timeSpan);
    }

    public class PropertyPath
    {
        public PropertyPath(object parameter)
        {
            DependencyProperty = parameter as DependencyProperty;
            Path = DependencyProperty != null ? DependencyProperty.Name : parameter as string;
        }
        /// <summary>
        /// The path parameters are ignored here, so a path such as "(0)" keeps its placeholder,
        /// unlike Silverlight, which resolves it against the parameters.
        /// </summary>
        public PropertyPath(string path, params object[] pathParameters) { Path = path; }
        public string Path { get; }
        internal DependencyProperty DependencyProperty { get; }
    }

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue) { DefaultValue = defaultValue; }
        public object DefaultValue { get; }
    }

    public class DependencyProperty
    {
        public static readonly object UnsetValue = new object();
        internal string Name;
        internal Type PropertyType;
        internal Type OwnerType;
        internal object DefaultValue;

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            object def = typeMetadata != null ? typeMetadata.DefaultValue
                : propertyType.IsValueType ? Activator.CreateInstance(propertyType) : null;
            return new DependencyProperty { Name = name, PropertyType = propertyType, OwnerType = ownerType, DefaultValue = def };
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
            => Register(name, propertyType, ownerType, defaultMetadata);
    }

    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        public Dispatcher Dispatcher => Deployment.Current.Dispatcher;

        public object GetValue(DependencyProperty dp) => values.TryGetValue(dp, out object v) ? v : dp.DefaultValue;

        /// <summary>
        /// The value is stored without a type check and without calling any change callback in this
        /// stub; Silverlight rejects a value of the wrong type with an ArgumentException.
        /// </summary>
        public void SetValue(DependencyProperty dp, object value) { values[dp] = value; }

        public void ClearValue(DependencyProperty dp) { values.Remove(dp); }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; internal set; }
    }

    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

    public class SizeChangedEventArgs : RoutedEventArgs
    {
        public Size NewSize { get; internal set; }
        public Size PreviousSize { get; internal set; }
    }

    public class UIElement : DependencyObject
    {
        public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register("Opacity", typeof(double), typeof(UIElement), new PropertyMetadata(1.0));
        public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility", typeof(Visibility), typeof(UIElement), new PropertyMetadata(Visibility.Visible));

        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
        public Visibility Visibility { get => (Visibility)GetValue(VisibilityProperty); set => SetValue(VisibilityProperty, value); }
        public bool IsHitTestVisible { get; set; } = true;
        public Transform RenderTransform { get; set; }
        public CacheMode CacheMode { get; set; }

        public event EventHandler<GestureEventArgs> Tap;
        public event MouseEventHandler MouseEnter;
        public event MouseEventHandler MouseLeave;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event KeyEventHandler KeyUp;
        public event EventHandler<ManipulationCompletedEventArgs> ManipulationCompleted;

        /// <summary>The element this one sits in: a panel, a content holder or a list.</summary>
        internal UIElement VisualParent;
        internal bool IsLive;

        /// <summary>The elements inside this one, in the order the page shows them.</summary>
        internal virtual IEnumerable<UIElement> LogicalChildren => Enumerable.Empty<UIElement>();

        /// <summary>The children that are on screen when this element is (a pivot shows one page).</summary>
        internal virtual IEnumerable<UIElement> ShownChildren => LogicalChildren;

        internal void Adopt(UIElement child)
        {
            if (child == null) return;
            child.VisualParent = this;
            if (IsLive) child.SetLive(true);
        }

        internal void Release(UIElement child)
        {
            if (child == null) return;
            if (child.VisualParent == this) child.VisualParent = null;
            if (child.IsLive) child.SetLive(false);
        }

        /// <summary>Raises Loaded or Unloaded on this element and all inside it as they enter or leave the shown page.</summary>
        internal void SetLive(bool live)
        {
            if (IsLive == live) return;
            IsLive = live;
            if (live) OnLoaded();
            foreach (UIElement child in LogicalChildren.ToList()) child.SetLive(live);
            if (!live) OnUnloaded();
        }

        internal virtual void OnLoaded() { }
        internal virtual void OnUnloaded() { }

        internal void RaiseTap()
        {
            Tap?.Invoke(this, new GestureEventArgs { OriginalSource = this });
            MouseLeftButtonUp?.Invoke(this, new MouseButtonEventArgs { OriginalSource = this });
        }

        internal void RaiseManipulationCompleted() => ManipulationCompleted?.Invoke(this, new ManipulationCompletedEventArgs { OriginalSource = this });

        internal void RaiseKeyUp(Key key) => KeyUp?.Invoke(this, new KeyEventArgs(key) { OriginalSource = this });
    }

    public class FrameworkElement : UIElement
    {
        private Dictionary<string, object> nameScope;
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public Thickness Margin { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Stretch;
        public VerticalAlignment VerticalAlignment { get; set; } = VerticalAlignment.Stretch;
        public string Name { get; set; }
        public object Tag { get; set; }
        public object DataContext { get; set; }
        public Style Style { get; set; }
        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();
        public DependencyObject Parent => VisualParent;

        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;
        public event SizeChangedEventHandler SizeChanged;

        internal Dictionary<string, object> NameScope { get => nameScope; set => nameScope = value; }

        internal override void OnLoaded() => Loaded?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
        internal override void OnUnloaded() => Unloaded?.Invoke(this, new RoutedEventArgs { OriginalSource = this });

        /// <summary>Finds a named element of the XAML this element came from, or of the one around it.</summary>
        public object FindName(string name)
        {
            for (UIElement e = this; e != null; e = e.VisualParent)
            {
                if (e is FrameworkElement fe && fe.nameScope != null && fe.nameScope.TryGetValue(name, out object found))
                    return found;
            }
            return null;
        }
    }

    public class Setter
    {
        public object Property { get; set; }
        public object Value { get; set; }
    }

    [Markup.ContentProperty("Setters")]
    public class Style
    {
        public Style() { }
        public Style(Type targetType) { TargetType = targetType; }
        public Type TargetType { get; set; }
        public List<Setter> Setters { get; } = new List<Setter>();
    }

    /// <summary>Holds an item template's XAML and builds an element from it for each item.</summary>
    public class DataTemplate
    {
        internal System.Xml.Linq.XElement Xaml;
        internal object Component;

        internal DependencyObject LoadContent(object dataContext)
        {
            var element = (DependencyObject)PhoneStandIn.XamlLoader.CreateFromTemplate(Xaml, Component, dataContext);
            if (element is FrameworkElement fe) fe.DataContext = dataContext;
            return element;
        }
    }

    /// <summary>Keyed resources; a missing key answers null, and the application's dictionary falls
    /// back to the phone's theme resources.</summary>
    public class ResourceDictionary
    {
        private readonly Dictionary<object, object> items = new Dictionary<object, object>();
        internal bool FallsBackToTheme;

        public object this[object key]
        {
            get
            {
                if (items.TryGetValue(key, out object v)) return v;
                if (FallsBackToTheme && key is string s && ThemeResources.TryGet(s, out v)) return v;
                return null;
            }
            set => items[key] = value;
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled) { ExceptionObject = ex; Handled = handled; }
        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public class Deployment : DependencyObject
    {
        private static Deployment current = new Deployment(new Dispatcher());
        private readonly Dispatcher dispatcher;

        internal Deployment(Dispatcher dispatcher) { this.dispatcher = dispatcher; }

        public static Deployment Current { get => current; internal set => current = value; }

        public new Dispatcher Dispatcher => dispatcher;
    }

    public class Application
    {
        private UIElement rootVisual;

        public Application()
        {
            Current = this;
            Resources = new ResourceDictionary { FallsBackToTheme = true };
        }

        public static Application Current { get; private set; }

        public ResourceDictionary Resources { get; set; }
        public Interop.SilverlightHost Host { get; } = new Interop.SilverlightHost();
        public IList ApplicationLifetimeObjects { get; } = new List<object>();

        public UIElement RootVisual
        {
            get => rootVisual;
            // The root can be set again here, and the old root is not unloaded; Silverlight allows
            // RootVisual to be set only once and throws on a second set.
            set { rootVisual = value; if (value != null) value.SetLive(true); }
        }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>Passes an exception that escaped a handler to the app, as the phone does.</summary>
        internal void RaiseUnhandledException(Exception ex)
        {
            var args = new ApplicationUnhandledExceptionEventArgs(ex, false);
            UnhandledException?.Invoke(this, args);
            if (!args.Handled) PhoneStandIn.Phone.ReportUnhandled(ex);
        }

        /// <summary>Builds the component's tree from its XAML in the app assembly.</summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            string path = resourceLocator.OriginalString;
            int at = path.IndexOf(";component/", StringComparison.Ordinal);
            if (at >= 0) path = path.Substring(at + ";component/".Length);
            PhoneStandIn.XamlLoader.LoadComponent(component, path.TrimStart('/'));
        }

        /// <summary>Opens a content file of the app package, or answers null when it has none.</summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            string file = PhoneStandIn.Phone.ContentPath(uriResource.OriginalString);
            return File.Exists(file) ? new StreamResourceInfo(File.OpenRead(file), null) : null;
        }
    }

    public enum MessageBoxResult { None = 0, OK = 1 }

    /// <summary>The host prints the message.</summary>
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            // The message is printed and OK is returned at once. Silverlight instead shows a
            // dialog and blocks the calling code until the user closes it.
            PhoneStandIn.Phone.Print("MessageBox: " + messageBoxText);
            return MessageBoxResult.OK;
        }
    }

    /// <summary>The phone's dark theme resources that the app's XAML and code look up.</summary>
    internal static class ThemeResources
    {
        private static readonly Dictionary<string, object> items = Build();

        internal static bool TryGet(string key, out object value) => items.TryGetValue(key, out value);

        private static Dictionary<string, object> Build()
        {
            var d = new Dictionary<string, object>
            {
                ["PhoneAccentBrush"] = new SolidColorBrush(Color.FromArgb(255, 0x1B, 0xA1, 0xE2)),
                ["PhoneForegroundBrush"] = new SolidColorBrush(Colors.White),
                ["PhoneBackgroundBrush"] = new SolidColorBrush(Colors.Black),
                ["PhoneSubtleBrush"] = new SolidColorBrush(Color.FromArgb(0x99, 255, 255, 255)),
                ["PhoneLightThemeVisibility"] = Visibility.Collapsed,
                ["PhoneDarkThemeVisibility"] = Visibility.Visible,
                ["PhoneFontFamilyNormal"] = new FontFamily("Segoe WP"),
                ["PhoneFontFamilySemiBold"] = new FontFamily("Segoe WP Semibold"),
                ["PhoneFontFamilySemiLight"] = new FontFamily("Segoe WP SemiLight"),
                ["PhoneFontSizeSmall"] = 18.667,
                ["PhoneFontSizeNormal"] = 20.0,
                ["PhoneFontSizeMedium"] = 22.667,
                ["PhoneFontSizeLarge"] = 32.0,
                ["PhoneFontSizeExtraLarge"] = 42.667,
            };
            foreach (string s in new[] { "Normal", "Large", "Small", "Subtle", "Title1", "Title2", "Title3", "ExtraLarge", "Accent", "GroupHeader" })
                d["PhoneText" + s + "Style"] = new Style(typeof(Controls.TextBlock));
            return d;
        }
    }
}
