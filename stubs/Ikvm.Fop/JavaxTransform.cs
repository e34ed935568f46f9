// Stand-in for IKVM's javax.xml.transform (TransformerFactory, Transformer, StreamSource,
// SAXResult) as used by the engine's PdfRenderer: only the identity transform of an XSL-FO file
// into a FOP handler, which hands the file to the `fop` command (see Fop.cs).
namespace javax.xml.transform
{
    public class TransformerFactory
    {
        public static TransformerFactory newInstance() => new();

        public Transformer newTransformer() => new();
    }

    /// <summary>
    /// The identity transformer: passes the source document unchanged to the result.
    /// </summary>
    public class Transformer
    {
        public void transform(stream.StreamSource source, sax.SAXResult result) => result.Handler.Fop.Render(source.File.Path);
    }
}

namespace javax.xml.transform.stream
{
    public class StreamSource(java.io.File file)
    {
        internal java.io.File File { get; } = file;
    }
}

namespace javax.xml.transform.sax
{
    public class SAXResult(org.xml.sax.helpers.DefaultHandler handler)
    {
        internal org.xml.sax.helpers.DefaultHandler Handler { get; } = handler;
    }
}
