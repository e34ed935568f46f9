using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System.Text.RegularExpressions;
using System.Xml;

namespace Zalvavia.Workflow.Extension.eCTD.XMLAnalysis;

/// <summary>
/// Workflow action that finds XML index files across sequence folders and reports them as current,
/// previous or next sequence. It can also flag version transitions that go backwards.
/// </summary>
public class IdentifySubmissionVersionAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly IBackboneManager _backboneManager;
    private readonly ILogger<IdentifySubmissionVersionAction> _logger;

    public IEnumerable<string> Parameters { get; } =
        new HashSet<string>([
            "backbones", "include_history", "show_checksums", "check_transition_for", "include_future", "include_not_allowed_versions", "reparse_files",
            "report_history", "ignore_list_by_xml_element", "ignore_list_by_location", "file_extensions_to_check_for", "save_results_to_var",
            "parse_dtd"
        ]);

    public IdentifySubmissionVersionAction(IWorkflowEngine engine, ILogger<IdentifySubmissionVersionAction> logger, IBackboneManager backboneManager)
    {
        _engine = engine;
        _logger = logger;
        _backboneManager = backboneManager;
    }

    public string Id => ActionIds.IdentifySubmissionVersion.ToString();
    public string Category => "eCTD";
    public string Subject => "XML Analysis";
    public string Name => "Identify Submission Type";
    public string LicenseKey => "eCTD";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var backbones = parameters.GetParameterResolved("backbones");

        string[] saBackbones = backbones.Split(',');
        bool includeHistory = _engine.BoolFromString(parameters.GetParameterResolved("include_history", false, "false"));
        bool reportHistory = _engine.BoolFromString(parameters.GetParameterResolved("report_history", false, "false"));
        bool includeFuture = _engine.BoolFromString(parameters.GetParameterResolved("include_future", false, "false"));
        bool showChecksums = _engine.BoolFromString(parameters.GetParameterResolved("show_checksums", false, "false"));
        string? transitionCheck = parameters.GetParameterResolved("check_transition_for", false);
        string[]? saTransitionCheck = transitionCheck.Split(',');
        bool includeNotAllowedVersions = _engine.BoolFromString(parameters.GetParameterResolved("include_not_allowed_versions", false, "false"));
        var parseDtd = parameters.GetParameterResolved("parse_dtd", false, "true");
        if (string.IsNullOrEmpty(parseDtd))
            parseDtd = "true";
        bool? parseDtdValue = _engine.BoolFromString(parseDtd);
        bool reParse = _engine.BoolFromString(parameters.GetParameterResolved("reparse_files", false, "false"));
        string? xmlNodeIgnoreList = parameters.GetParameterResolved("ignore_list_by_xml_element", false, "");
        string? locationIgnoreList = parameters.GetParameterResolved("ignore_list_by_location", false, "");
        string? fileExtensionsToCheck = parameters.GetParameterResolved("file_extensions_to_check_for", false, "");
        string? responseVariable = parameters.GetParameterResolved("save_results_to_var", false, "");

        //  Get/Initialize Variables
        var backbonesFound = _engine.GetVariable<List<IdentifiedBackbone>>("r_backbones_found", null);
        // This reads the same variable as backbonesFound. It keeps the list from the previous run
        // so its entries can be merged back in after a re-parse.
        var addBackbonesFound = _engine.GetVariable<List<IdentifiedBackbone>>("r_backbones_found", null);
        string backbonesFoundCurrentSequenceList = _engine.GetVariable<string>("r_backbones_found_current_sequence", "");
        string backbonesFoundPreviousSequencesList = _engine.GetVariable<string>("r_backbones_found_previous_sequences", "");
        string backbonesFoundNextSequencesList = _engine.GetVariable<string>("r_backbones_found_next_sequences", "");

        var backbonesDefined = _engine.Profile.GetBackboneDefinitions();

        // Initial run, or re-parse requested
        if (backbonesFound is null || reParse)
        {
            // Replacing Backbones Found as Previously ran and potentially ran with different parameters
            backbonesFound = [];
            try
            {
                // History folders are searched whenever a transition check is requested, because
                // the check compares against earlier sequences.
                FindBackbones(action, includeHistory || !string.IsNullOrEmpty(transitionCheck), includeFuture, backbonesDefined, parseDtdValue.Value,
                    xmlNodeIgnoreList, locationIgnoreList, fileExtensionsToCheck, ref backbonesFound);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error finding backbones");
                _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rule_error_processing"), true, false, false, [ex.Message]);
            }

            // Sort found items by sequence
            if (backbonesFound.Count != 0)
            {
                // The list is ordered by sequence and then by file name, both ignoring case. The
                // current sequence is stored as an empty string, so it sorts first.
                backbonesFound.Sort(CompareIdentifiedBackbone);
            }

            if (addBackbonesFound is not null)
            {
                // An entry of the earlier run is the same as a new one when id and file match.
                // Entries from the earlier run that are not in the new scan are kept and added at
                // the end, after the sorted ones.
                foreach (var ib in addBackbonesFound.Where(ib => !backbonesFound.Any(b => b.Id == ib.Id && b.FileName == ib.FileName)))
                {
                    backbonesFound.Add(ib);
                }
            }

            _engine.SetVariable("r_backbones_found", backbonesFound);
        }

        // Handle found items in the current sequence and reporting of previous
        if (backbonesFound.Count == 0)
        {
            _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rpt_no_backbones_found"), false,
                false, false, [_engine.Localization.AddWrapper("i18n_rpt_no_acceptable_backbones_found")]);
        }
        else
        {
            List<string> files = [];
            foreach (var foundBackbone in backbonesFound)
            {
                //  Filter only backbones we care about.
                bool processBackbone = false;
                // An empty backbones parameter means every found backbone is processed. Otherwise
                // an id matches when it starts with any comma-separated entry, ignoring case.
                if (string.IsNullOrEmpty(backbones))
                {
                    processBackbone = true;
                }
                else
                {
                    if (saBackbones.Any(t => foundBackbone.Id.StartsWith(t, StringComparison.OrdinalIgnoreCase)))
                    {
                        processBackbone = true;
                    }
                }
                if (processBackbone)
                {
                    var fileHash = "";
                    if (showChecksums)
                    {
                        fileHash = " - " + Cryptography.HashAlgorithms.MD5.ComputeHashString(foundBackbone.FileName);
                    }

                    // An empty Sequence marks the current sequence, because FindBackbones blanks
                    // the sequence that equals r_app_sequence.
                    if (foundBackbone.Sequence.Equals(string.Empty)) // Current Sequence
                    {
                        if (backbonesDefined[foundBackbone.Id].IsAllowed)
                        {
                            _engine.Reporting.AddInfo(action, null, null, _engine.Localization.AddWrapper("i18n_txt_rpt_identified_xml_files_in_sequence") +
                                _engine.GetVariable<string>("r_app_sequence"), false, false, false,
                                [_engine.Localization.AddWrapper(backbonesDefined[foundBackbone.Id].Description) + " - " + foundBackbone.FileName + fileHash]);

                            backbonesFoundCurrentSequenceList += backbonesDefined[foundBackbone.Id].Id + ",";
                            files.Add(foundBackbone.FileName);
                        }
                        else
                        {
                            _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_txt_rpt_identified_xml_files_in_sequence_inappropriate") +
                                _engine.GetVariable<string>("r_app_sequence"), false, false, false, [_engine.Localization.AddWrapper(backbonesDefined[foundBackbone.Id].Description) + " - " + foundBackbone.FileName]);

                            // include not allowed if configured to do so.
                            if (includeNotAllowedVersions)
                                backbonesFoundCurrentSequenceList += backbonesDefined[foundBackbone.Id].Id + ",";
                            // Files of versions that are not allowed are still returned in the
                            // results variable, even when they are left out of the
                            // current-sequence list.
                            files.Add(foundBackbone.FileName);
                        }
                    }
                    else
                        // compare string based on alphabetical properties
                        if (string.CompareOrdinal(foundBackbone.Sequence, _engine.GetVariable<string>("r_app_sequence")) < 0) // Previous sequences
                    {
                        // Each entry is stored as "sequence#id,", for example "0002#us-regional,".
                        // The transition check splits on '#'.
                        backbonesFoundPreviousSequencesList += foundBackbone.Sequence + "#" + backbonesDefined[foundBackbone.Id].Id + ",";

                        if (includeHistory && reportHistory)
                        {
                            _engine.Reporting.AddInfo(action, null, null, foundBackbone.Sequence, true, false, false,
                                [_engine.Localization.AddWrapper(backbonesDefined[foundBackbone.Id].Description) + " - " + foundBackbone.FileName + fileHash]);
                        }
                    }
                    else if (String.Compare(foundBackbone.Sequence, _engine.GetVariable<string>("r_app_sequence"), StringComparison.Ordinal) > 0) // Newer Sequences
                    {
                        backbonesFoundNextSequencesList += foundBackbone.Sequence + "#" + backbonesDefined[foundBackbone.Id].Id + ",";

                        if ((includeHistory || includeFuture) && reportHistory)
                        {
                            _engine.Reporting.AddInfo(action, null, null, foundBackbone.Sequence, true, false, false,
                            [_engine.Localization.AddWrapper(backbonesDefined[foundBackbone.Id].Description) + " - " + foundBackbone.FileName + fileHash]);
                        }
                    }
                }
            }

            // Save for future use
            _engine.SetVariable("r_backbones_found_current_sequence", backbonesFoundCurrentSequenceList);
            _engine.SetVariable("r_backbones_found_previous_sequences", backbonesFoundPreviousSequencesList);
            _engine.SetVariable("r_backbones_found_next_sequences", backbonesFoundNextSequencesList);

            if (!string.IsNullOrEmpty(responseVariable))
            {
                _engine.SetVariable(responseVariable, string.Join('|', files));
            }

            // Check Transitions
            if (!string.IsNullOrEmpty(transitionCheck))
            {
                // The lists end with a trailing comma, so Split gives a final empty entry. For a
                // previous-sequence entry that empty item yields an empty type, which fails
                // StartsWith and is skipped.
                string?[] currentSequenceComputed = backbonesFoundCurrentSequenceList!.Split(',');
                string?[] previousSequenceComputed = backbonesFoundPreviousSequencesList!.Split(',');

                foreach (string? transitionPrefix in saTransitionCheck)
                {
                    foreach (string? currentBackboneId in currentSequenceComputed)
                    {
                        // StartsWith here uses the current culture, unlike the ordinal comparisons
                        // used elsewhere.
                        if (!currentBackboneId!.StartsWith(transitionPrefix))
                        {
                            continue;
                        }
                        foreach (string? previousEntry in previousSequenceComputed)
                        {
                            //check the previous sequence item to be of the same type.
                            var previousSequenceType = previousEntry?[(previousEntry.IndexOf('#') + 1)..];
                            if (previousSequenceType != null && !previousSequenceType.StartsWith(transitionPrefix))
                                continue;
                            // A finding is raised when the current backbone id sorts ordinally
                            // below a previous one of the same prefix, which means the version
                            // went backwards.
                            if (previousSequenceType != null && string.CompareOrdinal(currentBackboneId, previousSequenceType) < 0)
                            {
                                _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_txt_rpt_identified_xml_files_with_transition_error_subject"),
                                    true, false, false, [_engine.Localization.AddWrapper("i18n_txt_rpt_identified_xml_files_with_transition_error",
                                        backbonesDefined[previousSequenceType].Description, previousEntry![..previousEntry.IndexOf('#')])]);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Scans the sequence folders for XML files that match a backbone definition's identifying
    /// XPath and adds them to backbonesFound. A later file of the same id and sequence replaces or
    /// merges with an earlier one only when the definition's index pattern starts with '^'.
    /// </summary>
    private void FindBackbones(IWorkflowAction action, bool includeHistory, bool includeFuture, IReadOnlyDictionary<string, IBackboneDefinition> backbonesDefined, bool parseDtd,
        string? ignoreListByXmlElement, string? ignoreListByLocation, string? fileExtensionsToCheck, ref List<IdentifiedBackbone> backbonesFound)
    {
        // "0000" is the fallback when no application sequence is set. It is used only to filter
        // folders by history or future.
        string currentSequence = _engine.GetVariable("r_app_sequence", "0000");

        SortedDictionary<string, string> sequences;
        // Without history or future only the current sequence folder is scanned. Its key "X" is
        // never used for filtering, because both filters require includeHistory or includeFuture.
        if (includeHistory || includeFuture)
            sequences = _backboneManager.GetListOfAllSequenceFolders(_engine.GetVariable<string>("r_app_path", ""));
        else
            // Search Current Sequence
            sequences = new SortedDictionary<string, string>
            {
                {"X", _engine.GetVariable<string>("r_sequence_path_backslash")}
            };

        // Cycle through and get all sequence folders matching the settings
        foreach ((string sequence, string folder) in sequences)
        {
            // When both history and future are included, every folder is kept.
            if (includeHistory && string.CompareOrdinal(sequence, currentSequence) > 0 && !includeFuture)
                continue;
            if (includeFuture && string.CompareOrdinal(sequence, currentSequence) < 0 && !includeHistory)
                continue;

            var specifiedFileExtensionToMatch = "*.xml";
            // Once the default pattern is assigned it stays assigned, so it is reused for later
            // folders. When custom extensions are given, every file is listed and then filtered by
            // the regex.
            if (string.IsNullOrEmpty(fileExtensionsToCheck))
            {
                fileExtensionsToCheck = @"(?i)\.xml$";
            }
            else
            {
                specifiedFileExtensionToMatch = "*";
            }

            string[] files = IO.EnumerateFiles(folder, specifiedFileExtensionToMatch, SearchOption.AllDirectories, fileExtensionsToCheck, _logger);

            foreach (string file in files)
            {
                try
                {
                    //  Show what we are working on
                    _engine.SetProgressText(action, new Progress { Message = "Processing" + Path.GetFileName(file) });

                    //  Check if the file being looked at is to be ignored due to explicit ignoreList
                    bool ignoreFile = false;
                    if (!string.IsNullOrEmpty(ignoreListByLocation))
                    {
                        foreach (string item in ignoreListByLocation.Split('|'))
                        {
                            // For it to be ignored, the file has to be in a location in the ignore file
                            if (file.Contains(item, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(item))
                            {
                                ignoreFile = true;
                                break;
                            }
                        }
                    }

                    if (ignoreFile)
                    {
                        continue;
                    }

                    // Check to make sure that the file is not larger than our max file size.  This presents the issue of taking a long long time
                    if (!file.EndsWith(".xml", StringComparison.OrdinalIgnoreCase) && new FileInfo(file).Length > 1485760L)
                        continue;

                    XmlDocument doc;
                    try
                    {
                        doc = XmlHelper.LoadXmlFile(file, parseDtd ? DtdProcessing.Parse : DtdProcessing.Ignore, _engine.GetVariable("r_offline_validation", false),
                            Path.Combine(_engine.Config.ConfigPath, "DTD", "UriMappings.xml"));
                    }
                    catch (Exception)
                    {
                        // A file that fails to parse and does not end in .xml is skipped without a
                        // report. A failed .xml file goes on to the outer catch for reporting.
                        if (!file.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
                            continue;
                        throw;
                    }

                    // Build namespace manager, add default ns as d
                    XmlNamespaceManager nsMgr = new (doc.NameTable);
                    XmlHelper.SetNamespaces(nsMgr, doc);

                    // look at all backbone definitions to see if this is one.
                    foreach (var bbd in backbonesDefined.Values)
                    {
                        // Each definition's namespace prefixes are added only when the prefix is
                        // not yet bound, so the first binding of a prefix wins for all later
                        // definitions on this document.
                        foreach (var (key, value) in bbd.NameSpaces)
                        {
                            if (!nsMgr.HasNamespace(key))
                                nsMgr.AddNamespace(key, value);
                        }
                        // If Ident Xpath is empty, no identification can be found.
                        // doc.SelectSingleNode(bbd.IdentXPath, nsMgr) is used instead of .HasChildNodes which in cases will show no children but
                        // in actuality, XmlDocumentType was seen workable with .HasChildNodes and in cases like fda-medguide it was not working
                        if (string.IsNullOrEmpty(bbd.IdentXPath) || doc.SelectSingleNode(bbd.IdentXPath, nsMgr) == null)
                            continue;

                        // found a valid backbone - now determine its sequence
                        string sequenceFromPath = IO.GetSequenceFromFilePath(_engine, file);

                        // The current sequence is stored as an empty string, which the reporting
                        // code and the sort both depend on.
                        if (sequenceFromPath.Equals(_engine.GetVariable<string>("r_app_sequence"), StringComparison.OrdinalIgnoreCase))
                            sequenceFromPath = "";

                        // check if this is required to match an index file format
                        // If not matching assume it should be checked anyway to ensure it doesn't need to be resolved
                        bool shouldBackboneMatchIndexFileFormat = true;
                        // If not matching do not use the index file format to strictly make sure it does not need to be pointed at directly
                        var indexFileFormatToMatch = _engine.ResolveVariables(bbd.IndexFiles);
                        // Only patterns that start with '^' are treated as strict index-file
                        // patterns. Any other pattern never excludes a file.
                        if (indexFileFormatToMatch.StartsWith('^') && !Regex.IsMatch(file, indexFileFormatToMatch))
                        {
                            shouldBackboneMatchIndexFileFormat = false;
                        }

                        var foundBackbone = new IdentifiedBackbone(bbd.Id.ToLower(), file, sequenceFromPath);

                        // check if exists
                        var matchFound = false;
                        // Cannot Check for formats if indexFileFormatToMatch is not strict(starts with ^). Meaning a match should be guaranteed (not just found)
                        if (indexFileFormatToMatch.StartsWith('^'))
                        {
                            // ToList takes a copy, but the loop only changes FileName and does not
                            // add, so the copy is not needed to avoid an error.
                            foreach (var ib in backbonesFound.ToList())
                            {
                                // If Found in list of backbones and matches the found backbone type and sequence provided already, just update the filename if backbone is supposed to match
                                // the index file location.
                                if (shouldBackboneMatchIndexFileFormat && ib.Id.Equals(foundBackbone.Id) && ib.Sequence.Equals(foundBackbone.Sequence))
                                {
                                    // Update the file name
                                    ib.FileName = foundBackbone.FileName;
                                    matchFound = true;
                                    break;
                                }
                                else if (!shouldBackboneMatchIndexFileFormat && ib.Id.Equals(foundBackbone.Id) && ib.Sequence.Equals(foundBackbone.Sequence))
                                {
                                    // If the found backbone just needed to be found, do not modify the FileName as we already have one
                                    matchFound = true;
                                    break;
                                }
                            }
                        }

                        if (!matchFound)
                            backbonesFound.Add(foundBackbone);
                    }
                }
                catch (Exception ex)
                {
                    // Could not read the contents of the file.
                    _logger.LogError(ex, "Could not load Xml file {0}", file);
                    // On a load failure the file is reloaded without DTD processing, to check
                    // whether the DTD was the cause and whether the root element is on the ignore
                    // list.
                    bool reportError = true;

                    // Check if there is a DTD Issue
                    try
                    {
                        XmlDocument doc = XmlHelper.LoadXmlFile(file, DtdProcessing.Ignore, _engine.GetVariable("r_offline_validation", false),
                            Path.Combine(_engine.Config.ConfigPath, "DTD", "UriMappings.xml"));

                        // A missing dtd-version attribute is treated as not matching, so the
                        // ignore list below is still checked.
                        if (doc.DocumentElement!.Attributes["dtd-version"]?.Value.StartsWith("3.") == true && doc.DocumentElement.LocalName.Contains("fda-regional"))
                        {
                            _engine.Reporting.AddInfo(action, null, null, _engine.Localization.AddWrapper("i18n_rpt_cannot_load_file") + " " + file, false, false, false,
                                [_engine.Localization.AddWrapper("i18n_txt_rpt_please_check_internet")]);
                        }

                        // Check the List of Element items to not report, if any.
                        if (!string.IsNullOrEmpty(ignoreListByXmlElement))
                        {
                            foreach (string ignoredElement in ignoreListByXmlElement.Split(','))
                            {
                                // The element ignore list is split on commas, while the location
                                // list is split on '|'.
                                if (!string.IsNullOrEmpty(ignoredElement) && doc.DocumentElement.LocalName.Contains(ignoredElement))
                                {
                                    reportError = false;
                                }
                            }
                        }
                    }
                    catch
                    {
                        // ignored
                    }

                    if (reportError)
                    {
                        // Add Warning since this is what happens when trying to discover
                        _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rpt_cannot_load_file") + " " + file, false,
                            false, false, [ex.Message + "/" + ex.InnerException?.Message]);

                        _logger.LogError(ex, ex.Message);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Null sorts first. Otherwise items are ordered by Sequence and then by FileName, both ordinal
    /// and ignoring case. For example ("", b.xml) comes before ("0001", a.xml).
    /// </summary>
    private static int CompareIdentifiedBackbone(IdentifiedBackbone? item1, IdentifiedBackbone? item2)
    {
        if (item1 is null)
        {
            return item2 is null ? 0 : -1;
        }

        // A null right item sorts before the non-null left item.
        if (item2 is null)
        {
            return 1;
        }

        return item1.Sequence == item2.Sequence ? string.Compare(item1.FileName, item2.FileName, StringComparison.OrdinalIgnoreCase) :
            string.Compare(item1.Sequence, item2.Sequence,
                StringComparison.OrdinalIgnoreCase); // Sort by Sequence first, then by file name
    }
}
