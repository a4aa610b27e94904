/*
 * Renders a two-node tree whose handlers toggle expansion and record clicks. It follows one node
 * through expand, child click and collapse, then checks that a tree with no Nodes renders no rows.
 */
using System.Linq;
using BlazorPlus;
using Bunit;
using Xunit;

namespace Enterprise.Tests.BlazorPlus
{
    public class TreeViewTests : BlazorPlusContext
    {
        [Fact]
        public void IconClickExpandsAndCollapsesAndNodeClickReportsTheNode()
        {
            var fruit = new BlazorTreeNode { Text = "Fruit" };
            fruit.Nodes.Add(new BlazorTreeNode { Text = "Apple" });
            BlazorTreeNode clicked = null;
            var cut = Render<BlazorTreeView>(p => p.Add(x => x.Nodes, new[] { fruit, new BlazorTreeNode { Text = "Stone" } })
                .Add(x => x.OnIconClick, e => { e.TreeNode.IsExpanded = !e.TreeNode.IsExpanded; e.TreeView.RefreshAll(); }).Add(x => x.OnNodeClick, e => clicked = e.TreeNode));
            // The third class of each row gives its state: collapsed for Fruit, which has a child,
            // and leaf for Stone, which has none.
            Assert.Equal(new[] { "bptreeview-collapsed", "bptreeview-leaf" }, cut.FindAll("tr.bptreeview-row").Select(r => r.ClassList[2]));
            // Expansion comes only from the OnIconClick handler, which flips IsExpanded and then
            // calls RefreshAll so the tree redraws.
            cut.Find("bptreeview-icon").Click();
            // Children render in a nested table inside the parent's detail row, one level deeper.
            var child = cut.Find("tr.bptreeview-detail > td.bptreeview-right > table tr.bptreeview-row.bptreeview-level-1");
            Assert.Equal("Apple", child.TextContent.Trim());
            child.QuerySelector(".bptreeview-right").Click();
            Assert.Equal("Apple", clicked.Text);
            Assert.False(clicked.IsChecked);
            // A second click on the same icon flips IsExpanded back, and the detail row
            // disappears.
            cut.Find("bptreeview-icon").Click();
            Assert.Empty(cut.FindAll("tr.bptreeview-detail"));
            Assert.Empty(Render<BlazorTreeView>().FindAll("tr.bptreeview-row"));	// no Nodes given: an empty tree
        }
    }
}
