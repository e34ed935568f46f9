// Stand-in for IKVM's java.io types (java.io.File, InputStream, OutputStream) as used by the
// engine's PdfRenderer; IKVM is not available.
using System;
using System.IO;

namespace java.io
{
    /// <summary>
    /// A file path.
    /// </summary>
    public class File(string path)
    {
        public string Path { get; } = System.IO.Path.GetFullPath(path);

        public java.net.URI toURI() => new(new Uri(Directory.Exists(Path) ? Path.TrimEnd('/') + "/" : Path));
    }

    /// <summary>
    /// A byte source; the stand-in reads from a .NET stream.
    /// </summary>
    public class InputStream(Stream stream)
    {
        internal Stream Stream { get; } = stream;
    }

    /// <summary>
    /// A byte sink that subclasses implement.
    /// </summary>
    public abstract class OutputStream
    {
        public abstract void write(int b);

        public virtual void write(byte[] b, int off, int len)
        {
            for (var i = off; i < off + len; i++)
                write(b[i]);
        }

        public virtual void write(byte[] b) => write(b, 0, b.Length);

        public virtual void flush() { }

        public virtual void close() { }
    }
}

namespace java.net
{
    /// <summary>
    /// A URI.
    /// </summary>
    public class URI(Uri uri)
    {
        public Uri Uri { get; } = uri;
    }
}

namespace ikvm.io
{
    /// <summary>
    /// Presents a .NET stream as a java.io.InputStream.
    /// </summary>
    public class InputStreamWrapper(Stream stream) : java.io.InputStream(stream), IDisposable
    {
        public void Dispose() { }
    }
}
