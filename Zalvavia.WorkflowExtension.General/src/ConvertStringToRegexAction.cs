/*
 * Prefixes each listed character in a value with a backslash so the result can be used as a
 * literal inside a regular expression, then stores it in the variable named by the variable
 * parameter. A non-empty replace parameter replaces the default character list. That list is read
 * character by character, with no separator. A blank target name stops the action after logging.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.General;

/// <summary>
/// Converts a string to and expression that has all RegEx characters escaped
/// </summary>
public class ConvertStringToRegexAction(IWorkflowEngine engine, ILogger<ConvertStringToRegexAction> logger)
    : IWorkflowExtensionAction
{
    public IEnumerable<string> Parameters { get; } = new HashSet<string>
        { "variable","value","replace"};

    public string Id => ActionIds.ConvertStringToRegex.ToString();
    public string Category => "General";
    public string Subject => "Variable";
    public string Name => "Convert String to Regex";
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

        // The backslash is first, so backslashes inserted for later characters are not escaped
        // again; "a.b" becomes "a\.b" rather than "a\\.b".
        var sReplacements = @"\/|+*^$()[]{}?.";
        if (!string.IsNullOrEmpty(sToReplace))
        {
            sReplacements = sToReplace;
        }

        // There is one Replace per listed character, so a character listed twice is escaped twice:
        // "." becomes "\." and then "\\.".
        foreach (var c in sReplacements)
        {
            sInput = sInput.Replace(c.ToString(),@"\" + c);
        }

        // The name is trimmed here, matching the blank check above.
        engine.SetVariable(sVariable.Trim(), sInput);
    }
}
