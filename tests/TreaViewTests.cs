using System.Linq;
using System.Windows.Forms;
using Jalmevik.Forms;
using Xunit;

public class TreaViewTests
{
    class Tree : TreeView
    {
        public void Drop(TreeNode n) => OnDragDrop(new DragEventArgs(new DataObject(n), 0, 0, 0, DragDropEffects.Move, DragDropEffects.Move));
        public void DoubleClick(TreeNode n) => OnNodeMouseDoubleClick(new TreeNodeMouseClickEventArgs(n, MouseButtons.Left, 2, 0, 0));
    }

    static TreeNode Add(TreeNodeCollection c, string path)
    {
        TreeNode n = null;
        foreach (var t in path.Split('/'))
        {
            n = c.Cast<TreeNode>().FirstOrDefault(x => x.Text == t) ?? c.Add(t);
            c = n.Nodes;
        }
        return n;
    }

    static string Dump(TreeNodeCollection c) =>
        string.Join(",", c.Cast<TreeNode>().Select(n => n.Nodes.Count == 0 ? n.Text : n.Text + "(" + Dump(n.Nodes) + ")"));

    [Fact]
    public void NodesMoveWithTheirPathMergeAndLeaveNoEmptyAncestors()
    {
        var left = new Tree();
        var right = new Tree();
        var tv = new TreaView();
        tv.Bind(left, right);
        var c = Add(left.Nodes, "A/B/C/c1");
        Add(left.Nodes, "A/B/D");
        Add(left.Nodes, "A/E");
        Add(right.Nodes, "A/B/C/c2");

        // Double click: C merges into the same-text C on the right, B stays for D.
        left.DoubleClick(c.Parent);
        Assert.Equal("A(B(C(c2,c1)))", Dump(right.Nodes));
        Assert.Equal("A(B(D),E)", Dump(left.Nodes));

        // Dropped on the right: the path A/B is found there, empty B is pruned on the left.
        right.Drop(left.Nodes[0].Nodes[0].Nodes[0]);
        Assert.Equal("A(B(C(c2,c1),D))", Dump(right.Nodes));
        Assert.Equal("A(E)", Dump(left.Nodes));

        // Dropped on its own view: nothing moves.
        right.Drop(right.Nodes[0]);
        Assert.Equal("A(B(C(c2,c1),D))", Dump(right.Nodes));

        // A node whose path is missing on the other side gets bare ancestors.
        Add(right.Nodes, "X/Y/Z");
        right.DoubleClick(right.Nodes[1].Nodes[0].Nodes[0]);
        Assert.Equal("A(E),X(Y(Z))", Dump(left.Nodes));
        Assert.Equal("A(B(C(c2,c1),D))", Dump(right.Nodes));

        Assert.Throws<System.ArgumentException>(() => tv.Move(new TreeView()));
        tv.Move(right);
        Assert.Empty(right.Nodes);
        Assert.Equal("A(E,B(C(c2,c1),D)),X(Y(Z))", Dump(left.Nodes));
    }
}
