using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    public class VersionDTO : DVOBaseDTO
    {
        /// <summary>
        /// The id of the parenting isolated document.
        /// </summary>
        public string? DocumentId { get; set; }

        /// <summary>
        /// The number of this version.
        /// </summary>
        public string? VersionNo { get; set; }

        /// <summary>
        /// The id of the version's current object.
        /// </summary>
        public string? CurrentObjectId { get; set; }

        /// <summary>
        /// A list of all info objects of this version.
        /// </summary>
        public Collection<InfoObjectDTO>? InfoObjects { get; set; }

        /// <summary>
        /// True, if and only if this is the isolated document's current version.
        /// </summary>
        public bool IsCurrentVersion { get; set; }

        /// <inheritdoc />
        public override ItemType ItemType => ItemType.Version;

        /// <inheritdoc />
        public override IEnumerable<object?> GetAttribute(string key)
        {
            // Each attribute code maps to one property, wrapped as a sequence by ToMany; codes not
            // listed go to the base class lookup.
            switch (key)
            {
                case "2ID":
                    return ToMany(Id);

                case "2CB":
                    return ToMany(CreatedBy);

                case "2UB":
                    return ToMany(UpdatedBy);

                case "2LB":
                    return ToMany(LockedBy);

                case "2CD":
                    return ToMany(CreateDate);

                case "2UD":
                    return ToMany(UpdateDate);

                case "2LD":
                    return ToMany(LockDate);

                case "2LC":
                    return ToMany(IsLocked);

                case "2VN":
                    return ToMany(VersionNo);

                case "2CO":
                    return ToMany(CurrentObjectId);

                case "2PI":
                    return ToMany(DocumentId);

                case "2VS":
                    return ToMany(IsVisible);

                case "2AC":
                    return ToMany(AccessControlListIds);
                
                case "2CU":
                    return ToMany(IsCurrentVersion);

                // LastModified = UpdateDate, or CreateDate if there is none
                case "2LM":
                    // Falls back to CreateDate when UpdateDate is null; yields null only if both
                    // are null.
                    return ToMany(UpdateDate ?? CreateDate);  

                default:
                    return base.GetAttribute(key);
            }
        }
    }
}
