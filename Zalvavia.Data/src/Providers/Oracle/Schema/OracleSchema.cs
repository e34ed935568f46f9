/*
 * Extends the generic schema with three Oracle collections: schema dependencies (permission sets),
 * type definitions and sequences, each keyed by name without regard to case. It yields ordered
 * statement blocks for creating, migrating and purging the schema. For creation, the three
 * collections come before the base objects; purging reverses that order. It also supplies PL/SQL
 * that creates the schema user, and the text placed before and after a generated script. Every
 * block is built lazily by an iterator, so it reflects the dictionaries' contents when enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Zalvavia.Data.Schema;

namespace Zalvavia.Data.Providers.Oracle.Schema
{
	/// <summary>
	/// Models an Oracle database schema (user).
	/// </summary>
	[ObjectType(DbSchemaObjectType.Schema)]
	public class OracleSchema : DbSchema
	{
		#region Oracle-specific schema properties

		[ObjectType(DbSchemaObjectType.Sequence)]
		public Dictionary<string, OracleSchemaSequence> Sequences { get; internal set; }

		[ObjectType(DbSchemaObjectType.TypeDef)]
		public Dictionary<string, OracleSchemaCodeObject> TypeDefs { get; internal set; }

		[ObjectType(DbSchemaObjectType.SchemaDependency)]
		public Dictionary<string, OracleSchemaDependency> Dependencies { get; protected set; }

		#endregion

		#region Overriden DbSchema properties

		/// <summary>
		/// Returns an anonymous PL/SQL block that creates the user and grants unlimited tablespace.
		/// Both are run with EXECUTE IMMEDIATE, so single quotes in the quoted name are doubled for
		/// the string literal.
		/// </summary>
		public override string TryCreateSchemaSql
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				sb.AppendLine(@"BEGIN");
				// The password is the first 30 of the 32 hex digits of a new GUID, so each read of
				// this property produces a different password.
				sb.AppendLine($"  EXECUTE IMMEDIATE 'CREATE USER {this.ToQE(this.Name).Replace("'", "''")} IDENTIFIED BY \"{Guid.NewGuid().ToString("N").Substring(0, 30)}\"';");
				sb.AppendLine($"  EXECUTE IMMEDIATE 'GRANT UNLIMITED TABLESPACE TO {this.ToQE(this.Name).Replace("'", "''")}';");
				sb.AppendLine(@"EXCEPTION");
				sb.AppendLine(@"  WHEN OTHERS THEN");
				// Only SQLCODE -01920 is swallowed; any other error is raised again to the caller.
				sb.AppendLine(@"  IF SQLCODE <> -01920 THEN");
				sb.AppendLine(@"    RAISE;");
				sb.AppendLine(@"  END IF;");
				sb.AppendLine(@"END;");
				return sb.ToString();
			}
		}

		#endregion

		#region Constructor

		public OracleSchema() : base()
		{
			this.Sequences = new Dictionary<string, OracleSchemaSequence>(StringComparer.OrdinalIgnoreCase);
			this.TypeDefs = new Dictionary<string, OracleSchemaCodeObject>(StringComparer.OrdinalIgnoreCase);
			this.Dependencies = new Dictionary<string, OracleSchemaDependency>(StringComparer.OrdinalIgnoreCase);
		}

		#endregion

		protected override string GetScriptProlog()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine(@"---> IGNORE");
			// SET SCAN OFF stops SQL*Plus from treating "&" in the script as a substitution
			// variable.
			sb.AppendLine(@"SET SCAN OFF");
			return sb.ToString();
		}

		protected override string GetScriptEpilog()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine(@"---> IGNORE");
			// The name is upper-cased and its quotes doubled, because it is passed as a string
			// literal to DBMS_UTILITY.COMPILE_SCHEMA, which recompiles the schema's objects at the
			// end of the script.
			sb.AppendFormat(@"EXEC DBMS_UTILITY.COMPILE_SCHEMA('{0}');", this.Name.ToUpper().Replace("'", "''"));
			sb.AppendLine();
			return sb.ToString();
		}

		public override IEnumerable<StatementBlock> GetCreateStatementBlocks()
		{
			#region Schema Dependencies

			// Dependencies, type definitions and sequences are yielded before the base blocks, so
			// grants, types and sequences are created ahead of the base objects.
			yield return new StatementBlock(DbOperation.Create, DbSchemaObjectType.SchemaDependency,
				this.Dependencies.Values.Select(n => new StatementSet(n.Name, n.GetDdlCreate())));

			#endregion

			#region TypeDefs

			yield return new StatementBlock(DbOperation.Create, DbSchemaObjectType.TypeDef,
				this.TypeDefs.Values.Select(n => new StatementSet(n.Name, n.GetDdlCreate())));

			#endregion

			#region Sequences

			yield return new StatementBlock(DbOperation.Create, DbSchemaObjectType.Sequence,
				this.Sequences.Values.Select(n => new StatementSet(n.Name, n.GetDdlCreate())));

			#endregion

			#region Base objects

			foreach (StatementBlock block in base.GetCreateStatementBlocks())
				yield return block;

			#endregion
		}

		/// <summary>
		/// oldSchema must be an OracleSchema; the as-cast yields null otherwise, and the first
		/// block dereferences it. For each collection, GetOrphanObjects(old, new) feeds the drops
		/// and GetOrphanObjects(new, old) feeds the creates. Objects present in both are not
		/// touched here. The base migration blocks follow.
		/// </summary>
		public override IEnumerable<StatementBlock> GetMigrationStatementBlocks(DbSchema oldSchema)
		{
			OracleSchema oldOracleSchema = oldSchema as OracleSchema;

			#region Type Defs

			yield return new StatementBlock(DbOperation.Drop, DbSchemaObjectType.TypeDef,
				DbSchemaBase.GetOrphanObjects(oldOracleSchema.TypeDefs, this.TypeDefs).Select(o => new StatementSet(o.Name, o.GetDdlDrop())));

			yield return new StatementBlock(DbOperation.Create, DbSchemaObjectType.TypeDef,
				DbSchemaBase.GetOrphanObjects(this.TypeDefs, oldOracleSchema.TypeDefs).Select(o => new StatementSet(o.Name, o.GetDdlCreate())));

			#endregion

			#region Sequences

			yield return new StatementBlock(DbOperation.Drop, DbSchemaObjectType.Sequence,
				DbSchemaBase.GetOrphanObjects(oldOracleSchema.Sequences, this.Sequences).Select(o => new StatementSet(o.Name, o.GetDdlDrop())));

			yield return new StatementBlock(DbOperation.Create, DbSchemaObjectType.Sequence,
				DbSchemaBase.GetOrphanObjects(this.Sequences, oldOracleSchema.Sequences).Select(o => new StatementSet(o.Name, o.GetDdlCreate())));

			#endregion

			#region Base objects

			foreach (StatementBlock block in base.GetMigrationStatementBlocks(oldSchema))
				yield return block;

			#endregion
		}

		public override IEnumerable<StatementBlock> GetPurgeStatementBlocks()
		{
			#region Base objects

			// Base objects are dropped first, then sequences, type definitions and dependencies:
			// the reverse of the create order.
			foreach (StatementBlock block in base.GetPurgeStatementBlocks())
				yield return block;

			#endregion

			#region Sequences

			yield return new StatementBlock(DbOperation.Drop, DbSchemaObjectType.Sequence,
				this.Sequences.Values.Select(n => new StatementSet(n.Name, n.GetDdlDrop())));

			#endregion

			#region TypeDefs

			yield return new StatementBlock(DbOperation.Drop, DbSchemaObjectType.TypeDef,
				this.TypeDefs.Values.Select(n => new StatementSet(n.Name, n.GetDdlDrop())));

			#endregion

			#region Schema Dependencies

			yield return new StatementBlock(DbOperation.Drop, DbSchemaObjectType.SchemaDependency,
				this.Dependencies.Values.Select(n => new StatementSet(n.Name, n.GetDdlDrop())));

			#endregion
		}
	}
}
