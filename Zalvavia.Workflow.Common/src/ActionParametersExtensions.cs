/*
 * Builds action parameter values for the workflow engine and splits "name=value" strings into
 * InputParameter objects. When a value is built, the two password tokens are substituted before
 * general variable resolution runs.
 */
using System;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Common;

public static class ActionParametersExtensions
{
    
    public static string GetParamResolvedWithPasswords(this IActionParameters parameters, IWorkflowEngine engine, string paramName, bool isRegExScope = false, string valueForLegacyProfiles = "", bool usePasswordPlaceholder = false)
    {
        var paramValue = parameters.GetParameter(paramName, valueForLegacyProfiles);
        // Password tokens are replaced before ResolveVariables runs, so the generic resolution
        // step never sees {{r_password}} or {{p_password}}.
        paramValue = ReplacePasswordVariable(engine, "r_password", paramValue, usePasswordPlaceholder);
        paramValue = ReplacePasswordVariable(engine, "p_password", paramValue, usePasswordPlaceholder);
        paramValue = engine.ResolveVariables(paramValue, isRegExScope, parameters.ModParams);
        return paramValue;
    }

    public static InputParameter GetInputParameterNameAndValue(this string inputParameters)
    {
        // Splits at the first '=' only: "a=b=c" gives Name "a" and Value "b=c". Input with no '='
        // yields one element, so argSplit[1] throws IndexOutOfRangeException.
        var argSplit = inputParameters.Split('=', 2);
        return new InputParameter(argSplit[0], argSplit[1]);
    }
    
    public static string ReplacePasswordVariable(this IWorkflowEngine engine, string variableName, string value, bool usePasswordPlaceholder)
    {
        var variableNameHandlebars = @"{{" + variableName + @"}}";
        if (value.Contains(variableNameHandlebars))
        {
            // The engine variable is fetched and decrypted only when the token occurs, and every
            // occurrence receives the same value.
            value = value.Replace(variableNameHandlebars, usePasswordPlaceholder? "[Password]": engine.Decrypt(engine.GetVariable<string>(variableName)));
        }

        return value;
    }
}
