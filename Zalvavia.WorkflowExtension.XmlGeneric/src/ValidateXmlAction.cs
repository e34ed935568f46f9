/*
 * A workflow action that validates one XML file against a schema, a locally cached schema, or a
 * DTD, and publishes the result. Execute first resets the output variables, then resolves the file
 * through the backbone manager. It runs exactly one XmlHelper validation, whose callback appends a
 * localized message to a list for each problem found. Any thrown exception message and the
 * collected errors then become report findings and one pipe-joined string. The success variable
 * becomes "True" only when that string is empty.
 */
using System;
using System.Collections.Generic;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.XmlGeneric
{
    public class ValidateXmlAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly IBackboneManager _backboneManager;
        private readonly ILogger<ValidateXmlAction> _logger;

        /// <summary>
        /// These are the keys Execute reads through GetParameterResolved, so a renamed key must
        /// change in both places.
        /// </summary>
        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            "xml_file",
            "use_schema",
            "dtd_or_schema_location",
            "schema_namespace",
            "cache_location",
            "hide_errors_from_report",
            "save_success_to",
            "save_errors_to"
        };

        public ValidateXmlAction(IWorkflowEngine engine, IBackboneManager backboneManager, ILogger<ValidateXmlAction> logger)
        {
            _engine = engine;
            _backboneManager = backboneManager;
            _logger = logger;
        }

        public string Id => ActionIds.ValidateXml.ToString();

        public string Category => "XML";

        public string Subject => "General";

        public string Name => "Single Xml Validation";

        public string LicenseKey => "XML";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            var xmlFilePath = parameters.GetParameterResolved("xml_file", false, string.Empty);
            // Unlike the other parameters, no default is passed here, so the outcome depends on
            // what BoolFromString makes of the unresolved value.
            var validateAgainstXSD = _engine.BoolFromString(parameters.GetParameterResolved("use_schema", false));
            var schemaOrDtd = parameters.GetParameterResolved("dtd_or_schema_location", false, string.Empty);
            var schemaNamespace = parameters.GetParameterResolved("schema_namespace", false, string.Empty);
            var localCache = parameters.GetParameterResolved("cache_location", false, string.Empty);
            // The default is "False", so findings are reported unless the workflow explicitly
            // hides them.
            var reportErrors = !_engine.BoolFromString(parameters.GetParameterResolved("hide_errors_from_report", false, false.ToString()));
            var successSaveTo = parameters.GetParameterResolved("save_success_to", false, string.Empty);
            var errorsSaveTo = parameters.GetParameterResolved("save_errors_to", false, string.Empty);

            // The raw parameter value is kept because xmlFilePath is overwritten by the backbone
            // lookup below, and the not-found message must show what the workflow supplied.
            string identifier = xmlFilePath;

            // Initialize output variables
            if (!string.IsNullOrEmpty(successSaveTo))
            {
                // Outputs are reset before any early return, so values from an earlier run never
                // survive; success starts as "False".
                _engine.SetVariable(successSaveTo, bool.FalseString);
            }
            if (!string.IsNullOrEmpty(errorsSaveTo))
            {
                _engine.SetVariable(errorsSaveTo, "");
            }

            // An empty result means the key or file could not be resolved.
            xmlFilePath = _backboneManager.GetIndexFileFromBackboneKeyOrFile(action, xmlFilePath, false);

            if (string.IsNullOrEmpty(xmlFilePath))
            {
                if (!string.IsNullOrEmpty(errorsSaveTo))
                {
                    _engine.SetVariable(errorsSaveTo, "File not found: " + identifier);
                }

                // Success stays "False" from the reset above.
                return;
            }

            var validationErrors = new List<string>();

            var validationErrorsAsString = "";

            try
            {
                if (validateAgainstXSD)
                {
                    if (!string.IsNullOrEmpty(localCache))
                    {
                        // The cache location is used only when given; the offline flag and config
                        // path are not passed on this branch.
                        XmlHelper.ValidateXmlFile_Schema_LocalCache(_logger, xmlFilePath, (line, column, message) =>
                        {
                            validationErrors.Add(string.Format(_engine.Localization.Get("i18n_txt_rpt_xmlanalysis_validation_error"), line, column, message));
                        }, localCache, schemaOrDtd, schemaNamespace);
                    }
                    else
                    {
                        // Without a cache, the workflow variable r_offline_validation (default
                        // false) and the engine config path are handed to the helper.
                        XmlHelper.ValidateXmlFile_Schema(_logger,
                            _engine.GetVariable<bool>("r_offline_validation", false),
                            _engine.Config.ConfigPath,
                            xmlFilePath, (line, column, message) =>
                            {
                                validationErrors.Add(string.Format(_engine.Localization.Get("i18n_txt_rpt_xmlanalysis_validation_error"), line, column, message));
                            }, schemaOrDtd, schemaNamespace);
                    }
                }
                else
                {
                    // When use_schema is false, dtd_or_schema_location is treated as a DTD.
                    XmlHelper.ValidateXmlFile_DTD(_logger, xmlFilePath, (line, column, message) =>
                    {
                        validationErrors.Add(string.Format(_engine.Localization.Get("i18n_txt_rpt_xmlanalysis_validation_error"), line, column, message));
                    }, schemaOrDtd);
                }
            }
            catch (Exception _e)
            {
                // add unhandled exception to error message
                validationErrorsAsString += (string.IsNullOrEmpty(validationErrorsAsString) ? "" : "|") + _e.Message;

                // The exception message is joined first, before the callback errors collected
                // before the throw. The loop below still reports those errors and adds them to the
                // string.
                if (reportErrors)
                {
                    _engine.Reporting.AddFinding(action, null, null, xmlFilePath, true, false, false, _e.Message);
                }
            }

            // Errors are joined with "|"; for example, errors "a" and "b" give "a|b", and a prior
            // exception message "x" gives "x|a|b".
            foreach (var error in validationErrors)
            {
                if (reportErrors)
                {
                    _engine.Reporting.AddFinding(action, null, null, xmlFilePath, true, false, false, error);
                }
                validationErrorsAsString += (string.IsNullOrEmpty(validationErrorsAsString) ? "" : "|") + error;
            }

            if (!string.IsNullOrEmpty(errorsSaveTo))
            {
                _engine.SetVariable(errorsSaveTo, validationErrorsAsString);
            }

            if (!string.IsNullOrEmpty(successSaveTo))
            {
                // This is "True" only if no callback error was collected and no exception
                // occurred.
                _engine.SetVariable(successSaveTo, string.IsNullOrEmpty(validationErrorsAsString) ? bool.TrueString : bool.FalseString);
            }
        }
    }
}
