/*
 * Checks read access to one file, to the files of a folder, or to a whole folder tree. It opens
 * each matching file for reading, closes it at once, and records an access-denied finding for
 * every path where opening or listing fails. Execute parses the parameters and builds the filter.
 * CheckFileFolderPermission handles single files and recursion into subfolders, and CheckFiles
 * walks the files of one folder and updates progress. Failures found while checking are turned
 * into findings, so one unreadable entry does not stop the rest.
 */
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System;
using System.Text.RegularExpressions;
using static Zalvavia.Workflow.Extension.General.Utils;

namespace Zalvavia.Workflow.Extension.General
{
    public class CheckFileAndFolderPermissionsAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly ILogger<CheckFileAndFolderPermissionsAction> _logger;

        public CheckFileAndFolderPermissionsAction(IWorkflowEngine engine, ILogger<CheckFileAndFolderPermissionsAction> logger)
        {
            _engine = engine;
            _logger = logger;
        }

        public IEnumerable<string> Parameters { get; } = ["path", "filter", "check_mode"];

        public string Id => ActionIds.CheckFileAndFolderPermissions.ToString();
        public string Category => "General";

        public string Subject => "Files and folders";

        public string Name => "Permission";
        public string LicenseKey => "General";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            var folder = parameters.GetParameterResolved("path");
            var checkModeValue = parameters.GetParameterResolved("check_mode");
            var filter = parameters.GetParameterResolved("filter", true);

            if (string.IsNullOrEmpty(folder)) folder = string.Empty;
            // An empty filter becomes .*, which matches every path; the filter is always tested
            // against full paths, not names.
            if (string.IsNullOrEmpty(filter)) filter = ".*";

            // An unknown mode is only logged: no finding is added and nothing is checked.
            if (!Enum.TryParse(checkModeValue, out FileCheckMode checkMode))
            {
                _logger.LogError("CheckFileAndFolderPermissions invoked with invalid mode: {0}", checkModeValue);
                return;
            }

            // Built outside any try, so an invalid filter pattern throws out of Execute instead of
            // becoming a finding.
            var rexFilter = new Regex(filter);
            CheckFileFolderPermission(action, parameters.ModParams, folder, checkMode, rexFilter);
        }



        /// <summary>
        /// Checks the files of one folder and then, in recursive modes, calls itself for each
        /// matching subfolder, so the depth follows the folder tree.
        /// </summary>
        private void CheckFileFolderPermission(IWorkflowAction action, IParameters  modParams, string folder, FileCheckMode checkMode, Regex rexFilter)
        {
            try
            {
                // In single_file mode, only the named file is opened, if it matches the filter.
                if (checkMode == FileCheckMode.single_file)
                {
                    // In this mode the path parameter names a file, which is passed in through the
                    // folder argument.
                    var file = new FileInfo(folder);
                    if (rexFilter.IsMatch(file.FullName))
                        file.OpenRead().Close();
                    return;
                }

                var di = new DirectoryInfo(folder);

                CheckFiles(action, modParams, di, checkMode, rexFilter);

                // Only the recursive modes descend; the other folder modes check just the files
                // directly in the folder. A subfolder is entered only if its full path matches the
                // filter, so a filter such as \.txt$ stops descent into any folder whose path does
                // not end in .txt.
                if (checkMode == FileCheckMode.files_recursively || checkMode == FileCheckMode.folders_recursively)
                {
                    foreach (var dir in di.EnumerateDirectories())
                    {
                        if (rexFilter.IsMatch(dir.FullName))
                        {
                            _engine.SetProgressText(action, new Progress { Message = dir.Name }, null);
                            CheckFileFolderPermission(action, modParams, dir.FullName, checkMode, rexFilter);
                        }
                    }
                }
            }
            catch
            {
                // Reached when, for example, EnumerateDirectories is denied or the single file
                // cannot be opened. One finding is added for this path, and the remaining
                // subfolders at this level are skipped.
                _engine.Reporting.AddFinding(
                    action: action,
                    detail: null,
                    modParams: modParams,
                    subjectDetailsText: _engine.Localization.AddWrapper("i18n_txt_rpt_general_access_denied"),
                    overrideActivitySubject: true,
                    useRawText: false,
                    allowDuplicates: true,
                    folder);
            }
        }

        /// <summary>
        /// Lists the folder's files once and tests each matching file by opening it for reading and
        /// closing it at once; any exception counts as access denied.
        /// </summary>
        private void CheckFiles(IWorkflowAction action, IParameters modParams, DirectoryInfo di, FileCheckMode checkMode, Regex rexFilter)
        {
            FileInfo[] files;

            try
            {
                // If the folder cannot be listed, one finding for the folder takes the place of
                // per-file findings and the method returns.
                files = di.GetFiles();
            }
            catch
            {
                _engine.Reporting.AddFinding(
                    action: action,
                    detail: null,
                    modParams: modParams,
                    subjectDetailsText: _engine.Localization.AddWrapper("i18n_txt_rpt_general_access_denied"),
                    overrideActivitySubject: true,
                    useRawText: false,
                    allowDuplicates: true,
                    di.FullName);
                return;
            }

            // Display text for progress: the parent path plus the name, or only the name when
            // Parent is null, as for a drive root.
            var folder = Path.Combine(di.Parent?.ToString() ?? string.Empty, di.Name);
            // GetUpperBound(0) is Length - 1, so an empty folder gives -1 and the loop does not
            // run.
            var lastFileIndex = files.GetUpperBound(0);

            _engine.SetProgressText(action, new Progress { Message = folder, Current = 0, Total = 1 }, null);
            for (int i = 0; i <= lastFileIndex; i++)
            {
                try
                {
                    // Per-file progress is shown only for folders with 22 or more files (last
                    // index above 20). Current runs from 0 up to Total, which is the last index.
                    if (lastFileIndex > 20)
                    {
                        _engine.SetProgressText(action, new Progress { Message = files[i].Name, Current = i, Total = lastFileIndex }, null);
                    }

                    // Progress is updated before the filter test, so files that are skipped still
                    // appear in the progress text.
                    if (!rexFilter.IsMatch(files[i].FullName))
                        continue;

                    files[i].OpenRead().Close();
                }
                catch
                {
                    // A failure on one file is reported with its full path, and the loop goes on
                    // to the next file.
                    _engine.Reporting.AddFinding(
                        action: action,
                        detail: null,
                        modParams: modParams,
                        subjectDetailsText: _engine.Localization.AddWrapper("i18n_txt_rpt_general_access_denied"),
                        overrideActivitySubject: true,
                        useRawText: false,
                        allowDuplicates: true,
                        files[i].FullName);
                }
            }
        }
    }
}
