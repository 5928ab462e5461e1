// Stand-in for the phone's input types (System.Windows.Input): the host's typed commands raise them.
using System;

namespace System.Windows.Input
{
    public enum Key { None = 0, Back = 1, Tab = 2, Enter = 3, Escape = 8, Space = 9 }

    public class GestureEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public class MouseEventArgs : RoutedEventArgs { }

    public class MouseButtonEventArgs : MouseEventArgs
    {
        public bool Handled { get; set; }
    }

    public class KeyEventArgs : RoutedEventArgs
    {
        public KeyEventArgs(Key key) { Key = key; }
        public Key Key { get; }
        public bool Handled { get; set; }
    }

    public class ManipulationCompletedEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }
}

namespace Samsung.UI.Controls
{
    /// <summary>Stand-in for the maker's image button (Samsung.UI), which cannot be had: a button
    /// that holds its normal and pressed pictures.</summary>
    public class ImageButton : System.Windows.Controls.Button
    {
        public System.Windows.Media.ImageSource NormalImage { get; set; }
        public System.Windows.Media.ImageSource PressedImage { get; set; }
    }
}
