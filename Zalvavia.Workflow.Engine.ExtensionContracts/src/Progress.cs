namespace Zalvavia.Workflow.Engine.ExtensionContracts.v1
{
    public class Progress
    {
        /// <summary>
        /// Code a consumer can put in Unit to mark Current and Total as percentages.
        /// </summary>
        public const string UnitPercentI18NCode = "JOB_PROGRESS_UNIT_PERCENT";

        public int Current { get; set; }

        public int Total { get; set; }
        /// <summary>
        /// A message that is source of this progress
        /// </summary>
        public string Message { get; set; }

        public string Unit { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Allows progress to nest, for example one sub-step's progress inside an overall job's
        /// progress.
        /// </summary>
        public Progress InnerProgress { get; set; }

    }
}
