/*
 * One column of an index with its Ordinal position; only subclasses can construct it.
 */
namespace Zalvavia.Data.Schema
{
    [ObjectType(DbSchemaObjectType.IndexColumn)]
    public class DbSchemaIndexColumn : DbSchemaBase
    {
        [ObjectProperty]
        public int Ordinal { get; internal set; }


        protected DbSchemaIndexColumn()
        {
        }
    }
}
