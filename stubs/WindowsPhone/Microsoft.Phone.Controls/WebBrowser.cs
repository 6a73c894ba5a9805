// Stand-in for the phone's WebBrowser control (Microsoft.Phone.Controls.WebBrowser) and its event data.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Microsoft.Phone.Controls
{
    /// <summary>
    /// A browser without drawing: Navigate fetches the page (HTTP with the given headers, or a file
    /// of the isolated store for a relative Uri) and its DOM and script run in a BrowserPage.
    /// Events come on the UI thread through the dispatcher; network work is done off it.
    /// Call the members on the UI thread, as on the phone.
    /// </summary>
    public class WebBrowser : Control
    {
        private BrowserPage _page;
        private int _navigation;
        private Uri _source;
        private readonly List<Uri> _history = new List<Uri>();
        private int _historyIndex = -1;

        public event EventHandler<NavigatingEventArgs> Navigating;
        public event EventHandler<NavigationEventArgs> Navigated;
        public event LoadCompletedEventHandler LoadCompleted;
        public event NavigationFailedEventHandler NavigationFailed;
        public event EventHandler<NotifyEventArgs> ScriptNotify;

        /// <summary>Read when a page is opened: without it the page's script does not run and InvokeScript throws.</summary>
        public bool IsScriptEnabled { get; set; }

        /// <summary>The address of the page shown (relative for a page of the isolated store).</summary>
        public Uri Source
        {
            get { return _source; }
            set { Navigate(value); }
        }

        public void Navigate(Uri uri)
        {
            Navigate(uri, null, null);
        }

        public void Navigate(Uri uri, byte[] postData, string additionalHeaders)
        {
            if (uri == null)
                throw new ArgumentNullException("uri");
            if (uri.IsAbsoluteUri && uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
                throw new ArgumentException("The browser cannot open a " + uri.Scheme + ": address.", "uri");
            CheckInVisualTree();
            Start(new BrowserRequest { Uri = uri, Body = postData, Headers = additionalHeaders }, -1);
        }

        /// <summary>
        /// Calls the page's global function scriptName with string arguments and returns its value
        /// as a string (null for undefined or null): ("eval", code) evaluates, ("execScript", code)
        /// runs code. Throws when no page with script is shown or when the script fails.
        /// </summary>
        public object InvokeScript(string scriptName, params string[] args)
        {
            CheckInVisualTree();
            if (_page == null || !_page.IsScripted)
                throw new InvalidOperationException("An unknown error has occurred. Error: 80020006.");
            return _page.Invoke(scriptName, args ?? new string[0]);
        }

        // ---- For the phone program (not members of the phone's control) ----

        /// <summary>The title of the page shown, or null when none is shown.</summary>
        public string DocumentTitle
        {
            get { return _page == null ? null : _page.Document.Title; }
        }

        /// <summary>A tap on the first link whose text is TEXT (else contains it, else whose href is it); false if none.</summary>
        public bool TapLink(string text)
        {
            return _page != null && _page.Tap(_page.FindLink(text));
        }

        /// <summary>A long press on the link with that text: the page gets a contextmenu event; false if none.</summary>
        public bool HoldLink(string text)
        {
            return _page != null && _page.Hold(_page.FindLink(text));
        }

        /// <summary>A long press on the first image whose src is SRC (or ends with it); false if none.</summary>
        public bool HoldImage(string src)
        {
            return _page != null && _page.Hold(_page.FindImage(src));
        }

        // ---- The navigation, driven by Navigate and by the page (links, location, history, Stop) ----

        internal int HistoryLength { get { return _history.Count; } }
        internal int HistoryIndex { get { return _historyIndex; } }

        internal void GoHistory(int delta)
        {
            int target = _historyIndex + delta;
            if (target >= 0 && target < _history.Count)
                Start(new BrowserRequest { Uri = _history[target] }, target);
        }

        /// <summary>document.execCommand('Stop'): the page being loaded is not opened.</summary>
        internal void StopLoading()
        {
            _navigation++;
        }

        /// <summary>A navigation asked by the page: a javascript: or other address runs in or leaves the page.</summary>
        internal void Follow(BrowserRequest request, string javascript)
        {
            if (request.Uri == null || javascript != null || (request.Uri.IsAbsoluteUri && !IsWebScheme(request.Uri)))
            {
                var page = _page;
                Dispatch(() =>
                {
                    if (request.Uri != null && RaiseNavigating(request.Uri))
                        return;
                    if (javascript != null && page == _page)
                        page.RunLink(javascript);
                });
                return;
            }
            request.Referer = _source != null && _source.IsAbsoluteUri ? _source : null;
            Start(request, -1);
        }

        internal void Notify(string value)
        {
            Dispatch(() =>
            {
                var handler = ScriptNotify;
                if (handler != null)
                    handler(this, new NotifyEventArgs(value));
            });
        }

        private void Start(BrowserRequest request, int historyIndex)
        {
            int id = ++_navigation;
            Dispatch(() =>
            {
                if (id != _navigation || RaiseNavigating(request.Uri) || id != _navigation)
                    return;
                if (IsFragmentJump(request))
                {
                    Commit(_page, request.Uri, historyIndex);
                    return;
                }
                BrowserPage.FetchAsync(request).ContinueWith(t => Dispatch(() => Fetched(id, request, historyIndex, t)));
            });
        }

        private void Fetched(int id, BrowserRequest request, int historyIndex, Task<BrowserResponse> fetch)
        {
            if (id != _navigation)
                return;
            if (fetch.IsFaulted)
            {
                Fail(request.Uri, fetch.Exception.InnerException);
                return;
            }
            var response = fetch.Result;
            if (_page != null)
                _page.Unload();
            var page = new BrowserPage(this, IsScriptEnabled);
            page.LoadAsync(response).ContinueWith(t => Dispatch(() =>
            {
                if (id != _navigation || t.IsFaulted)
                {
                    page.Dispose();
                    if (id == _navigation)
                        Fail(request.Uri, t.Exception.InnerException);
                    return;
                }
                page.Attach(t.Result);
                if (_page != null)
                    _page.Dispose();
                _page = page;
                Commit(page, response.Uri, historyIndex);
            }));
        }

        private void Commit(BrowserPage page, Uri uri, int historyIndex)
        {
            _source = uri;
            if (historyIndex >= 0)
            {
                _historyIndex = historyIndex;
            }
            else if (_historyIndex < 0 || _history[_historyIndex] != uri)
            {
                _history.RemoveRange(_historyIndex + 1, _history.Count - _historyIndex - 1);
                _history.Add(uri);
                _historyIndex = _history.Count - 1;
            }
            var navigated = Navigated;
            if (navigated != null)
                navigated(this, new NavigationEventArgs(null, uri));
            Dispatch(() =>
            {
                var loadCompleted = LoadCompleted;
                if (page == _page && uri == _source && loadCompleted != null)
                    loadCompleted(this, new NavigationEventArgs(null, uri));
            });
        }

        private bool RaiseNavigating(Uri uri)
        {
            var e = new NavigatingEventArgs(uri);
            var handler = Navigating;
            if (handler != null)
                handler(this, e);
            return e.Cancel;
        }

        private void Fail(Uri uri, Exception error)
        {
            var handler = NavigationFailed;
            if (handler != null)
                handler(this, new NavigationFailedEventArgs(uri, error));
        }

        /// <summary>Same page, another fragment: no reload.</summary>
        private bool IsFragmentJump(BrowserRequest request)
        {
            return _page != null && request.Body == null && request.Uri.IsAbsoluteUri && request.Uri.Fragment.Length > 0
                && _source != null && _source.IsAbsoluteUri
                && request.Uri.GetLeftPart(UriPartial.Query) == _source.GetLeftPart(UriPartial.Query);
        }

        /// <summary>The phone's control works only while it is in the live visual tree.</summary>
        private void CheckInVisualTree()
        {
            if (!IsLive)
                throw new InvalidOperationException("You cannot call WebBrowser methods until it is in the visual tree.");
        }

        private static bool IsWebScheme(Uri uri)
        {
            return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps;
        }

        private static void Dispatch(Action action)
        {
            Deployment.Current.Dispatcher.BeginInvoke(action);
        }
    }

    public class NavigatingEventArgs : CancelEventArgs
    {
        public NavigatingEventArgs(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; private set; }
    }

    public class NotifyEventArgs : EventArgs
    {
        public NotifyEventArgs(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }
}
