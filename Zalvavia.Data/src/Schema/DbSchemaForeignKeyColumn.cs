/*
 * One column of a foreign key, naming the referenced column it maps to.
 */
namespace Zalvavia.Data.Schema
{
    [ObjectType(DbSchemaObjectType.ForeignKeyColumn)]
    public class DbSchemaForeignKeyColumn : DbSchemaBase
    {
        [ObjectProperty]
        public string RefColumn { get; internal set; }
    }
}
