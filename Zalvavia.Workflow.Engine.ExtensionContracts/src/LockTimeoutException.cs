/*
 * Exception for a lock not obtained in time; it keeps the lock name and directory path, quotes
 * both in the message and wraps the underlying error.
 */
using System;

namespace Zalvavia.Workflow.Engine.ExtensionContracts.v1
{
    public class LockTimeoutException : LockProviderException
    {
        public string Name { get; }
        public string Path { get; }

        public LockTimeoutException(string name, string path, Exception innerException) :
            base($"Could not obtain lock \"{name}\" in directory \"{path}\" in time", innerException)
        {
            Name = name;
            Path = path;
        }
    }
}
