/*
 * Identifies a version by document id, version id and version number.
 */
namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    public class VersionInfoDTO
    {
        public string DocumentId { get; set; }
        public string VersionId { get; set; }
        public string VersionNo { get; set; }
    }
}
