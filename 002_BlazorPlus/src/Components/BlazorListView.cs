/*
 * Defines the pieces a list view is built from: head, body and foot section components plus the
 * row and cell model. The three section components add nothing to the render tree. Each one reads
 * the BlazorListView from the cascading parameter, appends itself to its ListViewComponents, and
 * throws if no list view cascades down. A BlazorListViewItem keeps some row data in plain fields
 * and the rest through the inherited indexer, keyed by private static objects. It also owns a list
 * of BlazorListViewCell objects whose first cell reads through to the item's own Text and
 * HtmlCode. FireClickEvent turns a mouse click into a BlazorListViewEventArgs delivered first to
 * the item's handler and then to the list view's handler.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;

namespace BlazorPlus
{
    /// <summary>
    /// 表示BlazorListView的表格标题区
    /// </summary>
    public class BlazorListViewTableHead : ComponentBase
    {
        /// <summary>
        /// BlazorListView的引用
        /// </summary>
        [CascadingParameter]
        public BlazorListView ListView
        {
            get;
            set;
        }
        /// <summary>
        /// 额外的属性
        /// </summary>

        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object> AdditionAttributes
        {
            get;
            set;
        }
        /// <summary>
        /// 内容
        /// </summary>
        [Parameter]
        public RenderFragment ChildContent { get; set; }

        /// <summary>
        /// REFLECTION USE ONLY
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The check runs on every render, so a section placed outside a list view fails on its
            // first render rather than doing nothing.
            if (ListView == null)
            {
                throw new Exception("BlazorListViewTableHead require BlazorListView");
            }
            // Registration happens on every BuildRenderTree call. This component never renders its
            // ChildContent or AdditionAttributes itself; they reach the page only through whatever
            // reads ListViewComponents.
            ListView.ListViewComponents.Add(this);
        }
    }
    /// <summary>
    /// 表示BlazorListView的表格体部
    /// </summary>
    public class BlazorListViewTableBody : ComponentBase
    {
        /// <summary>
        /// BlazorListView的引用
        /// </summary>
        [CascadingParameter]
        public BlazorListView ListView
        {
            get;
            set;
        }
        /// <summary>
        /// 额外的属性
        /// </summary>
        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object> AdditionAttributes
        {
            get;
            set;
        }
        /// <summary>
        /// 内容
        /// </summary>
        [Parameter]
        public RenderFragment ChildContent { get; set; }

        /// <summary>
        /// REFLECTION USE ONLY
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (ListView == null)
            {
                throw new Exception("BlazorListViewTableBody require BlazorListView");
            }
            // Same registration as the head section, done on every render.
            ListView.ListViewComponents.Add(this);
        }
    }
    /// <summary>
    /// 表示BlazorListView的表格页脚部
    /// </summary>
    public class BlazorListViewTableFoot : ComponentBase
    {
        /// <summary>
        /// BlazorListView的引用
        /// </summary>
        [CascadingParameter]
        public BlazorListView ListView
        {
            get;
            set;
        }
        /// <summary>
        /// 额外的属性
        /// </summary>
        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object> AdditionAttributes
        {
            get;
            set;
        }
        /// <summary>
        /// 内容
        /// </summary>
        [Parameter]
        public RenderFragment ChildContent
        {
            get;
            set;
        }

        /// <summary>
        /// REFLECTION USE ONLY
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (ListView == null)
            {
                throw new Exception("BlazorListViewTableFoot require BlazorListView");
            }
            // Same registration as the head and body sections, done on every render.
            ListView.ListViewComponents.Add(this);
        }
    }

    /// <summary>
    /// BlazorListView中的项
    /// </summary>
    public class BlazorListViewItem : BlazorBaseItem
    {
        /// <summary>
        /// Cells are added only by the constructor and AddCell, each with index equal to the list
        /// count at that moment. So a cell's CellIndex always equals its position in this list.
        /// </summary>
        private List<BlazorListViewCell> cells = new List<BlazorListViewCell>();
        /// <summary>
        /// 构造函数
        /// </summary>
        public BlazorListViewItem()
        {
            // Cell 0 is created up front, so this[0] is never null and the first column reads
            // through to the item's Text and HtmlCode.
            cells.Add(new BlazorListViewCell(this, 0));
        }
        /// <summary>
        /// 添加单元格
        /// </summary>
        public void AddCell(string text)
        {
            // The new index is the current count. For example, the first AddCell on a fresh item
            // gets index 1 because cell 0 already exists, and its text is stored in the cell
            // itself.
            var cell = new BlazorListViewCell(this, cells.Count) { Text = text };
            cells.Add(cell);
        }
        /// <summary>
        /// 获取单元格
        /// </summary>
        public BlazorListViewCell this[int index]
        {
            get
            {
                // Indexes at or past the count give null instead of throwing: with cells 0 to 2,
                // this[5] is null. A negative index passes the check and reaches the list indexer,
                // which throws ArgumentOutOfRangeException.
                return index < cells.Count ? cells[index] : null;
            }
        }
        /// <summary>
        /// 获取单元格列表
        /// </summary>
        public IReadOnlyList<BlazorListViewCell> Cells
        {
            get
            {
                // Returns the live list behind a read-only interface, so callers see cells added
                // later but get no add or remove methods.
                return cells;
            }
        }

        /// <summary>
        /// 类属性
        /// </summary>

        public Dictionary<string, object> Attributes
        {
            // Read and written through the inherited indexer under its own static key; the getter
            // casts whatever entry is stored, so an unset entry comes back as null.
            get { return (Dictionary<string, object>)this[propertyAttributes]; }
            set { this[propertyAttributes] = value; }
        }

        /// <summary>
        /// 获取或设置所在项组
        /// </summary>
        public string ItemGroup
        {
            get { return (string)this[propertyItemGroup]; }
            set { this[propertyItemGroup] = value; }
        }

        /// <summary>
        /// Icon的CSS类名
        /// </summary>
        public string IconCssClass
        {
            // IconCssClass, NodeCssClass and IsExpanded use plain private fields instead of the
            // indexer used by the other row properties.
            get { return iconCssClass; }
            set { iconCssClass = value; }
        }
        private string iconCssClass;

        /// <summary>
        /// 树形节点的CSS类名
        /// </summary>
        public string NodeCssClass
        {
            get { return nodeCssClass; }
            set { nodeCssClass = value; }
        }
        private string nodeCssClass;

        /// <summary>
        /// 是否已展开
        /// </summary>
        public bool IsExpanded
        {
            // Defaults to false, so an item counts as collapsed until this is set.
            get { return isExpand; }
            set { isExpand = value; }
        }
        private bool isExpand;

        /// <summary>
        /// 行的CSS类名
        /// </summary>
        public string RowCssClass
        {
            get { return (string)this[propertyRowCssClass]; }
            set { this[propertyRowCssClass] = value; }
        }

        /// <summary>
        /// 行的样式
        /// </summary>
        public string RowCssText
        {
            get { return (string)this[propertyRowCssText]; }
            set { this[propertyRowCssText] = value; }
        }

        /// <summary>
        /// 树形节点的样式
        /// </summary>
        public string NodeCssText
        {
            get { return (string)this[propertyNodeCssText]; }
            set { this[propertyNodeCssText] = value; }
        }

        /// <summary>
        /// 设置项回调
        /// </summary>
        public EventCallback<BlazorListViewEventArgs> OnItemClick
        {
            get { 
                var v=this[propertyOnItemClick];
                // An unset entry is null, and null cannot be unboxed into the EventCallback
                // struct, so Empty (HasDelegate false) is returned in its place.
                if (v == null) return EventCallback<BlazorListViewEventArgs>.Empty;
                else  return (EventCallback<BlazorListViewEventArgs>)v;
            }
            set { this[propertyOnItemClick] = value; }
        }

        /// <summary>
        /// Returns the mouse callback to attach for this item in the given list view, combining the
        /// item-level and list-level OnItemClick handlers.
        /// </summary>
        internal EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs> FireClickEvent(BlazorListView listview)
        {
            // With no handler on either the item or the list view, Empty is returned and no
            // delegate is created at all.
            if (this.OnItemClick.HasDelegate == false && listview.OnItemClick.HasDelegate == false)
            {
                return EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>.Empty;
            }

            // Both handlers are checked again inside the callback, so the handlers present at
            // click time are the ones invoked.
            return EventCallback.Factory
                .Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, async (me) =>
            {
                BlazorListViewEventArgs eventargs = new BlazorListViewEventArgs();
                eventargs.ListView = listview;
                eventargs.ListItem = this;
                eventargs.MouseEvent = me;

                if (this.OnItemClick.HasDelegate)
                {
                    await this.OnItemClick.InvokeAsync(eventargs);
                }

                // The item handler can set CancelBubble to stop the list view's OnItemClick from
                // running for this click.
                if (eventargs.CancelBubble == true) return;

                if (listview.OnItemClick.HasDelegate)
                {
                    await listview.OnItemClick.InvokeAsync(eventargs);
                }

            });
        }

        /// <summary>
        /// 属性模板
        /// </summary>
        public RenderFragment<BlazorListViewItem> NodeTemplate
        {
            // Like the other indexer-backed properties, this reads as null until a template is
            // set.
            get { return (RenderFragment<BlazorListViewItem>)this[propertyNodeTemplate]; }
            set { this[propertyNodeTemplate] = value; }
        }

        /// <summary>
        /// 属性模板
        /// </summary>
        public RenderFragment<BlazorListViewItem> IconTemplate
        {
            get { return (RenderFragment<BlazorListViewItem>)this[propertyIconTemplate]; }
            set { this[propertyIconTemplate] = value; }
        }

        /// <summary>
        /// Each static object is a distinct identity shared by every item and used as the indexer
        /// key for exactly one property.
        /// </summary>
        private static object propertyAttributes = new object();
        private static object propertyItemGroup = new object();
        private static object propertyRowCssClass = new object();
        private static object propertyRowCssText = new object();
        private static object propertyNodeCssText = new object();
        private static object propertyOnItemClick = new object();
        private static object propertyNodeTemplate = new object();
        private static object propertyIconTemplate = new object();
    }
    /// <summary>
    /// BlazorListView中的单元格
    /// </summary>
    public class BlazorListViewCell
    {
        /// <summary>
        /// The owning item and position are fixed at construction; text, HTML and attributes are
        /// per-cell values.
        /// </summary>
        private readonly BlazorListViewItem item;
        private readonly int index;
        private string text;
        private string htmlCode;
        private Dictionary<string, object> attributes;
        /// <summary>
        /// 所属的行
        /// </summary>
        public BlazorListViewItem ListItem
        {
            get { return item; }
        }
        /// <summary>
        /// 索引号
        /// </summary>
        public int CellIndex
        {
            get { return index; }
        }

        /// <summary>
        /// Internal, so cells are only created by BlazorListViewItem with the index it assigns.
        /// </summary>
        internal BlazorListViewCell(BlazorListViewItem parentitem, int index)
        {
            this.item = parentitem;
            this.index = index;
        }

        /// <summary>
        /// 文本
        /// </summary>
        public string Text
        {
            get
            {
                // For cell 0 the getter always returns the owning item's Text; every other cell
                // returns its own stored text.
                return index == 0 ? item.Text : text;
            }
            set
            {
                text = value;
            }
        }
        /// <summary>
        /// HTML代码
        /// </summary>
        public string HtmlCode
        {
            // As with Text, cell 0 returns the owning item's HtmlCode and other cells return their
            // own field.
            get { return index == 0 ? item.HtmlCode : htmlCode; }
            set { htmlCode = value; }
        }
        /// <summary>
        /// 属性
        /// </summary>
        public Dictionary<string, object> Attributes
        {
            get { return attributes; }
            set { attributes = value; }
        }
    }
}
