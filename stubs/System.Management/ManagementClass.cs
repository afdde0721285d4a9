// Stand-in for a Windows host: a WMI class (System.Management, which Mono does not implement).
// LantaLia asks Win32_NetworkAdapterConfiguration for the adapters' MAC addresses
// (LicenseCheck.GetMACAddress). That class answers with this machine's network interfaces
// (System.Net.NetworkInformation), loopback and interfaces without a hardware address left out:
// "MACAddress" (also found as "MacAddress") is colon-separated upper-case hex pairs such as
// 02:42:AC:11:00:02, "IPEnabled" is true when the interface is up and has an IP address.
// Every other class has no instances.

using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace System.Management
{
    /// <summary>
    /// A WMI class named by its path ("Win32_NetworkAdapterConfiguration", optionally after a
    /// namespace such as "root\cimv2:"); gives its instances.
    /// </summary>
    public class ManagementClass
    {
        private const string NetworkAdapterConfiguration = "Win32_NetworkAdapterConfiguration";

        private readonly string _className;

        /// <summary>
        /// Creates the class from its path.
        /// </summary>
        public ManagementClass(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            int colon = path.LastIndexOf(':');
            _className = (colon < 0 ? path : path.Substring(colon + 1)).Trim();
        }

        /// <summary>
        /// Gets the instances of the class, read from this machine now.
        /// </summary>
        public ManagementObjectCollection GetInstances()
        {
            List<ManagementObject> instances = new List<ManagementObject>();

            if (string.Equals(_className, NetworkAdapterConfiguration, StringComparison.OrdinalIgnoreCase))
            {
                foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (adapter.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    {
                        continue;
                    }

                    byte[] address = adapter.GetPhysicalAddress().GetAddressBytes();
                    if (address.Length == 0)
                    {
                        continue;
                    }

                    string[] pairs = new string[address.Length];
                    for (int i = 0; i < address.Length; i++)
                    {
                        pairs[i] = address[i].ToString("X2");
                    }

                    bool ipEnabled = adapter.OperationalStatus == OperationalStatus.Up
                        && adapter.GetIPProperties().UnicastAddresses.Count > 0;

                    Dictionary<string, object> properties = new Dictionary<string, object>();
                    properties["MACAddress"] = string.Join(":", pairs);
                    properties["IPEnabled"] = ipEnabled;
                    instances.Add(new ManagementObject(NetworkAdapterConfiguration, properties));
                }
            }

            return new ManagementObjectCollection(instances);
        }
    }
}
