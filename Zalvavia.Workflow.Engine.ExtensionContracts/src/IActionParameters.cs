/*
 * Parameters passed to an extension action's Execute, plus a second parameter set that can be
 * modified.
 */
namespace Zalvavia.Workflow.Engine.ExtensionContracts.v1
{
    public interface IActionParameters : IParameters
    {
        IModParameters ModParams { get; }
    }
}
