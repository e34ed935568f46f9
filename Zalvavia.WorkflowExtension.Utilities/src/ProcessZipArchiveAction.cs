/*
 * Extracts a ZIP file through ZipUnzip.UnZipStream into a target folder, as a workflow action. It
 * reports problems as findings, an error variable and log entries. It opens the archive stream
 * before checking folders, resolves the target path, optionally clears it and then extracts
 * without a password. When extract_to is given, the output always goes into a subfolder named
 * after the file. Success, path and "r_zip_extract_folder" are written as engine variables.
 */
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Utilities;

/// <summary>
/// Class ProcessZipArchiveAction.
/// Implements the <see cref="IWorkflowExtensionAction" />
/// </summary>
/// <seealso cref="IWorkflowExtensionAction" />
public class ProcessZipArchiveAction(
    IWorkflowEngine engine,
    ZipUnzip zipUnzip,
    ILogger<ProcessZipArchiveAction> logger) : IWorkflowExtensionAction
{
    /// <summary>
    /// Parameter names this action declares. Execute also reads "delete_existing_folder", which
    /// this set does not list.
    /// </summary>
    public IEnumerable<string> Parameters { get; } =
        new HashSet<string>
        {
            "file",
            "extract_to",
            "save_path_name_to",
            "save_success_to",
            "report_error",
            "save_error_to"
        };

    public string Id => ActionIds.ProcessZipArchive.ToString();

    public string Category => "Tools and Utilities";

    public string Subject => "Compress and Extract";

    public string Name => "Process ZIP archive";

    public string LicenseKey => "General";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var zipFile = parameters.GetParameterResolved("file") ?? string.Empty;
        var extractPath = parameters.GetParameterResolved("extract_to", defaultValue: string.Empty);
        var saveFilePathTo = (parameters.GetParameterResolved("save_path_name_to", defaultValue: string.Empty)).Trim();
        // An empty extract_to forces deletion, so the temp target is always cleared before
        // extraction.
        var deleteExistingFolder = engine.BoolFromString(parameters.GetParameterResolved("delete_existing_folder", true, "false")) || string.IsNullOrEmpty(extractPath);
        var saveSuccessTo = (parameters.GetParameterResolved("save_success_to", defaultValue: string.Empty)).Trim();
        var reportError = engine.BoolFromString(parameters.GetParameterResolved("report_error", defaultValue: "false"));
        var saveErrorTo = (parameters.GetParameterResolved("save_error_to", defaultValue: string.Empty)).Trim();
        // Success is preset to "false". Only a completed UnZipStream call sets it to "true".
        if (!string.IsNullOrEmpty(saveSuccessTo))
        {
            engine.SetVariable(saveSuccessTo, "false");
        }
        if (!File.Exists(zipFile))
        {
            logger.LogError("Error in ProcessZipArchive (file not found): {0}", zipFile);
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

        // The stream is opened as soon as the file is known to exist. The using declaration keeps
        // it open until Execute returns, including on the early returns below.
        using var fileStream = new FileStream(zipFile, FileMode.Open, FileAccess.Read);
        if (string.IsNullOrEmpty(extractPath))
        {
            extractPath = Path.Combine(Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(zipFile)));
        }
        else
        {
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

                logger.LogError("Error extracting Zip archive. Destination folder not found: {0}", extractPath);

                return;

            }
            // Unlike the compressed-archive action, this nesting is unconditional. For example
            // extract_to "D:\out" with "data.zip" gives "D:\out\data".
            extractPath = Path.Combine(Path.Combine(extractPath, Path.GetFileNameWithoutExtension(zipFile)));

        }

        // & evaluates both operands and gives the same result as &&. A failed delete returns
        // before any extraction.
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
                return;
            }
        }
        try
        {
            // An empty password is passed, so this action never supplies one to UnZipStream.
            zipUnzip.UnZipStream(fileStream, extractPath, "");
            if (!string.IsNullOrEmpty(saveSuccessTo))
            {
                engine.SetVariable(saveSuccessTo, "true");
            }
        }
        catch (Exception exn)
        {
            if (reportError)
            {
                engine.Reporting.AddFinding(action,
                    subjectDetailsText: engine.Localization.AddWrapper("i18n_rpt_cannot_process_file"),
                    overrideActivitySubject: true,
                    useRawText: false,
                    allowDuplicates: false,
                    findingItems: exn.Message);

            }

            // On failure the raw exception message is stored, not localized. On success
            // saveErrorTo is never written here.
            if (!string.IsNullOrEmpty(saveErrorTo))
            {
                engine.SetVariable(saveErrorTo, exn.Message);
            }

        }

        // The path is published whether or not extraction succeeded.
        if (!string.IsNullOrEmpty(saveFilePathTo))
        {
            engine.SetVariable(saveFilePathTo, extractPath);
        }
        engine.SetVariable("r_zip_extract_folder", extractPath);
    }
}
