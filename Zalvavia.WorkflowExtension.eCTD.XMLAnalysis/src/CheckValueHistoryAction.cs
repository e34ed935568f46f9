/*
 * Compares the text of one XPath-selected value in an eCTD index XML file against the same value
 * in other sequences of the same application, and reports what it finds through the engine's
 * reporting. Execute resolves every parameter, locates and loads the current index file, and then
 * acts on the options string. It runs either a complete history walk from the current sequence
 * down to the initial one, or pairwise checks against the previous, initial, next or all later
 * sequences. The pairwise paths end in CompareElementValues, while the complete walk collects a
 * value history and reports from it, optionally searching it for circular references. Sequence
 * numbers come from the engine variables r_app_sequence and r_app_sequence_initial, and all file
 * loading goes through the engine and the backbone manager.
 */
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System.Xml;

namespace Zalvavia.Workflow.Extension.eCTD.XMLAnalysis
{
    /// <summary>
    /// Exposes the check as a workflow extension action; the identity properties tell the engine
    /// how to list and license it, and Execute does the work.
    /// </summary>
    public class CheckValueHistoryAction : IWorkflowExtensionAction
    {
        /// <summary>
        /// Engine services used here for variables, XML loading, localization, progress text and
        /// reporting.
        /// </summary>
        private readonly IWorkflowEngine _engine;
        /// <summary>
        /// Resolves index files for a given sequence or backbone key and lists the sequence folders
        /// of an application.
        /// </summary>
        private readonly IBackboneManager _backboneManager;
        private readonly ILogger<CheckValueHistoryAction> _logger;

        /// <summary>
        /// Names of every parameter Execute reads; the set keeps each name unique.
        /// </summary>
        public IEnumerable<string> Parameters { get; } = new HashSet<string>() { "xml_file", "xpath", "custom_relation", "options", "parse_dtd", "save_result_to", "hide_findings", "report_first_finding_only", "xpath_excluded_dtd_versions", "hide_load_errors", "xpath_required_value", "skip_xpath_errors", "circular_for_current_sequence_only" };

        public CheckValueHistoryAction(IWorkflowEngine engine, ILogger<CheckValueHistoryAction> logger, IBackboneManager backboneManager)
        {
            _engine = engine;
            _logger = logger;
            _backboneManager = backboneManager;
        }

        public string Id => ActionIds.CheckValueHistory.ToString();
        public string Category => "eCTD";
        public string Subject => "XML Analysis";
        public string Name => "Check Value History";

        public string LicenseKey => "eCTD";

        /// <summary>
        /// Reads all parameters first, converting booleans through the engine and defaulting
        /// optional values to empty or false. Nothing is checked or reported when options is empty
        /// or no index file can be resolved.
        /// </summary>
        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            string indexFile = parameters.GetParameterResolved("xml_file");              // index file
            string xPath = parameters.GetParameterResolved("xpath");                     // xpath expression for a single value
            string customRelation = parameters.GetParameterResolved("custom_relation");  // greater, lower, false, true
            bool parseDtd = _engine.BoolFromString(parameters.GetParameterResolved("parse_dtd"));
            string options = parameters.GetParameterResolved("options", escape: false, "");  // one or multi-select options like check_all_sequences, check_against_previous_sequence, check_against_initial_sequence, check_against_next_sequence, check_against_all_next_sequences
            bool hideFindings = _engine.BoolFromString(parameters.GetParameterResolved("hide_findings", escape: false, "false"));
            bool reportFirstFindingOnly = _engine.BoolFromString(parameters.GetParameterResolved("report_first_finding_only", escape: false, "false"));
            string saveResultTo = parameters.GetParameterResolved("save_result_to", escape: false, "");
            string xpathExcludedVersions = parameters.GetParameterResolved("xpath_excluded_dtd_versions", escape: false, "");  // xpath expression to check if a document should be skipped
            string requiredVersions = parameters.GetParameterResolved("xpath_required_value", escape: false, ""); // xpath expression to check if values match for skipping a search
            bool skipOnXPathError = _engine.BoolFromString(parameters.GetParameterResolved("skip_xpath_errors", escape: false, "false")); // skip sequence on xpath errors when performing a complete validation
            bool hideLoadErrors = _engine.BoolFromString(parameters.GetParameterResolved("hide_load_errors", escape: false, "false"));
            bool circularForCurrentSequenceOnly = _engine.BoolFromString(parameters.GetParameterResolved("circular_for_current_sequence_only", escape: false, "false"));

            if (string.IsNullOrEmpty(options))
            {
                return;
            }

            // The xml_file value may be a backbone key or a file path; the manager turns either
            // into an index file path, and an empty result ends the action silently.
            indexFile = _backboneManager.GetIndexFileFromBackboneKeyOrFile(action, indexFile);

            if (string.IsNullOrEmpty(indexFile))
            {
                return;
            }

            // An unknown or empty custom_relation becomes NotSet, which matches none of the
            // relation branches used later, so the checks still run but add no comparison
            // findings.
            var relation = Enum.TryParse(customRelation, ignoreCase: true, out CustomRelation cr) ? cr : CustomRelation.NotSet;

            // Only the namespace manager result is tested; a null one is reported as an unloadable
            // index file and stops the action before any comparison.
            _engine.GetXmlDocument(indexFile, parseDtd);
            var nsmgrIndex = _engine.GetXmlNameSpaceManager(indexFile, parseDtd);

            if (nsmgrIndex == null)
            {
                _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rpt_cannot_load_file"), true, false, false, indexFile);
                return;
            }

            // Any options string containing check_all_sequences runs only the complete walk and
            // then returns, so other options in the same string are ignored. Only the exact string
            // check_all_sequences2 passes the user's save, reporting, required-value and skip
            // settings together with the version 2 report layout; otherwise those settings are
            // replaced by empty or false defaults.
            if (options.Contains("check_all_sequences"))
            {
                if (options.Equals("check_all_sequences2"))
                {
                    CheckPreviousValuesComplete(action, indexFile, xPath, relation, saveResultTo, reportFirstFindingOnly, hideFindings, parseDtd, requiredVersions, skipOnXPathError, circularForCurrentSequenceOnly, useVersion2: true);
                }
                else
                {
                    CheckPreviousValuesComplete(action, indexFile, xPath, relation, string.Empty, false, false, parseDtd, string.Empty, false, circularForCurrentSequenceOnly);
                }

                return;
            }

            // The remaining options are independent substring tests, so a multi-select string can
            // run several of these comparisons in one call, each reporting on its own.
            if (options.Contains("check_against_previous_sequence"))
            {
                // The exclusion XPath is passed to both the previous and the initial checks and is
                // evaluated only on the earlier file.
                CheckPreviousValue(action, indexFile, xPath, relation, checkAgainstInitialSequence: false, excludedVersions: xpathExcludedVersions, hideLoadErrors, parseDtd);
            }
            if (options.Contains("check_against_initial_sequence"))
            {
                CheckPreviousValue(action, indexFile, xPath, relation, checkAgainstInitialSequence: true, excludedVersions: xpathExcludedVersions, hideLoadErrors, parseDtd);
            }
            if (options.Contains("check_against_next_sequence"))
            {
                // Next-sequence checks take no exclusion XPath and no load-error setting.
                CheckNextValues(action, indexFile, xPath, relation, checkAgainstAllNextSequences: false, parseDtd);
            }
            if (options.Contains("check_against_all_next_sequences"))
            {
                CheckNextValues(action, indexFile, xPath, relation, checkAgainstAllNextSequences: true, parseDtd);
            }
        }

        /// <summary>
        /// Walks every sequence number from the current one down to the initial one and reads the
        /// XPath value from each sequence that has its own .xml index file. Each value is stored in
        /// a history dictionary in that newest-first order. The history can be saved to a variable
        /// as text, and is then either compared entry by entry against the first, newest value
        /// using the chosen relation, or searched for circular references.
        /// </summary>
        private void CheckPreviousValuesComplete(IWorkflowAction action, string indexFile, string xPath, CustomRelation relation, string saveResultTo, bool reportFirstFindingOnly, bool hideFindings, bool parseDtd, string requiredVersions, bool skipOnXPathError, bool currentSequenceOnly, bool useVersion2 = false)
        {
            var currentSequence = _engine.GetVariable<string>("r_app_sequence");
            var initialSequence = _engine.GetVariable<string>("r_app_sequence_initial");

            if (currentSequence.Equals(initialSequence)) // if it's the initial sequence, there is no need to look further
            {
                return;
            }

            // Keys are four-digit sequence numbers for CircularReference, because
            // FindCircularRelationships follows values back to keys; every other relation uses
            // index file paths as keys.
            var xpathValueHistory = new Dictionary<string, string>();

            // Non-numeric sequence values fall back to 0. For current 0005 and initial 0002 the
            // loop visits 5, 4, 3 and 2; if the current value fails to parse while the initial one
            // is above 0, the loop never runs and the history stays empty.
            int initialSequenceAsNumeric = int.TryParse(initialSequence, out int ivar) ? ivar : 0;
            int seqNumAsNumeric = int.TryParse(currentSequence, out int svar) ? svar : 0;

            for (int i = seqNumAsNumeric; i >= initialSequenceAsNumeric; i--)
            {
                // Progress counts up as i falls: with current sequence 5, i = 5 shows 0 of 5 and i
                // = 0 shows 5 of 5. The format {i:0000} pads the number, so 7 becomes 0007, the
                // same form passed to GetSpecifiedIndexFile and used as a history key.
                _engine.SetProgressText(action, new Progress() { Message = $"{i:0000}", Current = seqNumAsNumeric - i, Total = seqNumAsNumeric });

                var otherIndexFile = _backboneManager.GetSpecifiedIndexFile($"{i:0000}", indexFile);   // getting index file from previous sequence

                if (otherIndexFile.Length == 0 || !otherIndexFile.EndsWith(".xml", StringComparison.OrdinalIgnoreCase)) // index file does not exist or is a .lnk file (file that can be shared by one or more sequence, meaning doucment was not updated in this sequence), try previous sequence
                {
                    continue;
                }

                try
                {
                    // Any exception in this block is caught below and only logged, so that
                    // sequence is left out of the history. This includes load failures and a
                    // repeated key passed to Add.
                    var xDocIndex = _engine.GetXmlDocument(otherIndexFile, parseDtd);
                    var nsmgrIndex = _engine.GetXmlNameSpaceManager(otherIndexFile, parseDtd);
                    var elementValue = "";

                    try
                    {
                        // When xpath_required_value is set, a sequence whose index file lacks a
                        // matching node is skipped and gets no history entry.
                        if (!string.IsNullOrEmpty(requiredVersions) && xDocIndex.SelectSingleNode(requiredVersions, nsmgrIndex) == null)
                        {
                            continue;
                        }

                        // A missing node makes SelectSingleNode return null, so reading InnerText
                        // throws and lands in the catch below, as does an invalid XPath
                        // expression.
                        elementValue = xDocIndex.SelectSingleNode(xPath, nsmgrIndex).InnerText;
                    }
                    catch
                    {
                        // With skip_xpath_errors the sequence is dropped. Without it, the sequence
                        // is still recorded with an empty value, which later compares as different
                        // from, and lower than, any non-empty value.
                        if (skipOnXPathError)
                        {
                            continue;
                        }
                    }

                    if (relation.Equals(CustomRelation.CircularReference))
                    {
                        xpathValueHistory.Add($"{i:0000}", elementValue);
                    }
                    else
                    {
                        xpathValueHistory.Add(otherIndexFile, elementValue);
                    }
                }
                catch (Exception e)
                {
                    // Only a log entry is written; no finding is added for this sequence.
                    _logger.LogError(e, "(CheckPreviousValuesComplete) Error loading file {0}", otherIndexFile);
                }
                
            }

            // When no sequence could be read, nothing is saved and nothing is reported.
            if (xpathValueHistory.Count == 0)
            {
                return;
            }

            // The history is written as key:value pairs joined by |, newest first, with each key
            // passed through RemoveAppPathFromPath, giving text of the form
            // key1:value1|key2:value2.
            if (!string.IsNullOrEmpty(saveResultTo))
            {
                var historyAsString = "";

                foreach (var (seqOrFile, value) in xpathValueHistory)
                {
                    historyAsString += $"{_engine.RemoveAppPathFromPath(seqOrFile, true)}:{value}|";
                }

                // Every pair ends with |, so the final one is cut off; the string cannot be empty
                // here because the history holds at least one entry.
                if (historyAsString.EndsWith('|'))
                {
                    historyAsString = historyAsString[..^1];
                }

                _engine.SetVariable(saveResultTo, historyAsString);
            }

            if (!hideFindings)
            {
                // The first entry is the newest sequence read and serves as the reference value.
                // lastFile also takes this first key and is what the report shows as the reference
                // location.
                var (firstFile, firstValue) = xpathValueHistory.First();
                var (lastFile, lastValue) = xpathValueHistory.First();

                // Each older entry is compared with the reference, and the first entry is skipped
                // by its key. Only the branch for the chosen relation can match. After a report,
                // the loop either moves on or, with report_first_finding_only, stops at the first
                // finding.
                foreach (var (file, value) in xpathValueHistory)
                {
                    if (xpathValueHistory.First().Key.Equals(file))
                    {
                        continue;
                    }

                    // NotEqualTo uses ordinal, case-sensitive equality, so Abc and abc count as
                    // different; the case-insensitive branch below treats them as equal.
                    if (!firstValue.Equals(value)
                        && relation.Equals(CustomRelation.NotEqualTo)
                       )
                    {
                        _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_txt_rpt_xmlanalysis_differences_found"), false, false, false, _engine.Localization.AddWrapper("i18n_txt_rpt_xmlanalysis_history_differs", firstValue, value, _engine.RemoveAppPathFromPath(file, false)));

                        if (!reportFirstFindingOnly)
                        {
                            continue;
                        }

                        break;
                    }

                    if (!firstValue.Equals(value, StringComparison.OrdinalIgnoreCase)
                        && relation.Equals(CustomRelation.NotEqualToCaseInsensitive)
                       )
                    {
                        _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_txt_rpt_xmlanalysis_differences_found"), false, false, false, _engine.Localization.AddWrapper("i18n_txt_rpt_xmlanalysis_history_differs", firstValue, value, _engine.RemoveAppPathFromPath(file, false)));

                        if (!reportFirstFindingOnly)
                        {
                            continue;
                        }
                        break;
                    }

                    if (firstValue.Equals(value)
                        && relation.Equals(CustomRelation.IdenticalTo)
                       )
                    {
                        _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_txt_rpt_issues_found"), false, false, false, _engine.Localization.AddWrapper("i18n_txt_rpt_xmlanalysis_history_identical", firstValue, _engine.RemoveAppPathFromPath(file, false)));

                        if (!reportFirstFindingOnly)
                        {
                            continue;
                        }

                        break;
                    }

                    // Comparisons are ordinal on the text, not numeric. Lower reports when the
                    // newest value sorts before an older one, so newest 10 against older 9 counts
                    // as Lower, because the character 1 sorts before 9.
                    if (string.Compare(firstValue, value, StringComparison.Ordinal) < 0
                        && relation.Equals(CustomRelation.Lower)
                       )
                    {
                        ReportValueHistoryWithVersionRespect(action, useVersion2, lastFile, firstValue, file, value);

                        if (!reportFirstFindingOnly)
                        {
                            continue;
                        }
                        break;
                    }

                    // Greater reports when the newest value sorts after an older one;
                    // GreaterOrEquals and LowerOrEquals below also report equal values.
                    if (string.Compare(firstValue, value, StringComparison.Ordinal) > 0
                        && relation.Equals(CustomRelation.Greater)
                       )
                    {
                        ReportValueHistoryWithVersionRespect(action, useVersion2, lastFile, firstValue, file, value);

                        if (!reportFirstFindingOnly)
                        {
                            continue;
                        }

                        break;
                    }

                    if (string.Compare(firstValue, value, StringComparison.Ordinal) >= 0
                        && relation.Equals(CustomRelation.GreaterOrEquals)
                       )
                    {
                        ReportValueHistoryWithVersionRespect(action, useVersion2, lastFile, firstValue, file, value);

                        if (!reportFirstFindingOnly)
                        {
                            continue;
                        }

                        break;
                    }

                    if (string.Compare(firstValue, value, StringComparison.Ordinal) <= 0
                        && relation.Equals(CustomRelation.LowerOrEquals)
                       )
                    {
                        ReportValueHistoryWithVersionRespect(action, useVersion2, lastFile, firstValue, file, value);

                        if (reportFirstFindingOnly)
                        {
                            break;
                        }
                        
                    }
                }

                // CircularReference matches none of the branches above, so it is handled only
                // here, and only when findings are not hidden. On a hit, every history entry is
                // then listed from oldest to newest as key ==> value, with (-) for an empty value.
                if (relation.Equals(CustomRelation.CircularReference) && FindCircularRelationships(xpathValueHistory, currentSequence, currentSequenceOnly))
                {
                    _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_txt_rpt_issues_found"), false, false, false, _engine.Localization.AddWrapper("i18n_txt_rpt_xmlanalysis_circular_refs"));

                    foreach (var reversedKey in xpathValueHistory.Keys.Reverse()) // show a final summary of the cross-relation
                    {
                        _engine.Reporting.AddInfo(action, null, null, _engine.Localization.AddWrapper("i18n_txt_rpt_xmlanalysis_relationships"), true, false, false, reversedKey + " ==> " + (string.IsNullOrEmpty(xpathValueHistory[reversedKey]) ? "(-)" : xpathValueHistory[reversedKey]));
                    }
                }
            }
        }

        // CircularReference parameter of CheckValueHistoryAction will check for sequences where the xpath value restarted from a lower string or number vs the starting sequence
        // during complete or partial checks
        private static bool FindCircularRelationships(Dictionary<string, string> xpathValueHistory, string currentSequence, bool currentSequenceOnly)
        {
            // When the search is restricted to the current sequence, an empty current sequence can
            // match no key, so it ends at once.
            if (currentSequenceOnly && string.IsNullOrEmpty(currentSequence))
            {
                return false;
            }

            // Start keys are tried from the oldest sequence to the newest, or only the current
            // sequence's key when currentSequenceOnly is set. From each start, the walk treats an
            // entry's value as the key of another entry and follows that chain.
            foreach (var key in xpathValueHistory.Keys.Reverse())
            {
                if (currentSequenceOnly && !key.Equals(currentSequence))
                {
                    continue;
                }

                // Trace for 0003 → 0002 and 0002 → 0003: starting at 0002, value 0003 leads to
                // 0003, whose value 0002 sorts lower, so the walk goes on. Value 0002 then leads
                // back to 0002, whose value 0003 is not lower, so true is returned.
                var nextKey = key;
                var currentValue = "";

                do
                {
                    if (!xpathValueHistory.ContainsKey(nextKey))
                    {
                        break;
                    }

                    currentValue = xpathValueHistory[nextKey];
                    nextKey = currentValue;

                    // A chain counts as circular when the entry it reaches holds a value that does
                    // not sort below the value that led there, which includes an entry pointing to
                    // itself. Otherwise each step moves to a strictly lower value, so no key
                    // repeats and the walk must end, either at a missing key or at an empty value.
                    if (xpathValueHistory.ContainsKey(nextKey) && string.Compare(xpathValueHistory[nextKey], currentValue, StringComparison.Ordinal) >= 0)
                    {
                        return true;
                    }

                } while (!xpathValueHistory.ContainsKey(nextKey) || !string.IsNullOrEmpty(xpathValueHistory[nextKey]));

            }

            // No starting key led to a chain that stops descending.
            return false;
        }

        /// <summary>
        /// Compares the current index file's XPath value with one earlier sequence: the initial
        /// sequence when checkAgainstInitialSequence is set, otherwise the one GetPreviousIndexFile
        /// finds. A missing or unloadable earlier file is reported unless hide_load_errors is set,
        /// and either case ends the check.
        /// </summary>
        private void CheckPreviousValue(IWorkflowAction action, string indexFile, string xPath, CustomRelation relation, bool checkAgainstInitialSequence, string excludedVersions, bool hideLoadErrors, bool parseDtd = true)
        {
            // define variables/objects
            XmlDocument xDocIndexOther;
            XmlNamespaceManager nsmgrOther;

            // gather information from running action and the given parameters
            var currentSequence = _engine.GetVariable<string>("r_app_sequence");
            var initialSequence = _engine.GetVariable<string>("r_app_sequence_initial");

            // Sequence 0000 is also treated as having nothing earlier to compare with.
            if (currentSequence.Equals(initialSequence) || currentSequence.Equals("0000")) // if it's the initial sequence, there is no need to look further
            {
                return;
            }

            // if so desired, get the initial sequence file first, otherwise, the closest one will do

            var seqNum = initialSequence;

            // seqNum stays the initial sequence in initial mode; in previous mode it is replaced
            // by the sequence read from the found file path, which decides the report subject
            // below.
            var otherIndexFile = "";

            if (checkAgainstInitialSequence)
            {
                otherIndexFile = _backboneManager.GetSpecifiedIndexFile(initialSequence, indexFile);// getting index file from initial sequence
                if (otherIndexFile.Length == 0)
                {
                    if (!hideLoadErrors)
                    {
                        _engine.Reporting.AddFinding(action, null, null, _engine.RemoveAppPathFromPath(indexFile, false), false, false, false, _engine.Localization.AddWrapper("i18n_rpt_cannot_load_initial_sequence_index_file", initialSequence));
                    }

                    return;
                }
            }
            else
            {
                otherIndexFile = WorkflowExtensionEctdXMLAnalysis.GetPreviousIndexFile(_engine, _backboneManager, indexFile);  // getting index file from last sequence
                if (otherIndexFile.Length == 0)
                {
                    if (!hideLoadErrors)
                    {
                        _engine.Reporting.AddFinding(action, null, null, _engine.RemoveAppPathFromPath(indexFile, false), false, false, false, _engine.Localization.AddWrapper("i18n_rpt_cannot_load_previous_sequence"));
                    }

                    return;
                }
                
                // get the seqNum from the file being used
                seqNum = IO.GetSequenceFromFilePath(_engine, otherIndexFile);
            }
            
            try
            {
                // An exception while loading the earlier file or evaluating the exclusion XPath is
                // reported as a cannot-load finding unless hidden, and the check stops.
                xDocIndexOther = _engine.GetXmlDocument(otherIndexFile, parseDtd);
                nsmgrOther = _engine.GetXmlNameSpaceManager(otherIndexFile, parseDtd);

                if (!string.IsNullOrEmpty(excludedVersions) && xDocIndexOther.SelectSingleNode(excludedVersions, nsmgrOther) != null) // previous sequence is to be skipped based on its xml:base version (xpath selection exists)
                {
                    return;
                }

            }
            catch
            {
                if (!hideLoadErrors)
                {
                    _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rpt_cannot_load_file"), false, false, false, otherIndexFile);
                }

                return;
            }

            var xDocIndex = _engine.GetXmlDocument(indexFile, parseDtd);
            var nsmgrIndex = _engine.GetXmlNameSpaceManager(indexFile, parseDtd);

            // When the previous sequence found is itself the initial one, the subject names the
            // initial sequence rather than the previous one.
            var subjectText = !seqNum.Equals(initialSequence) ? _engine.Localization.Get("i18n_txt_rpt_xmlanalysis_comparing_previous") : string.Format(_engine.Localization.Get("i18n_txt_rpt_xmlanalysis_comparing_initial"), initialSequence);

            CompareElementValues(action, xDocIndexOther, nsmgrOther, xDocIndex, nsmgrIndex, xPath, relation, subjectText);

        }

        /// <summary>
        /// Reads the XPath text from the other sequence and then from the current file. When the
        /// chosen relation holds for the current value against the other, it adds a finding showing
        /// [other] / [current]. If either read fails, including on a missing node, it adds a
        /// finding for the failed side, logs the exception and ends the comparison. checkPrevious
        /// only picks the previous or next wording for a failure on the other side.
        /// </summary>
        private void CompareElementValues(IWorkflowAction action, XmlDocument xDocIndexOther, XmlNamespaceManager nsmgrOther, XmlDocument xDocIndex, XmlNamespaceManager nsmgrIndex, string xPath, CustomRelation relation, string subjectText, bool checkPrevious = true)
        {
            // attempt to get X-path values or gracefully exit if the node doesn't exist
            string otherSequenceXpathElementValue;
            try
            {
                otherSequenceXpathElementValue = xDocIndexOther.SelectSingleNode(xPath, nsmgrOther).InnerText;
            }
            catch (Exception e)
            {
                _engine.Reporting.AddFinding(action, null, null, subjectText, true, false, false, checkPrevious ? _engine.Localization.AddWrapper("i18n_txt_rpt_xmlanalysis_cannot_retrieve_xpath_prev") : _engine.Localization.AddWrapper("i18n_txt_rpt_xmlanalysis_cannot_retrieve_xpath_next") + " : " + xPath);
                _logger.LogError(e, "Could not retrieve value from index file for comparison: {0}", xPath);
                return;
            }

            string indexFileXpathElementValue;
            try
            {
                indexFileXpathElementValue = xDocIndex.SelectSingleNode(xPath, nsmgrIndex).InnerText;
            }
            catch (Exception e)
            {
                _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_txt_rpt_xmlanalysis_cannot_retrieve_xpath_curr"), true, false, false, xPath);
                _logger.LogError(e, "Could not retrieve value from current index file for comparison: {0}", xPath);
                return;
            }

            // Equality here is ordinal and case-sensitive. Lower and Greater below test the
            // current value against the other one, so current 0002 against other 0003 counts as
            // Lower. Only IdenticalTo, NotEqualTo, Lower, LowerOrEquals, Greater and
            // GreaterOrEquals can add a finding here; any other relation adds none.
            if ((indexFileXpathElementValue.Equals(otherSequenceXpathElementValue) && relation.Equals(CustomRelation.IdenticalTo)) ||
                (!indexFileXpathElementValue.Equals(otherSequenceXpathElementValue) && relation.Equals(CustomRelation.NotEqualTo)))
            {
                _engine.Reporting.AddFinding(action, null, null, subjectText, false, false, false, "[" + otherSequenceXpathElementValue + "] / [" + indexFileXpathElementValue + "]");
            }
            if (relation.Equals(CustomRelation.Lower) && String.CompareOrdinal(indexFileXpathElementValue, otherSequenceXpathElementValue) < 0)
            {
                _engine.Reporting.AddFinding(action, null, null, subjectText, false, false, false, "[" + otherSequenceXpathElementValue + "] / [" + indexFileXpathElementValue + "]");
            }
            if (relation.Equals(CustomRelation.LowerOrEquals) && String.CompareOrdinal(indexFileXpathElementValue, otherSequenceXpathElementValue) <= 0)
            {
                _engine.Reporting.AddFinding(action, null, null, subjectText, false, false, false, "[" + otherSequenceXpathElementValue + "] / [" + indexFileXpathElementValue + "]");
            }
            if (relation.Equals(CustomRelation.Greater) && String.CompareOrdinal(indexFileXpathElementValue, otherSequenceXpathElementValue) > 0)
            {
                _engine.Reporting.AddFinding(action, null, null, subjectText, false, false, false, "[" + otherSequenceXpathElementValue + "] / [" + indexFileXpathElementValue + "]");
            }
            if (relation.Equals(CustomRelation.GreaterOrEquals) && String.CompareOrdinal(indexFileXpathElementValue, otherSequenceXpathElementValue) >= 0)
            {
                _engine.Reporting.AddFinding(action, null, null, subjectText, false, false, false, "[" + otherSequenceXpathElementValue + "] / [" + indexFileXpathElementValue + "]");
            }
        }

        /// <summary>
        /// Compares the current index file's value with later sequences: those whose folder key
        /// sorts after the current sequence, taken in the order the sequence dictionary yields
        /// them. In single mode it stops after the first such sequence, whether that one was
        /// compared, missing or unloadable. With checkAgainstAllNextSequences it moves past
        /// failures and compares every later sequence.
        /// </summary>
        private void CheckNextValues(IWorkflowAction action, string indexFile, string xPath, CustomRelation relation, bool checkAgainstAllNextSequences, bool parseDtd)
        {
            // define variables/objects
            var appPath = _engine.GetVariable<string>("r_app_path");
            var currentSequence = _engine.GetVariable<string>("r_app_sequence");
            var seqDict = _backboneManager.GetListOfAllSequenceFolders(appPath);

            var xDocIndex = _engine.GetXmlDocument(indexFile, parseDtd);
            var nsmgrIndex = _engine.GetXmlNameSpaceManager(indexFile, parseDtd);

            // Ordinal key comparison matches numeric order only for keys of equal width: with
            // four-digit keys 0010 sorts after 0009, but 10 would sort before 9.
            foreach (var (key, _) in seqDict.Where(p => string.Compare(p.Key, currentSequence, StringComparison.Ordinal) > 0))
            {
                var otherIndexFile = _backboneManager.GetSpecifiedIndexFile(key, indexFile);   // getting index file from previous/next sequence
                if (otherIndexFile.Length == 0)
                {
                    _logger.LogError("Error loading index file for next sequence in CheckNextValues, starting from {1} ", indexFile);
                    if (checkAgainstAllNextSequences)
                    {
                        continue;
                    }

                    return;
                }

                XmlDocument xDocIndexOther;
                XmlNamespaceManager nsmgrOther;
                try
                {
                    xDocIndexOther = _engine.GetXmlDocument(otherIndexFile, parseDtd);
                    nsmgrOther = _engine.GetXmlNameSpaceManager(otherIndexFile, parseDtd);
                }
                catch
                {
                    _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rpt_cannot_load_file"), false, false, false, otherIndexFile);
                    if (!checkAgainstAllNextSequences)
                    {
                        return;
                    }
                    continue;
                }

                // The subject names the later sequence key, and passing false selects the
                // next-sequence wording if reading that file's value fails.
                var subjectText = _engine.Localization.AddWrapper("i18n_txt_rpt_xmlanalysis_comparing_next", key);

                CompareElementValues(action, xDocIndexOther, nsmgrOther, xDocIndex, nsmgrIndex, xPath, relation, subjectText, false);

                if (!checkAgainstAllNextSequences)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Reports one relation hit from the complete walk. Version 2 adds an info line with the
        /// reference key and value, followed by a finding with the compared key and value, both
        /// passed to RemoveAppPathFromPath with true. Version 1 adds a single finding holding the
        /// reference value and the compared key:value, with false passed instead.
        /// </summary>
        private void ReportValueHistoryWithVersionRespect(IWorkflowAction action, bool useVersion2, string currentKey, string currentValue, string file, string value)
        {
            if (useVersion2)
            {
                _engine.Reporting.AddInfo(action, null, null, _engine.Localization.AddWrapper("i18n_txt_rpt_issues_found"), false, false, false, _engine.RemoveAppPathFromPath(currentKey, true) + ":" + currentValue);
                _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_txt_rpt_issues_found"), false, false, false, _engine.RemoveAppPathFromPath(file, true) + ":" + value);
            }
            else
            {
                _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_txt_rpt_issues_found"), false, false, false, currentValue, _engine.RemoveAppPathFromPath(file, false) + ":" + value);
            }
        }

    }
}
