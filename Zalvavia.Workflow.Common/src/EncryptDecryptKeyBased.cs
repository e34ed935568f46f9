/*
 * Encrypts and decrypts elements of an XmlDocument in place with the XML Encryption classes,
 * drawing all key material from the shared KeyContainerXml secret. The RSA path wraps a random
 * 256-bit session key with an RSA key and stores it, under a key name, inside each EncryptedData.
 * The AES path derives its key from the secret, used as a password, with PBKDF2. Each encrypt
 * method replaces one matching element at a time and queries the document again until no match is
 * left. Each decrypt entry point tries candidate keys from the secret until one succeeds.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Common;

public static class EncryptDecryptKeyBased
{
    /// <summary>
    /// Holds the secret that every crypto method reads: RSA key XML for Encrypt_RSA, an XML list of
    /// keys for Decrypt_RSA, and a password or key list for the AES methods. It starts empty and is
    /// shared across the process, so callers must fill it before any of these calls.
    /// </summary>
    public static SecureString KeyContainerXml = new SecureString();

    /// <summary>
    /// Matches elements by tag name, or by XPath expression when useXPath is true. The first match
    /// is an outer element before any of its descendants, so matches nested inside it disappear
    /// when it is encrypted and never get their own EncryptedData.
    /// </summary>
    public static void Encrypt_RSA(ILogger logger, XmlDocument xDoc, string elementToEncrypt, string keyName, bool useXPath = false)
    {
        if (xDoc == null)
        {
            throw new ArgumentNullException(nameof(xDoc));
        }

        if (elementToEncrypt == null)
        {
            throw new ArgumentNullException(nameof(elementToEncrypt));
        }

        try
        {
            XmlNodeList xRoot;
            if (useXPath)
            {
                xRoot = xDoc.SelectNodes(elementToEncrypt);
            }
            else
            {
                xRoot = xDoc.GetElementsByTagName(elementToEncrypt);
            }

            if (xRoot == null)
            {
                return;
            }

            var symmetricKeyName = Guid.NewGuid().ToString();
            // A GUID container name gives each call its own CSP key container. PersistKeyInCsp is
            // set to false before Clear so that the imported key does not stay stored there.
            CspParameters cspParams = new CspParameters
            {
                KeyContainerName = symmetricKeyName
            };

            RSACryptoServiceProvider rsaKey = new RSACryptoServiceProvider(cspParams);
            rsaKey.FromXmlString(SecureStringToString(KeyContainerXml));

            // One 256-bit session key serves every element in this call, and only the IV is
            // regenerated per element. EncryptData places that IV at the front of the cipher
            // value, so decryption can recover it.
            RijndaelManaged symmetricKey = new RijndaelManaged();
            symmetricKey.KeySize = 256;

            while (xRoot.Count > 0)
            {
                EncryptedXml eXml = new EncryptedXml();
                symmetricKey.GenerateIV();
                byte[] encryptedElement = eXml.EncryptData(xRoot[0] as XmlElement, symmetricKey, false);

                EncryptedData edElement = new EncryptedData();
                edElement.Type = EncryptedXml.XmlEncElementUrl;
                // The GUID suffix keeps Ids unique when several elements are encrypted, so each
                // DataReference Uri ("#" + Id) points at exactly its own EncryptedData.
                edElement.Id = elementToEncrypt + Guid.NewGuid().ToString();
                edElement.EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncAES256Url);

                EncryptedKey ek = new EncryptedKey();
                // The session key is wrapped with PKCS#1 v1.5 padding (fOAEP false), which matches
                // the RSA 1.5 method URI written just below.
                byte[] encryptedKey = EncryptedXml.EncryptKey(symmetricKey.Key, rsaKey, false);

                ek.CipherData = new CipherData(encryptedKey);
                ek.EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncRSA15Url);

                DataReference dr = new DataReference();
                dr.Uri = "#" + edElement.Id;

                ek.AddReference(dr);

                edElement.KeyInfo.AddClause(new KeyInfoEncryptedKey(ek));

                KeyInfoName kin = new KeyInfoName();
                // This name must equal the name that Decrypt_RSA_SingleKey maps to its RSA key. A
                // null or empty keyName on both sides resolves to the same fixed default.
                kin.Value = string.IsNullOrEmpty(keyName) ? "jw_ev5_key" : keyName;

                ek.KeyInfo.AddClause(kin);

                edElement.CipherData.CipherValue = encryptedElement;

                try
                {
                    // Passing false replaces the whole element, tags included, rather than only
                    // its content.
                    EncryptedXml.ReplaceElement(xRoot[0] as XmlElement, edElement, false);
                }
                catch
                {
                }

                // The query runs again after each replacement because the replaced element no
                // longer matches. The loop ends once no match remains.
                if (useXPath)
                {
                    xRoot = xDoc.SelectNodes(elementToEncrypt);
                }
                else
                {
                    xRoot = xDoc.GetElementsByTagName(elementToEncrypt);
                }

                if (xRoot == null || xRoot.Count == 0)
                {
                    break;
                }
            }

            rsaKey.PersistKeyInCsp = false;

            rsaKey.Clear();
            symmetricKey.Clear();
        }
        catch (Exception e)
        {
            logger.LogError(e, e.Message);
            throw;
        }
    }

    /// <summary>
    /// Tries each RSAKeyValue element in the secret's XML in document order and stops at the first
    /// key that decrypts the document. A failing key just moves on to the next one. If no key
    /// succeeds, an exception is thrown, and this also happens when the secret holds no RSAKeyValue
    /// element.
    /// </summary>
    public static void Decrypt_RSA(XmlDocument xDoc, string keyName, ILogger logger)
    {
        if (xDoc == null)
        {
            throw new ArgumentNullException(nameof(xDoc));
        }

        XmlDocument xKeys = new XmlDocument();
        xKeys.LoadXml(SecureStringToString(KeyContainerXml));
        XmlNodeList rknodes = xKeys.SelectNodes("//RSAKeyValue");

        bool bDone = false;

        foreach (XmlNode cur in rknodes)
        {
            if (string.IsNullOrEmpty(cur.OuterXml))
            {
                continue;
            }

            try
            {
                // A null keyName falls back to the id attribute of the key's parent element, so a
                // parent with id="a" gives key name "a". An empty string is not null, so it passes
                // through and maps to the default name.
                Decrypt_RSA_SingleKey(xDoc, keyName ?? cur.ParentNode.Attributes["id"].Value, StringToSecureString(cur.OuterXml), logger);
                bDone = true;
                break;
            }
            catch
            {
            }
        }

        if (!bDone)
        {
            throw new Exception("RSA101");
        }
    }

    public static void Decrypt_RSA_SingleKey(XmlDocument xDoc, string keyName, SecureString theKey, ILogger logger)
    {
        if (xDoc == null)
        {
            throw new ArgumentNullException(nameof(xDoc));
        }

        if (theKey == null)
        {
            throw new ArgumentNullException(nameof(theKey));
        }

        try
        {
            var tempKeyContainer = Guid.NewGuid().ToString();
            CspParameters cspParams = new CspParameters
            {
                KeyContainerName = tempKeyContainer
            };

            using RSACryptoServiceProvider rsaKey = new RSACryptoServiceProvider(cspParams);
            // The temporary container is marked non-persistent before the key is imported, and the
            // using declaration disposes the provider when the method ends.
            rsaKey.PersistKeyInCsp = false;
            rsaKey.FromXmlString(SecureStringToString(theKey));

            EncryptedXml eXml = new EncryptedXml(xDoc);

            // DecryptDocument looks up each EncryptedKey's KeyName in this mapping to unwrap the
            // session key, then decrypts every EncryptedData in the document.
            eXml.AddKeyNameMapping(
                string.IsNullOrEmpty(keyName) ? "jw_ev5_key" : keyName, (object)rsaKey);
            eXml.DecryptDocument();
        }
        catch (Exception e)
        {
            logger.LogError(e, e.Message);
            throw;
        }
    }

    /// <summary>
    /// Only an IOException is logged here before being rethrown; any other exception propagates
    /// without logging.
    /// </summary>
    public static void Encrypt_AES(XmlDocument xDoc, string elementToEncrypt, ILogger logger, bool useXPath = false)
    {
        if (xDoc == null)
        {
            throw new ArgumentNullException(nameof(xDoc));
        }

        if (elementToEncrypt == null)
        {
            throw new ArgumentNullException(nameof(elementToEncrypt));
        }

        try
        {
            XmlNodeList xRoot;
            if (useXPath)
            {
                xRoot = xDoc.SelectNodes(elementToEncrypt);
            }
            else
            {
                xRoot = xDoc.GetElementsByTagName(elementToEncrypt);
            }

            if (xRoot == null)
            {
                return;
            }

            AesCryptoServiceProvider symmetricKey = new AesCryptoServiceProvider();

            // With a fixed salt, the derived key depends only on the secret, so
            // Decrypt_AES_SingleKey derives the same key from the same password.
            byte[] saltBytes = Encoding.UTF8.GetBytes(@"SALT_PLACEHOLDER");

            Rfc2898DeriveBytes k1 = new Rfc2898DeriveBytes(SecureStringToString(KeyContainerXml), saltBytes);

            symmetricKey.Padding = PaddingMode.ISO10126;
            // Derived bytes are consumed in sequence: first BlockSize/8 = 16 bytes for the IV,
            // then KeySize/8 = 32 bytes for the key at the default 256-bit size.
            // Decrypt_AES_SingleKey takes them in the same order, so swapping these two calls in
            // only one place would produce a different key.
            symmetricKey.IV = k1.GetBytes(symmetricKey.BlockSize / 8);
            symmetricKey.Key = k1.GetBytes(symmetricKey.KeySize / 8);

            while (xRoot.Count > 0)
            {
                EncryptedXml eXml = new EncryptedXml();

                // The derived IV is replaced by a random one for each element. EncryptData stores
                // that IV at the front of the cipher value.
                symmetricKey.GenerateIV();
                byte[] encryptedElement = eXml.EncryptData(xRoot[0] as XmlElement, symmetricKey, false);

                // Unlike the RSA path, no KeyInfo is written, so decryption depends entirely on
                // re-deriving the same key from the password.
                EncryptedData edElement = new EncryptedData();
                edElement.Type = EncryptedXml.XmlEncElementUrl;
                edElement.EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncAES256Url);
                edElement.CipherData.CipherValue = encryptedElement;

                try
                {
                    EncryptedXml.ReplaceElement(xRoot[0] as XmlElement, edElement, false);
                }
                catch
                {
                }

                if (useXPath)
                {
                    xRoot = xDoc.SelectNodes(elementToEncrypt);
                    if (xRoot.Count == 0)
                    {
                        break;
                    }
                }
                else
                {
                    xRoot = xDoc.GetElementsByTagName(elementToEncrypt);
                    if (xRoot.Count == 0)
                    {
                        break;
                    }
                }
            }
        }
        catch (IOException e)
        {
            logger.LogError(e, e.Message);
            throw;
        }
    }

    /// <summary>
    /// If the secret starts with "&lt;keys&gt;", the inner text of each AESKeyValue element is a
    /// separate password, tried in order. For example,
    /// "&lt;keys&gt;&lt;AESKeyValue&gt;one&lt;/AESKeyValue&gt;&lt;AESKeyValue&gt;two&lt;/AESKeyValue&gt;&lt;/keys&gt;"
    /// tries "one" and then "two". Otherwise the whole secret is a single password. Failing
    /// candidates are skipped, and an exception is thrown if none works.
    /// </summary>
    public static void Decrypt_AES(XmlDocument xDoc, ILogger logger)
    {
        if (xDoc == null)
        {
            throw new ArgumentNullException(nameof(xDoc));
        }

        XmlDocument xKeys = new XmlDocument();
        string keys = SecureStringToString(KeyContainerXml);
        bool bDone = false;

        if (keys.StartsWith(@"<keys>"))
        {
            xKeys.LoadXml(keys);
            XmlNodeList rknodes = xKeys.SelectNodes(@"//AESKeyValue");

            foreach (XmlNode cur in rknodes)
            {
                if (string.IsNullOrEmpty(cur.OuterXml))
                {
                    continue;
                }

                try
                {
                    Decrypt_AES_SingleKey(xDoc, StringToSecureString(cur.InnerText), logger);
                    bDone = true;
                    break;
                }
                catch
                {
                }
            }
        }
        else
        {
            try
            {
                Decrypt_AES_SingleKey(xDoc, StringToSecureString(keys), logger);
                bDone = true;
            }
            catch
            {
            }
        }

        if (!bDone)
        {
            throw new Exception(@"AES101");
        }
    }

    public static void Decrypt_AES_SingleKey(XmlDocument xDoc, SecureString theKey, ILogger logger)
    {
        if (xDoc == null)
        {
            throw new ArgumentNullException(nameof(xDoc));
        }

        if (theKey == null)
        {
            throw new ArgumentNullException(nameof(theKey));
        }

        try
        {
            XmlNodeList xRoot = xDoc.GetElementsByTagName("EncryptedData");
            if (xRoot.Count == 0)
            {
                // A document with nothing to decrypt returns without error, so Decrypt_AES counts
                // the first candidate it tries as a success.
                return;
            }

            AesCryptoServiceProvider symmetricKey = new AesCryptoServiceProvider();

            byte[] saltBytes = Encoding.UTF8.GetBytes(@"SALT_PLACEHOLDER");

            Rfc2898DeriveBytes k1 = new Rfc2898DeriveBytes(SecureStringToString(theKey), saltBytes);

            symmetricKey.Padding = PaddingMode.ISO10126;
            symmetricKey.IV = k1.GetBytes(symmetricKey.BlockSize / 8);
            symmetricKey.Key = k1.GetBytes(symmetricKey.KeySize / 8);

            while (xRoot.Count > 0)
            {
                EncryptedXml exml = new EncryptedXml(xDoc);
                EncryptedData eXml = new EncryptedData();
                eXml.LoadXml(xRoot[0] as XmlElement);
                // DecryptData takes the IV from the start of the cipher value, not from the
                // derived IV set above. ReplaceData then parses the plaintext as XML and puts it
                // where the EncryptedData element was. An exception from either call is logged and
                // rethrown, which lets Decrypt_AES move on to its next key.
                byte[] rawData = exml.DecryptData(eXml, symmetricKey);
                exml.ReplaceData(xRoot[0] as XmlElement, rawData);

                // Queried again because the replaced element is gone, so the loop stops once no
                // EncryptedData remains.
                xRoot = xDoc.GetElementsByTagName("EncryptedData");
            }
        }
        catch (Exception e)
        {
            logger.LogError(e, e.Message);
            throw;
        }
    }

    /// <summary>
    /// Returns true when any element named EncryptedData exists. Any exception, such as one caused
    /// by a null document, yields false.
    /// </summary>
    public static bool IsEncrypted(XmlDocument xDoc)
    {
        try
        {
            XmlNodeList encryptionData = xDoc.GetElementsByTagName("EncryptedData");
            return encryptionData.Count > 0;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Copies characters one at a time. An empty string gives an empty SecureString, and null input
    /// throws when Length is read.
    /// </summary>
    public static SecureString StringToSecureString(string input)
    {
        SecureString ss = new SecureString();
        int cc = input.Length;

        foreach (char ch in input.ToCharArray(0, cc))
        {
            ss.AppendChar(ch);
        }

        return ss;
    }

    public static string SecureStringToString(SecureString input)
    {
        // Marshals the secret into an unmanaged BSTR and copies it into an ordinary managed
        // string. The unmanaged copy is zeroed and freed right after.
        return PtrToStringBstr(SecureStringToBstr(input));
    }

    private static IntPtr SecureStringToBstr(SecureString ss)
    {
        return Marshal.SecureStringToBSTR(ss);
    }

    private static string PtrToStringBstr(IntPtr ptr)
    {
        string str = Marshal.PtrToStringBSTR(ptr);
        // Zeroing wipes the unmanaged plaintext. The read must come first, because the pointer is
        // invalid once it has been freed.
        Marshal.ZeroFreeBSTR(ptr);
        return str;
    }
}
