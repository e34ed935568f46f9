using System.IO;

namespace Zalvavia.docuBridge
{
    /// <summary>
    /// A file answered by a docuBridge service; the caller reads and disposes the stream.
    /// </summary>
    public class FileResponse
    {
        public FileResponse(Stream stream)
        {
            Stream = stream;
        }

        public Stream Stream { get; }
    }
}
