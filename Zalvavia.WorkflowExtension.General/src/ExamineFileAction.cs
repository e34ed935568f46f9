/*
 * Inspects a file path for existence, size in bytes, kilobytes or megabytes, or attributes, and
 * stores the answer as a string in a workflow variable. Execute turns missing parameters into
 * empty strings. It records a missing file in the error variable and, if asked, as a report
 * finding. It then dispatches on check_mode by exact, case-sensitive comparison. The "exists" mode
 * answers even for missing files, every other mode stops when the file is absent, and an
 * unrecognised mode stores nothing.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Zalvavia.Workflow.Extension.General
{
    public class ExamineFileAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly ILogger<ExamineFileAction> _logger;

        public IEnumerable<string> Parameters { get; } = new HashSet<string>() { "file", "check_mode", "report_finding", "save_error_to", "save_result_to" };

        public ExamineFileAction(IWorkflowEngine engine, ILogger<ExamineFileAction> logger)
        {
            _engine = engine;
            _logger = logger;
        }

        public string Id => ActionIds.ExamineFile.ToString();

        public string Category => "General";

        public string Subject => "Files and folders";

        public string Name => "Examine File";

        public string LicenseKey => "General";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            string filePath = parameters.GetParameterResolved("file");
            string checkMode = parameters.GetParameterResolved("check_mode");
            string storeInto = parameters.GetParameterResolved("save_result_to")?.Trim();

            // report_finding is read with its default of "false".
            bool reportFinding = _engine.BoolFromString(parameters.GetParameterResolved("report_finding", true, "false"));

            string saveErrorTo = parameters.GetParameterResolved("save_error_to").Trim();

            if (string.IsNullOrEmpty(filePath))
            {
                filePath = string.Empty;
            }

            if (string.IsNullOrEmpty(checkMode))
            {
                checkMode = string.Empty;
            }

            if (string.IsNullOrEmpty(storeInto))
            {
                storeInto = string.Empty;
            }

            // An empty path gives false here, so it is treated like a missing file.
            bool fileExists = File.Exists(filePath);

            if (!fileExists)
            {
                // The localized message and the path are joined directly, with no separator added
                // here.
                if (!string.IsNullOrEmpty(saveErrorTo)) _engine.SetVariable(saveErrorTo, _engine.Localization.Get("i18n_rpt_cannot_find_file_or_folder") + filePath);

                if (reportFinding)
                {
                    _engine.Reporting.AddFinding(action, null, parameters.ModParams, "File existence", false, false, false, _engine.Localization.AddWrapper("i18n_rpt_cannot_find_file_or_folder") + filePath);
                }
            }

            if (checkMode.Equals("exists"))
            {
                if (!string.IsNullOrEmpty(storeInto))
                {
                    // Stores bool.ToString(), so the value is "True" or "False" with a capital
                    // letter.
                    _engine.SetVariable(storeInto, fileExists.ToString());
                }

                return;
            }

            if (!fileExists) return;

            // The size and attribute modes build their FileInfo from this returned path rather
            // than from filePath.
            string? parentPath = Utils.FileExists(filePath);

            if (checkMode.Equals("size"))
            {
                // Written before the lookup, so the variable reads "0" unless the size is stored
                // below.
                _engine.SetVariable(storeInto, "0");

                if (File.Exists(filePath))
                {
                    if (!string.IsNullOrEmpty(storeInto)) _engine.SetVariable(storeInto, new FileInfo(parentPath).Length.ToString());
                }

                return;
            }

            if (checkMode.Equals("size_kb"))
            {
                _engine.SetVariable(storeInto, "0");

                double bytes = new FileInfo(parentPath).Length;

                if (File.Exists(filePath))
                {
                    // en-US formatting keeps a dot as the decimal point on any machine culture;
                    // e.g. 1536 bytes gives "1.5".
                    if (!string.IsNullOrEmpty(storeInto)) _engine.SetVariable(storeInto, (bytes / 1024).ToString(new CultureInfo("en-US")));
                }

                return;
            }

            if (checkMode.Equals("size_mb"))
            {
                _engine.SetVariable(storeInto, "0");

                double bytes = new FileInfo(parentPath).Length;

                if (File.Exists(filePath))
                {
                    // No rounding is applied: 1572864 bytes gives "1.5", while 1000000 bytes gives
                    // "0.95367431640625".
                    if (!string.IsNullOrEmpty(storeInto)) _engine.SetVariable(storeInto, (bytes / 1024 / 1024).ToString(new CultureInfo("en-US")));
                }

                return;
            }

            if (checkMode.Equals("attributes"))
            {
                _engine.SetVariable(storeInto, _engine.Localization.Get("i18n_rpt_cannot_find_file_or_folder"));

                if (File.Exists(filePath))
                {
                    // FileAttributes.ToString lists the set flags separated by commas, e.g.
                    // "ReadOnly, Archive".
                    if (!string.IsNullOrEmpty(storeInto)) _engine.SetVariable(storeInto, new FileInfo(parentPath).Attributes.ToString());
                }
            }
        }
    }
}
