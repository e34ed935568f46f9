/*
 * Checks that Context of Use identifiers in the current submission unit are unique, and records
 * each problem both as an engine finding and as an item in an XML result. Execute reads its
 * parameters and resets the output variables. It then makes two passes over the current unit's
 * context of uses held in the submission cache. The first reports IdRoots repeated within the
 * unit. The second looks each IdRoot up through the cache and reports suspended or replaced
 * matches as obsolete, and other matches as global duplicates. Any exception ends the run through
 * the engine's error handler.
 */
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache.Models;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Zalvavia.Workflow.Extension.VALMEMEX;
#pragma warning disable CS1591

public class CheckUniquenessOfContextOfUseIdentifiersAction(IWorkflowEngine engine, ISubmissionCacheConfiguration submissionCacheConfiguration, ISubmissionCache submissionCache) : IWorkflowExtensionAction
{
    private readonly ISubmissionCache _submissionCache = submissionCache;

    /// <summary>
    /// Parameter names the engine may supply; the three flag parameters are read in Execute with
    /// "false" as their default value.
    /// </summary>
    public IEnumerable<string> Parameters { get; } = new HashSet<string> { "save_success_to",
                                                                           "save_error_to",
                                                                           "save_result_to",
                                                                           "report_error",
                                                                           "use_global_scope",
                                                                           "only_replaced_deleted" };

    public string Id => ActionIds.CheckUniquenessOfContextOfUseIdentifiers.ToString();

    public string Category => "VALMEMEX (eCTD 4.0)";

    public string Subject => "General";

    public string Name => "Check uniqueness of Context of Use identifiers";

    public string LicenseKey => "eCTD";

    public void Execute(IWorkflowAction action,
                        IActionParameters parameters)
    {
        var res_success = parameters.GetParameterResolved("save_success_to").Trim();
        var res_error = parameters.GetParameterResolved("save_error_to").Trim();
        var res_result = parameters.GetParameterResolved("save_result_to").Trim();
        // Each flag is resolved with a "false" default and parsed by the engine, so leaving one
        // out turns its behaviour off.
        var reportError = engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false").Trim());
        var globalScope = engine.BoolFromString(parameters.GetParameterResolved("use_global_scope", false, "false").Trim());
        var onlyReplacedDeleted = engine.BoolFromString(parameters.GetParameterResolved("only_replaced_deleted", false, "false").Trim());

        // Success starts as true, and the error and result variables are emptied before any check
        // runs, so values from an earlier run are not left behind.
        engine.SetVariable(res_success, true);

        engine.SetVariablesToEmptyString(res_error,
                                         res_result);

        try
        {
            // Root of the result XML; each finding adds one item child with a target_id and an
            // error_code, e.g. <items><item target_id="..."
            // error_code="duplicate_of_obsolete_cou"/></items>.
            var doc = new XElement("items");

            // Within-unit duplicates count only active CoUs (not updates, with a status code, not
            // suspended), and CoUs with the one excluded IdRoot are left out. Taking the first CoU
            // of each IdRoot group of two or more gives one finding per repeated id: CoUs A, A, B
            // yield one item for A and none for B.
            if (!onlyReplacedDeleted)
            {
                // Duplicate CoUs in the CURRENT submission unit
                foreach (var duplicateCou in from cou in _submissionCache.CurrentSubmissionUnit.ContextOfUses.Where(cou => !cou.IsUpdate && cou.StatusCode != null && !cou.IsSuspended && cou.IdRoot != "2.16.840.1.113883.3.989.2.2.1.13.1")
                                             group cou by cou.IdRoot into g
                                             where g.Count() > 1
                                             select g.First())
                {
                    // target_id joins IdRoot, application identifier, sequence number and code
                    // with '|', taken from the current unit and the group's first CoU.
                    doc.Add(new XElement("item",
                                         new XAttribute("target_id", $"{duplicateCou.IdRoot}|{submissionCacheConfiguration.GetApplicationIdentifier(_submissionCache.CurrentSubmissionUnit)}|{_submissionCache.CurrentSubmissionUnit.SequenceNumber}|{duplicateCou.Code}"),
                                         new XAttribute("error_code", "duplicated_cou_submission_unit")));

                    string innerMessage = engine.Localization.AddWrapper("i18n_txt_rpt_uniqueness_of_cou_id_duplicate_global_finding", [duplicateCou.IdRoot, submissionCacheConfiguration.GetApplicationIdentifier(_submissionCache.CurrentSubmissionUnit), _submissionCache.CurrentSubmissionUnit.SequenceNumber, duplicateCou.Code]);

                    WorkflowEngineExtension.AddFinding(engine,
                                                       action,
                                                       res_success,
                                                       reportError,
                                                       engine.Localization.AddWrapper("i18n_txt_rpt_uniqueness_of_cou_id_duplicate_in_submission_unit"),
                                                       false,
                                                       innerMessage);
                }
            }

            // Uses the same active-CoU filter, but groups only to get each distinct IdRoot once.
            // The IdRoot excluded in the first pass is not filtered out here.
            foreach (var couId in (from d in _submissionCache.CurrentSubmissionUnit.ContextOfUses.Where(cou => !cou.IsUpdate
                                                                                                     && cou.StatusCode != null
                                                                                                     && !cou.IsSuspended)
                                   group d by d.IdRoot into g
                                   select g.Key))
            {
                // use_global_scope is passed through to the cache lookup; a null result means no
                // match, so that id yields no finding.
                var cou = _submissionCache.GetContextOfUse(couId, globalScope);

                if (cou is null)
                    continue;

                ContextOfUse? couReplacement = null;
                bool isSuspended = cou.IsSuspended;

                // A suspended match is reported as it is. Only an active match is checked for a
                // replacement, and when one exists the reported code and submission unit come from
                // the replacement.
                if (!isSuspended)
                {
                    couReplacement = _submissionCache.GetContextOfUseReplacement(cou.IdRoot);

                    cou = couReplacement ?? cou;
                }

                // If no submission unit is found, the sequence number part of target_id and of the
                // message is empty.
                var couSubmissionUnit = _submissionCache.GetSubmissionUnit(cou.SubmissionUnitIdFk);

                // Obsolete matches are reported even when only_replaced_deleted is set; plain
                // matches are reported only when it is not, so with the flag on only obsolete
                // matches reach the result.
                if (isSuspended || couReplacement is not null)
                {
                    doc.Add(new XElement("item",
                                         new XAttribute("target_id", $"{couId}|{submissionCacheConfiguration.GetApplicationIdentifier(couSubmissionUnit)}|{couSubmissionUnit?.SequenceNumber}|{cou.Code}"),
                                         new XAttribute("error_code", "duplicate_of_obsolete_cou")));

                    string innerMessage = engine.Localization.AddWrapper("i18n_txt_rpt_uniqueness_of_cou_id_duplicate_obsolete_finding", [couId, submissionCacheConfiguration.GetApplicationIdentifier(couSubmissionUnit), couSubmissionUnit?.SequenceNumber, cou.Code]);

                    WorkflowEngineExtension.AddFinding(engine,
                                                       action,
                                                       res_success,
                                                       reportError,
                                                       engine.Localization.AddWrapper("i18n_txt_rpt_uniqueness_of_cou_id_duplicate_obsolete"),
                                                       false,
                                                       innerMessage);
                }
                else if (!onlyReplacedDeleted)
                {
                    doc.Add(new XElement("item",
                                         new XAttribute("target_id", $"{couId}|{submissionCacheConfiguration.GetApplicationIdentifier(couSubmissionUnit)}|{couSubmissionUnit?.SequenceNumber}|{cou.Code}"),
                                         new XAttribute("error_code", "duplicated_cou_global")));

                    string innerMessage = engine.Localization.AddWrapper("i18n_txt_rpt_uniqueness_of_cou_id_duplicate_global_finding", [couId, submissionCacheConfiguration.GetApplicationIdentifier(couSubmissionUnit), couSubmissionUnit?.SequenceNumber, cou.Code]);

                    WorkflowEngineExtension.AddFinding(engine,
                                                       action,
                                                       res_success,
                                                       reportError,
                                                       engine.Localization.AddWrapper("i18n_txt_rpt_uniqueness_of_cou_id_duplicate_global"),
                                                       false,
                                                       innerMessage);
                }
            }

            // Stored as unformatted single-line XML, and only when a result variable was named.
            if (!string.IsNullOrEmpty(res_result))
                engine.SetVariableWithIndirection(res_result,
                                                  doc.ToString(SaveOptions.DisableFormatting));
        }
        catch (Exception ex)
        {
            // An exception stops the remaining checks and skips writing the result XML; findings
            // already added stay.
            engine.HandleError(action,
                               res_success,
                               res_error,
                               reportError,
                               string.Empty,
                               engine.Localization.AddWrapper("i18n_txt_rpt_uniqueness_of_cou_id_error"),
                               ex);
        }
    }
}
#pragma warning restore CS1591
