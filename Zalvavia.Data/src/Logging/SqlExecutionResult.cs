namespace Zalvavia.Data.Logging
{
  /// <summary>
  /// The execution/result status of a command.
  /// </summary>
  public enum SqlExecutionResult
  {
    /// <summary>
    /// Zero value, so an unset result reads as Undefined. The other values are explicit and stay
    /// fixed if the members are reordered.
    /// </summary>
    Undefined = 0,

    /// <summary>
    /// A cusor has opened.
    /// </summary>
    CursorOpened = 1,

    /// <summary>
    /// The cursor has been fetched.
    /// </summary>
    CursorFetched = 2,

    /// <summary>
    /// The amount of records affected.
    /// </summary>
    RecordsAffected = 3,

    /// <summary>
    /// A scalar value, when not NULL.
    /// </summary>
    ScalarValue = 4,

    /// <summary>
    /// An exception occurred.
    /// </summary>
    Exception = 5
  }
}
