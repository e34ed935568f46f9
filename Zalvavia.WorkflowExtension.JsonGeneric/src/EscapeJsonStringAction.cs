/*
 * Escapes text so it can sit inside a JSON string literal, then stores the result in a workflow
 * variable. Execute reads the input text and the target variable name from the action's
 * parameters. It passes the text through EscapeJson and hands the result to the engine's
 * SetVariable.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.JsonGeneric
{
    public class EscapeJsonStringAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly ILogger<EscapeJsonStringAction> _logger;

        /// <summary>
        /// These names match the ParameterNames constants that Execute reads.
        /// </summary>
        public IEnumerable<String> Parameters { get; } = new HashSet<String> { "json_string", "save_value_to_variable" };

        public EscapeJsonStringAction(IWorkflowEngine engine, ILogger<EscapeJsonStringAction> logger)
        {
            _engine = engine;
            _logger = logger;
        }

        public string Id => ActionIds.EscapeJsonString;
        public string Category => "JSON";
        public string Subject => "General";
        public string Name => "Escape JSON String";
        public string LicenseKey => "XML";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            string json_string = parameters.GetParameterResolved(ParameterNames.JsonString, false, "");
            string save_value_to_variable = parameters.GetParameterResolved(ParameterNames.SaveValueToVariable, false, "");
            string escapedValue = EscapeJson(json_string);
            _engine.SetVariable<string>(save_value_to_variable, escapedValue);
        }

        private string EscapeJson(string jsonString)
        {
            // Backslashes are doubled first so the backslashes added by the later replacements are
            // not doubled again; a quote becomes \" rather than \\\".
            string finalString = jsonString.Replace(@"\", @"\\");
            var replaceData = new Dictionary<string, string>();
            replaceData.Add("\r", "\\r");
            replaceData.Add("\n", "\\n");
            replaceData.Add($"{(char)8}", "\\b");
            replaceData.Add($"{(char)12}", "\\f");
            replaceData.Add("\t", "\\t");
            replaceData.Add("\"", "\\\"");
            replaceData.Add("/", "\\/");
            
            foreach (KeyValuePair<string, string> item in replaceData)
            {
                // No key holds a regex metacharacter and no replacement holds $, so each call
                // works as a plain text replace; a tab becomes a backslash followed by t.
                finalString = Regex.Replace(finalString, item.Key, item.Value);
            }

            return finalString;
        }
    }
}
