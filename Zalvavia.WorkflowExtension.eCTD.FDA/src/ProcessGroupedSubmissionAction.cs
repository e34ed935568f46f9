/*
 * Lists the applications that a grouped submission references, reading them from the
 * us-regional.xml file of one application sequence folder. Each application element whose
 * application-containing-files attribute is 'false' becomes an app entry. That entry holds its
 * application number, sequence number and submission id as the child elements a, s and i. The
 * resulting XML is stored in the save_results_to variable. Success is assumed up front, and both
 * the missing-file case and any load or parse exception are passed to the engine's HandleError
 * together with the success and error variable names.
 */
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using System.Xml;

namespace Zalvavia.Workflow.Extension.eCTD.FDA;

public class ProcessGroupedSubmissionAction : IWorkflowExtensionAction
{
#pragma warning disable S1854, S2737
    private readonly IWorkflowEngine _engine;
#pragma warning restore S1854, S2737

    public IEnumerable<string> Parameters { get; } = new HashSet<string> { "application_sequence_folder", "save_success_to", "save_error_to", "save_results_to", "report_error", "report_results", "ignore_dtd" };

    public ProcessGroupedSubmissionAction(IWorkflowEngine engine)
    {
        _engine = engine;
    }

    public string Id => ActionIds.ProcessGroupedSubmission.ToString();

    public string Category => "eCTD";

    public string Subject => "FDA";

    public string Name => "Process Grouped Submission";

    public string LicenseKey => "US_eCTD";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var applicationSequenceFolder = parameters.GetParameterResolved("application_sequence_folder");
        var saveSuccessTo = parameters.GetParameterResolved("save_success_to").Trim();
        var saveErrorTo = parameters.GetParameterResolved("save_error_to").Trim();
        var saveResultsTo = parameters.GetParameterResolved("save_results_to").Trim();
        // report_error and ignore_dtd both default to "false", so DTD processing is on unless it
        // is explicitly ignored.
        var reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));
        var ignoreDtd = _engine.BoolFromString(parameters.GetParameterResolved("ignore_dtd", false, "false"));

        var xmlDoc = new XmlDocument();
        // Every app entry is appended under this single root.
        xmlDoc.AppendChild(XmlHelper.Child(xmlDoc, "root"));
        // The results variable is cleared first, so a missing us-regional.xml leaves it empty
        // rather than holding an older value.
        if (!string.IsNullOrEmpty(saveResultsTo))
        {
            _engine.SetVariable(saveResultsTo, "");
        }

        if (!string.IsNullOrEmpty(saveSuccessTo))
        {
            // The success variable is preset to "true"; HandleError receives its name together
            // with the error variable's name.
            _engine.SetVariable(saveSuccessTo, "true");
        }

        // The regional file is expected at m1/us/us-regional.xml below the given folder.
        var regionalXmlPath = Path.Combine(applicationSequenceFolder, "m1", "us", "us-regional.xml");
        if (!File.Exists(regionalXmlPath))
        {
            _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, "us-regional.xml not found", null);
            return;
        }

        try
        {
            var uriMappingFile = Path.Combine(_engine.Config.ConfigPath, "DTD", "UriMappings.xml");
            // ignore_dtd selects DtdProcessing.Ignore or Parse; the r_offline_validation flag and
            // the UriMappings.xml file from the config DTD folder are also passed to the loader.
            var regionalXmlDoc = XmlHelper.LoadXmlFile(regionalXmlPath, ignoreDtd ? DtdProcessing.Ignore : DtdProcessing.Parse, _engine.GetVariable<bool>("r_offline_validation", false), uriMappingFile);
            // Only applications marked application-containing-files='false' are listed; the !
            // operator assumes the query returns a node list.
            var regionalApplications = regionalXmlDoc.SelectNodes("//application[@application-containing-files='false']")!;
            foreach (XmlNode currentApplication in regionalApplications)
            {
                // Each listed application gets its own app element, even when none of its three
                // values can be read.
                var item = xmlDoc.DocumentElement?.AppendChild(XmlHelper.Child(xmlDoc, "app"));
                try
                {
                    // Each value is read in its own try block. A missing child makes
                    // SelectSingleNode return null, the exception that follows is swallowed, and
                    // only that element is omitted. For example, an application without a
                    // submission-id yields an app element with only a and s.
                    item!.AppendChild(XmlHelper.Child(xmlDoc, "a", currentApplication.SelectSingleNode("application-information/application-number")!.InnerText));
                }
                catch
                {
                    // ignored
                }

                try
                {
                    item!.AppendChild(XmlHelper.Child(xmlDoc, "s", currentApplication.SelectSingleNode("submission-information/sequence-number")!.InnerText));
                }
                catch
                {
                    // ignored
                }

                try
                {
                    item!.AppendChild(XmlHelper.Child(xmlDoc, "i", currentApplication.SelectSingleNode("submission-information/submission-id")!.InnerText));
                }
                catch
                {
                    // ignored
                }
            }
        }
        catch (Exception ex)
        {
            // After an error, the entries already gathered are kept and are still stored below.
            _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, "Error examining us-regional.xml", ex);
        }


        if (!string.IsNullOrEmpty(saveResultsTo))
        {
            _engine.SetVariableWithIndirection(saveResultsTo, xmlDoc.OuterXml);
        }
    }
}
