/*
 * These are the "General" workflow actions: date arithmetic, date differences, regex checks,
 * setting string, integer, double and XML-style variables, removing and listing variables, and
 * escaping text for use as a regex. Each public action is exported under the MEF contract
 * "MethodExport" and carries a WorkflowExtensionExport attribute with its id, category, subject,
 * check name and parameter list. Every action follows the same path. It calls
 * Extension.GetActionParamsIndex to pick the activity implementation whose ActionParameters apply,
 * then resolves each value with Extension.GetParamResolved against those parameters and modParams.
 * It writes results through Extension.SetVariable and reports through Extension.Finding or
 * Extension.HandleError. The imported _profileData and _runtimeData are touched directly only by
 * RemoveVariable and GetVariables.
 */
using System;
using System.Linq;
using ZALVAVIA.Automator.Globals;

namespace ZALVAVIA.Automator {
    public partial class WorkflowExtension_General {
        #region Private members

        /// <summary>
        /// Win32 shell API binding that reports whether a path string names a network resource.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("shlwapi.dll", EntryPoint = "PathIsNetworkPath")]
        static extern bool PathIsNetworkPath(string pszPath);

        /// <summary>
        /// MEF imports, filled in when a composition container composes this part; until then they
        /// keep their default value.
        /// </summary>
        [System.ComponentModel.Composition.Import]
        private System.ComponentModel.Composition.Hosting.CompositionContainer _myCC = default;
        [System.ComponentModel.Composition.Import]
        private IProfileData _profileData = default;
        [System.ComponentModel.Composition.Import]
        private IWorkflowRuntimeData _runtimeData = default;
        [System.ComponentModel.Composition.Import]
        private ILicenseData _licenseData = default;

        /// <summary>
        /// Shared helper through which every action in this class resolves parameters, sets
        /// variables and raises findings and errors.
        /// </summary>
        private ZALVAVIA.Automator.Globals.Extension Extension;

        /// <summary>
        /// Static, so one dictionary is shared by every instance of this class.
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, System.Int32> _maxFileSize = new System.Collections.Generic.Dictionary<string, int>();

        // Parameter names
        private const string P_PATH = "path";
        private const string P_FILE = "file";
        private const string P_FILTER = "filter";
        private const string P_CHECK_MODE = "check_mode";
        private const string P_CHECK_TYPE = "check_type";
        private const string P_SYNTAX = "syntax";
        private const string P_SAVE_RESULT_TO = "save_result_to";
        private const string P_SAVE_SUCCESS_TO = "save_success_to";
        private const string P_SAVE_ERROR_TO = "save_error_to";
        private const string P_REPORT_ERROR = "report_error";
        private const string P_REPORT_FINDING = "report_finding";
        private const string P_FINDING_TEXT = "finding_text";
        private const string P_HIDE_FINDINGS = "hide_findings";
        private const string P_SAVE_TO_FILE = "save_to_file";
        private const string P_SAVE_TO_VARIABLE = "save_to_variable";
        private const string P_TEXT = "text";
        private const string P_ENCODING = "encoding";
        private const string P_OVERWRITE_EXISTING_FOLDER = "overwrite_existing_folder";
        private const string P_DATABASE_SUBJECT_CODE = "database_subject_code";
        private const string P_DATABASE_ITEM_ID = "database_item_id";
        private const string P_DATABASE_ITEM_TYPE = "database_item_type";

        // Strings
        private const string CATEGORY = "General";
        private const string SUBJECT_FILES_AND_FOLDERS = "Files and folders";
        private const string SUBJECT_TEXT = "Text";
        #endregion

        #region Variable based workflow extensions

        #region Get Date
        /// <summary>
        /// Writes the current time, optionally converted to a time zone and shifted by day, hour,
        /// minute and second offsets, into a variable as formatted text. The success variable is
        /// set to "true" and the error variable cleared before any work. A normal run therefore
        /// leaves those values, and HandleError overwrites them only when an exception occurs. For
        /// example, add_hours "-3" with format "HH:mm" writes the local time three hours earlier in
        /// 24-hour form.
        /// </summary>
        [System.ComponentModel.Composition.Export("MethodExport")]
        [ZALVAVIA.Automator.WorkflowExtensionExport(Id = "{9751DF14-96D8-4FD6-8B45-CCAA442D0867}",
                                                  Category = CATEGORY,
                                                  Subject = "Variable",
                                                  Check = "Get Date",
                                                  Parameters = "variable,add_days,add_hours,add_minutes,add_seconds,format,time_zone,save_error_to,save_success_to,report_error",
                                                  LicKey = "General"
                                                  )]
        public void GetDate(IWorkflowActivity activity,
                            System.Collections.Generic.Dictionary<string, ActionParam> modParams) {
            var actionParamsIndex = Extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[actionParamsIndex].ActionParameters;
            // The name is trimmed, so surrounding spaces in the parameter do not end up in the
            // variable name.
            var variable = Extension.GetParamResolved("variable", actionParams, modParams, false).Trim();
            var dAdd = Extension.GetParamResolved("add_days", actionParams, modParams, false, "0");
            var hAdd = Extension.GetParamResolved("add_hours", actionParams, modParams, false, "0");
            var minAdd = Extension.GetParamResolved("add_minutes", actionParams, modParams, false, "0");
            var secAdd = Extension.GetParamResolved("add_seconds", actionParams, modParams, false, "0");
            var format = Extension.GetParamResolved("format", actionParams, modParams, false, "yyyy-MM-dd");
            var zone = Extension.GetParamResolved("time_zone", actionParams, modParams, false, "");

            var varSuccess = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams, true, "");
            var varError = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams, true, "");
            var reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, true, "false"));

            // Empty names mean the caller did not ask for status variables, so nothing is written
            // for them.
            if (!string.IsNullOrEmpty(varSuccess))
                Extension.SetVariable(varSuccess, "true");
            if (!string.IsNullOrEmpty(varError))
                Extension.SetVariable(varError, "");
            try {
                // The "yyyy-MM-dd" fallback passed to GetParamResolved does not help when the
                // parameter resolves to an empty string, so this covers that case with the
                // extension's configured default.
                if (string.IsNullOrEmpty(format)) {
                    format = Extension.GetDefaultDateTimeFormat();
                }

                // DateTime.Now is local time; ConvertTime then moves it into the requested zone,
                // and an empty zone keeps local time.
                DateTime now = DateTime.Now;
                if (!string.IsNullOrEmpty(zone)) {
                    // An unknown zone name makes this step throw, which lands in the catch below
                    // and clears the target variable.
                    var timeZone = GetTimeZoneInfo(zone);
                    now = TimeZoneInfo.ConvertTime(now, timeZone);
                }

                // Offsets that are not whole numbers, such as "1.5" or "abc", silently become 0
                // instead of failing the action.
                if (!int.TryParse(dAdd, out int d))
                    d = 0;
                if (!int.TryParse(hAdd, out int h))
                    h = 0;
                if (!int.TryParse(minAdd, out int m))
                    m = 0;
                if (!int.TryParse(secAdd, out int s))
                    s = 0;

                // The user format is spliced into a composite format item, so "dd.MM.yyyy" becomes
                // "{0:dd.MM.yyyy}". A format that breaks the braces makes String.Format throw, and
                // the catch handles that.
                Extension.SetVariable(variable, String.Format("{0:" + format + "}", now.AddDays(d).AddHours(h).AddMinutes(m).AddSeconds(s)));
            } catch (Exception ex) {
                // After the error is reported, the target variable is emptied so no stale date
                // from an earlier run stays in it.
                Extension.HandleError(activity, actionParamsIndex, varSuccess, varError, reportError, "", ex);
                Extension.SetVariable(variable, "");
            }
        }
        #endregion

        #region Get Date Difference
        /// <summary>
        /// Parses two timestamps with the same exact format and stores d2 minus d1 in the chosen
        /// unit, so the result is negative when date1 is later. Totals ("s", "m", "h", "d", with
        /// empty meaning "s") keep fractions. The "p" units ("sp", "mp", "hp", "dp") return only
        /// that component of the span. For a span of 1 hour 30 minutes, "m" gives 90, "h" gives
        /// 1.5, "mp" gives 30 and "hp" gives 1.
        /// </summary>
        [System.ComponentModel.Composition.Export("MethodExport")]
        [ZALVAVIA.Automator.WorkflowExtensionExport(Id = "{87612D83-B255-4D32-B39E-F910EF1E1D30}",
                                                  Category = CATEGORY,
                                                  Subject = "Variable",
                                                  Check = "Get Date/Time Difference",
                                                  Parameters = "date1,date2,save_result_to,format,save_error_to,save_success_to,report_error,result_time_unit,culture",
                                                  LicKey = "General"
                                                  )]
        public void DateDiff(IWorkflowActivity activity,
                             System.Collections.Generic.Dictionary<string, ActionParam> modParams) {
            var actionParamsIndex = Extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[actionParamsIndex].ActionParameters;
            var date1Raw = Extension.GetParamResolved("date1", actionParams, modParams, false).Trim();
            var date2Raw = Extension.GetParamResolved("date2", actionParams, modParams, false).Trim();
            var variable = Extension.GetParamResolved(P_SAVE_RESULT_TO, actionParams, modParams, false, "");
            var format = Extension.GetParamResolved("format", actionParams, modParams, false, "yyyy-MM-dd");
            var result_time_unit = Extension.GetParamResolved("result_time_unit", actionParams, modParams, false, "");

            var varSuccess = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams, true, "");
            var varError = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams, true, "");
            var reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, true, "false"));
            // The culture controls only how the numeric result is written, for example "1,5"
            // instead of "1.5" under a culture with a decimal comma. Parsing always uses the
            // invariant culture.
            var culture = Extension.GetParamResolved("culture", actionParams, modParams, false, "en-US");

            if (!string.IsNullOrEmpty(varSuccess))
                Extension.SetVariable(varSuccess, "true");
            if (!string.IsNullOrEmpty(varError))
                Extension.SetVariable(varError, "");
            try {
                if (string.IsNullOrEmpty(format)) {
                    format = Extension.GetDefaultDateTimeFormat();
                }
                if (string.IsNullOrEmpty(culture)) culture = "en-US";
                // An unknown culture name throws here, before any parsing, and goes to the error
                // handler.
                System.Globalization.CultureInfo culture_info = new System.Globalization.CultureInfo(culture);

                // ParseExact demands that the whole input match the format; a mismatch throws
                // FormatException, handled by the catch.
                DateTime d1 = DateTime.ParseExact(date1Raw, format, System.Globalization.CultureInfo.InvariantCulture);
                DateTime d2 = DateTime.ParseExact(date2Raw, format, System.Globalization.CultureInfo.InvariantCulture);
                TimeSpan diff = d2 - d1;

                // With no result variable the dates are still parsed, so bad input is still
                // reported, but nothing is stored.
                if(!string.IsNullOrEmpty(variable)) {
                    // The two chains test disjoint unit codes, so at most one assignment happens.
                    // An unrecognised code leaves the result variable untouched while success
                    // stays "true".
                    if(string.IsNullOrEmpty(result_time_unit) || result_time_unit.Equals("s")) {
                        Extension.SetVariable(variable, diff.TotalSeconds.ToString(culture_info));
                    } else if(result_time_unit.Equals("m")) {
                        Extension.SetVariable(variable, diff.TotalMinutes.ToString(culture_info));
                    } else if(result_time_unit.Equals("h")) {
                        Extension.SetVariable(variable, diff.TotalHours.ToString(culture_info));
                    } else if(result_time_unit.Equals("d")) {
                        Extension.SetVariable(variable, diff.TotalDays.ToString(culture_info));
                    }

                    if(result_time_unit.Equals("sp")) {
                        Extension.SetVariable(variable, diff.Seconds.ToString(culture_info));
                    } else if(result_time_unit.Equals("mp")) {
                        Extension.SetVariable(variable, diff.Minutes.ToString(culture_info));
                    } else if(result_time_unit.Equals("hp")) {
                        Extension.SetVariable(variable, diff.Hours.ToString(culture_info));
                    } else if(result_time_unit.Equals("dp")) {
                        Extension.SetVariable(variable, diff.Days.ToString(culture_info));
                    }
                }
            } catch (Exception ex) {
                // Errors go only through HandleError; the result variable is not cleared here,
                // unlike GetDate.
                Extension.HandleError(activity, actionParamsIndex, varSuccess, varError, reportError, "", ex);
            }
        }
        #endregion

        #region Check Variable
        /// <summary>
        /// Tests the resolved value of "variable" against value_regex. It stores "True" or "False"
        /// in the success variable and the first match, or an empty string, in save_match_to.
        /// Findings appear only when report_finding is true. On a mismatch, report_match false
        /// gives a short message showing only the pattern, and true gives expected-versus-actual
        /// text. On a match, a finding with the matched text appears only when report_match is also
        /// true.
        /// </summary>
        [System.ComponentModel.Composition.Export("MethodExport")]
        [ZALVAVIA.Automator.WorkflowExtensionExport(Id = "{21587436-B58E-44DE-86C9-9C92C3012655}",
                                                  Category = CATEGORY,
                                                  Subject = "Variable",
                                                  Check = "Check Value",
                                                  Parameters = "variable,value_regex,save_match_to,save_success_to,report_finding,report_match",
                                                  LicKey = "General"
                                                  )]
        public void CheckVariable(IWorkflowActivity activity,
                                  System.Collections.Generic.Dictionary<string, ActionParam> modParams) {
            var actionParamsIndex = Extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[actionParamsIndex].ActionParameters;
            var variable = Extension.GetParamResolved("variable", actionParams, modParams, false);
            var regex = Extension.GetParamResolved("value_regex", actionParams, modParams, true);
            var varMatch = Extension.GetParamResolved("save_match_to", actionParams, modParams, false, "").Trim();
            var varSuccess = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams, false, "").Trim();
            var report = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_FINDING, actionParams, modParams, true, "false"));
            var reportValMatch = Extension.GetParamResolved("report_match", actionParams, modParams, true, "true");
            // An empty report_match counts as true, the same as when the parameter is absent.
            if (string.IsNullOrEmpty(reportValMatch))
                reportValMatch = "true";
            var reportMatch = Misc.BoolFromString(reportValMatch);
            // Test runs stop after parameter resolution, so no regex is built and no variables or
            // findings are written.
            if (activity.IsTest)
                return;
            // The pattern is built without options, so this check is case-sensitive, unlike the
            // Set Value actions. An invalid pattern throws out of this method because nothing here
            // catches it.
            var checkRegex = new System.Text.RegularExpressions.Regex(regex);
            if (!checkRegex.IsMatch(variable)) {
                if (report) {
                    if (!reportMatch)
                        Extension.Finding(activity, actionParamsIndex, I18N.AddWrapper("i18n_txt_rpt_general_variable_mismatch2"), false, Misc.GetReportStringFromRegex(regex));
                    else
                        Extension.Finding(activity, actionParamsIndex, I18N.AddWrapper("i18n_txt_rpt_general_variable_mismatch1"), false, I18N.AddWrapper("i18n_txt_rpt_general_expected") + Misc.GetReportStringFromRegex(regex) + " / " + I18N.AddWrapper("i18n_txt_rpt_general_actual") + variable);
                }
                // These use Boolean.FalseString and TrueString, so the stored text is "False" or
                // "True" with a capital letter, unlike the lowercase "true" written by the date
                // actions.
                if (!string.IsNullOrEmpty(varSuccess))
                    Extension.SetVariable(varSuccess, System.Boolean.FalseString);
            } else {
                if (!string.IsNullOrEmpty(varSuccess))
                    Extension.SetVariable(varSuccess, System.Boolean.TrueString);
                if (reportMatch && report) {
                    Extension.Finding(activity, actionParamsIndex, I18N.AddWrapper("i18n_txt_rpt_general_variable_match"), false, checkRegex.Match(variable).ToString());
                }
            }
            // Match on a non-matching input yields an empty string, so save_match_to is always
            // overwritten, even after a mismatch.
            if (!string.IsNullOrEmpty(varMatch)) {
                Extension.SetVariable(varMatch, checkRegex.Match(variable).ToString());
            }
        }
        #endregion

        #region Remove Variable
        /// <summary>
        /// Deletes a variable by name, looking first in the profile settings and, only when it is
        /// not found there, in the runtime variables. A name present in both is therefore removed
        /// from settings only.
        /// </summary>
        [System.ComponentModel.Composition.Export("MethodExport")]
        [ZALVAVIA.Automator.WorkflowExtensionExport(Id = "{A97E81E4-4571-426C-9024-0CBAF48483A8}",
                                                  Category = CATEGORY,
                                                  Subject = "Variable",
                                                  Check = "Remove Variable",
                                                  Parameters = "variable",
                                                  LicKey = "General"
                                                  )]
        public void RemoveVariable(IWorkflowActivity activity,
                                   System.Collections.Generic.Dictionary<string, ActionParam> modParams) {
            var actionParamsIndex = Extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[actionParamsIndex].ActionParameters;

            var variable = Extension.GetParamResolved("variable", actionParams, modParams, false);

            if (_profileData.Settings.ContainsKey(variable)) {
                _profileData.Settings.Remove(variable);
            }
            else {
                try {
                    // The runtime variable dictionary is shared state, so removal happens under
                    // its ThisLock. The cast requires GetVariables to return a Dictionary<string,
                    // object>. Removing a missing key just returns false.
                    lock (_runtimeData.ThisLock) {
                        ((System.Collections.Generic.Dictionary<string, object>)_runtimeData.GetVariables()).Remove(variable);
                    }
                }
                catch (Exception ex) {
                    // Any failure, such as a failed cast, is only written to the console; the
                    // workflow sees no error or finding.
                    Console.Write(ex.Message);
                }
            }
        }
        #endregion

        #region Set Variable
        /// <summary>
        /// Builds a string through a fixed pipeline and assigns it to one or more variables: trim,
        /// regex extraction, literal replace, prefix, suffix, case change, then assignment. For
        /// value " ab12cd34 " with trim, regex "\d+", match_all and concat "-", the value becomes
        /// "12-34". Replacing "-" with "+" gives "12+34", prefix "n=" gives "n=12+34", and to_upper
        /// gives "N=12+34". Because case conversion comes last, it also changes the prefix and
        /// suffix.
        /// </summary>
        [System.ComponentModel.Composition.Export("MethodExport")]
        [ZALVAVIA.Automator.WorkflowExtensionExport(Id = "{F17195AD-44F0-4B71-B1F9-4ED579C79877}",
                                                  Category = CATEGORY,
                                                  Subject = "Variable",
                                                  Check = "Set Value",
                                                  Parameters = "variable,value,regex,replace_this,replace_with,"+
                                                  "prefix,suffix,report_result,match_all,match_all_concat,"+
                                                  "regex_case_sensitive_mode,case_mode,replace_ignore_case,trim",
                                                  LicKey = "General"
                                                  )]
        public void SetVariable(IWorkflowActivity activity,
                                System.Collections.Generic.Dictionary<string, ActionParam> modParams) {
            var actionParamsIndex = Extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[actionParamsIndex].ActionParameters;
            var variable = Extension.GetParamResolved("variable", actionParams, modParams, false);

            // variable_separator is not in the exported parameter list but is still read; it
            // splits "variable" into several target names.
            var v_sep = Extension.GetParamResolved("variable_separator", actionParams, modParams, false, ",");

            string value = Extension.GetParamResolved("value", actionParams, modParams, false);

            var regex = Extension.GetParamResolved("regex", actionParams, modParams, false);
            var replace_this = Extension.GetParamResolved("replace_this", actionParams, modParams, false, "");
            var replace_with = Extension.GetParamResolved("replace_with", actionParams, modParams, false, "");
            var suffix = Extension.GetParamResolved("suffix", actionParams, modParams, false, "");
            var prefix = Extension.GetParamResolved("prefix", actionParams, modParams, false, "");
            var report = Misc.BoolFromString(Extension.GetParamResolved("report_result", actionParams, modParams, true, "false"));
            var matchAll = Misc.BoolFromString(Extension.GetParamResolved("match_all", actionParams, modParams, true, "false"));
            var matchAllConcat = Extension.GetParamResolved("match_all_concat", actionParams, modParams, false, "");
            var regexCs = Misc.BoolFromString(Extension.GetParamResolved("regex_case_sensitive_mode", actionParams, modParams, true, "false"));
            var replaceIgnoreCase = Misc.BoolFromString(Extension.GetParamResolved("replace_ignore_case", actionParams, modParams, true, "false"));
            var caseMode = Extension.GetParamResolved("case_mode", actionParams, modParams, true, "");
            var trim = Misc.BoolFromString(Extension.GetParamResolved("trim", actionParams, modParams, true, "false"));

            // Only a blank name list is rejected here; individual names are trimmed later when the
            // list is split.
            if (string.IsNullOrEmpty(variable.Trim())) {
                Logger.Error("Missing variable to assign the value");
                return;
            }

            foreach (var item in actionParams) {
                if(item.Key.StartsWith("*")) {
                    var itemValue = Extension.GetParamResolved(item.Key, actionParams, modParams, false, "");
                }
            }

            // An empty joiner would run matches together, so it falls back to ",".
            if (string.IsNullOrEmpty(matchAllConcat))
                matchAllConcat = ",";

            if (trim)
                value = value.Trim();
            
            if (!string.IsNullOrEmpty(regex)) {
                // In single-match mode the value becomes the first match. When nothing matches it
                // becomes an empty string, not the original text.
                if (!matchAll) {
                    // regex_case_sensitive_mode defaults to false, which selects IgnoreCase; only
                    // an explicit true gives a case-sensitive match.
                    value = System.Text.RegularExpressions.Regex.Match(value, regex, regexCs ? System.Text.RegularExpressions.RegexOptions.None : System.Text.RegularExpressions.RegexOptions.IgnoreCase).ToString();
                } else {
                    var matches = "";
                    foreach (var match in System.Text.RegularExpressions.Regex.Matches(value, regex, regexCs ? System.Text.RegularExpressions.RegexOptions.None : System.Text.RegularExpressions.RegexOptions.IgnoreCase)) {
                        // Joining depends on whether the text gathered so far is empty. An empty
                        // match adds nothing, and the separator is left out while the gathered
                        // text is still empty.
                        matches += string.IsNullOrEmpty(matches) ? match.ToString() : matchAllConcat + match.ToString();
                    }
                    value = matches;
                }
            }

            if(!string.IsNullOrEmpty(replace_this)) {
                if (replaceIgnoreCase) {
                    // This overload compares using the current culture, ignoring case; the other
                    // branch is an ordinal, case-sensitive replace.
                    value = value.Replace(replace_this, replace_with, System.StringComparison.CurrentCultureIgnoreCase);
                } else {
                    value = value.Replace(replace_this, replace_with);
                }
            }

            if (!string.IsNullOrEmpty(prefix))
                value = prefix + value;

            if (!string.IsNullOrEmpty(suffix))
                value += suffix;

            // The mode name is matched without regard to case, so "TO_UPPER" works too. ToUpper
            // and ToLower use the current culture.
            if (caseMode.Equals("to_upper", System.StringComparison.InvariantCultureIgnoreCase))
                value = value.ToUpper();

            if (caseMode.Equals("to_lower", System.StringComparison.InvariantCultureIgnoreCase))
                value = value.ToLower();

            if (string.IsNullOrEmpty(v_sep))
                v_sep = ",";

            // RemoveEmptyEntries drops empty names, so "a,,b" assigns to "a" and "b". Every name
            // gets the same value.
            foreach (var vars in variable.Split(new string[] { v_sep }, System.StringSplitOptions.RemoveEmptyEntries)) {
                Extension.SetVariable(vars.Trim(), value);
            }

            // The finding shows the final value after every step of the pipeline.
            if (report)
                Extension.Finding(activity, actionParamsIndex, "", false, value);

        }
        #endregion

        #region Set Variable Integer
        /// <summary>
        /// Sets one or more variables to an integer taken from the value, optionally its first
        /// regex match, then applies a modificator of the form "OPS:n". The first three characters
        /// pick ADD, SUB, MUL or DIV, matched case-sensitively, and the text after the first colon
        /// is the operand. Value "10" with "ADD:5" stores 15, and with "DIV:3" stores 3 because
        /// integer division truncates. An unknown operation leaves the number unchanged.
        /// </summary>
        [System.ComponentModel.Composition.Export("MethodExport")]
        [ZALVAVIA.Automator.WorkflowExtensionExport(Id = "{C7364E2E-0B84-4C2D-A303-FDD135A9CA17}",
                                                  Category = CATEGORY,
                                                  Subject = "Variable",
                                                  Check = "Set Value, Integer",
                                                  Parameters = "variable,value,regex,modificator,report_result,regex_case_sensitive_mode",
                                                  LicKey = "General"
                                                  )]
        public void SetVariableInteger(IWorkflowActivity activity,
                                       System.Collections.Generic.Dictionary<string, ActionParam> modParams) {
            var actionParamsIndex = Extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[actionParamsIndex].ActionParameters;
            var variableName = Extension.GetParamResolved("variable", actionParams, modParams, false);
            var v_sep = Extension.GetParamResolved("variable_separator", actionParams, modParams, false, ",");
            var variableValue = Extension.GetParamResolved("value", actionParams, modParams, false);
            var regex = Extension.GetParamResolved("regex", actionParams, modParams, false);
            var modificator = Extension.GetParamResolved("modificator", actionParams, modParams, false, "");
            var report = Misc.BoolFromString(Extension.GetParamResolved("report_result", actionParams, modParams, true, "false"));
            var regexCs = Misc.BoolFromString(Extension.GetParamResolved("regex_case_sensitive_mode", actionParams, modParams, true, "false"));
            if (!string.IsNullOrEmpty(regex)) {

                // A regex that does not match yields an empty string, which fails the conversion
                // below and is logged.
                variableValue = System.Text.RegularExpressions.Regex.Match(variableValue, regex, regexCs ? System.Text.RegularExpressions.RegexOptions.None : System.Text.RegularExpressions.RegexOptions.IgnoreCase).ToString();
            }
            try {
                // Uses the current culture. Non-numeric text or a value outside the Int32 range
                // throws into the outer catch, and then no variable is written.
                var result = System.Convert.ToInt32(variableValue);

                if (!string.IsNullOrEmpty(modificator)) {
                    var modificatorValue = 0;
                    try {
                        // Without a colon, IndexOf returns -1, so the whole modificator is parsed.
                        // "ADD5" then fails, and the swallowed exception leaves the operand at 0.
                        modificatorValue = System.Convert.ToInt32(modificator.Substring(modificator.IndexOf(":") + 1));
                    } catch { }

                    // A modificator shorter than three characters makes Substring throw; the outer
                    // catch logs it and nothing is stored.
                    var operation = modificator.Substring(0, 3);
                    switch (operation) {
                        case "ADD":
                            result += modificatorValue;
                            break;
                        case "SUB":
                            result -= modificatorValue;
                            break;
                        case "MUL":
                            result *= modificatorValue;
                            break;
                        case "DIV":
                            // An operand of 0 throws DivideByZeroException here, so "DIV:0" or an
                            // unparsable DIV operand is logged and nothing is stored.
                            result /= modificatorValue;
                            break;
                    }
                }

                if (string.IsNullOrEmpty(v_sep))
                    v_sep = ",";

                foreach (var vars in variableName.Split(new string[] { v_sep }, System.StringSplitOptions.RemoveEmptyEntries))
                    Extension.SetVariable(vars.Trim(), result);

                if (report)
                    Extension.Finding(activity, actionParamsIndex, "", false, result.ToString());
            } catch (Exception ex) {
                Logger.Error(ex.Message, ex);
                Logger.Info(handler => handler("Error setting integer variable {0} from {1} or  applying {2}",
                    variableName, variableValue, modificator));
            }
        }
        #endregion

        #region Set Variable Double
        /// <summary>
        /// Works like SetVariableInteger but with doubles, and it parses both the value and the
        /// operand with the given culture. Under "de-DE", "1,5" reads as 1.5, and "MUL:2,5"
        /// multiplies by 2.5. Floating-point division does not throw, so "DIV:0" stores Infinity or
        /// NaN instead of failing.
        /// </summary>
        [System.ComponentModel.Composition.Export("MethodExport")]
        [ZALVAVIA.Automator.WorkflowExtensionExport(Id = "{D32A3089-0FEB-4607-99EF-79BC4CAF8D47}",
                                                  Category = CATEGORY,
                                                  Subject = "Variable",
                                                  Check = "Set Value, Double",
                                                  Parameters = "variable,value,regex,modificator,report_result,culture,regex_case_sensitive_mode",
                                                  LicKey = "General"
                                                  )]
        public void SetVariableDouble(IWorkflowActivity activity,
                                       System.Collections.Generic.Dictionary<string, ActionParam> modParams) {
            var actionParamsIndex = Extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[actionParamsIndex].ActionParameters;
            var variableName = Extension.GetParamResolved("variable", actionParams, modParams, false);
            var v_sep = Extension.GetParamResolved("variable_separator", actionParams, modParams, false, ",");
            var variableValue = Extension.GetParamResolved("value", actionParams, modParams, false);
            var regex = Extension.GetParamResolved("regex", actionParams, modParams, false);
            var modificator = Extension.GetParamResolved("modificator", actionParams, modParams, false, "");
            var culture = Extension.GetParamResolved("culture", actionParams, modParams, false, "en-US");
            var report = Misc.BoolFromString(Extension.GetParamResolved("report_result", actionParams, modParams, true, "false"));
            var regexCs = Misc.BoolFromString(Extension.GetParamResolved("regex_case_sensitive_mode", actionParams, modParams, true, "false"));

            if (!string.IsNullOrEmpty(regex)) {
                variableValue = System.Text.RegularExpressions.Regex.Match(variableValue, regex, regexCs ? System.Text.RegularExpressions.RegexOptions.None : System.Text.RegularExpressions.RegexOptions.IgnoreCase).ToString();
            }

            // An empty culture would otherwise become the invariant culture when constructed, so
            // it is forced to "en-US" to match the parameter default.
            if (string.IsNullOrEmpty(culture)) culture = "en-US";

            try {
                // An unknown culture name throws here, and that failure is logged like a parse
                // error.
                var result = System.Convert.ToDouble(variableValue, new System.Globalization.CultureInfo(culture));

                if (!string.IsNullOrEmpty(modificator)) {
                    var modificatorValue = 0.0;
                    try {
                        modificatorValue = System.Convert.ToDouble(modificator.Substring(modificator.IndexOf(":") + 1), new System.Globalization.CultureInfo(culture));
                    } catch { }

                    var operation = modificator.Substring(0, 3);
                    switch (operation) {
                        case "ADD":
                            result += modificatorValue;
                            break;
                        case "SUB":
                            result -= modificatorValue;
                            break;
                        case "MUL":
                            result *= modificatorValue;
                            break;
                        case "DIV":
                            result /= modificatorValue;
                            break;
                    }
                }

                if (string.IsNullOrEmpty(v_sep))
                    v_sep = ",";

                foreach (var vars in variableName.Split(new string[] { v_sep }, System.StringSplitOptions.RemoveEmptyEntries))
                    Extension.SetVariable(vars.Trim(), result);

                // The finding text uses the current culture, not the chosen one, so its decimal
                // separator may differ from the input's.
                if (report)
                    Extension.Finding(activity, actionParamsIndex, "", false, result.ToString());
            } catch (Exception ex) {
                Logger.Error(ex.Message, ex);
                Logger.Info(handler => handler("Error setting integer variable {0} from {1} or  applying {2}",
                    variableName, variableValue, modificator));
            }
        }
        #endregion

        #region Set Variable to XML
        /// <summary>
        /// For each listed name N, stores the value in a variable named "N_" and then sets N itself
        /// to the text "N_". For example, "doc" leaves the value in "doc_" and the string "doc_" in
        /// "doc".
        /// </summary>
        [System.ComponentModel.Composition.Export("MethodExport")]
        [ZALVAVIA.Automator.WorkflowExtensionExport(Id = "{79855043-4752-4E6C-A6FB-26436F37122C}",
                                                  Category = CATEGORY,
                                                  Subject = "Variable",
                                                  Check = "Set Value, XML",
                                                  Parameters = "variable,value",
                                                  LicKey = "General"
                                                  )]
        public void SetVariableXML(IWorkflowActivity activity,
                                          System.Collections.Generic.Dictionary<string, ActionParam> modParams) {
            var actionParamsIndex = Extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[actionParamsIndex].ActionParameters;
            var variable = Extension.GetParamResolved("variable", actionParams, modParams, false);
            var v_sep = Extension.GetParamResolved("variable_separator", actionParams, modParams, false, ",");
            var value = Extension.GetParamResolved("value", actionParams, modParams, false);

            // An empty separator falls back to "," here as well.
            if (string.IsNullOrEmpty(v_sep))
                v_sep = ",";

            foreach (var vars in variable.Split(new string[] { v_sep }, System.StringSplitOptions.RemoveEmptyEntries)) {
                Extension.SetVariable(vars.Trim() + "_", value);
                Extension.SetVariable(vars.Trim(), vars.Trim() + "_");
            }

        }
        #endregion

        #region Get Variables
        /// <summary>
        /// Lists runtime variables and then profile variables as findings, unless hide_findings is
        /// set. It can also hand them to SaveVariables to write to a file and/or a variable. The
        /// same filter, secret handling and exclusion list apply to both paths.
        /// </summary>
        [System.ComponentModel.Composition.Export("MethodExport")]
        [ZALVAVIA.Automator.WorkflowExtensionExport(Id = "{3F4821DD-89F4-458F-8687-0D406F838C72}",
                                                  Category = CATEGORY,
                                                  Subject = "Variable",
                                                  Check = "List Variables",
                                                  Parameters = "filter,save_to_file,save_to_var,hide_findings",
                                                  LicKey = "General"
                                                  )]
        public void GetVariables(IWorkflowActivity activity,
                                 System.Collections.Generic.Dictionary<string, ActionParam> modParams) {
            var actionParamsIndex = Extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[actionParamsIndex].ActionParameters;
            var filter = Extension.GetParamResolved(P_FILTER, actionParams, modParams, false, string.Empty);
            var variable = Extension.GetParamResolved("save_to_var", actionParams, modParams, false, string.Empty);
            var file = Extension.GetParamResolved(P_SAVE_TO_FILE, actionParams, modParams, false, string.Empty);

            var hide_findings = Misc.BoolFromString(Extension.GetParamResolved(P_HIDE_FINDINGS, actionParams, modParams, false, "false"));

            // Giving any filter, or enabling include_secrets_in_log, includes secrets. In that
            // case the prefix list is empty; otherwise it holds the '|'-separated
            // secret_variable_prefixes from config.
            var include_secrets = !string.IsNullOrEmpty(filter) || Misc.BoolFromString(Config.GetAppSetting<string>("include_secrets_in_log", "false"));
            var include_secrets_prefixes = include_secrets ? new string[] { } : Config.GetAppSetting<string>("secret_variable_prefixes", string.Empty).Split(new char[] { '|' }, System.StringSplitOptions.RemoveEmptyEntries);
            // The exclusion list comes from the comma-separated app setting
            // jobhandler_svc_persistence_exclude_list and is shared by findings and saving.
            var exclude_variables = Config.GetAppSetting<string>("jobhandler_svc_persistence_exclude_list", "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToArray();

            if (!hide_findings) {
                // Both stores are cast to Dictionary<string, object>; an incompatible type would
                // throw here, outside the try block below.
                CreateFindingsForVariables(activity, actionParamsIndex, (System.Collections.Generic.Dictionary<string, object>)_runtimeData.GetVariables(), filter, include_secrets, include_secrets_prefixes, exclude_variables);
                CreateFindingsForVariables(activity, actionParamsIndex, (System.Collections.Generic.Dictionary<string, object>)_profileData.GetVariables(), filter, include_secrets, include_secrets_prefixes, exclude_variables);

            }

            try {
                // Saving runs only when a file or a target variable is given. Its errors are
                // reported as findings unless findings are hidden, and no status variables are
                // passed.
                if (!string.IsNullOrEmpty(file) || !string.IsNullOrEmpty(variable)) {
                    SaveVariables(file, variable, filter, include_secrets, include_secrets_prefixes, exclude_variables);
                }
            }
            catch (Exception ex) {
                Extension.HandleError(activity, actionParamsIndex, "", "", !hide_findings, "", ex);
            }
        }

        #endregion

        #region Convert String to Regex
        /// <summary>
        /// Escapes characters so the value can be used as a literal inside a regex, prefixing each
        /// listed character with a backslash and storing the result in one variable. With the
        /// default list, "a.b(1)" becomes "a\.b\(1\)". A non-empty replace parameter replaces the
        /// whole default list.
        /// </summary>
        [System.ComponentModel.Composition.Export("MethodExport")]
        [ZALVAVIA.Automator.WorkflowExtensionExport(Id = "{82318FDB-0F10-4511-8539-7FFD1DBC0655}",
                                                  Category = CATEGORY,
                                                  Subject = "Variable",
                                                  Check = "Convert String to Regex",
                                                  Parameters = "variable,value,replace",
                                                  LicKey = "General"
                                                  )]
        public void ConvertStringToRegex(IWorkflowActivity activity,
                                         System.Collections.Generic.Dictionary<string, ActionParam> modParams) {
            var actionParamsIndex = Extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[actionParamsIndex].ActionParameters;
            var variable = Extension.GetParamResolved("variable", actionParams, modParams, false);
            var value = Extension.GetParamResolved("value", actionParams, modParams, false);
            var repstr = Extension.GetParamResolved("replace", actionParams, modParams, false, "");

            // A blank target name is logged and the action ends without changing anything.
            if (string.IsNullOrEmpty(variable.Trim())) {
                Logger.Error("Missing variable to assign the value");
                return;
            }

            // The backslash comes first, so existing backslashes are doubled before the escapes
            // for the other characters are added. A custom list that puts "\" after other
            // characters would double those new escapes too: list ".\" turns "a.b" into "a\.b" and
            // then "a\\.b".
            var repstrList = @"\/|+*^$()[]{}?.";
            if (!string.IsNullOrEmpty(repstr))
                repstrList = repstr;
            for (int i=0; i < repstrList.Length; i++) {
                value = value.Replace(repstrList[i].ToString(), "\\" + repstrList[i].ToString());
            }

            // Only one trimmed name is set here; there is no separator-based multi-assignment as
            // in the Set Value actions.
            Extension.SetVariable(variable.Trim(), value);

        }
        #endregion
        #endregion
    }
}
