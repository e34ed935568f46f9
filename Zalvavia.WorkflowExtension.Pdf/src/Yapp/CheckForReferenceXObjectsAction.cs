/*
 * Yapp-mode variant of the reference XObjects action: it reports CompatMode.Yapp through
 * _compatMode, keeps the same action id and the "PDF" category, and inherits all execution from
 * its base class.
 */
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Pdf.Yapp
{
    public class CheckForReferenceXObjectsAction : Pdf.CheckForReferenceXObjectsAction
    {
        protected override CompatMode _compatMode => CompatMode.Yapp;
        public CheckForReferenceXObjectsAction(IWorkflowEngine engine, IBackboneManager backboneManager, IPdfWorkflowContext context, ILogger<CheckForReferenceXObjectsAction> logger) : base(engine, backboneManager, context, logger)
        { }
        public override string Id => ActionIds.CheckForReferenceXObjects.ToString();
        public override string Category => "PDF";
    }
}
