/*
 * Verifies that every context of use in the current submission unit points at something that
 * exists: a leaf named by its reference extension, or a document named by its reference root.
 * Execute first resets the output variables, then walks the context-of-use list once. Each
 * unresolved reference is recorded twice: as an item with target_id and error_code in an XML
 * result, and as an engine finding. The unit and its forward-compatibility setting are read
 * through the two injected cache services, so the cache must already hold the current unit. Any
 * exception goes to HandleError, and the XML result is then not written.
 */
using System.Xml.Linq;

using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache;

namespace Zalvavia.Workflow.Extension.VALMEMEX;

public class CheckReferencedDocumentIdentifiersDefinedAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ISubmissionCacheConfiguration _submissionCacheConfiguration;
    private readonly ISubmissionCache _submissionCache;
    
    /// <summary>
    /// Exactly the four parameter names that Execute resolves below.
    /// </summary>
    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "save_success_to",
        "save_error_to",
        "save_result_to",
        "report_error"
    };
    
    public CheckReferencedDocumentIdentifiersDefinedAction(
        IWorkflowEngine engine,
        ISubmissionCacheConfiguration submissionCacheConfiguration,
        ISubmissionCache submissionCache)
    {
        _engine = engine;
        _submissionCacheConfiguration = submissionCacheConfiguration;
        _submissionCache = submissionCache;
    }

    public string Id => ActionIds.CheckReferencedDocumentIdentifiersDefined.ToString();
    public string Category => "VALMEMEX (eCTD 4.0)";
    public string Subject => "General";
    public string Name => "Check that all referenced Document identifiers have been defined somewhere";
    public string LicenseKey => "eCTD";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        // The save_success_to value is kept as saveInvalidTo. It is set to true before any check
        // runs, and the same name is passed to each AddFinding and HandleError call below.
        var saveInvalidTo = parameters.GetParameterResolved("save_success_to", false, string.Empty).Trim();
        var saveErrorTo = parameters.GetParameterResolved("save_error_to", false, string.Empty ).Trim();
        var saveResultTo = parameters.GetParameterResolved("save_result_to", false, string.Empty).Trim();
        // report_error falls back to "false" when not given and is then converted by the engine's
        // BoolFromString.
        var reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false").Trim());
        
        _engine.SetVariable(
            saveInvalidTo,
            true);

        // Clearing the error and result variables first keeps values from an earlier run from
        // surviving when this run throws or finds nothing.
        WorkflowEngineExtensions.SetVariablesToEmptyString(_engine,
            saveErrorTo,
            saveResultTo);
        try
        {
            var items = new XElement("items");
            
            // When forward compatibility is not allowed for this unit, extension references are
            // not looked up at all, so they never produce a missing-leaf finding.
            var searchForLeafs = _submissionCacheConfiguration.IsForwardCompatibilityAllowed(_submissionCache.CurrentSubmissionUnit);
            
            foreach (var contextOfUse in _submissionCache.CurrentSubmissionUnit.ContextOfUses)
            {
                // A context of use with no reference root is skipped, even if it carries an
                // extension.
                if (contextOfUse.DocumentReferenceIdRoot is null)
                    continue;

                
                // A non-empty extension means the reference targets a leaf; such a context of use
                // is handled only in this branch and never reaches the document lookup below.
                if (!string.IsNullOrEmpty(contextOfUse.DocumentReferenceIdExtension))
                {
                    if (!searchForLeafs || _submissionCache.IsReferencedLeafFound(contextOfUse.DocumentReferenceIdExtension, out _))
                        continue;
                    
                    items.Add(new XElement("item",
                        new XAttribute("target_id", contextOfUse.DocumentReferenceIdExtension),
                        new XAttribute("error_code", "referenced_leaf_not_found")));
                    
                    WorkflowEngineExtension.AddFinding(
                        _engine,
                        action,
                        saveInvalidTo,
                        reportError,
                        _engine.Localization.AddWrapper("i18n_txt_rpt_referenced_leaf_identifier_not_found"),
                        false,
                        contextOfUse.DocumentReferenceIdExtension);
                    // This continue keeps a missing leaf from also being reported as a missing
                    // document.
                    continue;
                }
                    
                // A root counts as defined if any document of the current unit has that IdRoot, or
                // else if GetDocument with true returns a document. Because || short-circuits, the
                // cache is asked only when the local list has no match.
                var documentFound = _submissionCache.CurrentSubmissionUnit.Documents.Select(d => d.IdRoot).Contains(contextOfUse.DocumentReferenceIdRoot) || _submissionCache.GetDocument(contextOfUse.DocumentReferenceIdRoot, true) is not null;
                if (documentFound)
                    continue;
                
                items.Add(new XElement("item",
                    new XAttribute("target_id", contextOfUse.DocumentReferenceIdRoot),
                    new XAttribute("error_code", "referenced_document_not_found")));
                    
                WorkflowEngineExtension.AddFinding(
                    _engine,
                    action,
                    saveInvalidTo,
                    reportError,
                    _engine.Localization.AddWrapper("i18n_txt_rpt_referenced_document_identifier_not_found"),
                    false,
                    contextOfUse.DocumentReferenceIdRoot);
            }

            // The XML is written only when a target variable was named; with no findings it is the
            // empty element <items />.
            if (!string.IsNullOrEmpty(saveResultTo))
                _engine.SetVariableWithIndirection(saveResultTo, items.ToString(SaveOptions.DisableFormatting));
        }
        catch (Exception ex)
        {
            _engine.HandleError(
                action,
                saveInvalidTo,
                saveErrorTo,
                reportError,
                string.Empty,
                _engine.Localization.AddWrapper("i18n_txt_rpt_referenced_document_identifier_error"),
                ex);
        }
    }
}
