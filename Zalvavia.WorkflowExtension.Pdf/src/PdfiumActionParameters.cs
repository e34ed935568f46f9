namespace Zalvavia.Workflow.Extension.Pdf;

/// <summary>
/// Upper-case names of the step parameters some PDFIUM actions read; the values are those of
/// ParameterNames.
/// </summary>
public static class PdfiumActionParameters
{
    /// <summary>
    /// Each constant aliases a ParameterNames value, so both spellings always agree. Being const,
    /// the value is compiled into any calling assembly, which needs rebuilding when a
    /// ParameterNames value changes.
    /// </summary>
    public const string PDF = ParameterNames.Pdf;
    public const string IGNORE_FILE_LIST = ParameterNames.IgnoreFileList;
    public const string SHOW_IGNORED = ParameterNames.ShowIgnored;
    public const string HIDE_FINDINGS = ParameterNames.HideFindings;
    public const string ERROR_MESSAGE = ParameterNames.ErrorMessage;
    public const string FIELD_NAME = ParameterNames.FieldName;
    public const string ITEM_NAME = ParameterNames.ItemName;
    public const string METADATA_ITEM_NAME = ParameterNames.MetadataItemName;
    public const string PAGE_NUMBER = ParameterNames.PageNumber;
    public const string INCLUDE_SCALED_SIZE = ParameterNames.IncludeScaledSize;
    public const string REPORT_ERROR = ParameterNames.ReportError;
    public const string SAVE_ERROR_TO = ParameterNames.SaveErrorTo;
    public const string SAVE_SUCCESS_TO = ParameterNames.SaveSuccessTo;
    public const string SAVE_RESULT_TO = ParameterNames.SaveResultTo;
    public const string SAVE_RESULT_TO_FILE = ParameterNames.SaveResultToFile;
    public const string SAVE_RESULT_TO_VAR = ParameterNames.SaveResultToVar;
    public const string SAVE_VALUE_TO = ParameterNames.SaveValueTo;
}
