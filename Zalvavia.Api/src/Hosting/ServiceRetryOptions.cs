/*
 * Retry settings read from serviceretry.xml, which is validated against its schema; a missing file
 * throws. Delay and count keep their initializer values, 1500 and 5, when their attributes are
 * absent. Each handledCode element adds one integer to HandledResultCodes, which starts empty.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Zalvavia.Configuration;

namespace Zalvavia.Api.Hosting;

[XmlRoot("serviceRetry")]
public class ServiceRetryOptions
{
    [XmlAttribute("fastFirst")]
    public bool FastFirst { get; set; }

    [XmlAttribute("delay")]
    public int MedianFirstRetryDelay { get; set; } = 1500;

    [XmlAttribute("count")]
    public int RetryCount { get; set; } = 5;

    [XmlElement("handledCode")]
    public List<int> HandledResultCodes { get; set; } = new List<int>();

    public static XmlConfigSource ConfigSource =>
        new XmlConfigSource
        {
            QualifiedTypeName = typeof(ServiceRetryOptions).AssemblyQualifiedName,
            SourceFileName = Path.Combine(ZalvaviaConfigPath.CurrentConfig, "serviceretry.xml"),
            SchemaFileName = Path.Combine(ZalvaviaConfigPath.Schemas, "serviceretry.xsd"),
            FileNotFoundAction = FileNotFoundAction.ThrowException,
            UseXmlSerializer = true
        };
}
