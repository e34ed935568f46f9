/*
 * Gathers the snake_case names under which action parameters are looked up, covering connection
 * settings and reuse, the query or procedure to run, typed inputs and outputs, and where results,
 * errors and success are saved.
 */
namespace Zalvavia.Workflow.Extension.Database;

public static class ParameterNames
{
    public const string CommandTimeout = "command_timeout";
    public const string ConnectionString = "connection_string";
    public const string DatabasePath = "database_path";
    public const string InputParameter = "input_parameter";
    public const string KeepConnection = "keep_connection";
    public const string OutputParameter = "output_parameter";
    public const string Password = "password";
    public const string ProcedureName = "procedure_name";
    public const string Provider = "provider";
    public const string ReportFindings = "report_findings";
    public const string SaveErrorTo = "save_error_to";
    public const string SaveResultToFile = "save_result_to_file";
    public const string SaveResultToVariable = "save_result_to_variable";
    public const string SaveSuccessTo = "save_success_to";
    public const string SqlQuery = "sql_query";
    public const string UseExistingConnection = "use_existing_connection";
    public const string UseNewConnectionIfNecessary = "use_new_connection_if_necessary";
    public const string UseScalar = "use_scalar";
    /// <summary>
    /// Read by InsertSqliteQueryParameters to replace the default "|" between a type name and a
    /// value.
    /// </summary>
    public const string ParamTypeDelimiter = "param_type_delimiter";
}
