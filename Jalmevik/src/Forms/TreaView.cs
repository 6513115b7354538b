/*
 * Pairs two WinForms TreeViews so nodes move between them by dragging or double-clicking, matching
 * and merging paths by node Text. Bind wires both views to the same handlers and must be called
 * before Move. Every move ends in drop. drop rebuilds the node's ancestor chain in the other view,
 * reusing nodes whose Text matches at each level and creating text-only parents where none match.
 * It then removes source ancestors left empty. When a node with the same text already exists at
 * the final level, move merges the children recursively instead of adding a duplicate.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Data.SQLite;
using System.Collections.Generic;

namespace Jalmevik.Forms
{
    public class TreaView
    {
        /// <summary>
        /// Set only by Bind. Until then both views are null, and Move(TreeView) throws for any
        /// non-null view.
        /// </summary>
        private TreeView leftView
        {
            get;
            set;
        }

        private TreeView rightView
        {
            get;
            set;
        }

        public void Bind(TreeView tvleft, TreeView tvright)
        {
            leftView = tvleft;
            leftView.AllowDrop = true;
            leftView.HideSelection = false;
            leftView.ItemDrag += new ItemDragEventHandler(treeView_ItemDrag);
            leftView.DragEnter += new DragEventHandler(treeView_DragEnter);
            leftView.DragDrop += new DragEventHandler(treeView_DragDrop);
            leftView.NodeMouseDoubleClick += new TreeNodeMouseClickEventHandler(treeView_NodeMouseDoubleClick);

            rightView = tvright;
            rightView.AllowDrop = true;
            rightView.HideSelection = false;
            rightView.ItemDrag += new ItemDragEventHandler(treeView_ItemDrag);
            rightView.DragEnter += new DragEventHandler(treeView_DragEnter);
            rightView.DragDrop += new DragEventHandler(treeView_DragDrop);
            rightView.NodeMouseDoubleClick += new TreeNodeMouseClickEventHandler(treeView_NodeMouseDoubleClick);
        }

        public void Move(TreeNode node)
        {
            if (node == null) return;
            // The target is whichever view the node is not in; a node in neither view is sent to
            // leftView.
            drop(node, node.TreeView == leftView ? rightView : leftView);
        }

        public void Move(TreeView tv)
        {
            if (tv != leftView && tv != rightView) throw new ArgumentException();
            var tvtarget = tv == leftView ? rightView : leftView;
            // Always takes Nodes[0], because drop removes that root from tv every time. The loop
            // ends when tv is empty.
            while (tv.Nodes.Count > 0)
            {
                drop(tv.Nodes[0], tvtarget);
            }
        }

        /// <summary>
        /// The dragged TreeNode itself is the drag data, which DragDrop reads back by type.
        /// </summary>
        private void treeView_ItemDrag(object sender, ItemDragEventArgs e)
        {
            (sender as TreeView).DoDragDrop(e.Item, DragDropEffects.Move);
        }

        private void treeView_DragEnter(object sender, DragEventArgs e)
        {
            // Every drag is accepted, including over the source view; drop then returns without
            // changes.
            e.Effect = DragDropEffects.Move;
        }

        private void treeView_DragDrop(object sender, DragEventArgs e)
        {
            // Drops that carry no TreeNode, such as files, are ignored.
            if (!e.Data.GetDataPresent(typeof(TreeNode))) return;
            var node = e.Data.GetData(typeof(TreeNode)) as TreeNode;
            var tvtarget = sender as TreeView;
            drop(node, tvtarget);
        }

        private void treeView_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            Move(e.Node);
        }

        private void drop(TreeNode node, TreeView tvtarget)
        {
            // Dropping within the same view is a no-op, so nodes are never reordered inside a
            // view.
            if (node.TreeView == tvtarget) return;
            // The original parent is saved before node is reused as the loop variable; pruning
            // starts from it.
            var parent = node.Parent;
            var ancestor = new List<TreeNode>();
            // Fills the list root-first: dragging C from A/B/C gives [A, B, C].
            while (true)
            {
                ancestor.Insert(0, node);
                node = node.Parent;
                if (node == null) break;
            }

            var collection = tvtarget.Nodes;

            // Walks the target one level per ancestor. If the target has A/B, then A and B match
            // and C is moved under B. If the target has only A, B is created under A and C is
            // moved under the new B.
            for (int i = 0; i < ancestor.Count; i++)
            {
                TreeNode same = null;
                foreach (TreeNode subnode in collection)
                {
                    if (subnode.Text == ancestor[i].Text)
                    {
                        same = subnode;
                        break;
                    }
                }
                if (same == null)
                {
                    var collsame = collection;
                    int j = i;
                    // Only the intermediate levels get new nodes, and they copy Text only. The
                    // last entry is the real node, so its subtree and other properties move with
                    // it.
                    for (; j < ancestor.Count - 1; j++)
                    {
                        node = new TreeNode();
                        node.Text = ancestor[j].Text;
                        var index = collsame.Add(node);
                        collsame = collsame[index].Nodes;
                    }
                    node = ancestor[j];
                    node.Remove();
                    collsame.Add(node);
                    break;
                }
                // The node already exists on the target side, so its children are merged into the
                // match and the source node is deleted.
                if (i == ancestor.Count - 1)
                {
                    move(ancestor[i].Nodes, same.Nodes);
                    ancestor[i].Remove();
                }
                else
                {
                    collection = same.Nodes;
                }
            }

            // Climbs from the original parent, removing each ancestor with no descendants left. If
            // B held only C, then B goes, and then A if A held only B.
            while (parent != null)
            {
                var tmp = parent.Parent;
                if (parent.GetNodeCount(true) == 0)
                {
                    parent.Remove();
                }
                parent = tmp;
            }
        }

        private void move(TreeNodeCollection collfrom, TreeNodeCollection collto)
        {
            // Index 0 is always taken because both branches remove t from collfrom.
            while (collfrom.Count > 0)
            {
                var t = collfrom[0];
                var nested = contains(collto, t);
                if (nested == null)
                {
                    t.Remove();
                    collto.Add(t);
                }
                else
                {
                    // A child with matching text exists, so its subtree is merged into that child
                    // and the emptied t is discarded.
                    move(t.Nodes, nested.Nodes);
                    t.Remove();
                }
            }
        }

        private TreeNode contains(TreeNodeCollection coll, TreeNode node)
        {
            foreach (TreeNode tn in coll)
            {
                // Matching is by Text only; among siblings sharing a text, the first one wins.
                if (tn.Text == node.Text)
                    return tn;
            }
            return null;
        }

    }
}
