/*
 * Encodes the characters &, <, >, double quote and apostrophe in a value as XML entities and
 * stores the result in the variable named by the variable parameter. A non-empty replace parameter
 * is a string whose characters choose which ones to encode and in what order. That string has no
 * separator. A blank target name only logs an error, and nothing is stored.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.General;

/// <summary>
/// converts xml data to plain text.
/// </summary>
public class ConvertXmlToTextAction(IWorkflowEngine engine, ILogger<ConvertXmlToTextAction> logger)
    : IWorkflowExtensionAction
{
    public IEnumerable<string> Parameters { get; } = new HashSet<string>
        { "variable","value","replace"};

    public string Id => ActionIds.ConvertXmlToText.ToString();
    public string Category => "General";
    public string Subject => "Variable";
    public string Name => "Convert XML to Text";
    public string LicenseKey => "General";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var sVariable = parameters.GetParameterResolved("variable", false);
        var sInput = parameters.GetParameterResolved("value", false);
        var sToReplace = parameters.GetParameterResolved("replace", false, string.Empty);

        if (string.IsNullOrEmpty(sVariable))
        {
            sVariable = string.Empty;
        }
        if (string.IsNullOrEmpty(sInput))
        {
            sInput = string.Empty;
        }

        // Whitespace-only names count as missing.
        if (string.IsNullOrEmpty(sVariable.Trim()))
        {
            // can not even report via output because this is the message we would output
            logger.LogError("Missing variable to assign the value");
            return;
        }

        // Each character is one entry; with this list "a<b" becomes "a&lt;b".
        var sReplacements = "&<>\"'";
        // A custom list "<&" turns "a<b" into "a&amp;lt;b", because the ampersand of the new
        // entity is encoded in the second pass.
        if (!string.IsNullOrEmpty(sToReplace))
        {
            sReplacements = sToReplace;
        }

        // Encoding follows the order of the list; "&" must come first, otherwise the "&" inside
        // "&lt;" produced earlier would become "&amp;lt;".
        for (var i = 0; i < sReplacements.Length; i++)
        {
            // Characters without a case, such as '|', are ignored.
            switch (sReplacements[i])
            {
                case '&': // needs to be first
                    sInput = sInput.Replace(sReplacements[i].ToString(), "&amp;");
                    break;
                case '<':
                    sInput = sInput.Replace(sReplacements[i].ToString(), "&lt;");
                    break;
                case '>':
                    sInput = sInput.Replace(sReplacements[i].ToString(), "&gt;");
                    break;
                case '\"':
                    sInput = sInput.Replace(sReplacements[i].ToString(), "&quot;");
                    break;
                case '\'':
                    sInput = sInput.Replace(sReplacements[i].ToString(), "&apos;");
                    break;
            }
        }
        // The value is stored under the trimmed name; when no listed character occurs, the input
        // is stored unchanged.
        engine.SetVariable(sVariable.Trim(), sInput);
    }
}
