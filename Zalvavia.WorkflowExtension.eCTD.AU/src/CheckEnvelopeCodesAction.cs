/*
 * Checks one envelope element of an eCTD XML file against a code definition XML: the element's
 * code and code-version must have a matching item and version, and each {item:format} placeholder
 * in the item's text must have a data child whose text matches that format's regular expression.
 * Missing or mismatched values and evaluation errors become report findings; a missing input or
 * lookup ends the action silently.
 */
using System.Text.RegularExpressions;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.eCTD.AU;

public class CheckEnvelopeCodesAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly IBackboneManager _backboneManager;
    private readonly ILogger<CheckEnvelopeCodesAction> _logger;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "xml_file",
        "code_file",
        "element",
        "parse_dtd",
    };

    public CheckEnvelopeCodesAction(IWorkflowEngine engine,
        IBackboneManager backboneManager,
        ILogger<CheckEnvelopeCodesAction> logger)
    {
        _engine = engine;
        _backboneManager = backboneManager;
        _logger = logger;
    }

    public string Id => ActionIds.CheckEnvelopeCodes.ToString();
    public string Category => MetaDataConstants.Category;
    public string Subject => MetaDataConstants.SubjectAu;
    public string Name => "Check Envelope Element Codes";
    public string? LicenseKey => "eCTD";

    public void Execute(IWorkflowAction action,
        IActionParameters parameters)
    {
        //file to check
        var xmlFilespec = parameters.GetParameterResolved("xml_file", false, string.Empty);
        var codes = parameters.GetParameterResolved("code_file", false, string.Empty);
        var elementName = parameters.GetParameterResolved("element", false,
            string.Empty); // Element name in eCTD module 1 which must be verified
        var parseDtd = _engine.BoolFromString(
            parameters.GetParameterResolved("parse_dtd", false));

        // xml_file may name a backbone key or a file; it is replaced by the resolved index file
        // path, and an empty result ends the action.
        xmlFilespec = _backboneManager.GetIndexFileFromBackboneKeyOrFile(action, xmlFilespec, true);

        if (string.IsNullOrEmpty(xmlFilespec)) return;

        if (string.IsNullOrEmpty(elementName)) return;

        if (string.IsNullOrEmpty(codes)) return;

        if (!File.Exists(codes)) return;

        //Load file
        var xDoc = _engine.GetXmlDocument(xmlFilespec, parseDtd);
        var xNsMgr = _engine.GetXmlNameSpaceManager(xmlFilespec, parseDtd);

        if (xNsMgr == null || xDoc == null) return;

        var codeDoc = _engine.GetXmlDocument(codes, parseDtd);

        if (codeDoc == null)
            return;

        //Get code for element elementName
        var codeNode = xDoc.SelectSingleNode($"{elementName}/@code", xNsMgr);

        if (codeNode == null) return;

        // elementName is an XPath expression evaluated against the whole document with the
        // namespace manager, so it must use the manager's prefixes.
        var code = codeNode.Value;

        //Get verion for element elementName
        codeNode = xDoc.SelectSingleNode($"{elementName}/@code-version", xNsMgr);

        if (codeNode == null) return;

        var version = codeNode.Value;

        //Get list of formats
        var itemNode = codeDoc.SelectSingleNode($"//item[@code='{code}']");
        if (itemNode == null) return;

        //Get supported version number
        var versionNode = codeDoc.SelectSingleNode($"//version[@number='{version}']");

        // The version must merely exist somewhere in the code file; it is not looked up inside the
        // matched item.
        if (versionNode == null) return;
        //at this point all is verified ready for checking dynamic values

        var matches = Regex.Matches(itemNode.InnerText, "\\{[^\\{\\}]*\\}");

        // The pattern matches brace pairs with no brace inside, so for item text 'AB{seq:digits}'
        // the single match is '{seq:digits}'.
        foreach (Match match in matches)
        {
            var placeholder = match.ToString().Replace("{", "");
            placeholder = placeholder.Replace("}", "");
            // Continuing that example, refItem becomes 'seq' and refFormat 'digits', split at the
            // first colon.
            var refItem = placeholder[..placeholder.IndexOf(":")];
            var refFormat = placeholder[(placeholder.IndexOf(":") + 1)..];

            var valueNode = xDoc.SelectSingleNode($"{elementName}/jw:data[@use='{refItem}']", xNsMgr);

            if (valueNode == null)
            {
                // A missing data value is reported and the loop moves on to the next placeholder,
                // so one run can report several findings.
                _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper(LocalDef.I18N_TXT_RPT_ERROR_IN_ENVELOPE_ELEMENT, xDoc.SelectSingleNode(elementName, xNsMgr).LocalName), false, false, false, _engine.Localization.AddWrapper(LocalDef.I18N_TXT_RPT_MISSING_VALUE_FOR_ENVELOPE_ELEMENT, refItem));
                continue;
            }

            try
            {
                // A format name absent from the code file leaves a null node, and the resulting
                // exception lands in the catch below as a finding.
                var format = codeDoc.SelectSingleNode($"//formats/format[@name='{refFormat}']").InnerText;
                // Regex.IsMatch accepts a match anywhere in the value, so a format pattern must
                // carry its own anchors to demand a full match.
                if (!Regex.IsMatch(valueNode.InnerText, format))
                {
                    _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper(LocalDef.I18N_TXT_RPT_ERROR_IN_ENVELOPE_ELEMENT, xDoc.SelectSingleNode(elementName, xNsMgr).LocalName), false, false, false, _engine.Localization.AddWrapper(LocalDef.I18N_TXT_RPT_INVALID_VALUE_FORMAT_FOR_ENVELOPE_ELEMENT, valueNode.InnerText, refItem));
                }
            }
            catch (Exception ex)
            {
                _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper(LocalDef.I18N_TXT_RPT_ERROR_CHECKING_ENVELOPE_ELEMENT, xDoc.SelectSingleNode(elementName, xNsMgr).LocalName), false, false, false, ex.Message);
                _logger.LogError(ex, "Error checking envelope element {0}", xDoc.SelectSingleNode(elementName, xNsMgr).LocalName);
            }
        }
    }
}
