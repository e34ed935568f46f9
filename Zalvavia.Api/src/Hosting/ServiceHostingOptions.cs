/*
 * XML-serializer model of servicehosts.xml. A serviceHosting root holds host elements, each with
 * optional local and public certificate stores and service elements. Each service has optional
 * local and public endpoints, given by a port and an ssl flag. The lookup extensions treat a null
 * Hosts or Services as empty.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.IO;
using System.Xml.Serialization;
using Zalvavia.Api.Security;
using Zalvavia.Configuration;

namespace Zalvavia.Api.Hosting;

[XmlRoot("serviceHosting")]
public class ApiServiceHostingOptions
{
    /// <summary>
    /// RegenerateServiceHosts rebuilds ExternalHostName and Hosts only when this is true, and
    /// leaves the options untouched otherwise.
    /// </summary>
    [XmlAttribute("autoGenerate")]
    public bool AutoGenerate { get; set; }

    [XmlAttribute("externalHostName")]
    public string ExternalHostName { get; set; }

    [XmlElement("host")]
    public ApiServiceHostOptions[] Hosts { get; set; }

    /// <summary>
    /// Each access creates a new source. The file is validated against servicehosts.xsd, and a
    /// missing file throws, so hosting cannot start without it.
    /// </summary>
    public static XmlConfigSource ConfigSource =>
        new XmlConfigSource
        {
            QualifiedTypeName = typeof(ApiServiceHostingOptions).AssemblyQualifiedName,
            SourceFileName = Path.Combine(ZalvaviaConfigPath.CurrentConfig, "servicehosts.xml"),
            SchemaFileName = Path.Combine(ZalvaviaConfigPath.Schemas, "servicehosts.xsd"),
            FileNotFoundAction = FileNotFoundAction.ThrowException,
            UseXmlSerializer = true
        };
}

public class ApiServiceHostOptions
{
    [XmlAttribute("name")]
    public string Name { get; set; }

    [XmlAttribute("machine")]
    public string MachineName { get; set; }

    [XmlAttribute("metricsPathSegment")]
    public string MetricsPathSegment { get; set; }

    [XmlElement("localCertificate")]
    public CertificateFromStoreOptions LocalCertificate { get; set; }

    [XmlElement("publicCertificate")]
    public CertificateFromStoreOptions PublicCertificate { get; set; }

    [XmlElement("service")]
    public ApiServiceOptions[] Services { get; set; }
}

public class ApiServiceOptions
{
    [XmlAttribute("name")]
    public string Name { get; set; }

    /// <summary>
    /// A null endpoint means the service is not reachable that way. GetUri then falls back to the
    /// public endpoint, or returns null.
    /// </summary>
    [XmlElement("local")]
    public ApiServiceEndpointOptions LocalEndpoint { get; set; }

    [XmlElement("public")]
    public ApiServiceEndpointOptions PublicEndpoint { get; set; }
}

public class ApiServiceEndpointOptions
{
    [XmlAttribute("port")]
    public int Port { get; set; }

    /// <summary>
    /// Defaults to false when the attribute is omitted, which gives an http URI.
    /// </summary>
    [XmlAttribute("ssl")]
    public bool Ssl { get; set; }
}
