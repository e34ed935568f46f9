/*
 * Defines an exception whose only constructor needs a message and the underlying inner exception.
 */
using System;

namespace Zalvavia.Workflow.Engine.ExtensionContracts.v1;

public class LockProviderException : Exception
{
    public LockProviderException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
