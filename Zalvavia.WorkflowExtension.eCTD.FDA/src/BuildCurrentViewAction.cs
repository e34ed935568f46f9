/*
 * Builds or extends an XML current view of an application by running
 * WorkflowExtensionEctdFda.ProcessSequence over its sequence folders in sorted order, up to a
 * target sequence. A saved view file is loaded when one exists, and processing resumes after the
 * sequence stored on its root. The view is rebuilt from empty when the target is earlier than that
 * sequence, when a reset is asked for, or when the file cannot be loaded. A grouped submission
 * folder next to the application can be processed last. The root's sequence attribute is then set
 * to the target, and the view is saved to the folder and/or written to a variable.
 */
using System.Xml;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.eCTD.FDA;

public class BuildCurrentViewAction(
    IWorkflowEngine engine,
    IBackboneManager backboneManager,
    ILogger<BuildCurrentViewAction> logger)
    : IWorkflowExtensionAction
{
    public string Id => ActionIds.BuildCurrentView.ToString();
    public string Category => "eCTD";
    public string Subject => "FDA";
    public string Name => "Build Current View";
    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "application_path", "xpath", "save_success_to", "save_error_to", "reset_current_view",
        "save_currentview_to_folder", "save_currentview_to_var", "report_error", "grouping_app",
        "grouping_seq", "sequence", "parse_dtd", "file_types", "application_provider_sequences"
    };

    public string LicenseKey => "US_eCTD";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        // Every parameter is optional and defaults to empty, except the two flags, which default
        // to "false".
        var appPath = parameters.GetParameterResolved("application_path", false, string.Empty);
        var headSeq = parameters.GetParameterResolved("sequence", false, string.Empty);
        var saveSuccessTo = parameters.GetParameterResolved("save_success_to", false, string.Empty).Trim();
        var resetCurrentView = engine.BoolFromString(parameters.GetParameterResolved("reset_current_view", false, "false"));
        var p_current_view_folder = parameters.GetParameterResolved("save_currentview_to_folder", false, string.Empty).Trim();
        var outputVariableName = parameters.GetParameterResolved("save_currentview_to_var", false, string.Empty).Trim();
        var sXpath = parameters.GetParameterResolved("xpath", false, string.Empty).Trim();
        var groupingApp = parameters.GetParameterResolved("grouping_app", false, string.Empty).Trim();
        var groupingSeq = parameters.GetParameterResolved("grouping_seq", false, string.Empty).Trim();
        var parseDtd = engine.BoolFromString(parameters.GetParameterResolved("parse_dtd", false, "false"));
        var sFileTypes = parameters.GetParameterResolved("file_types", false, string.Empty).Trim();
        var provSeqs = parameters.GetParameterResolved("application_provider_sequences", false, string.Empty).Trim();

        if (string.IsNullOrEmpty(sFileTypes))
        {
            // With no file types given, .xpt and .xml files are passed on to ProcessSequence.
            sFileTypes = ".xpt,.xml";
        }

        if (string.IsNullOrEmpty(sXpath))
        {
            // The default query selects leaf elements that lie under any of the listed
            // study-report sections.
            sXpath = "//leaf[ancestor::m4-2-3-1-single-dose-toxicity or " +
                     "ancestor::m4-2-3-2-repeat-dose-toxicity or " +
                     "ancestor::m4-2-3-4-carcinogenicity or " +
                     "ancestor::m5-3-1-1-bioavailability-study-reports or " +
                     "ancestor::m5-3-1-2-comparative-ba-and-bioequivalence-study-reports or " +
                     "ancestor::m5-3-3-1-healthy-subject-pk-and-initial-tolerability-study-reports or " +
                     "ancestor::m5-3-3-2-patient-pk-and-initial-tolerability-study-reports or " +
                     "ancestor::m5-3-3-3-intrinsic-factor-pk-study-reports or " +
                     "ancestor::m5-3-3-4-extrinsic-factor-pk-study-reports or " +
                     "ancestor::m5-3-4-reports-of-human-pharmacodynamics-pd-studies or " +
                     "ancestor::m5-3-5-1-study-reports-of-controlled-clinical-studies-pertinent-to-the-claimed-indication or " +
                     "ancestor::m5-3-5-2-study-reports-of-uncontrolled-clinical-studies]";
        }

        // The application name is the last path segment. For "/data/apps/123456" it is "123456".
        // With no separator, LastIndexOf gives -1, so the whole string is used.
        var sAppName = appPath[(appPath.LastIndexOf(Path.DirectorySeparatorChar) + 1)..];
        if (string.IsNullOrEmpty(headSeq))
        {
            // With no explicit sequence, the target comes from the r_app_sequence workflow
            // variable.
            headSeq = engine.GetVariable<string>("r_app_sequence", string.Empty);
        }

        if (string.IsNullOrEmpty(p_current_view_folder))
        {
            p_current_view_folder = engine.GetVariable<string>("p_path_current_view", string.Empty);
        }

        p_current_view_folder = engine.ResolveVariables(p_current_view_folder);
        // For the example above, the view file is "123456_CurrentView.xml" in that folder.
        var filePath = Path.Combine(p_current_view_folder, sAppName + "_CurrentView.xml");
        // The path is published even when the folder is empty and nothing will be saved.
        engine.SetVariable("r_currentview_file", filePath);


        var priorSeq = string.Empty;
        var xmlCurrentView = new XmlDocument();
        // A new root with an empty sequence leaves priorSeq empty, so every folder up to headSeq
        // is processed.
        if (string.IsNullOrEmpty(p_current_view_folder) || resetCurrentView)
        {
            // Se nao houver document de current view, cria um vazio e vai calcular o current view a partir do inicio ate a sequencia desejada
            xmlCurrentView.AppendChild(
                xmlCurrentView.Child("root", "", xmlCurrentView.Attr("sequence", "")));
            logger.LogInformation("Building NEW CurrentView ...");
        }
        else
        {
            try
            {
                if (File.Exists(filePath))
                {
                    xmlCurrentView.Load(filePath);
                    priorSeq = xmlCurrentView.DocumentElement.GetXmlValue("@sequence", "");
                    // This is a culture-sensitive string comparison, which orders equal-length
                    // zero-padded numbers correctly. With a stored "0005" and a target "0003", the
                    // view is rebuilt from the start.
                    resetCurrentView = headSeq.CompareTo(priorSeq) < 0;
                    if (resetCurrentView)
                    {
                        logger.LogInformation("Resetting CurrentView ..." + headSeq + " " + priorSeq);
                        priorSeq = "";
                        xmlCurrentView = new XmlDocument();
                        xmlCurrentView.AppendChild(
                            xmlCurrentView.Child("root", "", xmlCurrentView.Attr("sequence", "")));
                    }
                }
                else
                {
                    // With no saved file, the build starts from an empty root.
                    xmlCurrentView.AppendChild(
                        xmlCurrentView.Child("root", "", xmlCurrentView.Attr("sequence", "")));
                }
            }
            catch (Exception e)
            {
                // Se nao houver document de current view, cria um vazio e vai calcular o current view a partir do inicio ate a sequencia desejada
                logger.LogInformation(e, "Could not load " + filePath);
                // A file that fails to load is handled like a missing one, and the whole view is
                // rebuilt.
                priorSeq = "";
                xmlCurrentView = new XmlDocument();
                xmlCurrentView.AppendChild(
                    xmlCurrentView.Child("root", "", xmlCurrentView.Attr("sequence", "")));
            }
        }

        if (!string.IsNullOrEmpty(outputVariableName))
        {
            // The output variable is cleared first, so it stays empty if anything later throws.
            engine.SetVariable(outputVariableName, string.Empty);
        }

        if (!string.IsNullOrEmpty(saveSuccessTo))
        {
            // The success flag is set before any sequence is processed.
            engine.SetVariable(saveSuccessTo, "true");
        }

        SortedDictionary<string, string>? aListOfFolders;
        if (string.IsNullOrEmpty(groupingApp))
        {
            aListOfFolders = backboneManager.GetListOfAllSequenceFolders(appPath);
        }
        else
        {
            // With a grouping application, headSeq is also passed when the folder list is
            // requested.
            aListOfFolders = backboneManager.GetListOfAllSequenceFolders(appPath, headSeq);
        }

        if (!string.IsNullOrEmpty(provSeqs))
        {
            var xmlProvSeqs = new XmlDocument();
            // Expects a root with sequence children. The text of each child is the sequence
            // number, and the value of its first attribute is the path. Keys that are already
            // listed keep their existing path.
            xmlProvSeqs.LoadXml(provSeqs);
            foreach (XmlNode seqNode in xmlProvSeqs.SelectNodes("/root/sequence"))
            {
                if (!aListOfFolders.ContainsKey(seqNode.InnerText))
                {
                    aListOfFolders.Add(seqNode.InnerText, seqNode.Attributes[0].Value);
                }
            }
        }

        // SortedDictionary gives keys in ascending order. With priorSeq "0002", headSeq "0004" and
        // keys 0001 to 0005, only 0003 and 0004 are processed, and the loop breaks at 0005.
        foreach (var (seqNumber, seqPath) in aListOfFolders)
        {
            if (string.IsNullOrEmpty(priorSeq) || seqNumber.CompareTo(priorSeq) > 0)
            {
                if (seqNumber.CompareTo(headSeq) <= 0)
                {
                    // The last segment of the stored path is dropped, so ProcessSequence gets the
                    // containing folder. A path ending "0003/x" yields the folder ending "0003".
                    var seqFolder = seqPath[..seqPath.LastIndexOf(Path.DirectorySeparatorChar)];
                    logger.LogInformation("Calculating current view, sequence " + seqNumber);
                    // Each call adds to the same xmlCurrentView, so the order of sequences decides
                    // the final content.
                    WorkflowExtensionEctdFda.ProcessSequence(action, engine, backboneManager, logger, seqFolder, seqNumber,
                        sXpath, xmlCurrentView, parseDtd, sFileTypes);
                }
                else
                {
                    break;
                }
            }
        }

        if (!string.IsNullOrEmpty(groupingApp) && !string.IsNullOrEmpty(groupingSeq))
        {
            logger.LogInformation("Calculating current view, sequence " + headSeq);
            // The grouped folder is a sibling of the application folder. It runs only when both
            // grouping values are set, and always after the regular sequences.
            WorkflowExtensionEctdFda.ProcessSequence(action, engine, backboneManager, logger,
                Path.Combine(appPath[..appPath.LastIndexOf(Path.DirectorySeparatorChar)], groupingApp),
                groupingSeq, sXpath, xmlCurrentView, parseDtd, sFileTypes);
        }

        // Only headSeq is stored, not groupingSeq, so the next run resumes after headSeq.
        xmlCurrentView.DocumentElement.Attributes["sequence"].Value = headSeq;

        if (!string.IsNullOrEmpty(p_current_view_folder))
        {
            // Without a folder, the view exists only in memory and in the optional variable.
            xmlCurrentView.Save(filePath);
        }

        if (!string.IsNullOrEmpty(outputVariableName))
        {
            // The whole view goes to the output as one XML string.
            engine.SetVariableWithIndirection(outputVariableName, xmlCurrentView.OuterXml);
        }
    }
}
