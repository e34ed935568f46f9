/*
 * Holds constant message keys, each equal to its own constant name in lower case, for database
 * problems: an empty connection string, errors creating or connecting to a database, and invalid
 * input or output types.
 */
namespace Zalvavia.Workflow.Extension.Database;

public static class LocalDef
{
    public const string I18N_TXT_RPT_DATABASE_CONNECTION_STRING_EMPTY = "i18n_txt_rpt_database_connection_string_empty";
    public const string I18N_TXT_RPT_DATABASE_ERROR_CREATING_DATABASE = "i18n_txt_rpt_database_error_creating_database";
    public const string I18N_TXT_RPT_DATABASE_ERROR_CONNECTING = "i18n_txt_rpt_database_error_connecting";
    public const string I18N_TXT_RPT_DATABASE_INVALID_INPUT_TYPE = "i18n_txt_rpt_database_invalid_input_type";
    public const string I18N_TXT_RPT_DATABASE_INVALID_OUTPUT_TYPE = "i18n_txt_rpt_database_invalid_output_type";
}
