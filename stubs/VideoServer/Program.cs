// Stand-in for the video system's server and its Transact service (outside programs).
// Usage: mono VideoServer.exe <datafile> <port> <user> <password>
// It serves the data file's system information document (its methodresponse element) over HTTP
// on every path of http://+:<port>/ to requests with those Basic credentials, hosts the Transact
// admin web service at http://<host>:<port>/Admin as named by the document's Transact plugin
// connection element, and reads transactions from the sources of its Tcp Xml provider.
// It runs until killed. See sample.xml for the data file.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using System.Xml;

namespace VideoServer
{
    /// <summary>
    /// Starts the system information server, the Transact admin web service and the Tcp Xml
    /// pollers from the data file, then waits forever.
    /// </summary>
    internal static class Program
    {
        private const string TransactPlugin = @"VideoOS.RemoteClient.Plugin.Transact\TransactPlugin";

        private static int Main(string[] args)
        {
            int port;
            if (args.Length != 4 || !int.TryParse(args[1], out port))
            {
                Console.Error.WriteLine("usage: mono VideoServer.exe <datafile> <port> <user> <password>");
                return 2;
            }
            XmlDocument data = new XmlDocument();
            data.Load(args[0]);
            XmlElement methodResponse = data.SelectSingleNode("/*/methodresponse") as XmlElement;
            if (methodResponse == null)
            {
                Console.Error.WriteLine("{0}: no methodresponse element under the root element", args[0]);
                return 2;
            }

            SystemInfoServer systemInfoServer = new SystemInfoServer(methodResponse, port, args[2], args[3]);
            systemInfoServer.Start();
            Console.WriteLine("System information on http://+:{0}/", port);

            XmlElement connection = FindTransactConnection(methodResponse);
            XmlElement transact = data.SelectSingleNode("/*/transact") as XmlElement;
            if (connection != null && transact != null)
            {
                TransactAdminService service = new TransactAdminService(transact);
                Uri address = new Uri("http://" + connection.GetAttribute("host") + ":" + connection.GetAttribute("port") + "/Admin");
                ServiceHost host = new ServiceHost(service, address);
                host.AddServiceEndpoint(typeof(ITransactAdminService), new BasicHttpBinding(), "");
                host.Open();
                Console.WriteLine("Transact admin web service on {0}", address);

                List<TcpXmlPoller> pollers = new List<TcpXmlPoller>();
                foreach (TransactSourceData source in service.TcpXmlSources)
                {
                    TcpXmlPoller poller = new TcpXmlPoller(source.Name, source.Properties["Host"], int.Parse(source.Properties["PortNumber"]));
                    poller.Start();
                    pollers.Add(poller);
                    Console.WriteLine("Reading Tcp Xml source \"{0}\" from {1}:{2}", source.Name, poller.Host, poller.Port);
                }
            }
            else
            {
                Console.WriteLine("No Transact plugin connection or transact element: no Transact service");
            }
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        private static XmlElement FindTransactConnection(XmlElement methodResponse)
        {
            foreach (XmlElement plugin in methodResponse.SelectNodes("*/pluginconfigurations/pluginconfiguration[@plugin]"))
            {
                if (plugin.GetAttribute("plugin") == TransactPlugin)
                {
                    return plugin.SelectSingleNode("transactplugin/connections/connection") as XmlElement;
                }
            }
            return null;
        }
    }
}
