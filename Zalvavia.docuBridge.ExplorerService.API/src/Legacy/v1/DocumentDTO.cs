/*
 * Document-level item whose GetAttribute maps the 1-prefixed attribute keys onto its own
 * properties and otherwise defers to the Attributes lookup in DVOBaseDTO. Versions holds its
 * version children, which ExtensionMethods.InfoObjects flattens into their info objects.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Zalvavia.docuBridge;

namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    public class DocumentDTO : DVOBaseDTO
    {
        public override ItemType ItemType => ItemType.Document;

        public int Owner { get; set; }

        //Attributes
        /// <summary>
        /// Document description, Attribute 1DS
        /// </summary>
        public string Description { get; set; }

        //Specific Document only properties

        public string TypeKey { get; set; }

        public string CurrentVersionId { get; set; }

        /// <summary>
        /// List of versions.
        /// </summary>
        public Collection<VersionDTO> Versions { get; set; }

        /// <summary>
        /// Each listed key returns its property through ToMany, so nulls and empty strings give an
        /// empty sequence while false or 0 still give one element; unlisted keys fall through to
        /// the base lookup.
        /// </summary>
        public override IEnumerable<object> GetAttribute(string key)
        {
            switch (key)
            {
                case "1ID":
                    return ToMany(Id);

                case "1DS":
                    return ToMany(Description);

                case "1OW":
                    return ToMany(Owner);

                case "1CB":
                    return ToMany(CreatedBy);

                case "1UB":
                    return ToMany(UpdatedBy);

                case "1LB":
                    return ToMany(LockedBy);

                case "1CD":
                    return ToMany(CreateDate);

                case "1UD":
                    return ToMany(UpdateDate);

                case "1LD":
                    return ToMany(LockDate);

                case "1LC":
                    return ToMany(IsLocked);

                case "1DT":
                    return ToMany(TypeKey);

                case "1CV":
                    return ToMany(CurrentVersionId);

                case "1VS":
                    return ToMany(IsVisible);

                // Each access control list id becomes its own element; empty ids are dropped and a
                // null list yields nothing.
                case "1AC":
                    return ToMany(AccessControlListIds);

                // Yields UpdateDate when it has a value, otherwise CreateDate, so the result
                // always has exactly one element.
                case "1LM":
                    return ToMany(UpdateDate ?? CreateDate);
            }

            return base.GetAttribute(key);
        }

        /// <summary>
        /// Returns Description, which may be null.
        /// </summary>
        public override string ToString()
        {
            return Description;
        }
    }
}
