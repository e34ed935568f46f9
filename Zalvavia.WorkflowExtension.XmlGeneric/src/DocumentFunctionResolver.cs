/*
 * Fetches external XML resources through the standard URL resolver, but if that fetch throws,
 * returns a UTF-8 stream holding an empty root element instead.
 */
using System;
using System.IO;
using System.Xml;

namespace Zalvavia.Workflow.Extension.XmlGeneric
{
    internal class DocumentFunctionResolver : XmlUrlResolver
    {
        public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn)
        {
            try
            {
                return base.GetEntity(absoluteUri, role, ofObjectToReturn);
            }
            catch
            {
                return new MemoryStream(System.Text.Encoding.UTF8.GetBytes("<root></root>"));
            }
        }
    }
}
