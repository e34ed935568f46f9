namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    /// <summary>
    /// Where auto-assignment placed an object: the node, the rule that applied and the path of
    /// node ids from the root.
    /// </summary>
    public class AutoAssignResultDTO
    {
        public string NodeId { get; set; }

        public string ObjectId { get; set; }

        public string OperationResult { get; set; }

        public string RuleApplied { get; set; }

        public string[] IdPath { get; set; }
    }
}
