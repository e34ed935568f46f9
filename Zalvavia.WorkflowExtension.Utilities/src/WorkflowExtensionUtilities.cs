/*
 * Exposes this assembly's workflow actions to the engine. Initialize puts the host's engine, lock
 * provider and logger factory into a dependency-injection container together with local helpers,
 * builds it and returns the actions it resolves. Dispose releases that container.
 */
using System;
using System.Collections.Generic;
using Zalvavia.Workflow.Backbones.AutoDetect;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Utilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Utilities;

/// <summary>
/// Workflow Extension Utilities
/// </summary>
public sealed class WorkflowExtensionUtilities : IWorkflowExtension, IDisposable
{
    #region Public methods

    /// <inheritdoc />
    public IEnumerable<IWorkflowExtensionAction> Initialize(
        IWorkflowEngine engine,
        ILockProvider lockProvider,
        ILoggerFactory loggerFactory)
    {
        var collection = new ServiceCollection();
        // Host objects are registered as existing instances, so every resolved action shares the
        // engine, lock provider and logger factory given here.
        collection.AddSingleton(engine);
        collection.AddSingleton(lockProvider);
        collection.AddSingleton(loggerFactory);
        // As singletons, ZipUnzip and the auto-detector are created once per container and shared
        // by all actions that need them.
        collection.AddSingleton<ZipUnzip>();
        collection.AddSingleton<IAutoDetect, AutoDetect>();
        collection.AddLogging();
        collection.AddWorkflowActions(typeof(WorkflowExtensionUtilities).Assembly);
        _serviceProvider = collection.BuildServiceProvider();
        return _serviceProvider.GetServices<IWorkflowExtensionAction>();
    }

    /// <inheritdoc />
    public void Cleanup()
    {
    }

    /// <inheritdoc />
    public int GetMaxThreads()
    {
        return -1; // This extension does not block, so it can work in as many thread as possible.
    }

    /// <inheritdoc />
    public void InitializeThread(object param)
    {
    }

    /// <inheritdoc />
    public void FinalizeThread(object param)
    {
    }

    #endregion Public methods

    #region Public Classes

    /// <inheritdoc />
    public void Dispose()
    {
        // The null check covers Dispose being called before Initialize has built the provider.
        _serviceProvider?.Dispose();
    }

    #endregion Public Classes

    #region Private Fields

    private ServiceProvider _serviceProvider;

    #endregion Private Fields
}
