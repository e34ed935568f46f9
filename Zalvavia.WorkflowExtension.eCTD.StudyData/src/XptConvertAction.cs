/*
 * Converts an XPT file to XML or CSV as a workflow step. Execute reads its parameters and rejects
 * an unknown output format before touching any file. It then streams the input into a newly
 * created output file through XptXmlWriter or XptCsvWriter. The optional anything-changed variable
 * is reset to false first and set to true only when the XML conversion returns true. An exception
 * goes to the engine's HandleError and ends the step, and the success variable is set only when
 * conversion finishes without one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Extension.eCTD.StudyData.Xpt;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.eCTD.StudyData
{
    public class XptConvertAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly ILogger<XptConvertAction> _logger;


        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            "xpt_file",
            "output_format",
            "output_file",
            "report_error",
            "save_success_to",
            "save_error_to",
            "csv_separator",
            "only_meta_data",
            "xml_invalid_character_replacement",
            "save_anything_changed_to"
        };

        public XptConvertAction(IWorkflowEngine engine, ILogger<XptConvertAction> logger)
        {
            _engine = engine;
            _logger = logger;
        }

        public string Id => ActionIds.XptConvert.ToString();

        public string Category => "eCTD";
        public string Subject => "Study Data";
        public string Name => "Convert XPT file";
        public string LicenseKey => "eCTD";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            var xptFile = parameters.GetParameterResolved("xpt_file", false);
            var outputFormat = parameters.GetParameterResolved("output_format", false, "xml");
            var outputFile = parameters.GetParameterResolved("output_file", false, string.Empty);
            var csvSeparator = parameters.GetParameterResolved("csv_separator", false, ",");
            var onlyMetaData =
                _engine.BoolFromString(parameters.GetParameterResolved("only_meta_data", false, "false"));
            var xmlInvalidCharacterReplacement = parameters.GetParameterResolved("xml_invalid_character_replacement", false, string.Empty);
            var reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));
            var successVarName = parameters.GetParameterResolved("save_success_to", false);
            var errorVarName = parameters.GetParameterResolved("save_error_to", false);
            var saveAnythingChangedTo = parameters.GetParameterResolved("save_anything_changed_to", false, string.Empty);

            // Lower-casing makes the check case-insensitive, so "XML" or "Csv" pass; any other
            // value is reported, and the step returns before the output file is created or
            // truncated.
            var outputFormatSanitized = outputFormat.ToLower();
            if (outputFormatSanitized != "xml" && outputFormatSanitized != "csv")
            {
                _engine.HandleError(
                    action, successVarName, errorVarName, reportError, string.Empty, 
                    _engine.Localization.AddWrapper("i18n_txt_rpt_ectd_xpt_convert_invalid_output_format", outputFormat));
                return;
            }

            try
            {
                // Resetting here means a run that fails after this point leaves the variable false
                // rather than a value from an earlier run.
                if (!string.IsNullOrEmpty(saveAnythingChangedTo))
                {
                    _engine.SetVariable(saveAnythingChangedTo, false);
                }
                
                using (var inputStream = File.OpenRead(xptFile))
                {
                    // FileMode.Create creates or truncates the output; with the default empty
                    // output_file, File.Open throws and the catch reports it.
                    using (var outStream = File.Open(outputFile, FileMode.Create))
                    {
                        // Both branches compare ignoring case, matching the lowered check above,
                        // so one of them always runs.
                        if ("xml".Equals(outputFormat, StringComparison.InvariantCultureIgnoreCase))
                        {
                            using (var writer = new XptXmlWriter(outStream, xmlInvalidCharacterReplacement, onlyMetaData, _logger))
                            {
                                // The writer's result is stored only when a variable name was
                                // given; the CSV path never sets the variable to true.
                                if (writer.ConvertToXml(inputStream, _engine) && !string.IsNullOrEmpty(saveAnythingChangedTo))
                                    _engine.SetVariable(saveAnythingChangedTo, true);
                            }
                        }
                        else if ("csv".Equals(outputFormat, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // ConvertToCsv disposes its own StreamWriter, which also closes
                            // outStream before this using block ends.
                            XptCsvWriter.ConvertToCsv(inputStream, outStream, csvSeparator, onlyMetaData, _engine);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _engine.HandleError(action, successVarName, errorVarName, reportError, string.Empty,
                    _engine.Localization.AddWrapper("i18n_txt_rpt_ectd_xpt_can_not_convert", xptFile),
                    e);
                return;
            }

            if (!string.IsNullOrWhiteSpace(successVarName))
            {
                _engine.SetVariable(successVarName, true);
            }
        }
    }
}
