/*
 * Holds the localization keys that the actions pass to the engine's Localization.AddWrapper for
 * their findings and infos. Each value is the lowercase form of its constant name.
 */
namespace Zalvavia.Workflow.Extension.eCTD;

public static class LocalDef
{
    // i18n

    public const string I18N_TXT_RPT_GENERAL_SEQUENCE_FOLDER_NOT_NUMERIC =
        "i18n_txt_rpt_general_sequence_folder_not_numeric";

    public const string I18N_TXT_RPT_GENERAL_SEQUENCE_NOT_INITIAL =
        "i18n_txt_rpt_general_sequence_not_initial";

    public const string I18N_TXT_RPT_GENERAL_FILE_DOES_NOT_EXIST =
        "i18n_txt_rpt_general_file_does_not_exist";

    public const string I18N_TXT_RPT_ISSUES_FOUND =
        "i18n_txt_rpt_issues_found";

    public const string I18N_TXT_RPT_INITIAL_SEQ_NUMBER_CORRECTED =
        "i18n_txt_rpt_initial_seq_number_corrected";
}
