/*
 * Extracts a ZIP, TAR, TAR.GZ or GZip archive into a folder, as a workflow action. Execute
 * resolves the parameters, checks the source file and target folder, may wipe the target, filters
 * by file suffix and then calls DoExtraction. DoExtraction picks a ZipUnzip method by suffix and
 * returns any exception as a message in the shared findings list. Execute then turns those
 * messages into report findings and an error variable. Success, error, path and
 * "r_extraction_folder" are written as engine variables.
 */
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Utilities
{
    /// <summary>
    /// ProcessCompressArchive
    /// </summary>
    /// <seealso cref="IWorkflowExtensionAction" />
    public class ProcessCompressedArchiveAction(
        IWorkflowEngine engine,
        ZipUnzip zipUnzip,
        ILogger<ProcessCompressedArchiveAction> logger) : IWorkflowExtensionAction
    {
        /// <summary>
        /// Parameter names this action declares. Execute also reads "delete_existing_folder", which
        /// this set does not contain.
        /// </summary>
        public IEnumerable<string> Parameters { get; } =
            new HashSet<string>
            {
                "file",
                "extract_to",
                "save_path_name_to",
                "password",
                "use_file_name_as_root_folder",
                "save_success_to",
                "report_error",
                "save_error_to"
            };

        public string Id => ActionIds.ProcessCompressedArchive.ToString();

        public string Category => "Tools and Utilities";

        public string Subject => "Compress and Extract";

        public string Name => "Extract compressed archive";

        public string LicenseKey => "General";

        /// <summary>
        /// The suffix tests run in order, so ".tar.gz" is tested before ".tar" and ".gz". For
        /// example "logs.tar.gz" goes to ExtractTGZ rather than ExtractGZipArchive. A file matching
        /// none of the branches does nothing and adds no finding. The first exception ends the work
        /// and becomes a single finding, so the caller sees at most one message per call.
        /// </summary>
        private void DoExtraction(string file, string extractPath, string password, ref List<string> findings)
        {
            try
            {
                // The suffix match ignores case, so "DATA.ZIP" takes this branch.
                if (file.ToLower().EndsWith(".zip"))
                {
                    using var fileStream = new FileStream(file, FileMode.Open, FileAccess.Read);
                    // Only the ZIP branch uses the password. The TAR and GZip extractors never
                    // receive it.
                    zipUnzip.UnZipStream(fileStream, extractPath, password);
                    fileStream.Close();
                    fileStream.Dispose();
                }
                else if (file.ToLower().EndsWith(".tar.gz"))
                {
                    zipUnzip.ExtractTGZ(file, extractPath);

                }
                else if (file.ToLower().EndsWith(".tar"))
                {
                    zipUnzip.ExtractTar(file, extractPath);
                }
                else if (file.ToLower().EndsWith(".gz"))
                {
                    zipUnzip.ExtractGZipArchive(file, extractPath);
                }
                else if (file.ToLower().EndsWith(".gzip"))
                {
                    zipUnzip.ExtractGZipArchive(file, extractPath);
                }

            }
            catch (Exception exn)
            {
                // Only the message text is kept. The stack trace and exception type are dropped
                // here and never logged.
                findings.Add($"{exn.Message}");
            }
        }

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            // A missing "file" becomes "". File.Exists("") is false, so that case takes the
            // not-found path below.
            var zipFile = parameters.GetParameterResolved("file") ?? string.Empty;
            var extractPath = parameters.GetParameterResolved("extract_to", defaultValue: string.Empty);
            var saveFilePathTo = (parameters.GetParameterResolved("save_path_name_to", defaultValue: string.Empty)).Trim();
            // An empty extract_to forces deletion. The archive then goes into a temp folder, which
            // is wiped first if it already exists.
            var deleteExistingFolder = engine.BoolFromString(parameters.GetParameterResolved("delete_existing_folder", defaultValue: "false")) || string.IsNullOrEmpty(extractPath);
            var password = parameters.GetParameterResolved("password", defaultValue: string.Empty);
            var useFileNameAsRoot = engine.BoolFromString(parameters.GetParameterResolved("use_file_name_as_root_folder", defaultValue: "false"));
            var saveSuccessTo = (parameters.GetParameterResolved("save_success_to", defaultValue: string.Empty)).Trim();
            var reportError = engine.BoolFromString(parameters.GetParameterResolved("report_error", defaultValue: "false"));
            var saveErrorTo = (parameters.GetParameterResolved("save_error_to", defaultValue: string.Empty)).Trim();

            // Success is preset to "false" and set to "true" only at the end. Every early return
            // therefore leaves it "false".
            if (!string.IsNullOrEmpty(saveSuccessTo))
            {
                engine.SetVariable(saveSuccessTo, "false");
            }

            if (!string.IsNullOrEmpty(password))
            {
                // The password parameter holds an engine-encrypted value. It is decrypted only
                // when it is not empty.
                password = engine.Decrypt(password);
            }

            if (!File.Exists(zipFile))
            {
                logger.LogError("Error in ProcessCompressedArchive (file not found): {0}", zipFile);
                if (reportError)
                {
                    engine.Reporting.AddFinding(action,
                        subjectDetailsText: engine.Localization.AddWrapper("i18n_rpt_cannot_find_file"),
                        overrideActivitySubject: true,
                        useRawText: false,
                        allowDuplicates: false,
                        findingItems: zipFile);
                }

                if (!string.IsNullOrEmpty(saveErrorTo))
                {
                    engine.SetVariable(saveErrorTo, $"{engine.Localization.Get("i18n_rpt_cannot_find_file")}: {zipFile}");
                }

                return;
            }

            if (string.IsNullOrEmpty(extractPath))
            {
                // GetFileNameWithoutExtension strips only the last extension. For example
                // "C:\in\logs.tar.gz" gives <temp>\logs.tar.
                extractPath = Path.Combine(Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(zipFile)));
            }
            else
            {
                // A folder given by the user must already exist. Only the optional file-name
                // subfolder beneath it may be created by the extraction.
                if (!Directory.Exists(extractPath))
                {
                    if (reportError)
                    {
                        engine.Reporting.AddFinding(action,
                            subjectDetailsText: engine.Localization.AddWrapper("i18n_rpt_cannot_find_folder"),
                            overrideActivitySubject: true,
                            useRawText: false,
                            allowDuplicates: false,
                            findingItems: extractPath);
                    }

                    if (!string.IsNullOrEmpty(saveErrorTo))
                    {
                        engine.SetVariable(saveErrorTo, $"{engine.Localization.Get("i18n_rpt_cannot_find_folder")}: {extractPath}");
                    }

                    logger.LogError("Error extracting archive. Destination folder not found: {0}", extractPath);
                    return;
                }

                // The file-name subfolder is added only when extract_to was given. The temp case
                // above already ends in the file name.
                if (useFileNameAsRoot)
                {
                    extractPath = Path.Combine(Path.Combine(extractPath, Path.GetFileNameWithoutExtension(zipFile)));
                }
            }

            // The non-short-circuit & evaluates both sides, with the same result as &&. Deletion
            // happens before the suffix check below, so an unsupported file can still cause an
            // existing target folder to be wiped.
            if (Directory.Exists(extractPath) & deleteExistingFolder)
            {
                // Delete folder contents
                try
                {
                    Directory.Delete(extractPath, true);
                }
                catch (Exception exn)
                {
                    if (reportError)
                    {
                        engine.Reporting.AddFinding(action,
                            subjectDetailsText: engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_error_folder_not_empty_and_could_not_be_deleted", "Target folder is not empty and content could not be deleted: "),
                            overrideActivitySubject: true,
                            useRawText: false,
                            allowDuplicates: false,
                            findingItems: extractPath);
                    }

                    if (!string.IsNullOrEmpty(saveErrorTo))
                    {
                        engine.SetVariable(saveErrorTo, $"{engine.Localization.GetWithDefault("i18n_txt_rpt_error_folder_not_empty_and_could_not_be_deleted", "Target folder is not empty and content could not be deleted: ")}{extractPath}");
                    }

                    logger.LogError(exn, "Error deleting folder {0}", extractPath);
                    // A folder that cannot be deleted aborts the action without extracting
                    // anything.
                    return;
                }
            }
            // This anchored pattern covers the same suffixes as the branches in DoExtraction. Any
            // file that passes therefore reaches one of the extractors.
            if (!System.Text.RegularExpressions.Regex.IsMatch(zipFile.ToLower(), @"\.zip$|\.gzip$|\.tar\.gz$|\.gz$|\.tar$"))
            {
                if (reportError)
                {
                    engine.Reporting.AddFinding(action,
                        subjectDetailsText: engine.Localization.AddWrapper("i18n_rpt_cannot_process_file"),
                        overrideActivitySubject: true,
                        useRawText: false,
                        allowDuplicates: false,
                        findingItems: engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_error_unsupported_compression_format", "Unsupported compression format"));
                }

                if (!string.IsNullOrEmpty(saveErrorTo))
                {
                    engine.SetVariable(saveErrorTo, engine.Localization.GetWithDefault("i18n_txt_rpt_error_unsupported_compression_format", "Unsupported compression format"));
                }

                return;
            }

            var findings = new List<string>();
            DoExtraction(zipFile, extractPath, password, ref findings);

            // One localized line is added per finding. With no findings exMessage stays "", and
            // that empty value is still written to saveErrorTo below.
            var exMessage = "";
            foreach (var finding in findings)
            {
                if (reportError)
                {
                    engine.Reporting.AddFinding(action,
                        subjectDetailsText: engine.Localization.AddWrapper("i18n_rpt_cannot_process_file"),
                        overrideActivitySubject: true,
                        useRawText: false,
                        allowDuplicates: false,
                        findingItems: finding);
                }

                if (!string.IsNullOrEmpty(saveErrorTo))
                {
                    exMessage += $"{engine.Localization.Get("i18n_rpt_cannot_process_file")}: {finding}{Environment.NewLine}";
                }
            }

            if (!string.IsNullOrEmpty(saveErrorTo))
            {
                engine.SetVariable(saveErrorTo, exMessage);
            }

            // The extraction folder is published even when a finding was recorded. A failed
            // extraction can therefore still leave its path in these variables.
            if (!string.IsNullOrEmpty(saveFilePathTo))
            {
                engine.SetVariable(saveFilePathTo, extractPath);
            }

            engine.SetVariable("r_extraction_folder", extractPath);

            // Success becomes "true" only if DoExtraction returned without an exception message.
            if (!string.IsNullOrEmpty(saveSuccessTo) && findings.Count == 0)
            {
                engine.SetVariable(saveSuccessTo, "true");
            }
        }
    }
}
