/*
 * Reports extra files in the sequence's m2/23-qos folder when that folder holds a qos PDF. The
 * sequence root comes from the engine variable "r_sequence_path_backslash", and only the folder's
 * top level is checked. Every file not named like qos*.pdf goes into one text, which is reported
 * as a single localized illegal-files finding for the action.
 */
using System.Collections.Generic;
using System.IO;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.eCTD.EU;

/// <summary>
/// Check M2/23-qos granularity.
/// </summary>
public class CheckM223QosAction(IWorkflowEngine engine) : IWorkflowExtensionAction
{
    /// <summary>Get the list of action parameter ids.</summary>
    public IEnumerable<string> Parameters { get; } = [];
    /// <summary>Gets the action id as string representation of a GUID.</summary>
    public string Id => ActionIds.CheckM223Qos.ToString();
    /// <summary>Gets the action category.</summary>
    public string Category => MetaDataConstants.Category;
    /// <summary>Gets the action subject.</summary>
    public string Subject => MetaDataConstants.SubjectEu;
    /// <summary>Gets the action name.</summary>
    public string Name => "M2/23-qos granularity";
    /// <summary>Get the action licence key.</summary>
    public string LicenseKey => "EU_eCTD";
    /// <inheritdoc/>
    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var sequence_path_backslash = engine.GetVariable<string>("r_sequence_path_backslash");
        {
            // A sequence without this folder has nothing to check, so no finding is made.
            if (!Directory.Exists(Path.Combine(sequence_path_backslash, "m2", "23-qos")))
                return;
            // Without any qos*.pdf file the folder is not reported, whatever else it holds.
            if (Directory.GetFiles(Path.Combine(sequence_path_backslash, "m2", "23-qos"), "qos*.pdf").Length > 0)
            {
                // A lone file can only be the matching PDF, so an extra file needs at least two.
                if (Directory.GetFiles(Path.Combine(sequence_path_backslash, "m2", "23-qos")).Length > 1)
                {
                    var directoryInfo = new DirectoryInfo(Path.Combine(sequence_path_backslash, "m2", "23-qos"));
                    var fileInfos =
                        directoryInfo.GetFiles();
                    var strfileDetails = "";
                    foreach (var file in fileInfos)
                        if (!file.Name.StartsWith("qos") || !file.Name.EndsWith(".pdf"))
                        {
                            // The separator goes before every name but the first, so files
                            // qos.pdf, a.txt and b.doc give "a.txt; b.doc".
                            if (!string.IsNullOrEmpty(strfileDetails))
                                strfileDetails = strfileDetails + "; ";
                            strfileDetails = strfileDetails + file.Name;
                        }

                    // An empty text means every file matched, so no finding is added.
                    if (!string.IsNullOrEmpty(strfileDetails))
                        engine.Reporting.AddFinding(action, null, null,
                            engine.Localization.AddWrapper(LocalDef.I18N_TXT_RPT_CUSTOM_ILLEGAL_FILES), false, false,
                            false, strfileDetails);
                }
            }
        }
    }
}
