namespace Zalvavia.Workflow.Extension.Utilities;

/// <summary>
/// A set of constants that represent names of action parameters.
/// </summary>
public static class ParameterNames
{
    /// <summary>
    /// Action parameter name
    /// </summary>
    public const string Algorithm = "algorithm";
    /// <summary>
    /// Action parameter name
    /// </summary>
    public const string ArchiveName = "archive_name";
    /// <summary>
    /// Action parameter name
    /// </summary>
    public const string AutoDetectionMode = "auto_detection_mode";
    /// <summary>
    /// Action parameter name
    /// </summary>
    public const string ConfigFile = "config_file";
    /// <summary>
    /// Action parameter name
    /// </summary>
    public const string CreateLockFolder = "create_lock_folder";
    /// <summary>
    /// Action parameter name
    /// </summary>
    public const string DeleteExistingFolder = "delete_existing_folder";
    /// <summary>
    /// Action parameter name
    /// </summary>
    public const string ExtractTo = "extract_to";
    /// <summary>
    /// Action parameter name
    /// </summary>
    public const string File = "file";
    /// <summary>
    /// Action parameter name
    /// </summary>
    public const string Filter = "filter";
    /// <summary>
    /// Action parameter name
    /// </summary>
    public const string IncludeRootFolder = "include_root_folder";
    /// <summary>
    /// Action parameter name
    /// </summary>
    public const string LockName = "lock_name";
    /// <summary>
    /// Action parameter name
    /// </summary>
    public const string LockPath = "lock_path";
    /// <summary>
    /// Action parameter name
    /// </summary>
    public const string Password = "password";
    /// <summary>
    /// Action parameter name
    /// </summary>
    public const string Path = "path";
    /// <summary>
    /// Action parameter name
    /// </summary>
    public const string ProgressText = "progress_text";
    /// <summary>
    /// Action parameter name
    /// </summary>
    public const string ReportEmptyAsError = "report_empty_as_error";
    /// <summary>
    /// Action parameter name
    /// </summary>
    public const string ReportError = "report_error";
    /// <summary>
    /// Action parameter name
    /// </summary>
    public const string SaveChecksumTo = "save_checksum_to";
    /// <summary>
    /// Action parameter name
    /// </summary>
    public const string SaveErrorTo = "save_error_to";
    /// <summary>
    /// Action parameter name
    /// </summary>
    public const string SavePathNameTo = "save_path_name_to";
    /// <summary>
    /// Action parameter name
    /// </summary>
    public const string SaveResultTo = "save_result_to";
    /// <summary>
    /// Action parameter name
    /// </summary>
    public const string SaveSuccessTo = "save_success_to";
    /// <summary>
    /// Action parameter name
    /// </summary>
    public const string SourceFile = "source_file";
    /// <summary>
    /// Action parameter name
    /// </summary>
    public const string SourceString = "source_string";
    /// <summary>
    /// Action parameter name
    /// </summary>
    public const string TimeoutAutoRelease = "timeout_auto_release";
    /// <summary>
    /// Action parameter name
    /// </summary>
    public const string TimeoutWait = "timeout_wait";
    /// <summary>
    /// Action parameter name
    /// </summary>
    public const string UseFileNameAsRootFolder = "use_file_name_as_root_folder";
    /// <summary>
    /// Action parameter name
    /// </summary>
    public const string VariablesIgnored = "variables_ignored";
    /// <summary>
    /// Action parameter name
    /// </summary>
    public const string VariablesRequired = "variables_required";
    /// <summary>
    /// Action parameter name
    /// </summary>
    public const string ZipName = "zip_name";
}
