/*
 * Checks that an XPT file can be read, as a workflow step. XptReader parses the whole file with
 * callbacks that accept everything, so the only failure is an exception from reading, which goes
 * to HandleError. The success variable is set only when reading finishes without one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Extension.eCTD.StudyData.Xpt;

namespace Zalvavia.Workflow.Extension.eCTD.StudyData
{
    public class XptValidateAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;

        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            "xpt_file",
            "report_error",
            "save_success_to",
            "save_error_to",
            "only_meta_data"
        };

        public XptValidateAction(IWorkflowEngine engine)
        {
            _engine = engine;
        }

        public string Id => ActionIds.XptValidate.ToString();

        public string Category => "eCTD";
        public string Subject => "Study Data";
        public string Name => "Validate XPT file";
        public string LicenseKey => "eCTD";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            var xptFile = parameters.GetParameterResolved("xpt_file", false);
            var onlyMetaData =
                _engine.BoolFromString(parameters.GetParameterResolved("only_meta_data", false, "false"));
            var reportError = _engine.BoolFromString(parameters.GetParameter("report_error", "false"));
            var successVarName = parameters.GetParameterResolved("save_success_to", false);
            var errorVarName = parameters.GetParameterResolved("save_error_to", false);
            try
            {
                // File.OpenRead throws for a missing or unreadable path; that also ends in the
                // catch and is reported as not readable.
                using (var inputStream = File.OpenRead(xptFile))
                {
                    // Every callback returns true except the fourth argument, which returns false
                    // when only_meta_data is set. This is the same value XptCsvConvertingJob
                    // returns from its header callback in that position.
                    var reader = new XptReader(_engine,
                        (XptDocument document) => true,
                        (XptMember member) => true,
                        (XptMember member) => !onlyMetaData,
                        (XptMember member, XptObservation observation) => true,
                        null,
                        false);
                    reader.ReadDocument(inputStream);
                }
            }
            catch (Exception e)
            {
                _engine.HandleError(action, successVarName, errorVarName, reportError, string.Empty,
                    _engine.Localization.AddWrapper("i18n_txt_rpt_ectd_xpt_file_not_readable", xptFile), e);
                return;
            }
            if (!string.IsNullOrWhiteSpace(successVarName))
            {
                _engine.SetVariable(successVarName, true);
            }
        }
    }
}
