/*
 * Holds the parameter names that the actions list in their Parameters sets and read with
 * GetParameterResolved. Some names are shared, such as file_path and base_path, which two actions
 * use.
 */
namespace Zalvavia.Workflow.Extension.eCTD;

public static class ParameterNames
{
    public const string BackboneId = "backbone_id";
    public const string BasePath = "base_path";
    public const string CheckExistence = "check_existence";
    public const string CheckSeqFolderSyntaxOnly = "check_seq_folder_syntax_only";
    public const string ExcludeNonNumericSequencesInHistory = "exclude_non_numeric_sequences_in_history";
    public const string FilePath = "file_path";
    public const string IgnoreDtd = "ignore_dtd";
    public const string InitialSequenceNumber = "initial_sequence_number";
    public const string IsEctd4 = "is_ectd4";
    public const string ReportError = "report_error";
    public const string ReportResult = "report_result";
    public const string SaveErrorTo = "save_error_to";
    public const string SaveNextSequences = "save_next_sequences";
    public const string SavePreviousSequences = "save_previous_sequences";
    /// <summary>
    /// save_result_to is read by the resolve action, while save_result_to_var is read by the
    /// leaf-ID action, which also uses save_result_to_file.
    /// </summary>
    public const string SaveResultTo = "save_result_to";
    public const string SaveResultToFile = "save_result_to_file";
    public const string SaveResultToVar = "save_result_to_var";
    public const string SaveSuccessTo = "save_success_to";
    public const string UseAlternateSequenceFolder = "use_alternate_sequence_folder";
}
