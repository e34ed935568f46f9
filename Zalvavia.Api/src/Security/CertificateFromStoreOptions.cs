/*
 * XML-bound settings for finding a certificate in an X509 certificate store. The location defaults
 * to LocalMachine and the store name defaults to My when those attributes are absent.
 */
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;

namespace Zalvavia.Api.Security;

public class CertificateFromStoreOptions {
    [XmlAttribute("x509FindType")]
    public X509FindType FindType { get; set; }

    [XmlAttribute("findValue")]
    public string FindValue { get; set; }

    [XmlAttribute("storeLocation")]
    public StoreLocation StoreLocation { get; set; } = StoreLocation.LocalMachine;

    [XmlAttribute("storeName")]
    public StoreName StoreName { get; set; } = StoreName.My;
}
