/*
 * A parameter set that can be changed: keys are set, and removal returns an object.
 */
namespace Zalvavia.Workflow.Engine.ExtensionContracts.v1
{
    public interface IModParameters : IParameters
    {
        object Remove(string key);
        void Set(string key, object value);
    }
}
