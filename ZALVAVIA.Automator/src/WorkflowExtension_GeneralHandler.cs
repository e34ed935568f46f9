/*
 * Provides workflow actions for copying files and folders, setting file attributes, writing text
 * or hyperlinks to the report, downloading a file and measuring text length. Each action finds its
 * implementation with Extension.GetActionParamsIndex, resolves its parameters against that
 * implementation's ActionParameters and modParams, and reports the outcome through optional
 * success and error variables and Extension.HandleError. CopyFileOrFolder, SetFileAttributes,
 * InfoOutput, PrintMessage and InfoOutputAsLink resolve their parameters first and then return
 * early in test mode, while DownloadFile and GetTextLength have no such check. Private helpers
 * copy folder trees, prune empty folders and probe read access. ResolveL10NWrapperWithSplit
 * prepares text for the two text-output actions.
 */
using ZALVAVIA.Automator.Globals;
using ZALVAVIA.Automator.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Common.Logging;

namespace ZALVAVIA.Automator
{
    public partial class WorkflowExtension_General
    {
        /// <summary>
        /// The Common.Logging logger for this class is created on first access to Value, not when
        /// the type loads.
        /// </summary>
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<WorkflowExtension_General>);

        /// <summary>
        /// The Export contract name and the WorkflowExtensionExport metadata register this method
        /// as a workflow action; Parameters lists the parameter names the body resolves.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{A1A0395C-2E59-4030-A336-DEE0470EE73A}", Category = "General", Subject = "Files and folders", Check = "Copy file or folder", Parameters = "path_from,path_to,save_success_to,report_error,save_error_to,pattern_files_regex,pattern_folders_regex,remove_empty_folders,retries_max,retries_wait", LicKey = "General")]
        public void CopyFileOrFolder(IWorkflowActivity activity, System.Collections.Generic.Dictionary<string, ActionParam> modParams)
        {
            // All parameters come from the implementation selected here, merged with modParams, so
            // the index must be found before any value is read.
            int implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[implementationIndex].ActionParameters;
            string pathFrom = Extension.GetParamResolved("path_from", actionParams, modParams);
            string pathTo = Extension.GetParamResolved("path_to", actionParams, modParams);
            string patternFiles = Extension.GetParamResolved("pattern_files_regex", actionParams, modParams);
            string patternFolders = Extension.GetParamResolved("pattern_folders_regex", actionParams, modParams);
            // A missing remove_empty_folders parameter falls back to "false", so empty folders are
            // kept unless this is asked for.
            bool removeEmptyFolders = Misc.BoolFromString(Extension.GetParamResolved("remove_empty_folders", actionParams, modParams, false, "false"));
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams).Trim();
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, false, "false"));
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams).Trim();
            // retries_max defaults to "0", which still gives one attempt, because the loops below
            // test the counter before decrementing it.
            string retriesMax = Extension.GetParamResolved("retries_max", actionParams, modParams, false, "0").Trim();
            int retries, retriesWaitMs;
            string retriesWait = Extension.GetParamResolved("retries_wait", actionParams, modParams, false, "1000").Trim();

            // Parameters are still resolved in test mode, but nothing on disk is touched and no
            // variable is written.
            if (activity.IsTest) return;

            // Non-numeric values fall back silently: retries to 0 and the wait to 1000 ms.
            if (!int.TryParse(retriesMax, out retries)) retries = 0;
            if (!int.TryParse(retriesWait, out retriesWaitMs)) retriesWaitMs = 1000;

            // Preset to "false" so that every path that does not reach a successful copy leaves
            // the variable at "false".
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable<string>(saveSuccessTo, "false");

            // A path that is an existing file is copied as one file; an existing directory is
            // copied as a tree; anything else is reported as missing.
            if (File.Exists(pathFrom))
            {
                // The post-decrement gives retries + 1 attempts. With retries = 2 the checks see
                // 2, 1 and 0, so three attempts run with two sleeps between them; a negative value
                // gives no attempt and leaves success at "false".
                while (retries-- >= 0)
                {
                    try
                    {
                        bool copyFile = true;
                        // The file pattern is matched against the whole source path here, whereas
                        // CopyFolder matches it against file names only. When it does not match,
                        // the loop breaks without copying and success stays "false".
                        if (!string.IsNullOrEmpty(patternFiles)) copyFile = new Regex(patternFiles).IsMatch(pathFrom);
                        if (copyFile)
                        {
                            // The third argument overwrites an existing target, so pathTo must
                            // name the destination file, not a folder.
                            File.Copy(pathFrom, pathTo, true);
                            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable<string>(saveSuccessTo, "true");
                        }
                        break;
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(handler => handler("Error copying file {0}", pathFrom), ex);
                        // After the decrement the counter is negative only when the final attempt
                        // has just failed, so the error is handled once and earlier failures are
                        // only logged.
                        if (retries < 0)
                        {
                            Extension.HandleError(activity, implementationIndex, saveSuccessTo, saveErrorTo, reportError, "", ex);
                            // The counter is already negative, so the loop condition fails and the
                            // loop ends.
                            continue;
                        }
                        else
                        {
                            // The wait happens only between attempts, never after the last one.
                            System.Threading.Thread.Sleep(retriesWaitMs);
                        }
                    }
                }
            }
            else if (Directory.Exists(pathFrom))
            {
                while (retries-- >= 0)
                {
                    try
                    {
                        // A failed attempt may leave part of the tree copied; the next attempt
                        // copies it again, and existing files are overwritten.
                        CopyFolder(pathFrom, pathTo, patternFiles, patternFolders);
                        if (removeEmptyFolders)
                        {
                            // Runs on the whole destination tree after copying, so empty folders
                            // that were already there are removed as well. pathTo itself is kept.
                            DeleteEmptySubdirectoriesSingleThread(pathTo);
                        }
                        // Set to "true" even when the patterns excluded every file, because
                        // success means only that no exception was thrown.
                        if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable<string>(saveSuccessTo, "true");
                        break;
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(handler => handler("error copying folder {0}", pathFrom), ex);
                        if (retries < 0)
                        {
                            Extension.HandleError(activity, implementationIndex, saveSuccessTo, saveErrorTo, reportError, "", ex);
                            continue;
                        }
                        else
                        {
                            System.Threading.Thread.Sleep(retriesWaitMs);
                        }
                    }
                }
            }
            else
            {
                // A missing source does not go through HandleError: a finding is written when
                // errors are reported, the error text is stored, and success stays at its preset
                // "false".
                if (reportError) Extension.Finding(activity, implementationIndex, "File system object does not exist", false, pathFrom);
                if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable<string>(saveErrorTo, "File system object does not exist: " + pathFrom);
            }

        }

        /// <summary>
        /// Sets or clears file attributes on a single file or on every file found under a
        /// directory. Entries in the comma-separated attributes list are FileAttributes names, and
        /// a leading "!" clears the named attribute instead of setting it.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{29969A86-D906-4C39-B583-740D665251EB}", Category = "General", Subject = "Files and folders", Check = "Set File Attributes", Parameters = "path,save_success_to,report_error,save_error_to,pattern_files_regex,attributes", LicKey = "General")]
        public void SetFileAttributes(IWorkflowActivity activity, System.Collections.Generic.Dictionary<string, ActionParam> modParams)
        {
            int implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[implementationIndex].ActionParameters;
            string path = Extension.GetParamResolved(P_PATH, actionParams, modParams);
            string attributes = Extension.GetParamResolved("attributes", actionParams, modParams);
            string patternFiles = Extension.GetParamResolved("pattern_files_regex", actionParams, modParams);
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams).Trim();
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, false, "false"));
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams).Trim();

            if (activity.IsTest) return;

            // Success is preset to "true" before any work; the error paths pass saveSuccessTo on
            // to HandleError.
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable<string>(saveSuccessTo, "true");

            // Um sicherzustellen, dass die Exception bezogenen Meldungen nicht für jede Datei angezeigt werden, die zusätzlich
            // in einer Liste erfasst werden.
            List<string> exceptionMessages = new List<string>();

            if (File.Exists(path))
            {
                // Each comma-separated entry is handled on its own, so a bad entry does not stop
                // the ones after it.
                foreach (string attributeName in attributes.Split(','))
                {
                    //  Behandlung von einzelnen Datei-Objekten

                    try
                    {
                        // Attributes are read again for each entry, so every entry sees the
                        // changes made by earlier entries.
                        FileAttributes currentAttributes = File.GetAttributes(path);
                        FileAttributes newAttributes;
                        // The "!" prefix is stripped before parsing. The same check decides below
                        // whether to clear or set.
                        if ((attributeName.StartsWith("!") ? Enum.TryParse(attributeName.Substring(1), out newAttributes) : Enum.TryParse(attributeName, out newAttributes)) == true)
                        {
                            if (attributeName.StartsWith("!"))
                            {
                                // Normal marks a file with no other attributes, so clearing an
                                // attribute from it writes back the same value. Otherwise the
                                // named flag is masked out: clearing Archive from Archive|Hidden
                                // leaves Hidden.
                                if (currentAttributes.HasFlag(FileAttributes.Normal)) File.SetAttributes(path, currentAttributes);
                                else File.SetAttributes(path, currentAttributes & ~newAttributes);
                            }
                            else
                            {
                                // When the file is Normal, the new attribute replaces Normal
                                // instead of being OR-ed with it: "Hidden" on a Normal file gives
                                // Hidden, while on an Archive file it gives Archive|Hidden.
                                if (currentAttributes.HasFlag(FileAttributes.Normal)) File.SetAttributes(path, newAttributes);
                                else File.SetAttributes(path, currentAttributes | newAttributes);
                            }
                        }
                        else
                        {
                            // Invalid names are recorded once per name. Messages from exceptions
                            // include the path and are added without this check.
                            if (!exceptionMessages.Contains("Invalid attribute name: " + attributeName))
                            {
                                exceptionMessages.Add("Invalid attribute name: " + attributeName);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        exceptionMessages.Add(path + " - Error setting attribute " + attributeName + ": " + ex.Message);
                    }
                }

                // Every collected message goes to HandleError separately, after all entries have
                // been tried.
                if (exceptionMessages.Count > 0)
                {
                    foreach (string message in exceptionMessages)
                    {
                        Extension.HandleError(activity, implementationIndex, saveSuccessTo, saveErrorTo, reportError, message);
                    }
                }

            }
            else if (Directory.Exists(path))
            {
                // The same per-entry logic runs for each path this enumeration yields;
                // patternFiles is passed to it as its last argument.
                foreach (string currentFilePath in IO.EnumerateFiles(path, "*", SearchOption.AllDirectories, patternFiles))
                {
                    //  Schleife für Verzeichnisse

                    foreach (string attributeName in attributes.Split(','))
                    {
                        try
                        {

                            // As in the single-file branch, attributes are re-read per entry and
                            // per file, so earlier entries on the same file are taken into
                            // account.
                            FileAttributes currentAttributes = File.GetAttributes(currentFilePath);
                            FileAttributes newAttributes;
                            if ((attributeName.StartsWith("!") ? Enum.TryParse(attributeName.Substring(1), out newAttributes) : Enum.TryParse(attributeName, out newAttributes)) == true)
                            {
                                if (attributeName.StartsWith("!"))
                                {
                                    if (currentAttributes.HasFlag(FileAttributes.Normal)) File.SetAttributes(currentFilePath, currentAttributes);
                                    else File.SetAttributes(currentFilePath, currentAttributes & ~newAttributes);
                                }
                                else
                                {
                                    if (currentAttributes.HasFlag(FileAttributes.Normal)) File.SetAttributes(currentFilePath, newAttributes);
                                    else File.SetAttributes(currentFilePath, currentAttributes | newAttributes);
                                }
                            }
                            else
                            {
                                if (!exceptionMessages.Contains("Invalid attribute name: " + attributeName))
                                {
                                    exceptionMessages.Add("Invalid attribute name: " + attributeName);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            exceptionMessages.Add(currentFilePath + " - Error setting attribute " + attributeName + ": " + ex.Message);
                        }
                    }
                }

                // Because invalid names are de-duplicated, a bad entry is reported once for the
                // whole tree, not once for each file.
                if (exceptionMessages.Count > 0)
                {
                    foreach (string message in exceptionMessages)
                    {
                        Extension.HandleError(activity, implementationIndex, saveSuccessTo, saveErrorTo, reportError, message);
                    }
                }
            }
            else Extension.HandleError(activity, implementationIndex, saveSuccessTo, saveErrorTo, reportError, "File system object does not exist: " + path);

        }


        /// <summary>
        /// Writes text to the report as information. Every action parameter except the control and
        /// database parameters becomes text, optionally split into lines and prefixed with a
        /// formatting tag.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{CBDC66D4-D56B-44A0-B1EC-7043B2D4B5E7}", Category = "General", Subject = "Information", Check = "Text output", Parameters = "text,text_formatting,split_line_at,allow_duplicates,use_raw_text,database_subject_code,database_item_id,database_item_type", LicKey = "General")]
        public void InfoOutput(IWorkflowActivity activity, System.Collections.Generic.Dictionary<string, ActionParam> modParams)
        {
            int implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[implementationIndex].ActionParameters;
            string splitLineAt = Extension.GetParamResolved("split_line_at", actionParams, modParams);
            string textFormatting = Extension.GetParamResolved("text_formatting", actionParams, modParams);
            bool allowDuplicates = Misc.BoolFromString(Extension.GetParamResolved("allow_duplicates", actionParams, modParams, false, "false"));
            bool useRawText = Misc.BoolFromString(Extension.GetParamResolved("use_raw_text", actionParams, modParams, false, "false"));
            string subjectCode = Extension.GetParamResolved(P_DATABASE_SUBJECT_CODE, actionParams, modParams);
            string itemId = Extension.GetParamResolved(P_DATABASE_ITEM_ID, actionParams, modParams);
            string itemType = Extension.GetParamResolved(P_DATABASE_ITEM_TYPE, actionParams, modParams);

            if (activity.IsTest) return;

            // The formatting value is wrapped once and later prepended to every text part. An
            // empty value adds no prefix.
            if (!string.IsNullOrEmpty(textFormatting)) textFormatting = "<fx>" + textFormatting + "</fx>";

            List<string> textParts = new List<string>();

            // Text is taken from every parameter that is not in the skip list below, in the
            // dictionary's enumeration order, so "text" and any other extra parameter each add to
            // the output.
            foreach (var kvp in actionParams)
            {
                if (kvp.Key.Equals("out_file"))
                {
                    continue;
                }
                if (kvp.Key.Equals("split_line_at"))
                {
                    continue;
                }
                if (kvp.Key.Equals("text_formatting"))
                {
                    continue;
                }
                if (kvp.Key.Equals("allow_duplicates"))
                {
                    continue;
                }
                if (kvp.Key.Equals("use_raw_text"))
                {
                    continue;
                }
                if (kvp.Key.Equals(P_DATABASE_SUBJECT_CODE))
                {
                    continue;
                }
                if (kvp.Key.Equals(P_DATABASE_ITEM_ID))
                {
                    continue;
                }
                if (kvp.Key.Equals(P_DATABASE_ITEM_TYPE))
                {
                    continue;
                }
                if (kvp.Key.Equals("..."))
                {
                    continue;
                }
                string storedText = Extension.GetParamResolved(kvp.Key, actionParams, modParams);
                // Splitting happens only when a separator is set and occurs in the text. Example:
                // "a;b;;c" with ";" gives "a", "b" and "c", because empty pieces are dropped.
                if (!string.IsNullOrEmpty(splitLineAt) && storedText.Contains(splitLineAt))
                {
                    // The text first goes through ResolveL10NWrapperWithSplit, so a separator
                    // inside an L10N[[...]] token yields complete tokens instead of broken halves.
                    foreach (string s in ResolveL10NWrapperWithSplit(storedText, splitLineAt).Split(new string[] { splitLineAt },
                        StringSplitOptions.RemoveEmptyEntries))
                    {
                        textParts.Add(textFormatting + s);
                    }
                } else
                {
                    textParts.Add(textFormatting + storedText);
                }
            }

            // The database subject, item id and item type are passed with the output on this
            // object.
            var finding = new FindingDto
            {
                SubjectCode = subjectCode,
                ItemId = itemId,
                ItemType = itemType
            };

            // allowDuplicates chooses the duplicates variant, which does not receive useRawText;
            // the other variant gets that flag.
            if (allowDuplicates)
            {
                Extension.InfoWithDuplicatesEx(activity, implementationIndex, finding, modParams, I18N.AddWrapper("i18n_txt_rpt_general_info_output"), false, textParts.ToArray());
            }
            else
            {
                Extension.InfoEx(activity, implementationIndex, finding, modParams, I18N.AddWrapper("i18n_txt_rpt_general_info_output"), false, useRawText, textParts.ToArray());
            }
        }

        /// <summary>
        /// Builds its text exactly like InfoOutput, but sends it through the Finding calls instead
        /// of the Info calls.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{CC46B823-D98F-4664-BDD9-111601719ADD}", Category = "General", Subject = "Information", Check = "Text output, with severity", Parameters = "text,text_formatting,split_line_at,allow_duplicates,use_raw_text,database_subject_code,database_item_id,database_item_type", LicKey = "General")]
        public void PrintMessage(IWorkflowActivity activity, System.Collections.Generic.Dictionary<string, ActionParam> modParams)
        {
            int implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[implementationIndex].ActionParameters;
            string splitLineAt = Extension.GetParamResolved("split_line_at", actionParams, modParams);
            string textFormatting = Extension.GetParamResolved("text_formatting", actionParams, modParams);
            bool allowDuplicates = Misc.BoolFromString(Extension.GetParamResolved("allow_duplicates", actionParams, modParams, false, "false"));
            bool useRawText = Misc.BoolFromString(Extension.GetParamResolved("use_raw_text", actionParams, modParams, false, "false"));
            string subjectCode = Extension.GetParamResolved(P_DATABASE_SUBJECT_CODE, actionParams, modParams);
            string itemId = Extension.GetParamResolved(P_DATABASE_ITEM_ID, actionParams, modParams);
            string itemType = Extension.GetParamResolved(P_DATABASE_ITEM_TYPE, actionParams, modParams);

            if (activity.IsTest) return;

            // The formatting value is wrapped in the same way as in InfoOutput and prepended to
            // each part.
            if (!string.IsNullOrEmpty(textFormatting)) textFormatting = "<fx>" + textFormatting + "</fx>";

            List<string> textParts = new List<string>();

            // The skip list matches InfoOutput's, so both actions read the same set of parameters
            // as text.
            foreach (var kvp in actionParams)
            {
                if (kvp.Key.Equals("out_file"))
                {
                    continue;
                }
                if (kvp.Key.Equals("split_line_at"))
                {
                    continue;
                }
                if (kvp.Key.Equals("text_formatting"))
                {
                    continue;
                }
                if (kvp.Key.Equals("allow_duplicates"))
                {
                    continue;
                }
                if (kvp.Key.Equals("use_raw_text"))
                {
                    continue;
                }
                if (kvp.Key.Equals(P_DATABASE_SUBJECT_CODE))
                {
                    continue;
                }
                if (kvp.Key.Equals(P_DATABASE_ITEM_ID))
                {
                    continue;
                }
                if (kvp.Key.Equals(P_DATABASE_ITEM_TYPE))
                {
                    continue;
                }
                if (kvp.Key.Equals("..."))
                {
                    continue;
                }
                string storedText = Extension.GetParamResolved(kvp.Key, actionParams, modParams);
                if (!string.IsNullOrEmpty(splitLineAt) && storedText.Contains(splitLineAt))
                {
                    foreach (string s in ResolveL10NWrapperWithSplit(storedText, splitLineAt).Split(new string[] { splitLineAt },
                        StringSplitOptions.RemoveEmptyEntries))
                    {
                        textParts.Add(textFormatting + s);
                    }
                } else
                {
                    textParts.Add(textFormatting + storedText);
                }
            }

            var finding = new FindingDto
            {
                SubjectCode = subjectCode,
                ItemId = itemId,
                ItemType = itemType
            };

            // The duplicates choice and the useRawText handling mirror InfoOutput, with
            // FindingWithDuplicatesEx and FindingEx in place of the Info calls.
            if (allowDuplicates)
            {
                Extension.FindingWithDuplicatesEx(activity, implementationIndex, finding, modParams, I18N.AddWrapper("i18n_txt_rpt_general_info_output"), false, textParts.ToArray());
            }
            else
            {
                Extension.FindingEx(activity, implementationIndex, finding, modParams, I18N.AddWrapper("i18n_txt_rpt_general_info_output"), false, useRawText, textParts.ToArray());
            }
        }

        /// <summary>
        /// Adds one hyperlink entry to the report, using the activity's report subject, the link,
        /// the optional target and the formatted text.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{F429DEAC-65D7-4C6F-A681-635FAA6EC7C2}", Category = "General", Subject = "Information", Check = "Text output as Hyperlink", Parameters = "text,text_formatting,link,target", LicKey = "General")]
        public void InfoOutputAsLink(IWorkflowActivity activity, System.Collections.Generic.Dictionary<string, ActionParam> modParams)
        {
            int implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[implementationIndex].ActionParameters;
            string text = Extension.GetParamResolved(P_TEXT, actionParams, modParams, false);
            string link = Extension.GetParamResolved("link", actionParams, modParams, false);
            string textFormatting = Extension.GetParamResolved("text_formatting", actionParams, modParams, false, "");
            string target = Extension.GetParamResolved("target", actionParams, modParams, false, "");

            if (activity.IsTest) return;

            if (!string.IsNullOrEmpty(textFormatting)) textFormatting = "<fx>" + textFormatting + "</fx>";

            // The report subject is resolved against profile variables first and then, when
            // modParams is present, against the module parameters.
            string reportSubject = _profileData.ResolveVariables(Globals.Extension.GetReportSubject(activity.Implementations[implementationIndex]), false);
            if (modParams != null) reportSubject = Extension.GetModParamsResolved(reportSubject, modParams);
            // The entry is keyed by the activity's GUID, and the formatting prefix is placed in
            // front of the link text.
            _runtimeData.Reporting.AddInfoHyperlink(Extension.GetActivityGUID(activity), reportSubject, link, textFormatting + text, target);
        }

        /// <summary>
        /// Downloads a URI to a file in 4096-byte chunks, optionally loads the result as XML, and
        /// records the destination path and the outcome in variables.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{153DE618-82AD-4BA5-83CD-274D5A63E209}", Category = "General", Subject = "Files and folders", Check = "Download File", Parameters = "uri,timeout,save_to,save_destination_to,use_file_guids,preload_xml,parse_dtd,save_success_to,report_error,save_error_to", LicKey = "General")]
        public void DownloadFile(IWorkflowActivity activity, System.Collections.Generic.Dictionary<string, ActionParam> modParams)
        {
            int implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[implementationIndex].ActionParameters;
            string uri = Extension.GetParamResolved("uri", actionParams, modParams);
            // A non-numeric or missing timeout becomes 60 seconds. An explicit "0" is kept, and
            // then any measurable delay after the first chunk aborts the download.
            int timeoutS = 0; if (!int.TryParse(Extension.GetParamResolved("timeout", actionParams, modParams), out timeoutS)) timeoutS = 60;
            string path = Extension.GetParamResolved("save_to", actionParams, modParams);
            string saveDestinationTo = Extension.GetParamResolved("save_destination_to", actionParams, modParams).Trim();
            bool useFileGuids = Misc.BoolFromString(Extension.GetParamResolved("use_file_guids", actionParams, modParams, false, "false"));
            bool preloadXml = Misc.BoolFromString(Extension.GetParamResolved("preload_xml", actionParams, modParams, false, "false"));
            bool parseDTD = Misc.BoolFromString(Extension.GetParamResolved("parse_dtd", actionParams, modParams, false, "false"));
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams).Trim();
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams).Trim();
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, false, "false"));

            bool isTemp = false;

            // Preset to "false" and set to "true" only at the end of the try block, so any
            // exception leaves "false".
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable<string>(saveSuccessTo, "false");

            try
            {

                // Without a target path, the file goes into a new GUID-named folder under the temp
                // path. isTemp records that this whole folder may be deleted later.
                if (string.IsNullOrEmpty(path))
                {
                    path = System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString()), "Download.fil");
                    isTemp = true;
                }
                else
                {
                    // The GUID's 32 hex characters are appended directly to the given path with no
                    // separator, so the path should end with the wanted file-name prefix.
                    if (useFileGuids) path += Guid.NewGuid().ToString().Replace("-", "");
                }
    
                // Cleared before the download so that a failure leaves an empty destination
                // instead of an older value.
                if (!string.IsNullOrEmpty(saveDestinationTo)) Extension.SetVariable<string>(saveDestinationTo, "");
    
                // Creates the parent folder, which for the temp case is the new GUID folder.
                if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(path))) System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
    
                // The clock starts before the request, so connecting and the response headers
                // count against the timeout.
                var startTime = DateTime.UtcNow;
                var request = System.Net.WebRequest.Create(uri);
                var response = request.GetResponse();
                using (var stream = response.GetResponseStream())
                {
                    using (var FS = System.IO.File.Create(path))
                    {
                        byte[] buffer = new byte[4096];
                        int read = stream.Read(buffer, 0, 4096);
                        while (read > 0)
                        {
                            FS.Write(buffer, 0, read);
                            var currentTime = DateTime.UtcNow;
                            // The elapsed time is checked only after each chunk is written, so a
                            // single Read that blocks is not cut short by this check.
                            if ((currentTime - startTime).TotalSeconds > timeoutS)
                            {
                                // The exception is caught below and handled like any other
                                // download error.
                                throw new ApplicationException("Download timed out");
                            }
                            read = stream.Read(buffer, 0, 4096);
                        }
                    }
                }
    
                // The path is stored only after the whole body has been written and the file
                // closed.
                if (!string.IsNullOrEmpty(saveDestinationTo)) Extension.SetVariable<string>(saveDestinationTo, path);
    
                // With preload_xml the file is parsed through Extension.GetXmlDocument and then
                // deleted, so the stored destination path no longer points to an existing file.
                if (preloadXml)
                {
                    Extension.GetXmlDocument(path, parseDTD, activity);
    
                    if (isTemp)
                    {
                        try
                        {
                            // For a temp download the whole GUID folder is removed; any failure to
                            // delete is ignored.
                            System.IO.Directory.Delete(System.IO.Path.GetDirectoryName(path), true);
                        } catch { }
                    } else
                    {
                        try
                        {
                            System.IO.File.Delete(path);
                        } catch { }
                    }
    
                }
                
                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable<string>(saveSuccessTo, "true");
            }
            catch (Exception ex)
            {
                Extension.HandleError(activity, implementationIndex, saveSuccessTo, saveErrorTo, reportError, "", ex);
            }

        }


        /// <summary>
        /// Stores the byte count of a text in a chosen encoding and its character count, writing
        /// each only when its target variable is named.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{7A105643-5515-4A42-A163-27E2FAA23770}", Category = "General", Subject = "Text", Check = "Get text length", Parameters = "text,encoding,save_byte_count_to,save_character_count_to,save_success_to,report_error,save_error_to", LicKey = "General")]
        public void GetTextLength(IWorkflowActivity activity, System.Collections.Generic.Dictionary<string, ActionParam> modParams)
        {
            int implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[implementationIndex].ActionParameters;
            string text = Extension.GetParamResolved(P_TEXT, actionParams, modParams);
            string encoding = Extension.GetParamResolved(P_ENCODING, actionParams, modParams);
            string saveByteCountTo = Extension.GetParamResolved("save_byte_count_to", actionParams, modParams);
            string saveCharacterCountTo = Extension.GetParamResolved("save_character_count_to", actionParams, modParams);
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams);
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams);
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, false, "false"));

            // Success is preset to "true"; errors are passed with this variable to HandleError.
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable<string>(saveSuccessTo, "true");

            try
            {
                if (!string.IsNullOrEmpty(saveByteCountTo))
                {
                    // Registering the code-pages provider makes code-page encodings such as
                    // "windows-1252" available to GetEncoding. It runs on each call that needs a
                    // byte count.
                    System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
                    // An empty encoding name means UTF-8. An unknown name makes GetEncoding throw,
                    // which ends up in HandleError. Example: "äb" is 3 bytes in UTF-8 and 2
                    // characters.
                    var enc = !string.IsNullOrEmpty(encoding) ? System.Text.Encoding.GetEncoding(encoding) : System.Text.Encoding.UTF8;
                    Extension.SetVariable<string>(saveByteCountTo, enc.GetByteCount(text).ToString());
                }
                // Length counts UTF-16 code units, so one emoji counts as 2 here and as 4 bytes in
                // UTF-8.
                if (!string.IsNullOrEmpty(saveCharacterCountTo)) Extension.SetVariable<string>(saveCharacterCountTo, text.Length.ToString());
            }
            catch (Exception ex)
            {
                Extension.HandleError(activity, implementationIndex, saveSuccessTo, saveErrorTo, reportError, "", ex);
            }

        }

        /// <summary>
        /// Checks read access under a folder and reports an access-denied finding for each file or
        /// folder that cannot be read, recursing only in the recursive modes.
        /// </summary>
        private void CheckFileFolderPermission(IWorkflowActivity activity, int implementationIndex, string folder, FileCheckMode checkMode, Regex rexFilter)
        {
            DirectoryInfo di;
            // In single_file mode the given path is a file, so the check runs on the folder that
            // contains it.
            if (checkMode == FileCheckMode.single_file) di = new DirectoryInfo(Path.GetDirectoryName(folder)); else di = new DirectoryInfo(folder);
            try
            {
                CheckFiles(activity, implementationIndex, di, checkMode, rexFilter);
                // The result is discarded. The call only makes a folder whose subfolders cannot be
                // listed throw, so it is reported by the catch below.
                di.GetDirectories();
                if (checkMode == FileCheckMode.files_recursively || checkMode == FileCheckMode.folders_recursively)
                {
                    foreach (System.IO.DirectoryInfo subDir in di.EnumerateDirectories())
                    {
                        // The filter is matched against the subfolder's full path; a subfolder
                        // that does not match is skipped together with everything below it.
                        if (rexFilter.IsMatch(subDir.FullName))
                        {
                            activity.ReportProgress(subDir.Name, -1, -1);
                            CheckFileFolderPermission(activity, implementationIndex, subDir.FullName, checkMode, rexFilter);
                        }
                    }
                }
            }
            catch
            {
                // Any failure in this folder, including one thrown while recursing, produces one
                // finding for the folder path.
                Extension.Finding(activity, implementationIndex, I18N.AddWrapper("i18n_txt_rpt_general_access_denied"), true, folder);
            }
        }

        private void CheckFiles(IWorkflowActivity activity, int implementationIndex, System.IO.DirectoryInfo di, FileCheckMode checkMode, Regex rexFilter)
        {
            System.IO.FileInfo[] files;
            try
            {
                // If the folder's files cannot be listed, the folder is reported once and none of
                // its files are checked.
                files = di.GetFiles();
            }
            catch (Exception)
            {
                Extension.Finding(activity, implementationIndex, I18N.AddWrapper("i18n_txt_rpt_general_access_denied"), true, di.FullName);
                return;
            }

            string current01 = (di.Parent != null ? di.Parent + @"\" : "") + di.Name;
            // The upper bound is Length - 1, so an empty folder gives -1 and the loop does not
            // run.
            int upperBound01 = files.GetUpperBound(0);
            activity.ReportProgress(current01, 0, 1);
            for (int i = 0; i <= upperBound01; i++)
            {
                try
                {
                    // Per-file progress appears only for more than 21 files. With 21 files the
                    // upper bound is 20, so only the folder-level progress is shown.
                    if (upperBound01 > 20) activity.ReportProgress(files[i].Name, i, upperBound01);
                    if (rexFilter.IsMatch(files[i].FullName))
                    {
                        // Opening the file for reading and closing it at once is the access test;
                        // a failure reports that single file and moves on to the next.
                        Stream stream = files[i].OpenRead();
                        stream.Close();
                    }
                }
                catch
                {
                    Extension.Finding(activity, implementationIndex, I18N.AddWrapper("i18n_txt_rpt_general_access_denied"), true, files[i].FullName);
                }
            }
        }

        /// <summary>
        /// Copies a folder tree recursively, creating every destination folder and copying only
        /// files whose names match patternFiles from folders whose full paths match patternFolders.
        /// </summary>
        private void CopyFolder(string sourceFolder, string destFolder, string patternFiles, string patternFolders)
        {
            if (!Directory.Exists(destFolder))
            {
                // Destination folders are created even when the folder pattern excludes their
                // files, so the copy can leave empty folders behind; remove_empty_folders exists
                // to prune them.
                Directory.CreateDirectory(destFolder);
            }

            bool run = true;
            // The folder pattern is tested against the full source path with IsMatch, so an
            // unanchored pattern matches anywhere in it. It only gates this folder's own files,
            // never the recursion below.
            if (!string.IsNullOrEmpty(patternFolders)) run = new Regex(patternFolders).IsMatch(sourceFolder);

            if (run)
            {
                string[] files = Directory.GetFiles(sourceFolder);
                foreach (string file in files)
                {
                    run = true;
                    string name = Path.GetFileName(file);
                    // Here the file pattern is tested against the file name only. A new Regex is
                    // built for each file.
                    if (!string.IsNullOrEmpty(patternFiles)) run = new Regex(patternFiles).IsMatch(name);
                    if (run)
                    {
                        string dest = Path.Combine(destFolder, name);
                        File.Copy(file, dest, true);
                    }
                }
            }

            // Every subfolder is visited whatever the patterns are, so a matching folder under a
            // non-matching parent is still copied.
            string[] folders = Directory.GetDirectories(sourceFolder);
            foreach (string folder in folders)
            {
                string name = Path.GetFileName(folder);
                string dest = Path.Combine(destFolder, name);
                CopyFolder(folder, dest, patternFiles, patternFolders);
            }
        }

        /// <summary>
        /// Deletes empty folders bottom-up below the given folder and keeps the folder itself.
        /// </summary>
        private void DeleteEmptySubdirectoriesSingleThread(string parentDirectory)
        {
            foreach (string directory in Directory.GetDirectories(parentDirectory))
            {
                // Children are handled first, so a folder that held only empty folders is empty by
                // the time it is checked and is deleted too.
                DeleteEmptySubdirectoriesSingleThread(directory);
                // The non-recursive delete removes only a folder that has no files or folders left
                // in it.
                if (Directory.EnumerateFileSystemEntries(directory).Any() == false) Directory.Delete(directory, false);
            }
        }

        /// <summary>
        /// Rewrites each L10N[[...]] token whose text contains the separator into several complete
        /// tokens joined by the separator, so a later split yields whole tokens. Text outside the
        /// tokens is left unchanged.
        /// </summary>
        public static string ResolveL10NWrapperWithSplit(string originalText, string splitLineAt)
        {
            // The capturing group keeps each L10N[[...]] token as its own part between the
            // surrounding text; the lazy match ends a token at the first "]]". Empty parts are
            // dropped.
            var textParts = Regex.Split(originalText, @"((?<c>L10N\[\[).*?(?<-c>\]\]))").Where(split => !string.IsNullOrEmpty(split));
            var result = "";

            foreach (string textPart in textParts)
            {
                if (textPart.Contains(splitLineAt) &&
                    textPart.StartsWith("L10N[[") &&
                    textPart.EndsWith("]]"))
                {

                    // Strips the 6-character "L10N[[" and the 2-character "]]", splits on "|" and
                    // keeps the last segment that contains the separator. Example:
                    // "L10N[[key|a;b]]" with ";" gives "a;b".
                    var wrapperInnerPart = textPart.Substring(6, textPart.Length - 8).Split('|').Last(innerPart => innerPart.Contains(splitLineAt));

                    // Each piece replaces that segment inside a copy of the whole token, and the
                    // copies are joined by the separator: the example becomes
                    // "L10N[[key|a]];L10N[[key|b]]".
                    result += string.Join(splitLineAt, wrapperInnerPart
                        .Split(new[] { splitLineAt }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(splitInnerPart => textPart.Replace(wrapperInnerPart, splitInnerPart)));

                }
                else
                {
                    // Plain text and tokens without the separator are appended unchanged, so the
                    // caller's split still works on them.
                    result += textPart;
                }
            }

            return result;
        }

        /// <summary>
        /// Holds Regex instances keyed by string in a thread-safe dictionary; each instance of the
        /// class gets its own dictionary.
        /// </summary>
        private System.Collections.Concurrent.ConcurrentDictionary<string, Regex> _charSetCache = new System.Collections.Concurrent.ConcurrentDictionary<string, Regex>();
    }
}
