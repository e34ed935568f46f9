/*
 * Describes a module's configuration for XmlSerializer. A module root element carries identity,
 * version and localization attributes, and nested elements list update paths, database, functions,
 * license levels, attribute definitions, dictionaries, event log, config files and service checks.
 * Properties marked XmlArray read a wrapper element whose children are the items, while List
 * properties marked XmlElement read repeated elements directly with no wrapper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Zalvavia.ModuleInformation;

[XmlRoot("module")]
public class ModuleSettings
{
    /// <summary>
    /// Glob for module descriptor file names, where the wildcard matches the middle part of the
    /// name.
    /// </summary>
    public const string ConfigFilePattern = "Zalvavia.*.module.xml";

    [XmlAttribute("code")]
    public string Code { get; set; }

    [XmlAttribute("nameKey")]
    public string NameKey { get; set; }

    [XmlAttribute("version")]
    public string Version { get; set; }

    [XmlAttribute("build")]
    public string Build { get; set; }

    [XmlAttribute("isFinal")]
    public bool IsFinal { get; set; }

    [XmlAttribute("localizationFolder")]
    public string LocalizationFolder { get; set; }

    [XmlAttribute("localizationFilePrefix")]
    public string LocalizationFilePrefix { get; set; }

    [XmlAttribute("localizationFile")]
    public string LocalizationFile { get; set; }

    [XmlArray("updatePaths")]
    [XmlArrayItem("path")]
    public List<SysConfigUpdatePathSettings> UpdatePaths { get; set; }

    [XmlElement("database")]
    public ModuleDatabaseSettings Database { get; set; }

    [XmlElement("functions")]
    public ModuleFunctionSetSettings FunctionSet { get; set; }

    [XmlElement("license")]
    public ModuleLicenseSettings License { get; set; }

    [XmlArray("userAttributes")]
    [XmlArrayItem("attribute")]
    public List<ModuleAttributeSettings> UserAttributes { get; set; }

    [XmlArray("groupAttributes")]
    [XmlArrayItem("attribute")]
    public List<ModuleAttributeSettings> GroupAttributes { get; set; }

    [XmlArray("roleAttributes")]
    [XmlArrayItem("attribute")]
    public List<ModuleAttributeSettings> RoleAttributes { get; set; }

    /// <summary>
    /// The element name picks the concrete type: sqlDictionary items become SqlDictionarySettings
    /// and xmlDictionary items become XmlDictionarySettings.
    /// </summary>
    [XmlArray("dictionaries")]
    [XmlArrayItem("sqlDictionary", typeof(SqlDictionarySettings))]
    [XmlArrayItem("xmlDictionary", typeof(XmlDictionarySettings))]
    public List<DictionarySettings> Dictionaries { get; set; }

    [XmlElement("eventLog")]
    public EventLogSettings EventLog { get; set; }

    [XmlArray("userConfigFiles")]
    [XmlArrayItem("file")]
    public List<UserConfigFileSettings> UserConfigFiles { get; set; }

    [XmlArray("systemConfigFiles")]
    [XmlArrayItem("file")]
    public List<SystemConfigFileSettings> SystemConfigFiles { get; set; }

    [XmlArray("serviceValidation")]
    [XmlArrayItem("check")]
    public List<WindowsServiceValidationSettings> ServiceValidations { get; set; }
}

public class SysConfigUpdatePathSettings
{
    [XmlAttribute("packageName")]
    public string PackageName { get; set; }

    [XmlAttribute("baseVersion")]
    public string BaseVersionString
    {
        get => BaseVersion.ToString();
        set => BaseVersion = Version.Parse(value);
    }

    /// <summary>
    /// XmlIgnore keeps the Version object out of the XML, so only the string property is read or
    /// written.
    /// </summary>
    [XmlIgnore]
    public Version BaseVersion { get; set; }

    [XmlAttribute("descriptionKey")]
    public string DescriptionKey { get; set; }
}

public class ModuleDatabaseSettings
{
    [XmlAttribute("schema")]
    public string Schema { get; set; }

    [XmlAttribute("version")]
    public string Version { get; set; }

    [XmlAttribute("optional")]
    public bool Optional { get; set; }
}

public class ModuleFunctionSetSettings
{
    /// <summary>
    /// Each function element directly under functions becomes one item.
    /// </summary>
    [XmlElement("function")]
    public List<ModuleFunctionSettings> Items { get; set; }
}

public class ModuleFunctionSettings
{
    [XmlAttribute("code")]
    public string Code { get; set; }

    [XmlAttribute("licenseLevel")]
    public int LicenseLevel { get; set; }

    [XmlAttribute("nameKey")]
    public string NameKey { get; set; }

    [XmlAttribute("descriptionKey")]
    public string DescriptionKey { get; set; }
}

public class ModuleLicenseSettings
{
    /// <summary>
    /// Repeated licenseLevel elements under license fill this list directly.
    /// </summary>
    [XmlElement("licenseLevel")]
    public List<ModuleLicenseLevelSettings> Levels { get; set; }
}

public class ModuleLicenseLevelSettings
{
    [XmlAttribute("value")]
    public int Value { get; set; }

    [XmlAttribute("nameKey")]
    public string NameKey { get; set; }

    [XmlAttribute("licenseKey")]
    public string LicenseKey { get; set; }

    /// <summary>
    /// Comma-separated function codes exactly as written in the XML.
    /// </summary>
    [XmlAttribute("functionCodes")]
    public string FunctionCodesRaw { get; set; }

    [XmlIgnore]
    public IEnumerable<string> FunctionCodes => FunctionCodesRaw?.Split(',').Select(c => c.Trim()) ?? Enumerable.Empty<string>();
}

public class ModuleAttributeSettings
{
    [XmlAttribute("key")]
    public string Key { get; set; }

    [XmlAttribute("claimType")]
    public string ClaimType { get; set; }

    [XmlAttribute("nameKey")]
    public string NameKey { get; set; }

    [XmlAttribute("descriptionKey")]
    public string DescriptionKey { get; set; }

    [XmlAttribute("dictionary")]
    public string Dictionary { get; set; }
}

public abstract class DictionarySettings
{
    [XmlAttribute("key")]
    public string Key { get; set; }
}

public class SqlDictionarySettings : DictionarySettings
{
    /// <summary>
    /// The SQL statement is the element's text content rather than an attribute.
    /// </summary>
    [XmlText]
    public string SqlStatement { get; set; }
}

public class XmlDictionarySettings : DictionarySettings
{
    [XmlAttribute("file")]
    public string File { get; set; }

    /// <summary>
    /// Record, key and value are read from child elements, not attributes.
    /// </summary>
    [XmlElement("record")]
    public string RecordXPath { get; set; }

    [XmlElement("key")]
    public string KeyXPath { get; set; }

    [XmlElement("value")]
    public string ValueXPath { get; set; }
}
