namespace Zalvavia.Data.Logging
{
  /// <summary>
  /// - Scalar: A scalar query is about to be executed.
  /// - NonQuery: A non-query command (e.g. stored procedure call) is about to be executed.
  /// - DataReader: A Command is about to execute a query returning rows.
  /// </summary>
  public enum SqlExecutionType
  {
    /// <summary>
    /// Zero value, so an unset execution type reads as Undefined.
    /// </summary>
    Undefined = 0,

    Scalar = 1,
    NonQuery = 2,
    DataReader = 3
  }
}
