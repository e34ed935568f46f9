using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Zalvavia.Cryptography;

/// <summary>
/// XML encryption (W3C XML-Enc) of configuration documents with a certificate's public key.
/// </summary>
public static class XmlEncryptionExtensions
{
    /// <summary>
    /// Replaces every element that one of the XPaths selects (e.g. "/database/connection") by its
    /// encrypted form; with no XPaths the whole document element is encrypted.
    /// </summary>
    public static void Encrypt(this XmlDocument document, X509Certificate2 certificate, IEnumerable<string> elementXPaths)
    {
        var xpaths = elementXPaths?.ToArray() ?? [];
        var elements = xpaths.Length == 0
            ? new List<XmlElement> { document.DocumentElement }
            : xpaths.SelectMany(xpath => document.SelectNodes(xpath).OfType<XmlElement>()).ToList();
        var encryptedXml = new EncryptedXml(document);
        foreach (var element in elements)
            EncryptedXml.ReplaceElement(element, encryptedXml.Encrypt(element, certificate), false);
    }

    /// <summary>
    /// Decrypts all encrypted elements in place; the key is found from the certificate named in
    /// each element's key info, in the certificate stores of the user and the machine.
    /// </summary>
    public static void Decrypt(this XmlDocument document)
    {
        new EncryptedXml(document).DecryptDocument();
    }
}
