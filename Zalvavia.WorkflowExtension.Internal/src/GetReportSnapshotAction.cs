/*
 * Saves a snapshot of the current report to a folder, can render a PDF from it, and can delete the
 * folder the report came from. When a path is given, a new GUID-named subfolder is created beneath
 * it by default, and that full path can be stored in a variable. With no path, the snapshot call
 * gets the value exactly as resolved. The original ReportPath is read before the snapshot so the
 * later delete targets it. A failed delete is reported on its own after the success flag has been
 * set; any earlier failure goes to the outer HandleError.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Internal;

public class GetReportSnapshotAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ILogger<GetReportSnapshotAction> _logger;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "path",
        "keep_xml",
        "zip_content",
        "save_full_path_to",
        "keep_new_location",
        "create_subfolder",
        "delete_org_location",
        "save_success_to",
        "generate_pdf_report",
        "report_error",
        "save_error_to"
    };

    public GetReportSnapshotAction(IWorkflowEngine engine, ILogger<GetReportSnapshotAction> logger)
    {
        _engine = engine;
        _logger = logger;
    }

    public string Id => ActionIds.GetReportSnapshot.ToString();
    public string Category => "Internal";
    public string Subject => "Reporting";
    public string Name => "Save Report Snapshot";
    public string LicenseKey => "General";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var path = parameters.GetParameterResolved("path");
        var saveFullPathTo = parameters.GetParameterResolved("save_full_path_to").Trim();
        var keepXml = _engine.BoolFromString(parameters.GetParameterResolved("keep_xml", false, "false"));
        var zipContent = _engine.BoolFromString(parameters.GetParameterResolved("zip_content", false, "false"));
        var keepNewLocation = _engine.BoolFromString(parameters.GetParameterResolved("keep_new_location", false, "false"));
        var createSubFolder = parameters.GetParameterResolved("create_subfolder", false, "true");
        var deleteOrgLocation = _engine.BoolFromString(parameters.GetParameterResolved("delete_org_location", false, "false"));
        var generatePdfReport = _engine.BoolFromString(parameters.GetParameterResolved("generate_pdf_report", false, "false"));
        var saveSuccessTo = parameters.GetParameterResolved("save_success_to").Trim();
        var reportError =
            _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));
        var saveErrorTo = parameters.GetParameterResolved("save_error_to").Trim();


        // create_subfolder defaults to "true", and an empty resolved value also keeps this true.
        // Only a value that BoolFromString reads as false turns it off.
        var createNewFolder = true;
        if (!string.IsNullOrEmpty(createSubFolder))
        {
            createNewFolder = _engine.BoolFromString(createSubFolder);
        }

        try
        {
            if (!string.IsNullOrEmpty(path))
            {
                if (createNewFolder)
                {
                    // Example: a path of C:\Snapshots becomes C:\Snapshots\ followed by a new
                    // GUID, so each run writes to a fresh folder.
                    path = Path.Combine(path, Guid.NewGuid().ToString());
                }

                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                // The stored path includes the GUID subfolder when one was added, so later steps
                // can find the snapshot.
                if (!string.IsNullOrEmpty(saveFullPathTo))
                {
                    _engine.SetVariable(saveFullPathTo, path);
                }
            }

            // Captured before SaveReportSnapshot, so the deletion below uses the path as it stood
            // before that call, whatever the call does to ReportPath.
            var orgPath = _engine.Reporting.ReportPath;
            _engine.Reporting.SaveReportSnapshot(path, keepXml, zipContent, keepNewLocation);

            // A PDF is produced only when it was requested and IsPdfRenderingAllowed accepts both
            // the current profile path and the PDF blacklist variable.
            if (generatePdfReport && _engine.IsPdfRenderingAllowed(_engine.GetVariable("p_profile_fullpathname", string.Empty), _engine.GetVariable("r_profile_blacklist_pdf_rendition", string.Empty)))
            {
                // With an explicit path, the PDF is rendered from the XML file in the snapshot
                // folder. Otherwise it is rendered from the XML in ReportPath, read after the
                // snapshot.
                if (!string.IsNullOrEmpty(path))
                {
                    _engine.Reporting.GeneratePdfReport(_engine.GetVariable("p_report_stylesheet_main", string.Empty),
                        Path.Combine(path, _engine.Reporting.XmlReportFileName), true);
                }
                else
                {
                    _engine.Reporting.GeneratePdfReport(_engine.GetVariable("p_report_stylesheet_main", string.Empty),
                        Path.Combine(_engine.Reporting.ReportPath, _engine.Reporting.XmlReportFileName), true);
                }
            }

            if (!string.IsNullOrEmpty(saveSuccessTo))
            {
                _engine.SetVariable(saveSuccessTo, "true");
            }

            // Deletion runs only after success has been recorded. It is recursive, so all contents
            // of the original folder are removed.
            if (deleteOrgLocation)
            {
                try
                {
                    Directory.Delete(orgPath, true);
                }
                catch (Exception exception)
                {
                    _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty,
                        "Could not delete original report folder", exception);
                }
            }
        }
        catch (Exception exception)
        {
            _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty,
                "Error saving report snapshot", exception);
        }
    }
}
