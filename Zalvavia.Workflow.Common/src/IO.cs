using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Common
{
    /// <summary>
    /// File system helpers shared by the engine and the extensions.
    /// </summary>
    public static class IO
    {
        private const string LongPathPrefix = @"\\?\";

        private static readonly char[] InvalidNameChars = "\\/:*?\"<>|#%&{}".ToCharArray();

        /// <summary>
        /// Files below <paramref name="path"/> matching <paramref name="searchPattern"/> and, when
        /// given, the regular expression <paramref name="regexFilter"/> (applied to the full path).
        /// Folders that cannot be read are logged and skipped. On Windows, paths of 260 characters
        /// and more get the long path prefix unless <paramref name="useLongPathPrefix"/> is false.
        /// </summary>
        public static string[] EnumerateFiles(string path, string searchPattern, SearchOption searchOption, string regexFilter = null, ILogger logger = null, bool useLongPathPrefix = true)
            => Enumerate(path, searchPattern, searchOption, regexFilter, logger, useLongPathPrefix, Directory.EnumerateFiles);

        public static string[] EnumerateDirectories(string path, string searchPattern, SearchOption searchOption, string regexFilter = null, ILogger logger = null)
            => Enumerate(path, searchPattern, searchOption, regexFilter, logger, false, Directory.EnumerateDirectories);

        private static string[] Enumerate(string path, string searchPattern, SearchOption searchOption, string regexFilter, ILogger logger, bool useLongPathPrefix,
            Func<string, string, SearchOption, IEnumerable<string>> list)
        {
            var filter = string.IsNullOrEmpty(regexFilter) ? null : new Regex(regexFilter);
            var result = new List<string>();
            var folders = new Queue<string>(new[] { path });
            while (folders.Count > 0)
            {
                var folder = folders.Dequeue();
                try
                {
                    result.AddRange(list(folder, searchPattern, SearchOption.TopDirectoryOnly).Where(entry => filter == null || filter.IsMatch(entry)));
                    if (searchOption == SearchOption.AllDirectories)
                    {
                        foreach (var subFolder in Directory.EnumerateDirectories(folder))
                        {
                            folders.Enqueue(subFolder);
                        }
                    }
                }
                catch (Exception e) when (e is IOException or UnauthorizedAccessException)
                {
                    logger?.LogError(e, "Could not read folder {folder}", folder);
                }
            }

            return result.Select(entry => useLongPathPrefix && OperatingSystem.IsWindows() && entry.Length >= 260 && !entry.StartsWith(LongPathPrefix) ? LongPathPrefix + entry : entry).ToArray();
        }

        /// <summary>
        /// Full path of <paramref name="relativePath"/> (an href with '/' or '\', may contain "..")
        /// taken from the folder <paramref name="basePath"/>.
        /// </summary>
        public static string BuildFullPath1(string basePath, string relativePath)
            => Path.GetFullPath(Path.Combine(basePath, relativePath.Replace('\\', '/').Replace('/', Path.DirectorySeparatorChar)));

        /// <summary>
        /// Sequence (first folder below the application folder) of a file: "C:\app\0003\m1\x.pdf"
        /// gives "0003". The application folder is r_app_path unless given; the alternative roots
        /// ('|' separated, default r_alternative_root_paths) are tried as well. Empty if the file is
        /// below none of them.
        /// </summary>
        public static string GetSequenceFromFilePath(IWorkflowEngine engine, string filePath, string appPath = null, string alternativeRootPaths = null)
        {
            appPath = string.IsNullOrEmpty(appPath) ? engine.GetVariable("r_app_path", string.Empty) : appPath;
            alternativeRootPaths = string.IsNullOrEmpty(alternativeRootPaths) ? engine.GetVariable("r_alternative_root_paths", string.Empty) : alternativeRootPaths;

            foreach (var root in new[] { appPath }.Concat(alternativeRootPaths.Split('|')).Where(r => !string.IsNullOrEmpty(r)))
            {
                var rootWithSeparator = root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                if (filePath.StartsWith(rootWithSeparator, StringComparison.InvariantCultureIgnoreCase))
                {
                    return filePath[rootWithSeparator.Length..].Split(Path.DirectorySeparatorChar)[0];
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Turns a local path below the application pool folder into a URL below the pool URL
        /// (escaping each path segment when <paramref name="escape"/> is set). Other paths, or an
        /// unset pool, return the path unchanged.
        /// </summary>
        public static string MakeUrl(string path, string poolPath, string poolUrl, bool escape = false)
        {
            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(poolPath) || string.IsNullOrEmpty(poolUrl)
                || !path.StartsWith(poolPath, StringComparison.InvariantCultureIgnoreCase))
            {
                return path;
            }

            var segments = path[poolPath.Length..].Replace('\\', '/').Trim('/').Split('/');
            return poolUrl.TrimEnd('/') + "/" + string.Join("/", escape ? segments.Select(Uri.EscapeDataString) : segments);
        }

        /// <summary>
        /// Replaces the characters not allowed in file/folder names or unsafe in URLs by
        /// <paramref name="replacement"/>.
        /// </summary>
        public static string MakeValidFileOrFolderNameForUrl(string name, string replacement)
            => string.Join(replacement, (name ?? string.Empty).Split(InvalidNameChars.Concat(Enumerable.Range(0, 32).Select(i => (char)i)).ToArray()));

        /// <summary>
        /// True if the existing file <paramref name="path"/> is spelled with the same case as on
        /// disk. Folders up to <paramref name="basePath"/> (when the path starts with it) are not
        /// checked.
        /// </summary>
        public static bool ComparePathCaseSensitive(string path, string basePath)
        {
            var fullPath = Path.GetFullPath(path);
            var checkedRoot = !string.IsNullOrEmpty(basePath) && Directory.Exists(basePath) && fullPath.StartsWith(Path.GetFullPath(basePath), StringComparison.InvariantCultureIgnoreCase)
                ? Path.GetFullPath(basePath).TrimEnd(Path.DirectorySeparatorChar)
                : Path.GetPathRoot(fullPath)!.TrimEnd(Path.DirectorySeparatorChar);

            var current = checkedRoot;
            foreach (var segment in fullPath[checkedRoot.Length..].Split(Path.DirectorySeparatorChar, StringSplitOptions.RemoveEmptyEntries))
            {
                var folder = string.IsNullOrEmpty(current) ? Path.DirectorySeparatorChar.ToString() : current;
                if (!Directory.EnumerateFileSystemEntries(folder).Any(entry => Path.GetFileName(entry) == segment))
                {
                    return false;
                }

                current = Path.Combine(folder, segment);
            }

            return true;
        }

        /// <summary>
        /// Handles a rule's out_file parameter: lines "condition|file|text"; for each line whose
        /// condition is empty or evaluates to true, text is appended as a line to file.
        /// </summary>
        public static void OutFile(Func<string, bool> evaluateCondition, ILogger logger, string outFile)
        {
            foreach (var (target, text) in GetOutEntries(evaluateCondition, logger, outFile))
            {
                try
                {
                    File.AppendAllText(target, text + Environment.NewLine);
                }
                catch (Exception e)
                {
                    logger.LogError(e, "out_file: could not write to {file}", target);
                }
            }
        }

        /// <summary>
        /// Handles a rule's out_var parameter: lines "condition|variable|text"; for each line whose
        /// condition is empty or evaluates to true, text is appended to the variable's value.
        /// </summary>
        public static void OutVar(Func<string, bool> evaluateCondition, Func<string, string> getVariable, Action<string, object> setVariable, ILogger logger, string outVar)
        {
            foreach (var (target, text) in GetOutEntries(evaluateCondition, logger, outVar))
            {
                setVariable(target, getVariable(target) + text);
            }
        }

        private static IEnumerable<(string Target, string Text)> GetOutEntries(Func<string, bool> evaluateCondition, ILogger logger, string entries)
        {
            foreach (var entry in (entries ?? string.Empty).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = entry.Split('|', 3);
                if (parts.Length < 3 || string.IsNullOrWhiteSpace(parts[1]))
                {
                    logger.LogWarning("Ignoring output entry '{entry}': expected condition|target|text", entry);
                    continue;
                }

                if (string.IsNullOrWhiteSpace(parts[0]) || evaluateCondition(parts[0]))
                {
                    yield return (parts[1].Trim(), parts[2]);
                }
            }
        }
    }
}
