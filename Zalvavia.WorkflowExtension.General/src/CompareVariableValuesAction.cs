/*
 * Compares two resolved parameter values under one of six relations (eq, ne, lt, le, gt, ge) and
 * stores the text "True" or "False" in the variable named by save_result_to. When compare_numbers
 * is set, both values are first parsed as doubles under the given culture. If that parse throws,
 * the error is logged and the same relation is evaluated on the strings instead. Text comparison
 * uses string.CompareTo, after lowering both sides when case_sensitive is false. A relation that
 * matches no case in either switch writes no variable.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.General;

/// <summary>
/// compares 2 values and stores a boolean result
/// </summary>
public class CompareVariableValuesAction(IWorkflowEngine engine, ILogger<CompareVariableValuesAction> logger)
    : IWorkflowExtensionAction
{
    /// <summary>
    /// These are the parameter names the action accepts; save_result_to is the only one without
    /// which Execute does nothing.
    /// </summary>
    public IEnumerable<string> Parameters { get; } = new HashSet<string>
        { "variable","value","relation", "case_sensitive","compare_numbers", "culture", "save_result_to" };

    public string Id => ActionIds.CompareVariableValues.ToString();
    public string Category => "General";
    public string Subject => "Variable";
    public string Name => "Compare Values";
    public string LicenseKey => "General";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var sValue1 = parameters.GetParameterResolved("variable");
        var sValue2 = parameters.GetParameterResolved("value");
        // The default "EQ" and any caller casing are lowered so they match the lowercase case
        // labels below, e.g. "GT" becomes "gt".
        var sRelation = parameters.GetParameterResolved("relation", true, "EQ").ToLower();
        var bCaseSensitive = engine.BoolFromString(parameters.GetParameterResolved("case_sensitive", true, "true"));
        var bCompareNumbers = engine.BoolFromString(parameters.GetParameterResolved("compare_numbers", true, "false"));
        var sCulture = parameters.GetParameterResolved("culture", true, "en-US");
        var sSaveResultToVarName = parameters.GetParameterResolved("save_result_to").Trim();

        // An empty culture resolved from the parameter also falls back to en-US, because
        // CultureInfo is built from this name below.
        if (string.IsNullOrEmpty(sCulture))
        {
            sCulture = "en-US";
        }
        // Without a target variable there is nowhere to store the result, so the action exits
        // before any comparison.
        if (string.IsNullOrEmpty(sSaveResultToVarName))
        {
            return;
        }

        if (bCompareNumbers)
        {
            try
            {
                // The culture decides the decimal separator, so with culture de-DE the text "1,5"
                // parses to 1.5. An unknown culture name or unparsable text throws and lands in
                // the catch below.
                var dVal1 = Convert.ToDouble(sValue1, new CultureInfo(sCulture)); // parse string according to the defined culture
                var dVal2 = Convert.ToDouble(sValue2, new CultureInfo(sCulture)); // parse string according to the defined culture
                switch (sRelation)
                {
                    case "ne":
                        // bool.ToString yields "True" or "False", and every branch stores that
                        // text.
                        engine.SetVariable(sSaveResultToVarName, (dVal1 != dVal2).ToString());
                        return;
                    case "eq":
                        engine.SetVariable(sSaveResultToVarName, (dVal1 == dVal2).ToString());
                        return;
                    case "le":
                        engine.SetVariable(sSaveResultToVarName, (dVal1 <= dVal2).ToString());
                        return;
                    case "lt":
                        engine.SetVariable(sSaveResultToVarName, (dVal1 < dVal2).ToString());
                        return;
                    case "ge":
                        engine.SetVariable(sSaveResultToVarName, (dVal1 >= dVal2).ToString());
                        return;
                    case "gt":
                        engine.SetVariable(sSaveResultToVarName, (dVal1 > dVal2).ToString());
                        return;
                }
            }
            catch (Exception e)
            {
                // Nothing is stored here, and control continues to the text comparison, so a
                // failed numeric parse still produces a result from the strings.
                logger.LogError(e, "Error comparing numerical values (switching to text comparison instead):{0} {1}", sValue1, sValue2);
            }
        }

        if (!bCaseSensitive)
        { // convert everything to lower first
            sValue1 = sValue1.ToLower();
            sValue2 = sValue2.ToLower();
        }

        // On strings, "10" compared with "9" is less because the first characters decide, so lt
        // yields "True" where the numeric branch would yield "False".
        switch (sRelation)
        {
            case "ne":
                engine.SetVariable(sSaveResultToVarName, (sValue1.CompareTo(sValue2) != 0).ToString());
                return;
            case "eq":
                engine.SetVariable(sSaveResultToVarName, (sValue1.CompareTo(sValue2) == 0).ToString());
                return;
            case "le":
                engine.SetVariable(sSaveResultToVarName, (sValue1.CompareTo(sValue2) <= 0).ToString());
                return;
            case "lt":
                engine.SetVariable(sSaveResultToVarName, (sValue1.CompareTo(sValue2) < 0).ToString());
                return;
            case "ge":
                engine.SetVariable(sSaveResultToVarName, (sValue1.CompareTo(sValue2) >= 0).ToString());
                return;
            case "gt":
                engine.SetVariable(sSaveResultToVarName, (sValue1.CompareTo(sValue2) > 0).ToString());
                return;
        }
    }

}
