using Zalvavia.PDFiumCore;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

using System.Collections.Generic;

namespace Zalvavia.Workflow.Extension.Pdf.Yapp
{
    /// <summary>
    /// Standalone text-extraction action built on PdfiumAction, with its catalogue details declared
    /// here rather than inherited.
    /// </summary>
    public class ExtractPDFTextAction : PdfiumAction, IWorkflowExtensionAction
    {
        /// <summary>
        /// A HashSet, so each parameter name appears once and the listed order is not kept.
        /// </summary>
        public IEnumerable<string> Parameters { get; } = new HashSet<string>()
        {
            "pdf", "ignore_file_list", "show_ignored", "text_length", "random_selection", "random_text_min_length",
            "random_text_max_length", "report_error", "save_text_to_var", "save_text_to_file",
            "save_error_to", "save_success_to", "save_char_count_to", "warn_if_less_chars_found"
        };

        public ExtractPDFTextAction(IWorkflowEngine engine, IBackboneManager backboneManager, IPdfWorkflowContext context, ILogger<ExtractPDFTextAction> logger) : base(engine, backboneManager, context, logger)
        { }

        /// <summary>
        /// Virtual so that derived variants can register under a different id or category.
        /// </summary>
        public virtual string Id => ActionIds.ExtractPDFText.ToString();

        /// <summary>
        /// "PDFIUM" here, unlike the "PDF" category of the other Yapp actions.
        /// </summary>
        public virtual string Category => "PDFIUM";

        public string Subject => "Misc";

        public string Name => "Extract Text";

        public string LicenseKey => "PDF";
    }
}
