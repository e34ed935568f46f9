/*
 * Names a provider and yields dictionary definitions per object type and qualified parent.
 */
using System.Collections.Generic;

namespace Zalvavia.Data.Schema
{
  public interface IDbSchemaSource
  {
    DbProvider Provider { get; }

    IEnumerable<Dictionary<string, object>> GetObjectDefinitions( DbSchemaObjectType objectType, string qualifiedParent );
  }
}
