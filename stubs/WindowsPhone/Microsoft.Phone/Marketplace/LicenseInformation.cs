// Stand-in for Microsoft.Phone.Marketplace.LicenseInformation: the app runs as a trial, unpaid.
namespace Microsoft.Phone.Marketplace
{
    public sealed class LicenseInformation
    {
        public bool IsTrial()
        {
            return true;
        }
    }
}
