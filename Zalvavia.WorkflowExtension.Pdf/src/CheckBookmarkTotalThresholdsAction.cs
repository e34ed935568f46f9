/*
 * Counts the current PDF's bookmarks through the shared context and compares the count with a
 * threshold. When the count exceeds it, reports a finding and stores the count in a workflow
 * variable.
 */
using System;
using System.Collections.Generic;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using Zalvavia.Workflow.Common;

namespace Zalvavia.Workflow.Extension.Pdf;

public class CheckBookmarkTotalThresholdsAction(IWorkflowEngine engine, IBackboneManager backboneManager, IPdfWorkflowContext context, ILogger<CheckBookmarkTotalThresholdsAction> logger) : PdfiumAction(engine, backboneManager, context, logger), IWorkflowExtensionAction
{
    public IEnumerable<string> Parameters { get; } = new HashSet<string> { "link_type", "threshold", "save_result_to", "hide_findings" };

    public virtual string Id => ActionIds.CheckBookmarkTotalThresholds.ToString();

    public virtual string Category => "PDFIUM";

    public string Subject => "Bookmarks";

    public string Name => "Bookmark totals";

    public string LicenseKey => "PDF";

    public virtual void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string linkType = parameters.GetParameterResolved("link_type", false);
        string threshold = parameters.GetParameterResolved("threshold", false);
        bool hideFindings = _engine.BoolFromString(parameters.GetParameterResolved("hide_findings", false, "false"));
        string saveResultTo = parameters.GetParameterResolved("save_result_to", false, string.Empty);
        if (!string.IsNullOrEmpty(saveResultTo))
        {
            // The variable is reset to "0" first, so it keeps "0" unless the count exceeds the
            // threshold below.
            _engine.SetVariable(saveResultTo, "0");
        }

        if (!long.TryParse(threshold, out long maxThreshold))
        {
            // A missing or non-numeric threshold becomes -1, so any count, even 0, exceeds it and
            // is reported.
            maxThreshold = -1;
        }

        if (!Enum.TryParse(linkType, out LinkType type))
        {
            // A missing or unknown link_type falls back to notset and takes the first branch
            // below.
            type = LinkType.notset;
        }

        long totalBookmarkCount;
        if (type.Equals(LinkType.notset))
        {
            // all types
            totalBookmarkCount = _context.GetTotalBookmarksCount(type, false);
        }
        else
        {
            // not the set type
            totalBookmarkCount = _context.GetTotalBookmarksCount(type, true);
        }

        // The comparison is strictly greater. With threshold "10", a count of 10 gives no finding,
        // while a count of 12 reports "12" and stores "12".
        if (totalBookmarkCount > maxThreshold)
        {
            if (!hideFindings)
            {
                _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_total"), false, false, false, totalBookmarkCount.ToString());
            }
            if (!string.IsNullOrEmpty(saveResultTo))
            {
                _engine.SetVariable(saveResultTo, totalBookmarkCount.ToString());
            }
        }
    }
}
