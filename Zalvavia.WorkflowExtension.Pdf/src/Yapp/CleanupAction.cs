/*
 * Yapp variant of the base Pdf CleanupAction: it inherits all of the base class's work and
 * overrides only the compatibility mode, the Id and the category.
 */
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;


namespace Zalvavia.Workflow.Extension.Pdf.Yapp
{
    public class CleanupAction : Workflow.Extension.Pdf.CleanupAction
    {
        /// <summary>
        /// Any base code that reads _compatMode gets CompatMode.Yapp for this class.
        /// </summary>
        protected override CompatMode _compatMode => CompatMode.Yapp;

        public CleanupAction(IWorkflowEngine engine, IBackboneManager backboneManager, IPdfWorkflowContext context, ILogger<CleanupAction> logger) : base(engine, backboneManager, context, logger)
        {
        }

        public override string Id => ActionIds.Cleanup.ToString();

        public override string Category => "PDF";
    }
}
