using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Zalvavia.Configuration
{
#if !NETSTANDARD
    /// <summary>
    /// Validates or creates signatures for an Xml document.
    /// </summary>
    /// <remarks>The signature is placed as a standard Signature node below the document root node with the specific http://www.w3.org/2000/09/xmldsig# namespace.</remarks>
    /// <seealso cref="Zalvavia.IXmlSignatureValidator" />
    public class XmlSignatureService : IXmlSignatureValidator
    {
        private const string NAMESPACE_SIGNATURE = "http://www.w3.org/2000/09/xmldsig#";

        private readonly RSACryptoServiceProvider _publicKey;
        private readonly RSACryptoServiceProvider _privateKey;

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlSignatureService"/> class.
        /// </summary>
        /// <param name="publicKey">The RSA public key in xml format.</param>
        /// <param name="privateKey">The RSA private key in xml format (optional). If this is specified signing of xml documents is enabled.</param>
        public XmlSignatureService(string publicKey, string privateKey = null)
        {
            if (publicKey != null)
            {
                _publicKey = new RSACryptoServiceProvider();
                _publicKey.FromXmlString(publicKey);
            }

            if (privateKey != null)
            {
                _privateKey = new RSACryptoServiceProvider();
                _privateKey.FromXmlString(privateKey);
            }
        }

        /// <summary>
        /// Checks the signature of the specified document.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="removeSignatureNode">if true, removes the signature node from the document before returning.</param>
        /// <returns>
        /// True if signature is valid.
        /// </returns>
        /// <exception cref="System.InvalidOperationException">Cannot verify sinature of xml document: No public key information available.</exception>
        public bool Check(XmlDocument document, bool removeSignatureNode = true)
        {
            if (_publicKey == null)
                throw new InvalidOperationException("Cannot verify sinature of xml document: No public key information available.");

            var nsm = new XmlNamespaceManager(document.NameTable);
            nsm.AddNamespace("sig", NAMESPACE_SIGNATURE);

            var signNode = (XmlElement)document.SelectSingleNode(@"/*/sig:Signature", nsm);
            if (signNode == null)
                return false;

            try
            {
                var signedXml = new SignedXml(document);
                signedXml.LoadXml(signNode);
                if (!signedXml.CheckSignature(_publicKey))
                    return false;

                if (removeSignatureNode)
                    document.DocumentElement.RemoveChild(signNode);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Signs the specified document.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <exception cref="System.InvalidOperationException">
        /// Cannot sign xml document: No private key information available.
        /// </exception>
        public void Sign(XmlDocument document)
        {
            if (_privateKey == null)
                throw new InvalidOperationException(
                    "Cannot sign xml document: No private key information available.");

            var nsm = new XmlNamespaceManager(document.NameTable);
            nsm.AddNamespace("sig", NAMESPACE_SIGNATURE);

            while (document.DocumentElement.SelectSingleNode(@"sig:Signature", nsm) != null)
            {
                document.DocumentElement.RemoveChild(document.DocumentElement.SelectSingleNode(@"sig:Signature", nsm));
            }

            var signedXml = new SignedXml(document) { SigningKey = _privateKey };
            var reference = new Reference { Uri = string.Empty };
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signedXml.AddReference(reference);

            signedXml.ComputeSignature();
            document.DocumentElement.AppendChild(document.ImportNode(signedXml.GetXml(), true));
        }
    }
#endif
}
