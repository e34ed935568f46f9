/*
 * Provides workflow actions for file-system checks and cleanup: testing whether a file can be
 * opened for writing, counting folders that match a regex, checking a folder's entries against a
 * list of regex filters, comparing a file hash with expected values, checking file attributes, and
 * deleting files or folders with retries. Each action first finds its parameter set with
 * Extension.GetActionParamsIndex and reads its parameters through Extension.GetParamResolved. It
 * then reports through Extension.Finding or Extension.HandleError and writes outcomes into
 * workflow variables with Extension.SetVariable. Most actions return early when activity.IsTest is
 * set, doing no file-system work. Multi-valued results are passed back as strings joined with '|'.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using Common.Logging;
using ZALVAVIA.Automator.Globals;
namespace ZALVAVIA.Automator
{
    /// <summary>
    /// Workflow extensions
    /// </summary>
    public partial class WorkflowExtension_General
    {
        /// <summary>
        /// Verifies that an existing file can be opened for writing by opening and closing it
        /// without writing anything; success is recorded only by setting the save_success_to
        /// variable to true.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{F6CDE35A-72C9-47C8-AFF8-0F94E660C160}", Category = "General", Subject = "Files and folders", Check = "Check if a given file is writable", Parameters = "path,save_success_to,save_error_to,report_finding,finding_text,report_error")]
        public void CheckFileWritable(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // The index picks which of the activity's implementations supplies the parameters;
            // every later GetParamResolved call reads from that set together with modParams.
            int testParamIndex = Extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[testParamIndex].ActionParameters;

            var sFile = Extension.GetParamResolved(P_PATH, actionParams, modParams, false, String.Empty);
            var saveTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams, false, String.Empty);
            var saveToErr = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams, false, String.Empty);
            // Both flags default to false; report_error is the reporting flag for the missing-file
            // case and report_finding the one for the failed-open case, each passed to
            // HandleError.
            bool bReportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, false, "false"));
            bool bReportFinding = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_FINDING, actionParams, modParams, false, "false"));
            string findingText = Extension.GetParamResolved(P_FINDING_TEXT, actionParams, modParams, false, String.Empty);

            if (!File.Exists(sFile))
            {
                // A missing file is handled before any open attempt because File.OpenWrite opens
                // with create semantics and would otherwise create an empty file here.
                Extension.HandleError(activity, testParamIndex, saveTo, saveToErr, bReportError, I18N.AddWrapperWithDefault("i18n_txt_rpt_general_file_does_not_exist", "The file {0} does not exist.", sFile), null);
                return;
            }
            else
            {
                try
                {
                    // OpenWrite requests write access without truncating, so an existing file's
                    // contents are left as they are; a lock, a read-only attribute or missing
                    // permission surfaces as an exception.
                    using (var fs = File.OpenWrite(sFile))
                    {
                        // file stream disposed at end of using
                    }

                }
                catch (Exception ex)
                {
                    // On failure the configured finding text and the caught exception go to
                    // HandleError, and the success variable is not set to true.
                    Extension.HandleError(activity, testParamIndex, saveTo, saveToErr, bReportFinding, findingText, ex);
                    return;
                }
                if (!string.IsNullOrWhiteSpace(saveTo)) Extension.SetVariable(saveTo, true);
            }
        }


        /// <summary>
        /// Counts sub-folders of a path that match a regex, stores the '|' list and the count in
        /// variables, and compares the count with check_type, which is either '?' (at least one) or
        /// a whole number.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{6B147705-79F9-419A-B66C-8076D4A7AC1E}", Category = "General", Subject = "Files and folders", Check = "Folder existence", Parameters = "path,filter,check_mode,check_type,save_result_to,save_count_to", LicKey = "General")]
        public void CheckFolderExistence(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            string sFolder;

            int testParamIndex = Extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[testParamIndex].ActionParameters;

            // In test mode no folder is read and no variables are written.
            if (activity.IsTest)
            {
                Logger.Info("This is CheckFolderExistence testing mode.");
                return;
            }

            sFolder = Extension.GetParamResolved(P_PATH, actionParams, modParams, false);
            string sFilter = Extension.GetParamResolved(P_FILTER, actionParams, modParams);
            // The filter is compiled before the mode is checked, so an invalid pattern throws from
            // the Regex constructor here even when the mode would have ended the call.
            Regex rFilter = new Regex(sFilter);
            string sType = Extension.GetParamResolved(P_CHECK_TYPE, actionParams, modParams, false);
            string result_to = Extension.GetParamResolved(P_SAVE_RESULT_TO, actionParams, modParams, false, "").Trim();
            string count_to = Extension.GetParamResolved("save_count_to", actionParams, modParams, false, "").Trim();

            string set = Extension.GetParamResolved(P_CHECK_MODE, actionParams, modParams, false);
            FileCheckMode mode = FileCheckMode.notset;

            // An unknown check_mode ends the action silently: no finding and no variables.
            if (!Enum.TryParse<FileCheckMode>(set, out mode))
            {
                mode = FileCheckMode.notset;
                return;
            }
            DirectoryInfo checkDirs;
            // Building the DirectoryInfo can throw for a malformed path; that case and a missing
            // folder both produce the same not-found finding with the path appended.
            try
            {
                checkDirs = new DirectoryInfo(sFolder);
            }
            catch (Exception ex)
            {
                Logger.Error(f => f("Error in CheckFolderExistence: {0}", sFolder), ex);
                Extension.Finding(activity, testParamIndex, I18N.AddWrapper("i18n_rpt_cannot_find_folder"), false,
                                I18N.AddWrapper("i18n_txt_rpt_general_folder_not_found") + ":" + sFolder);
                return;
            }
            if (!checkDirs.Exists)
            {
                Extension.Finding(activity, testParamIndex, I18N.AddWrapper("i18n_rpt_cannot_find_folder"), false,
                                I18N.AddWrapper("i18n_txt_rpt_general_folder_not_found") + ":" + sFolder);
                return;
            }

            int count = 0;
            string sList = "";
            // Only folders_recursively walks the whole tree; single_folder and any other parsed
            // mode list direct children only.
            foreach (DirectoryInfo di in checkDirs.GetDirectories("*.*", mode == FileCheckMode.folders_recursively ?
                                            SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
            {
                // Outside single_folder the regex is tested against the full path, so an
                // unanchored pattern can match on a parent folder's name; single_folder tests only
                // the folder's own name. Example: pattern 'logs' matches C:\logs\a on the full
                // path but not on the name 'a'.
                bool valid = rFilter.IsMatch(di.FullName);
                if (mode == FileCheckMode.single_folder)
                    valid = rFilter.IsMatch(di.Name);
                if (valid)
                {
                    count++;
                    // The list is joined with '|' without a leading separator, so splitting it
                    // yields exactly the matched paths.
                    if (String.IsNullOrEmpty(sList))
                        sList = di.FullName;
                    else
                        sList = sList + "|" + di.FullName;
                }
            }

            // Both variables are written before any finding, including an empty list and a count
            // of 0.
            if (!String.IsNullOrEmpty(result_to))
            {
                Extension.SetVariable(result_to, sList);
            }
            if (!String.IsNullOrEmpty(count_to))
                Extension.SetVariable(count_to, count.ToString());

            // '?' only demands at least one match; when none is found the raw filter text is
            // reported.
            if (sType.Equals("?"))
            {
                if (count == 0)
                {
                    Extension.Finding(activity, testParamIndex, I18N.AddWrapper("i18n_txt_rpt_general_folder_not_found"), false, sFilter);
                }
            }
            else
            {
                // Any check_type other than '?' is read as the expected number of folders; a
                // non-numeric value makes Convert.ToInt32 throw.
                int iNbFolders = Convert.ToInt32(sType);

                if (count != iNbFolders)
                {
                    // Expecting zero means every matched folder is unwanted, so each one is
                    // reported. Example: expected 0 and found 2 gives two invalid-folder findings,
                    // one per path.
                    if (iNbFolders == 0)
                    {
                        foreach (string folderName in sList.Split(new char[] { '|' }))
                            Extension.Finding(activity, testParamIndex, I18N.AddWrapper("i18n_txt_rpt_general_invalid_folders"), false, folderName);
                    }
                    else if (count == 0)
                    {
                        // With matches expected but none found, the filter is passed through
                        // Misc.GetReportStringFromRegex for the finding.
                        Extension.Finding(activity, testParamIndex, I18N.AddWrapper("i18n_txt_rpt_general_folder_not_found"), false, Misc.GetReportStringFromRegex(sFilter));
                    }
                    else
                    {
                        // For a nonzero mismatch each matched folder gets a finding whose title
                        // carries both counts; expected 2 and found 3 gives three findings with
                        // the same title.
                        if (!String.IsNullOrEmpty(sList))
                        {
                            foreach (string folderName in sList.Split(new char[] { '|' }))
                                Extension.Finding(activity, testParamIndex, I18N.AddWrapper("i18n_txt_rpt_general_invalid_number_of_files_found") + " - " + I18N.AddWrapper("i18n_txt_rpt_general_expected") + iNbFolders.ToString() + " / " + I18N.AddWrapper("i18n_txt_rpt_general_found") + count.ToString(), false, folderName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks the direct entries of one folder against a comma-separated list of regex filters;
        /// check_type selects which rules apply, and save_success_to starts as true and is switched
        /// to false by any rule that fails.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{009BEAE8-2A7D-4DCA-9153-22B6490FBF10}", Category = "General", Subject = "Files and folders", Check = "Folder content", Parameters = "path,file_list,check_type,check_folders_or_files,save_success_to,hide_errors,save_result_to", LicKey = "General")]
        public void CheckFolderContent(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int testParamIndex = Extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[testParamIndex].ActionParameters;

            if (activity.IsTest)
            {
                Logger.Info("This is CheckFolderContent testing mode.");
                return;
            }
            bool hide_errors = Misc.BoolFromString(Extension.GetParamResolved("hide_errors", actionParams, modParams, false, "false"));
            var sSaveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams, false, "");
            // Success is set true up front; every failing branch below only writes false, so the
            // final value stays true unless some rule failed.
            if (!String.IsNullOrEmpty(sSaveSuccessTo))
                Extension.SetVariable(sSaveSuccessTo, "true");

            string sSaveResultTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, actionParams, modParams, false, "").Trim();

            string folderToCheck = Extension.GetParamResolved(P_PATH, actionParams, modParams, false, "");
            // The not-found finding wraps the path in brackets so that an empty path still shows
            // visibly in the report.
            if (String.IsNullOrEmpty(folderToCheck) || !Directory.Exists(folderToCheck))
            {
                if (!hide_errors)
                    Extension.Finding(activity, testParamIndex, I18N.AddWrapper("i18n_txt_rpt_general_folder_not_found"), true, "[" + folderToCheck + "]");
                if (!String.IsNullOrEmpty(sSaveSuccessTo))
                    Extension.SetVariable(sSaveSuccessTo, "false");
                return;
            }

            DirectoryInfo checkDirs;
            // This second set of checks repeats the existence test for a DirectoryInfo that fails
            // to construct or for a folder removed since the Directory.Exists call.
            try
            {
                checkDirs = new DirectoryInfo(folderToCheck);
            }
            catch (Exception ex)
            {
                Logger.Error(f => f("Error in CheckFolderContent: {0}", folderToCheck), ex);
                if (!hide_errors)
                    Extension.Finding(activity, testParamIndex, I18N.AddWrapper("i18n_rpt_cannot_find_folder"), true, folderToCheck);
                if (!String.IsNullOrEmpty(sSaveSuccessTo))
                    Extension.SetVariable(sSaveSuccessTo, "false");
                return;
            }
            if (!checkDirs.Exists)
            {
                if (!hide_errors)
                    Extension.Finding(activity, testParamIndex, I18N.AddWrapper("i18n_rpt_cannot_find_folder"), true, folderToCheck);
                if (!String.IsNullOrEmpty(sSaveSuccessTo))
                    Extension.SetVariable(sSaveSuccessTo, "false");
                return;
            }

            string filter = Extension.GetParamResolved("file_list", actionParams, modParams);
            // Filters are split on commas with no trimming, so spaces next to a comma become part
            // of the pattern; each piece is a regex tested against entry names only.
            string[] filters = filter.Split(new char[] { ',' });

            // check_type rules: '0' flags unmatched entries and filters with no match, '1' flags
            // filters with no match, '2' flags unmatched entries and an empty overall result, '3'
            // flags only an empty overall result.
            string sType = Extension.GetParamResolved(P_CHECK_TYPE, actionParams, modParams, false, "files");
            // check_folders_or_files selects entries: 'files' skips directories, 'folders' skips
            // everything else, and any other value keeps both.
            string fOrF = Extension.GetParamResolved("check_folders_or_files", actionParams, modParams, false, "files");
            if (String.IsNullOrEmpty(fOrF)) fOrF = "files";
            int count = 0;
            string sList = "";
            string sResult = "";
            // Get all the files and folders from the flatform
            foreach (FileSystemInfo fsi in checkDirs.GetFileSystemInfos())
            {
                if (fOrF.Equals("files") && (fsi.Attributes & FileAttributes.Directory).Equals(FileAttributes.Directory))
                {
                    continue;
                }
                else if (fOrF.Equals("folders") && !(fsi.Attributes & FileAttributes.Directory).Equals(FileAttributes.Directory))
                {
                    continue;
                }

                // Compare these filesystem objects with all filters set
                bool isValid = false;
                // Every filter is tried against each entry, so an entry matching two filters adds
                // 2 to count and appears twice in the lists.
                foreach (string tmp_filter in filters)
                {
                    Regex rFilter = new Regex(tmp_filter);
                    bool valid = rFilter.IsMatch(fsi.Name);
                    if (valid)
                    {
                        count++;
                        isValid = true;
                        // sList gets a leading '|', so splitting it later yields an empty first
                        // element besides the names.
                        sList = sList + "|" + fsi.Name;
                        if (!String.IsNullOrEmpty(sSaveResultTo))
                        {
                            // The result variable is read back and extended on each match, so any
                            // value it held before this action stays as a prefix; if the read
                            // throws, the list restarts with this name.
                            try
                            {
                                sResult = Extension.GetVariable<string>(sSaveResultTo);
                                sResult = sResult + "|" + fsi.Name;
                            }
                            catch
                            {
                                sResult = fsi.Name;
                            }
                            Extension.SetVariable(sSaveResultTo, sResult);
                        }
                    }
                }
                // Types '0' and '2' treat an entry that matches no filter as unexpected and report
                // it with its full path, using file or folder wording to match the selection.
                if ((sType.Equals("0") || sType.Equals("2")) && !isValid)
                {
                    if (!String.IsNullOrEmpty(sSaveSuccessTo))
                        Extension.SetVariable(sSaveSuccessTo, "false");

                    if (fOrF.Equals("files"))
                    {
                        if (!hide_errors)
                            Extension.Finding(activity, testParamIndex, I18N.AddWrapper("i18n_txt_rpt_general_invalid_files_found"), false, fsi.FullName);
                    }
                    else
                    {
                        if (!hide_errors)
                            Extension.Finding(activity, testParamIndex, I18N.AddWrapper("i18n_txt_rpt_general_invalid_folders"), false, fsi.FullName);
                    }
                }
            }
            // Types '2' and '3' require at least one match overall; with none, each filter is
            // reported as missing.
            if ((sType.Equals("3") || sType.Equals("2")) && count == 0)
            {
                {
                    if (!String.IsNullOrEmpty(sSaveSuccessTo))
                        Extension.SetVariable(sSaveSuccessTo, "false");

                    foreach (string _filter in filters)
                    {
                        if (!hide_errors)
                            Extension.Finding(activity, testParamIndex, I18N.AddWrapper("i18n_txt_rpt_general_missing_files"), false, Misc.GetReportStringFromRegex(_filter));
                    }
                }
            }

            // Types '1' and '0' (except when the whole filter is '^$') check that every filter
            // matched something, but only when count differs from the number of filters. Example:
            // filters 'a.txt,b.txt' with only a.txt present gives count 1 against 2, so b.txt is
            // reported missing.
            if ((sType.Equals("1") || (sType.Equals("0") && (!filter.Equals("^$"))))
                && (!count.Equals(filters.Length)))
            {
                foreach (string _filter in filters)
                {
                    bool filterFound = false;
                    // Matching is redone against the names collected in sList rather than against
                    // the folder itself.
                    foreach (string filename in sList.Split(new char[] { '|' }))
                    {
                        Regex rFilter = new Regex(_filter);
                        if (!rFilter.IsMatch(filename)) continue;
                        filterFound = true;
                    }
                    if (!filterFound)
                    {
                        if (!String.IsNullOrEmpty(sSaveSuccessTo))
                            Extension.SetVariable(sSaveSuccessTo, "false");
                        if (!hide_errors)
                            Extension.Finding(activity, testParamIndex, I18N.AddWrapper("i18n_txt_rpt_general_missing_files"), false, Misc.GetReportStringFromRegex(_filter));
                    }
                }
            }
        }

        /// <summary>
        /// Hashes a file and compares the result with a comma-separated list of expected checksums,
        /// any one of which counts as a match; the computed hash and the True/False outcome can be
        /// stored in variables.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{91E7173A-0DD7-4E95-AF7B-550B017F0329}", Category = "General", Subject = "Files and folders", Check = "Compare Checksum", Parameters = "file,expected_checksums,report_missing_file,algorithm,finding_text,save_checksum_to,report_finding,save_result_to,save_error_to", LicKey = "General")]
        public void CheckFileChecksum(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int testParamIndex = Extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[testParamIndex].ActionParameters;

            var sFile = Extension.GetParamResolved(P_FILE, actionParams, modParams, false);
            // The default '[?]' marks that no expected value was given, in which case the action
            // only checks that the file exists; entries are split on commas without trimming.
            var checksums = Extension.GetParamResolved("expected_checksums", actionParams, modParams, false, "[?]").Split(',');
            // An empty string from resolution is treated like an absent value, so this flag and
            // report_finding below end up true unless explicitly set to false.
            string report_missing_file = Extension.GetParamResolved("report_missing_file", actionParams, modParams, false, "true");
            if (String.IsNullOrEmpty(report_missing_file))
                report_missing_file = "true";
            bool reportMissing = Misc.BoolFromString(report_missing_file);
            var findingText = Extension.GetParamResolved(P_FINDING_TEXT, actionParams, modParams, false, "");
            var checkType = Extension.GetParamResolved("algorithm", actionParams, modParams, false, "md5");
            if (String.IsNullOrEmpty(checkType))
                checkType = "md5";
            var saveChecksumTo = Extension.GetParamResolved("save_checksum_to", actionParams, modParams, false, "").Trim();
            var reportFinding = Extension.GetParamResolved(P_REPORT_FINDING, actionParams, modParams, false, "true");
            if (String.IsNullOrEmpty(reportFinding))
                reportFinding = "true";
            bool bReportFinding = Misc.BoolFromString(reportFinding);
            string result_to = Extension.GetParamResolved(P_SAVE_RESULT_TO, actionParams, modParams, false, "").Trim();
            string error_to = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams, false, "").Trim();

            HashAlgorithm hash;
            // Algorithm names match case-insensitively: 'sha-256' or 'sha256' pick SHA-256, 'sm3'
            // picks SM3.Create(), and anything else, including unknown names, falls back to MD5.
            if (checkType.Equals("sha-256", StringComparison.InvariantCultureIgnoreCase) ||
                checkType.Equals("sha256", StringComparison.InvariantCultureIgnoreCase))
                hash = new SHA256CryptoServiceProvider();
            else if (checkType.Equals("sm3", StringComparison.InvariantCultureIgnoreCase))
                hash = SM3.Create();
            else
                hash = new MD5CryptoServiceProvider();

            // The install path is removed from reported paths; '?' replaces an empty value because
            // string.Replace throws ArgumentException on an empty search string.
            var installPath = Extension.GetVariable<string>("r_app_path", "?");
            if (String.IsNullOrEmpty(installPath))
                installPath = "?";
            // A missing file stops before hashing; result_to and save_checksum_to are left
            // untouched and only error_to gets a message.
            if (!File.Exists(sFile))
            {
                if (reportMissing)
                    Extension.Finding(activity, testParamIndex, I18N.AddWrapper("i18n_txt_rpt_general_missing_files"), false, sFile.Replace(installPath, ""));
                if (!String.IsNullOrEmpty(error_to))
                    Extension.SetVariable(error_to, "File not found: " + sFile);
                return;
            }
            // With only the '[?]' marker the check ends after the existence test, leaving the
            // result variables unset.
            if (checksums.Length == 1 && checksums[0].Equals("[?]"))
                return;

            bool checksumFound = false;
            // Comparison is exact and case-sensitive, so expected values must use the same text
            // form that Misc.GetHashFromFile returns.
            string fileChecksum = Misc.GetHashFromFile(sFile, hash);
            foreach (string checksum in checksums)
            {
                if (fileChecksum.Equals(checksum))
                {
                    checksumFound = true;
                    break;
                }
            }
            // result_to receives bool.ToString(), which is 'True' or 'False'.
            if (!String.IsNullOrEmpty(result_to))
                Extension.SetVariable(result_to, checksumFound.ToString());
            if (!String.IsNullOrEmpty(saveChecksumTo))
                Extension.SetVariable(saveChecksumTo, fileChecksum);

            if (checksumFound == false)
            {
                if (!String.IsNullOrEmpty(error_to))
                    Extension.SetVariable(error_to, "Checksums do not match");

                if (bReportFinding)
                {
                    // The expected list is resolved for display and its commas are replaced by the
                    // localized 'or' word, so 'aa,bb' shows as aa, then the or-text, then bb.
                    string sResults = _profileData.ResolveVariables(String.Join(",", checksums), false);
                    sResults = sResults.Replace(",", I18N.L10N("i18n_txt_rpt_or"));
                    if (String.IsNullOrEmpty(findingText))
                    {
                        Extension.Finding(activity, testParamIndex,
                            sFile.Replace(installPath, ""),
                            false,
                            I18N.AddWrapper("i18n_txt_rpt_general_expected_checksum") + fileChecksum + " / " +
                            I18N.AddWrapper("i18n_txt_rpt_general_provided_checksum") + sResults);
                    }
                    else
                    {
                        // A custom finding_text is a composite format string with {0} for the
                        // computed checksum and {1} for the expected list; a malformed format
                        // makes string.Format throw and the default wording is used instead.
                        try
                        {
                            Extension.Finding(activity, testParamIndex,
                                sFile.Replace(installPath, ""),
                                false,
                                string.Format(findingText, fileChecksum, sResults));
                        }
                        catch
                        {
                            Extension.Finding(activity, testParamIndex,
                                sFile.Replace(installPath, ""),
                                false,
                                I18N.AddWrapper("i18n_txt_rpt_general_expected_checksum") + fileChecksum + " / " +
                                I18N.AddWrapper("i18n_txt_rpt_general_provided_checksum") + sResults);
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lists files under a folder that pass a regex filter and reports them by whether each has
        /// a given FileAttributes flag; matched paths and per-file errors are returned as '|' lists
        /// in variables and can also be written to a file.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{A92D6C6D-CDA9-4DF5-BD01-7F44CFE8F6A6}", Category = "General", Subject = "Files and folders", Check = "File property", Parameters = "path,filter,check_mode,property,match_mode,save_success_to,hide_errors,save_error_to,save_result_to_var,save_result_to_file,hide_results", LicKey = "General")]
        public void CheckFilesProperty(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int testParamIndex = Extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[testParamIndex].ActionParameters;
            var sFolder = Extension.GetParamResolved(P_PATH, actionParams, modParams, false);
            string sFilter = Extension.GetParamResolved(P_FILTER, actionParams, modParams);
            string set = Extension.GetParamResolved(P_CHECK_MODE, actionParams, modParams, false);
            string sName = Extension.GetParamResolved("property", actionParams, modParams, false);
            string mode = Extension.GetParamResolved("match_mode", actionParams, modParams, false, "negative");
            string error_to = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams, false, "").Trim();
            string result_to = Extension.GetParamResolved("save_result_to_var", actionParams, modParams, false, "").Trim();
            string resultFile_to = Extension.GetParamResolved("save_result_to_file", actionParams, modParams, false, "").Trim();
            string saveTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams, false, "");
            bool hide_errors = Misc.BoolFromString(Extension.GetParamResolved("hide_errors", actionParams, modParams, false, "false"));
            bool hide_results = Misc.BoolFromString(Extension.GetParamResolved("hide_results", actionParams, modParams, false, "false"));

            FileCheckMode fileMode = FileCheckMode.notset;

            // Success is forced to false first so that an invalid check_mode or test mode leaves
            // 'false'; it becomes true only once the real check begins.
            if (!String.IsNullOrEmpty(saveTo))
                Extension.SetVariable(saveTo, "false");

            if (!Enum.TryParse<FileCheckMode>(set, out fileMode))
            {
                fileMode = FileCheckMode.notset;
                return;
            }
            if (activity.IsTest)
            {
                return;
            }
            if (!String.IsNullOrEmpty(saveTo))
                Extension.SetVariable(saveTo, "true");

            // An empty filter becomes '.*', which accepts every file name.
            if (sFilter.Length == 0)
                sFilter = ".*";

            if (!Directory.Exists(sFolder))
            {
                if (!String.IsNullOrEmpty(saveTo))
                    Extension.SetVariable(saveTo, "false");
                Logger.Error(f => f("Error in CheckFilesProperty (path not found): {0}", sFolder));
                if (!hide_errors)
                    Extension.Finding(activity, testParamIndex, I18N.AddWrapper("i18n_rpt_cannot_find_folder"), true, sFolder);
                if (!String.IsNullOrEmpty(error_to))
                    Extension.SetVariable(error_to, I18N.L10N("i18n_rpt_cannot_find_folder") + ": " + sFolder);
                return;

            }
            var installPath = Extension.GetVariable<string>("r_app_path", "?");
            if (String.IsNullOrEmpty(installPath))
                installPath = "?";
            string sErrors = "";
            string sFilesOnly = "";
            // files_recursively walks all subfolders and any other parsed mode lists only the top
            // folder; the regex filter is passed to IO.EnumerateFiles as its last argument.
            foreach (string file in IO.EnumerateFiles(sFolder, "*.*",
                                            fileMode.Equals(FileCheckMode.files_recursively) ?
                                            SearchOption.AllDirectories : SearchOption.TopDirectoryOnly,
                                            sFilter))
            {
                try
                {
                    // Any match_mode other than 'positive' (case-insensitive) is negative,
                    // reporting files that lack the flag. Example: property 'Hidden' on a file
                    // whose attributes are Archive gives Archive & Hidden = 0, which is not
                    // Hidden, so the file is reported.
                    if (!mode.ToLower().Equals("positive"))
                    {
                        // The property text is parsed by Enum.Parse as a FileAttributes name such
                        // as ReadOnly, and all of its bits must be set; a bad name throws
                        // ArgumentException inside the try, so every file lands in the error list.
                        var r = ((new FileInfo(file).Attributes & (FileAttributes)Enum.Parse(typeof(FileAttributes), sName)).Equals(Enum.Parse(typeof(FileAttributes), sName)));
                        if (!r)
                        {
                            if (!hide_results)
                                Extension.Finding(activity, testParamIndex, I18N.AddWrapper("i18n_txt_rpt_general_invalid_file_attribute"), false, file.Replace(installPath, ""));
                            sFilesOnly = sFilesOnly + file + "|";
                        }
                    }
                    else
                    {
                        // Positive mode reports files that do have the flag, with an empty finding
                        // title.
                        if ((new FileInfo(file).Attributes & (FileAttributes)Enum.Parse(typeof(FileAttributes), sName)).Equals(Enum.Parse(typeof(FileAttributes), sName)))
                        {
                            if (!hide_results)
                                Extension.Finding(activity, testParamIndex, "", false, file.Replace(installPath, ""));
                            sFilesOnly = sFilesOnly + file + "|";
                        }
                    }
                }
                catch(Exception ex)
                {
                    // A per-file failure sets success to false but does not stop the loop over the
                    // remaining files.
                    if (!String.IsNullOrEmpty(saveTo))
                        Extension.SetVariable(saveTo, "false");
                    if (!hide_errors)
                        Extension.Finding(activity, testParamIndex, ex.Message, false, file.Replace(installPath, ""));
                    sErrors = sErrors + file + ": " + ex.Message + "|"; 
                }
            }
            // Entries are appended with a trailing '|', which is removed here so each list splits
            // into exactly its entries.
            if (sErrors.EndsWith("|")) sErrors = sErrors.Substring(0, sErrors.Length-1);
            if (sFilesOnly.EndsWith("|")) sFilesOnly = sFilesOnly.Substring(0, sFilesOnly.Length-1);
            if (!String.IsNullOrEmpty(resultFile_to))
            {
                try
                {
                    // WriteAllText creates or overwrites the result file; an empty match list
                    // writes an empty file.
                    File.WriteAllText(resultFile_to, sFilesOnly);
                }
                catch(Exception ex)
                {
                    // A write failure goes through HandleError with no error variable, and its
                    // message is appended to sErrors so that error_to still carries it.
                    Extension.HandleError(activity, testParamIndex, saveTo, "", !hide_errors, "", ex);
                    sErrors = sErrors + (!String.IsNullOrEmpty(sErrors) ? "|":"") + ex.Message;
                }
            }
            if (!String.IsNullOrEmpty(result_to))
                Extension.SetVariable(result_to, sFilesOnly);
            if (!String.IsNullOrEmpty(error_to))
                Extension.SetVariable(error_to, sErrors);
        }

        /// <summary>
        /// Deletes one file or folder, or the files in a folder that match a wildcard pattern and
        /// regex, retrying failed deletes after a fixed wait.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{15BE0DA3-91FA-4021-809B-299A873F4DC9}", Category = "General", Subject = "Files and folders", Check = "Delete file or folder", Parameters = "path,file_pattern,file_regex,delete_recursively,report_findings,report_error,save_success_to,save_error_to,retries_max,retries_wait", LicKey = "General")]
        public void DeleteFileOrFolder(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int testParamIndex = Extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[testParamIndex].ActionParameters;

            var path = Extension.GetParamResolved(P_PATH, actionParams, modParams, false);
            var filePattern = Extension.GetParamResolved("file_pattern", actionParams, modParams, false, "");
            var fileRegex = Extension.GetParamResolved("file_regex", actionParams, modParams, false, "");
            bool recursively = Misc.BoolFromString(Extension.GetParamResolved("delete_recursively", actionParams, modParams, false, "false"));
            bool reportFindings = Misc.BoolFromString(Extension.GetParamResolved("report_findings", actionParams, modParams, false, "false"));
            bool reportError1 = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, false, "false"));
            var saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams, false, "").Trim();
            var saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams, false, "").Trim();
            string sMax = Extension.GetParamResolved("retries_max", actionParams, modParams, false, "0").Trim();
            string sWait = Extension.GetParamResolved("retries_wait", actionParams, modParams, false, "1000").Trim();

            // report_error is folded into report_findings, so either flag turns on reporting for
            // every failure below.
            reportFindings |= reportError1;

            if (activity.IsTest)
            {
                return;
            }

            // retries_max counts extra attempts beyond the first; unparsable text gives 0 retries
            // and a 1000 ms wait.
            int iMax = 0;
            if (!Int32.TryParse(sMax, out iMax)) iMax = 0;
            int iWait = 1000;
            if (!Int32.TryParse(sWait, out iWait)) iWait = 1000;

            if (!String.IsNullOrEmpty(saveSuccessTo))
                Extension.SetVariable(saveSuccessTo, "false");

            // With neither pattern nor regex the path itself is deleted: a file if one exists
            // there, otherwise a folder with all its contents.
            if (String.IsNullOrEmpty(filePattern) && String.IsNullOrEmpty(fileRegex))
            {
                if (File.Exists(path))
                {
                    // The post-decrement allows iMax + 1 attempts. Example: retries_max 2 tests 2,
                    // 1 and 0 before attempts one to three, and after the third failure iMax is -1
                    // so the error is handled; a negative value makes no attempt and leaves
                    // success false.
                    while (iMax-- >= 0)
                        try
                        {
                            File.Delete(path);
                            if (!String.IsNullOrEmpty(saveSuccessTo))
                                Extension.SetVariable(saveSuccessTo, "true");
                            break;
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(f => f("Error deleting file {0}", path), ex);
                            if (iMax < 0)
                            {
                                Extension.HandleError(activity, testParamIndex, saveSuccessTo, saveErrorTo, reportFindings, path, ex);
                                return;
                            }
                            Thread.Sleep(iWait);
                        }
                }
                else if (Directory.Exists(path))
                {
                    while (iMax-- >= 0)
                        try
                        {
                            // Passing true makes Directory.Delete remove the folder's files and
                            // subfolders as well.
                            Directory.Delete(path, true);
                            if (!String.IsNullOrEmpty(saveSuccessTo))
                                Extension.SetVariable(saveSuccessTo, "true");
                            break;
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(f => f("Error deleting folder {0}", path), ex);
                            if (iMax < 0)
                            {
                                Extension.HandleError(activity, testParamIndex, saveSuccessTo, saveErrorTo, reportFindings, path, ex);
                                return;
                            }
                            Thread.Sleep(iWait);
                        }
                }
                else Extension.HandleError(activity, testParamIndex, saveSuccessTo, saveErrorTo, reportFindings, "File system object does not exist:" + path, null);
            }
            else
            {
                // In pattern mode only files are removed, never the folder or its subfolders, and
                // success is set true before the loop; a file that still fails after all attempts
                // goes to HandleError with the folder path, and the loop moves on.
                if (Directory.Exists(path))
                {
                    if (!String.IsNullOrEmpty(saveSuccessTo))
                        Extension.SetVariable(saveSuccessTo, "true");
                    foreach (string file in IO.EnumerateFiles(path, filePattern, recursively ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly, fileRegex))
                    {
                        // Counting _iMax down from iMax to 0 gives iMax + 1 attempts per file,
                        // with a fresh count for each file and no wait after the last failure.
                        for (int _iMax = iMax; _iMax >= 0; _iMax--)
                            try
                            {
                                // A file that disappeared between listing and deletion counts as
                                // done.
                                if (File.Exists(file))
                                    File.Delete(file);
                                break;
                            }
                            catch (Exception ex)
                            {
                                Logger.Error(f => f("Cannot delete file {0}", file), ex);
                                if (_iMax <= 0)
                                    Extension.HandleError(activity, testParamIndex, saveSuccessTo, saveErrorTo, reportFindings, path, ex);
                                else
                                    Thread.Sleep(iWait);
                            }
                    }
                }
                else
                {
                    Extension.HandleError(activity, testParamIndex, saveSuccessTo, saveErrorTo, reportFindings, "Directory does not exist:" + path, null);
                }
            }
        }
    }

}
