/*
 * Holds the string keys for localized report texts. The analysis code wraps them through the
 * engine's Localization.AddWrapper when it adds findings; CheckStudyIdHistory, for example, uses
 * the study-id-changed and issues-found keys.
 */
namespace Zalvavia.Workflow.Extension.eCTD.STF;

public static class LocalDef
{
    /// <summary>
    /// Unlike the lowercase keys below, this value is in upper case. It is the same string that
    /// CheckValidValues passes as a literal.
    /// </summary>
    public const string I18N_TXT_RPT_XMLANALYSIS_INVALID_VALUE = "I18N_TXT_RPT_XMLANALYSIS_INVALID_VALUE";
    public const string I18N_TXT_RPT_STF_MISSING_HREF = "i18n_txt_rpt_stf_missing_href";
    public const string I18N_TXT_RPT_STF_REFERENCING_OTHER_SEQUENCE = "i18n_txt_rpt_stf_referencing_other_sequence";
    public const string I18N_TXT_RPT_STF_MISSING_LEAF_IN_INDEX_FOR_HREF_IN_STF = "i18n_txt_rpt_stf_missing_leaf_in_index_for_href_in_stf";
    public const string I18N_TXT_RPT_STF_ICH_INDEX_FILE_NOT_FOUND = "i18n_txt_rpt_stf_ich_index_file_not_found";
    public const string I18N_TXT_RPT_STF_STUDY_ID_CHANGED = "i18n_txt_rpt_stf_study_id_changed";
    public const string I18N_TXT_RPT_STF_STUDY_TITLE_MISMATCH = "i18n_txt_rpt_stf_study_title_mismatch";
    public const string I18N_TXT_RPT_STF_MISSING_METADATA = "i18n_txt_rpt_stf_missing_metadata";
    public const string I18N_TXT_RPT_STF_FILE_NAME_INCORRECT = "i18n_txt_rpt_stf_file_name_incorrect";
    public const string I18N_TXT_RPT_ISSUES_FOUND = "i18n_txt_rpt_issues_found";
}
