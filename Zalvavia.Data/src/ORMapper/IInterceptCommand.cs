using System;
using System.Data;

namespace Zalvavia.Data.ORMapper
{
  #region IInterceptCommand Interface
  /// <summary>
  /// Interface for intercepting create commands for objects.
  /// </summary>
  public interface IInterceptCommand
  {
    /// <summary>
    /// Called when a command is executed, which allows the interception of the command.
    /// </summary>
    /// <param name="transactionId">An Identifier for the transaction in which the command is executed.</param>
    /// <param name="entityType">The <see cref="Type" /> of object the command represents.</param>
    /// <param name="commandInfo">The type of command being intercepted.</param>
    /// <param name="dbCommand">The <see cref="IDbCommand" /> that is being executed.</param>
    void InterceptCommand( Guid transactionId, Type entityType, CommandInfo commandInfo, IDbCommand dbCommand );
  }

  #endregion
}
