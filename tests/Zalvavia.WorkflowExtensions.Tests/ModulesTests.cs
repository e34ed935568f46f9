/*
 * Checks that the Modules extension runs a profile stored under profiles/AutomatorModules: input
 * variables are passed in, and outputs are mapped back to the caller's variables. A missing module
 * name is also reported as a finding.
 */
using System.Xml.Linq;
using Xunit;
using Zalvavia.Workflow.Engine.Testing;
using Zalvavia.Workflow.Engine.Tests;
using static Zalvavia.WorkflowExtensions.Tests.GeneralTests;

namespace Zalvavia.WorkflowExtensions.Tests;

public class ModulesTests : IDisposable
{
    // The Modules extension's InvokeModule and General's SetVariable action ids.
    private const string InvokeModule = "7fe5c1fd-c590-4048-bbf2-b03c4f169a83", SetVariable = "f17195ad-44f0-4b71-b1f9-4ed579c79877";

    private readonly EngineHarness _harness = TestConfiguration.CreateHarness();

    public void Dispose() => _harness.Dispose();

    [Fact]
    public void Job_invokes_a_module_profile_that_sets_a_variable()
    {
        // A module is a profile whose second group is its implementation; the profile finds it by
        // its bare name in AutomatorModules beside itself.
        var module = XDocument.Parse(Profile(Rule("greet", SetVariable, ("variable", "p_mo_greeting"), ("value", "hello {{p_mi_name}}"))));
        // Profile emits a single group, so an empty "interface" group is inserted before it to
        // make the SetVariable rule's group the second one.
        module.Root!.Element("group")!.AddBeforeSelf(new XElement("group", new XAttribute("guid", "interface")));
        _harness.WriteFile("profiles/AutomatorModules/greet.xml", module.ToString());

        // p_mi_name sets the module's input. The p_mo_greeting parameter names the caller
        // variable, p_greeting, that receives the module's output.
        Run(_harness,
            Rule("invoke", InvokeModule, ("#automator_module", "greet.xml"), ("p_mi_name", "world"), ("p_mo_greeting", "p_greeting"), ("save_success_to", "p_invoked")),
            WriteOut(_harness, "{{p_greeting}}|{{p_invoked}}"));

        Assert.Equal("hello world|True", ReadOut(_harness));
    }

    [Fact]
    public void Invoking_without_a_module_file_reports_the_error()
    {
        // An empty module name leaves the invoke rule with no module file to load.
        var (_, report) = Run(_harness,
            Rule("invoke", InvokeModule, ("#automator_module", ""), ("save_success_to", "p_invoked"), ("save_error_to", "p_error"), ("report_error", "true")),
            WriteOut(_harness, "{{p_invoked}}|{{p_error}}"));

        Assert.StartsWith("False|", ReadOut(_harness));
        // report_error makes the failure a finding as well, and its text names the
        // AutomatorModules folder.
        Assert.Contains("AutomatorModules", Assert.Single(Findings(report, "invoke")));
    }
}
