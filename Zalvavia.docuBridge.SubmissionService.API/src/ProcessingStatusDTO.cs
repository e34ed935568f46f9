/*
 * Processing state of one item generation in a container, reported together with the state of its
 * folder.
 */
namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    public class ProcessingStatusDTO
    {
        public string ContainerID { get; set; }

        public string ItemID { get; set; }

        public int ItemGeneration { get; set; }

        public ProcessingState Status { get; set; }

        public ProcessingState FolderStatus { get; set; }
    }
}
