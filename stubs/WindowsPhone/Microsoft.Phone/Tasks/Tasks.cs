// Stand-in for the phone's launcher tasks (Microsoft.Phone.Tasks): Show prints one line.
using System;

namespace Microsoft.Phone.Tasks
{
    public sealed class EmailComposeTask
    {
        public string To { get; set; }
        public string Cc { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        /// <summary>
        /// Each Show in this file only prints; on the phone it opens a platform screen such as the
        /// mail editor, Marketplace or browser.
        /// </summary>
        public void Show() => PhoneOutput.Print($"EmailComposeTask: to={To} cc={Cc} subject={Subject} body={Body}");
    }

    public sealed class MarketplaceDetailTask
    {
        public string ContentIdentifier { get; set; }
        public void Show() => PhoneOutput.Print($"MarketplaceDetailTask: {ContentIdentifier ?? "this app"}");
    }

    public sealed class MarketplaceReviewTask
    {
        public void Show() => PhoneOutput.Print("MarketplaceReviewTask: this app");
    }

    public sealed class WebBrowserTask
    {
        /// <summary>Windows Phone 7.0's string form of Uri.</summary>
        public string URL { get; set; }
        public Uri Uri { get; set; }
        public void Show() => PhoneOutput.Print($"WebBrowserTask: {Uri?.ToString() ?? URL}");
    }

    public sealed class ShareLinkTask
    {
        public Uri LinkUri { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public void Show() => PhoneOutput.Print($"ShareLinkTask: {LinkUri} title={Title} message={Message}");
    }

    public sealed class MarketplaceSearchTask
    {
        public string SearchTerms { get; set; }
        public void Show() => PhoneOutput.Print($"MarketplaceSearchTask: {SearchTerms}");
    }
}
