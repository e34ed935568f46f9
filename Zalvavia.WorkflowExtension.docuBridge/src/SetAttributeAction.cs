/*
 * Writes one or more attribute values onto a single dvo object and can read them back to verify.
 * `Execute` takes the base attribute key and values pair plus any numbered extra pairs found by
 * parameter-name suffix, keyed and ordered by parameter name. It then sets each pair through the
 * connection, splitting the values on the concat string or passing null to delete. A failure on
 * one attribute is recorded in an XML errors document and reported through `SetError`, and the
 * loop moves on to the remaining attributes. A failure before the loop is recorded as a "general"
 * entry. When the errors document has any entry, it is stored in the error variable at the end.
 */
using Zalvavia.Workflow.Connector;
// ReSharper disable UseDeconstructionOnParameter
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.docuBridge
{
    public class SetAttributeAction : IWorkflowExtensionAction
    {
        readonly IWorkflowEngine _engine;
        readonly IConnectionManager _connectionManager;
        private readonly ILogger<SetAttributeAction> _logger;

        /// <summary>
        /// The common keys plus the attribute, dvo, verify, delete, separator and level options.
        /// Numbered extra attribute keys are found by scanning the parameter names, not from this
        /// set.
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
            ParameterNames.AttributeKey,
            ParameterNames.AttributeValues,
            ParameterNames.DvoId,
            ParameterNames.VerifyAttribute,
            ParameterNames.IsDelete,
            ParameterNames.ConcatString,
            ParameterNames.AutomaticallySelectLevel
        };


        /// <summary>
        /// Sets attribute value in specified dvo location
        /// </summary>
        /// <param name="engine"></param>
        /// <param name="connectionManager"></param>
        /// <param name="logger"></param>
        public SetAttributeAction(IWorkflowEngine engine, IConnectionManager connectionManager, ILogger<SetAttributeAction> logger)
        {
            _engine = engine;
            _connectionManager = connectionManager;
            _logger = logger;
        }


        public string Id => ActionIds.SetAttribute.ToString();
        public string Category => "docuBridge";
        public string Subject => "Attributes";
        public string Name => "Set Attribute";
        public string LicenseKey => "General";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            WorkflowExtensionDocuBridge.GetDefaultParameters(_engine, parameters, out var docubridgeUser,
            out var docubridgePassword, out var useDocubridgeUserOnExistingConnection, out var useNewConnection,
            out var foundationUrl, out var reportError, out var saveErrorTo, out var saveErrorCodeTo, out var saveSuccessTo,
            out var progress_text);

            // The values text is not trimmed; surrounding spaces become part of the first and last
            // values after splitting.
            var attributeKey = parameters.GetParameterResolved(ParameterNames.AttributeKey);
            var attributeValues = parameters.GetParameterResolved(ParameterNames.AttributeValues);
            var dvoId = parameters.GetParameterResolved(ParameterNames.DvoId);
            var verify = _engine.BoolFromString(parameters.GetParameterResolved(ParameterNames.VerifyAttribute, false, "false"));
            var isDelete = _engine.BoolFromString(parameters.GetParameterResolved(ParameterNames.IsDelete, false, "false"));
            var concatString = parameters.GetParameterResolved(ParameterNames.ConcatString);
            var automaticLevelSelect = _engine.BoolFromString(parameters.GetParameterResolved(ParameterNames.AutomaticallySelectLevel, false, "false"));


            // Reset Error and Success vars
            _engine.SetVariablesToEmptyString(new[] { saveErrorTo, saveErrorCodeTo });
            if (!string.IsNullOrEmpty(saveSuccessTo))
                _engine.SetVariable(saveSuccessTo, bool.FalseString);


            // The default "|" must match between the split used for writing and the join used when
            // verifying.
            if (string.IsNullOrEmpty(concatString))
                concatString = "|";

            // Collects failures as child elements under "errors"; its child count also decides
            // whether success may be set to True again.
            var errors = new XmlDocument();
            errors.AppendChild(XmlHelper.Child(errors, "errors"));

            try
            {
                // Mandatory checks
                if (string.IsNullOrEmpty(attributeKey))
                    throw new Exception("i18n_txt_rpt_docubridge_error_missing_attribute_key");

                // The values text is not checked. An empty value reaches `Split` and becomes a
                // single empty string rather than an empty array.
                if (string.IsNullOrEmpty(dvoId))
                    throw new Exception("i18n_txt_rpt_docubridge_error_missing_dvoid");

                WorkflowExtensionDocuBridge.SetProgressText(_engine, action, progress_text);

                var conn = _connectionManager.GetConnection(docubridgeUser, docubridgePassword, useDocubridgeUserOnExistingConnection, useNewConnection, foundationUrl, true);

                // The sorted dictionary orders the pairs by the string order of their parameter
                // names. The base pair is stored under "attribute_key" itself.
                var attributes = new SortedDictionary<string, KeyValuePair<string, string>>();
                attributes.Add(ParameterNames.AttributeKey, new KeyValuePair<string, string>(attributeKey, attributeValues));

                // Find all other attribute params in numbers
                foreach (var key in parameters.Names)
                    if (!key.Equals(ParameterNames.AttributeKey) && key.EndsWith("attribute_key"))
                        foreach (var valKey in new[] { ParameterNames.AttributeValues, ParameterNames.AttributeValue })
                        {
                            // For a parameter such as "x_attribute_key", this tries
                            // "x_attribute_values" and then "x_attribute_value". The first name
                            // that is present wins because of the break; a key with neither is
                            // ignored.
                            var valueKey = key.Replace("attribute_key", valKey);
                            if (parameters.Names.Contains(valueKey))
                            {
                                var additionalAttributeKey = parameters.GetParameterResolved(key);
                                var value = parameters.GetParameterResolved(valueKey);
                                attributes.Add(key, new KeyValuePair<string, string>(additionalAttributeKey, value));
                                break;
                            }
                        }

                // Success is set to True before the loop; each failing attribute sets it back to
                // False. After any failure, a later verified success cannot restore True, because
                // the errors document is no longer empty.
                if (!string.IsNullOrEmpty(saveSuccessTo))
                    _engine.SetVariable(saveSuccessTo, bool.TrueString);

                // Deconstructs each entry into the discarded parameter name, the attribute name
                // and its raw values text.
                foreach (var (_, (attributeKey1, attributeValues1)) in attributes)
                {
                    try
                    {
                        // Only an extra pair can arrive here with an empty name, because an empty
                        // base key already threw above; such a pair is skipped without any record.
                        if (string.IsNullOrEmpty(attributeKey1))
                            continue; // Skip

                        // `StringSplitOptions.None` keeps empty entries, so "a||b" with "|"
                        // becomes three values: "a", "" and "b". With `isDelete` set, null is
                        // passed instead of any values.
                        conn.SetAttribute(dvoId, attributeKey1, isDelete ? null : attributeValues1.Split(new[] { concatString }, StringSplitOptions.None), automaticLevelSelect);

                        if (verify)
                        {
                            var valuesEqual = false;

                            // The read-back values are joined with the same separator and compared
                            // ordinally with the original text. Example: writing "a|b" and reading
                            // back "a|b" passes, while reading "b|a" fails.
                            var checkValues = WorkflowExtensionDocuBridge.GetAttribute(conn, dvoId, attributeKey1, concatString, false);
                            if (checkValues.Equals(attributeValues1))
                                valuesEqual = true;
                            
                            if (valuesEqual)
                            {
                                // Success is set again only while no earlier attribute has
                                // recorded an error.
                                if (!string.IsNullOrEmpty(saveSuccessTo) && errors.DocumentElement.ChildNodes.Count == 0)
                                    _engine.SetVariable(saveSuccessTo, bool.TrueString);
                            }
                            else
                            {
                                // A mismatch is thrown into the inner catch, so it is recorded
                                // against this attribute key and the loop continues.
                                throw new Exception("i18n_txt_rpt_docubridge_error_verifying_attribute_value");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Adds an "attribute" element whose "key" attribute holds the attribute
                        // name and whose text holds the exception message.
                        errors.DocumentElement.AppendChild(XmlHelper.Child(errors, "attribute",
                            ex.Message, XmlHelper.Attr(errors, "key", attributeKey1)));

                        WorkflowExtensionDocuBridge.SetError(_engine, _logger, action, ex, "i18n_txt_rpt_docubridge_error_setting_attribute", reportError, saveErrorTo,
                            saveErrorCodeTo);

                        if (!string.IsNullOrEmpty(saveSuccessTo))
                            _engine.SetVariable(saveSuccessTo, bool.FalseString);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached for missing key or dvo id, connection failures and errors while
                // collecting the extra pairs; none of the pairs is set after this point.
                errors.DocumentElement.AppendChild(XmlHelper.Child(errors, "general",
                    ex.Message));

                WorkflowExtensionDocuBridge.SetError(_engine, _logger, action, ex, "i18n_txt_rpt_docubridge_error_setting_attribute", reportError, saveErrorTo,
                    saveErrorCodeTo);

                if (!string.IsNullOrEmpty(saveSuccessTo))
                    _engine.SetVariable(saveSuccessTo, bool.FalseString);
            }

            // Runs after any `SetError` calls. When at least one failure exists, the error
            // variable is set to the full errors XML through indirection.
            if (errors.DocumentElement.ChildNodes.Count > 0)
                if (!string.IsNullOrEmpty(saveErrorTo))
                    _engine.SetVariableWithIndirection(saveErrorTo, errors.OuterXml);
        }
    }
}
