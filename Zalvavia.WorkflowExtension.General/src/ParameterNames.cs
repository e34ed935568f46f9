using System;
using System.Text;

namespace Zalvavia.Workflow.Extension.General
{
    /// <summary>
    /// Holds the setting key strings that workflow steps read, so steps and the generated
    /// documentation spell each key the same way. Each value is the exact key as written in a
    /// workflow definition. Changing a value stops any existing definition that uses the old
    /// spelling from supplying that setting. Because these are C# const fields, the compiler copies
    /// each value into every assembly that references it. After a value changes, those assemblies
    /// keep the old string until they are rebuilt. Each remarks token is formed as Parameter_
    /// followed by the key value (for example "add_days" pairs with {{{Parameter_add_days}}}), so a
    /// changed or added key needs a matching token. Where a key starts with a digit, the field name
    /// spells the digit out because a C# identifier cannot begin with one: "1from" becomes OneFrom.
    /// Keys that differ only slightly, such as hide_finding and hide_findings, or save_to_var and
    /// save_to_variable, are separate strings, so merging them changes which key a step reads.
    /// </summary>
    public static class ParameterNames
    {
        #region Public Const Fields

        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_1from}}}
        /// </remarks>
        public const string OneFrom = "1from";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_1to}}}
        /// </remarks>
        public const string OneTo = "1to";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_add_days}}}
        /// </remarks>
        public const string AddDays = "add_days";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_add_hours}}}
        /// </remarks>
        public const string AddHours = "add_hours";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_add_minutes}}}
        /// </remarks>
        public const string AddMinutes = "add_minutes";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_add_seconds}}}
        /// </remarks>
        public const string AddSeconds = "add_seconds";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_algorithm}}}
        /// </remarks>
        public const string Algorithm = "algorithm";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_allow_duplicates}}}
        /// </remarks>
        public const string AllowDuplicates = "allow_duplicates";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_attributes}}}
        /// </remarks>
        public const string Attributes = "attributes";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_case_mode}}}
        /// </remarks>
        public const string CaseMode = "case_mode";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_case_sensitive}}}
        /// </remarks>
        public const string CaseSensitive = "case_sensitive";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_charset_regex}}}
        /// </remarks>
        public const string CharsetRegex = "charset_regex";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_check_folders_or_files}}}
        /// </remarks>
        public const string CheckFoldersOrFiles = "check_folders_or_files";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_check_mode}}}
        /// </remarks>
        public const string CheckMode = "check_mode";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_check_type}}}
        /// </remarks>
        public const string CheckType = "check_type";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_compare_numbers}}}
        /// </remarks>
        public const string CompareNumbers = "compare_numbers";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_create_folder_structure}}}
        /// </remarks>
        public const string CreateFolderStructure = "create_folder_structure";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_culture}}}
        /// </remarks>
        public const string Culture = "culture";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_cut_off_finding}}}
        /// </remarks>
        public const string CutOffFinding = "cut_off_finding";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_database_item_id}}}
        /// </remarks>
        public const string DatabaseItemId = "database_item_id";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_database_item_type}}}
        /// </remarks>
        public const string DatabaseItemType = "database_item_type";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_database_subject_code}}}
        /// </remarks>
        public const string DatabaseSubjectCode = "database_subject_code";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_date1}}}
        /// </remarks>
        public const string Date1 = "date1";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_date2}}}
        /// </remarks>
        public const string Date2 = "date2";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_delete_recursively}}}
        /// </remarks>
        public const string DeleteRecursively = "delete_recursively";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_encoding}}}
        /// </remarks>
        public const string Encoding = "encoding";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_error_message}}}
        /// </remarks>
        public const string ErrorMessage = "error_message";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_expected_checksums}}}
        /// </remarks>
        public const string ExpectedChecksums = "expected_checksums";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_file}}}
        /// </remarks>
        public const string File = "file";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_file_list}}}
        /// </remarks>
        public const string FileList = "file_list";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_file_pattern}}}
        /// </remarks>
        public const string FilePattern = "file_pattern";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_file_regex}}}
        /// </remarks>
        public const string FileRegex = "file_regex";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_file_sizes}}}
        /// </remarks>
        public const string FileSizes = "file_sizes";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_file_sizes_from}}}
        /// </remarks>
        public const string FileSizesFrom = "file_sizes_from";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_file_sizes_to}}}
        /// </remarks>
        public const string FileSizesTo = "file_sizes_to";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_filter}}}
        /// </remarks>
        public const string Filter = "filter";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_finding_text}}}
        /// </remarks>
        public const string FindingText = "finding_text";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_format}}}
        /// </remarks>
        public const string Format = "format";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_format_from}}}
        /// </remarks>
        public const string FormatFrom = "format_from";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_format_to}}}
        /// </remarks>
        public const string FormatTo = "format_to";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_hide_errors}}}
        /// </remarks>
        public const string HideErrors = "hide_errors";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_hide_finding}}}
        /// </remarks>
        public const string HideFinding = "hide_finding";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_hide_findings}}}
        /// </remarks>
        public const string HideFindings = "hide_findings";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_hide_results}}}
        /// </remarks>
        public const string HideResults = "hide_results";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_is_append}}}
        /// </remarks>
        public const string IsAppend = "is_append";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_key}}}
        /// </remarks>
        public const string Key = "key";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_length}}}
        /// </remarks>
        public const string Length = "length";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_link}}}
        /// </remarks>
        public const string Link = "link";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_match_all}}}
        /// </remarks>
        public const string MatchAll = "match_all";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_match_all_concat}}}
        /// </remarks>
        public const string MatchAllConcat = "match_all_concat";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_match_mode}}}
        /// </remarks>
        public const string MatchMode = "match_mode";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_max_read}}}
        /// </remarks>
        public const string MaxRead = "max_read";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_mode}}}
        /// </remarks>
        public const string Mode = "mode";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_modificator}}}
        /// </remarks>
        public const string Modificator = "modificator";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_no_new_line}}}
        /// </remarks>
        public const string NoNewLine = "no_new_line";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_offset}}}
        /// </remarks>
        public const string Offset = "offset";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_overwrite_existing_folder}}}
        /// </remarks>
        public const string OverwriteExistingFolder = "overwrite_existing_folder";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_parse_dtd}}}
        /// </remarks>
        public const string ParseDtd = "parse_dtd";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_path}}}
        /// </remarks>
        public const string Path = "path";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_path_from}}}
        /// </remarks>
        public const string PathFrom = "path_from";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_path_to}}}
        /// </remarks>
        public const string PathTo = "path_to";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_pattern_files_regex}}}
        /// </remarks>
        public const string PatternFilesRegex = "pattern_files_regex";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_pattern_folders_regex}}}
        /// </remarks>
        public const string PatternFoldersRegex = "pattern_folders_regex";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_prefix}}}
        /// </remarks>
        public const string Prefix = "prefix";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_preload_xml}}}
        /// </remarks>
        public const string PreloadXml = "preload_xml";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_property}}}
        /// </remarks>
        public const string Property = "property";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_regex}}}
        /// </remarks>
        public const string Regex = "regex";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_regex_case_sensitive_mode}}}
        /// </remarks>
        public const string RegexCaseSensitiveMode = "regex_case_sensitive_mode";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_regex_for_content}}}
        /// </remarks>
        public const string RegexForContent = "regex_for_content";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_relation}}}
        /// </remarks>
        public const string Relation = "relation";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_remove_empty_folders}}}
        /// </remarks>
        public const string RemoveEmptyFolders = "remove_empty_folders";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_replace}}}
        /// </remarks>
        public const string Replace = "replace";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_replace_existing}}}
        /// </remarks>
        public const string ReplaceExisting = "replace_existing";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_replace_ignore_case}}}
        /// </remarks>
        public const string ReplaceIgnoreCase = "replace_ignore_case";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_replace_this}}}
        /// </remarks>
        public const string ReplaceThis = "replace_this";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_replace_with}}}
        /// </remarks>
        public const string ReplaceWith = "replace_with";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_report_error}}}
        /// </remarks>
        public const string ReportError = "report_error";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_report_finding}}}
        /// </remarks>
        public const string ReportFinding = "report_finding";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_report_findings}}}
        /// </remarks>
        public const string ReportFindings = "report_findings";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_report_match}}}
        /// </remarks>
        public const string ReportMatch = "report_match";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_report_missing_file}}}
        /// </remarks>
        public const string ReportMissingFile = "report_missing_file";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_report_result}}}
        /// </remarks>
        public const string ReportResult = "report_result";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_result_time_unit}}}
        /// </remarks>
        public const string ResultTimeUnit = "result_time_unit";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_retries_max}}}
        /// </remarks>
        public const string RetriesMax = "retries_max";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_retries_wait}}}
        /// </remarks>
        public const string RetriesWait = "retries_wait";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_save_byte_count_to}}}
        /// </remarks>
        public const string SaveByteCountTo = "save_byte_count_to";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_save_character_count_to}}}
        /// </remarks>
        public const string SaveCharacterCountTo = "save_character_count_to";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_save_checksum_to}}}
        /// </remarks>
        public const string SaveChecksumTo = "save_checksum_to";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_save_count_to}}}
        /// </remarks>
        public const string SaveCountTo = "save_count_to";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_save_destination_to}}}
        /// </remarks>
        public const string SaveDestinationTo = "save_destination_to";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_save_error_to}}}
        /// </remarks>
        public const string SaveErrorTo = "save_error_to";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_save_match_to}}}
        /// </remarks>
        public const string SaveMatchTo = "save_match_to";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_save_mismatches_to}}}
        /// </remarks>
        public const string SaveMismatchesTo = "save_mismatches_to";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_save_result_to}}}
        /// </remarks>
        public const string SaveResultTo = "save_result_to";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_save_result_to_file}}}
        /// </remarks>
        public const string SaveResultToFile = "save_result_to_file";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_save_result_to_var}}}
        /// </remarks>
        public const string SaveResultToVar = "save_result_to_var";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_save_success_to}}}
        /// </remarks>
        public const string SaveSuccessTo = "save_success_to";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_save_target_path_to}}}
        /// </remarks>
        public const string SaveTargetPathTo = "save_target_path_to";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_save_to}}}
        /// </remarks>
        public const string SaveTo = "save_to";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_save_to_file}}}
        /// </remarks>
        public const string SaveToFile = "save_to_file";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_save_to_var}}}
        /// </remarks>
        public const string SaveToVar = "save_to_var";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_save_to_variable}}}
        /// </remarks>
        public const string SaveToVariable = "save_to_variable";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_split}}}
        /// </remarks>
        public const string Split = "split";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_split_line_at}}}
        /// </remarks>
        public const string SplitLineAt = "split_line_at";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_stop_at_mismatch}}}
        /// </remarks>
        public const string StopAtMismatch = "stop_at_mismatch";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_suffix}}}
        /// </remarks>
        public const string Suffix = "suffix";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_syntax}}}
        /// </remarks>
        public const string Syntax = "syntax";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_target}}}
        /// </remarks>
        public const string Target = "target";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_text}}}
        /// </remarks>
        public const string Text = "text";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_text_formatting}}}
        /// </remarks>
        public const string TextFormatting = "text_formatting";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_time_zone}}}
        /// </remarks>
        public const string TimeZone = "time_zone";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_time_zone_from}}}
        /// </remarks>
        public const string TimeZoneFrom = "time_zone_from";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_time_zone_to}}}
        /// </remarks>
        public const string TimeZoneTo = "time_zone_to";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_timeout}}}
        /// </remarks>
        public const string Timeout = "timeout";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_trim}}}
        /// </remarks>
        public const string Trim = "trim";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_uri}}}
        /// </remarks>
        public const string Uri = "uri";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_use_file_guids}}}
        /// </remarks>
        public const string UseFileGuids = "use_file_guids";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_use_raw_text}}}
        /// </remarks>
        public const string UseRawText = "use_raw_text";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_value}}}
        /// </remarks>
        public const string Value = "value";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_value_regex}}}
        /// </remarks>
        public const string ValueRegex = "value_regex";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_variable}}}
        /// </remarks>
        public const string Variable = "variable";
        /// <remarks>
        /// Documentation generation string, do not remove: {{{Parameter_variable_separator}}}
        /// </remarks>
        public const string VariableSeparator = "variable_separator";

        #endregion Public Const Fields
    }
}
