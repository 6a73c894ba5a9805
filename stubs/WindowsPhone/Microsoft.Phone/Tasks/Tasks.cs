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

    public sealed class MarketplaceSearchTask
    {
        public string SearchTerms { get; set; }
        public void Show() => PhoneOutput.Print($"MarketplaceSearchTask: {SearchTerms}");
    }
}
