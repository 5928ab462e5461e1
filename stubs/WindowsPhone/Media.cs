// Stand-in for the phone's media types (System.Windows.Media and .Animation): colours, brushes,
// transforms, and storyboards that set their values and raise Completed after their duration.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Markup;
using System.Windows.Threading;

namespace System.Windows.Media
{
    public enum Stretch { None, Fill, Uniform, UniformToFill }
    public enum PenLineCap { Flat, Square, Round, Triangle }

    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color { A = a, R = r, G = g, B = b };
        internal uint ToArgb() => (uint)((A << 24) | (R << 16) | (G << 8) | B);
    }

    /// <summary>
    /// Only four colours are defined here, so Parse rejects names such as Red or Blue, which
    /// Silverlight's Colors provides.
    /// </summary>
    public static class Colors
    {
        public static Color Black => Color.FromArgb(255, 0, 0, 0);
        public static Color White => Color.FromArgb(255, 255, 255, 255);
        public static Color Gray => Color.FromArgb(255, 128, 128, 128);
        public static Color Transparent => Color.FromArgb(0, 255, 255, 255);

        /// <summary>Reads "#AARRGGBB", "#RRGGBB" or a colour's name.</summary>
        internal static Color Parse(string text)
        {
            text = text.Trim();
            if (text.StartsWith("#"))
            {
                uint v = Convert.ToUInt32(text.Substring(1), 16);
                if (text.Length <= 7) v |= 0xFF000000;
                return Color.FromArgb((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            }
            PropertyInfo p = typeof(Colors).GetProperty(text, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (p == null) throw new FormatException("Unknown colour " + text);
            return (Color)p.GetValue(null);
        }
    }

    public abstract class Brush : DependencyObject { }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush() { }
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
    }

    public class FontFamily
    {
        public FontFamily(string familyName) { Source = familyName; }
        public string Source { get; }
    }

    public abstract class ImageSource : DependencyObject { }

    public class CacheMode : DependencyObject { }
    public class BitmapCache : CacheMode { }

    public abstract class Transform : DependencyObject { }

    public class ScaleTransform : Transform
    {
        public static readonly DependencyProperty ScaleXProperty = DependencyProperty.Register("ScaleX", typeof(double), typeof(ScaleTransform), new PropertyMetadata(1.0));
        public static readonly DependencyProperty ScaleYProperty = DependencyProperty.Register("ScaleY", typeof(double), typeof(ScaleTransform), new PropertyMetadata(1.0));
        public static readonly DependencyProperty CenterXProperty = DependencyProperty.Register("CenterX", typeof(double), typeof(ScaleTransform), null);
        public static readonly DependencyProperty CenterYProperty = DependencyProperty.Register("CenterY", typeof(double), typeof(ScaleTransform), null);

        public double ScaleX { get => (double)GetValue(ScaleXProperty); set => SetValue(ScaleXProperty, value); }
        public double ScaleY { get => (double)GetValue(ScaleYProperty); set => SetValue(ScaleYProperty, value); }
        public double CenterX { get => (double)GetValue(CenterXProperty); set => SetValue(CenterXProperty, value); }
        public double CenterY { get => (double)GetValue(CenterYProperty); set => SetValue(CenterYProperty, value); }
    }

    public class TranslateTransform : Transform
    {
        public static readonly DependencyProperty XProperty = DependencyProperty.Register("X", typeof(double), typeof(TranslateTransform), null);
        public static readonly DependencyProperty YProperty = DependencyProperty.Register("Y", typeof(double), typeof(TranslateTransform), null);

        public double X { get => (double)GetValue(XProperty); set => SetValue(XProperty, value); }
        public double Y { get => (double)GetValue(YProperty); set => SetValue(YProperty, value); }
    }
}

namespace System.Windows.Media.Animation
{
    public enum EasingMode { EaseOut, EaseIn, EaseInOut }

    public interface IEasingFunction { }

    /// <summary>Kept for the animation; the stand-in sets values at their times without easing.</summary>
    public class ExponentialEase : IEasingFunction
    {
        public double Exponent { get; set; } = 2;
        public EasingMode EasingMode { get; set; }
    }

    public struct KeyTime
    {
        public TimeSpan TimeSpan { get; private set; }
        public static KeyTime FromTimeSpan(TimeSpan timeSpan) => new KeyTime { TimeSpan = timeSpan };
        public static implicit operator KeyTime(TimeSpan timeSpan) => FromTimeSpan(timeSpan);
    }

    public abstract class Timeline : DependencyObject
    {
        /// <summary>
        /// When this holds no time span, an animation here lasts no time at all, while Silverlight
        /// runs an animation with an automatic duration for one second.
        /// </summary>
        public Duration Duration { get; set; }
        public event EventHandler Completed;
        internal void RaiseCompleted() => Completed?.Invoke(this, EventArgs.Empty);

        /// <summary>How long the timeline runs.</summary>
        internal virtual TimeSpan Length => Duration.HasTimeSpan ? Duration.TimeSpan : TimeSpan.Zero;

        /// <summary>The values it sets and when: (time, value).</summary>
        internal virtual IEnumerable<(TimeSpan, object)> Steps => Enumerable.Empty<(TimeSpan, object)>();
    }

    public class DoubleAnimation : Timeline
    {
        public double? From { get; set; }
        public double? To { get; set; }
        public IEasingFunction EasingFunction { get; set; }

        /// <summary>
        /// No values are set between the two ends: the target jumps to To when the duration ends.
        /// Without From, nothing is set at the start. Silverlight's DoubleAnimation moves the value
        /// smoothly through the duration.
        /// </summary>
        internal override IEnumerable<(TimeSpan, object)> Steps
        {
            get
            {
                if (From.HasValue) yield return (TimeSpan.Zero, From.Value);
                if (To.HasValue) yield return (Length, To.Value);
            }
        }
    }

    public abstract class ObjectKeyFrame : DependencyObject
    {
        public KeyTime KeyTime { get; set; }
        public object Value { get; set; }
    }

    public class DiscreteObjectKeyFrame : ObjectKeyFrame { }

    [ContentProperty("KeyFrames")]
    public class ObjectAnimationUsingKeyFrames : Timeline
    {
        public List<ObjectKeyFrame> KeyFrames { get; } = new List<ObjectKeyFrame>();

        internal override TimeSpan Length => Duration.HasTimeSpan ? Duration.TimeSpan : KeyFrames.Select(k => k.KeyTime.TimeSpan).DefaultIfEmpty().Max();
        internal override IEnumerable<(TimeSpan, object)> Steps => KeyFrames.Select(k => (k.KeyTime.TimeSpan, k.Value));
    }

    /// <summary>Runs its animations: each sets its values on its target at their times, and Completed
    /// follows after the longest of them.</summary>
    [ContentProperty("Children")]
    public class Storyboard : Timeline
    {
        public static readonly DependencyProperty TargetNameProperty = DependencyProperty.RegisterAttached("TargetName", typeof(string), typeof(Storyboard), null);
        public static readonly DependencyProperty TargetPropertyProperty = DependencyProperty.RegisterAttached("TargetProperty", typeof(PropertyPath), typeof(Storyboard), null);
        private static readonly DependencyProperty TargetProperty = DependencyProperty.RegisterAttached("Target", typeof(DependencyObject), typeof(Storyboard), null);

        private readonly List<DispatcherTimer> pending = new List<DispatcherTimer>();

        /// <summary>The element whose XAML defined this storyboard, for TargetName.</summary>
        internal FrameworkElement NameScopeOwner;

        public List<Timeline> Children { get; } = new List<Timeline>();

        public static void SetTarget(Timeline timeline, DependencyObject target) => timeline.SetValue(TargetProperty, target);
        public static void SetTargetProperty(Timeline element, PropertyPath path) => element.SetValue(TargetPropertyProperty, path);

        internal override TimeSpan Length => Duration.HasTimeSpan ? Duration.TimeSpan : Children.Select(c => c.Length).DefaultIfEmpty().Max();

        public void Begin()
        {
            Stop();
            foreach (Timeline child in Children)
            {
                foreach ((TimeSpan at, object value) in child.Steps)
                {
                    Timeline c = child;
                    if (at == TimeSpan.Zero) Apply(c, value);
                    else pending.Add(DispatcherTimer.Once(at, () => Apply(c, value)));
                }
            }
            pending.Add(DispatcherTimer.Once(Length, () => { pending.Clear(); foreach (Timeline c in Children) c.RaiseCompleted(); RaiseCompleted(); }));
        }

        /// <summary>
        /// Steps that have not yet run are cancelled, but values already set stay in place, whereas
        /// Silverlight's Stop returns the animated properties to their values from before Begin.
        /// </summary>
        public void Stop()
        {
            foreach (DispatcherTimer t in pending) t.Stop();
            pending.Clear();
        }

        private void Apply(Timeline child, object value)
        {
            var target = child.GetValue(TargetProperty) as DependencyObject;
            if (target == null && child.GetValue(TargetNameProperty) is string name) target = NameScopeOwner?.FindName(name) as DependencyObject;
            var path = child.GetValue(TargetPropertyProperty) as PropertyPath;
            // A target or path that cannot be found is skipped quietly here, where Silverlight
            // throws when the storyboard cannot resolve it.
            if (target == null || path == null) return;
            if (path.DependencyProperty != null) { target.SetValue(path.DependencyProperty, value); return; }
            // Only the last name in a path is used, and it is set on the target itself. A path
            // like (UIElement.RenderTransform).(ScaleTransform.ScaleX) therefore looks for ScaleX
            // on the target element, unlike Silverlight, which walks the path to the transform.
            string prop = path.Path.Trim('(', ')');
            prop = prop.Substring(prop.LastIndexOf('.') + 1);
            PropertyInfo p = target.GetType().GetProperty(prop);
            if (p != null) p.SetValue(target, value is string s ? PhoneStandIn.XamlLoader.ConvertValue(s, p.PropertyType) : value);
        }
    }
}
