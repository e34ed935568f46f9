/*
 * Copies a single file, or a folder tree with its files, to a destination, optionally filtered by
 * regular expressions and retried after a wait. Execute checks for a file first and a folder
 * second, and reports a missing source when it is neither. CopyFolder walks the tree recursively
 * and overwrites existing files. DeleteEmptySubdirectoriesSingleThread can then prune destination
 * folders left empty by the filters. The success variable starts as "false" and becomes "true"
 * only after a copy completes; the last failed attempt is passed to engine.HandleError.
 */
using System.IO;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.General;

/// <summary>
/// Copies a file or a folder (with all files in all sub folder)
/// </summary>
public class CopyFileOrFolderAction(IWorkflowEngine engine, ILogger<CopyFileOrFolderAction> logger)
    : IWorkflowExtensionAction
{
    public IEnumerable<string> Parameters { get; } = new HashSet<string>
        { "path_from","path_to","save_success_to","report_error","save_error_to","pattern_files_regex","pattern_folders_regex","remove_empty_folders","retries_max","retries_wait" };

    public string Id => ActionIds.CopyFileOrFolder.ToString();
    public string Category => "General";
    public string Subject => "Files and folders";
    public string Name => "Copy file or folder";
    public string LicenseKey => "General";
    /// <summary>
    /// Recursively mirrors sourceFolder into destFolder. The destination folder is created even
    /// when the folder filter rejects the source, and subfolders are visited in every case, so a
    /// rejected folder still yields an empty folder into which its matching descendants are copied.
    /// </summary>
    private static void CopyFolder(string sourceFolder, string destFolder, string patternFiles, string patternFolders)
    {
        if (!Directory.Exists(destFolder))
        {
            // create destination folder
            Directory.CreateDirectory(destFolder);
        }

        var bDoCopy = true;
        // The folder regex is tested unanchored against the full source path, not only the folder
        // name, so a pattern "logs" also matches every folder below a path containing it.
        if (!string.IsNullOrEmpty(patternFolders))
        {
            // expect only folders that match the regex
            bDoCopy = Regex.IsMatch(sourceFolder, patternFolders);
        }

        if (bDoCopy)
        {
            // copy files in current folder
            var sFiles = Directory.GetFiles(sourceFolder);
            foreach (var sFile in sFiles)
            {
                bDoCopy = true;
                var sFileNameOnly = Path.GetFileName(sFile);
                // The file regex sees only the file name; for example "\.txt$" keeps "a.txt".
                if (!string.IsNullOrEmpty(patternFiles))
                {
                    // expect only files that match the regex
                    bDoCopy = Regex.IsMatch(sFileNameOnly, patternFiles);
                }

                if (bDoCopy)
                {
                    var destFile = Path.Combine(destFolder, sFileNameOnly);
                    // Existing destination files are overwritten.
                    File.Copy(sFile, destFile, true);
                }
            }
        }

        // copy all sub directories
        var sSubFolders = Directory.GetDirectories(sourceFolder);
        foreach (var sSubFolder in sSubFolders)
        {
            var sFolderNameOnly = Path.GetFileName(sSubFolder);
            var destSubFolder = Path.Combine(destFolder, sFolderNameOnly);
            CopyFolder(sSubFolder, destSubFolder,patternFiles,patternFolders);
        }
    }

    /// <summary>
    /// Deletes all subdirectories recursively that are empty (on entire depth)
    /// </summary>
    /// <param name="parentDirectory"></param>
    private static void DeleteEmptySubdirectoriesSingleThread(string parentDirectory)
    {
        var directories = Directory.GetDirectories(parentDirectory);

        foreach (string directory in directories)
        {
            DeleteEmptySubdirectoriesSingleThread(directory);

            if (!Directory.EnumerateFileSystemEntries(directory).Any())
            {
                // The delete is non-recursive and runs only on a folder that has no entries left.
                Directory.Delete(directory, false);
            }
        }
    }

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var sPathFrom = parameters.GetParameterResolved("path_from", false, string.Empty);
        var sPathTo = parameters.GetParameterResolved("path_to", false, string.Empty);
        var sPatternFiles = parameters.GetParameterResolved("pattern_files_regex", false, string.Empty);
        var sPatternFolders = parameters.GetParameterResolved("pattern_folders_regex", false, string.Empty);
        var bRemoveEmptyFolders = engine.BoolFromString(parameters.GetParameterResolved("remove_empty_folders", false, "false"));
        var sSaveSuccessToVariableName = parameters.GetParameterResolved("save_success_to").Trim();
        var bReportError = engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));
        var sSaveErrorToVariableName = parameters.GetParameterResolved("save_error_to").Trim();
        var sRetriesMax = parameters.GetParameterResolved("retries_max", false, "0").Trim();
        var sRetriesWait = parameters.GetParameterResolved("retries_wait", false, "1000").Trim();

        // Unparsable values fall back to 0 retries and a 1000 ms wait.
        if (!int.TryParse(sRetriesMax, out var iRetryMax))
        {
            iRetryMax = 0;
        }
        if (!int.TryParse(sRetriesWait, out var iRetryWait))
        {
            iRetryWait = 1000;
        }

        // The flag is set up front, so every outcome that does not reach a completed copy leaves
        // "false".
        if (!string.IsNullOrEmpty(sSaveSuccessToVariableName))
        {
            engine.SetVariable(sSaveSuccessToVariableName,"false");
        }

        if (File.Exists(sPathFrom))
        {
            // retries_max counts extra attempts. With 2 the loop runs three times, and after the
            // third failure iRetryMax is -1, which sends that exception to HandleError. A negative
            // value runs no attempt at all.
            while (iRetryMax-- >= 0)
            {
                try
                {
                    var bDoCopy = true;
                    if (!string.IsNullOrEmpty(sPatternFiles))
                    {
                        // expect only files that match the regex
                        bDoCopy = Regex.IsMatch(Path.GetFileName(sPathFrom), sPatternFiles);
                    }

                    // A file rejected by the pattern is neither copied nor treated as an error:
                    // the success variable stays "false" and the loop ends.
                    if (bDoCopy)
                    {
                        // path_to is the full destination file name, and an existing file there is
                        // overwritten.
                        File.Copy(sPathFrom, sPathTo, true);
                        if (!string.IsNullOrEmpty(sSaveSuccessToVariableName))
                        {
                            engine.SetVariable(sSaveSuccessToVariableName, "true");
                        }
                    }
                }
                catch (Exception e)
                {
                    logger.LogError(e,"Error copying file {0}", sPathFrom);
                    // The loop condition has already decremented iRetryMax, so a negative value
                    // here means this was the last attempt.
                    if (iRetryMax < 0)
                    {
                        engine.HandleError(action,sSaveSuccessToVariableName,sSaveErrorToVariableName,bReportError,string.Empty,string.Empty,e);
                    }
                    else
                    {
                        Thread.Sleep(iRetryWait);
                    }
                    // This re-enters the loop condition, which ends the loop after the final
                    // failure.
                    continue;
                }
                break;
            }
            return;
        }

        if (Directory.Exists(sPathFrom))
        {
            while (iRetryMax-- >= 0)
            {
                try
                {
                    // Each retry copies the whole tree again, overwriting files that an earlier
                    // attempt already copied.
                    CopyFolder(sPathFrom, sPathTo, sPatternFiles,sPatternFolders);
                    if (bRemoveEmptyFolders)
                    {
                        // Pruning starts below path_to, so the destination root stays even if it
                        // is empty.
                        DeleteEmptySubdirectoriesSingleThread(sPathTo);
                    }
                    if (!string.IsNullOrEmpty(sSaveSuccessToVariableName))
                    {
                        engine.SetVariable(sSaveSuccessToVariableName, "true");
                    }
                }
                catch (Exception e)
                {
                    logger.LogError(e,"error copying folder {0}", sPathFrom);
                    if (iRetryMax < 0)
                    {
                        engine.HandleError(action,sSaveSuccessToVariableName,sSaveErrorToVariableName,bReportError,string.Empty,string.Empty,e);
                    }
                    else
                    {
                        Thread.Sleep(iRetryWait);
                    }
                    continue;
                }
                break;
            }

            return;
        }

        // This is reached only when path_from is neither an existing file nor an existing folder,
        // and the success variable stays "false".
        if (bReportError)
        {
            engine.Reporting.AddFinding(action, null, parameters.ModParams, "File system object does not exist", false, false, false, sPathFrom);
        }
        if (!string.IsNullOrEmpty(sSaveErrorToVariableName))
        {
            engine.SetVariable(sSaveErrorToVariableName,"File system object does not exist: " + sPathFrom);
        }
    }
}
