using System.Xml.Serialization;

namespace Zalvavia.ModuleInformation;

/// <summary>
/// A file of the module's userConfigFiles list, by its path relative to the configuration folder.
/// </summary>
public class UserConfigFileSettings
{
    [XmlAttribute("path")]
    public string Path { get; set; }
}
