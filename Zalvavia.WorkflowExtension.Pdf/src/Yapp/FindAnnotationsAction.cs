/*
 * Yapp variant of the base Pdf FindAnnotationsAction: it inherits all of the base class's work and
 * overrides only the compatibility mode, the Id and the category.
 */
using Zalvavia.PDFiumCore;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

using Microsoft.Extensions.Logging;


namespace Zalvavia.Workflow.Extension.Pdf.Yapp
{
    public class FindAnnotationsAction : Workflow.Extension.Pdf.FindAnnotationsAction
    {
        /// <summary>
        /// Any base code that reads _compatMode gets CompatMode.Yapp for this class.
        /// </summary>
        protected override CompatMode _compatMode => CompatMode.Yapp;

        public FindAnnotationsAction(IWorkflowEngine engine, IBackboneManager backboneManager, IPdfWorkflowContext context, ILogger<FindAnnotationsAction> logger) : base(engine, backboneManager, context, logger)
        { }

        public override string Id => ActionIds.FindAnnotations.ToString();

        public override string Category => "PDF";
    }
}
