using System.IO;

namespace Zalvavia.SubmissionRepository.API.Client.v7
{
    /// <summary>
    /// A file answered by the repository; the caller reads and disposes the stream.
    /// </summary>
    public class FileResponse
    {
        public FileResponse(Stream stream) => Stream = stream;

        public Stream Stream { get; }
    }
}
