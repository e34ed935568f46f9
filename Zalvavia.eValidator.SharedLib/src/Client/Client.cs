/*
 * Holds a process-wide .NET generic host and the services the client takes from it, all in static
 * fields shared with subclasses. BuildServices must run first: it builds the host with shared app
 * settings, logging, the workflow engine and three singleton registrations, then stores Host and
 * ServiceProvider. InitializeServices reads Host directly, sets up the engine for one job, fills
 * the static client fields and hands the parsed arguments to the caller's start function. A
 * failure in either step is shown in an error message box and not rethrown. Shutdown disposes the
 * host.
 */
using Zalvavia.Workflow.Backbones.AutoDetect;
using Zalvavia.Workflow.Common.Extensions;
using Zalvavia.Workflow.Engine;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Engine.Extensions.v1;
using Zalvavia.Workflow.Engine.Logging;
using Zalvavia.Workflow.Engine.Utils;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Zalvavia.eValidator.SharedLib.Client
{
    public class Client
    {
        protected static IServiceProvider ServiceProvider;
        protected static IHost Host;

        protected static IEngineContainer ClientEngine;
        protected static Utilities.IUtility ClientUtility;
        protected static IAutoDetect ClientAutoDetect;
        protected static ILogger ClientLogger;

        public static IEngineContainer CreateProfileContainer()
        {
            // Returns null while BuildServices has not stored a provider; once it has, a missing
            // registration throws.
            return ServiceProvider?.GetRequiredService<IEngineContainer>();
        }

        public static ILogger<T> CreateLogger<T>()
        {
            return ServiceProvider?.GetRequiredService<ILogger<T>>();
        }

        public static void BuildServices(string[] arguments)
        {
            try
            {
                var builder = Microsoft.Extensions.Hosting.Host.CreateApplicationBuilder(arguments);

                builder.Configuration.AddSharedAppSettings();

                // Apply Logging:
                builder.Services.AddLogging();
                builder.Services.AddWorkflowEngine(builder.Configuration, true);
                builder.Services.AddSingleton<Utilities.IUtility, Utilities.Utility>();
                builder.Services.AddSingleton<IAutoDetect, AutoDetect>();
                builder.Services.AddSingleton<IWorkflowEngine, WorkflowEngineAdapter>();
                Host = builder.Build();

                ServiceProvider = Host.Services;
            }
            catch (Exception ex)
            {
                // The exception is swallowed here, so Host stays null and a later
                // InitializeServices fails on Host and shows its own message box.
                MessageBox.Show(ex.Message, "ZALVAVIA eValidator", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        public static void InitializeServices<T>(string[] arguments, Action<Dictionary<string, string>> startClientFunction)
        {
            try
            {
                var parsedArgs = arguments.ParseCommandLineArgs();

                ClientEngine = Host.Services.GetRequiredService<IEngineContainer>();

                string jobId;

                // A caller-supplied r_job_id is used as given; without one, a new GUID in N format
                // is used (32 hex digits, no hyphens).
                if (!parsedArgs.TryGetValue("r_job_id", out jobId))
                {
                    jobId = Guid.NewGuid().ToString("N");
                }

                ClientEngine.Initialize(jobId);

                // ActivatorUtilities creates a new Utility instead of returning the singleton
                // registered in BuildServices, passing the initialized ClientEngine explicitly and
                // resolving any other constructor parameters from the container.
                ClientUtility = ActivatorUtilities.CreateInstance<Utilities.Utility>(Host.Services, [ClientEngine]);

                ClientAutoDetect = Host.Services.GetRequiredService<IAutoDetect>();

                ClientLogger = Host.Services.GetRequiredService<ILogger<T>>();
                // Logging is configured from the parsed arguments before the start function runs,
                // so the client starts with that configuration in place.
                Host.Services.GetRequiredService<ILogManager>().Configure(commandLineArgs: parsedArgs);

                // Invoked last, after every static client field has been set.
                startClientFunction.Invoke(parsedArgs);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "ZALVAVIA eValidator", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }

        protected static void Shutdown()
        {
            Host?.Dispose();
        }

    }
}
