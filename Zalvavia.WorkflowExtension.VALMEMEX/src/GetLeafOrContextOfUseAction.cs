/*
 * Looks up one id in the submission cache and classifies it as a context of use or a leaf, with a
 * status of suspended, obsolete or active, then saves the finding as a compact XML string.
 * Contexts of use are searched first by exact IdRoot. The leaf search runs only when none matches
 * and the configuration allows forward compatibility for the current submission unit; it resolves
 * the id as a legacy reference into a leaf id, sequence and section prefix. Within each kind, the
 * suspended, obsolete and active checks run in that order and the first match wins. Any exception
 * goes to the engine's error handler.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache.Models;
using Microsoft.Extensions.Logging;

#endregion

namespace Zalvavia.Workflow.Extension.VALMEMEX;

public class GetLeafOrContextOfUseAction : IWorkflowExtensionAction
{
    /// <summary>
    /// Matched with Enumerable.Contains, so the comparison is exact and case-sensitive, unlike the
    /// case-insensitive delete, replace and append checks below.
    /// </summary>
    private static readonly string[] OperationsResultingInActiveLeaf = ["new", "append", "replace"];
    private readonly IWorkflowEngine _engine;
    private readonly ISubmissionCache _submissionCache;
    private readonly ISubmissionCacheConfiguration _submissionCacheConfiguration;

    public GetLeafOrContextOfUseAction(IWorkflowEngine engine, ISubmissionCacheConfiguration submissionCacheConfiguration, ISubmissionCache submissionCache)
    {
        _engine = engine;
        _submissionCacheConfiguration = submissionCacheConfiguration;
        _submissionCache = submissionCache;
    }

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "save_success_to",
        "save_error_to",
        "save_result_to",
        "report_error",
        "id"
    };

    public string Id => ActionIds.GetLeafOrContextOfUse.ToString();
    public string Category => "VALMEMEX (eCTD 4.0)";
    public string Subject => "General";
    public string Name => "Get Leaf or Context Of Use";
    public string LicenseKey => "eCTD";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        // A missing id resolves to the empty string, which then drives both the context of use and
        // the legacy lookups.
        var searchedId = parameters.GetParameterResolved("id", false, string.Empty).Trim();
        var saveSuccessTo = parameters.GetParameterResolved("save_success_to", false, string.Empty).Trim();
        var saveErrorTo = parameters.GetParameterResolved("save_error_to", false, string.Empty).Trim();
        var saveResultTo = parameters.GetParameterResolved("save_result_to", false, string.Empty).Trim();
        var reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false").Trim());

        // Success is preset to true and the error and result variables are cleared before any
        // work. A run that ends without an exception therefore leaves success true, and no value
        // from an earlier run stays in the result.
        _engine.SetVariable(saveSuccessTo, true);
        _engine.SetVariablesToEmptyString(saveErrorTo, saveResultTo);

        try
        {
            // The root is always saved, even when nothing is classified, so "no match" is returned
            // as "<root />".
            var result = new XElement("root");

            // These stay empty unless a branch assigns a status, and only a non-empty foundStatus
            // produces an item.
            var foundType = string.Empty;
            var foundStatus = string.Empty;
            var causedById = string.Empty;
            SubmissionUnit? causedInSubmissionUnit = null;

            // Is it a context of use?
            var contextOfUse = _submissionCache.GetContextOfUses().FirstOrDefault(c => c.IdRoot == searchedId);
            if (contextOfUse != null)
            {
                foundType = "Context of Use";

                // Is it suspended?
                if (contextOfUse.IsSuspended)
                {
                    // Suspension is checked before replacement, so a suspended context of use is
                    // reported as suspended even if it also has a successor, with itself as the
                    // cause.
                    foundStatus = "suspended";
                    causedById = contextOfUse.IdRoot!;
                    causedInSubmissionUnit = _submissionCache.GetSubmissionUnit(contextOfUse.SubmissionUnitIdFk);
                }
                else
                {
                    var successor = _submissionCache.GetContextOfUseReplacement(searchedId);
                    if (successor != null)
                    {
                        // For an obsolete context of use, the cause is the successor's id and the
                        // successor's submission unit, not the searched one.
                        foundStatus = "obsolete";
                        causedById = successor.IdRoot!;
                        causedInSubmissionUnit = _submissionCache.GetSubmissionUnit(successor.SubmissionUnitIdFk);
                    }
                    else if (contextOfUse.IsActive)
                    {
                        // A context of use that is not suspended, has no successor and is not
                        // active gets no status, so the result stays an empty root.
                        foundStatus = "active";
                        causedById = contextOfUse.IdRoot!;
                        causedInSubmissionUnit = _submissionCache.GetSubmissionUnit(contextOfUse.SubmissionUnitIdFk);
                    }
                }
            }
            else if (_submissionCacheConfiguration.IsForwardCompatibilityAllowed(_submissionCache.CurrentSubmissionUnit))
            {
                // The reference is resolved against the current unit's path. Only the leaf id, the
                // sequence and the section prefix are used here.
                _submissionCache.GetDataFromLegacyReference(searchedId, _submissionCache.CurrentSubmissionUnit.Path, out var leafId, out _, out _, out _, out _, out var sequence, out var sectionPrefix, out _);

                // Removes every "-regional" in the prefix, so "abc-regional" becomes "abc". A null
                // prefix stays null and leaves the leaf unset.
                var sectionPrefixWithoutRegional = sectionPrefix?.Replace("-regional", string.Empty);

                // Is it a leaf?
                Leaf? leaf = null;

                // The search is skipped for an empty prefix, because StartsWith("") would accept
                // every section.
                if (!string.IsNullOrEmpty(sectionPrefixWithoutRegional))
                {
                    // The first unit whose SequenceNumber equals the resolved sequence is used.
                    // Units with a null SequenceNumber never match.
                    var submissionUnit = _submissionCache.GetSubmissionUnits(null, null, false).FirstOrDefault(s => s.SequenceNumber?.Equals(sequence) ?? false);
                    leaf = submissionUnit?.Leafs.FirstOrDefault(l => l.LeafId == leafId && (l.Section?.StartsWith(sectionPrefixWithoutRegional) ?? false));
                }

                if (leaf != null)
                {
                    // Both lookups below scan the whole cache by suffix (EndsWith on leafId), and
                    // each later check passes a different filtered subset of them.
                    foundType = "Leaf";

                    // All ContextOfUses where the leafId is inside the id_extension or replace_id_extension
                    var contextOfUsesForLeaf = _submissionCache.GetContextOfUses().Where(c => (c.IdExtension?.EndsWith(leafId) ?? false) || c.Replaces.Any(r => r.ReplaceIdExtension?.EndsWith(leafId) ?? false)).ToArray();

                    // All Leafs where the modified_file is the leaf
                    var modifyingLeafs = _submissionCache.GetLeafs().Where(l => l.ModifiedFile?.EndsWith(leafId) ?? false).ToArray();

                    // Is it suspended?
                    if (leaf.Operation?.Equals("delete", StringComparison.InvariantCultureIgnoreCase) ?? false)
                    {
                        // A leaf whose own operation is delete counts as suspended by itself,
                        // before any later modifier is considered.
                        foundStatus = "suspended";
                        causedById = leaf.LeafId;
                        causedInSubmissionUnit = _submissionCache.GetSubmissionUnit(leaf.SubmissionUnitIdFk);
                    }
                    else if (_submissionCache.IsLeafAlreadyModified(leaf, contextOfUsesForLeaf.Where(c => !string.IsNullOrEmpty(c.IdExtension) && c.IsSuspended).ToArray(), modifyingLeafs.Where(l => l.Operation?.Equals("delete", StringComparison.InvariantCultureIgnoreCase) ?? false).ToArray(), out var foundInSubmissionUnit, out var foundId, true))
                    {
                        // The suspension test passes only suspended contexts of use that carry an
                        // IdExtension and only modifying leafs with a delete operation, with the
                        // last flag true. The reported id and submission unit become the cause.
                        foundStatus = "suspended";
                        causedById = foundId!;
                        causedInSubmissionUnit = foundInSubmissionUnit;
                    }
                    // Is it obsolete?
                    else if (_submissionCache.IsLeafAlreadyModified(leaf, contextOfUsesForLeaf.Where(c => c.Replaces.Any(replace => !string.IsNullOrEmpty(replace.ReplaceIdExtension))).ToArray(), modifyingLeafs.Where(l => (l.Operation?.Equals("replace", StringComparison.InvariantCultureIgnoreCase) ?? false) || (l.Operation?.Equals("append", StringComparison.InvariantCultureIgnoreCase) ?? false)).ToArray(), out foundInSubmissionUnit, out foundId, false))
                    {
                        // The obsolete test passes contexts of use that have a non-empty
                        // ReplaceIdExtension and modifying leafs whose operation is replace or
                        // append, with the last flag false.
                        foundStatus = "obsolete";
                        causedById = foundId!;
                        causedInSubmissionUnit = foundInSubmissionUnit;
                    }
                    // Is it active?
                    else if (OperationsResultingInActiveLeaf.Contains(leaf.Operation ?? string.Empty))
                    {
                        // A leaf that is neither suspended nor obsolete and whose operation is
                        // null or outside the list gets no status and so no item.
                        foundStatus = "active";
                        causedById = leaf.LeafId;
                        causedInSubmissionUnit = _submissionCache.GetSubmissionUnit(leaf.SubmissionUnitIdFk);
                    }
                }
            }

            if (!string.IsNullOrEmpty(foundStatus))
            {
                // causedInSequence becomes empty when the causing submission unit could not be
                // found.
                result.Add(new XElement(
                    "item",
                    new XAttribute("id", searchedId),
                    new XAttribute("type", foundType),
                    new XAttribute("status", foundStatus),
                    new XAttribute("causedById", causedById ?? string.Empty),
                    new XAttribute("causedInSequence", causedInSubmissionUnit?.SequenceNumber ?? string.Empty)
                ));
            }

            if (!string.IsNullOrEmpty(saveResultTo))
            {
                // Written as the last step of the try, so an exception raised earlier leaves the
                // result as the empty string set at the start.
                _engine.SetVariableWithIndirection(saveResultTo, result.ToString(SaveOptions.DisableFormatting));
            }
        }
        catch (Exception ex)
        {
            _engine.HandleError(action,
                saveSuccessTo,
                saveErrorTo,
                reportError,
                string.Empty,
                _engine.Localization.AddWrapper("i18n_txt_rpt_get_leaf_cou_error"),
                ex);
        }
    }
}
