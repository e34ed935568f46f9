/*
 * XML-bound settings naming a certificate file path and its optional password.
 */
using System.Xml.Serialization;

namespace Zalvavia.Api.Security;

public class CertificateFromFileOptions {
    [XmlAttribute("path")]
    public string Path { get; set; }

    [XmlAttribute("password")]
    public string Password { get; set; }
}
