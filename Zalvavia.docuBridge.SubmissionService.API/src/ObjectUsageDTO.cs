/*
 * Records where an object is used. Each entry gives the container, folder, node generation,
 * descriptions, sequence, folder permissions, branch of nodes and group flags. Limited is a
 * separate flag on the whole result.
 */
using System.Collections.Generic;
using System.Linq;

namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    public class ObjectUsageDTO
    {
        private ObjectUsageDetailDTO[] _items;

        public string ObjectId { get; set; }

        public bool Limited { get; set; }

        public IEnumerable<ObjectUsageDetailDTO> Items
        {
            // The getter never returns null: when nothing is set, each read returns a new empty
            // array without storing it.
            get { return _items ?? new ObjectUsageDetailDTO[0]; }
            // The setter copies the given sequence into a new array, so later changes to the
            // caller's collection do not show up here. Assigning null leaves the field null.
            set { _items = value?.ToArray(); }
        }
    }

    public class ObjectUsageDetailDTO
    {
        public string ContainerId { get; set; }

        public string FolderId { get; set; }

        public string NodeId { get; set; }

        public int Generation { get; set; }

        public string ContainerDescription { get; set; }

        public string NodeDescription { get; set; }

        public string Sequence { get; set; }

        public Permissions FolderPermissions { get; set; }

        public NodeDTO[] Branch { get; set; }

        public string FolderGroupId { get; set; }

        public bool IsGroupMaster { get; set; }

        public bool IsActivity { get; set; }
    }
}
