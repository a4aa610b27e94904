/*
 * Tests the PlusControl runtime by reading the sync items the session flushes to JS interop and by
 * feeding client calls straight into the session's invoke target. Run executes work on the
 * renderer's dispatcher once the session exists. Synced unpacks batched calls and keeps the items
 * of every BlazorPlus_ProcessSyncItems call. Invoke builds the JSON request the client script
 * sends and passes it to InvokeList through reflection on the private m_invokeTarget field. Each
 * test creates its controls inside Run and then checks the opcodes, HTML or events that result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using BlazorPlus;
using BlazorPlus.Runtime;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Xunit;

namespace Enterprise.Tests.BlazorPlus
{
    // the PlusControl runtime without a browser: what the server queues for BlazorPlus_ProcessSyncItems, and what the browser reports through InvokeList
    public class PlusControlTests : BlazorPlusContext
    {
        /// <summary>
        /// Reading Session first makes sure the circuit's session exists before the work runs on
        /// the dispatcher.
        /// </summary>
        T Run<T>(Func<T> f) => Session == null ? default : Renderer.Dispatcher.InvokeAsync(f).Result;	// the circuit's session first

        // every [action, args] sent to the browser so far
        List<(string Action, object[] Args)> Synced()
        {
            var invocations = Run(() => { Session.FlushToClient(); return JSInterop.Invocations.ToList(); });	// read on the renderer's thread, where the calls are added
            // A batched call carries a list of [identifier, args] pairs in its first argument; any
            // other call counts as one pair made of its own identifier and arguments.
            var calls = invocations.SelectMany(i => i.Identifier == "BlazorPlus_VoidInvokeArray"
                ? ((List<object[]>)i.Arguments[0]).Select(c => ((string)c[0], (object[])c[1])) : new[] { (i.Identifier, i.Arguments.ToArray()) });
            // The second argument of a sync call is an array of [action, args] items, which are
            // flattened here in the order they were sent.
            return calls.Where(c => c.Item1 == "BlazorPlus_ProcessSyncItems")
                .SelectMany(c => ((object[][])c.Item2[1]).Select(x => ((string)x[0], (object[])x[1]))).ToList();
        }

        // what the client script sends: ParamArray of [Method, Arguments], as JSON
        PlusInvokeResult Invoke(string method, params object[] args)
        {
            // A single entry with RequestIndex 1, so the only result is the first entry of
            // ResultArray.
            var json = JsonSerializer.Serialize(new { RequestIndex = 1, ParamArray = new[] { new { Method = method, Arguments = args } } });
            var target = typeof(BlazorSession).GetField("m_invokeTarget", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Session);
            var res = (PlusInvokeResponse)target.GetType().GetMethod("InvokeList").Invoke(target, new object[] { JsonSerializer.Deserialize<PlusInvokeRequest>(json) });
            return res.ResultArray[0];
        }

        [Fact]
        public void DomTreeMirrorsControlsAndReportsEvents()
        {
            var cut = Render<BlazorDomTree>(p => p.Add(x => x.TagName, "div"));
            PlusEventArgs got = null;
            // Creating the button with a class attribute and then setting its text, style and
            // click handler is expected to queue CN, SA, SIT, SCT and EA, in that order.
            var btn = Run(() => cut.Instance.Root.Create("button class='b'").InnerText("Go").CssText("color:red").OnClick((s, e) => got = e));
            var root = cut.Instance.Root;
            var sync = Synced();
            // The root's CN item carries an ElementReference as its fifth argument.
            Assert.Contains(sync, s => s.Action == "CN" && (long)s.Args[0] == root.ControlID && s.Args[4] is ElementReference);
            Assert.Equal(new[] { "CN", "SA", "SIT", "SCT", "EA" }, sync.Where(s => (long)s.Args[0] == btn.ControlID).Select(s => s.Action));
            // A child's CN item gives its parent's ControlID as the fourth argument.
            Assert.Equal(root.ControlID, sync.First(s => s.Action == "CN" && (long)s.Args[0] == btn.ControlID).Args[3]);
            // The event object goes through JSON and reaches the handler as JSEvent, so offsetX
            // reads back as 1.5.
            var r = Run(() => Invoke("ClientEvent", btn.ControlID, "click", new { type = "click", offsetX = 1.5, clientY = 20.25 }));
            Assert.Equal("Succeed", r.Status);
            Assert.Equal(1.5, got.JSEvent.offsetX);
            // An unknown control id gives an Error status.
            Assert.Equal("Error", Run(() => Invoke("ClientEvent", 9999L, "click")).Status);
        }

        [Fact]
        public void ValuesComeBackFromTheBrowser()
        {
            var (input, box, sel) = Run(() => (new PlusControl("input"), new PlusControl("input type='checkbox'"), new PlusControl("select").AddOptions("a", "b")));
            string changed = null;
            box.UpdateAttribute += (s, e) => changed = e.NewValue;
            // All three updates run in one dispatcher call; the last result is returned only
            // because Run needs a value.
            Run(() => { Invoke("UpdateProperty", input.ControlID, "value", "typed"); Invoke("UpdateAttribute", box.ControlID, "checked", "checked"); return Invoke("UpdateProperty", sel.ControlID, "value", "b"); });
            Assert.Equal("typed", input.Value);
            Assert.True(box.Attribute_Checked);
            Assert.Equal("checked", changed);
            Assert.Equal("b", sel.Value);
            // Setting the select's value to 'b' sends an SA item that sets 'checked' on its second
            // option.
            Assert.Contains(Synced(), s => s.Action == "SA" && (long)s.Args[0] == sel.GetChildAt(1).ControlID && (string)s.Args[1] == "checked");
        }

        [Fact]
        public void BuildParsesHtmlIntoControls()
        {
            var svg = Run(() => { var s = new PlusSvg(); s.Build("<circle r='5'/><text>a &amp; b</text>"); return s; });
            // Attributes come back double-quoted, the self-closing circle gets a closing tag, and
            // the &amp; entity stays encoded.
            Assert.Equal("<svg><circle r=\"5\"></circle><text>a &amp; b</text></svg>", svg.GetServerHTML());
        }

        [Fact]
        public void EvalCallbackAndSetTimeoutComeBackAsClientCommands()
        {
            object result = null; var ticked = false;
            // EvalCallback and SetTimeout each queue a CE item on the div: the first holds the
            // client command text with a callback key as its third argument, the second holds the
            // timer's guid in its script.
            var c = Run(() => new PlusControl("div").EvalCallback((r, e) => result = r, "return 1+1").SetTimeout(5, () => ticked = true));
            var evals = Synced().Where(s => s.Action == "CE" && (long)s.Args[0] == c.ControlID).ToList();
            Assert.Contains("Plus_ClientCommand(this,'EvalCallback'", (string)evals[0].Args[1]);
            // Takes the 36 characters that follow the first "['" in the timeout's script as its
            // guid.
            var guid = (string)evals[1].Args[1]; guid = guid.Substring(guid.IndexOf("['") + 2, 36);
            // Answers both as the client would: EvalCallback with the key from the first item and
            // the value 2, then the timeout callback with its guid.
            Run(() => { Invoke("ClientCommand", c.ControlID, "EvalCallback", evals[0].Args[2], 2, null); return Invoke("ClientCommand", c.ControlID, "SetTimeoutCallback", guid); });
            Assert.Equal(2, result);
            Assert.True(ticked);
        }

        [Fact]
        public void GridCheckedItemsClicksAndColumns()
        {
            PlusGridEventArgs click = null, check = null;
            var (g, a, b) = Run(() =>
            {
                var g = new PlusGridView();
                // A checkbox column keyed 'ck' and a text column keyed 'name'; B is checked on the
                // server before any client input.
                g.Columns.AddCheckBoxColumn("", "ck", true); g.Columns.Add("Name", "name");
                g.ItemClick += (s, e) => click = e; g.ItemCheckedChanged += (s, e) => check = e;
                var a = g.Items.Add("A"); var b = g.Items.Add("B");
                b.SetChecked("ck", true);
                return (g, a, b);
            });
            Assert.Equal(new[] { b }, g.GetCheckedItems());
            // A's checkbox input inside its 'ck' cell, on which a browser tick is simulated next.
            var input = a.Cells[g.Columns["ck"]].SelectSingle("input");
            // The browser reports a tick as an attribute update followed by a change event, and
            // the change raises ItemCheckedChanged.
            Run(() => { Invoke("UpdateAttribute", input.ControlID, "checked", "checked"); return Invoke("ClientEvent", input.ControlID, "change", new { type = "change" }); });
            Assert.Same(a, check.Item);
            Assert.Equal(new[] { a, b }, g.GetCheckedItems("ck"));
            // With both rows now checked, the header's checkbox shows checked as well.
            Assert.True(g.Header.GetChildAt(0).SelectSingle("input").Attribute_Checked);
            // The client sends the clicked cell's ControlID, and the grid finds both the item and
            // the column from it.
            Run(() => Invoke("ClientCommand", g.ControlID, "ItemClick", b.Cells[g.Columns["name"]].ControlID));
            Assert.Same(b, click.Item);
            Assert.Same(g.Columns["name"], click.Column);
            // Removing a column drops its cell from each row's Cells and from the row's child
            // controls.
            Run(() => g.Columns.Remove(g.Columns["name"]));
            Assert.Equal(1, a.Cells.Count);
            Assert.Equal(1, a.GetChildCount());
        }

        [Fact]
        public void GridDetailAndEmptyCells()
        {
            var g = Run(() => new PlusGridView());
            // The handler fills an item's detail cell once that item's DetailCellVisible is set.
            g.ItemDetailInit += (s, e) => e.Item.DetailCell.InnerText = "more " + e.Item.DataItem;
            Run(() => { g.Columns.Add("N"); var a = g.Items.Add("A"); g.Items.Add("B"); a.DetailCellVisible = true; return a; });
            // A's detail row follows A's own row, so it is the second row of tbody.
            Assert.Equal("more A", g.TBody.GetChildAt(1).GetChildAt(0).InnerText);
            Run(() => { g.Items.Clear(); g.ShowEmptyCell(); return 0; });
            // With no items, ShowEmptyCell adds one row whose cell spans every column, here the
            // single one.
            Assert.Equal("<tbody><tr><td class=\"bpcgridemptycell\" colspan=\"1\">(EMPTY)</td></tr></tbody>", g.TBody.GetServerHTML());
        }

        [Fact]
        public void PopupMenuLoadsItemsWithSubItemsAndReportsClicks()
        {
            PlusEventArgs opening = null, clicked = null;
            var (g, m, item) = Run(() =>
            {
                // A menu with an item that holds a nested item, plus a disabled item named 'off'.
                var m = new PlusPopupMenu { Items = new[] { new PlusMenuItem { Name = "file", Text = "File", SubItems = new[] { new PlusMenuItem { Name = "open", Text = "Open" } } }, new PlusMenuItem { Name = "off", Enabled = false } } };
                var g = new PlusGridView { ItemContextMenu = m }; g.Columns.Add("N");
                return (g, m, g.Items.Add("A"));
            });
            m.PopupOpening += (s, e) => opening = e; m.MenuItemClick += (s, e) => clicked = e;
            // Setting ItemContextMenu writes the menu's ControlID into the grid's 'grid-icm'
            // attribute.
            Assert.Equal(m.ControlID.ToString(), g.GetAttribute("grid-icm"));
            // LoadItems raises PopupOpening for the row it opens on and returns the item tree,
            // serialized here to check that sub-items are nested.
            var items = JsonSerializer.Serialize(Run(() => Invoke("ClientCommand", m.ControlID, "LoadItems", item.ControlID)).Value);
            Assert.Same(item, opening.Control);
            Assert.Contains("\"SubItems\":[{", items);
            // Clicking the disabled item raises no MenuItemClick; the nested 'open' item does,
            // with the row as its Control.
            Run(() => Invoke("ClientCommand", m.ControlID, "Clicked", item.ControlID, "off"));
            Assert.Null(clicked);
            Run(() => Invoke("ClientCommand", m.ControlID, "Clicked", item.ControlID, "open"));
            Assert.Equal("open", clicked.Name);
            Assert.Same(item, clicked.Control);
        }

        [Fact]
        public void CanvasFlushSendsEachCallWithItsOwnOpcode()
        {
            var c = Run(() => new PlusCanvas().Save().Restore().Rect(0, 0, 1, 1).Fill().Filter("blur(1px)").Translate(1, 2)
                .Transform(1, 0, 0, 1, 0, 0).SetTransform(1, 0, 0, 1, 0, 0).StrokeText("t", 0, 0));
            // Drawing calls are held until Flush, so nothing reaches the browser before it.
            Assert.DoesNotContain(Synced(), s => s.Action == "CE");
            Run(() => { c.Flush(); return 0; });
            var ce = Synced().Single(s => s.Action == "CE");
            Assert.Equal("Plus_CanvasDraw(this,arguments[0])", ce.Args[1]);
            // The CE item's third argument is a list of calls, each beginning with its opcode; the
            // nine calls give nine distinct opcodes, in order.
            var ops = ((List<object[]>)ce.Args[2]).Select(a => (string)a[0]).ToArray();
            Assert.Equal(new[] { "Sa", "Rs", "Re", "Fi", "Fil", "Tr", "Tf", "ST", "STx" }, ops);
        }

        [Fact]
        public void TemplateRendersFieldsInheritedFromItsParent()
        {
            // The parent template supplies the fields, including a dotted path into a nested
            // object, and the format that the render inherits.
            var parent = new PlusTemplateBase<PlusControl> { Fields = "Name,Size.Width", FieldsFormat = "{0}:{1}" };
            var (c, t) = Run(() => { var c = new PlusControl("td"); return (c, new PlusTemplateRender<PlusControl>(c, c, parent) { DataItem = new { Name = "box", Size = new { Width = 3 } } }); });
            Run(() => { t.Render(); return 0; });
            // Name gives 'box' and Size.Width gives 3, and '{0}:{1}' formats them as 'box:3'.
            Assert.Equal("box:3", c.InnerText);
            // Once a text handler is set, it takes precedence over the inherited fields, and
            // GetRenderMode reports that mode.
            t.GetTextHandler = o => "handler";
            Run(() => { t.Render(); return 0; });
            Assert.Equal(("handler", PlusTemplateRenderMode.GetTextHandler), (c.InnerText, t.GetRenderMode()));
        }

        /// <summary>
        /// A component with fixed markup, shown through the component renderer.
        /// </summary>
        class Hello : ComponentBase { protected override void BuildRenderTree(RenderTreeBuilder b) => b.AddMarkupContent(0, "<i>hello</i>"); }

        [Fact]
        public void RenderFragmentTemplateAndComponentRendererUseTheSharedContainer()
        {
            var box = Render<BlazorContainer>(p => p.Add(x => x.IsShared, true));
            var (c, r) = Run(() =>
            {
                var c = new PlusControl("td");
                new PlusTemplateRender<PlusControl>(c, c) { RenderFragment = o => b => b.AddMarkupContent(0, "<b>frag</b>") }.Render();
                return (c, new PlusComponentRenderer("div", typeof(Hello)));
            });
            // The component is created in the container asynchronously, so the test waits for it.
            box.WaitForAssertion(() => Assert.IsType<Hello>(r.Component));
            Assert.Equal("template-renderer", c.GetChildAt(0).TagName);
            // The fragment and the component each render as a hidden plus-component element in the
            // shared container, tagged with their bp-type.
            box.MarkupMatches("<plus-component style=\"display:none\" bp-type=\"RenderFragment\"><b>frag</b></plus-component>"
                + "<plus-component style=\"display:none\" bp-type=\"Hello\"><i>hello</i></plus-component>");
            // The renderer's CE item passes an ElementReference as its third argument.
            Assert.Contains(Synced(), s => s.Action == "CE" && (long)s.Args[0] == r.ControlID && s.Args[2] is ElementReference);
        }

        [Fact]
        public void PagerLoadsTheNextPageWhenTheListEndIsInRange()
        {
            // Fetching pages 0 and 1 returns two ints each; page 2 and later return none, which
            // ends the list.
            var cut = Render<MobileScrollDownPager<int>>(p => p.Add(x => x.PageSize, 2)
                .Add(x => x.ItemTemplate, i => b => b.AddContent(0, $"[{i}]"))
                .Add(x => x.LoadingIndicator, _ => b => b.AddContent(0, "loading"))
                .Add(x => x.CompleteIndicator, _ => b => b.AddContent(0, "end"))
                .Add(x => x.OnFetchItemsAsync, a => { a.Items = a.PageIndex < 2 ? new[] { a.PageIndex * 2, a.PageIndex * 2 + 1 } : new int[0]; return System.Threading.Tasks.Task.CompletedTask; }));
            Assert.Contains("[0][1]", cut.Markup);
            for (var page = 1; page <= 2; page++)
            {
                // On each pass the marker registers an 'OnInRange' client command, and invoking it
                // as the browser would loads the next page; the empty third page shows the
                // complete indicator.
                var spot = cut.FindComponent<BlazorDomTree>().Instance.Root;
                Assert.Contains(Synced(), s => s.Action == "CE" && (long)s.Args[0] == spot.ControlID && ((string)s.Args[1]).Contains("'OnInRange'"));
                Run(() => Invoke("ClientCommand", spot.ControlID, "OnInRange"));
                cut.WaitForAssertion(() => Assert.Contains(page == 1 ? "[2][3]" : "end", cut.Markup));
            }
            // Once loading is finished, the loading indicator is gone.
            Assert.DoesNotContain("loading", cut.Markup);
        }

        [Fact]
        public void PagerFetchesTheFirstPageOnceWhenTheParentRendersDuringTheFetch()
        {
            var fetched = new System.Threading.Tasks.TaskCompletionSource();
            var calls = 0;
            RenderFragment<MobileScrollDownPager<int>> ind = _ => b => b.AddContent(0, "-");
            // The fetch waits on a TaskCompletionSource, so the first fetch is still running when
            // the parent renders again with a new PageSize.
            var cut = Render<MobileScrollDownPager<int>>(p => p.Add(x => x.ItemTemplate, i => b => b.AddContent(0, $"[{i}]")).Add(x => x.LoadingIndicator, ind)
                .Add(x => x.CompleteIndicator, ind).Add(x => x.OnFetchItemsAsync, async a => { calls++; await fetched.Task; a.Items = new[] { 7 }; }));
            cut.Render(p => p.Add(x => x.PageSize, 1));
            // Completing the fetch on the renderer's thread lets the pager render item 7.
            Renderer.Dispatcher.InvokeAsync(fetched.SetResult).Wait();
            cut.WaitForAssertion(() => Assert.StartsWith("<div>[7]<div", cut.Markup));
            // Only one fetch ran, even though the parent rendered again while it was running.
            Assert.Equal(1, calls);
        }
    }
}
