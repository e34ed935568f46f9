/*
 * Builds a dependency injection container for the extension and hands the engine the workflow
 * actions registered from this assembly. Initialize registers the engine services, then picks
 * either an HTTP client for the submission validation services in a solution context or a stub
 * that throws otherwise. It builds the provider and resolves every registered
 * IWorkflowExtensionAction. The provider is kept so Dispose can release it; if Initialize has not
 * run, Dispose does nothing.
 */
using System;
using System.Collections.Generic;
using Zalvavia.Api.Extensions;
using Zalvavia.Configuration;
using Zalvavia.SubmissionValidationServices.API.Client.v6;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Utilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.WebAccess;

public sealed class WorkflowExtensionWebAccess : IWorkflowExtension, IDisposable
{
    private ServiceProvider? _serviceProvider;

    public IEnumerable<IWorkflowExtensionAction> Initialize(IWorkflowEngine engine, ILockProvider lockProvider, ILoggerFactory loggerFactory)
    {
        var serviceCollection = new ServiceCollection();
        serviceCollection.AddSingleton(engine);
        serviceCollection.AddSingleton(lockProvider);
        serviceCollection.AddSingleton(loggerFactory);
        // Registering the engine, lock provider and logger factory first lets the action classes
        // receive them through their constructors.
        serviceCollection.AddWorkflowActions(typeof(WorkflowExtensionWebAccess).Assembly);

        if (engine.Config.IsSolutionContext)
        {
            serviceCollection.AddSingleton<IConfigFileSystem>(new LocalConfigFileSystem(ZalvaviaConfigFolder.Path));
            serviceCollection.ConfigureZalvaviaSystemClient();
            serviceCollection.AddZalvaviaHttpClient<ISubmissionValidationServicesClient, SubmissionValidationServicesClient>("SubmissionValidationServices");
        }
        else
        {
            serviceCollection.AddSingleton<ISubmissionValidationServicesClient, SubmissionValidationServicesClientNoFoundation>();
        }

        serviceCollection.AddLogging();

        _serviceProvider = serviceCollection.BuildServiceProvider();
        // Actions are resolved from the provider, so CustomFormAction gets the engine and
        // whichever client was chosen above.
        return _serviceProvider.GetServices<IWorkflowExtensionAction>();
    }

    public void Cleanup()
    {
    }

    public int GetMaxThreads() => -1;

    public void InitializeThread(object param)
    {
    }

    public void FinalizeThread(object param)
    {
    }

    public void Dispose()
    {
        _serviceProvider?.Dispose();
    }
}
