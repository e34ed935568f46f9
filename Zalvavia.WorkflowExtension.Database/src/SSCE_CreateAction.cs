/*
 * Creates a new SQL Server Compact database from a connection string and reports the outcome
 * through workflow variables. Execute first resets the success and error variables and rejects an
 * empty connection string. It then passes the string and password through
 * WorkflowExtensionDatabase.GetDecryptedConnectionString, and only after that calls
 * SqlCeEngine.CreateDatabase. Both failure paths go through the engine's HandleError with a
 * localized message, and only a completed creation sets success to "true".
 */
using System;
using System.Collections.Generic;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Database
{
    public class SSCE_CreateAction : IWorkflowExtensionAction
    {
        /// <summary>
        /// Every name in this set is read in Execute.
        /// </summary>
        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            "connection_string",
            "password",
            "report_findings",
            "save_success_to",
            "save_error_to"
        };

        private readonly IWorkflowEngine _engine;
        private readonly ILogger<SSCE_CreateAction> _logger;

        public SSCE_CreateAction(
            IWorkflowEngine engine,
            ILogger<SSCE_CreateAction> logger
        )
        {
            _engine = engine;
            _logger = logger;
        }

        public string Id => ActionIds.SSCE_Create.ToString();
        public string Category => "Database";
        public string Subject => "SQL Compact (SSCE)";
        public string Name => "Create";
        public string LicenseKey => "General";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            string connectionString = parameters.GetParameterResolved("connection_string", false);
            string password = parameters.GetParameterResolved("password", false);
            bool reportFindings = _engine.BoolFromString(parameters.GetParameterResolved("report_findings", false, "false"));
            string varTo_errorMessage = parameters.GetParameterResolved("save_error_to", false).Trim();
            string varTo_success = parameters.GetParameterResolved("save_success_to", false).Trim();

            // Before any return, the success variable already reads "false" and the error variable
            // is cleared, so values from an earlier run cannot carry over.
            if (!string.IsNullOrEmpty(varTo_success))
                _engine.SetVariable(varTo_success, "false");

            if (!string.IsNullOrEmpty(varTo_errorMessage))
                _engine.SetVariable(varTo_errorMessage, "");

            // Checked before decryption, so an empty string never reaches
            // GetDecryptedConnectionString or SqlCeEngine.
            if (string.IsNullOrEmpty(connectionString))
            {
                _engine.HandleError(action, varTo_success, varTo_errorMessage, reportFindings, string.Empty, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_database_connection_string_empty", "Connection string is empty."));
                return;
            }

            connectionString = WorkflowExtensionDatabase.GetDecryptedConnectionString(_engine, connectionString, password);

            try
            {
                // The engine object is disposed right after CreateDatabase. Any exception from
                // construction or creation is passed to HandleError together with the exception
                // itself.
                using (var engine = new System.Data.SqlServerCe.SqlCeEngine(connectionString))
                {
                    engine.CreateDatabase();
                }
            }
            catch (Exception ex)
            {
                _engine.HandleError(action, varTo_success, varTo_errorMessage, reportFindings, string.Empty, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_database_error_creating_database", "Error creating the database."), ex);
                return;
            }

            // Success
            if (!string.IsNullOrEmpty(varTo_success))
                _engine.SetVariable(varTo_success, "true");
        }
    }
}
