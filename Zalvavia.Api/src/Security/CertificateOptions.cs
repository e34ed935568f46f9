/*
 * XML-bound choice of certificate source, either a file or a store, plus an already loaded
 * certificate that XML serialization skips. LoadCertificate checks that certificate first.
 */
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;

namespace Zalvavia.Api.Security;

public class CertificateOptions {
    [XmlElement("file")]
    public CertificateFromFileOptions File { get; set; }

    [XmlElement("store")]
    public CertificateFromStoreOptions Store { get; set; }

    [XmlIgnore]
    public X509Certificate2 Certificate { get; set; }
}
