/*
 * Models a schema sequence and produces its CREATE SEQUENCE and DROP SEQUENCE statements from the
 * schema-qualified quoted name.
 */
using System;
using System.Collections.Generic;

using Zalvavia.Data.Schema;

namespace Zalvavia.Data.Providers.Oracle.Schema
{
	/// <summary>
	/// Models an Oracle database sequence.
	/// </summary>
	[ObjectType(DbSchemaObjectType.Sequence)]
	public class OracleSchemaSequence : DbSchemaBase
	{
		protected OracleSchemaSequence() : base() { ; }

		#region Oracle display properties

		[ObjectProperty]
		public int Seed { get; internal set; }

		[ObjectProperty]
		public int Increment { get; internal set; }

		#endregion

		public IEnumerable<string> GetDdlCreate()
		{
			// Seed 100 with Increment 1 gives "CREATE SEQUENCE s.q INCREMENT BY 1 START WITH 100".
			return new string[] { String.Format("CREATE SEQUENCE {0}.{1} INCREMENT BY {2} START WITH {3}", Schema.QuotedName, QuotedName, Increment, Seed) };
		}

		public IEnumerable<string> GetDdlDrop()
		{
			return new string[] { String.Format("DROP SEQUENCE {0}.{1}", Schema.QuotedName, QuotedName) };
		}
	}
}
