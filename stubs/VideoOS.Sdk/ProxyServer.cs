// Stand-in for the video system's client SDK (outside code): the server types and the
// configuration (plugin licences) that a system information session reports.
using System.Collections.Generic;

namespace VideoOS.Common.Proxy.Server
{
    /// <summary>
    /// Kind of video server, named by the servertype attribute of its system information.
    /// </summary>
    public enum ServerTypes
    {
        Proxy,
        Direct,
        Enterprise
    }

    /// <summary>
    /// The plugin licences of a server: one per pluginconfiguration element of its system
    /// information.
    /// </summary>
    public class ConfigurationInfo
    {
        private readonly List<LicenseInfo> _licenses;

        public ConfigurationInfo(IEnumerable<LicenseInfo> licenses)
        {
            _licenses = new List<LicenseInfo>(licenses);
        }

        public IList<LicenseInfo> Licenses { get { return _licenses.AsReadOnly(); } }
    }

    /// <summary>
    /// One plugin licence; Data is its pluginconfiguration element as an XML document.
    /// </summary>
    public class LicenseInfo
    {
        private readonly string _data;

        public LicenseInfo(string data)
        {
            _data = data;
        }

        public string Data { get { return _data; } }
    }
}
