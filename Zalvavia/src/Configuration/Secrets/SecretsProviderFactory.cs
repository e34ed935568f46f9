using System.IO;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Extensions.Logging;
using Amazon;
using Amazon.SimpleSystemsManagement;
using Amazon.SecretsManager;

namespace Zalvavia.Configuration.Secrets
{
    /// <summary>
    /// A factory to create instances of a <see cref="ISecretsProvider"/>.
    /// </summary>
    public abstract class SecretsProviderFactory
    {
        /// <summary>
        /// Creates a new instance of a <see cref="ISecretsProvider"/>.
        /// </summary>
        /// <param name="name">The name of the secrets provider used for logging purposes.</param>
        /// <param name="loggerFactory">An instance of the <see cref="ILoggerFactory"/> to use for the creation of loggers.</param>
        /// <returns></returns>
        public abstract ISecretsProvider CreateService(string name, ILoggerFactory loggerFactory);
    }

    /// <summary>
    /// A configuration holder which can read an xml file, performs a variable substitution, 
    /// tries to deserialize it to a list of <see cref="SecretsProviderFactory"/>s.
    /// </summary>
    [XmlRoot("secrets-config")]
    public class SecretsProviderOptions
    {
        /// <summary>
        /// A single serializer is reused because building one for a type is costly. Its element
        /// mapping decides which XML names turn into which factory type.
        /// </summary>
        private static XmlSerializer _serializer = new XmlSerializer(typeof(SecretsProviderOptions));
        /// <summary>
        /// The <see cref="EnvFileOptions"/>, <see cref="ZalvaviaSecretsProviderOptions"/>, <see cref="AmazonSecretsManagerOptions"/> and <see cref="AmazonSimpleSystemsManagementOptions"/> used to create instances of the corresponding <see cref="ISecretsProvider"/>.
        /// </summary>
        [XmlElement("envFile", typeof(EnvFileOptions))]
        [XmlElement("zalvavia", typeof(ZalvaviaSecretsProviderOptions))]
        [XmlElement("amazonSecretsManager", typeof(AmazonSecretsManagerOptions))]
        [XmlElement("amazonSimpleSystemsManagement", typeof(AmazonSimpleSystemsManagementOptions))]
        public List<SecretsProviderFactory> Providers { get; set; } = new List<SecretsProviderFactory>();
        /// <summary>
        /// The path to the default settings file.
        /// </summary>
        public static readonly string SystemConfigPath = Path.Combine(ZalvaviaConfigFolder.Path, ZalvaviaConfigPath.CurrentConfig, "secrets-system.xml");
        /// <summary>
        /// The path to the custom settings file.
        /// </summary>
        public static readonly string CustomConfigPath = Path.Combine(ZalvaviaConfigFolder.Path, ZalvaviaConfigPath.CurrentConfig, "secrets-config.xml");

        /// <summary>
        /// Serializes this instance as an xml file.
        /// </summary>
        /// <param name="path">The full file name for the file which will be written.</param>
        public void Serialize(string path)
        {
            using (var stream = System.IO.File.Create(path))
                _serializer.Serialize(stream, this);
        }
        /// <summary>
        /// Deserializes the file based on <see cref="SecretsProviderOptions.SystemConfigPath"/> (secrets-system.xml).
        /// If the file does not exist an empty configuration is returned instead.
        /// </summary>
        /// <param name="secretsProvider">An instance of the <see cref="ISecretsProvider"/> to use for variable substitution.</param>
        /// <returns>An instance of the <see cref="SecretsProviderOptions"/> class.</returns>
        public static SecretsProviderOptions DeserializeSystem(ISecretsProvider secretsProvider)
        {
            // A missing file gives an empty provider list, not an error.
            if (!File.Exists(SystemConfigPath)) return new SecretsProviderOptions();
            return Deserialize(SystemConfigPath, secretsProvider);
        }
        /// <summary>
        /// Deserializes the file based on <see cref="SecretsProviderOptions.CustomConfigPath"/> (secrets-config.xml).
        /// If the file does not exist an empty configuration is returned instead.
        /// </summary>
        /// <param name="secretsProvider">An instance of the <see cref="ISecretsProvider"/> to use for variable substitution.</param>
        /// <returns>An instance of the <see cref="SecretsProviderOptions"/> class.</returns>
        public static SecretsProviderOptions DeserializeCustom(ISecretsProvider secretsProvider)
        {
            if (!File.Exists(CustomConfigPath)) return new SecretsProviderOptions();
            return Deserialize(CustomConfigPath, secretsProvider);
        }
        /// <summary>
        /// Deserializes the file based on <paramref name="path"/> to a <see cref="SecretsProviderOptions"/> instance.
        /// </summary>
        /// <param name="path">The full file name pointing to the settings file which should be deserialized.</param>
        /// <param name="secretsProvider">An instance of the <see cref="ISecretsProvider"/> to use for variable substitution.</param>
        /// <returns>An instance of the <see cref="SecretsProviderOptions"/> class.</returns>
        public static SecretsProviderOptions Deserialize(string path, ISecretsProvider secretsProvider)
        {
            // Placeholders are filled in before deserializing, so typed fields such as numbers see
            // the final text. A placeholder with no value and no default throws and stops the
            // load.
            using (var stream = OpenSubstitutedConfig(path, new VariableResolver(secretsProvider)))
            {
                return (SecretsProviderOptions)_serializer.Deserialize(stream);
            }
        }

        private static Stream OpenSubstitutedConfig(string path, VariableResolver resolver)
        {
            // Loading runs synchronously against the file system. A file that is not well-formed
            // XML throws here, before any substitution happens.
            var doc = XDocument.Load(path);
            resolver.Resolve(doc.Root);
            var stream = new MemoryStream();
            doc.Save(stream);
            // The stream is rewound so the serializer reads the saved document from its start.
            stream.Position = 0;
            return stream;
        }
    }
}
