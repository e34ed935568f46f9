/*
 * Reads a file, either whole or only its first max_read characters, and tests the text against a
 * regular expression. It stores a success flag and the matched text in workflow variables, and
 * adds a finding when the text does not match. A missing file gets a finding (unless reporting is
 * off or findings are hidden), the result variable is set to "[?]" and success is set to "false".
 * For files whose names end in "index-md5.txt", the pattern's outer ^ and $ anchors are removed
 * before the saved match text is extracted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.General
{
    public class CheckFileContentAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly ILogger<CheckFileContentAction> _logger;

        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {"file", "regex_for_content", "save_result_to", "report_missing_file", "max_read", "save_success_to", "hide_findings"};

        public CheckFileContentAction(IWorkflowEngine engine, ILogger<CheckFileContentAction> logger)
        {
            _engine = engine;
            _logger = logger;
        }

        public string Id => ActionIds.CheckFileContent.ToString();
        public string Category => "General";
        public string Subject => "Files and folders";
        public string Name => "File content";
        public string LicenseKey => "General";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            var file = parameters.GetParameterResolved("file", false);
            var regex = parameters.GetParameterResolved("regex_for_content", true);
            var saveSuccessTo = parameters.GetParameterResolved("save_success_to", true, string.Empty);
            // hide_findings suppresses both the missing-file and the mismatch finding. The
            // variables are still written.
            var hideFinding = _engine.BoolFromString(parameters.GetParameterResolved("hide_findings", true, "false"));
            int maxRead;

            // An empty or non-numeric max_read becomes -1, which means the whole file is read. A
            // value of 0 reads nothing, so the pattern is tested against an empty string.
            if (!int.TryParse(parameters.GetParameterResolved("max_read", true, string.Empty), out maxRead))
                maxRead = -1;

            // If the value cannot be read as a bool (null), missing-file reporting defaults to on.
            var report = _engine.NullableBoolFromString(parameters.GetParameterResolved("report_missing_file", false, "true")) ?? true;
            var saveResultTo = parameters.GetParameterResolved("save_result_to", false);

            if (string.IsNullOrEmpty(file))
                file = string.Empty;

            if (string.IsNullOrEmpty(regex))
                regex = string.Empty;

            // An empty pattern matches any text, so a missing regex_for_content lets every
            // existing file pass. The Regex is built before the existence check, so an invalid
            // pattern throws even when the file is missing.
            Regex rg = new Regex(regex);

            if (!System.IO.File.Exists(file))
            {
                if (report && !hideFinding)
                    _engine.Reporting.AddFinding(action, null, parameters.ModParams, _engine.Localization.AddWrapper("i18n_rpt_cannot_load_file"), true, false, false, file);

                if (!string.IsNullOrEmpty(saveResultTo))
                    _engine.SetVariable(saveResultTo, "[?]");

                if (!string.IsNullOrEmpty(saveSuccessTo))
                    _engine.SetVariable(saveSuccessTo, "false");

                return;
            }

            var data = string.Empty;

            // FileShare.ReadWrite allows the file to be opened while another process holds it open
            // for writing.
            using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (var r = new StreamReader(fs))
                {
                    if (maxRead == -1)
                    {
                        data = r.ReadToEnd();
                    }
                    else
                    {
                        var buffer = new char[maxRead];
                        // ReadBlock returns fewer characters at the end of the file. For example,
                        // max_read 100 on a 40-character file gives length 40, and only those
                        // characters become data.
                        var length = r.ReadBlock(buffer, 0, maxRead);
                        data = new string(buffer, 0, length);
                    }
                }
            }

            // Success is first set to "false" and changed to "true" only on a match. This way an
            // existing file always leaves a definite value.
            if (!string.IsNullOrEmpty(saveSuccessTo))
                _engine.SetVariable(saveSuccessTo, "false");

            if (!rg.IsMatch(data))
            {
                if (!hideFinding)
                    _engine.Reporting.AddFinding(action, null, parameters.ModParams, _engine.Localization.AddWrapper("i18n_txt_rpt_general_invalid_file_content"), false, false, false, file);
            }
            else
            {
                if (!string.IsNullOrEmpty(saveSuccessTo))
                    _engine.SetVariable(saveSuccessTo, "true");
            }

            if (!string.IsNullOrEmpty(saveResultTo))
            {
                if (file.EndsWith("index-md5.txt", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Only one trailing $ and one leading ^ are removed. For example,
                    // "^[0-9a-f]{32}$" becomes "[0-9a-f]{32}", so the saved value can be found
                    // anywhere in the text, while the pass/fail test above still used the anchored
                    // pattern.
                    if (regex.EndsWith("$")) regex = regex.Substring(0, regex.Length - 1);
                    if (regex.StartsWith("^")) regex = regex.Substring(1);
                    rg = new Regex(regex);
                }

                // Match.Value is an empty string when nothing matches.
                _engine.SetVariable(saveResultTo, rg.Match(data).Value);
            }
        }
    }
}
