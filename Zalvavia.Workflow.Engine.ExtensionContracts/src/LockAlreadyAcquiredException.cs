/*
 * Exception for a named lock that is already acquired; it keeps the name for callers and passes no
 * inner exception.
 */
namespace Zalvavia.Workflow.Engine.ExtensionContracts.v1
{
    public class LockAlreadyAcquiredException : LockProviderException
    {
        public string Name { get; }

        public LockAlreadyAcquiredException(string name) :
            base($"Lock \"{name}\" already acquired", null)
        {
            Name = name;
        }
    }
}
