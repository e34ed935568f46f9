/*
 * Collects every sequence that belongs to one regulatory activity of an application into a single
 * XML result. It loads the index file, locates the application entry matching app_number, and
 * copies it under a new root. If that entry's submission id differs from its own sequence number,
 * it walks backward and then forward through neighbouring sequences, using the shared helpers
 * GetPreviousIndexFile, GetNextIndexFile and ProcessRegActSequence. Those helpers add matching
 * entries to the same result document. For grouped submissions, the application path and the index
 * path are first rewritten so that they point at the child application's folder. The result is
 * then written to a file, to a variable, or to both.
 */
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Extension.eCTD.FDA;
using Microsoft.Extensions.Logging;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using System.Xml;

namespace Zalvavia.Workflow.Extension.eCTD.FDA;

[SuppressMessage("Major Code Smell", "S125:Sections of code should not be commented out", Justification = "Manually Reviewed")]
[SuppressMessage("Blocker Code Smell", "S112:General exceptions should never be thrown", Justification = "Manually Reviewed")]
[SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Manually Reviewed")]
public class ExamineRegulatoryActivityAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly IBackboneManager _backboneManager;
    private readonly ILogger<ExamineRegulatoryActivityAction> _logger;

    public IEnumerable<string> Parameters { get; } = new HashSet<string> { "xml_file", "app_number", "parse_dtd", "save_result_to_var", "save_result_to_file", "sequence_list", "group_child_submission_id" };

    public ExamineRegulatoryActivityAction(IWorkflowEngine engine, IBackboneManager backboneManager, ILogger<ExamineRegulatoryActivityAction> logger)
    {
        _engine = engine;
        _backboneManager = backboneManager;
        _logger = logger;

    }

    public string Id => ActionIds.ExamineRegulatoryActivity.ToString();

    public string Category => "eCTD";

    public string Subject => "FDA";

    public string Name => "Examine Regulatory Activity (3.3)";

    public string LicenseKey => "US_eCTD";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var xmlFile = parameters.GetParameterResolved("xml_file");
        var applicationNum = parameters.GetParameterResolved("app_number");
        var sequenceListFile = parameters.GetParameterResolved("sequence_list").Trim();
        var saveResultToVariable = parameters.GetParameterResolved("save_result_to_var").Trim();
        var saveResultToFile = parameters.GetParameterResolved("save_result_to_file").Trim();
        var childSubmissionId = parameters.GetParameterResolved("group_child_submission_id");
        // A null or empty parse_dtd defaults to "true", the same rule the other eCTD actions use.
        var parseDtdParam = parameters.GetParameterResolved("parse_dtd", false, "true") ?? "true";
        if (string.IsNullOrEmpty(parseDtdParam))
            parseDtdParam = "true";
        var parseDtd = _engine.BoolFromString(parseDtdParam);
        xmlFile = _backboneManager.GetIndexFileFromBackboneKeyOrFile(action, xmlFile);
        if (string.IsNullOrEmpty(xmlFile)) return;

        var xmlDoc = _engine.GetXmlDocument(xmlFile, parseDtd);
        var nsmgr = _engine.GetXmlNameSpaceManager(xmlFile, parseDtd);
        // A load failure is only logged, so nothing is saved and no variable is set.
        if (nsmgr == null || xmlDoc is null)
        {
            _logger.LogError("Could not load file {0}", xmlFile);
            return;
        }

        XmlDocument? sequenceListXmlDoc;
        try
        {
            // The sequence list is loaded without DTD parsing. A blank path or a load exception
            // leaves it null, and the traversal then runs without it.
            sequenceListXmlDoc = string.IsNullOrEmpty(sequenceListFile) ? null : _engine.GetXmlDocument(sequenceListFile, false);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Could not load sequence list. ");
            sequenceListXmlDoc = null;
        }

        var currentIndexFile = xmlFile;

        // Matching application entries from every visited sequence are collected under this single
        // root.
        var resultXmlDoc = new XmlDocument();
        resultXmlDoc.AppendChild(resultXmlDoc.CreateElement("root"));
        // contains() tests whether the document's application number occurs inside the app_number
        // text, and the first match is selected. For example, app_number "123456" matches an entry
        // numbered "123456" and also one numbered "3456".
        var applicationNode =
            xmlDoc.SelectSingleNode(
                "//application[contains('" + applicationNum + "',application-information/application-number)]");
        // For a grouped child, the matching entry must also carry a submission-id element.
        if (!string.IsNullOrEmpty(childSubmissionId))
        {
            applicationNode = xmlDoc.SelectSingleNode(
                "//application[contains('" + applicationNum +
                "',application-information/application-number)][submission-information/submission-id]");
        }
        string regActId;
        string? regActSequence;
        if (applicationNode != null)
        {
            // The submission id is read from the source node before the import; the ! operator
            // assumes the element exists.
            regActId = applicationNode.SelectSingleNode("submission-information/submission-id")!
                .InnerText;
            // From here on, applicationNode is the copy inside resultXmlDoc, so the sequence
            // number below is read from that copy.
            applicationNode = resultXmlDoc.ImportNode(applicationNode, true);
            resultXmlDoc.DocumentElement?.AppendChild(applicationNode);
        }
        else
        {
            // If no application matches, the action ends without writing a file or a variable.
            return;
        }

        regActSequence = applicationNode.SelectSingleNode("submission-information/sequence-number")!.InnerText;
        var startingSequence = regActSequence;
        var finished = false;

        var iterationCounter = 0;

        string? groupedPath = null;
        // When the submission id equals the sequence number, this sequence starts the activity
        // itself, and the result holds only its own entry.
        if (!regActId.Equals(regActSequence))
        {
            if (!string.IsNullOrEmpty(childSubmissionId))
            {
                groupedPath = _engine.GetVariable<string>("r_app_path", "");
                var newGroupedAppName = _engine.GetVariable<string>("r_app_name", "");
                // The new name keeps the leading letters of r_app_name and appends app_number; for
                // example, "nda111111" with app_number "222222" gives "nda222222".
                var appNamePattern = Regex.Match(newGroupedAppName, @"(?i)^[a-z]*").Value;
                newGroupedAppName = appNamePattern + applicationNum;

                groupedPath = groupedPath.Replace(_engine.GetVariable<string>("r_app_name", ""),
                    newGroupedAppName, StringComparison.InvariantCultureIgnoreCase);
                // The "name/sequence" segment of the index path is replaced case-insensitively, so
                // the walk starts from the grouped child's folder.
                currentIndexFile = currentIndexFile.Replace(
                    _engine.GetVariable<string>("r_app_name", "") + Path.DirectorySeparatorChar +
                    _engine.GetVariable<string>("r_app_sequence", ""),
                    newGroupedAppName + Path.DirectorySeparatorChar + regActSequence,
                    StringComparison.InvariantCultureIgnoreCase);
            }

            // This loop walks backward. "-1" stops the walk, an empty path skips a step while
            // regActSequence keeps the value updated through ref, and any other path is handed to
            // ProcessRegActSequence, whose return value decides whether to stop. The counter caps
            // each walk at 10000 steps.
            while (!finished && iterationCounter++ < 10000)
            {
                var prevIndexFile = WorkflowExtensionEctdFda.GetPreviousIndexFile(_engine, _backboneManager, ref regActSequence,
                    currentIndexFile, groupedPath, startingSequence, sequenceListXmlDoc);
                if (prevIndexFile == "-1")
                {
                    finished = true;
                }
                else if (!prevIndexFile.Length.Equals(0))
                {
                    finished = WorkflowExtensionEctdFda.ProcessRegActSequence(_engine, _logger, prevIndexFile, parseDtd, regActId,
                        resultXmlDoc, applicationNum);
                }
            }

            // The backward walk changed regActSequence through ref, so it is reset to the starting
            // sequence before the forward walk.
            regActSequence = startingSequence;
            finished = false;
            iterationCounter = 0;
            while (!finished && iterationCounter++ < 10000)
            {
                var nextIndexFile = WorkflowExtensionEctdFda.GetNextIndexFile(_engine, _backboneManager, ref regActSequence, currentIndexFile,
                    groupedPath, startingSequence, sequenceListXmlDoc);
                if (nextIndexFile == "-1")
                {
                    finished = true;
                }
                else if (!nextIndexFile.Length.Equals(0))
                {
                    finished = WorkflowExtensionEctdFda.ProcessRegActSequence(_engine, _logger, nextIndexFile, parseDtd, regActId,
                        resultXmlDoc, applicationNum);
                }
            }
        }

        // A save failure is only logged; the variable below is still set.
        if (!string.IsNullOrEmpty(saveResultToFile))
        {
            try
            {
                resultXmlDoc.Save(saveResultToFile);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Could not save file for regulatory activity: {0}", saveResultToFile);
            }
        }

        if (!string.IsNullOrEmpty(saveResultToVariable))
        {
            // The variable name is resolved with indirection before the full result XML is stored
            // in it.
            _engine.SetVariableWithIndirection(saveResultToVariable, resultXmlDoc.OuterXml);
        }
    }
}
