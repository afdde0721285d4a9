// Stand-in for a Windows host: a WMI query (System.Management, which Mono does not implement).
// LantaLia looks up the process of a service that would not stop (ServiceControl.KillService,
// "SELECT ProcessId FROM Win32_Service WHERE Name='...'"). There are no Windows services or WMI
// data here, so every query gives no instances and nothing is killed.

namespace System.Management
{
    /// <summary>
    /// Runs a WMI query; every query gives an empty result.
    /// </summary>
    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string _queryString;

        /// <summary>
        /// Creates the searcher for a WQL query.
        /// </summary>
        public ManagementObjectSearcher(string queryString)
        {
            _queryString = queryString;
        }

        /// <summary>
        /// Runs the query: no instances.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            if (string.IsNullOrWhiteSpace(_queryString))
            {
                throw new ArgumentException("The query is empty.", "queryString");
            }

            return new ManagementObjectCollection(new ManagementObject[0]);
        }

        /// <summary>
        /// Nothing to release: the searcher holds no connection.
        /// </summary>
        public void Dispose() { }
    }
}
