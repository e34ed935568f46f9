/*
 * Validates the current sequence folder name against the application's other sequence folders, and
 * can publish the names of the neighbouring sequences. It reads r_app_sequence and
 * r_app_sequence_initial from the engine. It lowers the recorded initial sequence when the current
 * folder is smaller, and it rejects names that are not numeric, or not four characters long
 * outside eCTD 4 mode. It then walks the folder list from the backbone manager and sorts every
 * other sequence into earlier and later ones. A folder that is not the initial one and has no
 * earlier sequence is reported. The two pipe-joined lists can be stored in engine variables and
 * written to an XML file.
 */
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Utilities;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Xml;

namespace Zalvavia.Workflow.Extension.eCTD;

public class CheckSequenceNumberAction(
    IWorkflowEngine engine,
    IBackboneManager backboneManager,
    ILogger<CheckSequenceNumberAction> logger) : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine = engine;
    private readonly IBackboneManager _backboneManager = backboneManager;
    private readonly ILogger<CheckSequenceNumberAction> _logger = logger;

    /// <summary>
    /// Every one of these parameters is read with a default below, so none has to be set.
    /// </summary>
    public IEnumerable<string> Parameters { get; } = new HashSet<string>([
        ParameterNames.SavePreviousSequences,
        ParameterNames.SaveNextSequences,
        ParameterNames.InitialSequenceNumber,
        ParameterNames.CheckSeqFolderSyntaxOnly,
        ParameterNames.ExcludeNonNumericSequencesInHistory,
        ParameterNames.SaveResultToFile,
        ParameterNames.IsEctd4
    ]);

    #region IWorkflowExtensionAction Members

    public string Id => ActionIds.CheckSequenceNumber.ToString();

    public string Category => MetaDataConstants.Category;

    public string Subject => MetaDataConstants.SubjectSequenceFolder;

    public string Name => "Check sequence number properties";

    public string LicenseKey => "eCTD";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string savePrevSeq = parameters.GetParameterResolved(
            ParameterNames.SavePreviousSequences,
            defaultValue: string.Empty);
        string saveNextSeq = parameters.GetParameterResolved(
            ParameterNames.SaveNextSequences,
            defaultValue: string.Empty);
        // Defaults to r_app_sequence_initial, the same variable that is read again as
        // initialSeqFolder.
        string initSeq = parameters.GetParameterResolved(
            ParameterNames.InitialSequenceNumber,
            defaultValue: _engine.GetVariable<string>(
            "r_app_sequence_initial", string.Empty));
        bool excludeNonNumericSequences = _engine.BoolFromString(
            parameters.GetParameterResolved(
            ParameterNames.ExcludeNonNumericSequencesInHistory,
            defaultValue: "false"));
        bool useOnlySyntax = _engine.BoolFromString(parameters
            .GetParameterResolved(
            ParameterNames.CheckSeqFolderSyntaxOnly, false,
            defaultValue: "false"));
        string saveResultFile = parameters.GetParameterResolved(
            ParameterNames.SaveResultToFile, false,
            defaultValue: string.Empty);
        #region --- support eCTD 4.0 ---
        bool isEctd4 = _engine.BoolFromString(
            parameters.GetParameterResolved(
            ParameterNames.IsEctd4, false,
            defaultValue: "false"));
        #endregion support eCTD 4.0

        // Falls back to 0000 when the engine has no current sequence.
        string seqFolder = _engine.GetVariable<string>("r_app_sequence",
            defaultValue: "0000");
        string initialSeqFolder = _engine.GetVariable<string>(
            "r_app_sequence_initial", string.Empty);
        // action parameter 'initial_sequence_number' either not set/
        // empty or (if set) lower than "r_app_sequence_initial"
        if (string.IsNullOrEmpty(initSeq) ||
            (initialSeqFolder.CompareTo(initSeq) > 0))
        {
            // A parameter value lower than the recorded initial one is ignored. For example, a
            // recorded 0002 with a parameter of 0001 keeps 0002.
            initSeq = _engine.GetVariable<string>("r_app_sequence_initial",
                string.Empty);
        }

        // previous sequences fulfilling criteria
        string prevSequences = string.Empty;
        // next sequences fulfilling criteria
        string nextSequences = string.Empty;
        // For example, folder 0000 with initial 0001 compares lower. The initial number is then
        // corrected to 0000, reported as info, and written back to r_app_sequence_initial for
        // later actions.
        if (seqFolder.CompareTo(initSeq) < 0 && seqFolder.Length == 4)
        {
            _engine.Reporting.AddInfo(action, null, null,
                _engine.GetVariable<string>("r_sequence_path", "?"), false,
                false, false, _engine.Localization.AddWrapper(
                LocalDef.I18N_TXT_RPT_INITIAL_SEQ_NUMBER_CORRECTED, [
                    initSeq, seqFolder]));
            _engine.SetVariable("r_app_sequence_initial", seqFolder);
            initSeq = seqFolder;
        }
        // In eCTD 4 mode any length is allowed, but the name must still be numeric. On failure the
        // action returns before any variable or file is written.
        if ((seqFolder.Length != 4 && !isEctd4) || !_engine
            .IsNumeric(seqFolder))
        {
            _engine.Reporting.AddFinding(action, null, null,
                _engine.GetVariable<string>("r_sequence_path", "?"), false,
                false, false, _engine.Localization.AddWrapper(
                LocalDef.I18N_TXT_RPT_GENERAL_SEQUENCE_FOLDER_NOT_NUMERIC,
                []));
            return;
        }

        bool hasPrevSequences = false;
        // The parse result is discarded. seqFolderId is used only by the eCTD 4 branch, which
        // compares sequences as integers.
        _ = int.TryParse(seqFolder, out int seqFolderId);
        if (isEctd4)
        {
            _backboneManager.ResetApplicationSequenceFolders();
            foreach (var seq in _backboneManager
                .GetListOfAllSequenceFolders(
                _engine.GetVariable<string>("r_app_path", string.Empty),
                null))
            {
                // Comparing as integers orders names of different lengths by value, so 12 comes
                // before 0100. Keys that are not integers are always skipped here, whatever
                // excludeNonNumericSequences says. The current folder itself goes into neither
                // list.
                if (int.TryParse(seq.Key, out int id))
                {
                    if (id < seqFolderId)
                    {
                        hasPrevSequences = true;
                        // Keys are joined with |, such as 0000|0001, in the order the backbone
                        // manager lists them.
                        if (!string.IsNullOrEmpty(prevSequences))
                        {
                            prevSequences += "|";
                        }
                        prevSequences += seq.Key;
                    }
                    else if (id > seqFolderId)
                    {
                        if (!string.IsNullOrEmpty(nextSequences))
                        {
                            nextSequences += "|";
                        }
                        nextSequences += seq.Key;
                    }
                }
            }
        }
        else
        {
            foreach (var seq in _backboneManager
                .GetListOfAllSequenceFolders(
                _engine.GetVariable<string>("r_app_path", string.Empty),
                null))
            {
                // Without the exclude flag every key takes part. With it, only keys that parse as
                // integers do.
                if (!excludeNonNumericSequences ||
                    int.TryParse(seq.Key, out int _))
                {
                    // Here the ordering is a string comparison, which matches numeric order for
                    // digit names of equal length, as with four-digit folders.
                    if (seq.Key.CompareTo(seqFolder) < 0)
                    {
                        hasPrevSequences = true;
                        if (!string.IsNullOrEmpty(prevSequences))
                        {
                            prevSequences += "|";
                        }
                        prevSequences += seq.Key;
                    }
                    else if (seq.Key.CompareTo(seqFolder) > 0)
                    {
                        if (!string.IsNullOrEmpty(nextSequences))
                        {
                            nextSequences += "|";
                        }
                        nextSequences += seq.Key;
                    }
                }
            }
        }
        // A sequence that is not the initial one needs at least one earlier folder. The check is
        // skipped when only the folder syntax is to be checked. This finding does not stop the
        // variables and file below from being written.
        if (!initSeq.Equals(seqFolder) && !hasPrevSequences && !useOnlySyntax)
        {
            _engine.Reporting.AddFinding(action, null, null,
                _engine.GetVariable<string>("r_sequence_path", "?"), false,
                false, false, _engine.Localization.AddWrapper(
                LocalDef.I18N_TXT_RPT_GENERAL_SEQUENCE_NOT_INITIAL, []));
        }

        // The target variable names come from parameters. An empty name means that list is not
        // stored.
        if (!string.IsNullOrEmpty(saveNextSeq))
        {
            _engine.SetVariable(saveNextSeq, nextSequences);
        }
        if (!string.IsNullOrEmpty(savePrevSeq))
        {
            _engine.SetVariable(savePrevSeq, prevSequences);
        }
        if (!string.IsNullOrEmpty(saveResultFile))
        {
            // Any failure while building or saving the XML is only logged, so no finding comes
            // from it.
            try
            {
                // write the results as an XML file
                XmlDocument doc = new();
                // The root element sequences gets one sequence child per name, earlier names first
                // and later names after them.
                doc.AppendChild(doc.CreateElement("sequences"));
                // Splitting an empty list yields one empty string, which the IsNullOrEmpty check
                // skips.
                string[] split = prevSequences.Split('|');
                foreach (string temp in split)
                {
                    // A name that fails is logged and skipped, so the remaining names are still
                    // written.
                    try
                    {
                        if (!string.IsNullOrEmpty(temp))
                        {
                            // The number attribute keeps the last four characters of a longer
                            // name, so 100005 gives 0005. Names of four characters or fewer are
                            // used as they are.
                            _ = doc.DocumentElement.AppendChild(doc.Child("sequence",
                                temp, doc.Attr("number", temp.Length > 4 ? temp[^4..] : temp)));
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Error in sequence folder name:" +
                            temp, []);
                    }
                }

                split = nextSequences.Split('|');
                foreach (string temp in split)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(temp))
                        {
                            _ = doc.DocumentElement.AppendChild(doc.Child("sequence",
                                temp, doc.Attr("number", temp.Length > 4 ? temp[^4..] : temp)));
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Error in sequence folder name:" +
                            temp, []);
                    }
                }
                // XmlDocument.Save creates the file, or overwrites it if it already exists.
                doc.Save(saveResultFile);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error saving file " + saveResultFile, []);
            }
        }
    }

    #endregion IWorkflowExtensionAction Members
}
