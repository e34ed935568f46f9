/*
 * XML-serializer model of system-layout.xml: the primary server, optional extension servers, an
 * optional external gateway receiver and base TCP ports. RegenerateServiceHosts turns it into
 * servicehosts entries. Every nested element property starts with an instance, so an omitted
 * element yields its defaults rather than null.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Zalvavia.Configuration;

namespace Zalvavia.Api.Hosting;

[XmlRoot("systemLayout")]
public class SystemLayoutOptions
{
    /// <summary>
    /// Base ports: each generated primary-server service gets the base port plus its index, e.g.
    /// 8080, 8081 and so on for local endpoints.
    /// </summary>
    public class TcpBasePortOptions
    {
        [XmlAttribute("local")]
        public int Local { get; set; } = 8080;

        [XmlAttribute("public")]
        public int Public { get; set; } = 9080;
    }

    public class ServerOptions
    {
        /// <summary>
        /// On the primary server, empty values fall back to the DNS host name and
        /// Environment.MachineName. For extension servers, the values are copied as they are.
        /// </summary>
        [XmlAttribute("hostName")]
        public string? HostName { get; set; }

        [XmlAttribute("machineName")]
        public string? MachineName { get; set; }
    }

    public class ExtensionServersOptions
    {
        /// <summary>
        /// When this is false and at least one extension server is listed, JobRunnerServices is
        /// left off the primary server.
        /// </summary>
        [XmlAttribute("usePrimary")]
        public bool UsePrimary { get; set; } = true;

        [XmlElement("extensionServer")]
        public List<ServerOptions> Servers { get; set; } = new List<ServerOptions>();
    }

    /// <summary>
    /// Used only when HostName is non-empty. That adds a GatewayReceiver host, which defaults to
    /// port 443 with ssl, and removes GatewayReceiver from the primary server.
    /// </summary>
    public class GatewayReceiverOptions
    {
        [XmlAttribute("hostName")]
        public string? HostName { get; set; }

        [XmlAttribute("port")]
        public int Port { get; set; } = 443;

        [XmlAttribute("ssl")]
        public bool Ssl { get; set; } = true;
    }

    [XmlAttribute("externalHostName")]
    public string? ExternalHostName { get; set; }

    [XmlElement("tcp-base-ports")]
    public TcpBasePortOptions TcpBasePorts { get; set; } = new TcpBasePortOptions();

    [XmlElement("primaryServer")]
    public ServerOptions PrimaryServer { get; set; } = new ServerOptions();

    [XmlElement("extensionServers")]
    public ExtensionServersOptions ExtensionServers { get; set; } = new ExtensionServersOptions();

    [XmlElement("externalGatewayReceiver")]
    public GatewayReceiverOptions ExternalGatewayReceiver { get; set; } = new GatewayReceiverOptions();

    public static XmlConfigSource ConfigSource =>
        new XmlConfigSource
        {
            QualifiedTypeName = typeof(SystemLayoutOptions).AssemblyQualifiedName,
            SourceFileName = Path.Combine(ZalvaviaConfigPath.CurrentConfig, "system-layout.xml"),
            SchemaFileName = Path.Combine(ZalvaviaConfigPath.Schemas, "system-layout.xsd"),
            FileNotFoundAction = FileNotFoundAction.ThrowException,
            UseXmlSerializer = true
        };
}
