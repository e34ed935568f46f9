/*
 * Declares string constants for parameter keys, so every user of a key refers to one shared
 * spelling instead of repeating the literal.
 */
namespace Zalvavia.Workflow.Extension.eCTD.FDA
{
    public static class ParameterNames
    {
        /// <summary>
        /// Each value is its constant's name in lower case with underscores between words, e.g.
        /// SaveCurrentviewToFolder is "save_currentview_to_folder" and Xpath is "xpath".
        /// </summary>
        public const string AppForms = "app_forms";
        public const string AppNumber = "app_number";
        public const string ApplicationPath = "application_path";
        public const string ApplicationProviderSequences = "application_provider_sequences";
        public const string ApplicationSequenceFolder = "application_sequence_folder";
        public const string CurrentAppNumber = "current_app_number";
        public const string FileTypes = "file_types";
        public const string GroupChildSubmissionId = "group_child_submission_id";
        public const string GroupingApp = "grouping_app";
        public const string GroupingSeq = "grouping_seq";
        public const string IgnoreDtd = "ignore_dtd";
        public const string ParentTypes = "parent_types";
        public const string ParseDtd = "parse_dtd";
        public const string ReportError = "report_error";
        public const string ReportResults = "report_results";
        public const string ResetCurrentView = "reset_current_view";
        public const string SaveCurrentviewToFolder = "save_currentview_to_folder";
        public const string SaveCurrentviewToVar = "save_currentview_to_var";
        public const string SaveErrorTo = "save_error_to";
        /// <summary>
        /// SaveResultToFile, SaveResultToVar and SaveResultsTo are three distinct strings that
        /// differ only in plural and suffix, so each must be spelled exactly.
        /// </summary>
        public const string SaveResultToFile = "save_result_to_file";
        public const string SaveResultToVar = "save_result_to_var";
        public const string SaveResultsTo = "save_results_to";
        public const string SaveSuccessTo = "save_success_to";
        public const string Sequence = "sequence";
        public const string SequenceList = "sequence_list";
        public const string XmlFile = "xml_file";
        public const string Xpath = "xpath";
    }
}
