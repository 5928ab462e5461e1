// Stand-in for the phone's WebBrowser control: Navigate fetches the page through the phone's
// network (the proxy included), raising Navigating for it and each redirect, then Navigated or
// NavigationFailed; NavigateToString keeps the page, which the host shows as text.
using System;
using System.Net;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Microsoft.Phone.Controls
{
    public class WebBrowser : Control
    {
        public bool IsScriptEnabled { get; set; }
        public Uri Source { get; private set; }

        /// <summary>The page the browser shows.</summary>
        internal string Html { get; private set; }

        public event EventHandler<NavigatingEventArgs> Navigating;
        public event EventHandler<NavigationEventArgs> Navigated;
        public event NavigationFailedEventHandler NavigationFailed;
        /// <summary>
        /// ScriptNotify is never raised and IsScriptEnabled changes nothing here, because no page
        /// script runs; the phone's control raises ScriptNotify when an enabled script calls
        /// window.external.notify.
        /// </summary>
        public event EventHandler<NotifyEventArgs> ScriptNotify;

        public void NavigateToString(string html)
        {
            Html = html;
            Source = null;
            Navigated?.Invoke(this, new NavigationEventArgs(null, null));
        }

        public async void Navigate(Uri uri)
        {
            using (var handler = new HttpClientHandler { AllowAutoRedirect = false, Proxy = WebRequest.DefaultWebProxy, UseProxy = true })
            using (var client = new HttpClient(handler))
            {
                Uri current = uri;
                for (int hop = 0; hop < 10; hop++)
                {
                    var navigating = new NavigatingEventArgs(current);
                    Navigating?.Invoke(this, navigating);
                    if (navigating.Cancel || current.Scheme != "http" && current.Scheme != "https") return;
                    try
                    {
                        HttpResponseMessage response = await client.GetAsync(current);
                        if ((int)response.StatusCode >= 300 && (int)response.StatusCode < 400 && response.Headers.Location != null)
                        {
                            current = new Uri(current, response.Headers.Location);
                            continue;
                        }
                        response.EnsureSuccessStatusCode();
                        Html = await response.Content.ReadAsStringAsync();
                        Source = current;
                        Navigated?.Invoke(this, new NavigationEventArgs(null, current));
                    }
                    catch (HttpRequestException ex)
                    {
                        NavigationFailed?.Invoke(this, new NavigationFailedEventArgs(current, new WebBrowserNavigationException(ex.Message)));
                    }
                    return;
                }
            }
        }
    }
}
