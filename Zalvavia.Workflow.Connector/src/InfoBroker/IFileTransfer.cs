using System.IO;
using Zalvavia.docuBridge.InfoBroker.API.Legacy.v4;

namespace Zalvavia.docuBridge.InfoBroker.API.Client.Legacy.v4
{
    /// <summary>
    /// Up- and download of the files that docuBridge objects reference.
    /// </summary>
    public interface IFileTransfer
    {
        void UploadFile(FileTransferMessageDTO message);

        /// <summary>
        /// The caller reads and closes the returned stream.
        /// </summary>
        Stream DownloadFile(string referencedFile);
    }
}
