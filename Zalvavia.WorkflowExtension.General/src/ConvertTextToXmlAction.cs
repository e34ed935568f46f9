/*
 * Decodes the five predefined XML entities in a value back to their characters and stores the
 * result in the variable named by the variable parameter. A non-empty replace parameter is a
 * pipe-separated list that chooses which entities to decode and in what order. A blank target name
 * only logs an error, and nothing is stored.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.General;

/// <summary>
/// Converts plain text to XML (only useful for text outputs to xml tags
/// </summary>
public class ConvertTextToXmlAction(IWorkflowEngine engine, ILogger<ConvertTextToXmlAction> logger)
    : IWorkflowExtensionAction
{
    public IEnumerable<string> Parameters { get; } = new HashSet<string>
        { "variable","value","replace"};

    public string Id => ActionIds.ConvertTextToXml.ToString();
    public string Category => "General";
    public string Subject => "Variable";
    public string Name => "Convert Text to XML";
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

        // The list is pipe separated. In a custom list, any entry other than the five known entity
        // strings is skipped by the switch, and an empty entry from a doubled pipe matches
        // nothing.
        var sReplacements = "&lt;|&gt;|&amp;|&apos;|&quot;";
        if (!string.IsNullOrEmpty(sToReplace))
        {
            sReplacements = sToReplace;
        }
        var sParams = sReplacements.Split('|');

        // Entities are decoded in list order, and "&amp;" comes after the others so "&amp;lt;"
        // becomes "&lt;" rather than "<".
        for (var i = 0; i < sParams.Length; i++)
        {
            // Matching is exact and case-sensitive, so "&LT;" or a numeric reference such as
            // "&#60;" stays as it is.
            switch (sParams[i])
            {
                case "&lt;":
                    sInput = sInput.Replace(sParams[i],"<");
                    break;
                case "&gt;":
                    sInput = sInput.Replace(sParams[i],">");
                    break;
                case "&apos;":
                    sInput = sInput.Replace(sParams[i],"'");
                    break;
                case "&quot;":
                    sInput = sInput.Replace(sParams[i],"\"");
                    break;
                case "&amp;":
                    sInput = sInput.Replace(sParams[i],"&");
                    break;
            }
        }
        // The value is stored under the trimmed name; when no entity occurs, the input is stored
        // unchanged.
        engine.SetVariable(sVariable.Trim(), sInput);
    }
}
