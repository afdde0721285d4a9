/*
 * Checks that the selected server's Transact service has a TCP XML provider source that points at
 * this machine on the configured Transact port. InitializeTest finds the Transact plugin's host
 * and port in the system information. For Enterprise servers this comes from the system info XML,
 * and for other servers from the license data. It then builds a BasicHttpBinding client for the
 * Admin service and derives a token by hashing the id that service returns. CheckTransactProvider
 * uses that client and token, so it works only after InitializeTest returns true. DoExecuteTest
 * runs the two steps in that order and releases the client afterwards.
 */
using System;
using System.ServiceModel;
using VideoOS.Transact.Webservice;
using VideoOS.Sdk.SystemInformation;
using System.Collections.Specialized;
using System.Net;
using System.Xml;
using VideoOS.Sdk;
using System.Collections.Generic;
using System.Security.Cryptography;
using VideoOS.Common.Proxy.Server;

namespace LantaLia.Configuration
{
    internal class TestTransactProvider : ConnectionTest
    {
        /// <summary>
        /// Created in InitializeTest and used by CheckTransactProvider; it stays null if creation
        /// fails, which is why DoExecuteTest checks it before closing.
        /// </summary>
        TransactAdminWebServiceClient _webServiceClient;
        string _serviceName = "Admin";
        string _transactPort = "9001";
        /// <summary>
        /// Stays empty until ParseTransactNode finds a connection node; InitializeTest fails while
        /// it is empty, so host and port are only used once both are parsed.
        /// </summary>
        string _transactHost = "";
        /// <summary>
        /// Passed to every Admin service call in CheckTransactProvider; set only after GetId
        /// succeeds.
        /// </summary>
        string _transactToken;

        public override string TestDescription { get { return Properties.Resources.TestTransactionProvider; } }

        public TestTransactProvider(DataStorage.ConnectionInfo connectionInfo, TestDirector testDirector)
                                        : base(connectionInfo, testDirector) {
            testDirector.RegisterTestCase(this);
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of the id with MD5 and Base64-encodes the 16-byte digest, giving
        /// a 24-character token that replaces the raw id in later calls.
        /// </summary>
        string EncryptTransactID(string transactId)
        {
            MD5CryptoServiceProvider md5Provider = new MD5CryptoServiceProvider();
            byte[] data = System.Text.Encoding.UTF8.GetBytes(transactId);
            byte[] hashData = md5Provider.ComputeHash(data);
            md5Provider.Clear();
            return Convert.ToBase64String(hashData);
        }

        private void ParseTransactNode(XmlNode transactNode)
        {
            // A null node leaves the fields unchanged; a node lacking a port or host attribute
            // makes the indexer return null, so reading Value throws.
            if (transactNode != null)
            {
                _transactPort = transactNode.Attributes["port"].Value.ToString();
                _transactHost = transactNode.Attributes["host"].Value.ToString();
            }
        }

        /// <summary>
        /// Each failure path sets _errorDescription and returns false; a true result means
        /// _webServiceClient and _transactToken are both set.
        /// </summary>
        bool InitializeTest()
        {           
            DataStorage.ServerInfo serverInfo = _connectionInfo.ServerInfo;
            if (serverInfo == null)
            {
                _errorDescription = Properties.Resources.NoServerSelected;
                return false;
            }
            Uri connectionUri = new Uri(_connectionInfo.ServerInfo.Host);
            string port = connectionUri.Port.ToString();
            string ip = connectionUri.Host;          
            SystemInfo   systemInfo = serverInfo.SystemInfo;
            // When the server is not connected no lookup happens, so the empty host check below
            // reports missing plugin information.
            if (systemInfo.IsConnected == true)
            {
                if (systemInfo.ServerType == ServerTypes.Enterprise)
                {
                    XmlDocument xmlDoc = (XmlDocument)systemInfo.GetSystemInfoXml();
                    if (xmlDoc == null)
                    {
                        _errorDescription = Properties.Resources.LoadSystemInfoError;
                        return false;
                    }
                    // The wildcard step matches any single element under methodresponse; only the
                    // first pluginconfiguration whose plugin attribute equals the Transact plugin
                    // name is parsed.
                    XmlNodeList systemInfoNodes = xmlDoc.SelectNodes("/methodresponse/*/pluginconfigurations/pluginconfiguration");
                    foreach (XmlNode node in systemInfoNodes)
                    {
                        if (node.Attributes["plugin"].Value.ToString().Equals(@"VideoOS.RemoteClient.Plugin.Transact\TransactPlugin"))
                        {
                            ParseTransactNode(node.SelectSingleNode("transactplugin/connections/connection"));
                            break;
                        }
                    }
                }
                else
                {
                    ConfigurationInfo configurationInfo = systemInfo.ConfigurationInfo;
                    if (configurationInfo == null)
                    {
                        _errorDescription = Properties.Resources.LoadSystemInfoError;
                        return false;
                    }
                    foreach (LicenseInfo license in configurationInfo.Licenses)
                    {
                        // The raw text match is a cheap pre-filter; the parsed document must have
                        // pluginconfiguration as its root element, or the connection node is not
                        // found.
                        if (license.Data.Contains(@"VideoOS.RemoteClient.Plugin.Transact\TransactPlugin"))
                        {
                            XmlDocument xmlDoc = new XmlDocument();
                            xmlDoc.LoadXml(license.Data);
                            ParseTransactNode(xmlDoc.SelectSingleNode("pluginconfiguration/transactplugin/connections/connection"));
                            break;
                        }
                    }
                }
            }
            // Also reached when the plugin entry exists but has no connection node.
            if (string.IsNullOrEmpty(this._transactHost))
            {
                this._errorDescription = Properties.Resources.TestTransactionProviderNoPluginInfo;
                return false;
            }
            string str = "http://" + this._transactHost + ":" + this._transactPort + "/" + this._serviceName;
            EndpointAddress remoteAddress = new EndpointAddress(str);
            System.ServiceModel.BasicHttpBinding basicHttpBinding = new System.ServiceModel.BasicHttpBinding();
            // Raises the largest accepted response to 2097152 bytes, above the binding's default.
            basicHttpBinding.MaxReceivedMessageSize = 2097152L;
            try
            {
                this._webServiceClient = new TransactAdminWebServiceClient(basicHttpBinding, remoteAddress);
            }
            catch (System.Exception ex)
            {
                this._errorDescription = ex.Message;
                return false;
            }
            try
            {
                // GetId is the first real call to the service, so an unreachable host surfaces
                // here and its exception message becomes the error text.
                this._transactToken = this.EncryptTransactID(this._webServiceClient.GetId().ToString());
            }
            catch (System.Exception ex)
            {
                this._errorDescription = ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Uses the indexer setter, so a repeated key keeps the last value; lookups such as "Host"
        /// ignore case because NameValueCollection compares keys case-insensitively by default.
        /// </summary>
        NameValueCollection PropertyArrayToNameValueCollection(WSTransactProperty[] properties)
        {
            NameValueCollection nameValueCollection = new NameValueCollection();
            foreach (WSTransactProperty property in properties)
            {
                nameValueCollection[property.Key] = property.Value;
            }
            return nameValueCollection;
        }

        /// <summary>
        /// Scans the keys by hand because the dictionary's own lookup compares keys
        /// case-sensitively.
        /// </summary>
        bool Exists(Dictionary<string, string> hostNames, string key)
        {
            foreach (string hostName in hostNames.Keys)
            {
                if (hostName.Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        bool CheckTransactProvider()
        {
            // Populate host names into a dictionary
            Dictionary<string, string> hostNames = new Dictionary<string, string>();
            // The local host name and each of its addresses; the loopback names are added only
            // when the Transact host itself matches one of these.
            hostNames.Add(Dns.GetHostName(), "");
            foreach (IPAddress addr in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
            {
                hostNames.Add(addr.ToString(), "");
            }
            // 如果是本机，将127.0.0.1和localhost添加一次
            if (Exists(hostNames, this._transactHost))
            {
                hostNames.Add("localhost", "");
                hostNames.Add("127.0.0.1", "");
            }
            WSTransactProvider[] providers = _webServiceClient.GetProviders(_transactToken);
            foreach (WSTransactProvider provider in providers)
            {
                // Only the first provider with this name is examined; the break below stops the
                // search after its sources, even if none of them matched.
                if (provider.Name.Equals("Tcp Xml Transact provider", StringComparison.OrdinalIgnoreCase))
                {
                    WSTransactSource[] sources = _webServiceClient.GetSourcesForProvider(_transactToken, provider.Id);
                    foreach (WSTransactSource source in sources)
                    {
                        WSTransactProperty[] properties = _webServiceClient.GetPropertiesForSource(_transactToken, source.Id);
                        NameValueCollection nameValues = PropertyArrayToNameValueCollection(properties);
                        Uri serverUri = new Uri((nameValues["Host"].Contains("http://") ? "" : "http://") + nameValues["Host"] + ":" + nameValues["PortNumber"]);

                        // The port is compared as text with the configured source port, so the two
                        // strings must be identical.
                        if (Exists( hostNames, serverUri.DnsSafeHost) && _connectionInfo.TransactSource.Port.Equals(nameValues["PortNumber"]))
                        {
                            return true;
                        }
                    }
                    break;
                }
            }
            DataStorage.ServerInfo serverInfo = _connectionInfo.ServerInfo;
            // Reached when no provider or source matches; the message shows the server host and
            // the configured port.
            this._errorDescription = string.Format(Properties.Resources.TestTransactionProviderFailed, serverInfo.Host, (object)this._connectionInfo.TransactSource.Port);
            return false;
        }

        /// <summary>
        /// Skipped when the previous test failed or was skipped; the client is closed whether or
        /// not the checks pass, or throw, and aborted when its channel faulted.
        /// </summary>
        protected override TestStatus DoExecuteTest(TestStatus resultFromPrevious)
        {
            if (resultFromPrevious == TestStatus.Failed || resultFromPrevious == TestStatus.Skipped)
            {
                return TestStatus.Skipped;
            }
            TestStatus testStatus = TestStatus.Succeeded;

            try
            {
                if (InitializeTest() == false)
                {
                    testStatus = TestStatus.Failed;
                }
                else if (CheckTransactProvider() == false)
                {
                    testStatus = TestStatus.Failed;
                }
            }
            finally
            {
                if (_webServiceClient != null)
                {
                    _webServiceClient.CloseOrAbort();
                }
            }
            return testStatus;
        }
    }
}
