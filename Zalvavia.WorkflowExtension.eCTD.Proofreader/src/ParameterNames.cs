namespace Zalvavia.Workflow.Extension.eCTD.Proofreader
{
    /// <summary>
    /// Parameter's Names
    /// </summary>
    public static class ParameterNames
    {
        /// <summary>
        /// Backbone Key (optional)
        /// </summary>
        public const string BackboneId = "backbone_id";
        /// <summary>
        /// Report snapshot (*.xml)
        /// </summary>
        public const string ReportSnapshot = "report_snapshot";
        /// <summary>
        /// Rule that contains findings to fix
        /// </summary>
        public const string RuleWithFindings = "rule_with_findings";
        /// <summary>
        /// Ignore DTDs present in leaf elements? (default=false)
        /// </summary>
        public const string IgnoreDtd = "ignore_dtd"; // default=false
    }
}
