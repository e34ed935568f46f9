/*
 * Folder-style info object carrying container, generation, format and a set of flags. Attribute
 * lookup runs in three steps: the 3-prefixed keys listed here, then the shared keys in
 * InfoObjectDTO, then the Attributes list in DVOBaseDTO. Its ItemType depends on Type, and
 * ExtensionMethods.IsLifecycleFormat reads Format.
 */
using System;
using System.Collections.Generic;
using Zalvavia.docuBridge;

namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    public class FolderDTO : InfoObjectDTO
    {
        public string ContainerId { get; set; }

        public int Generation { get; set; }

        public string Format { get; set; }

        public int Type { get; set; }

        public bool IsImported { get; set; }

        public bool ExcludeFromSequencing { get; set; }

        public bool UseNodeExtensions { get; set; }

        public bool IsPlan { get; set; }

        public bool IsActivity { get; set; }

        public string ActivityId { get; set; }

        public bool IsGroupMaster { get; set; }

        public bool IsAccepted { get; set; }

        public bool PublishStructureNo { get; set; }

        public int BookmarkExpansionLevel { get; set; }

        public DateTime? SubmissionDate { get; set; }

        /// <summary>
        /// A Type of 102 reports Lifecycle and every other value reports Folder, so ItemType
        /// follows Type; for example Type 101 gives Folder.
        /// </summary>
        public override ItemType ItemType => Type == 102 ? ItemType.Lifecycle : ItemType.Folder;

        public bool OutputElectronicDisabled { get; set; }

        public bool OutputToPaperDisabled { get; set; }

        public bool AutomaticUpdateVersion { get; set; }
        public bool AutomaticUpdateVersionFlagsOnly { get; set; }

        public bool HeaderAndFooterPortrait { get; set; }

        public bool UseDocumentPermissions { get; set; }

        /// <summary>
        /// Only the keys listed here read folder properties; Type, PublishStructureNo,
        /// BookmarkExpansionLevel and SubmissionDate have no key in this switch and are read only
        /// through their properties. Flags always give one element, for example IsImported false
        /// gives [false].
        /// </summary>
        public override IEnumerable<object> GetAttribute(string key)
        {
            switch (key)
            {
                // A null or empty Format gives an empty sequence.
                case "3FT":
                    return ToMany(Format);

                case "3GN":
                    return ToMany(Generation);

                case "3CI":
                    return ToMany(ContainerId);

                case "3IP":
                    return ToMany(IsImported);

                case "3EX":
                    return ToMany(ExcludeFromSequencing);

                case "3NX":
                    return ToMany(UseNodeExtensions);

                case "3RA":
                    return ToMany(IsActivity);

                case "3RI":
                    return ToMany(ActivityId);

                case "3GM":
                    return ToMany(IsGroupMaster);

                case "3AT":
                    return ToMany(IsAccepted);

                case "3PL":
                    return ToMany(IsPlan);

                case "3PO":
                    return ToMany(OutputToPaperDisabled);

                case "3EO":
                    return ToMany(OutputElectronicDisabled);

                case "3HF":
                    return ToMany(HeaderAndFooterPortrait);

                case "3UF":
                    return ToMany(AutomaticUpdateVersionFlagsOnly);

                case "3UV":
                    return ToMany(AutomaticUpdateVersion);

                case "3UP":
                    return ToMany(UseDocumentPermissions);
            }

            // Unlisted keys go on to the InfoObjectDTO switch and then to the Attributes list.
            return base.GetAttribute(key);
        }
    }
}
