/*
 * Tree view that holds a complete tree and shows only a filtered part of it. Roots registered
 * through AddNode, and each node's OriginalChildren, keep every node; GetVisibleNodes rebuilds the
 * displayed Nodes from the Visible ones and then clears the native checkbox of each node whose
 * HasCheckBox is false. Checkboxes are hidden by sending TVM_SETITEM to clear the item's state
 * image. Visibility changes take effect only when GetVisibleNodes is called again.
 */
using System.Runtime.InteropServices;

namespace Zalvavia.eValidator.SharedLib.CustomControls
{
    public class ProfileTreeView : TreeView
    {

        private const int TVIF_STATE = 0x8;
        /// <summary>
        /// Selects the state-image bits of an item; setting them to 0 removes the state image,
        /// which is the checkbox.
        /// </summary>
        private const int TVIS_STATEIMAGEMASK = 0xF000;
        private const int TV_FIRST = 0x1100;
        /// <summary>
        /// TV_FIRST + 63 is the wide-character TVM_SETITEM, matching the Unicode marshalling that
        /// CharSet.Auto uses on current Windows.
        /// </summary>
        private const int TVM_SETITEM = TV_FIRST + 63;
        public List<ProfileTreeNode> OriginalChildren = new List<ProfileTreeNode>();

        /// <summary>
        /// Mirrors the Win32 TVITEM layout field by field; this class fills in only mask, hItem,
        /// state and stateMask.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Auto)]
        private struct TVITEM
        {
            public int mask;
            public IntPtr hItem;
            public int state;
            public int stateMask;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpszText;
            public int cchTextMax;
            public int iImage;
            public int iSelectedImage;
            public int cChildren;
            public IntPtr lParam;
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, ref TVITEM lParam);

        [DllImport("uxtheme.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        private static extern int SetWindowTheme(IntPtr hwnd, string pszSubAppName, string pszSubIdList);

        public ProfileTreeView()
        {
            SetWindowTheme(Handle, "explorer", null);

            DoubleBuffered = true;

        }
        /// <summary>
        /// Walks the displayed Nodes, not OriginalChildren, below the given node; the node itself
        /// is left for the caller to handle.
        /// </summary>
        private void HideCheckBoxes(ProfileTreeNode node)
        {

            foreach (ProfileTreeNode childnode in node.Nodes)
            {
                // Hide checkbox if it has been excluded
                if (!childnode.HasCheckBox)
                {
                    HideCheckBox(childnode);
                }

                // Does this node have child nodes ?
                if (childnode.Nodes.Count > 0)
                {
                    // if so call this function again!
                    HideCheckBoxes(childnode);
                }
            }
        }

        public void AddNode(ProfileTreeNode node)
        {
            OriginalChildren.Add(node);
        }

        public void GetVisibleNodes()
        {
            // BeginUpdate and EndUpdate hold back redrawing while the whole node collection is
            // replaced.
            BeginUpdate();
            // Nodes.Clear drops the selection, so it is saved here and restored once the nodes are
            // added back.
            var selectedNode = SelectedNode;
            var items = new List<TreeNode>();
            foreach (ProfileTreeNode item in OriginalChildren)
            {
                if (item.Visible)
                {
                    // Each visible root's subtree is rebuilt before the root is attached.
                    TraverseVisibleNodes(item);
                    items.Add(item);
                }
            }

            Nodes.Clear();
            Nodes.AddRange(items.ToArray());
            SelectedNode = selectedNode;
            // Checkboxes are hidden only after the nodes are back in the tree, because
            // HideCheckBox sends the message for the node's native item handle.
            foreach (ProfileTreeNode node in Nodes)
            {
                if (!node.HasCheckBox)
                {
                    HideCheckBox(node);
                }

                HideCheckBoxes(node);
            }
            EndUpdate();
        }

        /// <summary>
        /// Recurses through OriginalChildren, so hidden nodes are updated as well, but the passed
        /// node's own flag is left unchanged. Passing true only sets the flag; no native call is
        /// made.
        /// </summary>
        public void SetCheckboxes(bool showCheckboxes, ProfileTreeNode node)
        {
            BeginUpdate();
            foreach (ProfileTreeNode childnode in node.OriginalChildren)
            {
                childnode.HasCheckBox = showCheckboxes;
                if (!showCheckboxes)
                {
                    HideCheckBox(childnode);
                }
                SetCheckboxes(showCheckboxes, childnode);
            }
            EndUpdate();
        }

        /// <summary>
        /// A node marked not Visible drops its whole subtree, even descendants marked Visible: if B
        /// is hidden under A, B's child C is not shown either.
        /// </summary>
        private static void TraverseVisibleNodes(ProfileTreeNode rootNode)
        {
            rootNode.Nodes.Clear();

            foreach (ProfileTreeNode node in rootNode.OriginalChildren)
            {
                if (node.Visible)
                {
                    TraverseVisibleNodes(node);
                    rootNode.Nodes.Add(node);
                }
            }
        }

        public void HideCheckBox(ProfileTreeNode node)
        {
            TVITEM tvi = new TVITEM
            {
                hItem = node.Handle,
                mask = TVIF_STATE,
                stateMask = TVIS_STATEIMAGEMASK,
                state = 0
            };
            // Clears the item's state-image bits, which removes its checkbox.
            SendMessage(Handle, TVM_SETITEM, IntPtr.Zero, ref tvi);
        }


        protected override void WndProc(ref Message m)
        {

            // Suppress WM_LBUTTONDBLCLK 
            if (m.Msg == 0x203)
            {
                Point pt = PointToClient(Cursor.Position);
                // Uses the current cursor position rather than the message's coordinates;
                // double-clicks anywhere else go on to the base handler.
                if (HitTest(pt).Location == TreeViewHitTestLocations.StateImage) { m.Result = IntPtr.Zero; return; }
            }
            base.WndProc(ref m);
        }
    }
}
