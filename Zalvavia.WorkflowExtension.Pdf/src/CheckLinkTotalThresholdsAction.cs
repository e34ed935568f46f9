/*
 * Compares a hyperlink count obtained from the workflow context against a numeric threshold and
 * reports the count when it exceeds the threshold. The link_type parameter selects which count is
 * requested and falls back to LinkType.notset when it does not name an enum member. The result
 * variable is preset to "0", so it holds the real count only when the threshold is exceeded.
 */
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace Zalvavia.Workflow.Extension.Pdf
{
    public class CheckLinkTotalThresholdsAction : PdfiumAction, IWorkflowExtensionAction
    {
        public System.Collections.Generic.IEnumerable<string> Parameters { get; } = new HashSet<string> { "link_type", "threshold", "save_result_to", "hide_findings" };
        public CheckLinkTotalThresholdsAction(IWorkflowEngine engine, IBackboneManager backboneManager, IPdfWorkflowContext context, ILogger<CheckLinkTotalThresholdsAction> logger) : base(engine, backboneManager, context, logger) { }
        public virtual string Id => ActionIds.CheckLinkTotalThresholds.ToString();

        public virtual string Category => "PDFIUM";
        public string Subject => "Hyperlinks";
        public string Name => "Hyperlink totals";
        public string LicenseKey => "PDF";

        public virtual void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            string linkType = parameters.GetParameterResolved("link_type");
            string maximumThreshold = parameters.GetParameterResolved("threshold");
            bool hideFindings = _engine.BoolFromString(parameters.GetParameterResolved("hide_findings", false, "false"));
            string saveResultTo = parameters.GetParameterResolved("save_result_to", false, string.Empty);
            if (!string.IsNullOrEmpty(saveResultTo))
            {
                _engine.SetVariable<string>(saveResultTo, "0");
            }
            long maxThreshold;
            // A missing or unparsable threshold becomes -1, so any count of zero or more exceeds
            // it. For example, threshold "abc" with 0 links still adds a finding that shows 0.
            if (!long.TryParse(maximumThreshold, out maxThreshold))
            {
                maxThreshold = -1;
            }
            LinkType type;
            if (!Enum.TryParse<LinkType>(linkType, out type))
            {
                type = LinkType.notset; // set to total link count.
            }
            long totalLinkCount;
            // notset asks the context for the count with the second argument false; any named link
            // type passes true.
            if (type.Equals(LinkType.notset))
            {
                totalLinkCount = _context.GetTotalHyperlinksCount(type, false);
            }
            else
            {
                totalLinkCount = _context.GetTotalHyperlinksCount(type, true);
            }
            // The comparison is strictly greater: a count equal to the threshold adds no finding
            // and leaves the variable at "0".
            if (totalLinkCount > maxThreshold)
            {
                if (!hideFindings)
                {
                    _engine.Reporting.AddFinding(action, detail: null, modParams: null, subjectDetailsText: _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_total"), overrideActivitySubject: false, useRawText: false, allowDuplicates: false, new string[] { totalLinkCount.ToString() });
                }
                if (!string.IsNullOrEmpty(saveResultTo))
                {
                    _engine.SetVariable<string>(saveResultTo, totalLinkCount.ToString());
                }
            }
        }
    }
}
