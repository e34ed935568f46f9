/*
 * Resolves where workflow files live when they may sit under the application path or under any
 * root in a '|'-separated list of alternative roots, and answers whether a path lies inside a
 * given folder. Listing sequence folders, locating files, moving an index file to another sequence
 * and building full paths all read the same engine variables (r_app_path,
 * r_alternative_root_paths, r_enforce_altroot, r_sequence_path) and try the application path
 * before each alternative root in turn. The combined folder map is cached in the engine variable
 * r_app_sequence_folders_combined; IsFileInSequenceFolder reads it back and
 * ResetApplicationSequenceFolders empties it. Finding messages are built from '|'-separated
 * naming-file helpers whose parts are literal text, defaults or XPath results, optionally passed
 * through XPath helper templates registered with SetXPathHelper. Enumeration checks compare a
 * value against profile enums, text files cached line by line, or nodes selected by XPath in XML
 * files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.XPath;
using Zalvavia.Workflow.Common;
using Microsoft.Extensions.Logging;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Backbones
{
    /// <summary>
    /// Holds no state apart from the engine, the logger, the XPath helper templates and the
    /// external enumeration cache; everything else is read from engine variables on each call.
    /// </summary>
    public class BackboneManager : IBackboneManager
    {
        private readonly ILogger<BackboneManager> _logger;
        /// <summary>
        /// Helper id to template text, filled by SetXPathHelper and read by ResolveXPathHelper and
        /// TryGetXPathHelper; a template may hold "{0}" for the resolved value and "[xpath]" and
        /// "[file]" markers for a lookup in another XML file.
        /// </summary>
        private readonly Dictionary<string, string> _xPathHelpers = new();
        /// <summary>
        /// External enumeration file name to the set of its lines, loaded on the first call that
        /// can open the file and reused afterwards without rereading.
        /// </summary>
        private readonly Dictionary<string, HashSet<string>> _externalEnums = new();
        private readonly IWorkflowEngine _engine;

        // Lock object for thread safety
        private static readonly object MyLock = new object();

        /// <summary>
        /// Only stores its dependencies, so the helper and enumeration caches start empty for each
        /// instance.
        /// </summary>
        public BackboneManager(IWorkflowEngine engine,ILogger<BackboneManager> logger)
        {
            _engine = engine;
            _logger = logger;
        }

        /// <summary>
        /// Returns folder name to full path for every top-level folder under appPath and the
        /// alternative roots. For example, with 0010 and 0020 under the app path and 0020 and 0030
        /// under one alternative root, and enforcement off, the result is 0010 and 0020 from the
        /// app path and 0030 from the alternative root.
        /// </summary>
        public SortedDictionary<string, string> GetListOfAllSequenceFolders(string appPath, string? sequenceAlternative = null)
        {
            lock (MyLock)
            {
                // An explicit sequenceAlternative bypasses the cache and builds a fresh map, so a
                // request for one sequence never sees or replaces the shared combined listing.
                var folders = string.IsNullOrEmpty(sequenceAlternative)
                    ? _engine.GetVariable<SortedDictionary<string, string>>("r_app_sequence_folders_combined", new SortedDictionary<string, string>())
                    : new SortedDictionary<string, string>();

                // Only a non-empty map counts as cached; an empty one is rebuilt on every call.
                if (folders.Count > 0)
                {
                    return folders;
                }

                // The alternative roots arrive as one '|'-separated string; empty segments are
                // skipped further down.
                var rAlternativeRootPaths = _engine.GetVariable<string>("r_alternative_root_paths", "");
                string[]? altRootPaths = null;

                if (!string.IsNullOrEmpty(rAlternativeRootPaths))
                {
                    altRootPaths = rAlternativeRootPaths.Split('|');
                }

                // Sequence name that keeps its app-path folder under enforcement: the explicit
                // argument, else the engine's r_app_sequence.
                string rAppSequenceAlternative = !string.IsNullOrEmpty(sequenceAlternative)
                    ? sequenceAlternative
                    : _engine.GetVariable("r_app_sequence", string.Empty);

                // Only direct children of appPath are listed. With r_enforce_altroot on, the only
                // app-path folder taken is the one whose name equals the chosen sequence (ordinal,
                // case-sensitive), so every other sequence has to come from an alternative root.
                foreach (DirectoryInfo directory in new DirectoryInfo(appPath).GetDirectories("*.*", SearchOption.TopDirectoryOnly))
                {
                    if (!_engine.GetVariable<bool>("r_enforce_altroot", false) || directory.Name.Equals(rAppSequenceAlternative))
                    {
                        folders.Add(directory.Name, directory.FullName);
                    }
                }

                if (altRootPaths != null)
                {
                    foreach (string altRootPath in altRootPaths)
                    {
                        if (!string.IsNullOrEmpty(altRootPath))
                        {
                            try
                            {
                                // Folder names not yet present are added. An existing name is
                                // overwritten with the alternative root's folder only when
                                // enforcement is on and the name is not the chosen sequence; roots
                                // later in the list overwrite earlier ones under the same
                                // condition.
                                foreach (DirectoryInfo directory in new DirectoryInfo(altRootPath).GetDirectories("*.*", SearchOption.TopDirectoryOnly))
                                {
                                    if (!folders.ContainsKey(directory.Name))
                                    {
                                        folders.Add(directory.Name, directory.FullName);
                                    }
                                    else if (_engine.GetVariable<bool>("r_enforce_altroot", false) && !directory.Name.Equals(rAppSequenceAlternative))
                                    {
                                        folders[directory.Name] = directory.FullName;
                                    }
                                }
                            }
                            catch (System.Exception ex)
                            {
                                // A missing or unreadable root is logged and skipped, and the
                                // remaining roots are still scanned.
                                _logger.LogError(ex, "Error checking alternative seq folder");
                            }
                        }
                    }
                }

                // Only the full listing is written back as the cache; sequence-specific listings
                // are returned without being stored.
                if (string.IsNullOrEmpty(sequenceAlternative))
                {
                    _engine.SetVariable("r_app_sequence_folders_combined", folders);
                }

                return folders;
            }
        }

        /// <summary>
        /// Turns a backbone key or file name into an index file path, or null. The order is: reject
        /// XML text, match a found backbone by Id prefix, pass p_ and r_ names through, then
        /// LocateFile. On failure it can report a finding, logs the error and appends a message to
        /// the saveErrorTo variable.
        /// </summary>
        public string? GetIndexFileFromBackboneKeyOrFile(IWorkflowAction? action, string? backboneKeyOrFile, bool reportFinding, string? saveErrorTo = null)
        {
            if (!string.IsNullOrEmpty(backboneKeyOrFile))
            {
                string indexFile = backboneKeyOrFile;

                // Any '<' is taken as XML markup; no lookup is made and control drops to the error
                // logging below.
                if (backboneKeyOrFile != null && backboneKeyOrFile.Contains('<'))
                {
                    if (reportFinding)
                    {
                        // The finding shows at most the first 50 characters of the text followed
                        // by "...".
                        _engine.Reporting.AddFinding(action, null, null, "You cannot load an XML string directly. Please use indirection!", true, false, false, backboneKeyOrFile.Substring(0, Math.Min(backboneKeyOrFile.Length, 50)) + "...");
                    }
                }
                else
                {
                    if (backboneKeyOrFile != null)
                    {
                        // Only backbones without a Sequence are considered, matched when their Id
                        // starts with the key ignoring case, so the key "abc" matches the Id
                        // "abcdef"; the first match in list order wins.
                        var backbonesFound = _engine.GetVariable<List<IdentifiedBackbone>>("r_backbones_found", new List<IdentifiedBackbone>());

                        foreach (IdentifiedBackbone identifiedBackbone in backbonesFound)
                        {
                            if (string.IsNullOrEmpty(identifiedBackbone.Sequence) && identifiedBackbone.Id.StartsWith(backboneKeyOrFile, StringComparison.InvariantCultureIgnoreCase))
                            {
                                return identifiedBackbone.FileName;
                            }
                        }
                        
                        // Names starting with p_ or r_ in any case come back unchanged instead of
                        // being searched for on disk; this is checked after the backbone list, so
                        // a matching backbone Id still takes precedence.
                        if (backboneKeyOrFile.StartsWith("p_", StringComparison.InvariantCultureIgnoreCase) || backboneKeyOrFile.StartsWith("r_", StringComparison.InvariantCultureIgnoreCase))
                        {
                            return backboneKeyOrFile;
                        }
                    

                        string? file = LocateFile(indexFile);

                        if (file != null)
                        {
                            return file;
                        }
                        if (reportFinding)
                        {
                            indexFile = backboneKeyOrFile;
                            // Used only to improve the message: the first definition whose key
                            // equals the input, or starts with it ignoring case, supplies its
                            // IndexFiles with engine variables resolved.
                            foreach (var (backboneKey, backboneDefinition) in _engine.Profile.GetBackboneDefinitions())
                            {
                                if (backboneKey.Equals(backboneKeyOrFile))
                                {
                                    indexFile = _engine.ResolveVariables(backboneDefinition.IndexFiles);
                                    break;
                                }
                                if (backboneKey.StartsWith(backboneKeyOrFile, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    indexFile = _engine.ResolveVariables(backboneDefinition.IndexFiles);
                                    break;
                                }
                            }

                            // If no definition matched, indexFile still equals the input and the
                            // "cannot find file" message names it; otherwise the "required
                            // backbone" message shows the resolved IndexFiles passed through
                            // GetReportStringFromRegex.
                            if (indexFile.Equals(backboneKeyOrFile))
                            {
                                _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rpt_cannot_find_file"), true, false, false, indexFile);
                            }
                            else
                            {
                                _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rpt_cannot_find_required_backbone"), true, false, false, _engine.Reporting.GetReportStringFromRegex(indexFile));
                            }
                        }
                    }
                }

                // Reached for every non-empty input that did not resolve, XML text included,
                // whether or not a finding was reported.
                _logger.LogError("File not found: {file}", indexFile);
            }
            // The error text is appended even when backboneKeyOrFile is null or empty.
            if (!string.IsNullOrEmpty(saveErrorTo))
            {
                _engine.AddTextToVariable(saveErrorTo, _engine.Localization.Get("i18n_rpt_cannot_load_file") + ":" + backboneKeyOrFile);
            }

            return null;
        }

        /// <summary>
        /// Returns an existing path for the file, checking the path as given first and then the
        /// same path under each alternative root; returns null when nothing is found or a step
        /// throws.
        /// </summary>
        public string? LocateFile(string? file)
        {
            if (string.IsNullOrEmpty(file))
            {
                return null;
            }

            //Handle Alternative Root Path
            var appPath = _engine.GetVariable<string>("r_app_path");
            var rAlternativeRootPaths = _engine.GetVariable<string>("r_alternative_root_paths", "");
            try
            {
                var enforceAltRoot = _engine.GetVariable<bool>("r_enforce_altroot", false);

                // A file that exists is accepted as is unless enforcement is on and it lies under
                // the app path; then it must also lie under r_sequence_path, and otherwise the
                // search moves on to the alternative roots.
                if (System.IO.File.Exists(file)) // test absolute path
                {
                    if (enforceAltRoot && IsFileInContextFolder(file, appPath))
                    {
                        if (IsFileInContextFolder(file, _engine.GetVariable<string>("r_sequence_path", "")))
                        {
                            return file;
                        }
                    }
                    else
                    {
                        return file;
                    }
                }

                // if file does not exist and the folder of the seq -file- exist, it doesn't make any sense to look for it 
                try
                {
                    // When the sequence folder derived from the file's full path exists under the
                    // app path and enforcement is off, the file counts as missing and no
                    // alternative root is tried. A path that cannot be made absolute or mapped to
                    // a sequence also yields null.
                    if (Directory.Exists(Path.Combine(appPath, Common.IO.GetSequenceFromFilePath(_engine, Path.GetFullPath(file)))) && !enforceAltRoot)
                    {
                        return null;
                    }
                }
                catch 
                {
                    return null;
                }

                // if a file is not found, replace the path with the workflow app path as it could be an absolute URL path from another context path  
                if (!file.Contains(appPath) && rAlternativeRootPaths is { Length: > 1 })
                {
                    foreach (var alternativeSourcePath in rAlternativeRootPaths.Split('|'))
                    {
                        if (!string.IsNullOrEmpty(alternativeSourcePath))
                        file = file.Replace(alternativeSourcePath, appPath,
                            StringComparison.InvariantCultureIgnoreCase);
                    }
                }

                // The normalised path is kept so that each root's replacement starts from the same
                // text rather than from the previous attempt.
                var fileParkedForReplaceAll = file;

                if (!string.IsNullOrEmpty(rAlternativeRootPaths))
                {
                    // Each root in list order replaces the app path; the first candidate that
                    // exists is returned. For example, C:\work\app\0010\x.xml tried against root
                    // D:\alt\app gives D:\alt\app\0010\x.xml.
                    foreach (var alternativeTargetPath in rAlternativeRootPaths.Split('|'))
                    {
                        if (!string.IsNullOrEmpty(alternativeTargetPath))
                        {
                            file = file.Replace(appPath, alternativeTargetPath,
                                StringComparison.InvariantCultureIgnoreCase);

                            if (System.IO.File.Exists(file))
                            {
                                return file;
                            }

                            // try next alternative root path
                            file = fileParkedForReplaceAll;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any unexpected exception is logged and the method falls through to return null.
                _logger.LogError(ex, "Error locating file {file}", file);
            }

            return null;
        }

        /// <summary>
        /// Maps an index file in one sequence folder to the same relative file in the folder of
        /// another sequence, looking under the app path and the alternative roots. It returns the
        /// input unchanged when it already lies in the requested sequence, and string.Empty when no
        /// candidate exists.
        /// </summary>
        public string GetSpecifiedIndexFile(string sequence, string currentIndexFile, string? childAppPath = null, string? childSeq = null)
        {
            var appPath = childAppPath ?? _engine.GetVariable<string>("r_app_path");

           
            // Both separator styles are reduced to the platform one on the app path, the index
            // file and the roots so the string replacements below line up; on Windows '/' becomes
            // '\'.
            var oppositeSeparator = Path.DirectorySeparatorChar == '/' ? '\\' : '/';

            appPath = appPath.Replace(oppositeSeparator, Path.DirectorySeparatorChar) ;
            currentIndexFile = currentIndexFile.Replace(oppositeSeparator, Path.DirectorySeparatorChar);

            var rAlternativeRootPaths = _engine.GetVariable("r_alternative_root_paths", string.Empty);
            rAlternativeRootPaths =
                rAlternativeRootPaths.Replace(oppositeSeparator, Path.DirectorySeparatorChar);

            string[]? altRootPaths = null;
            if (!string.IsNullOrEmpty(rAlternativeRootPaths))
            {
                altRootPaths = rAlternativeRootPaths.Split('|');
            }

            // The app-path branches below replace this folder name, not currentSeq, so they change
            // the path only when the current file lies in the folder of this name.
            string rAppSequenceAlternative = childSeq ?? _engine.GetVariable<string>("r_app_sequence", string.Empty);


            // The current file's sequence is worked out before the trailing separator is added to
            // appPath.
            string currentSeq = Common.IO.GetSequenceFromFilePath(_engine, currentIndexFile, appPath, rAlternativeRootPaths);

            // The trailing separator makes appPath plus a sequence name form a folder prefix, for
            // example C:\app\ plus 0010.
            if (!appPath.EndsWith(Path.DirectorySeparatorChar))
            {
                appPath += Path.DirectorySeparatorChar;
            }

            // Ordinal, case-sensitive comparison with the requested sequence.
            if (currentSeq.Equals(sequence))
            {
                return currentIndexFile;
            }



            //first check if the app path root is the first folder of the file path
            if (currentIndexFile.StartsWith(appPath, StringComparison.InvariantCultureIgnoreCase))
            {
                // simple replace of context path with the new sequence (this fails if we have an alternative context path attached)
                if (string.IsNullOrEmpty(rAlternativeRootPaths) || !_engine.GetVariable<bool>("r_enforce_altroot", false))
                {
                    // Simple case: with app path C:\app\, r_app_sequence 0010, file
                    // C:\app\0010\index.xml and sequence 0020, the candidate is
                    // C:\app\0020\index.xml. It is skipped when enforcement is on and roots are
                    // set.
                    var newIndexFile = currentIndexFile.Replace(appPath + rAppSequenceAlternative,
                        appPath + sequence);

                    // The inequality test keeps a replacement that changed nothing from being
                    // returned as a new file.
                    if (System.IO.File.Exists(newIndexFile) && !newIndexFile.Equals(currentIndexFile))
                    {
                        return newIndexFile;
                    }
                }

                // check if there is an alternative path with the requested sequence folder
                if (altRootPaths is { Length: > 0 })
                {
                    foreach (var altRootPath in altRootPaths)
                    {
                        if (!string.IsNullOrEmpty(altRootPath))
                        {
                            // add a trailing "\" on the AltRootPath if necessary
                            var strAltRootPathParam = (altRootPath.EndsWith(Path.DirectorySeparatorChar)
                                ? altRootPath
                                : altRootPath + Path.DirectorySeparatorChar);

                            // Moves the file from the app-path sequence folder to the requested
                            // sequence folder under this alternative root.
                            var newIndexFile = currentIndexFile.Replace(appPath + rAppSequenceAlternative,
                                strAltRootPathParam + sequence);
                            if (System.IO.File.Exists(newIndexFile) && !newIndexFile.Equals(currentIndexFile))
                            {
                                return newIndexFile;
                            }
                        }
                    }
                }
            }

            //check alternative paths
            if (altRootPaths is { Length: > 0 })
            {
                // For a current file under an alternative root, three candidates are tried per
                // root: the requested sequence under the same root, then under the app path, then
                // each root in place of the app-path form of the current sequence folder.
                foreach (var altRootPath in altRootPaths)
                {
                    if (!string.IsNullOrEmpty(altRootPath) && currentIndexFile.StartsWith(altRootPath, StringComparison.InvariantCultureIgnoreCase) &&
                        !string.IsNullOrEmpty(altRootPath))
                    {
                        // Path.Combine inserts the separator between root and sequence, so roots
                        // without a trailing separator work here too.
                        var newIndexFile = currentIndexFile.Replace(Path.Combine(altRootPath, currentSeq),
                            Path.Combine(altRootPath, sequence));
                        if (System.IO.File.Exists(newIndexFile) && !newIndexFile.Equals(currentIndexFile))
                        {
                            return newIndexFile;
                        }

                        newIndexFile = currentIndexFile.Replace(Path.Combine(altRootPath, currentSeq),
                            Path.Combine(appPath, sequence));
                        if (System.IO.File.Exists(newIndexFile) && !newIndexFile.Equals(currentIndexFile))
                        {
                            return newIndexFile;
                        }

                        foreach (var altRootPathHelper in altRootPaths)
                        {
                            newIndexFile = currentIndexFile.Replace(Path.Combine(appPath, currentSeq),
                                Path.Combine(altRootPathHelper, sequence));
                            if (System.IO.File.Exists(newIndexFile) && !newIndexFile.Equals(currentIndexFile))
                            {
                                return newIndexFile;
                            }
                        }
                    }
                }
            }

            // An empty string rather than null signals that no file was found.
            return string.Empty;
        }

        /// <summary>
        /// Tells whether the file's folder lies under context, under context rewritten onto an
        /// alternative root, or, in cross-app staging mode, under an alternative root's parent.
        /// Paths that cannot be parsed, contain invalid characters or name a web link or e-mail
        /// yield returnTrueForInvalidPath.
        /// </summary>
        public bool IsFileInContextFolder(string? file, string context, bool returnTrueForInvalidPath = false)
        {
            FileInfo fi;
            var appPath = _engine.GetVariable<string>("r_app_path");
            var rAlternativeRootPaths = _engine.GetVariable<string>("r_alternative_root_paths", "");
            try
            {
                fi = new FileInfo(file);
                // An empty file name, as for a path ending in a separator, counts as invalid just
                // like invalid path or file name characters.
                if (string.IsNullOrEmpty(fi.Name) ||
                     (System.IO.Path.GetInvalidPathChars().Any(c => fi.DirectoryName?.Contains(c) ?? false)) || 
                     (System.IO.Path.GetInvalidFileNameChars().Any(c => fi.Name?.Contains(c) ?? false)))
                {
                    return returnTrueForInvalidPath;
                }
                if (_engine.IsWebLinkOrEMail(fi.Name))
                {
                    return returnTrueForInvalidPath;
                }
            }
            catch
            {
                return returnTrueForInvalidPath;
            }


            var directoryName = fi.DirectoryName;
            if (directoryName != null)
            {
                // Trailing separators on both sides make the prefix test folder-aware:
                // C:\app\0010\ does not prefix C:\app\00100\.
                if (!directoryName.EndsWith(System.IO.Path.DirectorySeparatorChar))
                {
                    directoryName += System.IO.Path.DirectorySeparatorChar;
                }
                try
                {
                    if (!context.EndsWith(System.IO.Path.DirectorySeparatorChar))
                    {
                        context += System.IO.Path.DirectorySeparatorChar;
                    }
                    // The folder test ignores case.
                    if (directoryName.StartsWith(context, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
                catch
                {
                }

                if (!string.IsNullOrEmpty(rAlternativeRootPaths))
                {
                    foreach (var altRootPath in rAlternativeRootPaths.Split('|'))
                    {
                        if (!string.IsNullOrEmpty(altRootPath))
                        {
                            // The app path part of context is swapped for the root, ignoring case;
                            // for example, C:\work\app\0010 with root D:\alt\app becomes
                            // D:\alt\app\0010.
                            var rewrittenSequencePath = context.Replace(appPath, altRootPath,
                                StringComparison.InvariantCultureIgnoreCase);

                            if (directoryName.StartsWith(rewrittenSequencePath,
                                    StringComparison.InvariantCultureIgnoreCase))
                            {
                                return true;
                            }

                            // The staging flag is read again for every root inside the loop.
                            var allowCrossDocRef = _engine.GetVariable<bool>( "r_allow_cross_app_references_in_staging_mode",

                                false);
                            if (allowCrossDocRef)
                            {
                                // currentApp is the last segment of the app path split on the
                                // platform separator.
                                var folders = appPath.Split(System.IO.Path.DirectorySeparatorChar);
                                var currentApp = folders[^1];
                                // Only for a context outside the app path: the separator plus app
                                // folder name is removed from the root wherever it occurs, so
                                // D:\stage\app becomes D:\stage and any folder below it is
                                // accepted.
                                if (!context.StartsWith(appPath,
                                        StringComparison.InvariantCultureIgnoreCase))
                                {
                                    var altWithoutApp = altRootPath.Replace(
                                        System.IO.Path.DirectorySeparatorChar + currentApp, "");
                                    if (directoryName.StartsWith(altWithoutApp, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Joins a base folder and a possibly relative reference into a full path. An empty base
        /// gives "", an empty reference gives the base unless existence is required, and a rooted
        /// reference is used as is. In cross-app staging mode a missing result is also tried under
        /// each alternative root's parent; exceptions are logged and give "".
        /// </summary>
        public string BuildFullPath(string strPath1, string strPath2, bool checkExistence)
        {
            if (string.IsNullOrEmpty(strPath1))
            {
                return string.Empty;
            }

            if (string.IsNullOrEmpty(strPath2))
            {
                if (!checkExistence)
                {
                    return strPath1;
                }
                return string.Empty;
            }

            try
            {
                var strHrefConv = Common.PathsHelper.IsPathRooted(strPath2) ? strPath2 : Common.IO.BuildFullPath1(strPath1, strPath2);

                // check if workflow is in alternative root path mode
                string? rAlternativeRootPaths = _engine.GetVariable("r_alternative_root_paths", string.Empty);

                if (!string.IsNullOrEmpty(rAlternativeRootPaths) &&
                    _engine.GetVariable<bool>("r_allow_cross_app_references_in_staging_mode", false) && !FileExists(strHrefConv))
                {
                    var appPath = _engine.GetVariable<string>("r_app_path");
                    // in alternative root path mode links from other applications can point to both root paths, see if we can find the file in one of the alternative paths
                    foreach (var rAlternativeRootPath in rAlternativeRootPaths.Split('|'))
                    {
                        if (!string.IsNullOrEmpty(rAlternativeRootPath))
                        {
                            // Only roots whose last segment also ends the app path are tried.
                            // Example: app path C:\work\app, root D:\stage\app and reference
                            // C:\work\other\0010\x.xml give backPath C:\work, remainder
                            // other\0010\x.xml and candidate D:\stage\other\0010\x.xml.
                            var seqFolders = rAlternativeRootPath.Split(Path.DirectorySeparatorChar);
                            var appFolder = seqFolders[^1];

                            if (appPath.EndsWith(appFolder, StringComparison.InvariantCultureIgnoreCase))
                            {
                                var seqFoldersCurr = appPath.Split(Path.DirectorySeparatorChar);
                                var backPath = String.Join(Path.DirectorySeparatorChar.ToString(), seqFoldersCurr.Take(seqFoldersCurr.Length - 1));
                                
                                var refWithoutApp = strHrefConv.Replace(
                                    backPath + Path.DirectorySeparatorChar, "");

                                var seqFoldersCurrAlt = String.Join(Path.DirectorySeparatorChar.ToString(),
                                    seqFolders.Take(seqFolders.Length - 1));

                                var altReferencePath = Path.Combine(seqFoldersCurrAlt, refWithoutApp);

                                if (System.IO.File.Exists(altReferencePath))
                                {
                                    return altReferencePath;
                                }
                            }
                        }
                    }
                }
                // With existence required, the result goes through LocateFile and its enforcement
                // and alternative root rules, and a missing file becomes "".
                if (checkExistence)
                {
                    return LocateFile(strHrefConv) ?? string.Empty;
                }
                return strHrefConv;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error building path from '{strPath1}' -and- '{strPath2}'", strPath1, strPath2);
                return string.Empty;
            }
        }

        /// <summary>
        /// Resolves strHref against the folder of strIndexFile and tells whether the result lies in
        /// the folder of sequence number iSequence formatted with format; with the default "0000",
        /// 20 looks up folder 0020. Unknown sequence numbers give false.
        /// </summary>
        public bool IsFileInSequenceFolder(string? strHref, int iSequence, string? strIndexFile, bool returnTrueForInvalidPath = false, string format = "0000")
        {
            FileInfo fi;

            var strMyAppPath = _engine.GetVariable<string>("r_app_path");
            var myRAlternativeRootPaths = _engine.GetVariable<string>("r_alternative_root_paths", "");
            try
            {
                fi = new FileInfo(strIndexFile);
            }
            catch
            {
                return returnTrueForInvalidPath;
            }

            // A fragment is cut off only when '#' is not the first character, so "#id" is kept
            // whole.
            var position = strHref.IndexOf('#');
            if (position > 0)
            {
                strHref = strHref.Substring(0, position);
            }

            // Called to make sure the combined folder cache is filled; the map itself is then read
            // back from the engine variable.
            GetListOfAllSequenceFolders(strMyAppPath);

            var folders = _engine.GetVariable<SortedDictionary<string, string>>("r_app_sequence_folders_combined", new SortedDictionary<string, string>());

            if (!folders.ContainsKey(iSequence.ToString(format)))
            {
                return false;
            }

            // Built without an existence check, so a reference to a file that is not there can
            // still be inside the folder.
            var strHrefConv = BuildFullPath(fi.DirectoryName, strHref, false);
            // The whole '|'-separated root string is put in place of the app path; with several
            // roots each one is tried on its own below.
            var strHrefConvRW = !string.IsNullOrEmpty(myRAlternativeRootPaths) ? strHrefConv.Replace(strMyAppPath, myRAlternativeRootPaths, StringComparison.InvariantCultureIgnoreCase) : strHrefConv;

            // The prefix test ignores case; the fallback accepts the path after replacing the app
            // path with the whole root string or with any single root.
            if (!strHrefConv.StartsWith(folders[iSequence.ToString(format)], StringComparison.InvariantCultureIgnoreCase))
            {
                return strHrefConvRW.StartsWith(folders[iSequence.ToString(format)], StringComparison.InvariantCultureIgnoreCase)
                    || myRAlternativeRootPaths.Split('|').Any(root => !string.IsNullOrEmpty(root) && strHrefConv.Replace(strMyAppPath, root, StringComparison.InvariantCultureIgnoreCase).StartsWith(folders[iSequence.ToString(format)], StringComparison.InvariantCultureIgnoreCase));
            }

            return true;
        }

        /// <summary>
        /// Finds the naming file for a key: embedded by key, then embedded by the backbone
        /// definition's NamingFile, then from disk under the Naming folder of the config path,
        /// named after NamingFile or the key. A missing file is logged and gives null.
        /// </summary>
        public XmlDocument? LoadValidatorNamingFile(string key)
        {
            var namingDefMap = _engine.Profile.GetNamingFilesEmbedded();

            if (namingDefMap.TryGetValue(key, out var doc))
            {
                return doc;
            }
            var backBonesDictionary = _engine.Profile.GetBackboneDefinitions();
            if (backBonesDictionary.TryGetValue(key, out var backbone))
            {
                if (namingDefMap.TryGetValue(backbone.NamingFile, out doc))
                {
                    return doc;
                }
            }

            var namingPath = Path.Combine(_engine.Config.ConfigPath, "Naming");
            var filePath = Path.Combine(namingPath, backBonesDictionary.TryGetValue(key, out var bb) ? bb.NamingFile : key);
            if (!File.Exists(filePath))
            {
                _logger.LogError("File not found:{0}", filePath);
                return null;
            }
            var xmlDoc = new XmlDocument();
            using (var reader = new XmlTextReader(filePath))
            {
                // The document is parsed from the path on each call without caching here, and
                // parse errors reach the caller.
                xmlDoc.Load(filePath);
                reader.Close();
            }

            return xmlDoc;
        }

        /// <summary>
        /// Fills detail with subject code, item id and item type resolved through
        /// ResolveTextOrXPath, then builds the finding message from findingsHelper. Without a
        /// helper, or with an empty first segment, the message is findingText.
        /// </summary>
        public string GetFindingsHelpInfo(XPathNavigator? node, XmlNamespaceManager namespaceManager, string? findingsHelper, string databaseSubjectCode, string databaseItemId, string databaseItemType, out FindingDto detail, bool localizeText = false, string findingText = "")
        {
            var findingsHelperInfo = findingText;

            //parse predefined findings info (variables and xpath expressions) 
            detail = new FindingDto
            {
                SubjectCode = ResolveTextOrXPath(node, namespaceManager, databaseSubjectCode, findingText, out _),
                ItemId = ResolveTextOrXPath(node, namespaceManager, databaseItemId, findingText, out _),
                ItemType = ResolveTextOrXPath(node, namespaceManager, databaseItemType, findingText, out _)
            };

            if (!string.IsNullOrEmpty(findingsHelper))
            {
                // The first segment is the message key; every further segment yields one format
                // parameter in order. For example, "i18n_x|@name|{text}foo|{def}bar" gives
                // parameters [value of @name, "foo"] and default "bar".
                string[] xPaths = findingsHelper.Split('|');
                if (string.IsNullOrEmpty(xPaths[0])) // no findings message was defined in naming file
                {
                    return findingsHelperInfo;
                }

                if (xPaths.Length > 1)
                {
                    string? defaultValue = null;
                    List<string> parameters = [];
                    //first parameter is the findings message, remaining parameters are used to format the findings message. The order of the parameters is important as it refers to the
                    //parameter sequence of the findings message.
                    for (int xp = 1; xp < xPaths.Length; xp++)
                    {
                        // Segments that resolve to null are dropped, which shifts later parameters
                        // down one place; if several are marked default, the last one wins.
                        var resolvedParameter = ResolveTextOrXPath(node, namespaceManager, xPaths[xp], findingText, out bool isDefault);
                        if (resolvedParameter != null)
                        {
                            if (isDefault)
                            {
                                defaultValue = resolvedParameter;
                            }
                            else
                            {
                                parameters.Add(resolvedParameter);
                            }
                        }
                    }

                    if (defaultValue == null)
                    {
                        findingsHelperInfo = _engine.Localization.AddWrapper(xPaths[0], parameters.ToArray());
                    }
                    else
                    {
                        findingsHelperInfo = _engine.Localization.AddWrapperWithDefault(xPaths[0], defaultValue, parameters.ToArray());
                    }

                    // When unwrapping returns the wrapped text unchanged, the key did not resolve,
                    // and both texts fall back to findingText.
                    var findingTextUnlocalized = _engine.Localization.L10NWrapper(findingsHelperInfo);

                    if (findingsHelperInfo == findingTextUnlocalized)
                    {
                        findingsHelperInfo = findingTextUnlocalized = findingText; // if our quick helper was unable to resolve a localized message to finding, fallback to classic finding message tetx
                    }

                    // With localizeText the unwrapped text is returned; otherwise the wrapped form
                    // is returned for later localisation.
                    if (localizeText)
                    {
                        findingsHelperInfo = findingTextUnlocalized;
                    }
                }
                else
                {
                    //this is only needed for backwards compatibility, as we earlier were able to choose if we wanted localized findings or not. This option was inserted in the naming file.
                    findingsHelperInfo = findingsHelper;
                }
            }

            return findingsHelperInfo;
        }

        /// <summary>
        /// Gets an XPath navigator and namespace manager for the file from the engine; on failure
        /// it reports a finding with the app path removed from the file name unless hideFindings is
        /// set, and always appends the error with the full path to saveErrorTo.
        /// </summary>
        public bool TryGetXPathNavigatorAndNamespaceManager(IWorkflowAction action, string file, bool parseDtd, string? saveErrorTo, bool hideFindings, out XPathNavigator? navigator, out XmlNamespaceManager? namespaceManager, IEnumerable<(string, string)>? namespaces = null)
        {
            namespaceManager  = null;
            navigator = _engine.GetXPathNavigator(file, parseDtd, out namespaceManager, namespaces);
            if (navigator != null)
            {
                return true;
            }

            if (!hideFindings)
            {
                _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rpt_cannot_load_file"), true, false, false, _engine.RemoveAppPathFromPath(file));
            }
            _engine.AddTextToVariable(saveErrorTo, _engine.Localization.Get("i18n_rpt_cannot_load_file") + ":" + file);
            return false;
        }

        /// <summary>
        /// Resolves one helper segment after trimming: "{xph:id}" chooses an XPath helper and
        /// continues with the rest, "{text}" returns the literal, "{def}" returns the literal
        /// marked as default, "{context}" uses findingText, and anything else is an XPath evaluated
        /// on node. No match gives null.
        /// </summary>
        private string? ResolveTextOrXPath(XPathNavigator? node, XmlNamespaceManager namespaceManager, string? itemToResolve, string findingText, out bool isDefault)
        {
            isDefault = false;
            if (string.IsNullOrEmpty(itemToResolve))
            {
                return null;
            }

            var item = itemToResolve.Trim();
            var xPathHelper = "";
            if (item.StartsWith("{xph:"))
            {
                // After an "{xph:...}" prefix the remainder is only checked for "{context}" or
                // used as XPath; a "{text}" or "{def}" marker after it is not recognised. For
                // example, "{xph:lang}@code" applies helper lang to the value of @code.
                xPathHelper = item.Substring(5, item.IndexOf('}') - 5);
                item = item.Substring(item.IndexOf('}') + 1);
            }
            else if (item.StartsWith("{text}"))
            {
                return item.Substring(6);
            }
            else if (item.StartsWith("{def}"))
            {
                isDefault = true;
                return item.Substring(5);
            }

            if (item.Equals("{context}"))
            {
                return ResolveXPathHelper(xPathHelper, findingText);
            }

            var xNode = node.SelectSingleNode(item, namespaceManager);
            if (xNode != null)
            {
                return ResolveXPathHelper(xPathHelper, xNode.Value);
            }

            return null;
        }

        /// <summary>
        /// Applies helper id to a value. An empty or unknown id returns the value unchanged;
        /// otherwise "{0}" in the template is replaced by the value, and a template without both
        /// markers is returned as substituted.
        /// </summary>
        private string? ResolveXPathHelper(string id, string? parameter)
        {
            if (string.IsNullOrEmpty(id))
            {
                return parameter;
            }
            if (!_xPathHelpers.ContainsKey(id))
            {
                return parameter;
            }
            var xPath = _xPathHelpers[id];
            xPath = xPath.Replace("{0}", parameter);
            if (xPath.Contains("[xpath]") && xPath.Contains("[file]"))
            {
                // The XPath is the text between "[xpath]" and the last "[file]", the file name is
                // what follows it. For example, "[xpath]//code[@id='{0}']/@label[file]bb" with
                // value A1 gives XPath //code[@id='A1']/@label and file bb.
                var xPathHelper = xPath.Substring(xPath.IndexOf("[xpath]", StringComparison.Ordinal) +
                                                        "[xpath]".Length);
                xPathHelper = xPathHelper.Substring(0, xPathHelper.LastIndexOf("[file]", StringComparison.Ordinal));
                var xPathFile = xPath.Substring(xPath.LastIndexOf("[file]", StringComparison.Ordinal) + "[file]".Length);
                // File names shorter than 10 characters are looked up as backbone keys without
                // reporting findings; an unresolved key returns the original value.
                if (xPathFile.Length < 10)
                {
                    xPathFile = GetIndexFileFromBackboneKeyOrFile(null, xPathFile, false)!;
                }

                if (string.IsNullOrEmpty(xPathFile))
                {
                    return parameter;
                }
                try
                {
                    var xPathDocument = _engine.GetXmlDocument(xPathFile);
                    var xPathNamespaceManager = _engine.GetXmlNameSpaceManager(xPathFile);

                    try
                    {
                        // The InnerText of the first node the XPath selects in that file replaces
                        // the value; any load or selection failure returns the original value
                        // instead.
                        xPath = xPathDocument!.SelectSingleNode(xPathHelper, xPathNamespaceManager!)!.InnerText;

                    }
                    catch (Exception ex)
                    {
                        xPath = parameter!;
                        _logger.LogError(ex, xPathHelper);
                    }
                }
                catch
                {
                    xPath = parameter!;
                }
            }

            return xPath;
        }

        /// <summary>
        /// Same first steps as LocateFile but returns a flag: an existing file passes unless
        /// enforcement puts it outside r_sequence_path, and an existing app-path sequence folder
        /// with enforcement off means false. Any exception gives false.
        /// </summary>
        public bool FileExists(string? file)
        {
            if (string.IsNullOrEmpty(file))
            {
                return false;
            }
            var appPath = _engine.GetVariable<string>("r_app_path", string.Empty);
            var rAlternativeRootPaths = _engine.GetVariable<string>("r_alternative_root_paths", string.Empty);
            try
            {
                if (System.IO.File.Exists(file))
                {
                    if (_engine.GetVariable<bool>("r_enforce_altroot", false) && IsFileInContextFolder(file, appPath))
                    {
                        if (IsFileInContextFolder(file, _engine.GetVariable("r_sequence_path", string.Empty)))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }

                try
                {
                    if (Directory.Exists(Path.Combine(appPath, Common.IO.GetSequenceFromFilePath(_engine, Path.GetFullPath(file)))) && !_engine.GetVariable<bool>("r_enforce_altroot", false))
                    {
                        return false;
                    }
                }
                catch
                {
                    return false;
                }

                // Unlike LocateFile there is no rewrite of foreign root prefixes first, and the
                // app path is replaced case-sensitively for each root.
                if (!string.IsNullOrEmpty(rAlternativeRootPaths))
                {
                    foreach (var alternativeTargetPath in rAlternativeRootPaths.Split('|'))
                    {
                        if (!string.IsNullOrEmpty(alternativeTargetPath) && System.IO.File.Exists(file.Replace(appPath, alternativeTargetPath)))
                        {
                            return true;
                        }
                    }
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Follows a "path#id" reference: path is resolved against the backbone file's folder and
        /// must exist, the leaf element whose ID equals id is found, and its xlink:href is joined
        /// to the loaded file's folder with '/' turned into the platform separator. Anything else
        /// gives null.
        /// </summary>
        public string ResolveIndexReference(string href, string backboneFileName, bool parseDtd = true)
        {
            var position = href.IndexOf('#');
            if (position > 0)
            {
                var path = href[..position];
                var id = href[(position + 1)..];
                path = BuildFullPath(new FileInfo(backboneFileName).DirectoryName, path, true);
                if (FileExists(path))
                {
                    var xml = _engine.GetXmlDocument(path, parseDtd);
                    var namespaceManager = _engine.GetXmlNameSpaceManager(path, parseDtd);

                    if(namespaceManager == null || xml == null)
                    {
                        _logger.LogError("Could not load xml file {0}", path);
                        return null;
                    }

                    // The id is placed inside single quotes in the XPath, and the xxx and xlink
                    // prefixes must be declared in the namespace manager returned by the engine.
                    var node = xml.SelectSingleNode($"//xxx:leaf[@ID='{id}']", namespaceManager);
                    if (node != null)
                    {
                        var newHref = Common.XmlHelper.GetXmlValue(node, "@xlink:href", namespaceManager);
                        if (!string.IsNullOrEmpty(newHref))
                        {
                            return Path.Combine(new FileInfo(path).DirectoryName, newHref.Replace('/',System.IO.Path.DirectorySeparatorChar));
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same as the other overload, but the id is looked up in the prebuilt id2Href map instead
        /// of loading the XML file; an id not in the map gives null.
        /// </summary>
        public string? ResolveIndexReference(string href, Dictionary<string, string> id2Href, string backboneFileName)
        {
            var position = href.IndexOf('#');
            if (position > 0)
            {
                var path = href[..position];
                var id = href[(position + 1)..];
                path = BuildFullPath(new FileInfo(backboneFileName).DirectoryName, path, true);
                if (FileExists(path))
                {
                    if (!id2Href.ContainsKey(id))
                    {
                        return null;
                    }

                    var newHref = id2Href[id];
                    return Path.Combine(new FileInfo(path).DirectoryName, newHref.Replace('/', System.IO.Path.DirectorySeparatorChar));
                }
            }
            return null;
        }

        /// <summary>
        /// A null id returns false with value null instead of throwing on the dictionary lookup.
        /// </summary>
        public bool TryGetXPathHelper(string? id, out string? value)
        {
            value = null;
            if (id == null)
            {
                return false;
            }

            return _xPathHelpers.TryGetValue(id, out value);
        }

        /// <summary>
        /// Calls with a null id or template are ignored; a later call with the same id replaces the
        /// earlier template.
        /// </summary>
        public void SetXPathHelper(string? id, string? xPath)
        {
            if (xPath == null || id == null)
            {
                return;
            }
            _xPathHelpers[id] = xPath;
        }

        /// <summary>
        /// Chooses the check from the prefix of customValueUnhandled: a profile enum by that name
        /// if there is one, else an external file. Exact match, case-insensitive match and regex
        /// match are the three modes; without a prefix the value is matched against rex.
        /// </summary>
        public bool IsEnumerationMatch(Regex rex, string customValueUnhandled, string? xPathValue, string xPathExtEnum)
        {
            // "[custom_enum]" and "[custom_enum_ignorecase]" differ at the character after
            // "custom_enum", so neither test catches the other's prefix.
            if (customValueUnhandled.StartsWith("[custom_enum]"))
            {
                var item = customValueUnhandled.Replace("[custom_enum]", "");
                if (_engine.Profile.TryGetCustomEnum(item, out var enumeration))
                {
                    return enumeration!.Contains(xPathValue);
                }

                return CheckExternalEnumeration(item, xPathValue, xPathExtEnum, false);
            }


            if (customValueUnhandled.StartsWith("[custom_enum_ignorecase]"))
            {
                var item = customValueUnhandled.Replace("[custom_enum_ignorecase]", "");
                if (_engine.Profile.TryGetCustomEnum(item, out var enumeration))
                {
                    return enumeration!.Contains(xPathValue, StringComparer.InvariantCultureIgnoreCase);
                }

                return CheckExternalEnumeration(item, xPathValue, xPathExtEnum, false, true);
            }

            if (customValueUnhandled.StartsWith("[custom_enum_regex]"))
            {
                var item = customValueUnhandled.Replace("[custom_enum_regex]", "");
                if (_engine.Profile.TryGetCustomEnum(item, out var enumeration))
                {
                    // In regex mode each enum entry is a pattern matched against the value, not
                    // the other way round.
                    return enumeration!.Any(value => Regex.IsMatch(xPathValue, value));
                }

                return CheckExternalEnumeration(item, xPathValue, xPathExtEnum, true);
            }

            return rex.IsMatch(xPathValue);
        }

        /// <summary>
        /// Checks a value against an external enumeration. A "[xml]" or "[xml_with_dtd]" marker
        /// anywhere in the name selects an XPath check on that XML file without or with DTD
        /// parsing; otherwise the file is read as one entry per line.
        /// </summary>
        private bool CheckExternalEnumeration(string fileName, string value, string xPathExtEnum, bool useRegex,
            bool ignoreCase = false)
        {
            if (fileName.Contains("[xml]"))
            {
                return CheckExternalXPath(fileName.Replace("[xml]", ""), value, xPathExtEnum, useRegex, ignoreCase,
                    false);
            }

            if (fileName.Contains("[xml_with_dtd]"))
            {
                return CheckExternalXPath(fileName.Replace("[xml_with_dtd]", ""), value, xPathExtEnum, useRegex,
                    ignoreCase, true);
            }

            // Lines are stored lowercased only when the call that first loads the file passes
            // ignoreCase; the cache is keyed by file name alone, so later calls reuse that stored
            // form.
            if (!_externalEnums.ContainsKey(fileName))
            {
                if (System.IO.File.Exists(fileName))
                {
                    try
                    {
                        _externalEnums.Add(fileName, new HashSet<string>());
                        TextReader tr = new StreamReader(fileName); //open the file
                        string content;
                        do //read the file line by line
                        {
                            content = tr.ReadLine()!;
                            if (content != null)
                            {

                                if (ignoreCase)
                                {
                                    content = content.ToLower();
                                }

                                _externalEnums[fileName].Add(content);

                            }
                        } while (content != null);

                        tr.Close();
                    }
                    catch (Exception e)
                    {
                        _logger.LogError(e,"Error reading external enumeration from file {filename}",fileName);
                        return false;
                    }
                }
                else
                {
                    // A missing file is not cached, so it is looked for again on the next call.
                    return false; //file does not exist
                }
            }


            if (!useRegex)
            {
                // In case-insensitive mode the value is lowercased to match lines stored
                // lowercased.
                if (ignoreCase)
                {
                    value = value.ToLower();

                }
                return _externalEnums[fileName].Contains(value);

            }

            foreach (var externalValue in _externalEnums[fileName])
            {
                // Like the XML branch, the value is the input here and the file line is the
                // pattern.
                if (Regex.IsMatch(value, externalValue))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Runs fileProcessingAction for each found backbone without a sequence whose Id starts
        /// with backboneId, or for all such backbones when the id is empty. A "[regex]" id instead
        /// runs it for every file under r_sequence_path, searched recursively, that matches the
        /// pattern left after removing the marker.
        /// </summary>
        public void ExecuteForEachBackboneOrMatchingFile(IWorkflowAction? action, string backboneId, bool hideFindings, string? saveErrorTo, bool catchExceptions, Action<string> fileProcessingAction)
        {
            void ProcessAndHandleExceptions(string file)
            {
                try
                {
                    // With catchExceptions set, a failure is appended to saveErrorTo as
                    // "file:message" and the loop goes on; otherwise the exception leaves the
                    // method and stops the loop.
                    fileProcessingAction(file);
                }
                catch (Exception ex)
                {
                    if (!catchExceptions)
                    {
                        throw;
                    }
                    _engine.AddTextToVariable(saveErrorTo, file + ":" + ex.Message);
                }
            }

            if (!backboneId.StartsWith("[regex]"))
            {
                // A missing variable means no detection has run and is reported, while an empty
                // list simply processes nothing.
                var bbFound = _engine.GetVariable<List<IdentifiedBackbone>?>("r_backbones_found");

                if (bbFound == null)
                {
                    if (!hideFindings)
                    {
                        _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rule_error_processing"),
                            true, false, false, _engine.Localization.AddWrapper("i18n_rpt_no_backbones_found"));
                    }
                    _engine.AddTextToVariable(saveErrorTo, _engine.Localization.Get("i18n_rpt_no_backbones_found") );
                    return;
                }

                var progress = 0;

                foreach (var identifiedBackbone in bbFound)
                {
                    if (string.IsNullOrEmpty(identifiedBackbone.Sequence))
                    {
                        if (identifiedBackbone.Id.StartsWith(backboneId) || backboneId.Length == 0)
                        {
                            // Current counts only matching backbones while Total is the whole
                            // list; with 5 backbones and 2 matches the progress shows 0 and then 1
                            // of 5.
                            _engine.SetProgressText(action, new Progress{Message = Path.GetFileName(identifiedBackbone.FileName), Current = progress++, Total = bbFound.Count});
                            ProcessAndHandleExceptions(identifiedBackbone.FileName);
                        }
                    }
                }
            }
            else
            {
                foreach (var file in Common.IO.EnumerateFiles(_engine.GetVariable<string>("r_sequence_path"), "*", SearchOption.AllDirectories,
                             backboneId.Replace("[regex]", ""), _logger,false))
                {
                    ProcessAndHandleExceptions(file);
                }
            }
        }

        /// <summary>
        /// Selects nodes with xPathExtEnum and matches the value against each node's text as a
        /// regex pattern, ignoring case, or exactly. On a match it stores the node's siblings as
        /// engine variables and returns true; a missing document or any exception gives false.
        /// </summary>
        private bool CheckExternalXPath(string fileName, string value, string xPathExtEnum, bool useRegex,
            bool ignoreCase, bool parseDtd)
        {
            var xmlDoc = _engine.GetXmlDocument(fileName, parseDtd);
            var namespaceManager = _engine.GetXmlNameSpaceManager(fileName, parseDtd);
            if (xmlDoc != null)
            {
                try
                {
                    bool found = false;
                    var nodes = xmlDoc.SelectNodes(xPathExtEnum, namespaceManager!);
                    if (nodes == null)
                    {
                        return false;
                    }
                    foreach (XmlNode node in nodes)
                    {
                        if (useRegex && Regex.IsMatch(value, node.InnerText))
                        {
                            found = true;
                        }
                        else if (ignoreCase && value.Equals(node.InnerText, StringComparison.InvariantCultureIgnoreCase))
                        {
                            found = true;
                        }
                        else if (value.Equals(node.InnerText))
                        {
                            found = true;
                        }

                        // An XmlAttribute has a null ParentNode, so a match on an attribute
                        // returns true without setting any variables.
                        if (node.ParentNode == null & found)
                        {
                            return found;
                        }
                        if (node.ParentNode != null)
                        {
                            if (found)
                            {
                                // Each sibling with a different local name is stored as "r_" plus
                                // the root's name attribute, "_" and the sibling's name. For
                                // example, with root name="colors" and
                                // <item><code>R</code><label>Red</label></item>, matching R sets
                                // r_colors_label to Red; regex mode uses the prefix "r_[regex]_".
                                foreach (XmlNode nodeX in node.ParentNode.ChildNodes)
                                {
                                    if (!nodeX.LocalName.Equals(node.LocalName))
                                    {
                                        if (xmlDoc.DocumentElement?.Attributes["name"] is { } nameNode)
                                        {
                                            var nameNodeValue = nameNode.Value;
                                            var prefix = useRegex ? "r_[regex]_" : "r_";
                                            _engine.SetVariable(prefix + nameNodeValue + "_" + nodeX.LocalName, nodeX.InnerText);
                                        }
                                    }
                                }
                                // The first matching node with a parent ends the search, whether
                                // or not the root carries a name attribute.
                                return true;
                            }
                        }
                    }
                }
                catch
                {
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// The empty map counts as no cache, so the next GetListOfAllSequenceFolders call without a
        /// sequenceAlternative rebuilds the listing.
        /// </summary>
        public void ResetApplicationSequenceFolders()
        {
            _engine.SetVariable("r_app_sequence_folders_combined", new SortedDictionary<string, string>(new NaturalSortComparer<string>(true)));
        }
    }
}
