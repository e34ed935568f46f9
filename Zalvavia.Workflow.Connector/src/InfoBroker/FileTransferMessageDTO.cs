using System.IO;

namespace Zalvavia.docuBridge.InfoBroker.API.Legacy.v4
{
    /// <summary>
    /// A file sent to docuBridge: where it goes (location and referenced file) and its bytes.
    /// </summary>
    public class FileTransferMessageDTO
    {
        public FileLocationTypeEnumDTO FileLocation { get; set; }
        public string ReferencedFile { get; set; }
        public bool unZip { get; set; }
        public string UserId { get; set; }
        public Stream FileByteStream { get; set; }
    }
}
