/*
 * Contract for checking an XML document's signature, optionally removing its node.
 */
using System.Xml;

namespace Zalvavia.Configuration
{
  public interface IXmlSignatureValidator
  {
    bool Check(XmlDocument document, bool removeSignatureNode = true);
  }
}
