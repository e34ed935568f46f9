using System.Xml.Serialization;

namespace Zalvavia.ModuleInformation;

/// <summary>
/// A check of the module's serviceValidation list: the Windows service that must be installed.
/// </summary>
public class WindowsServiceValidationSettings
{
    [XmlAttribute("serviceName")]
    public string ServiceName { get; set; }
}
