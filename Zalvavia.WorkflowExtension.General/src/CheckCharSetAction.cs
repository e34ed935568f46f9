/*
 * Checks that every character of a string belongs to a character set, given as the body of a regex
 * character class. It writes success, the overall result and the offending characters to workflow
 * variables. The set is wrapped into a single-character pattern, compiled once per distinct set
 * and cached, and then tested against each character of the value in turn.
 */
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.General
{
    public class CheckCharSetAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly ILogger<CheckCharSetAction> _logger;

        public IEnumerable<string> Parameters { get; } = 
            [
                "value",
                "charset_regex",
                "save_success_to",
                "save_result_to",
                "save_error_to",
                "report_error",
                "save_mismatches_to",
                "stop_at_mismatch"
            ];
        /// <summary>
        /// Keyed by the raw charset text, and entries are never removed, so it grows by one Regex
        /// for each distinct charset seen. ConcurrentDictionary lets concurrent Execute calls share
        /// it.
        /// </summary>
        private readonly ConcurrentDictionary<string, Regex> _charSetCache = new();

        public CheckCharSetAction(IWorkflowEngine engine, ILogger<CheckCharSetAction> logger)
        {
            _engine = engine;
            _logger = logger;
        }

        public string Id => ActionIds.CheckCharSet.ToString();
        public string Category => "General";
        public string Subject => "Variable";
        public string Name => "Check String against Character Set";
        public string LicenseKey => "General";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            var value = parameters.GetParameterResolved("value", false, string.Empty);
            var saveSuccessTo = parameters.GetParameterResolved("save_success_to", false, string.Empty);
            var saveResultTo = parameters.GetParameterResolved("save_result_to", false, string.Empty);
            var saveErrorTo = parameters.GetParameterResolved("save_error_to", false, string.Empty);
            var reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", true, "false"));
            var charSetRegex = parameters.GetParameterResolved("charset_regex", true, string.Empty);
            var saveMismatchesTo = parameters.GetParameterResolved("save_mismatches_to", false, string.Empty);
            var stopAtMismatch = _engine.BoolFromString(parameters.GetParameterResolved("stop_at_mismatch", false, "false"));

            // An empty charset sets success to false and returns before any other variable is
            // written, so save_result_to and save_mismatches_to keep whatever they held before.
            if (string.IsNullOrEmpty(charSetRegex))
            {
                _engine.SetVariable(saveSuccessTo, false);
                _engine.HandleError(
                    action,
                    saveSuccessTo,
                    saveErrorTo,
                    reportError,
                    string.Empty,
                    "Charset was empty but is required"); return;
            }

            // initialize variables
            if (!string.IsNullOrEmpty(saveMismatchesTo))
            {
                // Cleared first so that a value left by an earlier run does not survive a run with
                // no mismatches.
                _engine.SetVariable(saveMismatchesTo, string.Empty);
            }
            // Both flags start true and only a mismatch or an exception below turns them false, so
            // an empty value ends with result true.
            _engine.SetVariable(saveSuccessTo, true);
            _engine.SetVariable(saveResultTo, true);

            // check value against char set
            // (shortcut needed for performance!)
            var charSetWrap = "^[" + charSetRegex + "]$";
            var mismatches = string.Empty;
            try
            {
                // For charset a-z0-9 the wrapped pattern is ^[a-z0-9]$, which matches exactly one
                // allowed character, and each character of the value is tested as a one-letter
                // string. The factory builds from charSetWrap, which comes from the same key, so a
                // cached entry always fits its key. An invalid charset makes the Regex constructor
                // throw, and the catch below turns that into success false and result false.
                var charSetRegEx = _charSetCache.GetOrAdd(charSetRegex!, key => new Regex(charSetWrap));
                foreach (var ch in value)
                {
                    if (!charSetRegEx.IsMatch(ch.ToString()))
                    {
                        // With stop_at_mismatch, only the first bad character is stored and the
                        // method returns at once: for value ab!c? with set a-z the variable gets !
                        // only.
                        if (stopAtMismatch)
                        {
                            _engine.SetVariable(saveMismatchesTo, ch.ToString());
                            _engine.SetVariable(saveResultTo, false);
                            return;
                        }
                        // Without stopping, every bad character is appended in order and repeats
                        // are kept: ab!c? with set a-z yields !?.
                        mismatches += ch;
                    }
                }
            }
            catch (Exception ex)
            {
                _engine.SetVariable(saveSuccessTo, false);
                _engine.SetVariable(saveResultTo, false);
                _engine.HandleError(
                    action,
                    saveSuccessTo,
                    saveErrorTo,
                    reportError,
                    string.Empty,
                    "Unable to check charset",
                    ex); return;
            }

            if (!string.IsNullOrEmpty(mismatches))
            {
                _engine.SetVariable(saveMismatchesTo, mismatches);
                _engine.SetVariable(saveResultTo, false);
            }
        }
    }
}
