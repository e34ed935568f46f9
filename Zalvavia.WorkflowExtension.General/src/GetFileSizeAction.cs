/*
 * Reads a file's length and stores it in a workflow variable as bytes, kilobytes or megabytes.
 * Execute resets the success variable and returns silently on an empty path. A missing file is
 * reported through a finding and the error variable. Otherwise Execute converts the size, stores
 * it and sets the success variable to "true".
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Zalvavia.Workflow.Extension.General
{
    public class GetFileSizeAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly ILogger<GetFileSizeAction> _logger;

        public IEnumerable<string> Parameters { get; } = new HashSet<string>() { "path", "mode", "save_result_to", "save_success_to", "report_error", "save_error_to" };

        public GetFileSizeAction(IWorkflowEngine engine, ILogger<GetFileSizeAction> logger)
        {
            _engine = engine;
            _logger = logger;
        }

        public string Id => ActionIds.GetFileSize.ToString();

        public string Category => "General";

        public string Subject => "Files and folders";

        public string Name => "Get File Size";

        public string LicenseKey => "General";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            string path = parameters.GetParameterResolved("path");
            string mode = parameters.GetParameterResolved("mode");
            // The result goes to the variable r_file_size when no name is given.
            string saveTo = parameters.GetParameterResolved("save_result_to", false, "r_file_size").Trim();
            string savedTo = parameters.GetParameterResolved("save_success_to").Trim();
            bool reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));
            string saveErrorTo = parameters.GetParameterResolved("save_error_to").Trim();

            if (!string.IsNullOrEmpty(savedTo)) _engine.SetVariable(savedTo, "false");

            if (string.IsNullOrEmpty(path)) return;

            if (!File.Exists(path))
            {
                if (reportError)
                {
                    _engine.Reporting.AddFinding(action, null, parameters.ModParams, "Error", false, false, false, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_general_file_does_not_exist", "File does not exist") + ": " + path);
                }

                if (!string.IsNullOrEmpty(saveErrorTo)) _engine.SetVariable(saveErrorTo, "File does not exist: " + path);

                return;
            }

            try
            {
                var fileInfo = new FileInfo(path);

                // decimal keeps the division exact before formatting, so 1536 bytes gives "1.50"
                // in kb mode.
                decimal size = fileInfo.Length;

                // mode is compared exactly and case-sensitively; any other value, including an
                // empty one, stores the raw byte count.
                if (mode.Equals("kb"))
                {
                    size /= 1024;
                    _engine.SetVariable(saveTo, size.ToString("0.00", new CultureInfo("en-US")));
                }
                else if (mode.Equals("mb"))
                {
                    size = size / 1024 / 1024;
                    // Rounded to two decimals with en-US formatting, e.g. 5242880 bytes gives
                    // "5.00" and 1000 bytes gives "0.00".
                    _engine.SetVariable(saveTo, size.ToString("0.00", new CultureInfo("en-US")));
                }
                else
                {
                    // Plain byte count with no separators or decimals, e.g. "1536".
                    _engine.SetVariable(saveTo, size.ToString());
                }

                if (!string.IsNullOrEmpty(savedTo)) _engine.SetVariable(savedTo, "true");
            }
            catch (Exception ex)
            {
                // Logged with the path, then reported like a missing file but with the exception
                // message.
                _logger.LogError(ex, "Error getting file size for: {0}", path);
                if (reportError)
                {
                    _engine.Reporting.AddFinding(action, null, parameters.ModParams, "Error", false, false, false, ex.Message);
                }

                if (!string.IsNullOrEmpty(saveErrorTo)) _engine.SetVariable(saveErrorTo, ex.Message);
            }
        }
    }
}
