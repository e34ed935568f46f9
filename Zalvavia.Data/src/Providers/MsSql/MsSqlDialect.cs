using System;

namespace Zalvavia.Data.Providers.MsSql
{
    /// <summary>
    /// SQL dialect properties specific for Microsoft SQL Server.
    /// </summary>
    class MsSqlDialect : DbSqlDialect
    {
        public override DbProvider Provider => DbProvider.MsSql;
        public override int MaxCharTypeLength => 8000;
        /// <summary>
        /// Range of the datetime type.
        /// </summary>
        public override DateTime MinDateTimeValue => new DateTime(1753, 1, 1, 0, 0, 0);
        public override DateTime MaxDateTimeValue => new DateTime(9999, 12, 31, 23, 59, 59);
        public override string StartDelimiter => "[";
        public override string EndDelimiter => "]";
        public override string BatchSeparator => "GO";
        public override string ParameterPrefix => "@";
        public override string TrueLiteral => "1";
        public override string FalseLiteral => "0";
        public override string ModulusFunction => "({0} % {1})";
        public override string LengthFunction => "LEN({0})";

        protected override string ReplaceForStrLen => "LEN(";
        protected override string ReplaceForToString => "CONVERT(NVARCHAR(MAX), ";
        public override string StrConcatOp => "+";
        protected override string ReplaceForSubstring => "SUBSTRING(";
        public override string NewGuidFunction => "NEWID()";
        /// <summary>
        /// The 32-character lower-case hexadecimal form, as on the other providers.
        /// </summary>
        public override string NewStringGuidFunction => "LOWER(REPLACE(CONVERT(VARCHAR(36), NEWID()), '-', ''))";
        public override string BitAndFunction => "({0} & {1})";

        public override string ToDateTimeLiteral(DateTime time)
        {
            // ISO 8601 with the T separator is read the same whatever the session's date format.
            return "'" + time.ToString("s") + "'";
        }
    }
}
