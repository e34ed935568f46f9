/*
 * Validates file and folder names or full paths against a syntax regex. It adds an invalid-syntax
 * finding for each entry that matches the filter but fails the syntax. Execute resolves the
 * parameters, picks a base folder from the check mode, and then checks in turn the starting file,
 * path or folder itself, the files directly in the base folder, and the subfolders with their
 * files. Reported texts have the cut_off_finding text removed. Any exception after the base folder
 * is set ends the run with one general error finding.
 */
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System.Text.RegularExpressions;
using static Zalvavia.Workflow.Extension.General.Utils;

namespace Zalvavia.Workflow.Extension.General
{
    public class CheckFileAndFolderSyntaxAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly ILogger<CheckFileAndFolderSyntaxAction> _logger;

        public CheckFileAndFolderSyntaxAction(IWorkflowEngine engine, ILogger<CheckFileAndFolderSyntaxAction> logger)
        {
            _engine = engine;
            _logger = logger;
        }

        /// <summary>
        /// The parameter names Execute reads; cut_off_finding falls back to a marker text when it
        /// is not given.
        /// </summary>
        public IEnumerable<string> Parameters { get; } =
            [
                "path",
                "filter",
                "check_mode",
                "syntax",
                "cut_off_finding"
            ];

        public string Id => ActionIds.CheckFileAndFolderSyntax.ToString();
        public string Category => "General";
        public string Subject => "Files and folders";
        public string Name => "Syntax";
        public string LicenseKey => "General";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            //
            // PARAMETERS
            //
            var path = parameters.GetParameterResolved("path");
            var checkModeValue = parameters.GetParameterResolved("check_mode");
            var filter = parameters.GetParameterResolved("filter", true);
            var syntax = parameters.GetParameterResolved("syntax", true);

            // When no cut-off is given, a marker text is used instead of an empty string, because
            // string.Replace throws on an empty search text. Replace then changes only a path that
            // contains the marker. With cut-off /data/, a finding for /data/a b.txt is reported as
            // a b.txt.
            var cutOff = parameters.GetParameterResolved("cut_off_finding", false, "[[NO CUT OFF]]");
            if (string.IsNullOrEmpty(cutOff))
            {
                cutOff = "[[NO CUT OFF]]";
            }

            if (string.IsNullOrEmpty(path))
            {
                path = string.Empty;
            }

            // An empty syntax pattern matches every string, so no entry can fail and no finding is
            // added.
            if (string.IsNullOrEmpty(syntax))
            {
                syntax = string.Empty;
            }

            // An unknown check mode is logged and ends the action without a finding.
            if (!Enum.TryParse(checkModeValue, out FileCheckMode checkMode))
            {
                _logger.LogError("CheckFileAndFolderSyntax invoked with invalid mode: {0}", checkModeValue);
                return;
            }

            // An empty filter becomes .*, so every entry is checked.
            if (string.IsNullOrEmpty(filter))
            {
                filter = ".*";
            }

            //
            // LOGIC
            //
            if (!File.Exists(path) && !Directory.Exists(path))
            {
                // A path that is neither an existing file nor an existing folder ends the action
                // silently, without a finding.
                return; // Nothing to do!
            }
            DirectoryInfo? di;
            try
            {
                // single_file checks the file's own name, so its containing folder becomes the
                // base; every other mode uses the path itself. For a root path GetDirectoryName
                // returns null, the DirectoryInfo constructor throws, and a not-found finding is
                // added.
                di = new DirectoryInfo(checkMode == FileCheckMode.single_file ? Path.GetDirectoryName(path) : path);
            }
            catch (Exception ex)
            {
                _logger.LogError("Error in CheckFileAndFolderSyntax: " + path, ex);
                _engine.Reporting.AddFinding(
                    action,
                    null,
                    parameters.ModParams,
                    _engine.Localization.AddWrapper("i18n_rpt_cannot_find_file_or_folder"),
                    true,
                    false,
                    false,
                    path);
                return;
            }

            try
            {
                // Both patterns are built inside the try, so an invalid filter or syntax ends in
                // the general error finding that carries the exception message.
                var rexFilter = new Regex(filter);
                var rexSyntax = new Regex(syntax);

                // For a single file both regexes see only the file name, and the finding shows the
                // name, not the full path.
                if (checkMode == FileCheckMode.single_file && rexFilter.IsMatch(Path.GetFileName(path)) &&
                    !rexSyntax.IsMatch(Path.GetFileName(path)))
                {
                    _engine.Reporting.AddFinding(
                        action: action,
                        detail: null,
                        modParams: parameters.ModParams,
                        subjectDetailsText: _engine.Localization.AddWrapper("i18n_txt_rpt_general_invalid_syntax"),
                        overrideActivitySubject: false,
                        useRawText: false,
                        allowDuplicates: false,
                        Path.GetFileName(path).Replace(cutOff, "")
                    );
                }
                // single_path tests the whole path string against both regexes.
                if (checkMode == FileCheckMode.single_path && rexFilter.IsMatch(path) && !rexSyntax.IsMatch(path))
                {
                    _engine.Reporting.AddFinding(
                        action: action,
                        detail: null,
                        modParams: parameters.ModParams,
                        subjectDetailsText: _engine.Localization.AddWrapper("i18n_txt_rpt_general_invalid_syntax"),
                        overrideActivitySubject: false,
                        useRawText: false,
                        allowDuplicates: false,
                        path.Replace(cutOff, ""));
                }

                // Check actual folder path
                if (checkMode == FileCheckMode.folders_recursively || checkMode == FileCheckMode.single_folder)
                {
                    // The filter sees the folder's full path while the syntax sees only its last
                    // segment: /data/My Folder with syntax ^[A-Za-z]+$ fails on My Folder because
                    // of the space.
                    if (rexFilter.IsMatch(di.FullName) && !rexSyntax.IsMatch(di.Name))
                    {
                        _engine.Reporting.AddFinding(
                            action: action,
                            detail: null,
                            modParams: parameters.ModParams,
                            subjectDetailsText: _engine.Localization.AddWrapper("i18n_txt_rpt_general_invalid_syntax"),
                            overrideActivitySubject: false,
                            useRawText: false,
                            allowDuplicates: false,
                            di.FullName.Replace(cutOff, ""));
                    }
                }

                // File modes and path modes share one pass over the files directly in the base
                // folder. Path modes test the full path, and file modes test only the text after
                // the last separator.
                if (checkMode is FileCheckMode.files_in_folder or FileCheckMode.files_recursively or FileCheckMode.paths_in_folder or FileCheckMode.paths_recursively)
                {
                    // Check files and folder in actual folder
                    foreach (var pathInTopDirectory in IO.EnumerateFiles(di.FullName, "*.*", SearchOption.TopDirectoryOnly, logger: _logger))
                    {
                        if (rexFilter.IsMatch(pathInTopDirectory))
                        {
                            if (!rexSyntax.IsMatch(pathInTopDirectory) &&
                                (checkMode == FileCheckMode.paths_in_folder || checkMode == FileCheckMode.paths_recursively))
                            {
                                _engine.Reporting.AddFinding(
                                    action: action,
                                    detail: null,
                                    modParams: parameters.ModParams,
                                    subjectDetailsText: _engine.Localization.AddWrapper("i18n_txt_rpt_general_invalid_syntax"),
                                    overrideActivitySubject: false,
                                    useRawText: false,
                                    allowDuplicates: false,
                                    pathInTopDirectory.Replace(cutOff, ""));
                            }
                            if (checkMode == FileCheckMode.files_in_folder || checkMode == FileCheckMode.files_recursively)
                            {
                                // LastIndexOf returns -1 when there is no separator, so the whole
                                // string is kept.
                                var fileName = pathInTopDirectory.Substring(pathInTopDirectory.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                                if (!rexSyntax.IsMatch(fileName))
                                {
                                    _engine.Reporting.AddFinding(
                                        action: action,
                                        detail: null,
                                        modParams: parameters.ModParams,
                                        subjectDetailsText: _engine.Localization.AddWrapper("i18n_txt_rpt_general_invalid_syntax"),
                                        overrideActivitySubject: false,
                                        useRawText: false,
                                        allowDuplicates: false,
                                        pathInTopDirectory.Replace(cutOff, ""));
                                }
                            }
                        }
                    }
                }

                // Check folders and files in subfolders
                var includeSubfolders = checkMode == FileCheckMode.folders_recursively || checkMode == FileCheckMode.files_recursively || checkMode == FileCheckMode.paths_recursively;
                // Recursive modes list every nested folder in one flat enumeration instead of
                // recursing. The other modes get only the direct subfolders, and since every check
                // inside the loop applies only to the three recursive modes, the loop adds nothing
                // for them.
                foreach (var pathInSubDir in IO.EnumerateDirectories(di.FullName, "*.*", includeSubfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly, logger: _logger))
                {
                    // Check actual subfolder path
                    if (checkMode == FileCheckMode.folders_recursively && rexFilter.IsMatch(pathInSubDir))
                    {
                        // In folders_recursively each matching subfolder is checked by its last
                        // segment, and the files inside subfolders are not checked in this mode.
                        var dirName = pathInSubDir.Substring(pathInSubDir.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                        if (!rexSyntax.IsMatch(dirName))
                        {
                            _engine.Reporting.AddFinding(
                                    action: action,
                                    detail: null,
                                    modParams: parameters.ModParams,
                                    subjectDetailsText: _engine.Localization.AddWrapper("i18n_txt_rpt_general_invalid_syntax"),
                                    overrideActivitySubject: false,
                                    useRawText: false,
                                    allowDuplicates: false,
                                    pathInSubDir.Replace(cutOff, ""));
                        }
                    }
                    // Check files and folder in subfolder
                    if (checkMode == FileCheckMode.files_recursively || checkMode == FileCheckMode.paths_recursively)
                    {
                        // TopDirectoryOnly is used because the outer loop already visits every
                        // nested folder; AllDirectories here would check deeper files more than
                        // once.
                        foreach (var pathInSubDirTop in IO.EnumerateFiles(pathInSubDir, "*.*", SearchOption.TopDirectoryOnly, logger: _logger))
                        {
                            if (rexFilter.IsMatch(pathInSubDirTop))
                            {
                                if (!rexSyntax.IsMatch(pathInSubDirTop) && checkMode == FileCheckMode.paths_recursively)
                                {
                                    _engine.Reporting.AddFinding(
                                        action: action,
                                        detail: null,
                                        modParams: parameters.ModParams,
                                        subjectDetailsText: _engine.Localization.AddWrapper("i18n_txt_rpt_general_invalid_syntax"),
                                        overrideActivitySubject: false,
                                        useRawText: false,
                                        allowDuplicates: false,
                                        pathInSubDirTop.Replace(cutOff, ""));
                                }
                                // The name is extracted in both recursive file and path modes but
                                // is only tested in files_recursively.
                                var fileName = pathInSubDirTop.Substring(pathInSubDirTop.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                                if (!rexSyntax.IsMatch(fileName) && checkMode == FileCheckMode.files_recursively)
                                {
                                    _engine.Reporting.AddFinding(
                                        action: action,
                                        detail: null,
                                        modParams: parameters.ModParams,
                                        subjectDetailsText: _engine.Localization.AddWrapper("i18n_txt_rpt_general_invalid_syntax"),
                                        overrideActivitySubject: false,
                                        useRawText: false,
                                        allowDuplicates: false,
                                        pathInSubDirTop.Replace(cutOff, ""));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in the checks above stops the remaining checks. Findings already
                // added stay, and one general error finding with the exception text is appended.
                _logger.LogError(action.Id, ex);
                _engine.Reporting.AddFinding(
                    action,
                    null,
                    parameters.ModParams,
                    _engine.Localization.AddWrapper("i18n_txt_rpt_general_error"),
                    true,
                    false,
                    false,
                    ex.Message);
            }
        }
    }
}
