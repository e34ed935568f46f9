/*
 * Yapp variant of the base Pdf FindAllJavaScriptAction: the base class does all the work, and this
 * class overrides only the compatibility mode, the Id and the category.
 */
using Zalvavia.PDFiumCore;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

using Microsoft.Extensions.Logging;


namespace Zalvavia.Workflow.Extension.Pdf.Yapp
{
    public class FindAllJavaScriptAction : Workflow.Extension.Pdf.FindAllJavaScriptAction
    {
        /// <summary>
        /// Any base code that reads _compatMode gets CompatMode.Yapp for this class.
        /// </summary>
        protected override CompatMode _compatMode => CompatMode.Yapp;

        public FindAllJavaScriptAction(IWorkflowEngine engine, IBackboneManager backboneManager, IPdfWorkflowContext context, ILogger<FindAllJavaScriptAction> logger) : base(engine, backboneManager, context, logger)
        { }
        public override string Id => ActionIds.FindAllJavaScript.ToString();

        public override string Category => "PDF";
    }
}
