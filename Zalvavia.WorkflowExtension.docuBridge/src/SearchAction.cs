/*
 * Runs a docuBridge search from XML criteria and flattens every hit into "document/version/object"
 * id triples. `Execute` gathers the common connection and error settings, resets the error and
 * success variables, and opens a connection. It then loads the criteria from inline text or from a
 * file and walks the nested document, version and info-object results. The triples are written
 * either as an XML document or as a separator-joined list, to a file, a variable, or both. Any
 * exception is passed to `SetError`. The result count is written after the try block, so it is
 * recorded even when the search fails part way.
 */
using Zalvavia.Workflow.Connector;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.docuBridge
{
    public class SearchAction : IWorkflowExtensionAction
    {
        readonly IWorkflowEngine _engine;
        readonly IConnectionManager _connectionManager;
        private readonly ILogger<SearchAction> _logger;

        /// <summary>
        /// The accepted parameter names: the ten common keys followed by the search-specific ones.
        /// </summary>
        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            ParameterNames.DocubridgeUser,
            ParameterNames.DocubridgePassword,
            ParameterNames.ReportError,
            ParameterNames.SaveErrorTo,
            ParameterNames.SaveErrorcodeTo,
            ParameterNames.SaveSuccessTo,
            ParameterNames.DocubridgeUserModeConnection,
            ParameterNames.ProgressText,
            ParameterNames.DocubridgeUseNewConnection,
            ParameterNames.FoundationUrl,
            ParameterNames.SearchCriteriaText,
            ParameterNames.SearchCriteriaFile,
            ParameterNames.SaveResultToVariable,
            ParameterNames.SaveResultToVariableConcat,
            ParameterNames.SaveResultToFile,
            ParameterNames.SaveResultAsXml,
            ParameterNames.SaveResultCountTo
        };

        public SearchAction(IWorkflowEngine engine, IConnectionManager connectionManager, ILogger<SearchAction> logger)
        {
            _engine = engine;
            _connectionManager = connectionManager;
            _logger = logger;
        }


        /// <summary>
        /// The action id is the enum member's name text, so renaming that member changes the id
        /// that workflows refer to.
        /// </summary>
        public string Id => ActionIds.Search.ToString();
        public string Category => "docuBridge";
        public string Subject => "Search";
        public string Name => "Execute Search";
        public string LicenseKey => "General";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            WorkflowExtensionDocuBridge.GetDefaultParameters(_engine, parameters, out var docubridgeUser,
                out var docubridgePassword, out var useDocubridgeUserOnExistingConnection, out var useNewConnection,
                out var foundationUrl, out var reportError, out var saveErrorTo, out var saveErrorCodeTo, out var saveSuccessTo,
                out var progress_text);

            // Only the two variable names are trimmed. The file path and the separator are used
            // exactly as resolved.
            var saveResultToVariable = parameters.GetParameterResolved(ParameterNames.SaveResultToVariable).Trim();
            var saveResultToVariableConcat = parameters.GetParameterResolved(ParameterNames.SaveResultToVariableConcat);
            var saveResultToFile = parameters.GetParameterResolved(ParameterNames.SaveResultToFile);
            var searchCriteriaText = parameters.GetParameterResolved(ParameterNames.SearchCriteriaText);
            var searchCriteriaFile = parameters.GetParameterResolved(ParameterNames.SearchCriteriaFile);
            // A missing flag resolves to "false", so list output is the default.
            var saveResultAsXml = _engine.BoolFromString(parameters.GetParameterResolved(ParameterNames.SaveResultAsXml, false, "false"));
            var saveResultCountTo = parameters.GetParameterResolved(ParameterNames.SaveResultCountTo).Trim();

            // Set default separator to ',' if empty
            if (string.IsNullOrEmpty(saveResultToVariableConcat))
                saveResultToVariableConcat = ",";

            // Reset Error and Success vars
            _engine.SetVariablesToEmptyString(new[] { saveErrorTo, saveErrorCodeTo });
            // Success starts as False and is set to True only after every step in the try block
            // completes.
            if (!string.IsNullOrEmpty(saveSuccessTo))
                _engine.SetVariable(saveSuccessTo, bool.FalseString);


            // Declared outside the try block so the count reached before any exception is still
            // written at the end.
            var resultsCount = 0;
            
            try
            {
                WorkflowExtensionDocuBridge.SetProgressText(_engine, action, progress_text);
                var conn = _connectionManager.GetConnection(docubridgeUser, docubridgePassword,
                    useDocubridgeUserOnExistingConnection, useNewConnection, foundationUrl, true);

                var criteria = new XmlDocument();
                // Inline text takes precedence over the file. If both are empty, the exception
                // message is an i18n key, which `SetError` reports.
                if (!string.IsNullOrEmpty(searchCriteriaText))
                {
                    // Malformed XML throws here and is handled by the catch below, before any
                    // connection results are read.
                    criteria.LoadXml(searchCriteriaText);
                }
                else if (!string.IsNullOrEmpty(searchCriteriaFile))
                {
                    criteria.Load(searchCriteriaFile);
                }
                else
                {
                    throw new Exception("i18n_txt_rpt_docubridge_error_missing_search_criteria");
                }

                var resultsXml = new XmlDocument();
                // The root element "items" receives one "item" child per hit, so an empty search
                // still yields a valid "<items />" document.
                resultsXml.AppendChild(XmlHelper.Child(resultsXml, "items"));

                var results = new List<string>();

                // Documents with null `Versions`, and versions with null `InfoObjects`, add
                // nothing. Example: document D1 with version V2 holding objects O3 and O4 gives
                // "D1/V2/O3" and "D1/V2/O4", two item nodes, and a count of 2.
                foreach (var doc in conn.Search(criteria.OuterXml))
                    if (doc.Versions != null)
                    {
                        foreach (var ver in doc.Versions)
                            if (ver.InfoObjects != null)
                            {
                                foreach (var info in ver.InfoObjects)
                                {
                                    results.Add(doc.Id + "/" + ver.Id + "/" + info.Id);

                                    // The null-conditional operators never short-circuit here,
                                    // because the root element was appended above.
                                    var itemNode = resultsXml.DocumentElement?.AppendChild(XmlHelper.Child(resultsXml, "item"));
                                    itemNode?.Attributes?.Append(XmlHelper.Attr(resultsXml, "document", doc.Id));
                                    itemNode?.Attributes?.Append(XmlHelper.Attr(resultsXml, "version", ver.Id));
                                    itemNode?.Attributes?.Append(XmlHelper.Attr(resultsXml, "object", info.Id));

                                    resultsCount++;
                                }
                            }
                    }

                // In XML mode `Save` replaces any existing file. In list mode `AppendAllLines`
                // adds one line per triple to the end of an existing file.
                if (saveResultAsXml)
                {
                    if (!string.IsNullOrEmpty(saveResultToFile))
                        resultsXml.Save(saveResultToFile);

                    if (!string.IsNullOrEmpty(saveResultToVariable))
                        _engine.SetVariableWithIndirection(saveResultToVariable, resultsXml.OuterXml);
                }
                else
                {
                    if (!string.IsNullOrEmpty(saveResultToFile))
                        File.AppendAllLines(saveResultToFile, results);

                    // With the default separator the example above gives "D1/V2/O3,D1/V2/O4". No
                    // hits gives an empty string.
                    if (!string.IsNullOrEmpty(saveResultToVariable)) _engine.SetVariable(saveResultToVariable, string.Join(saveResultToVariableConcat, results));
                }

                if (!string.IsNullOrEmpty(saveSuccessTo))
                    _engine.SetVariable(saveSuccessTo, bool.TrueString);
            }
            catch (Exception ex)
            {
                // The catch covers criteria loading, the connection, the search and the saves, and
                // leaves the success variable at False.
                WorkflowExtensionDocuBridge.SetError(_engine, _logger, action, ex, "i18n_txt_rpt_docubridge_error_in_search", reportError, saveErrorTo, saveErrorCodeTo);
            }

            // This runs after the catch as well. If a save step throws, the count still reflects
            // every hit already collected.
            if (!string.IsNullOrEmpty(saveResultCountTo))
                _engine.SetVariable(saveResultCountTo, resultsCount.ToString());
        }
    }
}
