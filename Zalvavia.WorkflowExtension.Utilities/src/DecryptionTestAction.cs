/*
 * Checks that the engine can decrypt the password parameter, and adds a finding under the action's
 * Subject text when it cannot.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using System.Collections.Generic;

namespace Zalvavia.Workflow.Extension.Utilities;

public class DecryptionTestAction : IWorkflowExtensionAction
{
  private readonly IWorkflowEngine _engine;

  public IEnumerable<string> Parameters { get; } = new HashSet<string>
  {
    "password"
  };

  public DecryptionTestAction(
      IWorkflowEngine engine)
  {
    _engine = engine;
  }

  public string Id => ActionIds.DecryptionTest.ToString();

  public string Category => "Tools and Utilities";

  public string Subject => "Internal Tests";

  public string Name => "Decryption Test";

  public string LicenseKey => "General";

  public void Execute(
      IWorkflowAction action,
      IActionParameters parameters)
  {
    var password = parameters.GetParameterResolved("password", false, string.Empty);
    // A result equal to the input counts as a failed decryption. When the two differ, nothing is
    // reported or stored.
    if (_engine.Decrypt(password).Equals(password))
    {
      _engine.Reporting.AddFinding(action, null, null, Subject, false, false, false, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_error_decrypting_password", "Error decrypting password!"));
    }
  }
}
