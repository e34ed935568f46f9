using System.Xml.Serialization;

namespace Zalvavia.ModuleInformation;

/// <summary>
/// A file of the module's systemConfigFiles list, by its path relative to the configuration folder.
/// </summary>
public class SystemConfigFileSettings
{
    [XmlAttribute("path")]
    public string Path { get; set; }
}
