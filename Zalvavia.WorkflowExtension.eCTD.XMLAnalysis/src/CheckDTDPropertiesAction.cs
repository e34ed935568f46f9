/*
 * Checks that an XML file's DOCTYPE system identifier matches a regular expression supplied as the
 * dtd_reference parameter. Execute resolves the file through the backbone manager and loads it
 * through the engine. It then reads the system id and ends with no finding, a case-sensitivity
 * finding or an invalid-path finding. An unresolved file ends silently, while a file that cannot
 * be loaded, or a document without a readable DOCTYPE, produces a finding.
 */
using System.Collections.Generic;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.eCTD.XMLAnalysis;

public class CheckDTDPropertiesAction : IWorkflowExtensionAction
{
    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "xml_file",
        "dtd_reference",
        "parse_dtd"
    };

    public CheckDTDPropertiesAction(
        IWorkflowEngine engine,
        IBackboneManager backboneManager)
        : base()
    {
        _engine = engine;
        _backboneManager = backboneManager;
    }
    
    public string Id => ActionIds.CheckDTDProperties.ToString();
    public string Category => "eCTD";
    public string Subject => "XML Analysis";
    public string Name => "Check DTD/MOD/Schema properties";
    public string LicenseKey => "eCTD";
    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var paramXmlFile = parameters.GetParameterResolved("xml_file");
        var paramDtdReference = parameters.GetParameterResolved("dtd_reference");
        // parse_dtd becomes a bool and is passed to both the document load and the
        // namespace-manager load, so both read the file the same way.
        var paramParseDtd = _engine.BoolFromString(parameters.GetParameterResolved("parse_dtd"));

        paramXmlFile = _backboneManager.GetIndexFileFromBackboneKeyOrFile(action, paramXmlFile, true);

        // An unresolved file produces no finding; the action simply ends.
        if (string.IsNullOrEmpty(paramXmlFile))
        {
            return;
        }

        var xDoc = _engine.GetXmlDocument(paramXmlFile, paramParseDtd);

        var nsmgr = _engine.GetXmlNameSpaceManager(paramXmlFile, paramParseDtd);

        if(nsmgr == null)
        {
            _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rpt_cannot_load_file"), true, false, false, paramXmlFile);

            return;
        }

        string? documentTypeSystemValue = null;

        try
        {
            // A document without a DOCTYPE has a null DocumentType, so reading SystemId throws and
            // the catch reports an invalid DTD path rather than letting the exception escape.
            documentTypeSystemValue = xDoc.DocumentType.SystemId;
        }
        catch
        {
            _engine.Reporting.AddFinding(action, null, null, _engine.RemoveAppPathFromPath(paramXmlFile, false), false, false, false, _engine.Localization.AddWrapper("i18n_txt_rpt_dtd_path_invalid") + _engine.Reporting.GetReportStringFromRegex(paramDtdReference));

            return;
        }


        // dtd_reference is treated as a regular expression, not a literal path, and IsMatch is
        // unanchored, so a system id that merely contains a match passes unless the pattern uses ^
        // and $. A match here ends the check with no finding.
        var rCorrectDtdPath = new System.Text.RegularExpressions.Regex(paramDtdReference);

        if (rCorrectDtdPath.IsMatch(documentTypeSystemValue!))
        {
            return;
        }

        // The inline (?i) makes the whole pattern case-insensitive, so a value differing only in
        // letter case (pattern "ectd\.dtd" against "ECTD.DTD") fails above but matches here and
        // gets the case-sensitive finding; anything else gets the plain invalid-path finding.
        var checkCorrectnessDtdPath = new System.Text.RegularExpressions.Regex("(?i)" + paramDtdReference);

        if (checkCorrectnessDtdPath.IsMatch(documentTypeSystemValue!.ToLower()))
        {
            _engine.Reporting.AddFinding(action, null, null, "DTD Reference", false, false, false, documentTypeSystemValue + " : " + _engine.Localization.AddWrapper("i18n_txt_rpt_dtd_path_invalid_casesensitive") + _engine.Reporting.GetReportStringFromRegex(paramDtdReference));
        }
        else
        {
            _engine.Reporting.AddFinding(action, null, null, "DTD Reference", false, false, false, documentTypeSystemValue + " : " + _engine.Localization.AddWrapper("i18n_txt_rpt_dtd_path_invalid") + _engine.Reporting.GetReportStringFromRegex(paramDtdReference));
        }
    }

    private readonly IWorkflowEngine _engine;
    private readonly IBackboneManager _backboneManager;

}
