using Xunit;
using Zalvavia.Workflow.Engine.Testing;
using Zalvavia.Workflow.Engine.Tests;
using static Zalvavia.WorkflowExtensions.Tests.GeneralTests;

namespace Zalvavia.WorkflowExtensions.Tests;

/// <summary>
/// The JsonGeneric job (a profile escaping a string) runs in Zalvavia.Workflow.Engine.Tests' JobTests;
/// here the escaping rules it rests on.
/// </summary>
public class JsonGenericTests : IDisposable
{
    private const string EscapeJson = "{24FDF41-FB2B-46E9-B4F5-0CF62C93B1A5}";

    private readonly EngineHarness _harness = TestConfiguration.CreateHarness();

    public void Dispose() => _harness.Dispose();

    [Fact]
    public void Backslashes_are_escaped_before_quotes_and_control_characters_and_a_missing_target_is_harmless()
    {
        var (run, _) = Run(_harness,
            Rule("escape", EscapeJson, ("json_string", "C:\\dir\\\"x\"\n\ty"), ("save_value_to_variable", "p_json")),
            Rule("no_target", EscapeJson, ("json_string", "x")),
            WriteOut(_harness, "{{p_json}}"));

        Assert.Equal("C:\\\\dir\\\\\\\"x\\\"\\n\\ty", ReadOut(_harness));
        Assert.Equal("1:0;3:0;", run.Line("Results"));
    }
}
