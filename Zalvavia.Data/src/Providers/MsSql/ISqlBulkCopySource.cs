using System.Data.SqlClient;

using Zalvavia.Data.Logging;
using Zalvavia.Data.Schema;

namespace Zalvavia.Data.Providers.MsSql
{
  // Handles special bulkCopy sources (mainly dump restores)
  internal interface ISqlBulkCopySource
  {
    /// <summary>
    /// Implementers push their own data through the SqlBulkCopy they are given.
    /// </summary>
    void Transfer( SqlBulkCopy bulkCopy );
  }
}
