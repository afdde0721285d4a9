// Stand-in for the video system's Transact service (outside program): the server side of its
// admin web service, answering from the data file's transact element.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Text;
using System.Xml;
using VideoOS.Transact.Webservice;

namespace VideoServer
{
    /// <summary>
    /// The operations of the Transact admin web service that the configuration tool calls, with
    /// the names and actions of the client's contract (src/ITransactAdminWebService.cs).
    /// </summary>
    [ServiceContract(Name = "ITransactAdminWebService", Namespace = "http://tempuri.org/")]
    public interface ITransactAdminService
    {
        [OperationContract(Action = "http://tempuri.org/ITransactAdminWebService/GetId", ReplyAction = "http://tempuri.org/ITransactAdminWebService/GetIdResponse")]
        Guid GetId();

        [OperationContract(Action = "http://tempuri.org/ITransactAdminWebService/GetProviders", ReplyAction = "http://tempuri.org/ITransactAdminWebService/GetProvidersResponse")]
        WSTransactProvider[] GetProviders(string token);

        [OperationContract(Action = "http://tempuri.org/ITransactAdminWebService/GetSourcesForProvider", ReplyAction = "http://tempuri.org/ITransactAdminWebService/GetSourcesForProviderResponse")]
        WSTransactSource[] GetSourcesForProvider(string token, Guid providerId);

        [OperationContract(Action = "http://tempuri.org/ITransactAdminWebService/GetConfiguration", ReplyAction = "http://tempuri.org/ITransactAdminWebService/GetConfigurationResponse")]
        WSTransactConfiguration GetConfiguration(string token, Guid sourceId);

        [OperationContract(Action = "http://tempuri.org/ITransactAdminWebService/GetPropertiesForConfiguration", ReplyAction = "http://tempuri.org/ITransactAdminWebService/GetPropertiesForConfigurationResponse")]
        WSTransactProperty[] GetPropertiesForConfiguration(string token, Guid providerId, Guid configurationId);

        [OperationContract(Action = "http://tempuri.org/ITransactAdminWebService/GetPropertiesForSource", ReplyAction = "http://tempuri.org/ITransactAdminWebService/GetPropertiesForSourceResponse")]
        WSTransactProperty[] GetPropertiesForSource(string token, Guid sourceId);
    }

    /// <summary>
    /// A source of a provider: its own properties and the id of its configuration (Guid.Empty
    /// when it has none).
    /// </summary>
    internal class TransactSourceData
    {
        public TransactSourceData(XmlElement source)
        {
            Id = new Guid(source.GetAttribute("id"));
            Name = source.GetAttribute("name");
            ConfigurationId = source.HasAttribute("configuration") ? new Guid(source.GetAttribute("configuration")) : Guid.Empty;
            Properties = TransactAdminService.ReadProperties(source);
        }

        public Guid Id { get; private set; }

        public string Name { get; private set; }

        public Guid ConfigurationId { get; private set; }

        public Dictionary<string, string> Properties { get; private set; }
    }

    /// <summary>
    /// A provider with its configurations (id to properties) and its sources.
    /// </summary>
    internal class TransactProviderData
    {
        public TransactProviderData(XmlElement provider)
        {
            Id = new Guid(provider.GetAttribute("id"));
            Name = provider.GetAttribute("name");
            Configurations = new Dictionary<Guid, Dictionary<string, string>>();
            foreach (XmlElement configuration in provider.SelectNodes("configuration"))
            {
                Configurations.Add(new Guid(configuration.GetAttribute("id")), TransactAdminService.ReadProperties(configuration));
            }
            Sources = provider.SelectNodes("source").Cast<XmlElement>().Select(s => new TransactSourceData(s)).ToList();
        }

        public Guid Id { get; private set; }

        public string Name { get; private set; }

        public Dictionary<Guid, Dictionary<string, string>> Configurations { get; private set; }

        public List<TransactSourceData> Sources { get; private set; }
    }

    /// <summary>
    /// Answers the admin web service from the data. GetId gives the Transact id; every other call
    /// needs the token made from it (Base64 of the MD5 of its text) or gets a fault. Mono's
    /// ServiceHost sends a FaultException's reason only with IncludeExceptionDetailInFaults;
    /// without it the client sees a generic internal-error fault.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    internal class TransactAdminService : ITransactAdminService
    {
        public const string TcpXmlProvider = "Tcp Xml Transact provider";

        private readonly Guid _id;
        private readonly string _token;
        private readonly List<TransactProviderData> _providers;

        public TransactAdminService(XmlElement transact)
        {
            _id = new Guid(transact.GetAttribute("id"));
            using (MD5 md5 = MD5.Create())
            {
                _token = Convert.ToBase64String(md5.ComputeHash(Encoding.UTF8.GetBytes(_id.ToString())));
            }
            _providers = transact.SelectNodes("provider").Cast<XmlElement>().Select(p => new TransactProviderData(p)).ToList();
        }

        public IEnumerable<TransactSourceData> TcpXmlSources
        {
            get
            {
                return _providers.Where(p => p.Name.Equals(TcpXmlProvider, StringComparison.OrdinalIgnoreCase)).SelectMany(p => p.Sources);
            }
        }

        public static Dictionary<string, string> ReadProperties(XmlElement owner)
        {
            Dictionary<string, string> properties = new Dictionary<string, string>();
            foreach (XmlElement property in owner.SelectNodes("property"))
            {
                properties[property.GetAttribute("key")] = property.GetAttribute("value");
            }
            return properties;
        }

        public Guid GetId()
        {
            Log("GetId");
            return _id;
        }

        public WSTransactProvider[] GetProviders(string token)
        {
            Check("GetProviders", token);
            return _providers.Select(p => new WSTransactProvider { Id = p.Id, Name = p.Name }).ToArray();
        }

        public WSTransactSource[] GetSourcesForProvider(string token, Guid providerId)
        {
            Check("GetSourcesForProvider", token);
            return FindProvider(providerId).Sources.Select(s => new WSTransactSource { Id = s.Id, Name = s.Name }).ToArray();
        }

        public WSTransactConfiguration GetConfiguration(string token, Guid sourceId)
        {
            Check("GetConfiguration", token);
            return new WSTransactConfiguration { Id = FindSource(sourceId).ConfigurationId };
        }

        public WSTransactProperty[] GetPropertiesForConfiguration(string token, Guid providerId, Guid configurationId)
        {
            Check("GetPropertiesForConfiguration", token);
            Dictionary<string, string> properties;
            if (!FindProvider(providerId).Configurations.TryGetValue(configurationId, out properties))
            {
                throw new FaultException("Unknown configuration " + configurationId + " of provider " + providerId);
            }
            return ToArray(properties);
        }

        public WSTransactProperty[] GetPropertiesForSource(string token, Guid sourceId)
        {
            Check("GetPropertiesForSource", token);
            return ToArray(FindSource(sourceId).Properties);
        }

        private static WSTransactProperty[] ToArray(Dictionary<string, string> properties)
        {
            return properties.Select(p => new WSTransactProperty { Key = p.Key, Value = p.Value }).ToArray();
        }

        private static void Log(string operation)
        {
            Console.WriteLine("{0:HH:mm:ss} Transact {1}", DateTime.Now, operation);
        }

        private void Check(string operation, string token)
        {
            Log(operation);
            if (token != _token)
            {
                throw new FaultException("Invalid token");
            }
        }

        private TransactProviderData FindProvider(Guid providerId)
        {
            TransactProviderData provider = _providers.FirstOrDefault(p => p.Id == providerId);
            if (provider == null)
            {
                throw new FaultException("Unknown provider " + providerId);
            }
            return provider;
        }

        private TransactSourceData FindSource(Guid sourceId)
        {
            TransactSourceData source = _providers.SelectMany(p => p.Sources).FirstOrDefault(s => s.Id == sourceId);
            if (source == null)
            {
                throw new FaultException("Unknown source " + sourceId);
            }
            return source;
        }
    }
}
