/*
 * Checks that the current sequence folder, read from the engine variable
 * r_sequence_path_backslash, sits deep enough in the directory tree, and adds one finding with
 * that path when it does not. For a UNC path the folder must have a parent, and that parent must
 * not carry the server host name. For any other path, including one that Uri cannot parse, the
 * folder must have a grandparent. The action takes no parameters.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Utilities;
using System;
using System.Collections.Generic;
using System.IO;

namespace Zalvavia.Workflow.Extension.eCTD;

public class CheckAppFolderAction(IWorkflowEngine engine) : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine = engine;

    public IEnumerable<string> Parameters { get; } = Array.Empty<string>();

    #region IWorkflowExtensionAction Members

    public string Id => ActionIds.CheckAppFolder.ToString();

    public string Category => MetaDataConstants.Category;

    public string Subject => MetaDataConstants.SubjectApplicationFolder;

    public string Name => "Check application folder location";

    public string LicenseKey => "eCTD";

    public void Execute(
        IWorkflowAction action,
        IActionParameters parameters)
    {
        bool isLocationValid = true;
        bool isAppRemote = false;
        // e.g.: c:\trunk\submission\applications\NL-2006-0022\0000 or
        // \\unc server\trunk\submission\applications\NL-2006-0022\0000
        string filePath = _engine.GetVariable<string>(
            "r_sequence_path_backslash", string.Empty);

        // A path that Uri rejects, such as the empty default, lands in the empty catch and leaves
        // isAppRemote false, so the local check in finally still runs.
        try
        {
            Uri uri = new(filePath);

            if (uri.IsUnc)
            {
                isAppRemote = true;

                // e.g.: \\unc server\trunk\submission\applications\NL-2006-0022
                DirectoryInfo parent = new DirectoryInfo(filePath)
                    .Parent;

                // A missing parent, or a parent whose name equals the host (ignoring case), means
                // the folder sits too close to the server root.
                if ((parent == null) ||
                    uri.Host.Equals(parent.Name, StringComparison
                    .InvariantCultureIgnoreCase))
                {
                    isLocationValid = false;
                }
            }
        }
        catch
        {
        }
        finally
        {
            // Runs for local paths and for paths Uri could not parse. UNC paths were already
            // judged above.
            if (!isAppRemote)
            {
                // For c:\0000 the parent is c:\ and the grandparent is null, so the check fails.
                // If the first Parent is null or DirectoryInfo rejects the path, the exception
                // also ends up as an invalid location.
                try
                {
                    // e.g.: c:\trunk\submission\applications
                    DirectoryInfo grandParent = new DirectoryInfo(filePath)
                        .Parent.Parent;

                    if (grandParent == null)
                    {
                        isLocationValid = false;
                    }
                }
                catch
                {
                    isLocationValid = false;
                }
            }
        }

        if (!isLocationValid)
        {
            // One finding carrying the checked path is added, whichever check failed.
            _engine.Reporting.AddFinding(action, null, null,
                _engine.Localization.AddWrapper(
                LocalDef.I18N_TXT_RPT_ISSUES_FOUND), false,
                false, false, filePath);
        }
    }

    #endregion IWorkflowExtensionAction Members
}
