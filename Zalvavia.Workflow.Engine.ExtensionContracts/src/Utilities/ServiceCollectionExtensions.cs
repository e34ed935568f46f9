using System.Linq;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;

namespace Zalvavia.Workflow.Engine.ExtensionContracts.v1.Utilities
{
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Finds types in the given assembly implementing <see cref="IWorkflowExtensionAction"/> and adds singleton services
        /// for them, which hooks them into the DI system.
        /// </summary>
        /// <param name="services"></param>
        /// <param name="assembly">The assembly to scan</param>
        /// <returns>The same service collection, so calls can be chained.</returns>
        public static IServiceCollection AddWorkflowActions(this IServiceCollection services, Assembly assembly)
        {
            // GetTypes can throw ReflectionTypeLoadException when some types fail to load, so one
            // bad type stops the whole scan.
            var actionTypes = assembly.GetTypes()
                .Where(x =>
                    x != null &&
                    !x.IsAbstract &&
                    x.IsClass &&
                    typeof(IWorkflowExtensionAction).IsAssignableFrom(x));

            // Each action is registered against the interface rather than its own type, so it is
            // resolved only as part of an IEnumerable of IWorkflowExtensionAction and every action
            // is one shared instance.
            foreach (var actionType in actionTypes)
                services.AddSingleton(typeof(IWorkflowExtensionAction), actionType);
            return services;
        }
    }
}
