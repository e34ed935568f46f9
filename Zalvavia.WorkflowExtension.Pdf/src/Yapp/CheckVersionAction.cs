/*
 * Yapp variant of the base Pdf CheckVersionAction: the base class does all the work, and this
 * class overrides only the compatibility mode, the Id and the category.
 */
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

using Microsoft.Extensions.Logging;


namespace Zalvavia.Workflow.Extension.Pdf.Yapp
{
    public class CheckVersionAction : Workflow.Extension.Pdf.CheckVersionAction
    {
        /// <summary>
        /// Any base code that reads _compatMode gets CompatMode.Yapp for this class.
        /// </summary>
        protected override CompatMode _compatMode => CompatMode.Yapp;

        public CheckVersionAction(IWorkflowEngine engine, IBackboneManager backboneManager, IPdfWorkflowContext context, ILogger<CheckVersionAction> logger) : base(engine, backboneManager, context, logger)
        {
        }

        public override string Id => ActionIds.CheckVersion.ToString();

        public override string Category => "PDF";
    }
}
