/*
 * Pulls values out of a JSON document with a JSONPath query and writes them, joined by a
 * separator, to a file, a variable or both, optionally with the match count. Input is either the
 * text of a variable whose name starts with p_ or r_, or a file read from disk. The success,
 * result and error variables are reset before the query runs, so after a failure success reads
 * false and the result is empty. The catch hands the exception to the engine's SetError together
 * with the report flag and the error variable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zalvavia.Workflow.Extension.XmlGeneric
{
    public class RetrieveDataFromJsonAction : IWorkflowExtensionAction
    {
        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            "save_error_to",
            "save_success_to",
            "report_error",
            "save_result_to_file",
            "save_result_to_var",
            "json_file",
            "json_path",
            "save_result_count_to",
            "result_separator",
            "no_json_parse",
        };

        private readonly IWorkflowEngine _engine;
        private readonly ILogger<RetrieveDataFromJsonAction> _logger;

        public RetrieveDataFromJsonAction(IWorkflowEngine engine, ILogger<RetrieveDataFromJsonAction> logger)
        {
            _engine = engine;
            _logger = logger;
        }

        public string Id => ActionIds.RetrieveDataFromJson.ToString();

        // Grouping in action selection dropdown
        public string Category => "XML";

        // Grouping in action dropdown list
        public string Subject => "General";

        // Human readable name of extension
        public string Name => "Retrieve Data from JSON";

        // check if license is valid. This extension has no own licensing check
        public string LicenseKey => "XML";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            var saveResultToFile = parameters.GetParameterResolved("save_result_to_file", false).Trim();
            var saveResultToVar = parameters.GetParameterResolved("save_result_to_var", false).Trim();
            var saveSuccessTo = parameters.GetParameterResolved("save_success_to", false).Trim();
            var reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, bool.FalseString));
            var saveErrorTo = parameters.GetParameterResolved("save_error_to", false).Trim();
            var jsonFile = parameters.GetParameterResolved("json_file", false).Trim();
            var jsonPath = parameters.GetParameterResolved("json_path", false).Trim();
            // Picks a parse with date conversion off and lower-cased booleans, instead of
            // Json.NET's default token parsing.
            var noJsonParse = _engine.BoolFromString(parameters.GetParameterResolved("no_json_parse", false, bool.FalseString).Trim());
            var saveResultCountTo = parameters.GetParameterResolved("save_result_count_to", false).Trim();
            var resultSeparator = parameters.GetParameterResolved("result_separator", false);

            if (!string.IsNullOrEmpty(saveSuccessTo))
            {
                // Set to "false" first, so any failure below leaves it false; only the last step
                // of the try sets "true".
                _engine.SetVariable(saveSuccessTo, bool.FalseString.ToLower());
            }

            if (!string.IsNullOrEmpty(saveResultToVar))
            {
                _engine.SetVariable(saveResultToVar, "");
            }

            if (!string.IsNullOrEmpty(saveErrorTo))
            {
                _engine.SetVariable(saveErrorTo, "");
            }

            if (string.IsNullOrEmpty(resultSeparator))
            {
                // Only a null or empty value falls back to a comma; a separator made of spaces is
                // kept as given.
                resultSeparator = ",";
            }

            var jsonFileContent = "";
            // A name starting with p_ or r_ is read as a variable. If that yields empty text, the
            // name itself is tried as a file path below. So json_file "r_data" with an empty
            // variable ends in "JSON file not found." unless a file of that name exists.
            if (jsonFile.StartsWith("p_") || jsonFile.StartsWith("r_"))
            {
                jsonFileContent = _engine.GetVariable(jsonFile, "");
            }

            try
            {
                if (string.IsNullOrEmpty(jsonPath))
                {
                    throw new Exception(_engine.Localization.GetWithDefault("i18n_txt_rpt_error_missing_jsonpath",
                        "JSONPath not specified."));
                }

                string jsonFileAsString;
                if (string.IsNullOrEmpty(jsonFileContent))
                {
                    if (!File.Exists(jsonFile))
                    {
                        throw new Exception(_engine.Localization.GetWithDefault("i18n_txt_rpt_error_missing_json_file",
                            "JSON file not found."));
                    }

                    // StreamReader detects a byte order mark and otherwise reads UTF-8.
                    using (var sr = new StreamReader(jsonFile))
                    {
                        jsonFileAsString = sr.ReadToEnd();
                    }
                }
                else
                {
                    jsonFileAsString = jsonFileContent;
                }

                var extractedJson = "";
                List<JToken> selectedTokens;
                if (noJsonParse)
                {
                    // Date-like strings stay as their exact text instead of becoming DateTime
                    // values that would be reformatted. A JSON text of null gives null and so an
                    // empty token list.
                    var jsonContent = JsonConvert.DeserializeObject<JObject>(jsonFileAsString, new JsonSerializerSettings{DateParseHandling = DateParseHandling.None});
                    selectedTokens = jsonContent?.SelectTokens(jsonPath).ToList() ?? new List<JToken>();
                    foreach (var tokenRaw in selectedTokens)
                    {
                        // JValue.ToString prints strings without quotes and booleans as True or
                        // False; objects and arrays come out as indented JSON. The lower-casing
                        // also turns a JSON string "True" into true.
                        var token = tokenRaw.ToString();
                        if (token is "True" or "False")
                        {
                            token = token.ToLower();
                        }
                        extractedJson += token + resultSeparator;
                    }

                    if (selectedTokens.Count > 0)
                    {
                        // Strips the trailing separator by its full length: tokens 1, 2, 3 with
                        // ";;" build "1;;2;;3;;" and end as "1;;2;;3".
                        extractedJson = extractedJson.Remove(extractedJson.Length - resultSeparator.Length);
                    }
                }
                else
                {
                    // JToken.Parse accepts any root token and uses default date handling.
                    // string.Join calls ToString on each token, so booleans stay True and False
                    // here.
                    selectedTokens = JToken.Parse(jsonFileAsString).SelectTokens(jsonPath).ToList();
                    extractedJson = string.Join(resultSeparator, selectedTokens);
                }

                if (!string.IsNullOrEmpty(saveResultCountTo))
                {
                    // The count is stored even when it is zero.
                    _engine.SetVariable(saveResultCountTo, selectedTokens.Count);
                }

                if (!string.IsNullOrEmpty(saveResultToFile))
                {
                    // WriteAllText replaces an existing file, and an empty result still writes an
                    // empty file.
                    File.WriteAllText(saveResultToFile, extractedJson);
                }

                if (!string.IsNullOrEmpty(saveResultToVar))
                {
                    _engine.SetVariable(saveResultToVar, extractedJson);
                }

                if (!string.IsNullOrEmpty(saveSuccessTo))
                {
                    _engine.SetVariable(saveSuccessTo, bool.TrueString.ToLower());
                }
            }
            catch (Exception e)
            {
                // A missing JSONPath or file, invalid JSON or JSONPath, and write failures all end
                // here, after success was already set to false.
                _engine.SetError(_logger, action, e, "Error while retrieving data from JSON", reportError, saveErrorTo);
            }
        }
    }
}
