/*
 * Validates each node selected by an XPath expression in an XML file as a separate fragment,
 * against a schema or a DTD. Execute resets the outputs and resolves the file. It then loads the
 * document twice: once ignoring the DTD to select nodes, and once parsing it to recover the
 * DOCTYPE. For each node it calls an XmlHelper fragment validator whose callback collects
 * localized messages. A failure on one node is recorded and the loop moves on to the next node.
 * Errors are then reported and pipe-joined, and success is set as in single-file validation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System.Xml;

namespace Zalvavia.Workflow.Extension.XmlGeneric
{
    public class ValidateXmlFragmentAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly IBackboneManager _backboneManager;
        private readonly ILogger<ValidateXmlFragmentAction> _logger;

        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            "xml_file",
            "xpath",
            "use_schema",
            "dtd_or_schema_location",
            "schema_namespace",
            "hide_errors_from_report",
            "save_success_to",
            "save_errors_to"
        };
        public ValidateXmlFragmentAction(IWorkflowEngine engine, IBackboneManager backboneManager, ILogger<ValidateXmlFragmentAction> logger)
        {
            _engine = engine;
            _backboneManager = backboneManager;
            _logger = logger;
        }

        public string Id => ActionIds.ValidateXmlFragment.ToString();

        public string Category => "XML";

        public string Subject => "General";

        public string Name => "Xml Fragment Validation";

        public string LicenseKey => "XML";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            var xmlFilePath = parameters.GetParameterResolved("xml_file", false, string.Empty);
            var xPath = parameters.GetParameterResolved("xpath", false, string.Empty);
            var useSchemaString = parameters.GetParameterResolved("use_schema", false, true.ToString());
            var schemaOrDtd = parameters.GetParameterResolved("dtd_or_schema_location", false, string.Empty);
            var schemaNamespace = parameters.GetParameterResolved("schema_namespace", false, string.Empty);
            var reportErrors = !_engine.BoolFromString(parameters.GetParameterResolved("hide_errors_from_report", false, false.ToString()));
            var successSaveTo = parameters.GetParameterResolved("save_success_to", false, string.Empty);
            var errorsSaveTo = parameters.GetParameterResolved("save_errors_to", false, string.Empty);

            var validateAgainstXSD = string.IsNullOrEmpty(useSchemaString) || _engine.BoolFromString(useSchemaString);

            // The unresolved value is kept for the not-found message, because xmlFilePath is
            // replaced below.
            var identifier = xmlFilePath;

            // Initialize output variables
            if (!string.IsNullOrEmpty(successSaveTo))
            {
                // Outputs are reset first, so an early return leaves success "False" and no stale
                // errors.
                _engine.SetVariable(successSaveTo, bool.FalseString);
            }
            if (!string.IsNullOrEmpty(errorsSaveTo))
            {
                _engine.SetVariable(errorsSaveTo, "");
            }

            // The backbone manager turns a key or file into a path; an empty result means not
            // found.
            xmlFilePath = _backboneManager.GetIndexFileFromBackboneKeyOrFile(action, xmlFilePath, false);

            if (string.IsNullOrEmpty(xmlFilePath))
            {
                if (!string.IsNullOrEmpty(errorsSaveTo))
                {
                    _engine.SetVariable(errorsSaveTo, "File not found: " + identifier);
                }

                return;
            }

            var validationErrors = new List<string>();

            // The offline flag and the URI mapping table path are shared by both document loads
            // below.
            var isOfflineValidation = _engine.GetVariable<bool>("r_offline_validation", false);

            var urlTableFilePath = Path.Combine(_engine.Config.ConfigPath, "DTD", "UriMappings.xml");

            XmlDocument xmlDoc;

            try
            {
                // This load ignores the DTD and supplies the nodes to validate. If it fails, the
                // whole action ends: the message is reported and stored, and success remains
                // "False".
                xmlDoc = XmlHelper.LoadXmlFile(xmlFilePath, DtdProcessing.Ignore, isOfflineValidation, urlTableFilePath);
            }
            catch (Exception _e)
            {
                if (reportErrors)
                {
                    _engine.Reporting.AddFinding(action, null, null, xmlFilePath, true, false, false, _e.Message);
                }
                if (!string.IsNullOrEmpty(errorsSaveTo))
                {
                    _engine.SetVariable(errorsSaveTo, _e.Message);
                }

                return;
            }

            // Starting from an empty document keeps DocumentType null if the DTD-parsing load
            // fails. The DTD branch then relies on dtd_or_schema_location alone.
            var docWithDtd = new XmlDocument();

            try
            {
                // This second load parses the DTD only to read the original DOCTYPE; its failure
                // is ignored.
                docWithDtd = XmlHelper.LoadXmlFile(xmlFilePath, DtdProcessing.Parse, isOfflineValidation, urlTableFilePath);
            }
            catch
            {
                // try without DTD
            }

            // The manager is filled from the document's own namespace declarations so that
            // prefixed names in the XPath resolve.
            var mgr = new XmlNamespaceManager(xmlDoc.NameTable);
            XmlHelper.SetNamespaces(mgr, xmlDoc);

            var validationErrorsAsString = "";

            // If no node matches, nothing is validated and success ends as "True".
            var nodes = xmlDoc.SelectNodes(xPath, mgr);

            if (nodes != null)
            {
                foreach (XmlNode node in nodes)
                {
                    if (validateAgainstXSD)
                    {
                        try
                        {
                            // Each call receives the whole document, the node's markup and the
                            // W3C-xmldsig-core.xml profile path under the config Profiles folder.
                            XmlHelper.ValidateXmlFragment_Schema(_logger, xmlFilePath, xmlDoc, node.OuterXml, (context, message) =>
                            {
                                validationErrors.Add(string.Format(_engine.Localization.Get("i18n_txt_rpt_xmlanalysis_fragment_validation_error"), message, context));
                            }, schemaOrDtd, schemaNamespace, Path.Combine(_engine.Config.ConfigPath, "Profiles", "W3C-xmldsig-core.xml"));
                        }
                        catch (Exception _e)
                        {
                            // add unhandled exception to error message
                            validationErrorsAsString += (string.IsNullOrEmpty(validationErrorsAsString) ? "" : "|") + _e.Message;

                            if (reportErrors)
                            {
                                _engine.Reporting.AddFinding(action, null, null, xmlFilePath, true, false, false, _e.Message);
                            }
                        }
                    }
                    else
                    {
                        // This stays empty when the document has no DOCTYPE and no location is
                        // given, and is passed on empty.
                        var dtdToUse = "";

                        // The document's own DOCTYPE is used only when no location parameter is
                        // set; a given location always takes precedence.
                        if (docWithDtd.DocumentType != null && string.IsNullOrEmpty(schemaOrDtd))
                        {
                            // Use original DTD and modify Root Element
                            var doctypeOuterXml = docWithDtd.DocumentType.OuterXml;
                            var doctypePrefix = "<!DOCTYPE " + docWithDtd.DocumentType.Name;
                            // The root name is swapped for the node name. For example, "<!DOCTYPE
                            // book SYSTEM \"b.dtd\">" validating node "chapter" becomes "<!DOCTYPE
                            // chapter SYSTEM \"b.dtd\">". The Replace fallback changes every
                            // occurrence of the name.
                            dtdToUse = doctypeOuterXml.StartsWith(doctypePrefix, StringComparison.Ordinal)
                                ? "<!DOCTYPE " + node.Name + doctypeOuterXml.Substring(doctypePrefix.Length)
                                : doctypeOuterXml.Replace(docWithDtd.DocumentType.Name, node.Name);
                        }
                        else if (!string.IsNullOrEmpty(schemaOrDtd))
                        {
                            // Construct from DTD URL
                            try
                            {
                                dtdToUse = $"<!DOCTYPE {node.Name} SYSTEM \"{new Uri(schemaOrDtd).AbsoluteUri}\">";
                            }
                            catch (UriFormatException _e)
                            {
                                // add unhandled exception to error message
                                validationErrorsAsString += (string.IsNullOrEmpty(validationErrorsAsString) ? "" : "|") + _e.Message;

                                if (reportErrors)
                                {
                                    _engine.Reporting.AddFinding(action, null, null, xmlFilePath, true, false, false, _e.Message);
                                }

                                // The node is skipped because no usable DOCTYPE could be built for
                                // it.
                                continue;
                            }
                        }

                        try
                        {
                            // Exceptions from one node are caught so the remaining nodes still get
                            // validated.
                            XmlHelper.ValidateXmlFragment_DTD(_logger, xmlFilePath, dtdToUse, node.OuterXml, (context, message) =>
                            {
                                validationErrors.Add(string.Format(_engine.Localization.Get("i18n_txt_rpt_xmlanalysis_fragment_validation_error"), message, context));
                            });
                        }
                        catch (Exception _e)
                        {
                            // add unhandled exception to error message
                            validationErrorsAsString += (string.IsNullOrEmpty(validationErrorsAsString) ? "" : "|") + _e.Message;

                            if (reportErrors)
                            {
                                _engine.Reporting.AddFinding(action, null, null, xmlFilePath, true, false, false, _e.Message);
                            }
                        }
                    }
                }
            }

            // Callback errors are appended after all exception messages, so the joined string is
            // not in node order.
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
                // This is "True" only if every selected node passed and no exception was recorded.
                _engine.SetVariable(successSaveTo, string.IsNullOrEmpty(validationErrorsAsString) ? bool.TrueString : bool.FalseString);
            }
        }
    }
}
