/*
 * Contract for creating a disposable host from an id and listener.
 */
using System;

namespace Zalvavia.Workflow.Engine.API;

public interface IApiHostFactory
{
    IDisposable Create(string id, IWorkflowEngineListener baseListener);
}
