/*
 * Imports an application's submission sequences from a docuBridge import pool into a new or
 * existing application, and can wait for the resulting job. Execute finds the import pool whose
 * path prefixes the application path, lists that application's index files and narrows them to the
 * requested sequences. It then picks the target container, asks the server for an import preview
 * and filters it. Next it either reports the outcome in test mode or starts an import job. In
 * synchronous mode it waits through WorkflowExtensionDocuBridge.WaitForJobCompletion and can store
 * the job XML in a variable or file; failures end in SetError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Connector;
using Zalvavia.Workflow.Connector.DataTypes;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Extension.docuBridge.Helpers;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.docuBridge;

public class ImportAction(IWorkflowEngine engine, IConnectionManager connectionManager, ILogger<ImportAction> logger) : IWorkflowExtensionAction
{
    #region Fields

    private readonly IWorkflowEngine _engine = engine;
    private readonly IConnectionManager _connectionManager = connectionManager;
    private readonly ILogger<ImportAction> _logger = logger;

    #endregion

    #region Properties

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "docubridge_user",
        "docubridge_password",
        "report_error",
        "save_error_to",
        "save_errorcode_to",
        "save_success_to",
        "docubridge_user_mode_connection",
        "progress_text",
        "docubridge_use_new_connection",
        "foundation_url",
        "application_path",
        "application_sequences",
        "use_async_mode",
        "container_id",
        "import_as_new_application",
        "job_query_millisecs",
        "set_as_current_version",
        "import_hyperlinks",
        "import_bookmarks",
        "save_docubridge_jobid_to",
        "is_test_mode",
        "grouped_child_application",
        "grouped_child_sequence",
        "save_job_result_to_file",
        "save_job_result_to_var",
        "format"
    };

    public string Id => ActionIds.Import.ToString();
    public string Category => "docuBridge";
    public string Subject => "Import";
    public string Name => "Import Application";
    public string LicenseKey => "General";

    #endregion

    #region Functions

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        WorkflowExtensionDocuBridge.GetDefaultParameters(_engine, parameters, out var user, out var password, out var userModeConnection, out var useNewConnection, out var foundationUrl, out var reportError, out var saveErrorTo, out var saveErrorCodeTo, out var saveSuccessTo, out var progressText);

        var applicationPath = parameters.GetParameterResolved("application_path");
        var applicationSequences = parameters.GetParameterResolved("application_sequences");
        var asyncMode = _engine.BoolFromString(parameters.GetParameterResolved("use_async_mode", defaultValue: "false"));
        var jobIdVar = parameters.GetParameterResolved("save_docubridge_jobid_to");
        var containerId = parameters.GetParameterResolved("container_id");
        var createNew = _engine.BoolFromString(parameters.GetParameterResolved("import_as_new_application", defaultValue: "false"));
        var importHyperlinks = _engine.BoolFromString(parameters.GetParameterResolved("import_hyperlinks", defaultValue: "false"));
        var importBookmarks = _engine.BoolFromString(parameters.GetParameterResolved("import_bookmarks", defaultValue: "false"));
        var setAsCurrentVersion = _engine.BoolFromString(parameters.GetParameterResolved("set_as_current_version", defaultValue: "false"));
        var isTestMode = _engine.BoolFromString(parameters.GetParameterResolved("is_test_mode", defaultValue: "false"));
        var importFormat = parameters.GetParameterResolved("format");
        var groupedChildApp = parameters.GetParameterResolved("grouped_child_application");
        var groupedChildSeq = parameters.GetParameterResolved("grouped_child_sequence");
        var jobResultVar = parameters.GetParameterResolved("save_job_result_to_var");
        var jobResultFile = parameters.GetParameterResolved("save_job_result_to_file");

        // An unparsable interval falls back to 5000 ms, and any value below 1000 is raised to
        // 1000. So '250' or '-5' gives 1000, 'abc' gives 5000, and a missing parameter uses the
        // default 1000.
        if (!int.TryParse(parameters.GetParameterResolved("job_query_millisecs", defaultValue: "1000"), out var jobQueryMilliseconds))
        {
            jobQueryMilliseconds = 5000;
        }

        if (jobQueryMilliseconds < 1000)
        {
            jobQueryMilliseconds = 1000;
        }

        WorkflowEngineExtensions.SetVariablesToEmptyString(_engine, saveErrorTo, saveErrorCodeTo);
        if (!string.IsNullOrEmpty(saveSuccessTo))
        {
            _engine.SetVariable(saveSuccessTo, bool.FalseString);
        }

        try
        {
            // The path check sits inside the try so that a missing path is reported through
            // SetError like any other failure.
            if (string.IsNullOrEmpty(applicationPath))
            {
                throw new Exception("i18n_txt_rpt_docubridge_error_in_import_app_path_missing");
            }

            WorkflowExtensionDocuBridge.SetProgressText(_engine, action, progressText);

            var connection = _connectionManager.GetConnection(user, password, userModeConnection, useNewConnection, foundationUrl);

            var pools = connection.GetPools(PoolType.Import).ToArray();
            var appPathNormalized = applicationPath.NormalizePath();
            // Picks the first import pool whose path, with a trailing slash added, is a
            // case-insensitive prefix of the normalized application path. The slash keeps pool
            // '/imp' from matching '/import/app'. With no match the import fails.
            var pool = pools.FirstOrDefault(p =>
            {
                var poolPath = p.Path;
                if (!poolPath.EndsWith('/'))
                {
                    poolPath += "/";
                }

                return appPathNormalized.StartsWith(poolPath, StringComparison.OrdinalIgnoreCase);
            });
            if (pool == null)
            {
                throw new Exception("i18n_txt_rpt_docubridge_error_pool_path_invalid");
            }

            var appPath = RelativeAppPathToPool(applicationPath, pool.Path);

            // Lists the index files under the pool-relative application path; an application with
            // none cannot be imported.
            var indexFiles = connection.GetImportLocationInfo(pool.Name, appPath, false).ToArray();
            if (!indexFiles.Any())
            {
                throw new Exception("i18n_txt_rpt_docubridge_error_no_index_files");
            }

            var seqList = new List<string>();
            // An empty value or '*' leaves seqList empty, which later selects every index file.
            // Otherwise the comma-separated names are used as given, without trimming.
            if (!string.IsNullOrEmpty(applicationSequences) && !applicationSequences.Equals("*"))
            {
                var seqs = applicationSequences.Split(',');
                foreach (var seq in seqs)
                {
                    var path = appPath;
                    if (!path.EndsWith("/"))
                    {
                        path += "/";
                    }

                    // Builds the lowercase folder prefix of one sequence; for example, appPath
                    // 'app1' and sequence '0001' give 'app1/0001/'.
                    path = path + seq + "/";
                    path = path.ToLower();

                    // check if there is at least one index file with this search path
                    var noneFound = true;
                    foreach (var indexFile in indexFiles)
                    {
                        // Keeps only index files directly inside that folder.
                        // 'app1/0001/index.xml' is kept, while 'app1/0001/sub/index.xml' still has
                        // a '/' after the prefix is removed and is skipped.
                        if (!indexFile.Path.StartsWith(path, StringComparison.OrdinalIgnoreCase) ||
                            indexFile.Path.Replace(path, string.Empty, StringComparison.OrdinalIgnoreCase).Contains('/'))
                        {
                            continue;
                        }

                        seqList.Add(indexFile.Path);
                        noneFound = false;
                    }

                    // "noneFound" is true when no index file matched, so each listed sequence must
                    // have at least one index file or the whole import fails.
                    if (noneFound)
                    {
                        throw new Exception("i18n_txt_rpt_docubridge_error_no_index_files_for_seqs");
                    }
                }
            }

            string jobId;
            try
            {
                // No sequence filter means importing from all index files found for the
                // application.
                if (seqList.Count <= 0)
                {
                    seqList = indexFiles.Select(source => source.Path).ToList();
                }

                Document container;
                // The container is null for a new application, or the item fetched by container_id
                // cast with 'as' (null if it is not a Document). Otherwise it is the single
                // related application found for the application path or grouped child application,
                // with '/' turned into '\'. More than one match aborts, and none leaves the
                // container null.
                if (createNew)
                {
                    container = null;
                }
                else if (!string.IsNullOrEmpty(containerId))
                {
                    container = connection.Get([containerId]).First() as Document;
                }
                else
                {
                    var application = appPath;
                    if (!string.IsNullOrEmpty(groupedChildApp))
                    {
                        application = groupedChildApp;
                    }

                    var applications = connection.GetRelatedApplications(application.Replace('/', '\\')).ToArray();
                    if (applications.Length > 1)
                    {
                        throw new InvalidOperationException("i18n_txt_rpt_docubridge_error_more_than_one_app_match");
                    }

                    container = applications.FirstOrDefault();
                }

                // Keeps preview entries without errors that can be imported into the chosen
                // container. When format is set, an entry must also have a general format equal to
                // it ignoring case, so entries with no general format are dropped.
                var importPreview = connection.GetSubmissionImportPreview(pool.Name, seqList).ToArray().Where(p => !p.HasError() && p.CanImportTo(container) && (string.IsNullOrEmpty(importFormat) || p.GeneralFormat?.Equals(importFormat, StringComparison.CurrentCultureIgnoreCase) == true)).ToArray();
                // Test mode stops here without importing: success tells whether any entry would be
                // imported, the job id variable is cleared, and Execute returns.
                if (isTestMode)
                {
                    if (!string.IsNullOrEmpty(saveSuccessTo))
                    {
                        _engine!.SetVariable(saveSuccessTo, (importPreview.Length > 0).ToString());
                    }

                    if (!string.IsNullOrEmpty(jobIdVar))
                    {
                        _engine!.SetVariable(jobIdVar, string.Empty);
                    }

                    return;
                }

                if (importPreview.Length == 0)
                {
                    // The message key depends on whether more than one index file was selected.
                    throw new InvalidOperationException(seqList.Count > 1 ? "i18n_txt_rpt_docubridge_error_seqs_already_exist" : "i18n_txt_rpt_docubridge_error_no_matching_import_format");
                }

                // Each remaining preview entry is converted with the version, hyperlink, bookmark
                // and grouped-child options. The container id is null when no container was
                // chosen.
                jobId = connection.ImportSubmissions(pool.Name, container?.Id, importPreview.Select(p => p.ToImportDto(setAsCurrentVersion, importHyperlinks, importBookmarks, groupedChildApp, groupedChildSeq)));
            }
            catch (Exception e)
            {
                // Logs the failure and rethrows only its message, so the outer SetError receives
                // the message key, such as the more-than-one-app key, but not the original
                // exception type.
                _logger.LogError(e, e.Message);
                throw new Exception(e.Message);
            }

            if (jobId == null)
            {
                throw new Exception("i18n_txt_rpt_docubridge_error_starting_import_job");
            }

            // Starts as an empty document; in async mode it stays empty because the job is neither
            // awaited nor its result saved.
            var xml = new XmlDocument();
            if (!asyncMode)
            {
                // Blocks on the job with the interval computed above. The job id and success
                // variables are written only after this returns, so if the wait throws, neither is
                // set.
                xml = WorkflowExtensionDocuBridge.WaitForJobCompletion(_engine, action, connection, _logger, jobId, progressText, jobQueryMilliseconds);
            }

            if (string.IsNullOrEmpty(jobId))
            {
                throw new Exception("i18n_txt_rpt_docubridge_error_import_no_jobid");
            }

            if (!string.IsNullOrEmpty(jobIdVar))
            {
                _engine.SetVariable(jobIdVar, jobId);
            }

            if (!string.IsNullOrEmpty(saveSuccessTo))
            {
                _engine.SetVariable(saveSuccessTo, bool.TrueString);
            }

            if (!asyncMode)
            {
                if (!string.IsNullOrEmpty(jobResultVar))
                {
                    _engine.SetVariableWithIndirection(jobResultVar, xml.OuterXml);
                }

                if (!string.IsNullOrEmpty(jobResultFile))
                {
                    try
                    {
                        // A failed file save is handled here by the engine's HandleError and does
                        // not reach the outer SetError; success has already been set to True at
                        // this point.
                        xml.Save(jobResultFile);
                    }
                    catch (Exception e)
                    {
                        _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, $"Error saving result to file {jobResultFile}", e);
                    }
                }
            }
        }
        catch (Exception e)
        {
            WorkflowExtensionDocuBridge.SetError(_engine, _logger, action, e, "i18n_txt_rpt_docubridge_error_in_import", reportError, saveErrorTo, saveErrorCodeTo);
        }

        return;

        // Removes the first occurrence of the pool path from the normalized application path, then
        // a leading slash. For example, '/imports/app1' with pool path '/imports' gives 'app1'. If
        // the pool path is not found, the normalized path is returned whole.
        string RelativeAppPathToPool(string applicationPath, string poolPath)
        {
            applicationPath = applicationPath.NormalizePath();
            var index = applicationPath.IndexOf(poolPath, StringComparison.OrdinalIgnoreCase);
            var result = index < 0 ? applicationPath : applicationPath.Remove(index, poolPath.Length);
            if (result.StartsWith('/'))
            {
                result = result[1..];
            }

            return result;
        }
    }

    #endregion
}
