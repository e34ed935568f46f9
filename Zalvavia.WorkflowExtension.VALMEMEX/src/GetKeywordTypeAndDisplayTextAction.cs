using System.Xml.Linq;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.VALMEMEX;

/// <summary>
/// Obtains the keyword display text and keyword type based on a keyword and code system
/// </summary>
public class GetKeywordTypeAndDisplayTextAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ICvMappingManager _cvMappingManager;
    private readonly ISubmissionCache _submissionCache;

    /// <summary>
    /// Gets the parameters supported by this workflow action
    /// </summary>
    public IEnumerable<string?> Parameters { get; } = new HashSet<string?>
    {
        "save_success_to",
        "save_error_to",
        "code_system",
        "code",
        "save_result_to",
        "report_error"
    };

    /// <summary>
    /// Initializes a new instance of the <see cref="GetKeywordTypeAndDisplayTextAction"/> class
    /// </summary>
    public GetKeywordTypeAndDisplayTextAction(
        IWorkflowEngine engine,
        ICvMappingManager cvMappingManager,
        ISubmissionCache submissionCache)
    {
        _engine = engine;
        _cvMappingManager = cvMappingManager;
        _submissionCache = submissionCache;
    }

    /// <summary>
    /// Gets the name of the installed extension
    /// </summary>
    public string Id => ActionIds.GetKeywordTypeAndDisplayText.ToString();

    /// <summary>
    /// Gets the category for the installed extension
    /// </summary>
    public string Category => "VALMEMEX (eCTD 4.0)";

    /// <summary>
    /// Gets the subject category
    /// </summary>
    public string Subject => "General";

    /// <summary>
    /// Gets the name
    /// </summary>
    public string Name => "Get Keyword Type and Display Text";

    /// <summary>
    /// Gets the license key for the extension
    /// </summary>
    public string? LicenseKey => "eCTD";

    /// <summary>
    /// Executes the workflow extension
    /// </summary>
    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string codeSystem = parameters.GetParameterResolved("code_system", false, string.Empty).Trim();
        string code = parameters.GetParameterResolved("code", false, string.Empty).Trim();
        string saveSuccessTo = parameters.GetParameterResolved("save_success_to", false, string.Empty).Trim();
        string saveErrorTo = parameters.GetParameterResolved("save_error_to", false, string.Empty).Trim();
        string saveResultTo = parameters.GetParameterResolved("save_result_to", false, string.Empty).Trim();
        bool reportError = _engine.BoolFromString(
            parameters.GetParameterResolved("report_error", false, "false").Trim());

        XElement result = new XElement("item");

        // Clean up save locations
        _engine.SetVariablesToEmptyString(saveResultTo, saveErrorTo);

        // The success flag is stored as the string "true", not a boolean, unlike the other actions
        // in this program.
        if (!string.IsNullOrEmpty(saveSuccessTo))
        {
            _engine.SetVariable(saveSuccessTo, "true"); // When read in run.sh the bool returned should be "true" / "false"
        }

        try
        {
            // Determine if this is for a cv mapping keyword or one in the current view
            string type = string.Empty;
            string cvCode = string.Empty;
            string displayName = string.Empty;

            // A code system that names a controlled vocabulary file is resolved from that file;
            // any other code system falls back to keywords in the submission data.
            var cvFile = _cvMappingManager.CvLookup.GetByOid(codeSystem);
            if (cvFile != null)
            {
                type = cvFile.ShortName;
                // Without a code only the type is resolved, so codeType and displayName stay
                // empty.
                if (!string.IsNullOrEmpty(code))
                {
                    // An unknown code in a known vocabulary still succeeds, returning the type
                    // with an empty codeType.
                    var cvEntry = _cvMappingManager.CvLookup.GetByOidAndCode(codeSystem, code);
                    if (cvEntry != null)
                    {
                        cvCode = code;
                        displayName = cvEntry.Description ?? string.Empty;
                    }
                }
            }
            else
            {
                // With no code, the first keyword in the current submission unit for this code
                // system is used, and otherwise the first one stored for it, just to establish the
                // type.
                var keywordFromCurrentView = string.IsNullOrEmpty(code)
                    ? _submissionCache.CurrentSubmissionUnit.Keywords.FirstOrDefault(kw => kw.ValueCodeSystem == codeSystem)
                            ?? _submissionCache.GetKeywords(codeSystem).FirstOrDefault()
                    : _submissionCache.GetKeywordFromCurrentSubmissionUnitOrDatabase(codeSystem, code);
                if (keywordFromCurrentView != null)
                {
                    type = keywordFromCurrentView.CodeSystem;
                    if (!string.IsNullOrEmpty(code))
                    {
                        cvCode = keywordFromCurrentView.Code;
                        displayName = keywordFromCurrentView.ValueDisplayNameValue;
                    }
                }
            }

            // An empty type means nothing resolved; that is reported as an error and no result is
            // written.
            if (!string.IsNullOrEmpty(type))
            {
                result.Add(
                    new XElement(
                        "keyword",
                        new XAttribute("codeSystemType", type),
                        new XAttribute("codeType", cvCode ?? string.Empty), // XAttribute constructor does not accept null
                        new XAttribute("displayName", displayName ?? string.Empty))); // XAttribute constructor does not accept null
            }
            else
            {
                // The cv_code did not resolve, return an error
                _engine.HandleError(
                    action,
                    saveSuccessTo,
                    saveErrorTo,
                    reportError,
                    string.Empty,
                    _engine.Localization.AddWrapper("i18n_txt_rpt_resolve_keyword_fail", codeSystem, code));

                // Returning here skips the result write below, so the result variable keeps the
                // empty string set earlier.
                return;
            }
        }
        catch (Exception error)
        {
            // Handler the error
            _engine.HandleError(
                action,
                saveSuccessTo,
                saveErrorTo,
                reportError,
                string.Empty,
                _engine.Localization.AddWrapper("i18n_txt_rpt_resolve_keyword_error"),
                error);
        }

        // This also runs after a caught exception, writing an "item" element that may be empty.
        if (!string.IsNullOrEmpty(saveResultTo))
        {
            _engine.SetVariableWithIndirection(saveResultTo, result.ToString(SaveOptions.DisableFormatting));
        }
    }
}
