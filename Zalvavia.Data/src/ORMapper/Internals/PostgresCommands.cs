/*
 * Builds PostgreSQL query text for an entity: a SELECT with an optional WHERE, ORDER BY and
 * LIMIT/OFFSET paging, plus a RETURNING clause that names the entity's auto-key field.
 */
using System.Linq;

namespace Zalvavia.Data.ORMapper.Internals
{
    internal class PostgresCommands : Commands
    {
        internal PostgresCommands(EntityMap entity, DbSqlDialect sqlDialect) : base(entity, sqlDialect) { }

        protected override string Select(string selectClause, ObjectQuery objectQuery)
        {
            string whereClause = null;

            // For a derived entity, the type-field condition always comes first, and the query's
            // own condition is joined to it with AND.
            if (entity.BaseEntity == null)
                whereClause = (objectQuery.WhereClause.Length == 0 ? string.Empty : " WHERE " + objectQuery.WhereClause);
            else
                whereClause = " WHERE " + GetExpression(entity.Table, entity.TypeField, entity.TypeValue) +
                                (objectQuery.WhereClause.Length == 0 ? string.Empty : " AND " + objectQuery.WhereClause);

            string orderBy = objectQuery.SortClause.Length == 0 ? string.Empty : " ORDER BY " + objectQuery.SortClause;
            // A page size of zero or less returns every matching row, with no paging.
            if (objectQuery.PageSize <= 0)
                return selectClause + whereClause + orderBy + ";";

            // Paging without a sort falls back to ordering by the key fields, because without an
            // ORDER BY the rows in each page are not stable.
            if (orderBy.Length == 0)
                orderBy = " ORDER BY " + string.Join(", ", entity.KeyFields.Select(f => GetDelimited(f.Field)));

            // A page index below 1 counts as page 1, so PageSize 20 and PageIndex 3 give OFFSET
            // 40.
            int pageIndex = objectQuery.PageIndex <= 1 ? 1 : objectQuery.PageIndex;
            int offset = objectQuery.PageSize * (pageIndex - 1);
            return selectClause + whereClause + orderBy + $" LIMIT {objectQuery.PageSize} OFFSET {offset}";
        }

        protected override string SelectIdentity()
        {
            return " RETURNING " + GetDelimited(entity.AutoKeyMember().Field);
        }
    }
}
