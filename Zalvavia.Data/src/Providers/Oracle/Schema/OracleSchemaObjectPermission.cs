/*
 * Emits GRANT and REVOKE statements for one object permission. Parent names the object's owner,
 * Name names the object and Schema names the grantee. Changing a permission is done by revoking
 * everything and granting again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Zalvavia.Data.Schema;

namespace Zalvavia.Data.Providers.Oracle.Schema
{
	[ObjectType(DbSchemaObjectType.ObjectPermission)]
	public class OracleSchemaObjectPermission : DbSchemaBase
	{
		#region Mapped properties

		[ObjectProperty]
		public string Type { get; set; }

		[ObjectProperty]
		public string Rights { get; set; }

		#endregion

		public IEnumerable<string> GetDdlCreate()
		{
			// Rights is inserted as given, e.g. "SELECT, INSERT", giving GRANT SELECT, INSERT ON
			// owner.object TO schema.
			yield return $"GRANT {Rights} ON {ToQE(Parent.Name)}.{ToQE(Name)} TO {ToQE(Schema.Name)}";
		}
		public IEnumerable<string> GetDdlDrop()
		{
			yield return $"REVOKE ALL ON {ToQE(Parent.Name)}.{ToQE(Name)} FROM {ToQE(Schema.Name)}";
		}
		public IEnumerable<string> GetDdlAlter(DbSchemaBase oldObject)
		{
			// A changed permission yields the REVOKE first and then the GRANT; an equal one yields
			// nothing.
			if (Equals(oldObject) == false)
				return GetDdlDrop().Concat(GetDdlCreate());
			else
				return Enumerable.Empty<string>();
		}
	}
}
