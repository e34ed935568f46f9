/*
 * Holds two i18n key strings for job management errors; each value is its constant's name in lower
 * case.
 */
namespace Zalvavia.Workflow.Extension.JobHandling
{
    public static class LocalDef
    {
        public const string I18N_TXT_RPT_JOB_MANAGEMENT_ERROR_GETTING_ALLOWED_JOB_TEMPLATES = "i18n_txt_rpt_job_management_error_getting_allowed_job_templates";
        public const string I18N_TXT_RPT_JOB_MANAGEMENT_ERROR_INVALID_JOB_STATUS = "i18n_txt_rpt_job_management_error_invalid_job_status";
    }
}
