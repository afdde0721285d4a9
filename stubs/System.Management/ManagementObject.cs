// Stand-in for a Windows host: a WMI object (System.Management, which Mono does not implement),
// holding the properties of one instance of a WMI class. LantaLia reads "IPEnabled" and
// "MacAddress" of network adapters (LicenseCheck.GetMACAddress) and "ProcessId" of services
// (ServiceControl.KillService).

using System.Collections.Generic;

namespace System.Management
{
    /// <summary>
    /// One instance of a WMI class: its property values by name. As in WMI, property names
    /// ignore case ("MacAddress" finds "MACAddress").
    /// </summary>
    public class ManagementObject : IDisposable
    {
        private readonly string _className;
        private readonly Dictionary<string, object> _properties;
        private bool _disposed;

        internal ManagementObject(string className, IDictionary<string, object> properties)
        {
            _className = className;
            _properties = new Dictionary<string, object>(properties, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gets the value of a property; throws ArgumentException for a property the class does
        /// not have (WMI answers "Not found").
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(GetType().Name);
                }

                if (propertyName == null)
                {
                    throw new ArgumentNullException("propertyName");
                }

                object value;
                if (!_properties.TryGetValue(propertyName, out value))
                {
                    throw new ArgumentException("Not found: " + _className + " has no property " + propertyName + ".", "propertyName");
                }

                return value;
            }
        }

        /// <summary>
        /// Releases the object; its properties can no longer be read.
        /// </summary>
        public void Dispose()
        {
            _disposed = true;
        }
    }
}
