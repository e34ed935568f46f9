// Bundle file including:
// v25.2.0
// - Oracle\Oracle_QueryAction.cs
// v25.2.0
// - Oracle\Oracle_UpdateAction.cs
// v25.2.0
// - Postgresql\PostgreSQL_CallStoredProcedureAction.cs
// v25.2.0
// - Postgresql\PostgreSQL_QueryAction.cs
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using Npgsql;
using NpgsqlTypes;
using Oracle.ManagedDataAccess.Client;

namespace Zalvavia.Workflow.Extension.Database;

#region File path: Zalvavia.WorkflowExtension_Database_C#_v25.2.0/Oracle/Oracle_QueryAction.cs
/// <summary>
/// Runs an Oracle SQL statement and hands its result to workflow variables, a file or both. With
/// use_scalar it stores one scalar value; otherwise it stores the whole result as DataSet XML.
/// Connection and query failures are caught and go to the report as findings and to the variables
/// named by save_success_to and save_error_to.
/// </summary>
public class Oracle_QueryAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ILogger<Oracle_QueryAction> _logger;

    /// <summary>
    /// Names of the parameters this action reads; Execute resolves each of them through
    /// IActionParameters.
    /// </summary>
    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "connection_string",
        "password",
        "sql_query",
        "save_result_to_file",
        "save_result_to_variable",
        "report_findings",
        "save_success_to",
        "keep_connection",
        "use_existing_connection",
        "use_scalar",
        "use_new_connection_if_necessary",
        "save_error_to"
    };

    public Oracle_QueryAction(IWorkflowEngine engine, ILogger<Oracle_QueryAction> logger)
    {
        _engine = engine;
        _logger = logger;
    }

    /// <summary>
    /// ToString of the enum member gives the text used as the action id.
    /// </summary>
    public string Id => ActionIds.Oracle_Query.ToString();
    public string Category => "Database";
    public string Subject => "ORACLE";
    public string Name => "Select";
    public string LicenseKey => "General";

    /// <summary>
    /// Runs in four steps: resolve the parameters, get a connection, run the statement, then hand
    /// the connection to TryKeepConnection. The last step has its own try block, so it also runs
    /// after a failed statement, and an error there overwrites the save_error_to variable.
    /// </summary>
    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string connection_string = parameters.GetParameterResolved("connection_string");
        string password = parameters.GetParameterResolved("password");
        string sqlQuery = parameters.GetParameterResolved("sql_query");
        string saveResultToFile = parameters.GetParameterResolved("save_result_to_file");
        // Variable-name parameters are trimmed, so a value of only spaces counts as empty and the
        // matching variable is never written.
        string saveResultToVariable = parameters.GetParameterResolved("save_result_to_variable").Trim();
        // These flags resolve with the default "false" before BoolFromString;
        // use_existing_connection below is resolved without a default.
        bool reportFindings = _engine.BoolFromString(parameters.GetParameterResolved("report_findings", false, "false"));
        string saveErrorTo = parameters.GetParameterResolved("save_error_to").Trim();
        string saveSuccessTo = parameters.GetParameterResolved("save_success_to").Trim();
        bool keepConnection = _engine.BoolFromString(parameters.GetParameterResolved("keep_connection", false, "false"));
        bool useExistingConnection = _engine.BoolFromString(parameters.GetParameterResolved("use_existing_connection"));
        bool useNewConnectionIfNecessary = _engine.BoolFromString(parameters.GetParameterResolved("use_new_connection_if_necessary", false, "false"));
        bool useScalar = _engine.BoolFromString(parameters.GetParameterResolved("use_scalar", false, "false"));

        // A null result means no connection was had. The branch below then reports, writes "false"
        // and a fixed error text, and returns without running the statement or calling
        // TryKeepConnection.
        OracleConnection conn = WorkflowExtensionDatabase.TryUseExistingOracleConnection(useExistingConnection, useNewConnectionIfNecessary, connection_string, password, _engine, _logger);
        if (conn is null)
        {
            if (reportFindings) _engine.Reporting.AddFinding(action, null, null, "Error connecting database", false, false, false, connection_string);
            if (!string.IsNullOrEmpty(saveSuccessTo)) _engine.SetVariable(saveSuccessTo, "false");
            if (!string.IsNullOrEmpty(saveErrorTo)) _engine.SetVariable(saveErrorTo, "Error connecting to database");
            return;
        }
        else if (!string.IsNullOrEmpty(saveSuccessTo)) _engine.SetVariable(saveSuccessTo, "true");

        // The success variable is already "true" here. The scalar branch and the catch below can
        // turn it to "false", while a completed data-set branch leaves it as it is.
        try
        {
            if (useScalar)
            {
                using OracleCommand command = new OracleCommand(sqlQuery);
                command.Connection = conn;
                // ExecuteScalar gives the first column of the first row, or null when there is no
                // row. A NULL column comes back as DBNull, which is not null, so it is stored as
                // an empty string and counts as success.
                object scalar = command.ExecuteScalar();

                if (scalar is not null)
                {
                    if (!string.IsNullOrEmpty(saveResultToVariable)) _engine.SetVariable(saveResultToVariable, scalar.ToString());
                    if (!string.IsNullOrEmpty(saveSuccessTo)) _engine.SetVariable(saveSuccessTo, "true");
                }
                else if (!string.IsNullOrEmpty(saveSuccessTo)) _engine.SetVariable(saveSuccessTo, "false");
            }
            else
            {
                using OracleDataAdapter adapter = new OracleDataAdapter(sqlQuery, conn);
                DataSet ds = new DataSet();
                // Fill runs the statement and loads each result set as a table; GetXml then
                // renders the whole DataSet as one XML string.
                adapter.Fill(ds);
                string xmlString = ds.GetXml();
                if (!string.IsNullOrEmpty(saveResultToVariable))
                {
                    // The XML goes into two variables and the named one holds only a reference.
                    // For a name "rows", both "rows_" and "rows_pointer" get the XML, and "rows"
                    // gets the text "rows_pointer".
                    _engine.SetVariable(saveResultToVariable + "_", xmlString);
                    _engine.SetVariable(saveResultToVariable + "_pointer", xmlString);
                    _engine.SetVariable(saveResultToVariable, saveResultToVariable + "_pointer");
                }
                if (!string.IsNullOrEmpty(saveResultToFile))
                {
                    // The XML is parsed again and saved to the path as given. An error here lands
                    // in the catch below like a query error, after the variables above are already
                    // set.
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(xmlString);
                    doc.Save(saveResultToFile);
                }
            }
        }
        catch (Exception ex)
        {
            // Reports the statement text together with the exception message; save_success_to
            // becomes "false" and save_error_to receives the message.
            _logger.LogError(ex, "Error retrieving or saving XML result from SQL query");
            if (reportFindings) _engine.Reporting.AddFinding(action, null, null, "Error executing command: ", false, false, false, sqlQuery + " " + ex.Message);
            if (!string.IsNullOrEmpty(saveSuccessTo)) _engine.SetVariable(saveSuccessTo, "false");
            if (!string.IsNullOrEmpty(saveErrorTo)) _engine.SetVariable(saveErrorTo, ex.Message);
        }

        try
        {
            // Runs whether the statement worked or failed; both the keep_connection flag and the
            // connection are handed over.
            WorkflowExtensionDatabase.TryKeepConnection(keepConnection, conn);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error closing database");
            if (!string.IsNullOrEmpty(saveErrorTo)) _engine.SetVariable(saveErrorTo, ex.Message);
        }
    }
}
#endregion

#region File path: Zalvavia.WorkflowExtension_Database_C#_v25.2.0/Oracle/Oracle_UpdateAction.cs
/// <summary>
/// Runs an Oracle statement with ExecuteNonQuery and stores the affected row count as text.
/// Connection handling and error reporting follow Oracle_QueryAction, but no file is written and
/// there is no scalar mode.
/// </summary>
public class Oracle_UpdateAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ILogger<Oracle_UpdateAction> _logger;
    /// <summary>
    /// Unlike Oracle_QueryAction, this set has no save_result_to_file and no use_scalar.
    /// </summary>
    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "connection_string",
        "password",
        "sql_query",
        "save_result_to_variable",
        "report_findings",
        "save_success_to",
        "keep_connection",
        "use_existing_connection",
        "use_new_connection_if_necessary",
        "save_error_to"
    };

    public Oracle_UpdateAction(IWorkflowEngine engine, ILogger<Oracle_UpdateAction> logger)
    {
        _engine = engine;
        _logger = logger;
    }

    public string Id => ActionIds.Oracle_Update.ToString();
    public string Category => "Database";
    public string Subject => "ORACLE";
    public string Name => "Query";
    public string LicenseKey => "General";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string connection_string = parameters.GetParameterResolved("connection_string");
        string password = parameters.GetParameterResolved("password");
        string sqlQuery = parameters.GetParameterResolved("sql_query");
        string saveResultToVariable = parameters.GetParameterResolved("save_result_to_variable").Trim();
        bool reportFindings = _engine.BoolFromString(parameters.GetParameterResolved("report_findings", false, "false"));
        string saveErrorTo = parameters.GetParameterResolved("save_error_to").Trim();
        string saveSuccessTo = parameters.GetParameterResolved("save_success_to").Trim();
        bool keepConnection = _engine.BoolFromString(parameters.GetParameterResolved("keep_connection", false, "false"));
        bool useExistingConnection = _engine.BoolFromString(parameters.GetParameterResolved("use_existing_connection", false, "false"));
        bool useNewConnectionIfNecessary = _engine.BoolFromString(parameters.GetParameterResolved("use_new_connection_if_necessary", false, "false"));

        // Unlike Oracle_QueryAction, nothing writes "true" right after connecting; success is set
        // only once the statement has run.
        OracleConnection conn = WorkflowExtensionDatabase.TryUseExistingOracleConnection(useExistingConnection, useNewConnectionIfNecessary, connection_string, password, _engine, _logger);
        if (conn is null)
        {
            if (reportFindings)
                _engine.Reporting.AddFinding(action, null, null, "Error connecting database", false, false, false, connection_string);
            if (!string.IsNullOrEmpty(saveSuccessTo)) _engine.SetVariable(saveSuccessTo, "false");
            if (!string.IsNullOrEmpty(saveErrorTo)) _engine.SetVariable(saveErrorTo, "Error connecting to database");
            return;
        }

        try
        {
            using OracleCommand command = new OracleCommand(sqlQuery);
            command.Connection = conn;
            // ExecuteNonQuery returns the number of rows changed by INSERT, UPDATE or DELETE. For
            // other statement kinds, the provider's return value, such as -1, is stored as it is.
            int rowsAffected = command.ExecuteNonQuery();
            if (!string.IsNullOrEmpty(saveResultToVariable)) _engine.SetVariable(saveResultToVariable, rowsAffected.ToString());
            if (!string.IsNullOrEmpty(saveSuccessTo)) _engine.SetVariable(saveSuccessTo, "true");
        }
        catch (Exception ex)
        {
            // The statement text is passed as the log message argument, so it appears in the log
            // entry next to the exception.
            _logger.LogError(ex, "Error executing SQL command: {0}", sqlQuery);
            if (reportFindings)
                _engine.Reporting.AddFinding(action, null, null, "Error executing command: ", false, false, false, sqlQuery + " " + ex.Message);
            if (!string.IsNullOrEmpty(saveSuccessTo)) _engine.SetVariable(saveSuccessTo, "false");
            if (!string.IsNullOrEmpty(saveErrorTo)) _engine.SetVariable(saveErrorTo, ex.Message);
        }

        try
        {
            // Also runs after a failed statement; an error here replaces any message already in
            // save_error_to.
            WorkflowExtensionDatabase.TryKeepConnection(keepConnection, conn);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error closing database");
            if (!string.IsNullOrEmpty(saveErrorTo)) _engine.SetVariable(saveErrorTo, ex.Message);
        }
    }
}
#endregion

#region File path: Zalvavia.WorkflowExtension_Database_C#_v25.2.0/Postgresql/PostgreSQL_CallStoredProcedureAction.cs
/// <summary>
/// Calls a PostgreSQL routine by name, with typed input and output parameters taken from every
/// action parameter whose name starts with input_parameter or output_parameter. The result is
/// either one scalar or the filled DataSet as XML. In the XML, refcursor result tables are renamed
/// after their output parameters and the other output values are appended.
/// </summary>
public class PostgreSQL_CallStoredProcedureAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ILogger<PostgreSQL_CallStoredProcedureAction> _logger;

    /// <summary>
    /// Only the base names input_parameter and output_parameter are listed, but Execute also reads
    /// any parameter whose name begins with them, such as input_parameter2.
    /// </summary>
    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "connection_string",
        "password",
        "procedure_name",
        "save_result_to_file",
        "save_result_to_variable",
        "report_findings",
        "save_success_to",
        "keep_connection",
        "use_existing_connection",
        "use_new_connection_if_necessary",
        "save_error_to",
        "input_parameter",
        "output_parameter",
        "use_scalar"
    };

    public PostgreSQL_CallStoredProcedureAction(IWorkflowEngine engine, ILogger<PostgreSQL_CallStoredProcedureAction> logger)
    {
        _engine = engine;
        _logger = logger;
    }

    public string Id => ActionIds.PostgreSQL_CallStoredProcedure.ToString();
    public string Category => "Database";
    public string Subject => "PostgreSQL";
    public string Name => "Call Stored Procedure";
    public string LicenseKey => "General";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string connection_string = parameters.GetParameterResolved("connection_string");
        string password = parameters.GetParameterResolved("password");
        string procedure_name = parameters.GetParameterResolved("procedure_name");
        string saveResultToFile = parameters.GetParameterResolved("save_result_to_file");
        string saveResultToVariable = parameters.GetParameterResolved("save_result_to_variable").Trim();
        bool reportFindings = _engine.BoolFromString(parameters.GetParameterResolved("report_findings", false, "false"));
        string saveErrorTo = parameters.GetParameterResolved("save_error_to").Trim();
        string saveSuccessTo = parameters.GetParameterResolved("save_success_to").Trim();
        bool keepConnection = _engine.BoolFromString(parameters.GetParameterResolved("keep_connection", false, "false"));
        bool useExistingConnection = _engine.BoolFromString(parameters.GetParameterResolved("use_existing_connection", false, "false"));
        bool useNewConnectionIfNecessary = _engine.BoolFromString(parameters.GetParameterResolved("use_new_connection_if_necessary", false, "false"));
        bool useScalar = _engine.BoolFromString(parameters.GetParameterResolved("use_scalar", false, "false"));

        // Output parameters as (name, type text) pairs in first-seen order. After the fill, this
        // list names the refcursor tables and supplies the other output values for the XML.
        List<Tuple<string, string>> outputParams = new List<Tuple<string, string>>();

        NpgsqlConnection conn = WorkflowExtensionDatabase.TryUseExistingPostgreSqlConnection(useExistingConnection, useNewConnectionIfNecessary, connection_string, password, _engine, _logger);
        if (conn is null)
        {
            // HandleError receives the success and error variable names and the report flag. Its
            // message is built by AddWrapperWithDefault from an i18n key and an English default
            // text.
            _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportFindings, string.Empty, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_database_error_connecting", "Error connecting to the database."));
            return;
        }
        else if (!string.IsNullOrEmpty(saveSuccessTo))
        {
            _engine.SetVariable(saveSuccessTo, "true");
        }

        try
        {
            using (NpgsqlCommand postgreCmd = new NpgsqlCommand())
            {
                postgreCmd.Connection = conn;
                postgreCmd.CommandText = procedure_name;
                // With CommandType.StoredProcedure, Npgsql builds the call from the routine name
                // and the parameters added below.
                postgreCmd.CommandType = CommandType.StoredProcedure;

                // Names with neither prefix are skipped, and parameters are added to the command
                // in the order Names yields them.
                foreach (string parameterName in parameters.Names)
                {
                    if (parameterName.StartsWith("input_parameter"))
                    {
                        string inputParameter = parameters.GetParameterResolved(parameterName, false, "");
                        // An input entry has the form Type;name=value, such as "Integer;id=42". An
                        // entry lacking either '=' or ';' is skipped without any error.
                        if (inputParameter.Contains('=') && inputParameter.Contains(';'))
                        {
                            // Splitting at the first ';' only keeps any further ';' inside the
                            // name=value part, so "Date;d=a;b" gives "Date" and "d=a;b".
                            string[] inputParameterData = inputParameter.Split(";", 2);

                            string inputParameterType = inputParameterData[0];
                            InputParameter inputParameterNameAndValue = inputParameterData[1].GetInputParameterNameAndValue();

                            // Enum.TryParse is case-sensitive here and also accepts a numeric
                            // string. An unknown type stops the whole action through HandleError
                            // and return, before the routine runs and without calling
                            // TryKeepConnection.
                            if (!Enum.TryParse(inputParameterType, out NpgsqlDbType inputParameterValue))
                            {
                                _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportFindings, string.Empty, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_database_invalid_input_type", "Invalid input type \"{0}\" provided. Allowed types: Integer, Smallint, Bigint, Real, Double, Numeric, Date, Timestamp.", inputParameterType));
                                return;
                            }

                            // Receives the command, the parsed name, the raw value text and the
                            // parsed NpgsqlDbType.
                            WorkflowExtensionDatabase.AddConvertedNpgsqlParameter(postgreCmd, inputParameterNameAndValue.Name, inputParameterNameAndValue.Value, inputParameterValue);
                        }
                    }

                    if (parameterName.StartsWith("output_parameter"))
                    {
                        string outputParameter = parameters.GetParameterResolved(parameterName, false, "");
                        // An output entry has the form Type;name, such as "Integer;total". Split
                        // cuts at every ';' and only the first two parts are used; an entry
                        // without ';' is skipped.
                        if (outputParameter.Contains(';'))
                        {
                            string[] outputParameterData = outputParameter.Split(";");

                            string outputParameterType = outputParameterData[0];
                            string outputParamName = outputParameterData[1];

                            if (!Enum.TryParse(outputParameterType, out NpgsqlDbType outputParameterValue))
                            {
                                _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportFindings, string.Empty, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_database_invalid_output_type", "Invalid output type \"{0}\" provided.", outputParameterType));
                                return;
                            }

                            // A repeated output name is recorded once in outputParams, but the
                            // Parameters.Add below still runs for each entry.
                            if (!outputParams.Exists(tuple => tuple.Item1 == outputParamName))
                            {
                                outputParams.Add(new Tuple<string, string>(outputParamName, outputParameterType));
                            }

                            // Direction Output makes Npgsql fill the parameter's Value after the
                            // call, and that value is read further down.
                            postgreCmd.Parameters.Add(outputParamName, outputParameterValue).Direction = ParameterDirection.Output;
                        }
                    }
                }

                if (useScalar)
                {
                    // Same scalar rules as in the Oracle query action: no row gives null and
                    // "false", while a NULL column gives DBNull, stored as an empty string.
                    object scalar = postgreCmd.ExecuteScalar();

                    if (scalar is not null)
                    {
                        if (!string.IsNullOrEmpty(saveResultToVariable)) _engine.SetVariable(saveResultToVariable, scalar.ToString());
                        if (!string.IsNullOrEmpty(saveSuccessTo)) _engine.SetVariable(saveSuccessTo, "true");
                    }
                    else if (!string.IsNullOrEmpty(saveSuccessTo)) _engine.SetVariable(saveSuccessTo, "false");
                }
                else
                {
                    // The adapter runs the command itself, and Fill loads each returned result set
                    // as a table in the order the results arrive.
                    using (NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(postgreCmd))
                    {
                        DataSet ds = new DataSet();
                        adapter.Fill(ds);

                        // Tables are renamed by position. The n-th output entry whose type text is
                        // exactly "RefCursor" names table n, so outputs cur_a and then cur_b
                        // rename Tables[0] and Tables[1].
                        int outputParamNameIndex = 0;
                        foreach ((string outputParamName, string outputParameterType) in outputParams)
                        {
                            if (outputParameterType == "RefCursor")
                            {
                                ds.Tables[outputParamNameIndex].TableName = outputParamName;
                                outputParamNameIndex++;
                            }
                        }
                        // The XML is produced only after the renaming, so the table elements carry
                        // the output parameter names.
                        string xmlString = ds.GetXml();

                        XmlDocument document = new XmlDocument();
                        document.LoadXml(xmlString);

                        // Every output whose type text is not "RefCursor" and that is on the
                        // command goes to XmlHelper.Append, together with the root element, its
                        // name and its value as text.
                        foreach ((string outputParamName, string outputParameterType) in outputParams)
                        {
                            if (postgreCmd.Parameters.Contains(outputParamName) && outputParameterType != "RefCursor")
                            {
                                XmlHelper.Append(document, document.DocumentElement, outputParamName, postgreCmd.Parameters[outputParamName].Value.ToString());
                            }
                        }

                        if (!string.IsNullOrEmpty(saveResultToVariable))
                        {
                            // Unlike the Oracle query action, the XML goes straight into the named
                            // variable, with no pointer variables.
                            _engine.SetVariable(saveResultToVariable, document.OuterXml);
                        }

                        if (!string.IsNullOrEmpty(saveSuccessTo))
                        {
                            _engine.SetVariable(saveSuccessTo, "true");
                        }

                        // The file gets the same XML as the variable, including the appended
                        // output values.
                        if (!string.IsNullOrEmpty(saveResultToFile))
                        {
                            document.Save(saveResultToFile);
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Reports the routine name together with the exception message; save_success_to
            // becomes "false" and save_error_to receives the message.
            _logger.LogError(ex, "Error retrieving or saving XML result from SQL query");
            if (reportFindings) _engine.Reporting.AddFinding(action, null, null, "Error executing command: ", false, false, false, procedure_name + " " + ex.Message);
            if (!string.IsNullOrEmpty(saveSuccessTo)) _engine.SetVariable(saveSuccessTo, "false");
            if (!string.IsNullOrEmpty(saveErrorTo)) _engine.SetVariable(saveErrorTo, ex.Message);
        }

        try
        {
            // Runs after both success and failure of the call; an error here replaces any message
            // already in save_error_to.
            WorkflowExtensionDatabase.TryKeepConnection(keepConnection, conn);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error closing database");
            if (!string.IsNullOrEmpty(saveErrorTo)) _engine.SetVariable(saveErrorTo, ex.Message);
        }
    }
}
#endregion

#region File path: Zalvavia.WorkflowExtension_Database_C#_v25.2.0/Postgresql/PostgreSQL_QueryAction.cs
/// <summary>
/// Runs a PostgreSQL statement with ExecuteNonQuery and stores only the affected row count, never
/// result rows. Connection handling and error reporting match Oracle_UpdateAction.
/// </summary>
public class PostgreSQL_QueryAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ILogger<PostgreSQL_QueryAction> _logger;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "connection_string",
        "password",
        "sql_query",
        "save_result_to_variable",
        "report_findings",
        "save_success_to",
        "keep_connection",
        "use_existing_connection",
        "use_new_connection_if_necessary",
        "save_error_to"
    };

    public PostgreSQL_QueryAction(IWorkflowEngine engine, ILogger<PostgreSQL_QueryAction> logger)
    {
        _engine = engine;
        _logger = logger;
    }

    public string Id => ActionIds.PostgreSQL_Query.ToString();
    public string Category => "Database";
    public string Subject => "PostgreSQL";
    public string Name => "Query";
    public string LicenseKey => "General";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string connection_string = parameters.GetParameterResolved("connection_string");
        string password = parameters.GetParameterResolved("password");
        string sqlQuery = parameters.GetParameterResolved("sql_query");
        string saveResultToVariable = parameters.GetParameterResolved("save_result_to_variable").Trim();
        bool reportFindings = _engine.BoolFromString(parameters.GetParameterResolved("report_findings", false, "false"));
        string saveErrorTo = parameters.GetParameterResolved("save_error_to").Trim();
        string saveSuccessTo = parameters.GetParameterResolved("save_success_to").Trim();
        bool keepConnection = _engine.BoolFromString(parameters.GetParameterResolved("keep_connection", false, "false"));
        bool useExistingConnection = _engine.BoolFromString(parameters.GetParameterResolved("use_existing_connection", false, "false"));
        bool useNewConnectionIfNecessary = _engine.BoolFromString(parameters.GetParameterResolved("use_new_connection_if_necessary", false, "false"));

        // Null means no connection could be had; the action then reports, writes "false" and a
        // fixed error text, and returns before TryKeepConnection.
        NpgsqlConnection conn = WorkflowExtensionDatabase.TryUseExistingPostgreSqlConnection(useExistingConnection, useNewConnectionIfNecessary, connection_string, password, _engine, _logger);
        if (conn is null)
        {
            if (reportFindings) _engine.Reporting.AddFinding(action, null, null, "Error connecting database", false, false, false, connection_string);
            if (!string.IsNullOrEmpty(saveSuccessTo)) _engine.SetVariable(saveSuccessTo, "false");
            if (!string.IsNullOrEmpty(saveErrorTo)) _engine.SetVariable(saveErrorTo, "Error connecting to database");
            return;
        }

        try
        {
            using NpgsqlCommand command = new NpgsqlCommand(sqlQuery);
            command.Connection = conn;
            // For statements other than INSERT, UPDATE or DELETE, the provider's return value,
            // such as -1, is stored as it is.
            int rowsAffected = command.ExecuteNonQuery();
            if (!string.IsNullOrEmpty(saveResultToVariable)) _engine.SetVariable(saveResultToVariable, rowsAffected.ToString());
            if (!string.IsNullOrEmpty(saveSuccessTo)) _engine.SetVariable(saveSuccessTo, "true");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error executing SQL command: {0}", sqlQuery);
            if (reportFindings) _engine.Reporting.AddFinding(action, null, null, "Error executing command: ", false, false, false, sqlQuery + " " + ex.Message);
            if (!string.IsNullOrEmpty(saveSuccessTo)) _engine.SetVariable(saveSuccessTo, "false");
            if (!string.IsNullOrEmpty(saveErrorTo)) _engine.SetVariable(saveErrorTo, ex.Message);
        }

        try
        {
            // Also runs after a failed statement; an error here replaces any message already in
            // save_error_to.
            WorkflowExtensionDatabase.TryKeepConnection(keepConnection, conn);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error closing database");
            if (!string.IsNullOrEmpty(saveErrorTo)) _engine.SetVariable(saveErrorTo, ex.Message);
        }
    }
}
#endregion
