/*
 * A named permission set with document, version and object permissions, per-attribute permissions
 * and sequence restrictions; GetAttributePermission picks the attribute entry that applies to a
 * document type.
 */
using System.Linq;

namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    public class NamedPermissionDTO
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public Permissions DocumentPermissions { get; set; }

        public Permissions VersionPermissions { get; set; }

        public Permissions ObjectPermissions { get; set; }

        public int UsageCount { get; set; }

        public NamedAttributePermissionDTO[] AttributePermissions { get; set; }

        public NamedSequenceRestrictionDTO[] SequenceRestrictions { get; set; }

        public override string ToString()
        {
            return Description;
        }

        /// <summary>
        /// With a non-empty documentTypeKey, only entries for that exact, case-sensitive type
        /// match; otherwise only entries with no type match, and neither case falls back to the
        /// other. Attribute keys compare ignoring case. For entries {type "A", key "x"} and {type
        /// null, key "X"}: ("A", "X") gives the first, ("", "x") the second, and ("B", "x") gives
        /// null.
        /// </summary>
        public NamedAttributePermissionDTO GetAttributePermission(string documentTypeKey, string attKey)
        {
            if (AttributePermissions == null) return null;
            if (!string.IsNullOrEmpty(documentTypeKey))
                return AttributePermissions.FirstOrDefault(ap =>
                    string.Equals(ap.DocumentTypeKey, documentTypeKey) &&
                    string.Equals(ap.AttributeKey, attKey, System.StringComparison.OrdinalIgnoreCase));

            return AttributePermissions.FirstOrDefault(ap =>
                string.IsNullOrEmpty(ap.DocumentTypeKey) &&
                string.Equals(ap.AttributeKey, attKey, System.StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// One attribute permission, optionally scoped to a document type key.
    /// </summary>
    public class NamedAttributePermissionDTO
    {
        public string DocumentTypeKey { get; set; }

        public string AttributeKey { get; set; }

        public AttributePermission Permission { get; set; }
    }
}
