/*
 * Generates Oracle DDL for views, functions, procedures, triggers and type definitions. Each one
 * is a single CREATE OR REPLACE statement built from an optional header and the code body. Type
 * definitions use the TYPE keyword and are dropped with FORCE; other object types drop through the
 * base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Zalvavia.Data.Schema;

namespace Zalvavia.Data.Providers.Oracle.Schema
{
	/// <summary>
	/// Models any of the DbSchemaCodeObject descendants.
	/// </summary>
	[ObjectType(DbSchemaObjectType.Function)]
	[ObjectType(DbSchemaObjectType.Procedure)]
	[ObjectType(DbSchemaObjectType.Trigger)]
	[ObjectType(DbSchemaObjectType.TypeDef)]
	[ObjectType(DbSchemaObjectType.View)]
	public class OracleSchemaCodeObject : DbSchemaCodeObject
	{
		#region DbSchemaCodeObject overridden properties

		/// <summary>
		/// A TypeDef renders as TYPE in DDL; every other kind keeps the base type name.
		/// </summary>
		public override string DdlTypeName { get { return (this.ObjectType == DbSchemaObjectType.TypeDef ? "TYPE" : base.DdlTypeName); } }

		#endregion

		#region DbSchemaCodeObject overridden methods

		protected override string TranslateCode(string code)
		{
			// Quotes SYS_GUID in translated code, matching the quoted form in the dialect's
			// NewGuidFunction.
			return base.TranslateCode(code).Replace("SYS_GUID()","\"SYS_GUID\"()");
		}

		/// <summary>
		/// The header is written only when the schema asks for code comments and a header exists.
		/// </summary>
		public override IEnumerable<string> GetDdlCreate()
		{
			StringBuilder sb = new StringBuilder();
			if (this.Schema.ScriptIncludeCodeComments == true && !String.IsNullOrEmpty(this.CodeHeader))
			{
				sb.AppendLine(this.CodeHeader);
				sb.AppendLine();
			}

			sb.AppendFormat("CREATE OR REPLACE {0} {1}.{2}", this.DdlTypeName, this.Schema.QuotedName, this.QuotedName);
			if (this.ObjectType == DbSchemaObjectType.View)
			{
				// Lines are split on CRLF, LF or CR; the first non-empty line decides.
				string[] lines = CodeBody.Split(new string[] {"\r\n", "\n", "\r"}, StringSplitOptions.RemoveEmptyEntries);
				foreach (string line in lines)
				{
					string trimmedLine = line.Trim();
					if(String.IsNullOrEmpty(trimmedLine) == false)
					{
						// The appended space lets a line that is exactly "AS" match, while a word
						// such as "ASSERT" does not. A body starting "SELECT * FROM T" gets " AS"
						// inserted after the view name; a body starting "AS SELECT" is left as is.
						if((trimmedLine + " ").StartsWith("AS ", StringComparison.OrdinalIgnoreCase))
						{
							// View definition starts with AS-clause
							break;
						}
						else
						{
							// View definition missing a AS-clause...
							sb.Append(" AS");
							break;
						}
					}
				}
			}

			sb.AppendLine();
			sb.Append(this.CodeBody);
			// Carriage returns are stripped so the statement uses LF line endings only.
			yield return sb.ToString().Replace("\r", "");
		}

		public override IEnumerable<string> GetDdlDrop()
		{
			if (this.ObjectType == DbSchemaObjectType.TypeDef)
			{
				// FORCE lets Oracle drop the type even when other objects depend on it.
				return new string[] { String.Format(@"DROP {0} {1}.{2} FORCE", this.DdlTypeName, this.Schema.QuotedName, this.QuotedName) };
			}
			else
			{
				return base.GetDdlDrop();
			}
		}

		#endregion
	}
}
