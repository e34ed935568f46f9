namespace Zalvavia.Workflow.Extension.Pdf;

/// <summary>
/// PDF key names and report text keys the form and info actions use; the text keys are those of
/// LocalDef.
/// </summary>
public static class WorkflowConstants
{
    public const string SUBTYPE = "Subtype";
    public const string I18N_TXT_RPT_PDF_CORRUPTED_OR_INVALID = LocalDef.I18N_TXT_RPT_PDF_CORRUPTED_OR_INVALID;
    public const string I18N_TXT_RPT_PDF_ERROR_READING_FORM_FIELD = LocalDef.I18N_TXT_RPT_PDF_ERROR_READING_FORM_FIELD;
    public const string I18N_TXT_RPT_PDF_FORM_FIELD_NOT_FOUND = LocalDef.I18N_TXT_RPT_PDF_FORM_FIELD_NOT_FOUND;
    public const string I18N_TXT_RPT_PDF_FORM_HAS_NO_FIELDS = LocalDef.I18N_TXT_RPT_PDF_FORM_HAS_NO_FIELDS;
    public const string I18N_TXT_RPT_PDF_NOT_A_FORM = LocalDef.I18N_TXT_RPT_PDF_NOT_A_FORM;
}
