/*
 * Groups object permissions and delegates DDL to them. Create and drop flatten every permission's
 * GRANT or REVOKE statements. An alteration grants permissions that are new, re-applies changed
 * ones and revokes those that were removed, but only when the dependency differs from the old one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Zalvavia.Data.Schema;

namespace Zalvavia.Data.Providers.Oracle.Schema
{
	[ObjectType(DbSchemaObjectType.SchemaDependency)]
	public class OracleSchemaDependency : DbSchemaBase
	{
		#region Oracle-specific dependency properties

		[ObjectType(DbSchemaObjectType.ObjectPermission)]
		public Dictionary<string, OracleSchemaObjectPermission> Permissions { get; internal set; }

		#endregion

		public OracleSchemaDependency()
		{
			this.Permissions = new Dictionary<string, OracleSchemaObjectPermission>(StringComparer.OrdinalIgnoreCase);
		}

		public virtual IEnumerable<string> GetDdlCreate() { return this.Permissions.Values.SelectMany(p => p.GetDdlCreate()); }
		public virtual IEnumerable<string> GetDdlDrop() { return this.Permissions.Values.SelectMany(p => p.GetDdlDrop()); }
		public virtual IEnumerable<string> GetDdlAlter(DbSchemaBase oldObject)
		{
			List<string> alterations = new List<string>();
			// When the two objects differ, oldObject must be an OracleSchemaDependency, because
			// its Permissions are read without a null check.
			OracleSchemaDependency oracleSchemaDependency = oldObject as OracleSchemaDependency;

			if (this.Equals(oldObject) == false)
			{
				// Statements run in this order: grants for new permissions, re-grants for changed
				// pairs, then revokes for permissions that are gone.
				alterations.AddRange(GetOrphanObjects(this.Permissions, oracleSchemaDependency.Permissions).SelectMany(p => p.GetDdlCreate()));
				alterations.AddRange(GetAlteredObjectPairs(this.Permissions, oracleSchemaDependency.Permissions).SelectMany(p => p.Item1.GetDdlAlter(p.Item2)));
				alterations.AddRange(GetOrphanObjects(oracleSchemaDependency.Permissions, this.Permissions ).SelectMany(p => p.GetDdlDrop()));
			}
			return alterations;
		}
	}
}
