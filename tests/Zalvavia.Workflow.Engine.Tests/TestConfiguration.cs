using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Zalvavia.Configuration;
using Zalvavia.Workflow.Common.Configuration;
using Zalvavia.Workflow.Engine.Configuration;
using Zalvavia.Workflow.Engine.Licensing;
using Zalvavia.Workflow.Engine.Testing;

namespace Zalvavia.Workflow.Engine.Tests;

/// <summary>
/// The tests' configuration double: the engine's own SystemXmlConfiguration over the test config
/// root, injected by the tests in place of the registered one. It reports no version.xml failure,
/// since the tests have no version.xml signed with the maker's key; the licence double stands for
/// the rest of the gate. Registered by the tests only.
/// </summary>
public sealed class TestConfiguration(ILogger<SystemXmlConfiguration> logger, Context context, IConfigFileSystem configFileSystem, ILocalization localization)
    : SystemXmlConfiguration(logger, context, configFileSystem, localization), Common.Configuration.IConfiguration
{
    public new EngineAuthorizationException? EngineAuthorizationException => null;

    /// <summary>The tests' gate: their licence and configuration doubles.</summary>
    public static void Register(IServiceCollection services)
    {
        services.AddSingleton<ILicense, TestLicense>();
        services.AddSingleton<Common.Configuration.IConfiguration>(provider => ActivatorUtilities.CreateInstance<TestConfiguration>(provider, Context.Automator));
    }

    public static EngineHarness CreateHarness() => new(Register);
}
