namespace Zalvavia.Data.Logging
{
  /// <summary>
  /// Identifies the source subsystem that triggered a log event.
  /// </summary>
  public enum LogOrigin
  {
    /// <summary>
    /// Zero value, so an unassigned origin reads as Undefined.
    /// </summary>
    Undefined = 0,

    /// <summary>
    /// ORMapper
    /// </summary>
    ORMapper = 1,

    /// <summary>
    /// DBConnector
    /// </summary>
    DbConnector = 2,

    /// <summary>
    /// Other sources.
    /// </summary>
    Other = 3
  }
}
