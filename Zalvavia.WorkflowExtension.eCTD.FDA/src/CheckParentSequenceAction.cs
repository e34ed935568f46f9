/*
 * Checks that every sequence named as related in an eCTD index file points to a parent submission
 * whose type matches a pattern, and reports a finding for each one that does not. Execute resolves
 * the index file, selects each related-sequence-number under
 * admin/application-information/submission, and asks the backbone manager for the parent's index
 * file. It then reads that parent's submission-type attribute and tests it against the
 * parent_types regex. A finding is recorded when the parent cannot be located, when its type
 * cannot be read, or when the type does not match.
 */
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Extension.eCTD.FDA;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using System.Xml;

namespace Zalvavia.Workflow.Extension.eCTD.FDA;

[SuppressMessage("Blocker Code Smell", "S112:General exceptions should never be thrown", Justification = "Manually Reviewed")]
[SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Manually Reviewed")]
public class CheckParentSequenceAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly IBackboneManager _backboneManager;

    /// <summary>
    /// These names are the parameters that Execute reads; parse_dtd is optional.
    /// </summary>
    public IEnumerable<string> Parameters { get; } = new HashSet<string> { "xml_file", "parent_types", "parse_dtd" };

    public CheckParentSequenceAction(IWorkflowEngine engine, IBackboneManager backboneManager)
    {
        _engine = engine;
        _backboneManager = backboneManager;
    }

    public string Id => ActionIds.CheckParentSequence.ToString();

    public string Category => "eCTD";

    public string Subject => "FDA";

    public string Name => "Check parent sequence";

    public string LicenseKey => "US_eCTD";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var xmlFile = parameters.GetParameterResolved("xml_file");
        // A null or empty parse_dtd value falls back to "true", so DTD parsing stays on unless it
        // is explicitly turned off.
        var parseDtdParam = parameters.GetParameterResolved("parse_dtd", false, "true") ?? "true";
        if (string.IsNullOrEmpty(parseDtdParam))
            parseDtdParam = "true";

        var parseDtd = _engine.BoolFromString(parseDtdParam);

        var parentTypes = parameters.GetParameterResolved("parent_types");

        // xml_file may name a backbone key or a file; if it resolves to nothing, the action ends
        // without recording a finding.
        xmlFile = _backboneManager.GetIndexFileFromBackboneKeyOrFile(action, xmlFile);
        if (string.IsNullOrEmpty(xmlFile)) return;

        var xmlDoc = _engine.GetXmlDocument(xmlFile, parseDtd);
        var nsmgr = _engine.GetXmlNameSpaceManager(xmlFile, parseDtd);
        // A missing namespace manager ends the action silently; a null document also ends it,
        // because relatedSeqNodes is then null at the check below.
        if (nsmgr == null) return;

        var relatedSeqNodes = xmlDoc?.SelectNodes("//admin/application-information/submission/related-sequence-number", nsmgr);

        if (relatedSeqNodes == null) return;

        foreach (XmlNode relatedSeqNode in relatedSeqNodes)
        {
            // Empty related-sequence entries are skipped without a finding.
            if (string.IsNullOrEmpty(relatedSeqNode.InnerText)) continue;

            var refSeq = relatedSeqNode.InnerText;

            // The parent index is looked up by the referenced sequence, relative to the current
            // index file; a failure is reported against the current file, not the parent.
            var parentIndexFile = _backboneManager.GetSpecifiedIndexFile(refSeq, xmlFile);
            if (string.IsNullOrEmpty(parentIndexFile))
            {
                _engine.Reporting.AddFinding(action, null, null, xmlFile, false, false, false,
                [
                    _engine.Localization.AddWrapper("i18n_txt_rpt_cannot_load_index_file_for_related_sequence", refSeq)
                ]);
                continue;
            }

            var parentXmlDoc = _engine.GetXmlDocument(parentIndexFile, parseDtd);
            var parentNsmgr = _engine.GetXmlNameSpaceManager(parentIndexFile, parseDtd);
            // This reads the parent's submission-type attribute; a missing document or a missing
            // attribute both lead to the finding below.
            var parentXmlNode = parentXmlDoc?.SelectSingleNode("//admin/application-information/submission/@submission-type", parentNsmgr);
            if (parentXmlNode == null)
            {
                _engine.Reporting.AddFinding(action, null, null, parentIndexFile, false, false, false,
                [
                    _engine.Localization.AddWrapper("i18n_txt_rpt_fda_cannot_get_parent_type")
                ]);
                continue;
            }

            // A null parent_types becomes an empty pattern, which matches every type, so no
            // mismatch is reported. IsMatch is unanchored: the pattern "abc" matches the type
            // "xabcx", so the pattern needs ^ and $ to require the whole value.
            var regex = new Regex(parentTypes ?? "");
            if (!regex.IsMatch(parentXmlNode.InnerText))
            {
                // The actual parent type is appended to the localized text so the finding shows
                // the value that failed.
                _engine.Reporting.AddFinding(action, null, null, parentIndexFile, false, false, false,
                [
                    _engine.Localization.AddWrapper("i18n_txt_rpt_fda_parent_subm_type") + parentXmlNode.InnerText
                ]);
                continue;
            }
        }
    }
}
