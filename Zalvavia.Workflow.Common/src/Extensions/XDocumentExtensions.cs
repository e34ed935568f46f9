using System.Security;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Extensions.Logging.Abstractions;

namespace Zalvavia.Workflow.Common.Extensions
{
    /// <summary>
    /// The XML encryption of <see cref="EncryptDecryptKeyBased"/> for LINQ to XML documents.
    /// </summary>
    public static class XDocumentExtensions
    {
        public static bool IsEncrypted(this XDocument document)
            => document.Descendants().Any(e => e.Name.LocalName == "EncryptedData");

        /// <summary>
        /// Decrypts the document in place with the AES key derived from <paramref name="key"/>.
        /// </summary>
        public static void DecryptAes(this XDocument document, SecureString key)
            => Decrypt(document, xml => EncryptDecryptKeyBased.Decrypt_AES_SingleKey(xml, key, NullLogger.Instance));

        /// <summary>
        /// Decrypts the document in place with the RSA key given as key XML in <paramref name="key"/>.
        /// </summary>
        public static void DecryptRsa(this XDocument document, SecureString key)
            => Decrypt(document, xml => EncryptDecryptKeyBased.Decrypt_RSA_SingleKey(xml, null, key, NullLogger.Instance));

        private static void Decrypt(XDocument document, Action<XmlDocument> decrypt)
        {
            var xml = new XmlDocument { PreserveWhitespace = true };
            using (var reader = document.CreateReader())
            {
                xml.Load(reader);
            }

            decrypt(xml);
            using var nodeReader = new XmlNodeReader(xml);
            document.ReplaceNodes(XDocument.Load(nodeReader, LoadOptions.PreserveWhitespace).Nodes());
        }
    }
}
