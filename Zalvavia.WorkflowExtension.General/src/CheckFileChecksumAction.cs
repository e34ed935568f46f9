/*
 * Hashes a file and checks the digest against a comma-separated list of expected checksums. It
 * records the outcome in workflow variables and report findings. Execute first resolves every
 * parameter with its default and picks the hash algorithm, then checks that the file exists. A
 * missing file adds a missing-file finding (if enabled), stores an error text and stops. An
 * expected list of just "[?]" stops right after the existence check, without hashing. Otherwise
 * the lowercase hex digest is compared to each entry, the result and digest are saved, and a
 * mismatch adds a finding built from finding_text or the localized default text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zalvavia.Cryptography;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.General
{
    public class CheckFileChecksumAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly ILogger<CheckFileChecksumAction> _logger;

        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {"file", "expected_checksums", "report_missing_file", "algorithm", "finding_text", "save_checksum_to", "report_finding", "save_result_to", "save_error_to"};

        public CheckFileChecksumAction(IWorkflowEngine engine, ILogger<CheckFileChecksumAction> logger)
        {
            _engine = engine;
            _logger = logger;
        }

        public string Id => ActionIds.CheckFileChecksum.ToString();
        public string Category => "General";
        public string Subject => "Files and folders";
        public string Name => "Compare Checksum";
        public string LicenseKey => "General";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            var file = parameters.GetParameterResolved("file", false);
            // The list is split on ',' only, with no trimming, so "abc, def" leaves " def" with a
            // leading space, which can never equal the digest. The default "[?]" gives a
            // one-element array that is tested after the existence check.
            var checksums = parameters.GetParameterResolved("expected_checksums", false, "[?]")
                .Split(',');

            var reportMissingFile = parameters.GetParameterResolved("report_missing_file", false, "true");
            // An empty value falls back to "true" instead of going to BoolFromString, so
            // missing-file findings stay on unless they are set explicitly.
            if (string.IsNullOrEmpty(reportMissingFile))
                reportMissingFile = "true";

            var report = _engine.BoolFromString(reportMissingFile);
            var findingText = parameters.GetParameterResolved("finding_text", false, string.Empty);

            var algo = parameters.GetParameterResolved("algorithm", false, "md5");
            if (string.IsNullOrEmpty(algo))
                algo = "md5";

            var saveActualChecksumTo = parameters.GetParameterResolved("save_checksum_to", false, string.Empty).Trim();

            var reportFinding = parameters.GetParameterResolved("report_finding", false, "true");
            if (string.IsNullOrEmpty(reportFinding))
                reportFinding = "true";

            var doReportFinding = _engine.BoolFromString(reportFinding);

            var saveResultTo = parameters.GetParameterResolved("save_result_to", false, string.Empty).Trim();
            var saveErrorTo = parameters.GetParameterResolved("save_error_to", false, string.Empty).Trim();

            IHashAlgorithm hashAlgorithm;
            // Names are matched ignoring case: "sha-256" or "sha256" select SHA256 and "sm3"
            // selects SM3. Anything else, including an unknown name, silently falls back to MD5.
            if (algo.Equals("sha-256", StringComparison.InvariantCultureIgnoreCase) || algo.Equals("sha256", StringComparison.InvariantCultureIgnoreCase))
                hashAlgorithm = HashAlgorithms.SHA256;
            else if (algo.Equals("sm3", StringComparison.InvariantCultureIgnoreCase))
                hashAlgorithm = HashAlgorithms.SM3;
            else
                hashAlgorithm = HashAlgorithms.MD5;

            // The app path is cut out of the file path in findings so that reports show a shorter
            // path. The "?" substitute keeps string.Replace from getting an empty oldValue, which
            // would throw.
            var rAppPath = _engine.GetVariable<string>("r_app_path", "?");
            if (string.IsNullOrEmpty(rAppPath))
                rAppPath = "?";

            // File.Exists returns false for a null or empty path, which is why the path below is
            // null-guarded with "?.".
            if (!System.IO.File.Exists(file))
            {
                if (report)
                    _engine.Reporting.AddFinding(action, null, parameters.ModParams, _engine.Localization.AddWrapper("i18n_txt_rpt_general_missing_files"), false, false, false, file?.Replace(rAppPath, string.Empty) ?? string.Empty);

                if (!string.IsNullOrEmpty(saveErrorTo))
                    _engine.SetVariable(saveErrorTo, $"File not found: {file}");

                return;
            }

            // "[?]" means no checksum was configured. In that case nothing is hashed and no
            // result, checksum or error variable is written.
            if (checksums.Length == 1 && checksums[0].Equals("[?]")) return;

            var checksumEqual = false;
            string actualChecksum;
            using (var filestream = File.OpenRead(file))
            {
                // Convert.ToHexString returns uppercase, so the text is lowered to compare against
                // lowercase expected values. MD5 gives 32 hex characters and SHA256 gives 64. An
                // expected value written in uppercase never matches.
                actualChecksum = Convert.ToHexString(hashAlgorithm.ComputeHash(filestream)).ToLower();
            }

            foreach (var checksum in checksums)
            {
                // The comparison is ordinal and case-sensitive, and the first exact match ends the
                // search.
                if (!actualChecksum.Equals(checksum)) continue;

                checksumEqual = true;
                break;
            }

            if (!string.IsNullOrEmpty(saveResultTo))
                _engine.SetVariable(saveResultTo, checksumEqual.ToString());

            if (!string.IsNullOrEmpty(saveActualChecksumTo))
                _engine.SetVariable(saveActualChecksumTo, actualChecksum);

            if (!checksumEqual)
            {
                if (!string.IsNullOrEmpty(saveErrorTo))
                    _engine.SetVariable(saveErrorTo, "Checksums do not match");

                if (doReportFinding)
                {
                    // The list is rejoined and its variables are resolved, and each comma is then
                    // replaced by the localized "or" text. For example, "a1,b2" becomes "a1" +
                    // or-text + "b2".
                    var expectedChecksums = _engine.ResolveVariables(string.Join(",", checksums), false);
                    expectedChecksums = expectedChecksums.Replace(",", _engine.Localization.Get("i18n_txt_rpt_or"));

                    if (string.IsNullOrEmpty(findingText))
                    {
                        _engine.Reporting.AddFinding(action, null, parameters.ModParams, file.Replace(rAppPath, string.Empty), false, false, false, _engine.Localization.AddWrapper("i18n_txt_rpt_general_expected_checksum") + actualChecksum + " / " + _engine.Localization.AddWrapper("i18n_txt_rpt_general_provided_checksum") + expectedChecksums);
                    }
                    else
                    {
                        // finding_text is a composite format string in which {0} is the actual
                        // digest and {1} is the expected list. A malformed string throws
                        // FormatException, and the finding falls back to the default wording.
                        try
                        {
                            _engine.Reporting.AddFinding(action, null, parameters.ModParams, file.Replace(rAppPath, string.Empty), false, false, false, string.Format(findingText, actualChecksum, expectedChecksums));
                        }
                        catch
                        {
                            _engine.Reporting.AddFinding(action, null, parameters.ModParams, file.Replace(rAppPath, string.Empty), false, false, false, _engine.Localization.AddWrapper("i18n_txt_rpt_general_expected_checksum") + actualChecksum + " / " + _engine.Localization.AddWrapper("i18n_txt_rpt_general_provided_checksum") + expectedChecksums);
                        }
                    }
                }
            }
        }
    }
}
