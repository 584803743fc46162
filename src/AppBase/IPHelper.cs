/*
 * Lazily lists the unicast addresses of network interfaces whose status is Up; with ipv4Only set,
 * addresses of other families than InterNetwork are skipped.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace AppBase
{
    public static class IPHelper
    {
        /// <summary>
        /// The unicast addresses of this machine's network interfaces that are up, each with its
        /// interface.
        /// </summary>
        public static IEnumerable<KeyValuePair<IPAddress, NetworkInterface>> getEthernetInterfaces(bool ipv4Only)
        {
            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (networkInterface.OperationalStatus != OperationalStatus.Up)
                {
                    continue;
                }
                // One pair is yielded per address, so an interface with several addresses appears
                // several times.
                foreach (UnicastIPAddressInformation address in networkInterface.GetIPProperties().UnicastAddresses)
                {
                    if (ipv4Only && address.Address.AddressFamily != AddressFamily.InterNetwork)
                    {
                        continue;
                    }
                    yield return new KeyValuePair<IPAddress, NetworkInterface>(address.Address, networkInterface);
                }
            }
        }
    }
}
