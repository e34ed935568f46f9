/*
 * Attribute pack item that lists related group member ids; the derived type adds whether editing
 * is allowed.
 */
namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    public class RelatedGroupMembersBaseDTO : AttributePackItemDTO
    {
        public string[] MemberIds { get; set; }
    }

    public class RelatedGroupMembersDTO : RelatedGroupMembersBaseDTO
    {
        public bool AllowEdit { get; set; }
    }
}
