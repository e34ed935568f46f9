/*
 * Reads an XML config file and copies every named "setting" element into an engine variable of the
 * same name. Names in variables_ignored are skipped. Names in variables_required that never appear
 * are reported as missing. Empty values can be reported according to report_empty_as_error.
 * Success is preset to "true" and error to "". Problems flip success to "false" and write a
 * message, and load or parse failures go to engine.HandleError.
 */
using System.Xml;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.Utilities
{
    /// <summary>
    /// ReadProfileConfigAction
    /// </summary>
    /// <seealso cref="IWorkflowExtensionAction" />
    public class ReadProfileConfigAction(
        IWorkflowEngine engine) : IWorkflowExtensionAction
    {
        public IEnumerable<string> Parameters { get; } =
            new HashSet<string>
            {
                "config_file",
                "variables_required",
                "variables_ignored",
                "save_success_to",
                "report_error",
                "save_error_to",
                "report_empty_as_error",
            };

        public string Id => ActionIds.ReadProfileConfig.ToString();

        public string Category => "Tools and Utilities";

        public string Subject => "Profile Config";

        public string Name => "Read Profile Config File";

        public string LicenseKey => "General";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            var configFile = parameters.GetParameterResolved("config_file", defaultValue: string.Empty);
            var requiredVars = parameters.GetParameterResolved("variables_required", defaultValue: string.Empty);
            // The default ignore list is "md5". Giving variables_ignored replaces that default
            // rather than adding to it.
            var ignoredVars = parameters.GetParameterResolved("variables_ignored", defaultValue: "md5");
            var reportError = engine.BoolFromString(parameters.GetParameterResolved("report_error", defaultValue: "false"));
            var saveErrorTo = (parameters.GetParameterResolved("save_error_to", defaultValue: string.Empty)).Trim();
            var saveSuccessTo = (parameters.GetParameterResolved("save_success_to", defaultValue: string.Empty)).Trim();
            // Kept as a string because it has two modes. If BoolFromString reads it as true, every
            // empty setting is flagged. Otherwise the literal "required", in any case, flags only
            // empty settings that are also required.
            var reportEmptyAsError = parameters.GetParameterResolved("report_empty_as_error", defaultValue: "false");

            if (!string.IsNullOrEmpty(saveErrorTo))
            {
                engine.SetVariable(saveErrorTo, string.Empty);
            }

            if (!string.IsNullOrEmpty(saveSuccessTo))
            {
                engine.SetVariable(saveSuccessTo, "true");
            }

            // An empty config_file skips this check. It then fails in Load below and is handled by
            // the catch.
            if (!string.IsNullOrEmpty(configFile) && !File.Exists(configFile))
            {
                engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, subject: string.Empty, wrappedErrorText: $"{configFile}{engine.Localization.AddWrapper("i18n_does_not_exist")}");
                return;
            }
            try
            {
                var configFileObj = new XmlDocument();
                // With no resolver, external resources the XML refers to (such as DTDs or
                // entities) are not fetched.
                configFileObj.XmlResolver = null;
                configFileObj.Load(configFile);
                List<string> configIgnoredVars = [];
                // Entries are split on commas and trimmed, so "a, b" yields "a" and "b".
                configIgnoredVars.AddRange(ignoredVars.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));

                List<string> configRequiredVars = [];
                // Entries are removed from this list as matching settings are found. Whatever
                // remains afterwards is the set of missing required names.
                configRequiredVars.AddRange(requiredVars.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));

                List<string> configEmptyVars = [];

                // get all settings from config
                var configSettings = configFileObj.SelectNodes("//setting[@name]");
                if (configSettings != null)
                    foreach (XmlNode config in configSettings)
                    {
                        // The XPath guarantees a name attribute. The "" fallback only guards the
                        // nullable access.
                        var variableName = config.Attributes?["name"]?.Value ?? string.Empty;
                        // Contains is case-sensitive, so "MD5" is not ignored by the default
                        // "md5". A required name that is also ignored is never removed, so it is
                        // always reported as missing.
                        if (!configIgnoredVars.Contains(variableName))
                        {
                            if (string.IsNullOrEmpty(config.InnerText))
                            {
                                if (engine.BoolFromString(reportEmptyAsError))
                                {
                                    configEmptyVars.Add(variableName);
                                }
                                else if (reportEmptyAsError.Equals("required", StringComparison.InvariantCultureIgnoreCase) && configRequiredVars.Contains(variableName))
                                {
                                    configEmptyVars.Add(variableName);
                                }

                            }
                            // List.Remove deletes only the first match. If "host,host" is required
                            // and only one setting is named host, one "host" remains and is
                            // reported missing.
                            if (configRequiredVars.Contains(variableName))
                            {
                                configRequiredVars.Remove(variableName);

                            }
                            // Empty values are still assigned. A setting name repeated in the file
                            // overwrites the earlier value with the later one.
                            engine.SetVariable(variableName, config.InnerText);
                        }
                    }

                var message = string.Empty;
                if (configRequiredVars.Count > 0)

                {
                    if (reportError)
                    {
                        foreach (var variableName in configRequiredVars!)
                        {
                            engine.Reporting.AddFinding(action,
                                subjectDetailsText: engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_error_missing_variables", defaultTranslation: "Missing Variables"),
                                overrideActivitySubject: false,
                                useRawText: false,
                                allowDuplicates: false,
                                findingItems: variableName);
                        }
                    }

                    if (!string.IsNullOrEmpty(saveSuccessTo))
                    {
                        engine.SetVariable(saveSuccessTo, "false");
                    }

                    // The message text is fixed English. Only the report findings are localized.
                    message = $"Missing variables: {string.Join(", ", configRequiredVars)}";

                    if (!string.IsNullOrEmpty(saveErrorTo))
                    {
                        engine.SetVariable(saveErrorTo, message);
                    }

                }

                if (configEmptyVars.Count > 0)
                {
                    if (reportError)
                    {
                        foreach (var variableName in configEmptyVars)
                        {
                            engine.Reporting.AddFinding(action,
                                subjectDetailsText: engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_error_empty_variables", defaultTranslation: "Empty Variables"),
                                overrideActivitySubject: false,
                                useRawText: false,
                                allowDuplicates: false,
                                findingItems: variableName);
                        }
                    }

                    if (!string.IsNullOrEmpty(saveSuccessTo))
                    {
                        engine.SetVariable(saveSuccessTo, "false");
                    }

                    // Both parts are joined with "|". For example a missing host and an empty port
                    // give "Missing variables: host|Empty variables: port".
                    message += (!string.IsNullOrEmpty(message) ? "|" : "")
                        + $"Empty variables: {string.Join(", ", configEmptyVars)}";

                    if (!string.IsNullOrEmpty(saveErrorTo))
                    {
                        engine.SetVariable(saveErrorTo, message);
                    }

                }
            }
            catch (Exception exn)
            {
                // Variables already assigned before the exception stay set. Only the success and
                // error outputs are handed to HandleError.
                engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, subject: string.Empty,
                    wrappedErrorText: engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_error_loading_config_file", defaultTranslation: "Error reading config file "),
                    exc: exn);
            }
        }
    }
}
