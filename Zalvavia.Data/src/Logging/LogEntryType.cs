using System;

namespace Zalvavia.Data.Logging
{
  /// <summary>
  /// The type of log entry.
  /// </summary>
  public enum LogEntryType
  {
    /// <summary>
    /// Zero value, so an unset entry type reads as Undefined rather than as a real kind. The other
    /// values are explicit, so reordering or inserting members never changes their numbers.
    /// </summary>
    Undefined = 0,

    /// <summary>
    /// A CommandType describing a statement.
    /// </summary>
    CommandType = 1,

    /// <summary>
    /// Command text (full resolved SQL) of a statement.
    /// </summary>
    CommandText = 2,

    /// <summary>
    /// An input parameter bind-value of a statement.
    /// </summary>
    ParameterIn = 3,

    /// <summary>
    /// An output parameter bind-value of a statement.
    /// </summary>
    ParameterOut = 4,

    /// <summary>
    /// The execution type (Scalar, NonQuery, DataReader).
    /// </summary>
    ExecutionType = 5,

    /// <summary>
    /// Which library originated the call.
    /// </summary>
    Origin = 6,

    /// <summary>
    /// Elapsed execution time.
    /// </summary>
    ExecutionTime = 7,

    /// <summary>
    /// Transaction / unit-of-work identifier.
    /// </summary>
    TransactionId = 8,

    /// <summary>
    /// The execution result.
    /// </summary>
    Result = 9,

    /// <summary>
    /// The raised exception, if any.
    /// </summary>
    Exception = 10,

    /// <summary>
    /// Final summary entry for the statement.
    /// </summary>
    Final = 11
  }
}
