/*
 * Maps an XML database configuration, with a default-name attribute and a list of named
 * connections, onto options classes validated through data-annotation attributes. The static
 * ConfigSource tells the configuration loader which file to read, which type to deserialize with
 * XmlSerializer, and which elements are stored encrypted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Zalvavia.Configuration;

namespace Zalvavia.Api.Configuration;

[XmlRoot("database")]
public class DatabaseOptions
{
    public const string ConfigFileName = "database.xml";

    /// <summary>
    /// Name of the default connection
    /// </summary>
    [Required] [XmlAttribute("default")] public string DefaultConnectionName { get; set; }

    /// <summary>
    /// Matches DefaultConnectionName against connection names ignoring case; if none match, it
    /// falls back to the first connection, and yields null when Connections is null or empty.
    /// </summary>
    public DatabaseConnectionOptions DefaultConnection =>
            Connections?.FirstOrDefault(c => string.Equals(DefaultConnectionName, c.Name, StringComparison.OrdinalIgnoreCase)) ??
            Connections?.FirstOrDefault();

    public static XmlConfigSource ConfigSource
    {
        get
        {
            // A new descriptor is built on every access; the path is resolved under the current
            // config folder, and each connection element is marked for encryption, hiding
            // connection strings on disk.
            return new XmlConfigSource
            {
                QualifiedTypeName = typeof(DatabaseOptions).AssemblyQualifiedName,
                SourceFileName = Path.Combine(ZalvaviaConfigPath.CurrentConfig, ConfigFileName),
                FileNotFoundAction = FileNotFoundAction.SaveDefaultFile,
                EncryptedElements = ["/database/connection"],
                IsEncrypted = true,
                UseXmlSerializer = true
            };
        }
    }

    [Required] [ValidateChild] [XmlElement("connection")] public List<DatabaseConnectionOptions> Connections { get; set; } = new();
}

[XmlRoot("connection")]
public class DatabaseConnectionOptions
{
    [Required] [XmlAttribute("name")] public string Name { get; set; }

    [Required] [XmlAttribute("provider")] public string Provider { get; set; }

    [Required] [XmlAttribute("connectionString")] public string ConnectionString { get; set; }
}
