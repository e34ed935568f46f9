using System.Text;
using System.Xml.Linq;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Zalvavia.Configuration;
using Zalvavia.Workflow.Common.Extensions;
using Zalvavia.Workflow.Engine;
using Zalvavia.Workflow.Engine.Logging;

namespace Zalvavia.Workflow.Engine.Testing;

/// <summary>
/// Runs the workflow engine in the test process as JobWorkerConsole does: the services come from
/// AddWorkflowEngine with the console's appsettings.json, then the test registers its own licence
/// (and configuration) doubles through <c>register</c>. The configuration root (ZALVAVIA_CONFIG) is
/// a temporary copy of the repository's config/ folder, made once per process. The engine finds the
/// extension DLLs built beside the test (Extensions/, see JobWorkerConsole's CopyExtensions.targets) as it finds
/// them beside the console.
/// </summary>
public sealed class EngineHarness : IDisposable
{
    private static readonly Lazy<string> ConfigCopy = new(CreateConfigCopy);
    private static readonly object ConsoleLock = new();

    public static string ConfigRoot => ConfigCopy.Value;

    public ServiceProvider Services { get; }

    /// <summary>Folder for the files a test writes (profiles, applications, reports).</summary>
    /// <remarks>With capitals, as a user's paths have them: the engine keeps their case.</remarks>
    public string WorkFolder { get; } = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "Zalvavia-Engine-Test-" + Guid.NewGuid().ToString("N"))).FullName;

    public EngineHarness(Action<IServiceCollection> register)
    {
        var configuration = new ConfigurationBuilder().AddJsonFile(Path.Combine(ConfigRoot, "appsettings.json")).Build();
        var services = new ServiceCollection();
        services.AddWorkflowEngine(configuration, false);
        register(services);
        Services = services.BuildServiceProvider();
        Services.GetRequiredService<ILogManager>().Configure(new Dictionary<string, string>(), null, true, true);
    }

    /// <summary>A new engine, as the console gets one.</summary>
    public IEngineContainer CreateEngine() => Services.GetRequiredService<IEngineContainer>();

    /// <summary>Writes a file below the work folder and returns its full path.</summary>
    public string WriteFile(string relativePath, string content)
    {
        var path = Path.Combine(WorkFolder, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, content);
        return path;
    }

    /// <summary>
    /// Runs a profile on an application folder through JobWorkerConsole with the console's
    /// command-line arguments (/profile, /application, /report, /batch_mode plus <paramref name="arguments"/>)
    /// and waits for the report.
    /// </summary>
    public JobRun RunJob(string profilePath, string applicationFolder, params string[] arguments)
    {
        var reportBase = Directory.CreateDirectory(Path.Combine(WorkFolder, "reports", Guid.NewGuid().ToString("N"))).FullName;
        var parameters = new[] { $"/profile:{profilePath}", $"/application:{applicationFolder}", $"/report:{reportBase}", "/batch_mode" }
            .Concat(arguments).ToArray().ParseCommandLineArgs();

        lock (ConsoleLock)
        {
            var output = new StringWriter();
            var previousOut = Console.Out;
            var previousContext = SynchronizationContext.Current;
            Console.SetOut(TextWriter.Synchronized(output));
            // As in the console process: no synchronization context, so the background worker
            // reports its completion on the thread pool, not to the blocked test thread.
            SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                using var console = ActivatorUtilities.CreateInstance<global::JobWorkerConsole.JobWorkerConsole>(Services, CreateEngine());
                console.ApplyConfigSettings();
                console.ApplyCommandLineParameters(parameters);
                var started = console.StartProcessing();
                var deadline = DateTime.UtcNow.AddMinutes(2);
                while (started && !console.IsCompleted && DateTime.UtcNow < deadline)
                    Thread.Sleep(50);

                return new JobRun(started, console.IsCompleted, output.ToString(), reportBase);
            }
            finally
            {
                Console.SetOut(previousOut);
                SynchronizationContext.SetSynchronizationContext(previousContext);
            }
        }
    }

    public void Dispose()
    {
        Services.Dispose();
        try
        {
            Directory.Delete(WorkFolder, true);
        }
        catch (IOException)
        {
        }
    }

    private static string CreateConfigCopy()
    {
        var source = Path.Combine(AppContext.BaseDirectory, "config");
        var root = Directory.CreateTempSubdirectory("zalvavia-config-").FullName;
        foreach (var file in Directory.EnumerateFiles(source, "*", SearchOption.AllDirectories))
        {
            var target = Path.Combine(root, Path.GetRelativePath(source, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(file, target);
        }

        Environment.SetEnvironmentVariable(ZalvaviaConfigFolder.EnvironmentVariableName, root);
        AppDomain.CurrentDomain.ProcessExit += (_, _) => Directory.Delete(root, true);
        return root;
    }
}

/// <summary>
/// What a JobWorkerConsole run printed and wrote: the console lines and the report it names.
/// </summary>
public sealed record JobRun(bool Started, bool Completed, string Output, string ReportBase)
{
    public IEnumerable<string> Lines => Output.Split('\n').Select(line => line.TrimEnd('\r'));

    /// <summary>The value of the first "Key:value" line, or null.</summary>
    public string? Line(string key) => Lines.FirstOrDefault(line => line.StartsWith(key + ":"))?[(key.Length + 1)..];

    public string HtmlReportPath => Line("Report") ?? throw new InvalidOperationException("No report was written:\n" + Output);

    public string ReportFolder => Path.GetDirectoryName(HtmlReportPath)!;

    public string Html => File.ReadAllText(HtmlReportPath, Encoding.UTF8);

    public XDocument XmlReport => XDocument.Load(Directory.EnumerateFiles(ReportFolder, "*.xml").Single(path => !path.EndsWith("profile.xml")));
}
