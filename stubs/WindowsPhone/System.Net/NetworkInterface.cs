// Stand-in for Silverlight's System.Net.NetworkInformation.NetworkInterface: whether the phone has a network.
extern alias dotnet;

namespace System.Net.NetworkInformation
{
    public class NetworkInterface
    {
        static bool isTurnedOff;
        static IWebProxy onlineProxy;

        /// <summary>Whether this machine has a network, unless the host has turned the phone's off.</summary>
        public static bool GetIsNetworkAvailable() =>
            !isTurnedOff && dotnet::System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();

        /// <summary>The host's switch (Host.Network), as the phone's airplane mode. While it is off,
        /// web requests (WebRequest, WebClient) fail without reaching a server: their proxy leads nowhere.</summary>
        internal static void Turn(bool on)
        {
            if (on != isTurnedOff) return;
            isTurnedOff = !on;
            if (on) WebRequest.DefaultWebProxy = onlineProxy;
            else (onlineProxy, WebRequest.DefaultWebProxy) = (WebRequest.DefaultWebProxy, new WebProxy("http://127.0.0.1:0"));
        }
    }
}
