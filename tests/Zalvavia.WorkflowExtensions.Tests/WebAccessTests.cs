using Zalvavia.Testing;
using Zalvavia.Workflow.Engine.Testing;
using Zalvavia.Workflow.Engine.Tests;
using Xunit;
using static Zalvavia.WorkflowExtensions.Tests.GeneralTests;
using static Zalvavia.WorkflowExtensions.Tests.UtilitiesTests;

namespace Zalvavia.WorkflowExtensions.Tests;

/// <summary>
/// The WebAccess extension through the engine in a solution context: a custom form's values
/// come from SubmissionValidationServices (the services stand-in) for the job's session.
/// </summary>
public sealed class WebAccessTests : IDisposable
{
    private const string CustomForm = "485e982c-622f-499d-a8f5-393a97a65b7a";

    // Started before the harness (an instance field, set in order), so that the engine finds servicehosts.xml.
    private readonly ServicesStandIn _standIn = SharedStandIn.Instance;

    private readonly EngineHarness _harness = TestConfiguration.CreateHarness();

    public void Dispose() => _harness.Dispose();

    [Fact]
    public void Job_reads_the_custom_form_of_its_session_and_an_unknown_session_is_an_error()
    {
        var session = Guid.NewGuid().ToString("N");
        _standIn.Server.Submissions.ValidationSessions[session] = new()
        {
            ["form"] = new() { ["p_country"] = ["DE", "FR"], ["p_dossier"] = ["D-17"] },
        };
        var (run, variables) = RunJob(_harness, ["p_country", "p_dossier", "p_form_ok", "p_none_ok", "p_none_error"],
        [
            Rule("form", CustomForm, ("separator", ";"), ("save_success_to", "p_form_ok")),
            Rule("none", CustomForm, ("session_id", "unknown-" + session), ("save_success_to", "p_none_ok"), ("save_error_to", "p_none_error"), ("report_error", "true")),
        ], $"/r_session_id:{session}");

        Assert.Equal(("DE;FR", "D-17", "true"), (variables["p_country"], variables["p_dossier"], variables["p_form_ok"]));
        Assert.Equal("False", variables["p_none_ok"]);
        Assert.StartsWith("Could not get custom form values:", variables["p_none_error"]);
        Assert.Single(Findings(run, "none"));
    }
}
