/*
 * Ties the generic extension loader to the v1 contract and wraps each v1 extension in
 * WorkflowExtensionAdapter, so the engine works with them through its own extension interface.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Engine.Extensions.v1
{
    public class ExtensionLoader : Extensions.ExtensionLoader<ExtensionContracts.v1.IWorkflowExtension>
    {
        /// <summary>
        /// The logger comes from dependency injection when the factory creates this loader with
        /// ActivatorUtilities.
        /// </summary>
        public ExtensionLoader(ILogger<ExtensionLoader> logger)
            : base(logger)
        { }

        protected override Extensions.IWorkflowExtension Create(ExtensionContracts.v1.IWorkflowExtension extension)
            => new WorkflowExtensionAdapter(extension);
    }
}
