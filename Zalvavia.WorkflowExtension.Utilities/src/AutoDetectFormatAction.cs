/*
 * Finds the submission format of a file and stores it in a workflow variable. An empty path falls
 * back to the engine variable r_sequence_path, and an empty detection mode falls back to the
 * auto_detection_mode config setting. These go to IAutoDetect.GetSubmissionFormat together with
 * the r_offline_validation variable and the config path. The success variable is set before any
 * work. Any exception goes to the engine's HandleError along with the success and error variable
 * names and the report flag.
 */
using Zalvavia.Workflow.Backbones.AutoDetect;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using System;
using System.Collections.Generic;

namespace Zalvavia.Workflow.Extension.Utilities;

public class AutoDetectFormatAction : IWorkflowExtensionAction
{
  private readonly IWorkflowEngine _engine;
  private readonly IAutoDetect _autoDetect;

  public IEnumerable<string> Parameters { get; } = new HashSet<string>
  {
    "path",
    "auto_detection_mode",
    "save_success_to",
    "save_error_to",
    "save_result_to",
    "report_error"
  };

  public AutoDetectFormatAction(
      IWorkflowEngine engine,
      IAutoDetect autoDetect)
  {
    _engine = engine;
    _autoDetect = autoDetect;
  }

  public string Id => ActionIds.AutoDetectFormat.ToString();

  public string Category => "Tools and Utilities";

  public string Subject => "Profile Config";

  public string Name => "AutoDetect";

  public string LicenseKey => "General";

  public void Execute(
      IWorkflowAction action,
      IActionParameters parameters)
  {
    var path = parameters.GetParameterResolved("path", false, string.Empty);
    var autoDetectionMode = parameters.GetParameterResolved("auto_detection_mode", false, string.Empty);
    var saveSuccessTo = parameters.GetParameterResolved("save_success_to", false);
    var saveErrorTo = parameters.GetParameterResolved("save_error_to", false);
    var saveResultTo = parameters.GetParameterResolved("save_result_to", false);
    var reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));

    try
    {
      // The success flag is written before detection runs, so a later exception reaches
      // HandleError with this variable already set to true.
      if (!string.IsNullOrEmpty(saveSuccessTo))
      {
        _engine.SetVariable(saveSuccessTo, true);
      }

      if (string.IsNullOrEmpty(path))
      {
        path = _engine.GetVariable<string>("r_sequence_path", string.Empty);
      }

      if (string.IsNullOrEmpty(autoDetectionMode))
      {
        // Null is the default passed here, so a missing config setting leaves the mode null when
        // it reaches GetSubmissionFormat.
        autoDetectionMode = _engine.Config.Get<string>("auto_detection_mode", null);
      }

      // Detection runs only when save_result_to names a variable; without one, the action sets the
      // success flag and does nothing else.
      if (!string.IsNullOrEmpty(saveResultTo))
      {
        _engine.SetVariable(saveResultTo,
                            _autoDetect.GetSubmissionFormat(path,
                                                            autoDetectionMode,
                                                            _engine.GetVariable("r_offline_validation", false),
                                                            _engine.Config.ConfigPath));
      }
    }
    catch (Exception ex)
    {
      _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, ex.Message, ex);
    }
  }
}
