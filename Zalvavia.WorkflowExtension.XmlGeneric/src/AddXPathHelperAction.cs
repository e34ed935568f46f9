/*
 * Registers an XPath expression under an identifier with the backbone manager, so later steps can
 * refer to it. The action only reads the two parameters and hands them to SetXPathHelper.
 */
using System.Collections.Generic;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.XmlGeneric
{
  public class AddXPathHelperAction : IWorkflowExtensionAction
  {
    private readonly IBackboneManager _backboneManager;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
      "xpath",
      "id"
    };

    public AddXPathHelperAction(IBackboneManager backboneManager)
    {
      _backboneManager = backboneManager;
    }

    public string Id => ActionIds.AddXPathHelper.ToString();
    public string Category => "XML";
    public string Subject => "General";
    public string Name => "Add XPath Helper";
    public string LicenseKey => "XML";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
      var xpath = parameters.GetParameterResolved("xpath", false, string.Empty);
      // Both values fall back to an empty string, which is passed on unchanged. id is read with
      // true as the second argument, xpath with false.
      var id = parameters.GetParameterResolved("id", true, string.Empty);

      _backboneManager.SetXPathHelper(id, xpath);
    }
  }
}
