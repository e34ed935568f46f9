/*
 * Downloads a URL into a file as a workflow action and reports the outcome through engine
 * variables. Execute resolves every parameter first and marks the success variable "false". It
 * then picks or builds the target path, streams the response to disk in 4096-byte chunks,
 * publishes the path and finally sets the success variable to "true". With preload_xml set, the
 * file is handed to the engine's XML loader and then removed from disk, together with its
 * generated folder when it was a temporary download. Any exception in the try block goes to the
 * engine's HandleError.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace Zalvavia.Workflow.Extension.General
{
    public class DownloadFileAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly ILogger<DownloadFileAction> _logger;

        /// <summary>
        /// Parameter names this action reads, held in a HashSet so each name appears once.
        /// </summary>
        public IEnumerable<string> Parameters { get; } = new HashSet<string>() { "uri", "timeout", "save_to", "save_destination_to", "use_file_guids", "preload_xml", "parse_dtd", "save_success_to", "report_error", "save_error_to" };

        public DownloadFileAction(IWorkflowEngine engine, ILogger<DownloadFileAction> logger)
        {
            _engine = engine;
            _logger = logger;
        }

        public string Id => ActionIds.DownloadFile.ToString();

        public string Category => "General";

        public string Subject => "Files and folders";

        public string Name => "Download File";

        public string LicenseKey => "General";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            string url = parameters.GetParameterResolved("uri", false);

            // A missing or non-numeric timeout falls back to 60 seconds; the limit covers the
            // total elapsed download time, not each read.
            if (!int.TryParse(parameters.GetParameterResolved("timeout"), out int timeout))
            {
                timeout = 60;
            }

            string saveTo = parameters.GetParameterResolved("save_to");

            string saveDestinationTo = parameters.GetParameterResolved("save_destination_to").Trim();

            bool useFileGuids = _engine.BoolFromString(parameters.GetParameterResolved("use_file_guids", false, "false"));

            bool preloadXml = _engine.BoolFromString(parameters.GetParameterResolved("preload_xml", false, "false"));

            bool parseDtd = _engine.BoolFromString(parameters.GetParameterResolved("parse_dtd", false, "false"));

            string saveSuccessTo = parameters.GetParameterResolved("save_success_to").Trim();

            string saveErrorTo = parameters.GetParameterResolved("save_error_to").Trim();
            bool reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));

            var tempFile = false;

            // Set to "false" before any work, so a failure at any later step leaves the variable
            // reporting failure.
            if (!string.IsNullOrEmpty(saveSuccessTo)) _engine.SetVariable(saveSuccessTo, "false");

            try
            {
                // With no save_to, each run gets its own folder named by a fresh GUID under the
                // system temp path, e.g. <temp>/<guid>/Download.fil, and tempFile records that
                // this folder is removed later if preload_xml is set.
                if (string.IsNullOrEmpty(saveTo))
                {
                    var tempPath = System.IO.Path.GetTempPath();
                    saveTo = Path.Combine(Path.Combine(tempPath, Guid.NewGuid().ToString()), "Download.fil");
                    tempFile = true;
                }
                else
                {
                    // The GUID is appended with its dashes removed and no separator, so save_to
                    // "C:\out\file" becomes "C:\out\file" followed directly by 32 hex digits.
                    if (useFileGuids) saveTo = saveTo + Guid.NewGuid().ToString().Replace("-", string.Empty);
                }

                // Cleared before the download, so the variable holds no stale path if the download
                // fails.
                if (!string.IsNullOrEmpty(saveDestinationTo)) _engine.SetVariable(saveDestinationTo, string.Empty);

                string parentPath = Path.GetDirectoryName(saveTo) ?? string.Empty;

                // Creates the GUID folder for temporary downloads, or any missing folders of a
                // given path.
                if (!Directory.Exists(parentPath)) Directory.CreateDirectory(parentPath);

                byte[] buffer = new byte[4096];

                DateTime timeCounter = DateTime.UtcNow;

                using (Stream responseStream = WebRequest.Create(url).GetResponse().GetResponseStream())
                {
                    using (FileStream fileStream = File.Create(saveTo))
                    {
                        int nRead = responseStream.Read(buffer, 0, 4096);
                        while (nRead > 0)
                        {
                            fileStream.Write(buffer, 0, nRead);
                            // Elapsed time is checked only between chunks, against the moment
                            // taken before the request, so a single blocking read is not cut short
                            // here.
                            if ((DateTime.UtcNow - timeCounter).TotalSeconds > timeout) throw new ApplicationException("Download timed out");
                            nRead = responseStream.Read(buffer, 0, 4096);
                        }
                    }
                }

                // Set only after the file has been fully written and both streams closed.
                if (!string.IsNullOrEmpty(saveDestinationTo)) _engine.SetVariable(saveDestinationTo, saveTo);

                if (preloadXml)
                {
                    // The engine loads the document from the file, with DTD parsing controlled by
                    // parse_dtd; the downloaded file is then removed in either branch below.
                    _engine.GetXmlDocument(saveTo, parseDtd);

                    if (tempFile)
                    {
                        try
                        {
                            var parentFolder = System.IO.Path.GetDirectoryName(saveTo);
                            // Deletes the whole GUID folder recursively; any failure is swallowed
                            // so cleanup cannot turn a successful download into an error.
                            if (!string.IsNullOrEmpty(parentFolder)) Directory.Delete(parentFolder, true);
                        }
                        catch
                        {
                            // Nothing to report
                        }
                    }
                    else
                    {
                        try
                        {
                            // A caller-chosen path has only the file deleted, leaving its folder
                            // in place.
                            File.Delete(saveTo);
                        }
                        // ReSharper disable once EmptyGeneralCatchClause
                        catch
                        {
                        }
                    }
                }

                if (!string.IsNullOrEmpty(saveSuccessTo)) _engine.SetVariable(saveSuccessTo, "true");
            }
            catch (Exception ex)
            {
                // HandleError gets the success and error variable names and the report_error flag;
                // the success variable already holds "false" at this point.
                _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, string.Empty, ex);
            }
        }
    }
}
