/*
 * Fetches a docuBridge attribute dictionary and stores it as XML in a variable, a file, or both.
 * Execute reads the shared parameters and resets the error and success variables. It then passes a
 * connection and attribute_key to WorkflowExtensionDocuBridge.GetDictionary and turns each entry
 * into an item element. Any exception goes to SetError, with a localization key as the context
 * message.
 */
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Connector;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System.Xml;

namespace Zalvavia.Workflow.Extension.docuBridge
{
    public class GetDictionaryAction(IWorkflowEngine engine, IConnectionManager connectionManager, ILogger<GetDictionaryAction> logger) : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine = engine;
        private readonly IConnectionManager _connectionManager = connectionManager;
        private readonly ILogger<GetDictionaryAction> _logger = logger;

        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            // docuBridge
            "docubridge_user", "docubridge_password", "report_error", "save_error_to", "save_errorcode_to", "save_success_to", "docubridge_user_mode_connection", "progress_text", "docubridge_use_new_connection", "foundation_url",
            // extension specific parameters
            "attribute_key", "save_result_to_variable", "save_result_to_file"
        };
        public string Id => ActionIds.GetDictionary.ToString();
        public string Category => "docuBridge";
        public string Subject => "Attributes";
        public string Name => "Get Dictionary";
        public string LicenseKey => "General";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            WorkflowExtensionDocuBridge.GetDefaultParameters(_engine, parameters, out var docuBridgeUser, out var docuBridgePassword, out var docuBridgeUserMode, out var docuBridgeUseNewConnection, out var foundationUrl, out var reportError, out var saveErrorTo, out var saveErrorCodeTo, out var saveSuccessTo, out var progressText);

            // attribute_key is not trimmed, so surrounding spaces are passed on.
            // save_result_to_file below is likewise used untrimmed.
            var attributeKey = parameters.GetParameterResolved("attribute_key", false, string.Empty);
            var saveResultTo = parameters.GetParameterResolved("save_result_to_variable", false, string.Empty).Trim();
            var saveFile = parameters.GetParameterResolved("save_result_to_file", false, string.Empty);

            _engine.SetVariablesToEmptyString(saveErrorTo, saveErrorCodeTo);
            if (!string.IsNullOrEmpty(saveSuccessTo))
                _engine.SetVariable<string>(saveSuccessTo, bool.FalseString);

            try
            {
                WorkflowExtensionDocuBridge.SetProgressText(_engine, action, progressText);

                // No empty-key check is made here; what GetDictionary does with an empty
                // attribute_key decides the outcome.
                var dictionary = WorkflowExtensionDocuBridge.GetDictionary(_connectionManager.GetConnection(docuBridgeUser, docuBridgePassword, docuBridgeUserMode, docuBridgeUseNewConnection,foundationUrl),attributeKey);

                var retDoc = new XmlDocument();
                // The root must exist before the loop, because each item is appended through
                // DocumentElement.
                retDoc.AppendChild(XmlHelper.Child(retDoc, "items"));
                foreach (var dictionaryItem in dictionary)
                {
                    // Each entry becomes an item whose text is the value and whose key attribute
                    // is the key. For example, key "DE" and value "Germany" give <item
                    // key="DE">Germany</item> under <items>. An empty dictionary yields just an
                    // empty items root, and the items follow the dictionary's enumeration order.
                    retDoc.DocumentElement!.AppendChild(XmlHelper.Child(retDoc, "item", dictionaryItem.Value?.ToString()))!.Attributes!.Append(XmlHelper.Attr(retDoc, "key", dictionaryItem.Key?.ToString()));
                }
                // The target folder is not checked. If Save throws, the action ends in SetError
                // before the variable is written.
                if (!string.IsNullOrEmpty(saveFile))
                    retDoc.Save(saveFile);
                // Written with indirection, like the XML result of GetCurrentViewAction.
                if (!string.IsNullOrEmpty(saveResultTo))
                    _engine.SetVariableWithIndirection<string>(saveResultTo, retDoc.OuterXml);
                // Success is set only after both optional outputs were written.
                if (!string.IsNullOrEmpty(saveSuccessTo))
                    _engine.SetVariable<string>(saveSuccessTo, bool.TrueString);
            }
            catch (Exception e)
            {
                WorkflowExtensionDocuBridge.SetError(_engine, _logger, action, e, "i18n_txt_rpt_docubridge_error_getting_dictionary", reportError, saveErrorTo, saveErrorCodeTo);
            }
        }
    }
}
