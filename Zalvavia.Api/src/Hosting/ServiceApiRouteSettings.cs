/*
 * XML-serializer model of the apiService route files. Each service names itself, carries a few
 * flags and lists route elements, and each route can hold config elements with a prefix and a
 * timeout. RegenerateServiceHosts takes these services by Name to build host entries.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Zalvavia.Configuration;

namespace Zalvavia.Api.Hosting;

[XmlRoot("apiService")]
public class ServiceApiRouteSettings
{
    [XmlAttribute("name")]
    public string Name { get; set; }

    [XmlAttribute("metrics")]
    public bool Metrics { get; set; }

    [XmlAttribute("health")]
    public int Health { get; set; }

    [XmlAttribute("windowsService")]
    public string? WindowsServiceName { get; set; }

    [XmlAttribute("dependsOn")]
    public string? DependsOn { get; set; }

    [XmlAttribute("isWebContentService")]
    public bool IsWebContentService { get; set; }

    /// <summary>
    /// Each route element becomes one ApiRouteSetting. The list starts empty, so a service without
    /// routes yields an empty list, not null.
    /// </summary>
    [XmlElement("route")]
    public List<ApiRouteSetting> Routes { get; set; } = new List<ApiRouteSetting>();

    /// <summary>
    /// Each access creates a new source. The relative wildcard path can match several *.routes.xml
    /// files, and each one is validated against api-routes.xsd. Missing files are not reported, so
    /// a system with no route files simply has no services.
    /// </summary>
    public static XmlConfigSource ConfigSource =>
        new XmlConfigSource
        {
            QualifiedTypeName = typeof(ServiceApiRouteSettings).AssemblyQualifiedName,
            SourceFileName = Path.Combine("Foundation", "API", "*.routes.xml"),
            SchemaFileName = Path.Combine(ZalvaviaConfigPath.Schemas, "api-routes.xsd"),
            FileNotFoundAction = FileNotFoundAction.ReportNothing,
            UseXmlSerializer = true
        };
}

[XmlRoot("route")]
public class ApiRouteSetting
{
    [XmlAttribute("path")]
    public string Path { get; set; }

    [XmlAttribute("apiTitle")]
    public string ApiTitle { get; set; }

    [XmlAttribute("apiVersions")]
    public string ApiVersions { get; set; }

    [XmlElement("config")]
    public List<ApiRouteConfigSetting> Configurations { get; set; } = new List<ApiRouteConfigSetting>();
}

[XmlRoot("config")]
public class ApiRouteConfigSetting
{
    [XmlAttribute("prefix")]
    public string Prefix { get; set; }

    /// <summary>
    /// Read from the timeout attribute. It stays 0 when the attribute is omitted.
    /// </summary>
    [XmlAttribute("timeout")]
    public int ActivityTimeout { get; set; }
}
