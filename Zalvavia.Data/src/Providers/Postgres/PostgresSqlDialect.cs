/*
 * Supplies the Postgres spellings that the generic SQL builder substitutes: double-quoted
 * identifiers, ':' parameters, '||' concatenation, functions for length, substring and new GUIDs,
 * and a literal format for DateTime values.
 */
using System;

namespace Zalvavia.Data.Providers.Postgres
{
    class PostgresSqlDialect : DbSqlDialect
    {
        public PostgresSqlDialect()
        {
            // Entity names are handled in lower case, matching how Postgres folds unquoted
            // identifiers.
            EntityCasing = DbEntityCasing.Lower;
        }

        public override DbProvider Provider => DbProvider.Postgres;
        public override int MaxCharTypeLength => 8000;
        public override DateTime MinDateTimeValue => new DateTime(1, 1, 1, 0, 0, 0);
        public override DateTime MaxDateTimeValue => new DateTime(9999, 12, 31, 23, 59, 59);
        public override string StartDelimiter => "\"";
        public override string EndDelimiter => "\"";
        public override string BatchSeparator => ";";
        public override string ParameterPrefix => ":";

        protected override string ReplaceForStrLen => "LENGTH(";
        protected override string ReplaceForToString => "VARCHAR(";
        public override string StrConcatOp => "||";
        protected override string ReplaceForSubstring => "SUBSTRING(";
        public override string NewGuidFunction => "gen_random_uuid()";

        /// <summary>
        /// The uuid text loses its four hyphens, giving a 32-character hex string.
        /// </summary>
        public override string NewStringGuidFunction => "replace(gen_random_uuid()::varchar, '-', '')";
        public override string BitAndFunction => "({0} & {1})";

        public override string ToDateTimeLiteral(DateTime time)
        {
            // The sortable "s" pattern with the T swapped for a space gives 'yyyy-MM-dd HH:mm:ss';
            // fractional seconds and the Kind are dropped.
            return "'" + time.ToString("s").Replace("T", " ") + "'";
        }
    }
}
