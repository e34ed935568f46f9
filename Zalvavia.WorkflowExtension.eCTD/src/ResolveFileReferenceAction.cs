/*
 * Resolves a file path against a base path through the backbone manager, then reports or stores
 * the result. When use_alternate_sequence_folder is true, BuildFullPath is called with true and an
 * empty result counts as missing. Otherwise the path is built with false and its existence is
 * checked with LocateFile. With check_existence set, a missing file stores false in the result
 * variable and can add a finding. In every other case the resolved path is stored and can be
 * reported as info.
 */
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Utilities;
using System.Collections.Generic;

namespace Zalvavia.Workflow.Extension.eCTD;

public class ResolveFileReferenceAction(
    IWorkflowEngine engine,
    IBackboneManager backboneManager) : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine = engine;
    private readonly IBackboneManager _backboneManager = backboneManager;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>([
        ParameterNames.FilePath,
        ParameterNames.BasePath,
        ParameterNames.CheckExistence,
        ParameterNames.ReportResult,
        ParameterNames.SaveResultTo,
        ParameterNames.UseAlternateSequenceFolder
    ]);

    #region IWorkflowExtensionAction Members

    public string Id => ActionIds.ResolveFileReference.ToString();

    public string Category => MetaDataConstants.Category;

    public string Subject => MetaDataConstants.SubjectFileReference;

    public string Name => "Resolve";

    public string LicenseKey => "eCTD";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string filePath = parameters.GetParameterResolved(
            ParameterNames.FilePath);
        string basePath = parameters.GetParameterResolved(
            ParameterNames.BasePath);
        string saveResultTo = parameters.GetParameterResolved(
            ParameterNames.SaveResultTo);
        // Both flags default to false, so by default nothing is reported and existence is not
        // checked.
        bool reportResult = _engine.BoolFromString(parameters
            .GetParameterResolved(ParameterNames.ReportResult,
            defaultValue: "false"));
        bool checkExistence = _engine.BoolFromString(parameters
            .GetParameterResolved(ParameterNames.CheckExistence,
            defaultValue: "false"));

        if (_engine.BoolFromString(parameters.GetParameterResolved(
            ParameterNames.UseAlternateSequenceFolder,
            defaultValue: "false")))
        {
            // In this mode, existence is judged only by whether the built path is empty;
            // LocateFile is not called.
            string result = _backboneManager.BuildFullPath(
                basePath, filePath, true);
            // Without checkExistence, an empty result goes to the else branch and is stored as it
            // is.
            if (checkExistence && string.IsNullOrEmpty(result))
            {
                if (!string.IsNullOrEmpty(saveResultTo))
                {
                    // The literal false shares the variable with path results, so a caller tells
                    // the two apart by value.
                    _engine.SetVariable(saveResultTo, "false");
                }
                if (reportResult)
                {
                    _engine.Reporting.AddFinding(action, null, null,
                        _engine.Localization.AddWrapper(LocalDef
                        .I18N_TXT_RPT_GENERAL_FILE_DOES_NOT_EXIST),
                        false, false, false, filePath);
                }
            }
            else
            {
                if (reportResult)
                {
                    // The info pairs the input path with the resolved one.
                    _engine.Reporting.AddInfo(action, null, null,
                        filePath, false, false, false, result);
                }
                if (!string.IsNullOrEmpty(saveResultTo))
                {
                    _engine.SetVariable(saveResultTo, result);
                }
            }
        }
        else
        {
            string fixedPath = _backboneManager.BuildFullPath(
                basePath, filePath, false);
            // Existence is tested on the built path, and the built path, not the input, is what
            // appears in the finding.
            if (checkExistence && (_backboneManager.LocateFile(fixedPath) == null))
            {
                if (!string.IsNullOrEmpty(saveResultTo))
                {
                    _engine.SetVariable(saveResultTo, "false");
                }
                if (reportResult)
                {
                    _engine.Reporting.AddFinding(action, null, null,
                        _engine.Localization.AddWrapper(LocalDef
                        .I18N_TXT_RPT_GENERAL_FILE_DOES_NOT_EXIST),
                        false, false, false, fixedPath);
                }
            }
            else
            {
                if (reportResult)
                {
                    _engine.Reporting.AddInfo(action, null, null, filePath,
                        false, false, false, fixedPath);
                }
                if (!string.IsNullOrEmpty(saveResultTo))
                {
                    // Stored even when existence was not checked, so the path need not point to an
                    // existing file.
                    _engine.SetVariable(saveResultTo, fixedPath);
                }
            }
        }
    }

    #endregion IWorkflowExtensionAction Members
}
