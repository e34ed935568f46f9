using Zalvavia.Data.Schema;

namespace Zalvavia.Data
{
  /// <summary>
  /// The target DBMS family for this backend.
  /// </summary>
  public enum DbProvider
  {
    /// <summary>
    /// Oracle.
    /// </summary>
    Oracle = 1,

    /// <summary>
    /// Microsoft SQL Server.
    /// </summary>
    MsSql = 2,

    /// <summary>PostgreSQL.</summary>
    Postgres = 3
  }
}
