/*
 * Renders BlazorListView with two items and two column headers and matches its whole markup: each
 * column's header becomes a thead cell, and each item's Text fills the first cell of its row,
 * followed by the cells added to it.
 */
using BlazorPlus;
using Bunit;
using Xunit;

namespace Enterprise.Tests.BlazorPlus
{
    public class ListViewTests : BlazorPlusContext
    {
        [Fact]
        public void RendersItemsAndColumns()
        {
            // Makes the circuit's session before the list view renders.
            _ = Session;
            var a = new BlazorListViewItem { Text = "r1c0" }; a.AddCell("r1c1");
            var b = new BlazorListViewItem { Text = "r2c0" }; b.AddCell("r2c1");
            var cut = Render<BlazorListView>(p => p.Add(x => x.Items, new[] { a, b }).AddChildContent<BlazorListViewColumn>(c => c.Add(x => x.HeaderText, "H0"))
                .AddChildContent<BlazorListViewColumn>(c => c.Add(x => x.HeaderText, "H1")));
            cut.MarkupMatches("<bp-listview><table><thead><tr><td>H0</td><td>H1</td></tr></thead><tbody>"
                + "<tr><td>r1c0</td><td>r1c1</td></tr><tr><td>r2c0</td><td>r2c1</td></tr></tbody></table></bp-listview>");
        }
    }
}
