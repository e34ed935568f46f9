/*
 * Tree node that keeps its full child list in OriginalChildren, apart from the displayed Nodes,
 * together with flags for visibility and checkbox display.
 */
namespace Zalvavia.eValidator.SharedLib.CustomControls
{
    public class ProfileTreeNode : TreeNode
    {
        public bool HasCheckBox { get; set; }
        public bool Visible { get; set; }
        public object WorkflowItem { get; set; }

        public List<ProfileTreeNode> OriginalChildren = new List<ProfileTreeNode>();

        public void AddNode(ProfileTreeNode node)
        {
            OriginalChildren.Add(node);
        }
    }
}
