/*
 * Compares four identifying values of the current submission unit with a reference unit from the
 * cache: the submission id root, the submission id extension, the submission code and the
 * application code system. The reference unit is either the first or the last cached unit, chosen
 * by the "compare_with" parameter. Each comparison goes through
 * WorkflowExtensionVALMEMEX.CompareAndReportValueDifference, which shares one resultXml by ref and
 * returns a finding string or null. Output variables are reset before any work, and any exception
 * is routed to the engine's error handling.
 */
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Zalvavia.Workflow.Extension.VALMEMEX
{
    public class CheckValuesNotChangeInLifecycleAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly ISubmissionCache _submissionCache;

        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            "save_success_to",
            "save_error_to",
            "save_result_to",
            "report_error",
            "compare_with"
        };

        public CheckValuesNotChangeInLifecycleAction(IWorkflowEngine engine, ISubmissionCache submissionCache)
        {
            _engine = engine;
            _submissionCache = submissionCache;
        }

        public string Id => ActionIds.CheckValuesNotChangeInLifecycle.ToString();

        public string Category => "VALMEMEX (eCTD 4.0)";

        public string Subject => "General";

        public string Name => "Check that values not change in lifecycle";

        public string LicenseKey => "eCTD";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            string compareWithParam = parameters.GetParameterResolved("compare_with").Trim();

            string resultParam = parameters.GetParameterResolved("save_success_to").Trim();
            string errorParam = parameters.GetParameterResolved("save_error_to").Trim();
            string processParam = parameters.GetParameterResolved("save_result_to").Trim();

            bool reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false").Trim());

            // Success starts as true and the error and result variables are emptied up front, so
            // an early return or a run with no findings leaves exactly these values as the
            // outcome.
            _engine.SetVariable(resultParam, true);
            _engine.SetVariablesToEmptyString(errorParam, processParam);

            // Only "initial", in any letter case, selects the first cached unit; every other
            // value, including an empty one, selects the last, so "Initial" compares with the
            // first unit and "previous" with the last.
            bool isInitialCompare = compareWithParam.Equals("initial", StringComparison.InvariantCultureIgnoreCase);

            try
            {
                // One element is passed by ref to all four comparisons and is serialized only
                // after they have all run.
                XElement resultXml = new XElement("items");

                SubmissionUnit[] submissionUnits = _submissionCache.GetSubmissionUnits();

                var referenceUnit = isInitialCompare
                    ? submissionUnits.FirstOrDefault()
                    : submissionUnits.LastOrDefault();

                // With no cached units there is nothing to compare against, so the action ends
                // with the reset values and stores no XML.
                if (referenceUnit == null)
                {
                    return;
                }

                // Every comparison's return value is added, nulls included, in a fixed order;
                // nulls are filtered out before reporting.
                List<string> findings = new List<string>();
                findings.Add(
                    WorkflowExtensionVALMEMEX.CompareAndReportValueDifference(
                        _engine, "submission.id.item@root",
                        referenceUnit.SubmissionIdRoot, _submissionCache.CurrentSubmissionUnit.SubmissionIdRoot,
                        ref resultXml)
                    );
                findings.Add(
                    WorkflowExtensionVALMEMEX.CompareAndReportValueDifference(
                        _engine, "submission.id.item@extension",
                        referenceUnit.SubmissionIdExtension, _submissionCache.CurrentSubmissionUnit.SubmissionIdExtension,
                        ref resultXml)
                    );
                findings.Add(
                    WorkflowExtensionVALMEMEX.CompareAndReportValueDifference(
                        _engine, "submission.code@code",
                        referenceUnit.SubmissionCode, _submissionCache.CurrentSubmissionUnit.SubmissionCode,
                        ref resultXml)
                    );
                findings.Add(
                    WorkflowExtensionVALMEMEX.CompareAndReportValueDifference(
                        _engine, "application.code@codeSystem",
                        referenceUnit.ApplicationCodeSystem, _submissionCache.CurrentSubmissionUnit.ApplicationCodeSystem,
                        ref resultXml)
                    );

                // Each non-null result is reported as its own finding under the same localized
                // message key, against the success variable and following report_error.
                foreach (string finding in findings.Where(static finding => finding is not null))
                {
                    _engine.AddFinding(
                            action,
                            resultParam,
                            reportError,
                            _engine.Localization.AddWrapper("i18n_txt_rpt_check_values_not_change_lifecycle_changed"),
                            false,
                            finding);
                }

                // The XML is stored only when a result variable was named, and it is written on
                // one line without formatting.
                if (!string.IsNullOrEmpty(processParam))
                {
                    _engine.SetVariableWithIndirection(processParam, resultXml.ToString(SaveOptions.DisableFormatting));
                }
            }
            catch (Exception exception)
            {
                // Findings added before a failure stay reported; the failure itself goes through
                // the engine's error handling with the error variable.
                _engine.HandleError(action,
                            resultParam,
                            errorParam,
                            reportError,
                            string.Empty,
                            _engine.Localization.AddWrapper("i18n_txt_rpt_check_values_not_change_lifecycle_error"),
                            exception);
            }
        }
    }
}
