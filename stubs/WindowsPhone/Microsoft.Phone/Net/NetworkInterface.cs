// Stand-in for Microsoft.Phone.Net.NetworkInformation: the kind of network the phone is on.
namespace Microsoft.Phone.Net.NetworkInformation
{
    public enum NetworkInterfaceType { None = 0, Ethernet = 6, Wireless80211 = 71 }

    public class NetworkInterface
    {
        /// <summary>Wi-Fi while the phone has a network, else None: the phone is not docked to a
        /// computer (Ethernet), which would lock its media library.</summary>
        public static NetworkInterfaceType NetworkInterfaceType =>
            System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable() ? NetworkInterfaceType.Wireless80211 : NetworkInterfaceType.None;
    }
}
