// The phone stand-in's host: it runs the app's UI thread, raises the lifetime events, navigates to
// the manifest's start page and carries out the typed commands (see README) as touches and keys.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using PhoneStandIn;

namespace PhoneHost
{
    /// <summary>A typed command that cannot be carried out.</summary>
    public class CommandException : Exception
    {
        public CommandException(string message) : base(message) { }
    }

    public sealed class Host : IDisposable
    {
        private readonly Action<string> output;
        private readonly List<string> log = new List<string>();
        private Dispatcher dispatcher;
        private Thread uiThread;
        private FunShot.App app;

        public Host(Action<string> output = null) { this.output = output; }

        public bool Closed { get; private set; } = true;

        /// <summary>Exceptions that escaped the app's handlers.</summary>
        public IReadOnlyList<Exception> Errors { get { lock (Phone.Unhandled) return Phone.Unhandled.ToList(); } }

        /// <summary>Everything the phone printed since the start.</summary>
        public IReadOnlyList<string> Log { get { lock (log) return log.ToList(); } }

        private PhoneApplicationFrame Frame => app.RootFrame;
        private PhoneApplicationService Service => app.ApplicationLifetimeObjects.OfType<PhoneApplicationService>().First();

        /// <summary>Loads the app, raises Launching and opens the start page the manifest names.</summary>
        public void Start()
        {
            Phone.Output = Print;
            Phone.ExitRequested -= OnExitRequested;
            Phone.ExitRequested += OnExitRequested;
            dispatcher = new Dispatcher();
            Deployment.Current = new Deployment(dispatcher);
            uiThread = new Thread(dispatcher.Run) { IsBackground = true, Name = "UI" };
            uiThread.Start();
            Closed = false;
            Invoke(() =>
            {
                app = new FunShot.App();
                Service.RaiseLaunching();
                if (Closed) return;
                string manifest = Phone.ContentPath("Properties/WMAppManifest.xml");
                string page = XDocument.Load(manifest).Descendants("DefaultTask").First().Attribute("NavigationPage").Value;
                Frame.Navigate(new Uri("/" + page, UriKind.Relative));
            });
            Settle();
        }

        private void Print(string line)
        {
            lock (log) log.Add(line);
            output?.Invoke(line);
        }

        private void OnExitRequested() => dispatcher.BeginInvoke(Close);

        /// <summary>Carries out one typed command; answers what the phone printed meanwhile.</summary>
        public string Do(string command)
        {
            int from;
            lock (log) from = log.Count;
            string[] words = command.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                if (Closed) throw new CommandException("the app is closed");
                if (words[0] == "wait") Thread.Sleep(int.Parse(words[1]));
                else
                {
                    dispatcher.Invoke(() =>
                    {
                        try { Run(words); }
                        catch (CommandException) { throw; }
                        catch (Exception ex) { app.RaiseUnhandledException(ex); }
                        return 0;
                    });
                    Settle();
                }
            }
            catch (Exception ex) when (ex is CommandException || ex is FormatException || ex is IndexOutOfRangeException || ex is ArgumentException)
            {
                Print("error: " + ex.Message);
            }
            lock (log) return string.Join("\n", log.Skip(from));
        }

        private void Run(string[] w)
        {
            switch (w[0])
            {
                case "show": Show(); break;
                case "tap": Tap(Find(w[1])); break;
                case "type":
                    Control field = Find<Control>(w[1]);
                    string text = w.Length > 2 ? w[2] : "";
                    field.Focus();
                    if (field is PasswordBox pb) pb.Password = text;
                    else if (field is TextBox tb) tb.Text = text;
                    else throw new CommandException(w[1] + " takes no text");
                    break;
                case "key": Find(w[1]).RaiseKeyUp((Key)Enum.Parse(typeof(Key), w[2], true)); break;
                case "check": Find<ToggleButton>(w[1]).IsChecked = true; break;
                case "uncheck": Find<ToggleButton>(w[1]).IsChecked = false; break;
                case "select":
                    var selector = Find<Selector>(w[1]);
                    selector.SelectedIndex = int.Parse(w[2]);
                    selector.RaiseManipulationCompleted();
                    break;
                case "appbar": BarItem(Bar().Buttons, int.Parse(w[1])).RaiseClick(); break;
                case "menu": BarItem(Bar().MenuItems, int.Parse(w[1])).RaiseClick(); break;
                case "shutter": Microsoft.Devices.CameraButtons.PressShutter(); break;
                case "back": if (!Frame.BackKey()) Close(); break;
                case "deactivate": Frame.Obscure(true); Service.RaiseDeactivated(); break;
                case "activate": Service.RaiseActivated(); Frame.Obscure(false); break;
                case "save":
                    var image = Find<Image>(w[1]);
                    var bmp = image.Source as BitmapSource;
                    if (bmp == null || bmp.PixelWidth == 0) throw new CommandException(w[1] + " shows no bitmap");
                    File.WriteAllBytes(w[2], Pictures.EncodePng(bmp));
                    Print("saved " + w[2] + " " + bmp.PixelWidth + "x" + bmp.PixelHeight);
                    break;
                case "quit": Close(); break;
                default: throw new CommandException("unknown command " + w[0]);
            }
        }

        private IApplicationBar Bar()
        {
            IApplicationBar bar = Frame.CurrentPage?.ApplicationBar;
            if (bar == null || !bar.IsVisible) throw new CommandException("the application bar is not shown");
            return bar;
        }

        private static ApplicationBarMenuItem BarItem(System.Collections.IList items, int n)
        {
            if (n < 0 || n >= items.Count) throw new CommandException("the application bar has no item " + n);
            var item = (ApplicationBarMenuItem)items[n];
            if (!item.IsEnabled) throw new CommandException("'" + item.Text + "' is disabled");
            return item;
        }

        private static void Tap(UIElement e)
        {
            if (e is Control c && !c.IsEnabled) throw new CommandException("it is disabled");
            if (e is ButtonBase b) b.RaiseClick(); else e.RaiseTap();
        }

        /// <summary>The shown elements that have a name, a text or a bitmap, in page order.</summary>
        private List<UIElement> Shown()
        {
            var list = new List<UIElement>();
            void Walk(UIElement e)
            {
                if (e.Visibility != Visibility.Visible) return;
                if (Describe(e) != null) list.Add(e);
                foreach (UIElement child in e.ShownChildren) Walk(child);
            }
            if (Frame.CurrentPage != null) Walk(Frame.CurrentPage);
            return list;
        }

        private UIElement Find(string name) => Find<UIElement>(name);

        private T Find<T>(string name) where T : UIElement
        {
            List<UIElement> shown = Shown();
            UIElement found = name.StartsWith("#") && int.TryParse(name.Substring(1), out int n) && n < shown.Count ? shown[n]
                : shown.FirstOrDefault(e => (e as FrameworkElement)?.Name == name);
            if (found == null) throw new CommandException("no shown element " + name);
            return found as T ?? throw new CommandException(name + " is not a " + typeof(T).Name);
        }

        private static string Describe(UIElement e)
        {
            string name = (e as FrameworkElement)?.Name;
            string text = null;
            switch (e)
            {
                case TextBlock tb: text = tb.Text; break;
                case TextBox t: text = t.Text; break;
                case PasswordBox p: text = new string('*', p.Password.Length); break;
                case ToggleButton tg: text = (tg.IsChecked == true ? "[x] " : "[ ] ") + tg.Content; break;
                case ContentControl cc when cc.Content is string s: text = s; break;
                case Image img when img.Source is BitmapSource bs && bs.PixelWidth > 0: text = "bitmap " + bs.PixelWidth + "x" + bs.PixelHeight; break;
                case Image img when img.Source is BitmapImage bi && bi.UriSource != null: text = "picture " + bi.UriSource; break;
                case WebBrowser wb when wb.Html != null: text = Regex.Replace(Regex.Replace(wb.Html, "<[^>]*>", " "), @"\s+", " ").Trim(); break;
                case System.Windows.Shapes.Shape sh when sh.Fill is SolidColorBrush fill: text = "fill " + fill.Color.ToArgb().ToString("X8"); break;
                case Selector sel: text = "item " + sel.SelectedIndex + " of " + sel.ItemList.Count; break;
            }
            if (string.IsNullOrEmpty(name) && string.IsNullOrEmpty(text) && !(e is ButtonBase)) return null;
            string state = (e is Control c && !c.IsEnabled ? " (disabled)" : "") + (Control.Focused == e ? " (focused)" : "");
            return e.GetType().Name + (string.IsNullOrEmpty(name) ? "" : " " + name) + (string.IsNullOrEmpty(text) ? "" : " \"" + text + "\"") + state;
        }

        private void Show()
        {
            Print("page " + Frame.CurrentSource);
            List<UIElement> shown = Shown();
            for (int i = 0; i < shown.Count; i++) Print("#" + i + " " + Describe(shown[i]));
            IApplicationBar bar = Frame.CurrentPage?.ApplicationBar;
            if (bar == null || !bar.IsVisible) return;
            for (int i = 0; i < bar.Buttons.Count; i++) Print("appbar " + i + " " + Item(bar.Buttons[i]));
            for (int i = 0; i < bar.MenuItems.Count; i++) Print("menu " + i + " " + Item(bar.MenuItems[i]));
        }

        private static string Item(object o)
        {
            var item = (ApplicationBarMenuItem)o;
            return "\"" + item.Text + "\"" + (item.IsEnabled ? "" : " (disabled)");
        }

        /// <summary>Closes the app: the page is left, Closing is raised and the UI loop ends.</summary>
        private void Close()
        {
            if (Closed) return;
            Closed = true;
            if (Frame.CurrentPage != null) Frame.Obscure(true);
            Service.RaiseClosing();
            System.Windows.Media.CaptureSource.StopAll();
            dispatcher.Stop();
            Print("closed");
        }

        private void Invoke(Action action) => dispatcher.Invoke(() => { dispatcher.Execute(action); return 0; });

        /// <summary>Lets the UI loop run what the command queued (a navigation, say).</summary>
        private void Settle()
        {
            for (int i = 0; i < 3 && !Closed; i++) dispatcher.Invoke(() => 0);
        }

        public void Dispose()
        {
            if (!Closed) Invoke(Close);
        }
    }
}
