/*
 * Converts an XML file into an XPT file as a workflow step. Execute reads its parameters and
 * streams the input through XptWriter into a newly created output file. Any exception while
 * opening or converting goes to the engine's HandleError and ends the step, so the success
 * variable is set to true only after a conversion that threw nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Extension.eCTD.StudyData.Xpt;

namespace Zalvavia.Workflow.Extension.eCTD.StudyData
{
    public class CreateXptAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;

        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            "xml_file",
            "output_file",
            "report_error",
            "save_success_to",
            "save_error_to"
        };

        public CreateXptAction(IWorkflowEngine engine)
        {
            _engine = engine;
        }

        public string Id => ActionIds.CreateXpt.ToString();

        public string Category => "eCTD";
        public string Subject => "Study Data";
        public string Name => "Create XPT file";
        public string LicenseKey => "eCTD";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            var xmlFile = parameters.GetParameterResolved("xml_file", false);
            var outputFile = parameters.GetParameterResolved("output_file", false, string.Empty);
            // report_error is read raw through GetParameter and turned into a bool by the engine,
            // unlike the resolved parameters around it.
            var reportError = _engine.BoolFromString(parameters.GetParameter("report_error", "false"));
            var successVarName = parameters.GetParameterResolved("save_success_to", false);
            var errorVarName = parameters.GetParameterResolved("save_error_to", false);

            try
            {
                using (var inputStream = File.OpenRead(xmlFile))
                {
                    // FileMode.Create makes a new file or truncates an existing one; the default
                    // empty output path makes File.Open throw, and the catch below reports that.
                    using (var outStream = File.Open(outputFile, FileMode.Create))
                    {
                        // The nested usings dispose the writer before the output stream, so
                        // whatever the writer does on disposal happens while the stream is still
                        // open.
                        using (var xptWriter = new XptWriter(outStream, _engine))
                        {
                            xptWriter.ConvertFromXml(inputStream);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _engine.HandleError(action, successVarName, errorVarName, reportError, string.Empty,
                    _engine.Localization.AddWrapper("i18n_txt_rpt_ectd_xpt_create_error", xmlFile), e);
                return;
            }

            if (!string.IsNullOrWhiteSpace(successVarName))
            {
                _engine.SetVariable(successVarName, true);
            }
        }
    }
}
