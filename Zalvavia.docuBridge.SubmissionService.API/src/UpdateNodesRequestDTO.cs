/*
 * Batch requests that pair a list of ids with one node update, or with one annotation data change.
 */
namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    public class UpdateNodesRequestDTO
    {
        public string[] Ids { get; set; }

        public NodeUpdateDTO Update { get; set; }
    }

    public class BatchUpdateAnnotationsRequestDTO
    {
        public string[] Ids { get; set; }

        public AnnotationUpdateDataDTO Data { get; set; }
    }
}
