/*
 * Reads an XPT file through XptReader, with an XptGetValueJob supplying the name, observation and
 * member callbacks. The job is given the member name, search column, search value and value column
 * to look for. After reading, Execute stops on a read error with nothing found, on an error the
 * job flagged, or on an empty result. Otherwise it joins the found values with concat_char and
 * stores the string, the job's changed flag and success. A read error after some values were found
 * still stores the partial result, but not success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Extension.eCTD.StudyData.Xpt;

namespace Zalvavia.Workflow.Extension.eCTD.StudyData
{
    public class XptGetValueAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;

        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            "xpt_file",
            "search_column_name",
            "search_column_value",
            "value_column",
            "report_error",
            "save_error_to",
            "save_success_to",
            "save_value_to",
            "concat_char",
            "xml_invalid_character_replacement",
            "replace_invalid_xml_characters",
            "save_anything_changed_to",
            "search_member_name"
        };

        public XptGetValueAction(IWorkflowEngine engine)
        {
            _engine = engine;
        }

        public string Id => ActionIds.XptGetValue.ToString();

        public string Category => "eCTD";
        public string Subject => "Study Data";
        public string Name => "Get Value from XPT file";
        public string LicenseKey => "eCTD";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            var xptFile = parameters.GetParameterResolved("xpt_file", false, string.Empty);
            var searchMemberName = parameters.GetParameterResolved("search_member_name", false, string.Empty);
            var searchCol = parameters.GetParameterResolved("search_column_name", false, string.Empty);
            var searchVal = parameters.GetParameterResolved("search_column_value", false, string.Empty);
            var valueColumn = parameters.GetParameterResolved("value_column", false, string.Empty);
            var reportError = _engine.BoolFromString(parameters.GetParameter("report_error", "false"));
            var successVarName = parameters.GetParameterResolved("save_success_to", false, string.Empty);
            var errorVarName = parameters.GetParameterResolved("save_error_to", false, string.Empty);
            var valueVarName = parameters.GetParameterResolved("save_value_to", false, string.Empty);
            var saveAnythingChangedTo = parameters.GetParameterResolved("save_anything_changed_to", false, string.Empty);
            var concatChar = parameters.GetParameterResolved("concat_char", false, "|");
            var replaceInvalidXmlChars = _engine.BoolFromString(parameters.GetParameterResolved("replace_invalid_xml_characters", false, "false"));
            var xmlInvalidCharacterReplacement = parameters.GetParameterResolved("xml_invalid_character_replacement", false, string.Empty);

            // A resolved empty string falls back to "|" too, so values are never joined with
            // nothing between them.
            if (string.IsNullOrEmpty(concatChar))
            {
                concatChar = "|";
            }

            // The variable is reset before reading, so every early return below leaves it false.
            if (!string.IsNullOrEmpty(saveAnythingChangedTo))
            {
                _engine.SetVariable(saveAnythingChangedTo, false);
            }

            // The job also receives what HandleError takes (action, variable names, reportError,
            // engine); its ErrorOccurred flag below ends the step without further reporting.
            var xptGetValueJob = new XptGetValueJob(searchMemberName, searchCol, searchVal, valueColumn, action,
                successVarName, errorVarName, reportError, _engine);
            var readFailed = false;
            try
            {
                using (var inputStream = File.OpenRead(xptFile))
                {
                    var reader = new XptReader(_engine, null, null,
                        xptGetValueJob.NameStrRead,
                        xptGetValueJob.CheckObservation,
                        xptGetValueJob.MemberRead,
                        true);

                    reader.ReadDocument(inputStream);
                }
            }
            catch (Exception e)
            {
                _engine.HandleError(action, successVarName, errorVarName, reportError, string.Empty,
                    _engine.Localization.AddWrapper("i18n_txt_rpt_ectd_xpt_file_not_readable", xptFile), e);
                // Values gathered before the failure are kept, and the step goes on with them; the
                // error is already reported, and readFailed keeps the success variable from being
                // set.
                readFailed = true;
                if (xptGetValueJob.FoundValues.Count == 0)
                {
                    return;
                }
            }

            if (xptGetValueJob.ErrorOccurred)
            {
                return;
            }

            if (xptGetValueJob.FoundValues.Count == 0)
            {
                _engine.HandleError(action, successVarName, errorVarName, reportError, string.Empty,
                    _engine.Localization.AddWrapper( "i18n_txt_rpt_ectd_xpt_search_column_value_not_found", searchVal, searchCol));
                return;
            }

            // The changed flag comes from the job's formatting step, which takes the
            // replace_invalid_xml_characters switch and the replacement text.
            var (resultValues, changed) = 
                xptGetValueJob.GetFoundValuesString(concatChar, replaceInvalidXmlChars, xmlInvalidCharacterReplacement);
            
            if (!string.IsNullOrWhiteSpace(saveAnythingChangedTo))
            {
                _engine.SetVariable(saveAnythingChangedTo, changed);
            }

            if (!readFailed && !string.IsNullOrWhiteSpace(successVarName))
            {
                _engine.SetVariable(successVarName, true);
            }

            if (!string.IsNullOrWhiteSpace(valueVarName))
            {
                // The value variable is set even after a partial read that was already reported as
                // an error.
                _engine.SetVariable(valueVarName, resultValues);
            }
        }
    }
}
