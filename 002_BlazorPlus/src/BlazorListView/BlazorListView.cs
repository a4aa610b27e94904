/*
 * Renders a list as an HTML table. The content is built from Items and from child column and
 * section components declared in ChildContent. BuildRenderTree cascades this instance to
 * ChildContent. Each child component then adds itself to ListViewColumns or ListViewComponents
 * instead of emitting markup. A trailing nested component, placed after ChildContent, calls
 * RenderTable once those lists are filled. RenderTable and the rows it produces delegate to
 * further nested components, which call back into RenderTableHeadColumn, RenderTableRows and
 * RenderTableRow. Injected scripts move the caption, thead and tfoot on scroll so they stay
 * visible inside the scrolling outer element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace BlazorPlus
{
    /// <summary>
    /// BlazorListView
    /// </summary>
    public class BlazorListView : ComponentBase
    {
        /// <summary>
        /// 附加屬性
        /// </summary>
        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object> AdditionAttributes { get; set; }

        /// <summary>
        /// 外層元素標籤名
        /// </summary>
        [Parameter] public string TagName { get; set; } = "bp-listview";

        /// <summary>
        /// 行點擊事件
        /// </summary>
        [Parameter] public EventCallback<BlazorListViewEventArgs> OnItemClick { get; set; }

        /// <summary>
        /// 數據行
        /// </summary>
        [Parameter] public IEnumerable<BlazorListViewItem> Items { get; set; }

        /// <summary>
        /// 列及其他子組件
        /// </summary>
        [Parameter] public RenderFragment ChildContent { get; set; }

        /// <summary>
        /// 使用中的 BlazorListViewTemplates 組件
        /// </summary>
        private BlazorListViewTemplates ListViewTemplate;

        /// <summary>
        /// 使用 BlazorListViewColumn 組件集合
        /// </summary>
        internal List<BlazorListViewColumn> ListViewColumns = new List<BlazorListViewColumn>();

        /// <summary>
        /// 使用 BlazorListViewTemplates 等組件集合
        /// </summary>
        internal List<ComponentBase> ListViewComponents = new List<ComponentBase>();

        /// <summary>
        /// listview整個渲染過程全部代碼, 包含 BlazorListViewColumn 連同 Items
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Both lists are rebuilt on every render, because each child component adds itself
            // again when it renders; without clearing, columns and sections from the previous
            // render would be duplicated and RenderTable would throw on repeated sections.
            ListViewColumns.Clear();
            ListViewComponents.Clear();
            // With no ChildContent there can be no registered columns, so only a placeholder
            // element holding the text is rendered, and no cascading value is created.
            if (ChildContent == null)
            {
                builder.OpenElement(1, TagName);
                builder.AddContent(2, "require columns");
                builder.CloseElement();
                return;
            }
            // The CascadingValue is what fills the [CascadingParameter] ListView of the column and
            // section components; without it their BuildRenderTree throws.
            builder.OpenComponent<CascadingValue<BlazorListView>>(0);
            builder.AddAttribute(1, "Value", this);            
            // ChildContent is emitted before BlazorListView_RenderColumn, so the child components
            // render and register ahead of it, and the table is built from complete lists.
            builder.AddAttribute(9, "ChildContent", (RenderFragment)((builder2) =>
           {
               ChildContent(builder2);
               builder2.OpenComponent<BlazorListView_RenderColumn>(101);
               builder2.AddAttribute(102, "ListView", this);               
               builder2.CloseComponent();
           }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Exists only to run RenderTable in its own render pass, after the sibling components from
        /// ChildContent have added themselves.
        /// </summary>
        class BlazorListView_RenderColumn : ComponentBase
        {
            [Parameter] public BlazorListView ListView { get; set; }
            protected override void BuildRenderTree(RenderTreeBuilder builder)
            {
                ListView.RenderTable(builder);
            }
        }

        /// <summary>
        ///  table及下面所有的html代碼
        /// </summary>
        void RenderTable(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, TagName);
            {
                // The template is found again on each pass from the freshly registered components,
                // so a template removed from ChildContent stops applying.
                ListViewTemplate = null;
                BlazorListViewTable table = null;
                BlazorListViewTableCaption caption = null;
                BlazorListViewTableHead head = null;
                BlazorListViewTableBody body = null;
                BlazorListViewTableFoot foot = null;
                // Each section type may appear at most once; a second instance of the same type
                // throws. Registered components of other types are ignored here.
                foreach (var listViewComponent in ListViewComponents)
                {
                    if (listViewComponent is BlazorListViewTemplates)
                    {
                        if (ListViewTemplate != null)
                        {
                            throw new Exception("too many BlazorListViewTemplates");
                        }
                        ListViewTemplate = listViewComponent as BlazorListViewTemplates;
                    }
                    if (listViewComponent is BlazorListViewTable)
                    {
                        if (table != null)
                        {
                            throw new Exception("too many BlazorListViewTable");
                        }
                        table = listViewComponent as BlazorListViewTable;
                    }
                    if (listViewComponent is BlazorListViewTableCaption)
                    {
                        if (caption != null)
                        {
                            throw new Exception("too many BlazorListViewTableCaption");
                        }
                            caption = listViewComponent as BlazorListViewTableCaption;
                    }
                    if (listViewComponent is BlazorListViewTableHead)
                    {
                        if (head != null)
                        {
                            throw new Exception("too many BlazorListViewTableHead");
                        }
                        head = listViewComponent as BlazorListViewTableHead;
                    }
                    if (listViewComponent is BlazorListViewTableBody)
                    {
                        if (body != null)
                        {
                            throw new Exception("too many BlazorListViewTableBody");
                        }
                        body = listViewComponent as BlazorListViewTableBody;
                    }
                    if (listViewComponent is BlazorListViewTableFoot)
                    {
                        if (foot != null)
                        {
                            throw new Exception("too many BlazorListViewTableFoot");
                        }
                        foot = listViewComponent as BlazorListViewTableFoot;
                    }
                }

                // The list view's own unmatched attributes go on the outer TagName element, not on
                // the table, so that element can be styled as the scrolling container the scripts
                // below expect.
                if (AdditionAttributes != null)
                    builder.AddMultipleAttributes(2, AdditionAttributes);
                builder.OpenElement(3, "table");
                {
                    // A table component's attributes go on the table element, while its
                    // ChildContent is placed inside tbody ahead of the item rows.
                    if(table?.AdditionAttributes != null)
                        builder.AddMultipleAttributes(4, table.AdditionAttributes);
                    #region table caption
                    if(caption != null)
                    {
                        builder.OpenElement(5, "caption");
                        if (caption.AdditionAttributes != null)
                            builder.AddMultipleAttributes(6, caption.AdditionAttributes);
                        // The script shifts the caption by the container's scroll offset so it
                        // stays in view. For a bottom-side caption, the offset is scrollTop +
                        // clientHeight - table height; with scrollTop 0, clientHeight 300 and a
                        // 1000px table, it moves up 700px to the visible bottom edge.
                        builder.AddElementReferenceCapture(7, er =>
                            BlazorSession.Current.EvalCode(@"
var caption=arguments[0];
var table=caption.parentNode;
var div=table.parentNode;
function doscroll(){
    if(window.getComputedStyle(caption).captionSide=='bottom')
        caption.style.transform='translate(0,'+(div.scrollTop+div.clientHeight-table.offsetHeight)+'px)';
    else
        caption.style.transform='translate(0,'+div.scrollTop+'px)';
}
div.addEventListener('scroll',doscroll);
doscroll();
", er));
                        if (caption.ChildContent != null)
                            builder.AddContent(8, caption.ChildContent);
                        builder.CloseElement();
                    }
                    #endregion
                    #region table head
                    // The thead is always emitted, even without a head component, so the column
                    // header cells always appear.
                    builder.OpenElement(11, "thead");
                    if (head?.AdditionAttributes != null)
                        builder.AddMultipleAttributes(12, head.AdditionAttributes);
                    // On every scroll of the container, the header is translated down by
                    // scrollTop, which keeps it pinned to the top of the visible area.
                    builder.AddElementReferenceCapture(13, er =>
                            BlazorSession.Current.EvalCode(@"
var thead=arguments[0];
var table=thead.parentNode;
var div=table.parentNode;
div.addEventListener('scroll',function(){
    thead.style.transform='translate(0,'+div.scrollTop+'px)';
});
", er));

                    builder.OpenElement(19, "tr");
                    // The header cells are produced by a nested component that calls
                    // RenderTableHeadColumn, which also assigns the CellIndex values the rows rely
                    // on.
                    builder.OpenComponent<BlazorListView_RenderTableHeadColumn>(21);
                    builder.AddAttribute(22, "ListView", this);
                    builder.CloseComponent();
                    builder.CloseElement();//thead/tr

                    if (head?.ChildContent != null)
                        builder.AddContent(23, head.ChildContent);
                    builder.CloseElement();//thead
                    #endregion
                    #region table body
                    builder.OpenElement(30, "tbody");
                    if (body?.AdditionAttributes != null)
                        builder.AddMultipleAttributes(31, body.AdditionAttributes);
                    if (table?.ChildContent != null)
                        builder.AddContent(35, table.ChildContent);

                    // When Items is null, no rows are rendered, but the body section's
                    // ChildContent still appears after the place the rows would take.
                    if (Items != null)
                    {
                        builder.OpenComponent<BlazorListView_RenderTableRows>(41);
                        builder.AddAttribute(42, "ListView", this);
                        builder.CloseComponent();
                    }
                    if (body?.ChildContent != null)
                        builder.AddContent(45, body.ChildContent);
                    builder.CloseElement();//tbody
                    #endregion
                    #region table foot
                    // The tfoot is emitted only when a foot component is registered, unlike the
                    // thead.
                    if (foot != null)
                    {
                        builder.OpenElement(51, "tfoot");
                        if (foot?.AdditionAttributes != null)
                            builder.AddMultipleAttributes(52, foot.AdditionAttributes);
                        // The same formula as the bottom caption keeps the footer at the lower
                        // edge of the visible area, and it is applied once immediately as well as
                        // on scroll.
                        builder.AddElementReferenceCapture(53, er =>
                            BlazorSession.Current.EvalCode(@"
var tfoot=arguments[0];
var table=tfoot.parentNode;
var div=table.parentNode;
function doscroll(){
    tfoot.style.transform='translate(0,'+(div.scrollTop+div.clientHeight-table.offsetHeight)+'px)';
}
div.addEventListener('scroll',doscroll);
doscroll();
", er));
                        if (foot.ChildContent != null)
                            builder.AddContent(54, foot.ChildContent);
                        builder.CloseElement();//tfoot
                    }
                    #endregion
                }
                builder.CloseElement();//table
            }
            builder.CloseElement();
        }

        /// <summary>
        /// tbody下面渲染多行
        /// </summary>
        class BlazorListView_RenderTableRows : ComponentBase
        {
            /// <summary>
            /// A wrapper component, so the rows render in their own pass through RenderTableRows.
            /// </summary>
            [Parameter] public BlazorListView ListView { get; set; }
            protected override void BuildRenderTree(RenderTreeBuilder builder)
            {
                ListView.RenderTableRows(builder);
            }
        }

        /// <summary>
        /// thead/tr下面渲染BlazorListViewColumn生成的td
        /// </summary>
        class BlazorListView_RenderTableHeadColumn : ComponentBase
        {
            /// <summary>
            /// A wrapper component, so the header cells render in their own pass through
            /// RenderTableHeadColumn.
            /// </summary>
            [Parameter] public BlazorListView ListView { get; set; }
            protected override void BuildRenderTree(RenderTreeBuilder builder)
            {
                ListView.RenderTableHeadColumn(builder);
            }
        }

        /// <summary>
        /// 生成thead/tr/td
        /// </summary>
        void RenderTableHeadColumn(RenderTreeBuilder builder)
        {
            // CellIndex is the column's registration position. It selects the item's cell and is
            // the base for sequence numbers. RenderTableRow reads CellIndex without setting it, so
            // it depends on this assignment.
            for (int i = 0; i < ListViewColumns.Count; i++)
            {
                ListViewColumns[i].CellIndex = i;
            }
            // A higher DisplayOrder is shown first, and OrderByDescending is stable, so equal
            // values keep registration order; for example A(0), B(5), C(0) becomes B, A, C.
            var columns = ListViewColumns.OrderByDescending(v => v.DisplayOrder).ToList();
            foreach (var column in columns)
            {
                if (!column.IsVisible) continue;
                // Sequence numbers come from CellIndex, not display position, so a column keeps
                // the same numbers when reordered; CellIndex 2 gives td 21, attributes 22, and
                // header 23 or 24.
                int seq = column.CellIndex * 10;
                builder.OpenElement(seq + 1, "td");
                {
                    if (column.AdditionAttributes != null)
                        builder.AddMultipleAttributes(seq + 2, column.AdditionAttributes);
                    // HeaderTemplate takes precedence over HeaderText; with neither set, the td is
                    // left empty.
                    if (column.HeaderTemplate != null)
                        builder.AddContent(seq + 3, column.HeaderTemplate);
                    else if (column.HeaderText != null)
                        builder.AddContent(seq + 4, column.HeaderText);
                }
                builder.CloseElement();
            }
        }

        /// <summary>
        /// tbody下面渲染多行
        /// </summary>
        void RenderTableRows(RenderTreeBuilder builder)
        {
            // Without an ItemGroupTemplate, items are rendered as a flat sequence of rows.
            if (ListViewTemplate?.ItemGroupTemplate == null)
            { // 無分組
                int seq = 0;
                foreach (var item in Items)
                {
                    // seq advances before the visibility check, so hidden items still use up their
                    // slot; the nth item always uses numbers 10n+1 to 10n+6, whatever is hidden
                    // before it.
                    seq += 10;
                    if (!item.IsVisible) continue;
                    builder.OpenElement(seq + 1, "tr");
                    // Keying by the item instance lets the diff match rows to the same items when
                    // items are inserted, removed or hidden.
                    builder.SetKey(item);
                    var itemClick = item.FireClickEvent(this);
                    // onclick is attached only when the returned callback has a delegate, so rows
                    // without a handler get no click attribute.
                    if (itemClick.HasDelegate)
                        builder.AddAttribute(seq + 2, "onclick", itemClick);
                    if (item.Attributes != null)
                        builder.AddMultipleAttributes(seq + 3, item.Attributes);
                    // Each row's cells come from a separate component, so a row can re-render
                    // independently of the others.
                    builder.OpenComponent<BlazorListView_RenderTableRow>(seq + 4);                       
                    builder.AddAttribute(seq + 5, "ListView", this);
                    builder.AddAttribute(seq + 6, "ListItem", item);
                    builder.CloseComponent();
                    builder.CloseElement();
                }
            }
            else
            { // 有分組
                int index = 0;
                // Groups are runs of consecutive items with equal ItemGroup, so equal names that
                // are not adjacent form separate groups; ItemGroup values a, a, b, a give the
                // groups [a,a], [b], [a].
                var arrayItems = Items.ToArray();
                while (index < arrayItems.Length)
                {
                    int groupIndex = index;
                    var group = new List<BlazorListViewItem>();
                    var groupName = arrayItems[index].ItemGroup;
                    group.Add(arrayItems[index]);
                    index++;
                    for (; index < arrayItems.Length; index++)
                    {
                        if (groupName != arrayItems[index].ItemGroup)
                        {
                            break;
                        }
                        group.Add(arrayItems[index]);
                    }
                    // A group whose items are all hidden renders neither its group template nor
                    // any rows.
                    if (group.Any(v=>v.IsVisible))
                    {
                        // The group template takes the sequence number of the group's first item
                        // times 10, and each item's row uses that item's own base plus 1 to 5. For
                        // a group starting at index 3, the template is at 30 and the rows start at
                        // 31 and 41.
                        builder.AddContent(groupIndex*10, ListViewTemplate.ItemGroupTemplate(group.ToArray()));
                        for (int i = 0; i < group.Count; i++)
                        {
                            // The base is the item's position in Items, so sequence numbers stay
                            // the same whether or not grouping splits the list differently on the
                            // next render.
                            int seq = (groupIndex + i) * 10;
                            var item = group[i];
                            if (!item.IsVisible) continue;
                            builder.OpenElement(seq + 1, "tr");
                            builder.SetKey(item);
                            var itemClick = item.FireClickEvent(this);
                            if (itemClick.HasDelegate)
                                builder.AddAttribute(seq + 2, "onclick", itemClick);
                            if (item.Attributes != null)
                                builder.AddMultipleAttributes(seq + 2, item.Attributes);
                            builder.OpenComponent<BlazorListView_RenderTableRow>(seq + 3);
                            builder.AddAttribute(seq + 4, "ListView", this);
                            builder.AddAttribute(seq + 5, "ListItem", item);
                            builder.CloseComponent();
                            builder.CloseElement();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// tbody/tr下面渲染多個td, (來自BlazorListViewItem和BlazorListViewColumn)
        /// </summary>
        class BlazorListView_RenderTableRow : ComponentBase
        {
            [Parameter] public BlazorListView ListView { get; set; }
            [Parameter] public BlazorListViewItem ListItem { get; set; }
            protected override void BuildRenderTree(RenderTreeBuilder builder)
            {
                ListView.RenderTableRow(builder, ListItem);
            }
        }

        /// <summary>
        /// 生成tbody/tr/td行
        /// </summary>
        void RenderTableRow(RenderTreeBuilder builder, BlazorListViewItem item)
        {
            // The same ordering as the header keeps each row's cells aligned under the matching
            // header cells.
            var columns = ListViewColumns.OrderByDescending(v => v.DisplayOrder).ToList();
            foreach (var column in columns)
            {
                if (!column.IsVisible) continue;
                // The same CellIndex-based numbering as the header cells, so a cell keeps its
                // sequence numbers when columns are reordered.
                int seq = column.CellIndex * 10;
                builder.OpenElement(seq + 1, "td");
                // The item may have no cell for this column; a null cell still produces a td, and
                // CellTemplate then receives a new cell built from the item and CellIndex.
                var cell = item[column.CellIndex];
                if (cell?.Attributes != null)
                    builder.AddMultipleAttributes(seq + 2, cell.Attributes);
                // Content precedence is CellTemplate, then ItemTemplate, then the cell's HtmlCode,
                // the cell's Text, the item's HtmlCode and finally the item's Text; when all are
                // absent, the td is empty.
                if (column.CellTemplate != null)
                {
                    builder.AddContent(seq + 3, column.CellTemplate(cell ?? new BlazorListViewCell(item, column.CellIndex)));
                }
                else
                if (column.ItemTemplate != null)
                {
                    builder.AddContent(seq + 4, column.ItemTemplate(item));
                }
                else
                if (cell?.HtmlCode != null)
                {
                    // The MarkupString cast inserts HtmlCode as raw markup, without the encoding
                    // that plain text content receives.
                    builder.AddContent(seq + 5, (MarkupString)cell.HtmlCode);
                }
                else
                if (cell?.Text != null)
                {
                    builder.AddContent(seq + 6, cell.Text);
                }
                else
                if (item.HtmlCode != null)
                {
                    builder.AddContent(seq + 7, (MarkupString)item.HtmlCode);
                }
                else
                if (item.Text != null)
                {
                    builder.AddContent(seq + 8, item.Text);
                }
                builder.CloseElement();
            }
        }


    }
}
