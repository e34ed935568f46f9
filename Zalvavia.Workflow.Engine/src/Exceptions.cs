/*
 * Defines engine-side exception types that derive from the v1 extension contract exceptions and
 * pass their constructor arguments straight to those base constructors.
 */
using System;

namespace Zalvavia.Workflow.Engine
{
    /// <summary>
    /// LockProviderException
    /// </summary>
    public class LockProviderException : ExtensionContracts.v1.LockProviderException
    {
        /// <summary>
        /// Being internal, this constructor lets only code in this assembly create the exception,
        /// unlike the public constructor of CreateLockDirectoryException below.
        /// </summary>
        internal LockProviderException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// CreateLockDirectoryException
    /// </summary>
    public class CreateLockDirectoryException : ExtensionContracts.v1.CreateLockDirectoryException
    {
        /// <inheritdoc />
        public CreateLockDirectoryException(string path, Exception innerException) : base(path, innerException)
        {
        }
    }
}
