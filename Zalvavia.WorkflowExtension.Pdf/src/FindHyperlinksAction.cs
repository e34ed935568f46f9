/*
 * Lists, counts or screens the hyperlinks of one PDF using a type filter, a destination pattern
 * and a syntax pattern. Execute parses type_list into three LinkType bit masks (accepted, needed,
 * excluded), opens the document, and asks the context for the file's links. In "excessiveusage"
 * mode it only compares the distinct link count with a threshold. Otherwise it reports links that
 * pass MeetsRequirements and MatchesDestination, and separately reports links whose raw
 * destination matches invalid_link_syntax through LinkHasUriTarget. Reported links can be
 * collected into an XML document under a root element and stored in engine variables, together
 * with the total and matching counts.
 */
using Microsoft.Extensions.Logging;
using Zalvavia.PDFiumCore;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using System.Text.RegularExpressions;
using System.Xml;

namespace Zalvavia.Workflow.Extension.Pdf;

public class FindHyperlinksAction : PdfiumAction, IWorkflowExtensionAction
{
    public IEnumerable<string> Parameters { get; } = new HashSet<string> { "pdf", "ignore_file_list", "type_list", "threshold", "weblink_pattern", "deep_tree_scan", "show_ignored", "invalid_link_syntax", "save_count_to", "destination_pattern", "save_matching_count_to", "hide_findings", "save_result_to" };

    public FindHyperlinksAction(Engine.ExtensionContracts.v1.IWorkflowEngine engine, IBackboneManager backboneManager, IPdfWorkflowContext context, ILogger<FindHyperlinksAction> logger)
        : base(engine, backboneManager, context, logger)
    {
    }

    public virtual string Id => ActionIds.FindHyperlinks.ToString();
    public virtual string Category => "PDFIUM";
    public string Subject => "Hyperlinks";
    public string Name => "Find Hyperlinks";
    public string LicenseKey => "PDF";

    public virtual void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var file = parameters.GetParameterResolvedEx("pdf") ?? string.Empty;
        var ignoreFileList = parameters.GetParameter("ignore_file_list");
        var typeList = parameters.GetParameterResolved("type_list") ?? string.Empty;
        var showIgnored = _engine.BoolFromString(parameters.GetParameter("show_ignored", "false"));
        var processMultiActions = _engine.BoolFromString(parameters.GetParameterResolved("process_multi_actions", defaultValue: "false"));
        // The threshold stays a string until the excessive-usage branch parses it; a blank value
        // is replaced here, and a non-numeric one falls back to 30000 there.
        var threshold = parameters.GetParameterResolved("threshold", defaultValue: "30000");
        if (string.IsNullOrEmpty(threshold))
        {
            threshold = "30000";
        }

        var saveCountTo = parameters.GetParameterResolved("save_count_to");
        var saveMatchingCountTo = parameters.GetParameterResolved("save_matching_count_to");
        var deepTreeScan = _engine.BoolFromString(parameters.GetParameterResolved("deep_tree_scan", defaultValue: "false"));
        var linkSyntaxRegEx = parameters.GetParameterResolved("invalid_link_syntax", escape: true);
        var weblinkRegEx = parameters.GetParameterResolved("weblink_pattern", escape: true);
        var destinationPattern = parameters.GetParameterResolved("destination_pattern", escape: true);
        var hideFindings = _engine.BoolFromString(parameters.GetParameterResolved("hide_findings", defaultValue: "false"));
        var saveResultTo = parameters.GetParameterResolved("save_result_to").Trim();
        var saveSuccessTo = parameters.GetParameterResolved("save_success_to");
        var saveErrorTo = parameters.GetParameterResolved("save_error_to");
        var caseSensitive = parameters.GetParameterResolved("case_sensitive");
        // Cleared before the ignore check, so a skipped or unloadable file leaves the result
        // empty.
        if (!string.IsNullOrEmpty(saveResultTo))
        {
            _engine.SetVariable(saveResultTo, string.Empty);
        }

        if (_context.IgnoreThisDocument(action, parameters.GetImplementationIndex(), true, file, ignoreFileList, showIgnored, _logger))
        {
            return;
        }

        // all types for "excessive usage" scan
        var typesAccepted = LinkType.notset;
        var typesNeeded = LinkType.notset;
        var typesExcluded = LinkType.notset;

        // An exact, case-sensitive comparison: only the whole value "excessiveusage" selects the
        // count-only mode and bypasses type parsing.
        var scanAllLinks = typeList.Equals("excessiveusage");

        if (!scanAllLinks)
        {
            // An empty list or "*" leaves all three masks notset. Example, for type names A, B and
            // C: "A,+B,-C" gives accepted A|B, needed B and excluded C. An entry that is not a
            // LinkType name makes Enum.Parse throw before the document is opened.
            if (!string.IsNullOrEmpty(typeList) && !typeList.Equals("*"))
            {
                foreach (var linkType in typeList.Split(','))
                {
                    // A leading minus excludes, a leading plus both accepts and requires, and
                    // anything else only accepts; the sign is stripped before parsing.
                    var include = linkType.StartsWith('-') ? -1 : linkType.StartsWith('+') ? 1 : 0;
                    var link = Enum.Parse<LinkType>(include == 0 ? linkType : linkType.Substring(1));
                    switch (include)
                    {
                        case -1:
                            typesExcluded |= link;
                            break;
                        case 0:
                            typesAccepted |= link;
                            break;
                        case 1:
                            typesAccepted |= link;
                            typesNeeded |= link;
                            break;
                    }
                }
            }
        }

        PdfDocument doc;
        try
        {
            doc = _context.LoadPdfFile(_compatMode, file);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, ex.Message);
            // A missing file is only logged; other load failures go through HandleError. Unlike
            // the result variable, the success and error variables are not primed beforehand.
            if (!Common.PdfFileNotFound(ex, file))
            {
                _engine.HandleError(action: action, saveSuccessTo: saveSuccessTo, saveErrorTo: saveErrorTo, reportError: !hideFindings, subject: _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), wrappedErrorText: file);
            }
            return;
        }

        using (doc)
        {
            // "destproblem" anywhere in the type list is passed on as a flag, even inside a longer
            // list.
            // The full list also in "excessive usage" mode: its count is checked below, and a
            // count-only list (empty) would be cached as this file's links.
            var links = _context.GetHyperlinks(file, doc, processMultiActions, caseSensitive!, typeList.Contains("destproblem"), false, _logger).ToArray();
            var linksXml = new XmlDocument();
            linksXml.AppendChild(linksXml.Child("root"));

            // Entries are de-duplicated by ID, so several entries sharing an ID count as one link
            // here and are reported once below.
            var totalLinksCount = links.DistinctBy(info => info.ID).Count();
            var invalidTargetCount = 0;

            if (scanAllLinks)
            {
                // For a threshold of 0, any document with at least one link is reported with the
                // plain "with links" text; a positive limit is named in the message. Example: with
                // a limit of 100 and 150 distinct links, the finding carries "150".
                var limit = int.TryParse(threshold, out var result) ? result : 30000;
                if (!hideFindings)
                {
                    if (totalLinksCount > limit)
                    {
                        var exceeds = limit > 0 ? _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_link_threshold", limit.ToString()) : _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_with_links");
                        _engine.Reporting.AddFindingPdf(action, file, exceeds, overrideActivitySubject: false, file, totalLinksCount.ToString());
                    }

                    // The info line shows a total taken from the context, not this file's count;
                    // it is skipped along with the findings when hide_findings is set.
                    _engine.Reporting.UpdateInfo(action.Activity.Guid, _engine.Localization.Get("i18n_txt_rpt_pdf_links_total"), _context.GetTotalHyperlinksCount(LinkType.notset, false).ToString());
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(typeList))
                {
                    // Type findings are produced only when no invalid_link_syntax pattern is set,
                    // except for "*", which lists every link regardless of the masks or the
                    // destination pattern.
                    var shouldShow = !string.IsNullOrEmpty(typeList) && string.IsNullOrEmpty(linkSyntaxRegEx);
                    foreach (var info in links.Where(info => typeList == "*" || (shouldShow && MeetsRequirements(info, typesAccepted, typesNeeded, typesExcluded) && MatchesDestination(info, destinationPattern))).DistinctBy(info => info.ID))
                    {
                        if (!hideFindings)
                        {
                            // Pages are zero-padded to six digits, so page 7 is written as
                            // "000007".
                            _engine.Reporting.AddFindingPdf(action: action, file, string.Empty, overrideActivitySubject: false, file, info.Page.ToString("000000"), info.Target);
                        }

                        if (!string.IsNullOrEmpty(saveResultTo))
                        {
                            info.AddLinkToVar(linksXml, false);
                        }

                        // This counter is what save_matching_count_to receives; it stays 0 in
                        // excessive-usage mode and does not include syntax matches.
                        invalidTargetCount++;
                    }
                }

                if (!string.IsNullOrEmpty(linkSyntaxRegEx))
                {
                    // Syntax matches are reported with the raw destination text instead of the
                    // resolved target; they are added to the XML but not counted.
                    foreach (var info in links.Where(info => LinkHasUriTarget(info, linkSyntaxRegEx)).DistinctBy(info => info.ID))
                    {
                        if (!hideFindings)
                        {
                            _engine.Reporting.AddFindingPdf(action: action, file, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_hyperlink_format_problem"), overrideActivitySubject: false, file, info.Page.ToString("000000"), info.DestRawTillNullCharacter);
                        }

                        if (!string.IsNullOrEmpty(saveResultTo))
                        {
                            info.AddLinkToVar(linksXml, false);
                        }
                    }
                }
            }

            if (!string.IsNullOrEmpty(saveCountTo))
            {
                _engine.SetVariable(saveCountTo, totalLinksCount.ToString());
            }

            if (!string.IsNullOrEmpty(saveMatchingCountTo))
            {
                _engine.SetVariable(saveMatchingCountTo, invalidTargetCount.ToString());
            }

            if (!string.IsNullOrEmpty(saveResultTo))
            {
                // Stores the whole XML document, which is an empty root element when nothing was
                // collected.
                _engine.SetVariableWithIndirection(saveResultTo, linksXml.OuterXml);
            }
        }
    }

    /// <summary>
    /// All three mask tests must pass, and a notset mask disables its test. The accepted test needs
    /// any shared bit, the needed test needs all of its bits, and the excluded test allows none.
    /// Example: with accepted A|B, needed B and excluded C, a link of type A|B passes, type A fails
    /// the needed test, and type B|C fails the exclusion.
    /// </summary>
    private bool MeetsRequirements(LinkInfo info, LinkType typesAccepted, LinkType typesNeeded, LinkType typesExcluded)
    {
        if (typesAccepted == LinkType.notset || (info.LinkType & typesAccepted) != 0)
        {
            if (typesNeeded == LinkType.notset || (info.LinkType & typesNeeded) == typesNeeded)
            {
                if (typesExcluded == LinkType.notset || (info.LinkType & typesExcluded) == 0)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// An empty pattern accepts every link; otherwise Regex.IsMatch looks for a match anywhere in
    /// FullTargetPath, case-sensitively, and a malformed pattern throws.
    /// </summary>
    private bool MatchesDestination(LinkInfo info, string destinationPattern)
    {
        if (string.IsNullOrEmpty(destinationPattern))
        {
            return true;
        }

        return Regex.IsMatch(info.FullTargetPath, destinationPattern);
    }

    /// <summary>
    /// Links without a raw destination never match; the pattern is applied to the raw destination
    /// cut off at its first null character.
    /// </summary>
    private bool LinkHasUriTarget(LinkInfo info, string linkSyntaxRegEx)
    {
        return !string.IsNullOrEmpty(info.DestRaw) && Regex.IsMatch(info.DestRawTillNullCharacter, linkSyntaxRegEx);
    }
}
