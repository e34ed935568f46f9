using Zalvavia.Testing;
using Zalvavia.Workflow.Engine.Testing;

namespace Zalvavia.WorkflowExtensions.Tests;

/// <summary>
/// The services stand-in of this test process, started once on first use with its example data
/// (stubs/ZalvaviaServices/example-data.json): it writes servicehosts.xml
/// into the shared config root, so a test class reads <see cref="Instance"/> before it builds its
/// engine harness (a static field does). It runs until the process ends.
/// </summary>
internal static class SharedStandIn
{
    private static readonly Lazy<ServicesStandIn> StandIn = new(() => new ServicesStandIn(EngineHarness.ConfigRoot, ServicesStandIn.ExampleData));

    public static ServicesStandIn Instance => StandIn.Value;
}
