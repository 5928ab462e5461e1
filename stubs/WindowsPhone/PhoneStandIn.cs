// Stand-in for the phone itself: what the app's calls hand to the host (printed messages, the
// request to close, exceptions that escaped) and where the app package's content files lie.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;

namespace PhoneStandIn
{
    internal static class Phone
    {
        internal static Action<string> Output = Console.WriteLine;
        internal static readonly List<Exception> Unhandled = new List<Exception>();
        internal static event Action ExitRequested;

        internal static void Print(string text) => Output(text);

        internal static void ReportUnhandled(Exception ex)
        {
            lock (Unhandled) Unhandled.Add(ex);
            Print("unhandled exception: " + ex);
        }

        internal static void RequestExit() => ExitRequested?.Invoke();

        /// <summary>The phone's region culture: the one LANG names, en-US otherwise.</summary>
        internal static CultureInfo RegionCulture()
        {
            string name = Environment.GetEnvironmentVariable("LANG")?.Split('.')[0].Replace('_', '-');
            if (string.IsNullOrEmpty(name) || !name.Contains('-')) name = "en-US";
            try { return new CultureInfo(name); }
            catch (CultureNotFoundException) { return new CultureInfo("en-US"); }
        }

        /// <summary>The file of the app package that a content name or relative Uri names.</summary>
        internal static string ContentPath(string name)
        {
            string root = Application.Current != null ? Path.GetDirectoryName(Application.Current.GetType().Assembly.Location) : AppContext.BaseDirectory;
            return Path.Combine(root, name.Split('?')[0].TrimStart('/').Replace('\\', '/'));
        }
    }
}
