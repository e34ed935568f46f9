/*
 * Counts the files in a folder, optionally including subfolders, whose full path matches a regex
 * filter. It saves the matching paths joined by '|' and the count, then compares the count with
 * check_type. A check_type of "*" only records the values, "?" requires at least one match, and a
 * number requires exactly that many. Mismatches are reported per offending file or as one
 * missing-files finding. An unparsable check_mode returns silently, and a missing or invalid
 * folder is logged and reported without setting any variable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.General
{
    public class CheckFileExistenceAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly ILogger<CheckFileExistenceAction> _logger;

        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {"path", "filter", "check_mode", "check_type", "save_result_to", "save_count_to", "hide_findings"};

        public CheckFileExistenceAction(IWorkflowEngine engine, ILogger<CheckFileExistenceAction> logger)
        {
            _engine = engine;
            _logger = logger;
        }

        public string Id => ActionIds.CheckFileExistence.ToString();
        public string Category => "General";
        public string Subject => "Files and folders";
        public string Name => "File existence";
        public string LicenseKey => "General";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            var path = parameters.GetParameterResolved("path", false);

            // The regex is tested against each file's full path, not only its name, and without
            // anchors it can match anywhere. The default ".*" accepts every file.
            var filter = parameters.GetParameterResolved("filter", true, ".*");
            var filterRegex = new Regex(filter);

            // The default "1" expects exactly one matching file.
            var checkType = parameters.GetParameterResolved("check_type", false, "1");

            var saveResultTo = parameters.GetParameterResolved("save_result_to", false, string.Empty).Trim();
            var saveCountTo = parameters.GetParameterResolved("save_count_to", false, string.Empty).Trim();

            var mode = parameters.GetParameterResolved("check_mode", false);

            // The singular "hide_finding" is read first, and "hide_findings" is used only when it
            // is empty.
            var hideFinding = parameters.GetParameterResolved("hide_finding", false, string.Empty);
            if (string.IsNullOrEmpty(hideFinding))
                hideFinding = parameters.GetParameterResolved("hide_findings", false, "false");

            var doHideFinding = _engine.BoolFromString(hideFinding);

            if (string.IsNullOrEmpty(path))
                path = string.Empty;

            // If check_mode cannot be parsed into FileCheckMode (a null mode included), the action
            // ends with no finding and no variables. Only files_recursively searches subfolders;
            // every other mode looks at the top folder only.
            if (!Enum.TryParse(mode, out Utils.FileCheckMode checkMode))
                return;

            DirectoryInfo dir;

            // An empty path makes the DirectoryInfo constructor throw. A folder that does not
            // exist is turned into an IOException, so both cases go through the same
            // log-and-report branch.
            try
            {
                dir = new DirectoryInfo(path);
                if (!dir.Exists)
                    throw new IOException("Folder not found");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in CheckFileExistence: {0}", path);
                _engine.Reporting.AddFinding(action, null, parameters.ModParams, _engine.Localization.AddWrapper("i18n_rpt_cannot_find_folder"), true, false, false, path);
                return;
            }

            if (!dir.Exists)
            {
                _engine.Reporting.AddFinding(action, null, parameters.ModParams, _engine.Localization.AddWrapper("i18n_rpt_cannot_find_folder"), true, false, false, path);
                return;
            }

            var resultCount = 0;
            var resultMatches = string.Empty;

            if (dir.Exists)
            {
                foreach (var f in dir.GetFiles("*.*", checkMode == Utils.FileCheckMode.files_recursively ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
                {
                    if (filterRegex.IsMatch(f.FullName))
                    {
                        resultCount++;
                        // Matches are collected as "a|b|c". The count and this string are stored
                        // before check_type is evaluated.
                        if (string.IsNullOrEmpty(resultMatches))
                            resultMatches = f.FullName;
                        else
                            resultMatches = $"{resultMatches}|{f.FullName}";
                    }
                }
            }

            if (!string.IsNullOrEmpty(saveResultTo))
                _engine.SetVariable(saveResultTo, resultMatches);

            if (!string.IsNullOrEmpty(saveCountTo))
                _engine.SetVariable(saveCountTo, resultCount.ToString());

            // "*" means the action only records values and never produces findings.
            if (checkType.Equals("*")) return;

            if (checkType.Equals("?"))
            {
                if (resultCount == 0 && !doHideFinding)
                    _engine.Reporting.AddFinding(action, null, parameters.ModParams, _engine.Localization.AddWrapper("i18n_txt_rpt_general_missing_files"), false, false, false, _engine.Reporting.GetReportStringFromRegex(filter));
            }
            else
            {
                // Any other non-numeric check_type makes Convert.ToInt32 throw FormatException.
                // This happens after the variables have already been written.
                var expectedCount = Convert.ToInt32(checkType);
                if (resultCount != expectedCount && !doHideFinding)
                {
                    // When no files are allowed, each found file gets its own finding. The count
                    // is non-zero here, so the split list holds real paths.
                    if (expectedCount == 0)
                    {
                        var found = resultMatches.Split('|');
                        foreach (var f in found)
                            _engine.Reporting.AddFinding(action, null, parameters.ModParams, _engine.Localization.AddWrapper("i18n_txt_rpt_general_invalid_files_found"), false, false, false, f);
                    }
                    else if (resultCount == 0)
                    {
                        // When files were expected but none matched, a single missing-files
                        // finding names the filter instead of any file.
                        _engine.Reporting.AddFinding(action, null, parameters.ModParams, _engine.Localization.AddWrapper("i18n_txt_rpt_general_missing_files"), false, false, false, _engine.Reporting.GetReportStringFromRegex(filter));
                    }
                    else
                    {
                        // Each found file is reported with both counts. For example, expecting 1
                        // and finding 3 adds three findings, each showing "expected 1 / found 3".
                        if (!string.IsNullOrEmpty(resultMatches))
                        {
                            var found = resultMatches.Split('|');
                            foreach (var f in found)
                                _engine.Reporting.AddFinding(action, null, parameters.ModParams, _engine.Localization.AddWrapper("i18n_txt_rpt_general_invalid_number_of_files_found") + " - " + _engine.Localization.AddWrapper("i18n_txt_rpt_general_expected") + expectedCount + " / " + _engine.Localization.AddWrapper("i18n_txt_rpt_general_found") + resultCount, false, false, false, f);
                        }
                    }
                }
            }
        }
    }
}
