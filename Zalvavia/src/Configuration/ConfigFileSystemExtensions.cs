using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Xsl;

namespace Zalvavia.Configuration
{
    /// <summary>
    /// Extension methods for <see cref="IConfigFileSystem"/>.
    /// </summary>
    public static class ConfigFileSystemExtensions
    {
        /// <summary>
        /// Opens the file at <paramref name="path"/> as <see cref="XmlReader"/> without schema validation.
        /// </summary>
        public static XmlReader OpenXml(this IConfigFileSystem cfs, string path)
        {
            return OpenXml(cfs, path, null, null, null);
        }

        /// <summary>
        /// Opens the file at <paramref name="path"/> as <see cref="XmlReader"/> without schema validation.
        /// </summary>
        /// <param name="streamDecorator">Decorator like decryption.</param>
        public static XmlReader OpenXml(this IConfigFileSystem cfs, string path, Func<Stream, Stream> streamDecorator)
        {
            return OpenXml(cfs, path, null, null, streamDecorator);
        }

        /// <summary>
        /// Opens the file at <paramref name="path"/> as <see cref="XmlReader"/> with XML validation against <paramref name="schemaPath"/>.
        /// If no <paramref name="schemaPath"/> is provided, no validation occurs.
        /// </summary>
        public static XmlReader OpenXml(this IConfigFileSystem cfs, string path, string schemaPath, ValidationEventHandler validationEventHandler = null, Func<Stream, Stream> streamDecorator = null)
        {
            // The resolver resolves includes and DTD references through the same file system,
            // relative to path.
            var settings = new XmlReaderSettings
            {
                IgnoreComments = true,
                IgnoreWhitespace = true,
                CloseInput = true,
                XmlResolver = new ConfigXmlResolver(cfs, path, streamDecorator)
            };

            // A null schemaPath turns validation off; validationEventHandler is then never
            // attached.
            if (schemaPath != null)
            {
                settings.Schemas = LoadSchema(cfs, schemaPath);
                settings.ValidationType = ValidationType.Schema;

                if (validationEventHandler != null)
                {
                    settings.ValidationEventHandler += validationEventHandler;
                }
                else
                {
                    // With no handler, the first validation error or warning throws.
                    settings.ValidationEventHandler += (s, e) => throw e.Exception;
                }
            }
            else
            {
                settings.ValidationType = ValidationType.None;
            }

            // The decorator wraps the raw stream, e.g. to decrypt, and CloseInput disposes the
            // result together with the reader.
            return XmlReader.Create(streamDecorator != null ? streamDecorator(cfs.OpenStream(path)) : cfs.OpenStream(path), settings);
        }

        /// <summary>
        /// Loads an <see cref="XmlSchemaSet"/> from the given path by resolving references through the same <see cref="IConfigFileSystem"/>.
        /// </summary>
        public static XmlSchemaSet LoadSchema(this IConfigFileSystem cfs, string path)
        {
            // Imported and included schemas resolve through the same file system, relative to
            // path.
            var schemaSet = new XmlSchemaSet
            {
                XmlResolver = new ConfigXmlResolver(cfs, path, null)
            };

            using (var schemaStream = cfs.OpenStream(path))
            using (var schemaReader = XmlReader.Create(schemaStream))
            {
                schemaSet.Add(null, schemaReader);
            }

            // Compile runs after loading, so errors in imported schemas show up here and not when
            // reading.
            schemaSet.Compile();

            return schemaSet;
        }

        /// <summary>
        /// Loads an <see cref="XslCompiledTransform"/> from the given path by resolving references through the same <see cref="IConfigFileSystem"/>.
        /// </summary>
        public static XslCompiledTransform LoadXslTransform(this IConfigFileSystem cfs, string path, XsltSettings settings = null, Func<Stream, Stream> streamDecorator = null)
        {
            var transform = new XslCompiledTransform();

            using (var transformStream = streamDecorator != null ? streamDecorator(cfs.OpenStream(path)) : cfs.OpenStream(path))
            using (var transformReader = XmlReader.Create(transformStream))
            {
                // The transform is fully loaded before the stream is disposed; imports resolve
                // through the decorator too.
                transform.Load(transformReader, settings, new ConfigXmlResolver(cfs, path, streamDecorator));
            }

            return transform;
        }

        /// <summary>
        /// Checks if <paramref name="path"/> resolves to an existing file.
        /// </summary>
        public static bool FileExists(this IConfigFileSystem cfs, string path)
        {
            // Normalization first gives a forward-slash path, so a backslash path finds the same
            // file.
            path = ConfigFileSystemBase.NormalizePath(path);

            // The file name is used as a search pattern, so wildcard characters in it match other
            // files too.
            return cfs.FindFiles(Path.GetDirectoryName(path), Path.GetFileName(path), recursive: false).Any();
        }
    }
}
