/*
 * Runs an Oracle stored procedure as a workflow action and writes the outcome into workflow
 * variables, an optional XML file and optional findings. Execute first reads every setting from
 * the action parameters. It then gets a connection from WorkflowExtensionDatabase and builds the
 * command's input and output parameters from every parameter whose name starts with
 * "input_parameter" or "output_parameter". Next it runs the command, either as a scalar or by
 * filling a DataSet that is turned into XML. Finally, on both the success and the error path, it
 * hands the connection back to WorkflowExtensionDatabase.TryKeepConnection.
 */
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Xml;
using Oracle.ManagedDataAccess.Client;

namespace Zalvavia.Workflow.Extension.Database
{
    /// <summary>
    /// Each call to Execute is independent; the only state the instance keeps is the two injected
    /// services.
    /// </summary>
    public class Oracle_CallStoredProcedureAction : IWorkflowExtensionAction
    {
        /// <summary>
        /// The engine is used for resolving flags, setting variables, localized messages, error
        /// handling and reporting findings.
        /// </summary>
        private readonly IWorkflowEngine _engine = null!;
        private readonly ILogger<Oracle_CallStoredProcedureAction> _logger = null!;

        public string Id
        {
            get { return ActionIds.Oracle_CallStoredProcedure.ToString(); }
        }

        public string Category
        {
            get { return "Database"; }
        }

        public string Subject
        {
            get { return "ORACLE"; }
        }

        public string Name
        {
            get { return "Call Stored Procedure"; }
        }

        public string LicenseKey
        {
            get { return "General"; }
        }

        /// <summary>
        /// The declared parameter names. The code matches input and output parameters by prefix, so
        /// numbered variants such as "input_parameter2" are read as well.
        /// </summary>
        public IEnumerable<string> Parameters { get; } = new HashSet<string>()
        {
            "connection_string", "password", "procedure_name", "save_result_to_file",
            "save_result_to_variable", "report_findings",
            "save_success_to", "keep_connection", "use_existing_connection", "use_new_connection_if_necessary", "save_error_to",
            "input_parameter",
            "output_parameter",
            "use_scalar",
        };

        public Oracle_CallStoredProcedureAction(IWorkflowEngine engine, ILogger<Oracle_CallStoredProcedureAction> logger)
        {
            _engine = engine;
            _logger = logger;
        }

        /// <summary>
        /// The success variable is set to "true" right after a connection is obtained. Later steps
        /// overwrite it with "false" when the scalar result is null or when an exception is caught.
        /// </summary>
        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            var connection_string = parameters.GetParameterResolved("connection_string", false);
            var password = parameters.GetParameterResolved("password", false);
            var procedure_name = parameters.GetParameterResolved("procedure_name", false);
            var xml_file = parameters.GetParameterResolved("save_result_to_file", false);
            // Variable names are trimmed, so a value made only of whitespace counts as empty and
            // that output is skipped.
            var result_variablename = parameters.GetParameterResolved("save_result_to_variable", false).Trim();
            // Boolean flags default to "false" when the parameter is absent, before BoolFromString
            // converts them.
            var report_findings = _engine.BoolFromString(parameters.GetParameterResolved("report_findings", false, "false"));

            string save_error_to = parameters.GetParameterResolved("save_error_to", false).Trim(),
                save_success_to = parameters.GetParameterResolved("save_success_to", false).Trim();

            var keep_connection = _engine.BoolFromString(parameters.GetParameterResolved("keep_connection", false, "false"));
            var try_use_existing_connection = _engine.BoolFromString(parameters.GetParameterResolved("use_existing_connection", false, "false"));
            var try_use_new_connection = _engine.BoolFromString(parameters.GetParameterResolved("use_new_connection_if_necessary", false, "false"));
            var use_scalar = _engine.BoolFromString(parameters.GetParameterResolved("use_scalar", false, "false"));

            // Records each output parameter's name and type text in order of first appearance. The
            // non-scalar branch uses this list later to name RefCursor tables and to append the
            // other output values.
            List<Tuple<string, string>> out_parameters = new List<Tuple<string, string>>();

            // The two flags and the connection details go to WorkflowExtensionDatabase, which
            // either reuses a connection or opens one. A null result means no usable connection.
            var db = WorkflowExtensionDatabase.TryUseExistingOracleConnection(try_use_existing_connection, try_use_new_connection, connection_string, password, _engine, _logger);

            if (db == null)
            {
                // HandleError receives the success and error variable names and the localized
                // message. Execute then stops before any command is built.
                _engine.HandleError(action, save_success_to, save_error_to, report_findings, string.Empty, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_database_error_connecting", "Error connecting to the database."));
                return;
            }

            if (!string.IsNullOrEmpty(save_success_to))
            {
                _engine.SetVariable(save_success_to, "true");
            }

            try
            {
                using OracleCommand cmd = new OracleCommand();
                cmd.Connection = db;
                cmd.CommandText = procedure_name;
                cmd.CommandType = CommandType.StoredProcedure;

                // Every parameter name is checked against both prefixes in turn, in the order that
                // parameters.Names yields them, and that is the order in which the command
                // parameters are added.
                foreach (var name in parameters.Names)
                {
                    if (name.StartsWith("input_parameter"))
                    {
                        var param = parameters.GetParameterResolved(name, false);

                        // Input values without both '=' and ';' are skipped without any message.
                        if (param.Contains('=') && param.Contains(';'))
                        {
                            // The value is split only at the first ';'. For "Varchar2;p_id=42",
                            // typeText is "Varchar2" and "p_id=42" goes to
                            // GetInputParameterNameAndValue.
                            var paramSplit = param.Split(';', 2);

                            var typeText = paramSplit[0];
                            var nameAndValue = paramSplit[1].GetInputParameterNameAndValue();

                            // The non-generic Enum.TryParse is case-sensitive here, so "varchar2"
                            // fails. An unknown type reports through HandleError and leaves
                            // Execute at once.
                            if (!Enum.TryParse(typeof(OracleDbType), typeText, out object? inputParamType))
                            {
                                _engine.HandleError(action, save_success_to, save_error_to, report_findings, string.Empty, string.Format(_engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_database_invalid_input_type", "Invalid input type \"{0}\" provided."), typeText));
                                return;
                            }

                            // The parameter is added with the parsed inputParamType as its type.
                            cmd.Parameters.Add(nameAndValue.Name, (OracleDbType)inputParamType!).Value = nameAndValue.Value;

                        }
                    }

                    if (name.StartsWith("output_parameter"))
                    {
                        var param = parameters.GetParameterResolved(name, false);

                        // Output values have the form "type;name", for example
                        // "RefCursor;p_cursor". Any segments after the second are ignored.
                        if (param.Contains(';'))
                        {
                            var paramSplit = param.Split(';');

                            var typeText = paramSplit[0];
                            var outputParamName = paramSplit[1];

                            // The generic TryParse is also case-sensitive. Like other
                            // Enum.TryParse overloads, it accepts numeric strings as well.
                            if (!Enum.TryParse(typeText, out OracleDbType outputParamType))
                            {
                                _engine.HandleError(action, save_success_to, save_error_to, report_findings, string.Empty, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_database_invalid_output_type", "Invalid output type \"{0}\" provided.", typeText));
                                return;
                            }


                            // A repeated output name is listed only once, so it gets a single
                            // RefCursor table or a single appended value.
                            if (!out_parameters.Exists(tuple => tuple.Item1 == outputParamName))
                            {
                                out_parameters.Add(new Tuple<string, string>(outputParamName, typeText));
                            }

                            cmd.Parameters.Add(outputParamName, outputParamType).Direction = ParameterDirection.Output;
                        }
                    }
                }

                // The scalar branch returns only the first column of the first row. Output
                // parameters are not read back in this branch.
                if (use_scalar == true)
                {
                    //Execute scalar value
                    object? scalar = cmd.ExecuteScalar();
                    if (scalar != null) //Result is the first column of the first row. Null if no result. 
                    {
                        //Add result to variable
                        if (!string.IsNullOrEmpty(result_variablename))
                        {
                            _engine.SetVariable(result_variablename, scalar.ToString());
                        }

                        //Set save_success_to variable
                        if (!string.IsNullOrEmpty(save_success_to))
                        {
                            _engine.SetVariable(save_success_to, "true");
                        }
                    }
                    else if (!string.IsNullOrEmpty(save_success_to))
                    {
                        // A null scalar marks the run as failed, even though no exception was
                        // thrown.
                        _engine.SetVariable(save_success_to, "false");
                    }
                }
                else
                {
                    using OracleDataAdapter da = new OracleDataAdapter(cmd);
                    var ds = new DataSet();
                    da.Fill(ds);

                    //for each out_parameter that is a RefCursor, change tablename
                    var dataSetTableIndex = 0;
                    // Tables are paired with RefCursor parameters by position. With
                    // [(c1,RefCursor),(n,Decimal),(c2,RefCursor)], Tables[0] becomes "c1" and
                    // Tables[1] becomes "c2". If there are fewer tables than cursors, the indexer
                    // throws and control reaches the catch block.
                    foreach (var parameter in out_parameters)
                    {
                        (string name, string type) = parameter;
                        if(type == "RefCursor")
                        {
                            ds.Tables[dataSetTableIndex].TableName = name;
                            dataSetTableIndex++;
                        }
                    }

                    // The renamed tables become element names in the XML, so each cursor's rows
                    // appear under its parameter name.
                    var result = ds.GetXml();

                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(result);

                    foreach (var parameter in out_parameters)
                    {
                        (string name, string type) = parameter;
                        // Scalar output values such as numbers or strings are added as extra
                        // elements under the root of the DataSet XML, named after their parameter.
                        if (cmd.Parameters.Contains(name) && type != "RefCursor")
                        {
                            XmlHelper.Append(doc, doc.DocumentElement, name, cmd.Parameters[name].Value.ToString());
                        }
                    }

                    // Add result to variable
                    if (!string.IsNullOrEmpty(result_variablename))
                    {
                        _engine.SetVariable(result_variablename, doc.OuterXml);
                    }

                    //Set save_success_to variable
                    if (!string.IsNullOrEmpty(save_success_to))
                    {
                        _engine.SetVariable(save_success_to, "true");
                    }

                    // Save result to file
                    if (!string.IsNullOrEmpty(xml_file))
                    {
                        // The file receives the same XML as the result variable, including the
                        // appended output values.
                        doc.Save(xml_file);
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures from parameter setup, execution, table renaming, XML building
                // and saving the file.
                _logger.LogError(ex, "Error retrieving or saving XML result from SQL query");

                if (report_findings)
                {
                    _engine.Reporting.AddFinding(action, null, null, $"Error executing command: ", false, false, false, procedure_name + " " + ex.Message);
                }

                //Set save_success_to variable, assume failure
                if (!string.IsNullOrEmpty(save_success_to))
                {
                    // Overwrites the "true" that was set before the try block.
                    _engine.SetVariable(save_success_to, "false");
                }

                //Set save_error_to variable
                if (!string.IsNullOrEmpty(save_error_to))
                {
                    _engine.SetVariable(save_error_to, ex.Message);
                }
            }

            try
            {
                // Runs after both success and failure, so the keep_connection choice is always
                // applied. A failure here is logged and stored as the error but leaves the success
                // variable unchanged.
                WorkflowExtensionDatabase.TryKeepConnection(keep_connection, db);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error closing database");
                //Set save_error_to variable
                if (!string.IsNullOrEmpty(save_error_to))
                {
                    _engine.SetVariable(save_error_to, ex.Message);
                }
            }
        }
    }
}
