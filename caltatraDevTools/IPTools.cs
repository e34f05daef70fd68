using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace caltatra.DevTools
{
    public static class IPTools
    {
        /// <summary>
        /// The IPv4 address of the first network interface that is up (loopback if there is none), null on an error.
        /// </summary>
        public static IPAddress GetLocalAddress()
        {
            try
            {
                foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // Interfaces that are down and loopback interfaces are skipped. Loopback is
                    // returned only when no other interface has an IPv4 address.
                    if (ni.OperationalStatus != OperationalStatus.Up || ni.NetworkInterfaceType == NetworkInterfaceType.Loopback) { continue; }

                    UnicastIPAddressInformation addr = ni.GetIPProperties().UnicastAddresses.FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
                    if (addr != null) { return addr.Address; }
                }
                return IPAddress.Loopback;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// An IPv4 address given as text, or the first IPv4 address of a host name; null when it can't be resolved.
        /// </summary>
        public static IPAddress GetRemoteIPAddress(string _hostOrAddress)
        {
            // Text that parses as an address, IPv6 included, is returned without a DNS lookup.
            // Only host names are filtered to IPv4.
            if (IPAddress.TryParse(_hostOrAddress, out IPAddress address)) { return address; }
            try
            {
                // FirstOrDefault gives null when the name resolves to IPv6 addresses only.
                return Dns.GetHostAddresses(_hostOrAddress).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
            }
            catch
            {
                return null;
            }
        }
    }
}
