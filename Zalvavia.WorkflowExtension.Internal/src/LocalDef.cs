/*
 * Gathers text keys, each the lower-case form of its constant's name and each beginning with
 * i18n_txt_rpt_, so callers refer to a key through a compile-time constant rather than retyping
 * the string.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.Internal
{
    /// <summary>
    /// Holds only string constants, so each value is inlined at compile time into any assembly that
    /// uses it.
    /// </summary>
    public static class LocalDef
    {
        public const string I18N_TXT_RPT_GENERAL_RESULT_FROM_OTHER_RULE = "i18n_txt_rpt_general_result_from_other_rule";

        public const string I18N_TXT_RPT_INTERNAL_IS_NO_VERSION_STRING = "i18n_txt_rpt_internal_is_no_version_string";

        public const string I18N_TXT_RPT_INTERNAL_IS_NO_RELATION = "i18n_txt_rpt_internal_is_no_relation";

        public const string I18N_TXT_RPT_INTERNAL_ERROR_ADDING_CONTEXT_ATTRIBUTES = "i18n_txt_rpt_internal_error_adding_context_attributes";

        public const string I18N_TXT_RPT_ERROR_WRITING_TO_FILE = "i18n_txt_rpt_error_writing_to_file";

        public const string I18N_TXT_RPT_ERROR_ACCESSING_WORKFLOW_ENGINE = "i18n_txt_rpt_error_accessing_workflow_engine";

        public const string I18N_TXT_RPT_ERROR_NO_REPORT_FOUND = "i18n_txt_rpt_error_no_report_found";

        public const string I18N_TXT_RPT_ERROR_MISSING_REPORT_NAME = "i18n_txt_rpt_error_missing_report_name";

        /// <summary>
        /// Differs from I18N_TXT_RPT_ERROR_MISSING_APP only by the _or_jobid suffix, so the two
        /// keys are separate entries.
        /// </summary>
        public const string I18N_TXT_RPT_ERROR_MISSING_APP_OR_JOBID = "i18n_txt_rpt_error_missing_app_or_jobid";

        public const string I18N_TXT_RPT_ERROR_MISSING_APP = "i18n_txt_rpt_error_missing_app";

        public const string I18N_TXT_RPT_ERROR_GETTING_REPORT_CONTEXTS = "i18n_txt_rpt_error_getting_report_contexts";

        public const string I18N_TXT_RPT_ERROR_DELETING_REPORT_CONTEXT = "i18n_txt_rpt_error_deleting_report_context";

        public const string I18N_TXT_RPT_INTERNAL_ERROR_CHANGING_ITEM = "i18n_txt_rpt_internal_error_changing_item";
    }
}
