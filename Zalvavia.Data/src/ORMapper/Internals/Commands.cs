namespace Zalvavia.Data.ORMapper.Internals
{
    /// <summary>
    /// Builds the SQL statements of one entity in the neutral notation that DbConnector translates
    /// ([name] for identifiers, @name for parameters). Values always go in as parameters: the
    /// statements name them @p0, @p1 ... in the order of the field list they are built from.
    /// The provider-specific parts (paging, reading back the generated key) come from the
    /// provider's subclass.
    /// </summary>
    internal abstract class Commands
    {
        protected readonly EntityMap entity;
        protected readonly DbSqlDialect sqlDialect;

        protected Commands(EntityMap entity, DbSqlDialect sqlDialect)
        {
            this.entity = entity;
            this.sqlDialect = sqlDialect;
        }

        internal static Commands Create(EntityMap entity, DbSqlDialect sqlDialect)
        {
            return sqlDialect.Provider == DbProvider.Postgres
                ? new PostgresCommands(entity, sqlDialect)
                : throw new NotSupportedException($"The object mapper has no commands for {sqlDialect.Provider}.");
        }

        /// <summary>
        /// "A.B" gives "[A].[B]".
        /// </summary>
        internal static string GetDelimited(string name)
        {
            return string.Join(".", name.Split('.').Select(part => "[" + part + "]"));
        }

        internal string Select(ObjectQuery objectQuery)
        {
            var columns = entity.Fields.Select(f => GetDelimited(f.Field) + (f.FieldAlias == f.Field ? string.Empty : " AS " + GetDelimited(f.FieldAlias)));
            // A many-side table joins the FROM list; the query's where clause links its rows.
            var from = GetDelimited(entity.Table) + (string.IsNullOrEmpty(objectQuery.ManyTable) ? string.Empty : ", " + GetDelimited(objectQuery.ManyTable));
            return Select("SELECT " + string.Join(", ", columns) + " FROM " + from, objectQuery);
        }

        protected abstract string Select(string selectClause, ObjectQuery objectQuery);

        /// <summary>
        /// The clause appended to an insert that returns the key the database generated.
        /// </summary>
        protected abstract string SelectIdentity();

        /// <summary>
        /// The fields an insert writes: all but a database-generated key.
        /// </summary>
        internal IEnumerable<FieldMap> InsertFields => entity.Fields.Where(f => entity.KeyType != KeyType.Auto || f != entity.AutoKeyMember());

        /// <summary>
        /// Whether an insert also writes the type value of an inherited entity (as its last
        /// parameter).
        /// </summary>
        internal bool WritesTypeValue => entity.TypeValue != null && entity.Fields.All(f => f.Field != entity.TypeField);

        internal string Insert(IReadOnlyList<FieldMap> fields)
        {
            var columns = fields.Select(f => GetDelimited(f.Field)).ToList();
            var values = fields.Select((_, i) => "@p" + i).ToList();
            if (WritesTypeValue)
            {
                columns.Add(GetDelimited(entity.TypeField!));
                values.Add("@p" + values.Count);
            }

            return $"INSERT INTO {GetDelimited(entity.Table)} ({string.Join(", ", columns)}) VALUES ({string.Join(", ", values)})"
                   + (entity.KeyType == KeyType.Auto ? SelectIdentity() : string.Empty);
        }

        /// <summary>
        /// Sets every non-key field (@p0 ...), then matches the key fields (the following
        /// parameters).
        /// </summary>
        internal string Update(IReadOnlyList<FieldMap> fields)
        {
            return $"UPDATE {GetDelimited(entity.Table)} SET {string.Join(", ", fields.Select((f, i) => GetDelimited(f.Field) + " = @p" + i))}"
                   + KeyWhere(fields.Count);
        }

        internal string Delete()
        {
            return $"DELETE FROM {GetDelimited(entity.Table)}" + KeyWhere(0);
        }

        internal string Delete(string whereClause)
        {
            return $"DELETE FROM {GetDelimited(entity.Table)} WHERE {whereClause}";
        }

        private string KeyWhere(int firstParameter)
        {
            return " WHERE " + string.Join(" AND ", entity.KeyFields.Select((f, i) => GetDelimited(f.Field) + " = @p" + (firstParameter + i)));
        }

        /// <summary>
        /// An equality on a constant of the mappings (such as an inherited entity's type value),
        /// written as a literal.
        /// </summary>
        protected string GetExpression(string table, string field, object value)
        {
            return GetDelimited(table) + "." + GetDelimited(field) + " = '" + value.ToString()!.Replace("'", "''") + "'";
        }
    }
}
