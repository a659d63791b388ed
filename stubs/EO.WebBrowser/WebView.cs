// Stand-in for the EO.WebBrowser web view (a Chromium browser control), which no package registry
// serves: only the members the program calls. LoadUrl really loads the page over HTTP (through the
// system proxy) on another thread, raises BeforeRequestLoad for the page and each resource it asks
// for (img, script, link), loads those too, then raises LoadCompleted. No script runs.
using System;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace EO.WebBrowser
{
    public class Request
    {
        public Request(string url)
        {
            Url = url;
        }

        public string Url { get; private set; }
    }

    public class BeforeRequestLoadEventArgs : EventArgs
    {
        public BeforeRequestLoadEventArgs(Request request)
        {
            Request = request;
        }

        public Request Request { get; private set; }
    }

    public class LoadCompletedEventArgs : EventArgs
    {
    }

    public class WebView : IDisposable
    {
        private volatile bool closed;

        public event EventHandler<BeforeRequestLoadEventArgs> BeforeRequestLoad;

        public event EventHandler<LoadCompletedEventArgs> LoadCompleted;

        public void LoadUrl(string url)
        {
            new Thread(() => Load(url)) { IsBackground = true }.Start();
        }

        private void Load(string url)
        {
            try
            {
                LoadPage(url);
            }
            catch (WebException e)
            {
                Console.WriteLine("{0}: {1}", url, e.Message);
            }
        }

        private void LoadPage(string url)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                BeforeRequestLoad?.Invoke(this, new BeforeRequestLoadEventArgs(new Request(url)));
                string html = client.DownloadString(url);
                var page = new Uri(url);
                foreach (Match m in Regex.Matches(html, @"<(?:img|script)[^>]*?\ssrc=""([^""]+)""|<link[^>]*?\shref=""([^""]+)""", RegexOptions.IgnoreCase))
                {
                    if (closed)
                    {
                        return;
                    }
                    string resource = new Uri(page, WebUtility.HtmlDecode(m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value)).AbsoluteUri;
                    BeforeRequestLoad?.Invoke(this, new BeforeRequestLoadEventArgs(new Request(resource)));
                    try
                    {
                        client.DownloadData(resource);
                    }
                    catch (WebException)
                    {
                    }
                }
                LoadCompleted?.Invoke(this, new LoadCompletedEventArgs());
            }
        }

        /// <summary>
        /// No script engine: the script is not run.
        /// </summary>
        public object EvalScript(string script)
        {
            return null;
        }

        public void Close(bool destroyed)
        {
            closed = true;
        }

        public void Dispose()
        {
            closed = true;
        }
    }
}
