/*
 * Starts an ASP.NET Core host that serves the engine's versioned controllers to local clients,
 * keyed by the caller's id. Create registers the caller's logger factory and engine listener as
 * singletons for the controllers to receive. It starts the host without blocking and returns it as
 * an IDisposable, so the caller owns its lifetime. An environment variable read once in the
 * constructor turns on a mode that also opens a localhost TCP port.
 */
using System;
using System.IO;
using System.Reflection;

using Zalvavia.Api.Extensions;
using Zalvavia.Workflow.Common;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.Server.Kestrel.Core;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Zalvavia.Workflow.Engine.API
{
    public class ApiHostFactory : IApiHostFactory
    {
        private readonly ILoggerFactory _loggerFactory;

        internal const string PipeNamePattern = @"ZALVAVIA\WorkflowEngine\{0}";

        private readonly bool _clientGenerationMode;

        /// <summary>
        /// Unix socket directory under the user's temp path, e.g. /tmp/ZALVAVIA/WorkflowEngine when
        /// the temp path is /tmp/.
        /// </summary>
        internal static readonly string _unixSocketBasePath = Path.Combine(Path.GetTempPath(), "ZALVAVIA", "WorkflowEngine");

        public ApiHostFactory(ILoggerFactory loggerFactory)
        {
            _loggerFactory = loggerFactory;
            _clientGenerationMode = StringExtensions.ToBool(Environment.GetEnvironmentVariable("WorfklowEngineClientGenerationMode"));
        }

        public IDisposable Create(string id, IWorkflowEngineListener baseListener)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                ApplicationName = Assembly.GetExecutingAssembly().FullName,
            });

            // use named pipe for Windows
            // use unix socket for others
            builder.WebHost.ConfigureKestrel(serverOptions =>
            {
                // This TCP listener is added on top of the pipe or socket below, not instead of
                // it.
                if (_clientGenerationMode)
                {
                    serverOptions.ListenLocalhost(8123);
                }

                if (OperatingSystem.IsWindows())
                {
                    // For example, id "abc" gives the pipe name ZALVAVIA\WorkflowEngine\abc.
                    serverOptions.ListenNamedPipe(string.Format(PipeNamePattern, id));
                }
                else
                {
                    Directory.CreateDirectory(_unixSocketBasePath);
                    var pipePath = Path.Combine(_unixSocketBasePath, id);
                    // A socket file left at this path would make the bind fail, so it is removed
                    // before listening.
                    if (File.Exists(pipePath))
                    {
                        File.Delete(pipePath);
                    }

                    serverOptions.ListenUnixSocket(pipePath);
                }
            });

            // add log provider for ASP.NET Core logging
            builder.Logging.ClearProviders();

			// This is the last registration for ILoggerFactory, so framework components and
			// controllers resolve the caller's factory.
			builder.Services.AddSingleton(_loggerFactory);
            builder.Services.AddRouting(options => options.LowercaseUrls = true);
            builder.Services.AddSingleton(baseListener);
            builder.Services.AddZalvaviaApiVersioning().AddZalvaviaApiSpec("api", "WorkflowEngine", null).AddVersions(1);
			
			// The request models leave unset strings null (e.g. GetVariableRequest.DefaultValue): under the
			// build's nullable annotations they are not taken as required.
			builder.Services.AddControllers(options => options.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true);
	        builder.Services.AddEndpointsApiExplorer();
            
            var webApp = builder.Build();

            webApp.UseZalvaviaApiSpec();
            webApp.UseRouting();
            webApp.MapControllers();
            // Start returns once the listeners are bound; requests are served in the background
            // until the returned host is disposed.
            webApp.Start();

            // In this mode Create never returns: it waits for a key on the console and then ends
            // the whole process with exit code 0.
            if (_clientGenerationMode)
            {
                Console.WriteLine("Press any key to shutdown the web server.");
                Console.ReadKey();
                Environment.Exit(0);
            }

            return webApp;
        }
    }
}
