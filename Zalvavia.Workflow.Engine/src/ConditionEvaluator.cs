namespace Zalvavia.Workflow.Engine
{
    using Zalvavia.Workflow.Engine.Extensions;
    using Microsoft.Extensions.Logging;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Provides functionality to evaluate condition expression an return the result as a boolean
    /// </summary>
    public class ConditionEvaluator : IConditionEvaluator
    {
        private readonly ILogger<ConditionEvaluator> _logger;
        private readonly IBooleanEvaluator _booleanEvaluator;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConditionEvaluator" /> class.
        /// </summary>
        /// <param name="logger">The logger instance.</param>
        /// <param name="booleanEvaluator">The boolean evaluator instance.</param>
        public ConditionEvaluator(ILogger<ConditionEvaluator> logger, IBooleanEvaluator booleanEvaluator)
        {
            _logger = logger;
            _booleanEvaluator = booleanEvaluator;
        }

        /// <inheritdoc />
        public bool EvaluateCondition(
            IEngineContainer engine,
            string conditionExpression,
            string? conditionHelp = null,
            IParameters? modParams = null,
            bool isDebugLogOnly = false)
        {
            // A null or empty condition places no restriction on the step, so it counts as true
            // before anything else runs.
            if (string.IsNullOrEmpty(conditionExpression))
            {
                // An empty condition string evaluates to 'true'
                return true;
            }

            var expression = conditionExpression;

            // 1. Because the modParams contain unresolved place holders for modParams and variables itself, we need a special treatment, because we
            // cannot just replace them with their value - this can cause changes in the syntax that would cause to hickups during the evaluation.
            // We temporarily replace modParams with a place holder value that does not interfere with any other part of conditions expressions and
            // insert the orginal values into the condition expression after all synctax is evaluated.

            // First, find all num-only modParams (e.g. $[1],$[2] ...)
            var modParamPlaceholders = new List<Tuple<string, string>>();
            // Each outer mod-param reference becomes a 32-hex-digit GUID ("N" format), which has
            // no brackets, commas or '$'. The comma and ']' searches in the later steps therefore
            // cannot be thrown off by the reference's own syntax. Each pair keeps the placeholder
            // first and the original text second.
            expression = RegularExpressions.OuterModParamsReferences().Replace(expression, match =>
                   {
                       // A new GUID per match means that two identical references still get
                       // distinct placeholders. Restoring them swaps each one back to its own
                       // text.
                       var placeholder = new Tuple<string, string>(Guid.NewGuid().ToString("N"), match.Value);
                       modParamPlaceholders.Add(placeholder);
                       return placeholder.Item1;
                   });

            // 2. Resolve all condition extension functions that use the regex syntax
            // Example: is_match[regex=$\{+((year|month|day|hour|minute)[\+\-]\d+)\}+,value=$\{+xxxxxx\}+]
            expression = ResolveRegexMatches(engine, expression, modParams, modParamPlaceholders);

            // 3. Resolve all other condition extension functions
            // Example: eq_num[$\{dataextractionlog:datefrom:hour($[1])}],14]
            expression = ResolveCompare(engine, expression, modParams, modParamPlaceholders);

            // 4. Now resolve remaining modparams or variables
            expression = ResolveModParamsAndVariables(engine, expression, modParams, modParamPlaceholders, false);

            // 5. Write verbose-logging
            _logger.Log(isDebugLogOnly ? LogLevel.Debug : LogLevel.Information, "{conditionExpression} ==> {conditionResolved} ({conditionHelp})", conditionExpression, expression, conditionHelp ?? "?");

            // 6. Last, evaluate boolean-expression with the boolean evaluator
            return _booleanEvaluator.Evaluate(ReplaceNonBoolElements(expression, false.ToString()));
        }

        /// <summary>
        /// Resolves the mod params and variables.
        /// </summary>
        /// <param name="engine">The engine.</param>
        /// <param name="inputString">The input string.</param>
        /// <param name="modParams">The mod params.</param>
        /// <param name="modParamPlaceholders">The mod-parameter placeholders list.</param>
        /// <param name="isRegExContext">A boolean value that determines, whether the resolved variables and parameters are used in a regex context (if so, the text may need to be escaped).</param>
        /// <returns>The resolved string.</returns>
        private static string ResolveModParamsAndVariables(IEngineContainer engine, string inputString, IParameters? modParams, List<Tuple<string, string>> modParamPlaceholders, bool isRegExContext)
        {
            var retVal = inputString;

            // Re-replace the mod params
            foreach (var placeholder in modParamPlaceholders)
            {
                // The original references are put back before resolving, so every substring cut
                // out by the later steps gets its mod-params resolved with the same text the
                // author wrote. Placeholders that are not present in this substring leave it
                // unchanged.
                retVal = retVal.Replace(placeholder.Item1, placeholder.Item2);
            }

            // At last, resolve all remaining variables and parameters
            retVal = engine.ResolveVariables(retVal, isRegExContext, modParams);

            return retVal;
        }

        /// <summary>
        /// Resolve all condition extension functions that use the regex syntax
        /// </summary>
        /// <param name="engine">The engine.</param>
        /// <param name="expression">The expression.</param>
        /// <param name="modParams">The parameter array.</param>
        /// <param name="modParamPlaceholders">The mod-parameter placeholders list.</param>
        /// <returns>The expression with no more occurrences of regex syntax-based functions.</returns>
        /// <remarks>
        /// Examples for functions with the regex syntax:
        ///   is_match[regex=$\{+((year|month|day|hour|minute)[\+\-]\d+)\}+,value=$\{+xxxxxx\}+]
        /// Because the contained expressions contain additional '[' and ']', we have to use string operations instead of a regex.
        /// </remarks>
        private string ResolveRegexMatches(IEngineContainer engine, string expression, IParameters? modParams, List<Tuple<string, string>> modParamPlaceholders)
        {
            var orgExpression = expression;
            try
            {
                var idx = expression.IndexOf("is_match[regex=", StringComparison.Ordinal);
                while (idx >= 0)
                {
                    // The regex part ends at the first ",value=" after the function start, so the
                    // pattern itself must not contain that sequence.
                    var splitPos1 = expression.IndexOf(",value=", idx, StringComparison.Ordinal);

                    // Get regex-expression between 'regex=' and ',value='
                    var regexStr = expression.Substring(idx + "is_match[regex=".Length, splitPos1 - idx - "is_match[regex=".Length);
                    // Passing true marks this text as regex context, so resolved values can be
                    // escaped before they become part of the pattern.
                    regexStr = ResolveModParamsAndVariables(engine, regexStr, modParams, modParamPlaceholders, true);

                    // The pattern is built only after resolution. An invalid pattern throws here
                    // and ends in the catch block, which drops every is_match replacement made so
                    // far.
                    var regex = new Regex(regexStr);

                    // Get value-expression between ',value=' and ']'
                    var splitPos2 = expression.IndexOf("]", splitPos1 + ",value=".Length, StringComparison.Ordinal);
                    var valueStr = expression.Substring(splitPos1 + ",value=".Length, splitPos2 - splitPos1 - ",value=".Length);
                    valueStr = ResolveModParamsAndVariables(engine, valueStr, modParams, modParamPlaceholders, false);

                    // Evaluate and replace the 'is_match' occurence with a boolean expression
                    if (regex.IsMatch(valueStr))
                    {
                        // The result is padded with a blank on each side so it cannot fuse with
                        // neighbouring text. For example "a&&is_match[...]" becomes "a&& True ".
                        expression = expression.Substring(0, idx) + " " + true.ToString() + " " + expression.Substring(splitPos2 + "]".Length);
                    }
                    else
                    {
                        expression = expression.Substring(0, idx) + " " + false.ToString() + " " + expression.Substring(splitPos2 + "]".Length);
                    }

                    // The search starts again from the beginning of the rewritten string because
                    // the earlier indexes are stale. The loop ends once no "is_match[regex=" text
                    // remains.
                    idx = expression.IndexOf("is_match[regex=", StringComparison.Ordinal);
                }

                return expression;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error resolving regular expression in condition expression: {orgExpression}", orgExpression);
                return orgExpression;
            }
        }

        /// <summary>
        /// Resolve all condition extension functions for comparing values
        /// </summary>
        /// <param name="engine">The engine.</param>
        /// <param name="expression">The expression.</param>
        /// <param name="modParams">The parameter array.</param>
        /// <param name="modParamPlaceholders">The mod-parameter placeholders list.</param>
        /// <returns>The expression with no more occurrences of comparison functions.</returns>
        /// <remarks>
        /// Examples for comparation functions with fixed syntax for a start and an end tag - e.g.:
        ///   eq_num[$\{dataextractionlog:datefrom:hour($[1])}],14]
        /// Because the contained expressions contain additional '[' and ']', we have to use string operations instead of a regex.
        /// </remarks>
        private string ResolveCompare(IEngineContainer engine, string expression, IParameters? modParams, List<Tuple<string, string>> modParamPlaceholders)
        {
            var orgExpression = expression;
            try
            {
                // Each function name is handled completely, meaning every occurrence of it, before
                // the next name is searched. "contains[" does not match inside "contains_nocase[",
                // because the character after "contains" differs.
                foreach (var compareFunc in "eq_num[|le_num[|lt_num[|ne_num[|gt_num[|ge_num[|eq_str[|le_str[|lt_str[|ne_str[|gt_str[|ge_str[|contains[|contains_nocase[|exists[".Split('|'))
                {
                    var idx = expression.IndexOf(compareFunc, StringComparison.Ordinal);
                    while (idx >= 0)
                    {
                        // The first argument runs from the bracket to the first comma, and the
                        // second runs to the next ']'. Neither raw argument may therefore contain
                        // a comma, and the first may not contain ']'. For example "eq_num[ 14,14]"
                        // gives " 14" and "14".
                        var splitPos1 = expression.IndexOf(",", idx, StringComparison.Ordinal);
                        var splitPos2 = expression.IndexOf("]", splitPos1 + ",".Length, StringComparison.Ordinal);
                        if (compareFunc.Equals("exists["))
                        {
                            // exists takes a single argument that ends at the first ']', so its
                            // argument is the name between the brackets.
                            splitPos1 = expression.IndexOf("]", idx, StringComparison.Ordinal);
                            splitPos2 = splitPos1;
                        }

                        string value1 = string.Empty;
                        string value2 = string.Empty;
                        // Both arguments are resolved separately after they are cut out, so
                        // resolved values cannot shift the split positions.
                        value1 = expression.Substring(idx + compareFunc.Length, splitPos1 - idx - compareFunc.Length);
                        value1 = ResolveModParamsAndVariables(engine, value1, modParams, modParamPlaceholders, false);
                        if (!compareFunc.Equals("exists["))
                        {
                            value2 = expression.Substring(splitPos1 + ",".Length, splitPos2 - splitPos1 - ",".Length);
                            value2 = ResolveModParamsAndVariables(engine, value2, modParams, modParamPlaceholders, false);
                        }

                        bool isTrue;
                        switch (compareFunc)
                        {
                            case "eq_num[":
                                {
                                    double num1;
                                    double num2;
                                    try
                                    {
                                        // The en-US culture is used so that '.' is always the
                                        // decimal separator, whatever the server culture is. For
                                        // example "14.5" becomes 14.5.
                                        num1 = Convert.ToDouble(value1, new CultureInfo("en-US"));
                                    }
                                    catch
                                    {
                                        // The break leaves the switch with isTrue set to false. A
                                        // non-numeric argument makes every numeric comparison
                                        // false, including ne_num.
                                        isTrue = false; // Do not throw an exception, simply stop evaluation this expression
                                        break;
                                    }

                                    try
                                    {
                                        num2 = Convert.ToDouble(value2, new CultureInfo("en-US"));
                                    }
                                    catch
                                    {
                                        isTrue = false; // Do not throw an exception, simply stop evaluation this expression
                                        break;
                                    }

                                    // The values are compared as doubles, so "14" and "14.0" are
                                    // equal under eq_num.
                                    isTrue = num1 == num2;
                                    break;
                                }

                            case "ne_num[":
                                {
                                    double num1;
                                    double num2;
                                    try
                                    {
                                        num1 = Convert.ToDouble(value1, new CultureInfo("en-US"));
                                    }
                                    catch
                                    {
                                        isTrue = false; // Do not throw an exception, simply stop evaluation this expression
                                        break;
                                    }

                                    try
                                    {
                                        num2 = Convert.ToDouble(value2, new CultureInfo("en-US"));
                                    }
                                    catch
                                    {
                                        isTrue = false; // Do not throw an exception, simply stop evaluation this expression
                                        break;
                                    }

                                    isTrue = num1 != num2;
                                    break;
                                }

                            case "le_num[":
                                {
                                    double num1;
                                    double num2;
                                    try
                                    {
                                        num1 = Convert.ToDouble(value1, new CultureInfo("en-US"));
                                    }
                                    catch
                                    {
                                        isTrue = false; // Do not throw an exception, simply stop evaluation this expression
                                        break;
                                    }

                                    try
                                    {
                                        num2 = Convert.ToDouble(value2, new CultureInfo("en-US"));
                                    }
                                    catch
                                    {
                                        isTrue = false; // Do not throw an exception, simply stop evaluation this expression
                                        break;
                                    }

                                    isTrue = num1 <= num2;
                                    break;
                                }

                            case "lt_num[":
                                {
                                    double num1;
                                    double num2;
                                    try
                                    {
                                        num1 = Convert.ToDouble(value1, new CultureInfo("en-US"));
                                    }
                                    catch
                                    {
                                        isTrue = false; // Do not throw an exception, simply stop evaluation this expression
                                        break;
                                    }

                                    try
                                    {
                                        num2 = Convert.ToDouble(value2, new CultureInfo("en-US"));
                                    }
                                    catch
                                    {
                                        isTrue = false; // Do not throw an exception, simply stop evaluation this expression
                                        break;
                                    }

                                    isTrue = num1 < num2;
                                    break;
                                }

                            case "ge_num[":
                                {
                                    double num1;
                                    double num2;
                                    try
                                    {
                                        num1 = Convert.ToDouble(value1, new CultureInfo("en-US"));
                                    }
                                    catch
                                    {
                                        isTrue = false; // Do not throw an exception, simply stop evaluation this expression
                                        break;
                                    }

                                    try
                                    {
                                        num2 = Convert.ToDouble(value2, new CultureInfo("en-US"));
                                    }
                                    catch
                                    {
                                        isTrue = false; // Do not throw an exception, simply stop evaluation this expression
                                        break;
                                    }

                                    isTrue = num1 >= num2;
                                    break;
                                }

                            case "gt_num[":
                                {
                                    double num1;
                                    double num2;
                                    try
                                    {
                                        num1 = Convert.ToDouble(value1, new CultureInfo("en-US"));
                                    }
                                    catch
                                    {
                                        isTrue = false; // Do not throw an exception, simply stop evaluation this expression
                                        break;
                                    }

                                    try
                                    {
                                        num2 = Convert.ToDouble(value2, new CultureInfo("en-US"));
                                    }
                                    catch
                                    {
                                        isTrue = false; // Do not throw an exception, simply stop evaluation this expression
                                        break;
                                    }

                                    isTrue = num1 > num2;
                                    break;
                                }

                            case "eq_str[":
                                {
                                    // This is an ordinal, case-sensitive equality check, unlike
                                    // the ordering checks below.
                                    isTrue = value1.Equals(value2);
                                    break;
                                }

                            case "ne_str[":
                                {
                                    isTrue = !value1.Equals(value2);
                                    break;
                                }

                            case "le_str[":
                                {
                                    // string.CompareTo orders by the current culture, not
                                    // ordinally, so the outcome of the le/lt/ge/gt string checks
                                    // can depend on the host culture.
                                    isTrue = value1.CompareTo(value2) <= 0;
                                    break;
                                }

                            case "lt_str[":
                                {
                                    isTrue = value1.CompareTo(value2) < 0;
                                    break;
                                }

                            case "ge_str[":
                                {
                                    isTrue = value1.CompareTo(value2) >= 0;
                                    break;
                                }

                            case "gt_str[":
                                {
                                    isTrue = value1.CompareTo(value2) > 0;
                                    break;
                                }

                            case "contains[":
                                {
                                    isTrue = value1.Contains(value2);
                                    break;
                                }

                            case "contains_nocase[":
                                {
                                    // Both sides are lower-cased with the current culture before
                                    // the substring test.
                                    isTrue = value1.ToLower().Contains(value2.ToLower());
                                    break;
                                }

                            case "exists[":
                                {
                                    // The check uses the argument text after resolution as the
                                    // variable name.
                                    isTrue = engine.VariableExists(value1);
                                    break;
                                }

                            default:
                                {
                                    isTrue = false;
                                    break;
                                }
                        }

                        // Evaluate and replace the comparison function with a boolean expression (keep a blank to the left and right, because other text
                        // might otherwise stick together with the replacement)
                        if (isTrue)
                        {
                            expression = expression.Substring(0, idx) + " " + true.ToString() + " " + expression.Substring(splitPos2 + "]".Length);
                        }
                        else
                        {
                            expression = expression.Substring(0, idx) + " " + false.ToString() + " " + expression.Substring(splitPos2 + "]".Length);
                        }

                        // The search restarts from the start after each rewrite because the
                        // replacement changes the string length.
                        idx = expression.IndexOf(compareFunc, StringComparison.Ordinal);
                    }
                }

                return expression;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error resolving compare operations in condition expression: {orgExpression}", orgExpression);
                return orgExpression;
            }
        }

        /// <summary>
        /// Replaces all elements that are not boolean anymore (variables and external parameters) with another value.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <param name="replaceWith">A boolean replacement value for all non-boolean expressions.</param>
        /// <returns>A new expression that contains only boolean values and refs.</returns>
        private string ReplaceNonBoolElements(string expression, string replaceWith)
        {
            // The replacement is repeated until a pass finds nothing, which covers references that
            // only form once inner ones have been replaced.
            var anythingChanged = true;
            while (anythingChanged)
            {
                anythingChanged = false;
                expression = RegularExpressions.VariableReference().Replace(expression, _ =>
                {
                    anythingChanged = true;
                    return replaceWith;
                });
            }

            return expression;
        }
    }
}
