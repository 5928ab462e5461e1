// Stand-in for the phone's controls (System.Windows.Controls, System.Windows.Shapes): they hold
// their properties and raise their events; nothing is measured or drawn on a screen.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }
    public enum ScrollBarVisibility { Disabled, Auto, Hidden, Visible }
    public enum GridUnitType { Auto, Pixel, Star }

    public struct GridLength
    {
        public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }
        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public static GridLength Auto => new GridLength(1, GridUnitType.Auto);
    }

    public class RowDefinition : DependencyObject { public GridLength Height { get; set; } = new GridLength(1, GridUnitType.Star); }
    public class ColumnDefinition : DependencyObject { public GridLength Width { get; set; } = new GridLength(1, GridUnitType.Star); }

    /// <summary>The children of a panel: adding or removing one raises its Loaded or Unloaded when the panel is shown.</summary>
    public class UIElementCollection : Collection<UIElement>
    {
        private readonly UIElement owner;
        internal UIElementCollection(UIElement owner) { this.owner = owner; }

        protected override void InsertItem(int index, UIElement item) { base.InsertItem(index, item); owner.Adopt(item); }
        protected override void SetItem(int index, UIElement item) { owner.Release(this[index]); base.SetItem(index, item); owner.Adopt(item); }
        protected override void RemoveItem(int index) { UIElement old = this[index]; base.RemoveItem(index); owner.Release(old); }
        protected override void ClearItems() { List<UIElement> old = this.ToList(); base.ClearItems(); foreach (UIElement e in old) owner.Release(e); }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public Panel() { Children = new UIElementCollection(this); }
        public UIElementCollection Children { get; }
        public Brush Background { get; set; }
        internal override IEnumerable<UIElement> LogicalChildren => Children;
    }

    public class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty = DependencyProperty.RegisterAttached("Row", typeof(int), typeof(Grid), null);
        public static readonly DependencyProperty ColumnProperty = DependencyProperty.RegisterAttached("Column", typeof(int), typeof(Grid), null);
        public static readonly DependencyProperty RowSpanProperty = DependencyProperty.RegisterAttached("RowSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));
        public static readonly DependencyProperty ColumnSpanProperty = DependencyProperty.RegisterAttached("ColumnSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));

        public List<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();
        public List<ColumnDefinition> ColumnDefinitions { get; } = new List<ColumnDefinition>();

        public static void SetColumn(FrameworkElement element, int value) => element.SetValue(ColumnProperty, value);
    }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = DependencyProperty.RegisterAttached("Left", typeof(double), typeof(Canvas), null);
        public static readonly DependencyProperty TopProperty = DependencyProperty.RegisterAttached("Top", typeof(double), typeof(Canvas), null);

        public static double GetLeft(UIElement element) => (double)element.GetValue(LeftProperty);
        public static double GetTop(UIElement element) => (double)element.GetValue(TopProperty);
    }

    public class StackPanel : Panel { public Orientation Orientation { get; set; } }

    public class Control : FrameworkElement
    {
        public Brush Foreground { get; set; }
        public Brush Background { get; set; }
        public Thickness BorderThickness { get; set; }
        public Thickness Padding { get; set; }
        public double FontSize { get; set; } = 20;
        public FontFamily FontFamily { get; set; }
        public bool IsEnabled { get; set; } = true;

        /// <summary>The control that has the keyboard focus.</summary>
        internal static Control Focused;

        /// <summary>
        /// Focus always succeeds and takes the focus in this stub; in Silverlight, Focus returns
        /// false and leaves the focus where it was when the control is disabled, hidden or not a
        /// tab stop.
        /// </summary>
        public bool Focus() { Focused = this; return true; }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        private object content;
        public object Content
        {
            get => content;
            set { Release(content as UIElement); content = value; Adopt(value as UIElement); }
        }
        internal override IEnumerable<UIElement> LogicalChildren => content is UIElement e ? new[] { e } : Enumerable.Empty<UIElement>();
    }

    [ContentProperty("Content")]
    public class UserControl : Control
    {
        private UIElement content;
        public UIElement Content { get => content; set { Release(content); content = value; Adopt(value); } }
        internal override IEnumerable<UIElement> LogicalChildren => content == null ? Enumerable.Empty<UIElement>() : new[] { content };
    }

    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;
        internal virtual void RaiseClick() => Click?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
    }

    public class Button : ButtonBase { }

    public class HyperlinkButton : ButtonBase { }

    public class ToggleButton : ButtonBase
    {
        private bool? isChecked = false;
        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;

        public bool? IsChecked
        {
            get => isChecked;
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                // Setting IsChecked to null raises Unchecked in this stub, unlike Silverlight,
                // which raises Indeterminate for null.
                if (value == true) Checked?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
                else Unchecked?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
            }
        }

        internal override void RaiseClick() { IsChecked = IsChecked != true; base.RaiseClick(); }
    }

    public class CheckBox : ToggleButton { }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = "";
        public double FontSize { get; set; } = 20;
        public FontFamily FontFamily { get; set; }
        public FontWeight FontWeight { get; set; }
        public Brush Foreground { get; set; }
        public TextAlignment TextAlignment { get; set; }
        public TextWrapping TextWrapping { get; set; }
    }

    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);
    public class TextChangedEventArgs : RoutedEventArgs { }

    public class TextBox : Control
    {
        private string text = "";
        public event TextChangedEventHandler TextChanged;
        public string Text
        {
            get => text;
            set { if (text == value) return; text = value ?? ""; TextChanged?.Invoke(this, new TextChangedEventArgs { OriginalSource = this }); }
        }
        public TextWrapping TextWrapping { get; set; }
    }

    public class PasswordBox : Control
    {
        private string password = "";
        public event RoutedEventHandler PasswordChanged;
        public string Password
        {
            get => password;
            set { if (password == value) return; password = value ?? ""; PasswordChanged?.Invoke(this, new RoutedEventArgs { OriginalSource = this }); }
        }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
        public Stretch Stretch { get; set; } = Stretch.Uniform;
    }

    public class ProgressBar : Control
    {
        public bool IsIndeterminate { get; set; }
    }

    public class ScrollViewer : ContentControl
    {
        public static readonly DependencyProperty VerticalScrollBarVisibilityProperty = DependencyProperty.RegisterAttached("VerticalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(ScrollViewer), new PropertyMetadata(ScrollBarVisibility.Visible));

        public ScrollBarVisibility VerticalScrollBarVisibility
        {
            get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty);
            set => SetValue(VerticalScrollBarVisibilityProperty, value);
        }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems) { RemovedItems = removedItems; AddedItems = addedItems; }
        public IList AddedItems { get; }
        public IList RemovedItems { get; }
    }

    /// <summary>The items of a list: element items sit in the tree like panel children.</summary>
    public class ItemCollection : Collection<object>
    {
        private readonly ItemsControl owner;
        internal ItemCollection(ItemsControl owner) { this.owner = owner; }

        protected override void InsertItem(int index, object item) { base.InsertItem(index, item); owner.Adopt(item as UIElement); owner.OnItemsChanged(); }
        protected override void RemoveItem(int index) { object old = this[index]; base.RemoveItem(index); owner.Release(old as UIElement); owner.OnItemsChanged(); }
        protected override void ClearItems() { List<object> old = this.ToList(); base.ClearItems(); foreach (object o in old) owner.Release(o as UIElement); owner.OnItemsChanged(); }
        protected override void SetItem(int index, object item) { owner.Release(this[index] as UIElement); base.SetItem(index, item); owner.Adopt(item as UIElement); }
    }

    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        private IEnumerable itemsSource;
        private List<UIElement> generated = new List<UIElement>();

        public ItemsControl() { Items = new ItemCollection(this); }

        public ItemCollection Items { get; }
        public DataTemplate ItemTemplate { get; set; }

        /// <summary>Setting the source builds one element a item from the item template.</summary>
        public IEnumerable ItemsSource
        {
            get => itemsSource;
            // The source is read once, when it is set: later adds or removes on an observable
            // collection build no new elements here, unlike Silverlight, which follows
            // INotifyCollectionChanged. Silverlight also refuses an ItemsSource while Items
            // already holds items, and this stub does not check that.
            set
            {
                foreach (UIElement e in generated) Release(e);
                generated = new List<UIElement>();
                itemsSource = value;
                if (value != null)
                {
                    foreach (object item in value)
                    {
                        UIElement e = item as UIElement ?? ItemTemplate?.LoadContent(item) as UIElement ?? new TextBlock { Text = item?.ToString(), DataContext = item };
                        generated.Add(e);
                        Adopt(e);
                    }
                }
                OnItemsChanged();
            }
        }

        /// <summary>The items as the app sees them: the source's when it has one.</summary>
        internal IList ItemList => itemsSource != null ? itemsSource.Cast<object>().ToList() : (IList)Items;

        internal override IEnumerable<UIElement> LogicalChildren => itemsSource != null ? generated : Items.OfType<UIElement>();

        internal virtual void OnItemsChanged() { }
    }

    public class Selector : ItemsControl
    {
        private int selectedIndex = -1;
        public event SelectionChangedEventHandler SelectionChanged;

        public int SelectedIndex
        {
            get => selectedIndex;
            set
            {
                if (value == selectedIndex) return;
                if (value < -1 || value >= ItemList.Count) throw new ArgumentOutOfRangeException(nameof(value));
                object old = SelectedItem;
                selectedIndex = value;
                object added = SelectedItem;
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(old == null ? new object[0] : new[] { old }, added == null ? new object[0] : new[] { added }) { OriginalSource = this });
            }
        }

        public object SelectedItem
        {
            get { IList list = ItemList; return selectedIndex >= 0 && selectedIndex < list.Count ? list[selectedIndex] : null; }
            set => SelectedIndex = ItemList.IndexOf(value);
        }

        internal void ResetSelection(int index) => selectedIndex = index;

        internal override void OnItemsChanged()
        {
            if (selectedIndex >= ItemList.Count) selectedIndex = -1;
        }
    }

    public class ListBox : Selector
    {
        /// <summary>
        /// Any change to the items drops the selection to -1 without raising SelectionChanged in
        /// this stub; in Silverlight a selected item that is still in the list stays selected.
        /// </summary>
        internal override void OnItemsChanged() => ResetSelection(-1);
    }

}

namespace System.Windows.Shapes
{
    public abstract class Shape : FrameworkElement
    {
        public Brush Fill { get; set; }
        public Brush Stroke { get; set; }
        public double StrokeThickness { get; set; } = 1;
        public PenLineCap StrokeStartLineCap { get; set; }
    }

    public class Rectangle : Shape { }

    public class Ellipse : Shape { }
}
