/*
 * Exception for a lock directory that could not be created; it keeps the path, puts it in the
 * message and wraps the underlying error.
 */
using System;

namespace Zalvavia.Workflow.Engine.ExtensionContracts.v1
{
    public class CreateLockDirectoryException : LockProviderException
    {
        public string Path { get; }

        public CreateLockDirectoryException(
            string path,
            Exception innerException) :
            base($"Error creating lock directory \"{path}\"", innerException)
        {
            Path = path;
        }
    }
}
