/*
 * Exception for a lock name with no matching lock; the name is kept and quoted in the message.
 */
namespace Zalvavia.Workflow.Engine.ExtensionContracts.v1
{
    public class LockNotFoundException : LockProviderException
    {
        public string Name { get; }

        public LockNotFoundException(string name) :
            base($"Lock \"{name}\" not found", null)
        {
            Name = name;
        }
    }
}
