/*
 * Builds a generic host from appsettings.json, shared settings and the workflow engine, then sets
 * up logging from the parsed command-line arguments. It resolves the worker and applies config
 * settings before command-line parameters. After a successful start it polls every 100 ms until
 * completion, cleans the temp folder, and waits for input unless auto-close is set.
 */
using System;
using System.IO;
using System.Threading;
using Zalvavia.Workflow.Common.Extensions;
using Zalvavia.Workflow.Engine;
using Zalvavia.Workflow.Engine.Logging;
using Zalvavia.Workflow.Engine.Utils;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace JobWorkerConsole;

internal class Program
{
    private static void Main(string[] args)
    {
        Console.OutputEncoding = System.Text.Encoding.UTF8;
        var parameters = StringArrayExtensions.ParseCommandLineArgs(args, null);
        var builder = Host.CreateApplicationBuilder(args);
        builder.Logging.ClearProviders();
        // Settings are looked up next to the executing assembly, not in the current working
        // directory.
        builder.Configuration.SetBasePath(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location));
        builder.Configuration.AddJsonFile("appsettings.json");
        builder.Configuration.AddSharedAppSettings();
        builder.Services.AddWorkflowEngine(builder.Configuration, false);
        builder.Services.AddSingleton<IJobWorkerConsole, JobWorkerConsole>();
        using var host = builder.Build();
        host.Services.GetRequiredService<ILogManager>().Configure(parameters, null, true, true);
        Zalvavia.Workflow.Common.Configuration.IConfiguration appConfig;
        IJobWorkerConsole service;
        try
        {
            appConfig = host.Services.GetRequiredService<Zalvavia.Workflow.Common.Configuration.IConfiguration>();
            service = host.Services.GetRequiredService<IJobWorkerConsole>();
            service.ApplyConfigSettings();
            service.ApplyCommandLineParameters(parameters);
        }
        catch (ArgumentException ex)
        {
            Console.WriteLine("Error: Error in initialization. " + ex.Message);
            throw;
        }
        var success = false;
        try
        {
            success = service.StartProcessing();
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error: Error in profile processing. " + ex.Message);
        }
        if (success)
        {
            // If IsCompleted never turns true, this loop never ends.
            while (!service.IsCompleted)
            {
                Thread.Sleep(100);
            }
        }
        appConfig.CleanupTempFolder();
        if (service.IsAutoClose)
        {
            return;
        }
        Console.Write("Press any key to exit.");
        Console.Read();
        Console.Read();
    }
}
