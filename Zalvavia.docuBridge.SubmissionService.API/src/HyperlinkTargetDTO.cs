namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    /// <summary>
    /// Describes where a hyperlink points. Page fields are plain ints, so a missing value
    /// deserializes as 0.
    /// </summary>
    public class HyperlinkTargetDTO
    {
        /// <summary>
        /// ContainerId of target submission
        /// </summary>
        public string TargetContainerId { get; set; }

        /// <summary>
        /// Id of target node (ContainerId, SegmentId, EditionNo)
        /// </summary>
        public string TargetNodeId { get; set; }

        /// <summary>
        /// Generation of target node
        /// </summary>
        public int TargetNodeGeneration { get; set; }

        /// <summary>
        /// Block id of target node
        /// </summary>
        public string TargetObjectId { get; set; }

        /// <summary>
        /// Title of target node
        /// </summary>
        public string TargetTitle { get; set; }

        /// <summary>
        /// First absolute page of target node
        /// </summary>
        public int TargetNodeAbsolutePage { get; set; }

        /// <summary>
        /// Primary href filename fo target node content
        /// </summary>
        public string TargetRefFile { get; set; }

        /// <summary>
        /// First page of target node
        /// </summary>
        public int TargetNodeFirstPage { get; set; }

        /// <summary>
        /// Last page of target node
        /// </summary>
        public int TargetNodeLastPage { get; set; }
    }
}
