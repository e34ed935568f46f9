/*
 * Holds the externally visible host name and a flag that turns off redirect checks, filled from
 * the attributes of one XML element by Parse. When no host name is set, HostName falls back to the
 * local DNS host name. BaseUrl always builds an https URL from that name with no explicit port.
 */
using System;
using System.IO;
using System.Net;
using System.Xml.Linq;
using static System.StringComparison;
using static System.Uri;
using Zalvavia.Configuration;

namespace Zalvavia.Api.Hosting;

public class ExternalHostNameOptions
{
    private string _hostname;

    public static IConfigSource ConfigSource = new XmlConfigSource
    {
        QualifiedTypeName = typeof(ExternalHostNameOptions).AssemblyQualifiedName,
        SourceFileName = Path.Combine(ZalvaviaConfigPath.CurrentConfig, "servicehosts.xml"),
        FileNotFoundAction = FileNotFoundAction.ThrowException
    };

    public string HostName
    {
        get => string.IsNullOrEmpty(_hostname) ? Dns.GetHostName() : _hostname;
        set => _hostname = value;
    }

    public bool DisableRedirectChecks { get; set; }

    public Uri BaseUrl => new Uri(UriSchemeHttps + SchemeDelimiter + HostName);

    public static ExternalHostNameOptions Parse(XElement element)
    {
        return new ExternalHostNameOptions
        {
            HostName = element.Attribute("externalHostName")?.Value,
            DisableRedirectChecks = bool.TrueString.Equals(element.Attribute("disableRedirectChecks")?.Value, OrdinalIgnoreCase)
        };
    }
}
