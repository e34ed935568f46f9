/*
 * Reports files whose size exceeds a per-extension limit given in kilobytes. The limits come from
 * file_sizes and are checked within a folder, its subfolders, or for one file. The rule text is
 * parsed into _maxFileSizes and reused while the same activity runs again. An entry keyed by the
 * activity id marks which activity the cached rules belong to. Files are listed through
 * IO.EnumerateFiles with the regex filter, and single_file mode lists the file's directory and
 * skips every other path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.General
{
    public class CheckFileSizeAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly ILogger<CheckFileSizeAction> _logger;
        /// <summary>
        /// Maps lowercased extension keys (or "*.*") to a limit in KB, plus one activity-id key
        /// mapped to -1. The map is kept across Execute calls on this instance and rebuilt whenever
        /// a different activity runs.
        /// </summary>
        private IDictionary<string, int> _maxFileSizes;

        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {"path", "file_sizes", "filter", "check_mode"};

        public CheckFileSizeAction(IWorkflowEngine engine, ILogger<CheckFileSizeAction> logger)
        {
            _engine = engine;
            _logger = logger;
        }

        public string Id => ActionIds.CheckFileSize.ToString();
        public string Category => "General";
        public string Subject => "Files and folders";
        public string Name => "Check file size";
        public string LicenseKey => "General";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            var path = parameters.GetParameterResolved("path", false);
            var mode = parameters.GetParameterResolved("check_mode", false);

            var filter = parameters.GetParameterResolved("filter", true);
            var fileSizes = parameters.GetParameterResolved("file_sizes", true);

            if (string.IsNullOrEmpty(path))
                path = string.Empty;

            if (string.IsNullOrEmpty(fileSizes))
                fileSizes = string.Empty;

            if (string.IsNullOrEmpty(filter))
                filter = ".*";

            // An invalid or missing mode is only logged and produces no finding.
            if (!Enum.TryParse(mode, out Utils.FileCheckMode checkMode))
            {
                _logger.LogError("CheckFileSize invoked with invalid mode: {0}", mode);
                return;
            }

            DirectoryInfo dir;

            try
            {
                if (checkMode == Utils.FileCheckMode.single_file)
                {
                    // GetDirectoryName returns "" for a bare name such as "a.txt" and null for a
                    // root. Both become "", which makes the DirectoryInfo constructor throw and
                    // leads to the cannot-find finding.
                    var dirname = Path.GetDirectoryName(path);
                    if (string.IsNullOrEmpty(dirname))
                        dirname = string.Empty;

                    dir = new DirectoryInfo(dirname);
                }
                else
                {
                    dir = new DirectoryInfo(path);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in CheckFileSize: {0}", path);
                _engine.Reporting.AddFinding(action, null, parameters.ModParams, _engine.Localization.AddWrapper("i18n_rpt_cannot_find_file_or_folder"), true, false, false, path);
                return;
            }

            if (!dir.Exists)
            {
                _engine.Reporting.AddFinding(action, null, parameters.ModParams, _engine.Localization.AddWrapper("i18n_rpt_cannot_find_folder"), true, false, false, path);
                return;
            }

            // Parsing is skipped only when the cache already carries the marker for this activity.
            if (_maxFileSizes == null || !_maxFileSizes.ContainsKey(action.Activity.Id))
            {
                _maxFileSizes = new Dictionary<string, int>();
                foreach (var rule in fileSizes.Split(','))
                {
                    // A rule is either "ext=kb" or a bare number that applies to "*.*". For
                    // example, "txt=100,.log=50,200" gives {"txt":100, ".log":50, "*.*":200}.
                    // Parsing runs outside any try, so a duplicate key, a non-number or an empty
                    // file_sizes (which yields one empty rule) throws out of Execute.
                    var parts = rule.Contains('=') ? rule.Split('=') : new[] { "*.*", rule };
                    _maxFileSizes.Add(parts[0].ToLower(), Convert.ToInt32(parts[1]));
                }
                _maxFileSizes.Add(action.Activity.Id, -1);
            }

            try
            {
                var rAppPath = _engine.GetVariable<string>("r_app_path", "?");
                if (string.IsNullOrEmpty(rAppPath))
                    rAppPath = "?";

                foreach (var f in Zalvavia.Workflow.Common.IO.EnumerateFiles(dir.FullName, "*", checkMode == Utils.FileCheckMode.files_recursively ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly, filter, _logger))
                {
                    if (checkMode == Utils.FileCheckMode.single_file && !f.Equals(path, StringComparison.InvariantCultureIgnoreCase))
                        continue;

                    var maxFileSize = int.MaxValue; // for files that are not in predefined list
                    var ext = Path.GetExtension(f).ToLower();

                    if (_maxFileSizes.ContainsKey("*.*"))
                        maxFileSize = _maxFileSizes["*.*"];

                    // The lookup order is: default int.MaxValue, then "*.*", then the extension
                    // with its dot, then without it. For example, "report.TXT" checks ".txt" and
                    // then "txt". A file with no extension gets an empty ext and can only use
                    // "*.*".
                    if (_maxFileSizes.ContainsKey(ext))
                    {
                        maxFileSize = _maxFileSizes[ext];
                    }
                    else if (ext.StartsWith("."))
                    {
                        ext = ext.Substring(1);
                        if (_maxFileSizes.ContainsKey(ext))
                            maxFileSize = _maxFileSizes[ext];
                    }

                    // The KB limit is widened to long before multiplying. A limit of 100 allows
                    // 102400 bytes, and a file of 102401 bytes is reported.
                    var maxSize = maxFileSize * 1024L;
                    var file = new FileInfo(Utils.FileExists(f));
                    if (file.Length > maxSize)
                    {
                        // The size is shown in KB with two decimals: 150000 bytes gives 146.48 KB.
                        _engine.Reporting.AddFinding(action, null, parameters.ModParams, _engine.Localization.AddWrapper("i18n_txt_rpt_general_max_file_size_exceeded"), false, false, false, f.Replace(rAppPath, "") + ": " + (file.Length / 1024.0).ToString(".00") + " KB");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while listing or measuring stops the loop and adds one error finding
                // with the exception message. Findings already added stay in place.
                _logger.LogError(ex, action.Activity.Id);
                _engine.Reporting.AddFinding(action, null, parameters.ModParams, _engine.Localization.AddWrapper("i18n_txt_rpt_general_error"), true, false, false, ex.Message);
                return;
            }
        }
    }
}
