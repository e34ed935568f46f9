/*
 * Static helpers around XmlSerializer for strings, files, streams, memory streams and XmlNode
 * elements. The file and memory-stream writers go through SerializeToStream, which writes indented
 * XML in UTF-8 unless another encoding is given and leaves the stream open. The string path writes
 * through an XmlTextWriter without indentation. Deserialization builds a serializer for T and
 * casts the result, so data that does not match T fails inside XmlSerializer.
 */
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Zalvavia.eValidator.SharedLib.Utilities
{
    public class XmlSerializationUtility
    {
        public static string SerializeToString(object subject)
        {
            using (var sw = new StringWriter())
            {
                using (var xmlWriter = new XmlTextWriter(sw))
                {
                    // The serializer is built from the runtime type of subject, so a derived
                    // object serializes with its own members.
                    var ser = new XmlSerializer(subject.GetType());
                    ser.Serialize(xmlWriter, subject);
                    return sw.GetStringBuilder().ToString();
                }
            }
        }

        public static void SerializeToFile(object subject, string path)
        {
            // File.Create overwrites an existing file at path.
            using (var file = File.Create(path))
            {
                SerializeToStream(file, subject);
            }
        }

        public static void SerializeToStream(Stream stream, object subject, Encoding encoding = null)
        {
            // UTF-8 ist Standard:
            if (encoding == null)
            {
                // Encoding.UTF8 carries a byte order mark, which the writer places at the start of
                // the output.
                encoding = Encoding.UTF8;
            }

            var xmlWriterSettings = new XmlWriterSettings
            {
                Encoding = encoding,
                Indent = true,
                CloseOutput = false,
            };

            using (var xmlWriter = XmlWriter.Create(stream, xmlWriterSettings))
            {
                var ser = new XmlSerializer(subject.GetType());
                ser.Serialize(xmlWriter, subject);
            }
        }

        public static Stream SerializeToMemoryStream(object subject, Encoding encoding = null)
        {
            var stream = new MemoryStream();

            SerializeToStream(stream, subject, encoding);

            // Rewound so the caller reads from the start; the caller owns the returned stream and
            // must dispose it.
            stream.Seek(0, SeekOrigin.Begin);

            return stream;
        }

        public static T DeserializeFromString<T>(string serializedObject)
        {
            using (Stream stream = new MemoryStream())
            {
                // Bytes are written as UTF-8 and read back through a UTF-8 reader, so the
                // encoding named in the declaration is not used.
                byte[] data = System.Text.Encoding.UTF8.GetBytes(serializedObject);
                stream.Write(data, 0, data.Length);
                stream.Position = 0;
                var serializer = new XmlSerializer(typeof(T));
                using var reader = new StreamReader(stream, System.Text.Encoding.UTF8);
                return (T)serializer.Deserialize(reader);
            }
        }

        public static T DeserializeFromFile<T>(string path)
        {
            using var file = File.OpenRead(path);
            // The file is closed after deserializing, when the using scope ends.
            return DeserializeFromStream<T>(file);
        }

        public static T DeserializeFromStream<T>(Stream stream)
        {
            var serializer = new XmlSerializer(typeof(T));
            // Reads from the stream's current position and leaves it open.
            return (T)serializer.Deserialize(stream);
        }

        public static T DeserializeFromXmlNode<T>(XmlNode element)
        {
            using XmlNodeReader reader = new XmlNodeReader(element);
            var serializer = new XmlSerializer(typeof(T));
            return (T)serializer.Deserialize(reader);
        }
    }
}
