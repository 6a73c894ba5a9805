// Stand-in for the phone browser's engine behind WebBrowser: fetching, and one page's DOM and script in AngleSharp with AngleSharp.Js.
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using AngleSharp;
using AngleSharp.Browser;
using AngleSharp.Browser.Dom;
using AngleSharp.Common;
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using AngleSharp.Io;
using AngleSharp.Js;
using AngleSharp.Scripting;
using Jint.Native;

namespace Microsoft.Phone.Controls
{
    internal sealed class BrowserRequest
    {
        public Uri Uri;
        public byte[] Body;
        public string ContentType;
        public string Headers;
        public Uri Referer;
    }

    internal sealed class BrowserResponse
    {
        public Uri Uri;
        public string Address;
        public byte[] Content;
        public string ContentType;
    }

    /// <summary>
    /// One page: its browsing context, document and script engine. Every task of the page (parsing,
    /// script, timers, events) runs on the UI thread through the dispatcher.
    /// </summary>
    internal sealed class BrowserPage : IDisposable
    {
        /// <summary>
        /// Every request sends this one fixed identity, whatever OS version the phone runs, while
        /// the phone's own browser reports its real version.
        /// </summary>
        private const string PhoneUserAgent = "Mozilla/5.0 (compatible; MSIE 9.0; Windows Phone OS 7.5; Trident/5.0; IEMobile/9.0)";
        private const string IsolatedStoreScheme = "isostore";

        // One client for every browser, as the phone shares its cookies; it follows http_proxy.
        private static readonly HttpClient Http = new HttpClient(new SocketsHttpHandler
        {
            CookieContainer = new CookieContainer(),
            AutomaticDecompression = DecompressionMethods.All,
        });

        // What the phone's browser had and AngleSharp has not: event.srcElement, document.oncontextmenu,
        // a link's target '' when unset, body.onunload as the window's handler, and the global execScript(code).
        private const string BrowserCompat = @"(function () {
    if (!('srcElement' in Event.prototype))
        Object.defineProperty(Event.prototype, 'srcElement', { get: function () { return this.target; }, configurable: true });
    document.addEventListener('contextmenu', function (e) {
        var handler = document.oncontextmenu;
        if (typeof handler === 'function' && handler.call(document, e) === false)
            e.preventDefault();
    });
    var target = Object.getOwnPropertyDescriptor(HTMLAnchorElement.prototype, 'target');
    if (target && target.get)
        Object.defineProperty(HTMLAnchorElement.prototype, 'target', {
            get: function () { var t = target.get.call(this); return t === null || t === undefined ? '' : t; },
            set: target.set,
            configurable: true
        });
    var unload = Object.getOwnPropertyDescriptor(HTMLBodyElement.prototype, 'onunload');
    if (unload && unload.get && document.body && !window.onunload)
        window.onunload = unload.get.call(document.body);
    Object.defineProperty(HTMLBodyElement.prototype, 'onunload', {
        get: function () { return window.onunload; },
        set: function (f) { window.onunload = f; },
        configurable: true
    });
})();
function execScript(code) { (0, eval)(String(code)); return null; }";

        private const string ContextMenuScript = @"(function (element) {
    var e = document.createEvent('MouseEvents');
    e.initMouseEvent('contextmenu', true, true, window, 1, 0, 0, 0, 0, false, false, false, false, 2, null);
    element.dispatchEvent(e);
})";

        private const string TapScript = "(function (element) { element.click(); })";

        private readonly PageLoop _loop = new PageLoop();
        private readonly JsScriptingService _js;
        private readonly IBrowsingContext _context;

        public BrowserPage(WebBrowser browser, bool scripting)
        {
            var config = Configuration.Default
                .With(new PageRequester())
                .WithDefaultLoader(new LoaderOptions { IsResourceLoadingEnabled = true })
                .With(new PageNavigation(browser))
                .With<IHistory>(context => new PageHistory(browser))
                .With(new PageCommands(browser))
                .WithEventLoop(_loop);
            if (scripting)
            {
                _js = new JsScriptingService();
                _js.External["external"] = new PageExternal(browser);
                config = config.With(_js);
            }
            _context = BrowsingContext.New(config);
        }

        public IDocument Document { get; private set; }

        public bool IsScripted
        {
            get { return _js != null; }
        }

        // ---- Fetching (off the UI thread) ----

        public static async Task<BrowserResponse> FetchAsync(BrowserRequest request)
        {
            if (!request.Uri.IsAbsoluteUri)
                return ReadIsolatedStore(request.Uri);

            var message = new HttpRequestMessage(request.Body == null ? System.Net.Http.HttpMethod.Get : System.Net.Http.HttpMethod.Post, request.Uri);
            message.Headers.TryAddWithoutValidation("User-Agent", PhoneUserAgent);
            if (request.Referer != null)
                message.Headers.Referrer = request.Referer;
            if (request.Body != null)
            {
                message.Content = new ByteArrayContent(request.Body);
                message.Content.Headers.TryAddWithoutValidation("Content-Type", request.ContentType ?? "application/x-www-form-urlencoded");
            }
            foreach (var line in (request.Headers ?? "").Split('\n'))
            {
                int colon = line.IndexOf(':');
                if (colon <= 0)
                    continue;
                string name = line.Substring(0, colon).Trim(), value = line.Substring(colon + 1).Trim();
                if (message.Content != null && message.Content.Headers.TryAddWithoutValidation(name, value))
                    continue;
                message.Headers.Remove(name);
                message.Headers.TryAddWithoutValidation(name, value);
            }

            using (var response = await Http.SendAsync(message).ConfigureAwait(false))
            {
                if (!response.IsSuccessStatusCode)
                    throw new HttpRequestException("The server answered " + (int)response.StatusCode + " " + response.ReasonPhrase + ".", null, response.StatusCode);
                var uri = response.RequestMessage.RequestUri;
                return new BrowserResponse
                {
                    Uri = uri,
                    Address = uri.AbsoluteUri,
                    Content = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false),
                    ContentType = response.Content.Headers.ContentType == null ? null : response.Content.Headers.ContentType.ToString(),
                };
            }
        }

        private static BrowserResponse ReadIsolatedStore(Uri uri)
        {
            string path = uri.OriginalString.Split('?', '#')[0].TrimStart('/');
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(path))
                    throw new FileNotFoundException("No file " + path + " in the isolated store.", path);
                using (var stream = store.OpenFile(path, FileMode.Open, FileAccess.Read))
                using (var content = new MemoryStream())
                {
                    stream.CopyTo(content);
                    return new BrowserResponse { Uri = uri, Address = IsolatedStoreScheme + ":/" + path, Content = content.ToArray(), ContentType = "text/html" };
                }
            }
        }

        // ---- The page (on the UI thread) ----

        /// <summary>Parses the page and runs its scripts; the task ends on the UI thread's loop.</summary>
        public Task<IDocument> LoadAsync(BrowserResponse response)
        {
            return _context.OpenAsync(res =>
            {
                res.Content(new MemoryStream(response.Content), true).Address(response.Address);
                if (response.ContentType != null)
                    res.Header("Content-Type", response.ContentType);
            });
        }

        public void Attach(IDocument document)
        {
            Document = document;
            if (IsScripted)
            {
                try { document.ExecuteScript(BrowserCompat); }
                catch (Exception) { } // a page that broke the DOM's prototypes keeps what it has
            }
        }

        public object Invoke(string name, string[] args)
        {
            if (!Regex.IsMatch(name ?? "", @"^[A-Za-z_$][\w$]*$"))
                throw new ArgumentException("Not a script name: " + name, "name");
            string call = "(function (f, a) { var r = f.apply(window, a); return r === undefined || r === null ? null : String(r); })("
                + name + ", " + JsonSerializer.Serialize(args) + ")";
            try
            {
                return Document.ExecuteScript(call);
            }
            catch (Exception e)
            {
                throw new SystemException("An unknown error has occurred. Error: 80020101. " + e.Message, e);
            }
        }

        /// <summary>Runs the code of a javascript: link; its errors stay in the page.</summary>
        public void RunLink(string code)
        {
            if (!IsScripted)
                return;
            try { Document.ExecuteScript(code); }
            catch (Exception) { }
        }

        public IHtmlAnchorElement FindLink(string text)
        {
            string wanted = Normalize(text);
            var links = Document.QuerySelectorAll("a").OfType<IHtmlAnchorElement>().ToList();
            return links.FirstOrDefault(a => Normalize(a.TextContent) == wanted)
                ?? links.FirstOrDefault(a => wanted.Length > 0 && Normalize(a.TextContent).IndexOf(wanted, StringComparison.OrdinalIgnoreCase) >= 0)
                ?? links.FirstOrDefault(a => a.GetAttribute("href") == text || a.Href == text);
        }

        public IHtmlImageElement FindImage(string src)
        {
            var images = Document.QuerySelectorAll("img").OfType<IHtmlImageElement>().ToList();
            return images.FirstOrDefault(i => i.GetAttribute("src") == src || i.Source == src)
                ?? images.FirstOrDefault(i => !string.IsNullOrEmpty(src) && i.Source != null && i.Source.EndsWith(src, StringComparison.Ordinal));
        }

        public bool Tap(IHtmlElement element)
        {
            if (element == null)
                return false;
            if (IsScripted)
                CallWith(TapScript, element);
            else
                element.DoClick();
            return true;
        }

        public bool Hold(IElement element)
        {
            if (element == null)
                return false;
            if (IsScripted)
            {
                CallWith(ContextMenuScript, element);
            }
            else
            {
                var e = Document.CreateEvent("MouseEvent");
                e.Init("contextmenu", true, true);
                element.Dispatch(e);
            }
            return true;
        }

        /// <summary>The page is left: its unload handlers run.</summary>
        public void Unload()
        {
            if (Document == null || Document.DefaultView == null)
                return;
            try { Document.DefaultView.Dispatch(new AngleSharp.Dom.Events.Event("unload")); }
            catch (Exception) { }
        }

        public void Dispose()
        {
            _loop.CancelAll();
            _context.Dispose();
        }

        private void CallWith(string function, IElement element)
        {
            try
            {
                var engine = _js.GetOrCreateJint(Document);
                engine.Invoke((JsValue)Document.ExecuteScript(function), JsValue.FromObject(engine, element));
            }
            catch (Exception) { } // the page's handlers failed, as they may in any browser
        }

        private static string Normalize(string text)
        {
            return Regex.Replace(text ?? "", @"\s+", " ").Trim();
        }

        /// <summary>The page's event loop: the UI thread's dispatcher, until the page is left.</summary>
        private sealed class PageLoop : IEventLoop
        {
            private readonly CancellationTokenSource _closed = new CancellationTokenSource();

            public ICancellable Enqueue(Action<CancellationToken> action, TaskPriority priority)
            {
                var entry = new Entry();
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    if (_closed.IsCancellationRequested || entry.Cancelled)
                        return;
                    entry.IsRunning = true;
                    try { action(_closed.Token); }
                    catch (Exception) { } // a failing page task stays in the page
                    entry.IsRunning = false;
                    entry.IsCompleted = true;
                });
                return entry;
            }

            public void Spin()
            {
            }

            public void CancelAll()
            {
                _closed.Cancel();
            }

            private sealed class Entry : ICancellable
            {
                public bool Cancelled;
                public bool IsRunning { get; set; }
                public bool IsCompleted { get; set; }
                public void Cancel() { Cancelled = true; }
            }
        }

        /// <summary>
        /// The page's scripts, images and frames: fetched off the UI thread, handed back on it, so
        /// that the page's script runs there only.
        /// </summary>
        private sealed class PageRequester : BaseRequester
        {
            public override bool SupportsProtocol(string protocol)
            {
                return protocol == Uri.UriSchemeHttp || protocol == Uri.UriSchemeHttps || protocol == IsolatedStoreScheme;
            }

            protected override async Task<IResponse> PerformRequestAsync(Request request, CancellationToken cancel)
            {
                var done = new TaskCompletionSource<IResponse>();
                try
                {
                    var response = new DefaultResponse { Address = request.Address, Headers = new System.Collections.Generic.Dictionary<string, string>() };
                    if (request.Address.Scheme == IsolatedStoreScheme)
                    {
                        response.Content = new MemoryStream(ReadIsolatedStore(new Uri(request.Address.Path, UriKind.Relative)).Content);
                        response.StatusCode = HttpStatusCode.OK;
                    }
                    else
                    {
                        var message = new HttpRequestMessage(System.Net.Http.HttpMethod.Get, request.Address.Href);
                        message.Headers.TryAddWithoutValidation("User-Agent", PhoneUserAgent);
                        using (var answer = await Http.SendAsync(message, cancel).ConfigureAwait(false))
                        {
                            response.StatusCode = answer.StatusCode;
                            foreach (var header in answer.Content.Headers)
                                response.Headers[header.Key] = string.Join(", ", header.Value);
                            response.Content = new MemoryStream(await answer.Content.ReadAsByteArrayAsync(cancel).ConfigureAwait(false));
                        }
                    }
                    Deployment.Current.Dispatcher.BeginInvoke(() => done.SetResult(response));
                }
                catch (Exception e)
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() => done.SetException(e));
                }
                return await done.Task;
            }
        }

        /// <summary>Links, forms and location changes go to the WebBrowser, which raises Navigating.</summary>
        private sealed class PageNavigation : INavigationHandler
        {
            private readonly WebBrowser _browser;

            public PageNavigation(WebBrowser browser)
            {
                _browser = browser;
            }

            public bool SupportsProtocol(string protocol)
            {
                return true;
            }

            public Task<IDocument> NavigateAsync(DocumentRequest request, CancellationToken cancel)
            {
                string href = request.Target.Href;
                Uri uri;
                if (request.Target.Scheme == IsolatedStoreScheme)
                    uri = new Uri(request.Target.Path.StartsWith("/") ? request.Target.Path : "/" + request.Target.Path, UriKind.Relative);
                else if (!Uri.TryCreate(href, UriKind.Absolute, out uri))
                    uri = null;

                string javascript = null;
                if (request.Target.Scheme == "javascript")
                    javascript = Uri.UnescapeDataString(href.Substring("javascript:".Length));

                byte[] body = null;
                if (request.Method == AngleSharp.Io.HttpMethod.Post && request.Body != null)
                {
                    using (var content = new MemoryStream())
                    {
                        request.Body.CopyTo(content);
                        body = content.ToArray();
                    }
                }
                _browser.Follow(new BrowserRequest { Uri = uri, Body = body, ContentType = request.MimeType }, javascript);
                return Task.FromResult<IDocument>(null);
            }
        }

        private sealed class PageHistory : IHistory
        {
            private readonly WebBrowser _browser;

            public PageHistory(WebBrowser browser)
            {
                _browser = browser;
            }

            public int Length { get { return _browser.HistoryLength; } }
            public int Index { get { return _browser.HistoryIndex; } }
            public IDocument this[int index] { get { return null; } }
            public object State { get { return null; } }
            public void Go(int delta) { _browser.GoHistory(delta); }
            public void Back() { Go(-1); }
            public void Forward() { Go(1); }
            /// <summary>
            /// pushState and replaceState do nothing in this stub, while the phone's Internet
            /// Explorer 9 has no such history methods at all.
            /// </summary>
            public void PushState(object data, string title, string url) { }
            public void ReplaceState(object data, string title, string url) { }
        }

        /// <summary>document.execCommand('Stop') stops the page being loaded.</summary>
        private sealed class PageCommands : ICommandProvider, ICommand
        {
            private readonly WebBrowser _browser;

            public PageCommands(WebBrowser browser)
            {
                _browser = browser;
            }

            public ICommand GetCommand(string name)
            {
                // Only the Stop command is known here, and any other name gives null, while
                // Internet Explorer's execCommand also takes editing commands such as Copy or
                // SelectAll.
                return string.Equals(name, CommandId, StringComparison.OrdinalIgnoreCase) ? this : null;
            }

            public string CommandId { get { return "Stop"; } }
            public bool Execute(IDocument document, bool showUserInterface, string value) { _browser.StopLoading(); return true; }
            public bool IsEnabled(IDocument document) { return true; }
            public bool IsIndeterminate(IDocument document) { return false; }
            public bool IsExecuted(IDocument document) { return false; }
            public bool IsSupported(IDocument document) { return true; }
            public string GetValue(IDocument document) { return null; }
        }

        /// <summary>window.external of the phone's browser: notify(s) raises ScriptNotify.</summary>
        private sealed class PageExternal
        {
            private readonly WebBrowser _browser;

            public PageExternal(WebBrowser browser)
            {
                _browser = browser;
            }

            public void notify(object value)
            {
                _browser.Notify(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
            }
        }
    }
}
