/*
 * Exception with a fixed message and no inner exception, raised when a lock name is missing.
 */
namespace Zalvavia.Workflow.Engine.ExtensionContracts.v1
{
    public class LockNameMissingException : LockProviderException
    {
        public LockNameMissingException() :
            base("Missing lock name", null)
        { }
    }
}
