/*
 * Deletes cached submission unit templates for one application, once for each sequence number in
 * the comma-separated "sequences" parameter. For each number it builds a SubmissionUnit holding
 * the region, application number, application type, root ids and that sequence, then passes it to
 * the cache along with the region's ApplicationScopeResolvedPropertiesWithSequence setting. Each
 * sequence has its own try block, so a failure is reported with that sequence number and the loop
 * goes on with the rest. The success variable is set to true and the error variable is emptied
 * once, before the loop.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache.Models;
using System;
using System.Collections.Generic;

namespace Zalvavia.Workflow.Extension.VALMEMEX
{
    public class DeleteSelectedApplicationSequencesAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly ISubmissionCacheConfiguration _submissionCacheConfiguration;
        private readonly ISubmissionCache _submissionCache;

        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            "save_success_to",
            "save_error_to",
            "report_error",
            "region",
            "application_number",
            "application_type",
            "application_root_id",
            "submission_root_id",
            "sequences",
        };

        public DeleteSelectedApplicationSequencesAction(
                IWorkflowEngine engine,
                ISubmissionCacheConfiguration submissionCacheConfiguration,
                ISubmissionCache submissionCache)
        {
            _engine = engine;
            _submissionCacheConfiguration = submissionCacheConfiguration;
            _submissionCache = submissionCache;
        }

        public string Id => ActionIds.DeleteSelectedApplicationSequences.ToString();

        public string Category => "VALMEMEX (eCTD 4.0)";

        public string Subject => "General";

        public string Name => "Delete selected application sequence(s)";

        public string LicenseKey => "eCTD";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            string resultParam = parameters.GetParameterResolved("save_success_to").Trim();
            string errorParam = parameters.GetParameterResolved("save_error_to").Trim();
            bool reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false").Trim());
            string region = parameters.GetParameterResolved("region").Trim();
            string applicationNumber = parameters.GetParameterResolved("application_number").Trim();
            string applicationType = parameters.GetParameterResolved("application_type").Trim();
            // The two root ids are read with the false flag and, unlike the other values, are not
            // trimmed.
            string applicationRootId = parameters.GetParameterResolved("application_root_id", false);
            string submissionRootId = parameters.GetParameterResolved("submission_root_id", false);
            string sequences = parameters.GetParameterResolved("sequences").Trim();

            // These are set once for the whole call, not per sequence; inside the loop they are
            // touched only through error handling.
            _engine.SetVariable(resultParam, true);
            _engine.SetVariable(errorParam, string.Empty);

            // Only the submission root id is normalized here: an empty value becomes null, while
            // an empty application root id is passed on as an empty string.
            submissionRootId = string.IsNullOrEmpty(submissionRootId) ? null : submissionRootId;

            // Empty items are dropped, so "1,,2" yields two sequences, and an empty "sequences"
            // value deletes nothing. Items are trimmed, so "1, 2" yields "1" and "2".
            string[] sequenceParts = sequences.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            foreach (string sequenceNumber in sequenceParts)
            {
                try
                {
                    // The region lookup sits inside the try for each sequence, so if it throws,
                    // the error is reported once per sequence number rather than once in total.
                    var regionSettings = _submissionCacheConfiguration.GetRegionSettings(region);
                    var subMetaData = new SubmissionUnit()
                    {
                        Region = region,
                        ApplicationIdExtension = applicationNumber,
                        ApplicationCode = applicationType,
                        ApplicationIdRoot = applicationRootId,
                        SubmissionIdRoot = submissionRootId,
                        SequenceNumber = sequenceNumber
                    };

                    // Only the fields set above are filled in; every other member of the
                    // SubmissionUnit keeps its default value.
                    _submissionCache.DeleteSubmissionUnitTemplate(subMetaData, regionSettings.ApplicationScopeResolvedPropertiesWithSequence);
                }
                catch (Exception exception)
                {
                    // The message names the failing sequence together with the application number
                    // and type, so with "1,2,3" a failure on "2" is reported for 2 while 1 and 3
                    // are still processed.
                    _engine.HandleError(
                            action,
                            resultParam,
                            errorParam,
                            reportError,
                            string.Empty,
                            _engine.Localization.AddWrapper("i18n_txt_rpt_delete_application_sequence_error", sequenceNumber, applicationNumber, applicationType),
                            exception);
                }
            }
        }
    }
}
