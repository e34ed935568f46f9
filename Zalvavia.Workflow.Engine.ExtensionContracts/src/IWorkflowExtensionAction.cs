/*
 * One action an extension offers: id, category, subject and name, its parameter names, a license
 * key, and Execute, which receives the workflow action and its parameters.
 */
using System.Collections.Generic;

namespace Zalvavia.Workflow.Engine.ExtensionContracts.v1
{
    public interface IWorkflowExtensionAction
    {
        string Id { get; }

        string Category { get; }

        string Subject { get; }

        string Name { get; }

        IEnumerable<string> Parameters { get; }

        string LicenseKey { get; }

        void Execute(IWorkflowAction action, IActionParameters parameters);
    }
}
