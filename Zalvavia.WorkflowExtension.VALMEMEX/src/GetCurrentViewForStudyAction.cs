/*
 * Builds an XML "items" tree that groups the current submission unit's active contexts of use into
 * study containers, and saves it to a workflow variable. Execute reads its parameters and builds
 * two lookups keyed by CurrentViewLookupKey. It then walks each active context of use and stops at
 * the first keyword whose resolved Code is "ich_keyword_type_8" and whose document or leaf
 * resolves, adding a study element to the matching container. The entries stored for a key are
 * added only when a container is first created for that key, after which the key is removed from
 * both lookups. Any exception goes to the engine's error handler.
 */
using System.Xml.Linq;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache.Models;
using Microsoft.Extensions.Logging;

#nullable enable

namespace Zalvavia.Workflow.Extension.VALMEMEX;

/// <summary>
/// Gets a study focused view of the currently loaded/output submission
/// </summary>
public class GetCurrentViewForStudyAction : IWorkflowExtensionAction
{
    /// <summary>
    /// Engine used for parameter parsing, variable writes, progress text and error handling.
    /// </summary>
    private readonly IWorkflowEngine _engine;
    private readonly ISubmissionCacheConfiguration _submissionCacheConfiguration;
    /// <summary>
    /// Supplies the current submission unit, keyword resolution and document or leaf resolution;
    /// the two lookups built for each run also come from it, together with the configuration.
    /// </summary>
    private readonly ISubmissionCache _submissionCache;

    /// <summary>
    /// Gets the parameters supported by this workflow action
    /// </summary>
    public IEnumerable<string?> Parameters { get; } = new HashSet<string?>
    {
        "save_success_to",
        "save_error_to",
        "save_result_to",
        "report_error",
        "use_lowercase",
        "file_types",
        "add_cou_id",
        "indent_result",
        "use_display_name_as_identifier"
    };

    /// <summary>
    /// Initializes a new instance of the <see cref="GetCurrentViewForStudyAction"/> class
    /// </summary>
    public GetCurrentViewForStudyAction(
        IWorkflowEngine engine,
        ISubmissionCacheConfiguration submissionCacheConfiguration,
        ISubmissionCache submissionCache)
    {
        _engine = engine;
        _submissionCacheConfiguration = submissionCacheConfiguration;
        _submissionCache = submissionCache;
    }

    /// <summary>
    /// Gets the name of the installed extension
    /// </summary>
    public string Id => ActionIds.GetCurrentViewForStudy.ToString();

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
    public string Name => "Get current view for a study";

    /// <summary>
    /// Gets the license key for the extension
    /// </summary>
    public string? LicenseKey => "eCTD";

    /// <summary>
    /// Executes the workflow extension
    /// </summary>
    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string saveSuccessTo = parameters.GetParameterResolved("save_success_to", false, string.Empty).Trim();
        string saveErrorTo = parameters.GetParameterResolved("save_error_to", false, string.Empty).Trim();
        string saveResultTo = parameters.GetParameterResolved("save_result_to", false, string.Empty).Trim();
        bool reportError = _engine.BoolFromString(
            parameters.GetParameterResolved("report_error", false, "false").Trim());

        // Passed to the lookup build, to every CurrentViewLookupKey and to every study element, so
        // keys built in the loop use the same setting as the lookups.
        bool useLowercase = _engine.BoolFromString(
            parameters.GetParameterResolved("use_lowercase", false, "false").Trim()
        );
        // Comma separated list, turned into a set below.
        string fileTypes = parameters.GetParameterResolved("file_types", false, string.Empty).Trim();

        bool addCouIdentifier = _engine.BoolFromString(
            parameters.GetParameterResolved("add_cou_id", false, "false").Trim()
        );

        bool indentResult = _engine.BoolFromString(
            parameters.GetParameterResolved("indent_result", false, "false").Trim()
        );

        // Like use_lowercase, this goes both to BuildStudyLookups and to each CurrentViewLookupKey
        // made in the loop.
        bool useDisplayNameAsValue = _engine.BoolFromString(
            parameters.GetParameterResolved("use_display_name_as_identifier", false, "false").Trim()
        );

        // Always reset the Save Success variable
        _engine.SetVariable(saveSuccessTo, true);

        // Clean up save locations
        _engine.SetVariablesToEmptyString(
            saveErrorTo,
            saveResultTo);

        try
        {
            XElement itemsElement = new XElement("items");

            // Split drops empty pieces but keeps surrounding spaces, and the set ignores case, so
            // "pdf,,PDF" gives the single entry "pdf", while " docx" keeps its leading space; an
            // empty parameter gives an empty set.
            var typesToInclude = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
            foreach (var kw in fileTypes.Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                typesToInclude.Add(kw);
            }

            // Both dictionaries must exist before the loop, which reads entries by key and removes
            // them as study containers are created.
            WorkflowExtensionVALMEMEX.BuildStudyLookups(
                _submissionCache,
                _submissionCacheConfiguration,
                out var studyContextOfUseLookups,
                out var studyLeafLookups,
                useDisplayNameAsValue,
                useLowercase);

            var documentCount = 0;
            // Materialised once so the progress total equals the number of items iterated;
            // inactive contexts of use are skipped entirely.
            var allActiveCOUs = _submissionCache.CurrentSubmissionUnit.ContextOfUses.Where(contextOfUse => contextOfUse.IsActive).ToArray();
            var totalDocumentCount = allActiveCOUs.Length;
            foreach (var contextOfUse in allActiveCOUs)
            {
                // Current takes the counter before the increment, so with 3 active items the
                // progress shows 0, 1 and 2 of 3.
                _engine.SetProgressText(
                    action,
                    new Progress { Message = contextOfUse.IdRoot, Current = documentCount++, Total = totalDocumentCount },
                    null,
                    false);

                foreach (var couKeyword in contextOfUse.Keywords)
                {
                    // Resolution may return null; the null-conditional check below then passes the
                    // keyword over.
                    var keyword = _submissionCache.GetKeywordFromCurrentSubmissionUnitOrDatabase(couKeyword.CodeSystem, couKeyword.Code);

                    // Only a keyword whose resolved Code equals this value is handled; the other
                    // keywords of the context of use are ignored.
                    if (keyword?.Code == "ich_keyword_type_8")
                    {
                        // Find COU's document
                        var document = _submissionCache.CurrentSubmissionUnit.Documents.FirstOrDefault(d => d.IdRoot == contextOfUse.DocumentReferenceIdRoot);

                        // The document found by IdRoot may be null or replaced through the ref
                        // argument; when resolution fails, the loop moves on to the next keyword
                        // rather than stopping.
                        if (_submissionCache.GetDocumentOrLeaf(
                                _submissionCacheConfiguration,
                                contextOfUse,
                                ref document,
                                out var leafElement,
                                out var submissionUnit))
                        {
#pragma warning disable CS8602 // Dereference of a possibly null reference - leafElement is not null here
                            // Built before the container lookup because both branches below add
                            // it; the directory of the resolved submission unit's path is its
                            // first argument.
                            XElement studyElement = WorkflowExtensionVALMEMEX.CreateStudyElement(
                                Path.GetDirectoryName(submissionUnit.Path),
                                document,
                                submissionUnit.SequenceNumber,
                                contextOfUse,
                                leafElement,
                                keyword,
                                addCouIdentifier,
                                typesToInclude,
                                useLowercase);
#pragma warning restore CS8602 // Dereference of a possibly null reference

                            // An existing container in itemsElement for this context of use and
                            // keyword is reused; otherwise a new one is built and filled from the
                            // lookups.
                            if (!WorkflowExtensionVALMEMEX.TryGetStudy(itemsElement, contextOfUse, keyword, out var studyContainer))
                            {
                                // Made from the context of use code and the keyword's display name
                                // value, with the same two flags as the lookups, so it can
                                // retrieve their entries.
                                var studyCouLookupKey = new CurrentViewLookupKey(contextOfUse.Code, keyword.ValueDisplayNameValue, useDisplayNameAsValue, useLowercase);
                                studyContainer = WorkflowExtensionVALMEMEX.CreateStudyContainer(contextOfUse, keyword, studyCouLookupKey);

                                // Extra leaf entries stored for this key get elements with no
                                // document and no context of use, and each carries its own
                                // sequence number.
                                if (studyLeafLookups.TryGetValue(studyCouLookupKey, out var additionalDocs))
                                {
                                    foreach (var doc in additionalDocs)
                                    {
                                        var (codePath, fullCodePath, alternateLeaf, sequenceNumber) = doc;

                                        studyContainer.Add(WorkflowExtensionVALMEMEX.CreateStudyElement(
                                            fullCodePath,
                                            null,
                                            codePath,
                                            null,
                                            alternateLeaf,
                                            keyword,
                                            addCouIdentifier,
                                            typesToInclude,
                                            useLowercase,
                                            sequenceNumber));
                                    }
                                }

                                if (studyContextOfUseLookups.TryGetValue(studyCouLookupKey, out var alternateStudyCous))
                                {
                                    foreach (var alternateCouEntry in alternateStudyCous)
                                    {
                                        var (couCodePath, fullCouCodePath, studyContextOfUse, alternateKeyword) = alternateCouEntry;

                                        // Starts as null, so GetDocumentOrLeaf has no prior
                                        // document to begin from; alternates that fail to resolve
                                        // are skipped.
                                        Document? alternateCouDoc = null;
                                        if (_submissionCache.GetDocumentOrLeaf(
                                                _submissionCacheConfiguration,
                                                studyContextOfUse,
                                                ref alternateCouDoc,
                                                out var alternateLeafElement,
                                                out var alternateSubmissionUnit))
                                        {
                                            XElement targetContainer = studyContainer!;
                                            // An alternate whose keyword value code or code system
                                            // differs goes into its own study container, found or
                                            // created. A created one is added to items at once, so
                                            // it comes before the current container in the output,
                                            // which is added later.
                                            if (keyword.ValueCode != alternateKeyword.ValueCode
                                                || keyword.ValueCodeSystem != alternateKeyword.ValueCodeSystem)
                                            {
                                                if (!WorkflowExtensionVALMEMEX.TryGetStudy(itemsElement,
                                                        studyContextOfUse,
                                                        alternateKeyword,
                                                        out targetContainer))
                                                {
                                                    var alternateStudyCouLookupKey = new CurrentViewLookupKey(studyContextOfUse.Code,
                                                                                                              alternateKeyword.ValueDisplayNameValue,
                                                                                                              useDisplayNameAsValue,
                                                                                                              useLowercase);
                                                    targetContainer = WorkflowExtensionVALMEMEX.CreateStudyContainer(studyContextOfUse, alternateKeyword, alternateStudyCouLookupKey);
                                                    itemsElement.Add(targetContainer);
                                                }
                                            }

                                            targetContainer.Add(WorkflowExtensionVALMEMEX.CreateStudyElement(
                                                fullCouCodePath,
                                                alternateCouDoc,
                                                couCodePath,
                                                studyContextOfUse,
                                                alternateLeafElement,
                                                keyword,
                                                addCouIdentifier,
                                                typesToInclude,
                                                useLowercase));
                                        }
                                    }
                                }

                                // The current context of use's element is added after all lookup
                                // entries, so it comes last in the new container.
                                studyContainer.Add(studyElement);

                                // Removing the key stops any later container made with the same
                                // key from receiving these lookup entries again.
                                studyLeafLookups.Remove(studyCouLookupKey);
                                studyContextOfUseLookups.Remove(studyCouLookupKey);

                                itemsElement.Add(studyContainer);
                            }
                            else
                            {
                                studyContainer.Add(studyElement);
                            }

                            // Stops after the first handled keyword, so each context of use yields
                            // at most one study element.
                            break;
                        }
                    }
                }
            }

            // The tree is only serialised when a result variable is named; indent_result chooses
            // between indented and single-line XML.
            if (!string.IsNullOrEmpty(saveResultTo))
            {
                _engine.SetVariableWithIndirection(
                    saveResultTo,
                    itemsElement.ToString(indentResult ? SaveOptions.None : SaveOptions.DisableFormatting));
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
                _engine.Localization.AddWrapper("i18n_txt_rpt_get_current_study_view_error"),
                error);
        }
    }
}
