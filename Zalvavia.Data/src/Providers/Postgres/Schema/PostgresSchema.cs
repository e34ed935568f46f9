/*
 * Represents a Postgres schema whose creation statement does nothing if the schema already exists.
 */
using Zalvavia.Data.Schema;

namespace Zalvavia.Data.Providers.Postgres.Schema
{
    [ObjectType(DbSchemaObjectType.Schema)]
    public class PostgresSchema : DbSchema
    {
        public override string TryCreateSchemaSql => "CREATE SCHEMA IF NOT EXISTS " + ToQE(Name) + ";";
    }
}
