/*
 * Supplies the Oracle values and templates that generic SQL generation asks the dialect for. These
 * are double-quote identifier delimiters, a ":" parameter prefix, "/" between batches, "||" for
 * concatenation, and SUBSTR, BITAND and SYS_GUID based function templates with {0}, {1}, {2}
 * placeholders. It also turns DateTime values into TO_DATE literals.
 */
using System;


namespace Zalvavia.Data.Providers.Oracle
{
	/// <summary>
	/// Bevat SQL dialecteigenschappen en methodes specifiek voor Oracle.
	/// </summary>
	internal class OracleSqlDialect : DbSqlDialect
	{
		/// <summary>
		/// Entity names are cased to upper case for this provider.
		/// </summary>
		public OracleSqlDialect() { this.EntityCasing = DbEntityCasing.Upper; }

		public override DbProvider Provider { get { return DbProvider.Oracle; } }

		public override int MaxCharTypeLength { get { return 8000; } }
		public override DateTime MinDateTimeValue { get { return new DateTime(1, 1, 1, 0, 0, 0,DateTimeKind.Unspecified); } }
		public override DateTime MaxDateTimeValue { get { return new DateTime(4712, 12, 31, 23, 59, 59,DateTimeKind.Unspecified); } }
		public override string StartDelimiter { get { return "\""; } }
		public override string EndDelimiter { get { return "\""; } }
		public override string BatchSeparator { get { return "/"; } }
		public override string ParameterPrefix { get { return ":"; } }
		protected override string ReplaceForStrLen { get { return "LENGTH("; } }
		protected override string ReplaceForToString { get { return "TO_CHAR("; } }
		public override string StrConcatOp { get { return "||"; } }
		protected override string ReplaceForSubstring { get { return "SUBSTR("; } }
		public override string NewGuidFunction { get { return "\"SYS_GUID\"()"; } }
		/// <summary>
		/// RAWTOHEX turns the 16-byte RAW from SYS_GUID into 32 hex characters, and LOWER makes
		/// them lower case, giving a text GUID without dashes.
		/// </summary>
		public override string NewStringGuidFunction { get { return "LOWER(RAWTOHEX(\"SYS_GUID\"()))"; } }
		public override string BitAndFunction { get { return "BITAND({0}, {1})"; } }
		public override string SubstringFunction { get { return "SUBSTR({0}, {1}, {2})"; } }
		public override string LeftFunction { get { return "SUBSTR({0}, 1, {1})"; } }
		/// <summary>
		/// A negative start makes SUBSTR count from the end of the string, so the length
		/// placeholder is used twice; for {0}='abcdef' and {1}=2 this yields SUBSTR('abcdef', -2,
		/// 2), which is 'ef'.
		/// </summary>
		public override string RightFunction { get { return "SUBSTR({0}, -{1}, {1})"; } }
		public override string ColumnAliasKeyword { get { return String.Empty; } }
		public override string LineTerminator { get { return String.Empty; } }
		public override string DateFormat { get { return "dd-MMM-yyyy HH:mm:ss"; } }

		internal override bool UseInsertReturn { get { return true; } }
		internal override bool UseParameterPrefix { get { return false; } }

		public override string ToDateTimeLiteral(DateTime time)
		{
			// The "s" format gives yyyy-MM-ddTHH:mm:ss. Replacing the T with a space makes the
			// text match the YYYY-MM-DD HH24:MI:SS mask. Fractional seconds are dropped because
			// "s" has none.
			return "TO_DATE('" + time.ToString("s").Replace("T", " ") + "','YYYY-MM-DD HH24:MI:SS')";
		}
	}
}
