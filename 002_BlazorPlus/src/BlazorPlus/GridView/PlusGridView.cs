/*
 * Builds an HTML table whose header row holds one th per column and whose tbody holds one row per
 * item, plus an optional detail row after an item. The item and column collections change their
 * lists first and then call the Internal_ methods here, which mirror the change in the control
 * tree: adding or removing header cells and per-item cells, appending rows, or moving rows. Client
 * click and double click commands are mapped back to the clicked item and column and passed to
 * subscribers, while attributes on the table signal which item features are active.
 */
using System;
using System.Collections.Generic;

namespace BlazorPlus
{
    /// <summary>
    /// a server side rendered, client side enhanced GridView
    /// </summary>
    public class PlusGridView : PlusControl
    {
        private PlusGridItemCollection _items;
        private PlusGridColumnCollection _columns;
        private PlusControl _header;
        private PlusControl _thead;
        private PlusControl _tbody;
        private PlusControl _tfoot;
        private Action<PlusGridCell, Action> _customCellRenderer = null;

        public PlusGridView()
            : base("table")
        {
            // Children are created in table order: thead holding the single header row, then
            // tbody, then tfoot.
            _thead = Create("thead");
            _header = _thead.Create("tr");

            _tbody = Create("tbody");
            _tfoot = Create("tfoot");
            this.Eval("PlusGridView_Init(this);");
            _header.CssClass = "bpcgridheader";
            // The collections are created last; each keeps a reference to this grid and calls back
            // into it on every change.
            _items = new PlusGridItemCollection(this);
            _columns = new PlusGridColumnCollection(this);
        }

        /// <summary>
        /// When set, every cell render goes through this delegate, which receives the cell and its
        /// default render action.
        /// </summary>
        public Action<PlusGridCell, Action> CustomCellRenderer
        {
            get { return _customCellRenderer; }
            set { _customCellRenderer = value; }
        }

        /// <summary>
        /// Shows a single full-width placeholder row while there are no items; with any items it
        /// does nothing. The colspan is refreshed on every call, so with 3 columns it becomes "3"
        /// even if the cell is already placed. If the cell already sits in a row of this tbody it
        /// stays; otherwise it is detached from its old parent, the tbody is emptied and a new row
        /// is created for it.
        /// </summary>
        public void ShowEmptyCell()
        {
            if (Items.Count != 0)
                return;
            EmptyCell.Attribute("colspan", Columns.Count.ToString());
            if (EmptyCell.Parent != null)
            {
                if (EmptyCell.Parent.Parent == _tbody)
                    return;
                EmptyCell.Parent.RemoveChild(EmptyCell);
            }
            _tbody.ClearChildren();
            _tbody.Create("tr").AppendChild(EmptyCell);
        }

        private PlusControl _emptyCell;
        public PlusControl EmptyCell
        {
            get
            {
                // Created on first access and reused afterwards, so changes made to it carry over
                // between ShowEmptyCell calls.
                return _emptyCell ?? (_emptyCell =
                    new PlusControl("td").CssClass("bpcgridemptycell").CssText("text-align:center;padding:20px").InnerText("(EMPTY)"));
            }
        }

        public override string ControlClassName()
        {
            return base.ControlClassName() + " bpcgridview";
        }
        /// <summary>
        /// the header'tr element in the thead
        /// </summary>
        public PlusControl Header
        {
            get { return _header; }
        }
        /// <summary>
        /// the thead element
        /// </summary>
        public PlusControl THead
        {
            get { return _thead; }
        }
        /// <summary>
        /// the tbody element
        /// </summary>
        public PlusControl TBody
        {
            get { return _tbody; }
        }
        /// <summary>
        /// the tfoot element
        /// </summary>
        public PlusControl TFoot
        {
            get { return _tfoot; }
        }

        public PlusGridItemCollection Items
        {
            get { return _items; }
        }

        public PlusGridColumnCollection Columns
        {
            get { return _columns; }
        }
        /// <summary>
        /// the last column
        /// </summary>
        public PlusGridColumn LastColumn
        {
            get { return _columns.Last; }
        }
        /// <summary>
        /// the last item
        /// </summary>
        public PlusGridItem LastItem
        {
            get { return _items.Last; }
        }

        /// <summary>
        /// change the order of the column
        /// </summary>
        /// <param name="column"></param>
        /// <param name="index"></param>
        public void SetColumnIndex(PlusGridColumn column, int index)
        {
            _columns.SetIndex(column, index);
        }

        /// <summary>
        /// change the order of the item
        /// </summary>
        /// <param name="item"></param>
        /// <param name="index"></param>
        public void SetItemIndex(PlusGridItem item, int index)
        {
            _items.SetIndex(item, index);
        }

        private PlusPopupMenu _itemContextMenu;

        /// <summary>
        /// context menu for items
        /// </summary>
        public PlusPopupMenu ItemContextMenu
        {
            get
            {
                return _itemContextMenu;
            }
            set
            {
                // Assigning the same menu again does nothing; otherwise grid-icm carries the
                // menu's ControlID, and is set to null when the menu is cleared.
                if (value == _itemContextMenu)
                    return;
                _itemContextMenu = value;
                SetAttribute("grid-icm", value == null ? null : value.ControlID.ToString());
            }
        }
        /// <summary>
        /// get all checked items
        /// </summary>
        /// <returns></returns>
        public IReadOnlyList<PlusGridItem> GetCheckedItems()
        {
            // Only the first column flagged "checkbox" is used; with no such column the result is
            // an empty array.
            PlusGridColumn checkcol = null;
            foreach (var col in Columns)
            {
                if (col.ColumnFlag == "checkbox")
                {
                    checkcol = col;
                    break;
                }
            }
            if (checkcol == null)
                return new PlusGridItem[0];
            List<PlusGridItem> list = new List<PlusGridItem>();
            foreach (var item in _items)
            {
                // Items are tested by the column's name and collected in their current list order.
                if (item.GetChecked(checkcol.ColumnName))
                    list.Add(item);
            }

            return list;
        }
        /// <summary>
        /// get the checked items in the column
        /// </summary>
        /// <param name="columnname"></param>
        /// <returns></returns>
        public IReadOnlyList<PlusGridItem> GetCheckedItems(string columnname)
        {
            // Unlike the overload above, the name is used as given, without looking for a checkbox
            // column.
            List<PlusGridItem> list = new List<PlusGridItem>();
            foreach (var item in _items)
            {
                if (item.GetChecked(columnname))
                    list.Add(item);
            }

            return list;
        }

        internal void Internal_ColumnIndexChanged(PlusGridColumn col, int to, int from)
        {
            // The header cell moves first, then each item moves its own cell to the same position,
            // keeping cells lined up under their headers.
            _header.SetChildIndex(col, to);
            foreach (var item in _items)
                item.Internal_CellIndexChanged(col, to, from);
        }

        internal void Internal_ColumnAdded(PlusGridColumn col)
        {
            // The new column goes to the end of the header row, and each existing item gets a cell
            // for it.
            _header.AppendChild(col);
            foreach (var item in _items)
                item.Internal_AddCell(col);
        }

        internal void Internal_ColumnRemoved(PlusGridColumn col)
        {
            _header.RemoveChild(col);
            foreach (var item in _items)
                item.Internal_RemoveCell(col);
        }

        /// <summary>
        /// Called after the item list has been reordered, so _items[to + 1] is the item that now
        /// follows the moved one. The tbody can also hold detail rows, so positions come from tbody
        /// indexes rather than list indexes.
        /// </summary>
        internal void Internal_ItemIndexChanged(PlusGridItem item, int to, int from)
        {
            if (to == _items.Count - 1)//to last
            {
                // Moving to the end: the item row goes last, then its detail row is placed after
                // it.
                _tbody.SetChildIndex(item, _tbody.GetChildCount() - 1);
                if (item.DetailCellVisible)
                    _tbody.SetChildIndex(item.DetailCell.Parent, _tbody.GetChildCount() - 1);
            }
            else
            {
                var nextItem = _items[to + 1];
                var diff = 0;
                // When moving down the moved row still sits above nextItem, so one is subtracted.
                // Example: rows A,B,C, moving A from 0 to 1 gives list B,A,C; C is at tbody index
                // 2, diff is 1, and A is set to index 1. Moving C from 2 to 0 gives nextItem A at
                // index 0 with diff 0.
                if (to > from)//向下
                {
                    diff = 1;
                }
                _tbody.SetChildIndex(item, _tbody.GetChildIndex(nextItem) - diff);
                // The detail row uses the index of nextItem read again, since moving the item row
                // may have shifted it.
                if (item.DetailCellVisible)
                    _tbody.SetChildIndex(item.DetailCell.Parent, _tbody.GetChildIndex(nextItem) - diff);
            }
        }

        internal void Internal_ItemAdded(PlusGridItem item)
        {
            // The item is already in the list, so a count of 1 means it is the first one; clearing
            // the tbody drops the empty-cell row added by ShowEmptyCell.
            if (_items.Count == 1)//remove emptycell
                _tbody.ClearChildren();
            _tbody.AppendChild(item);
            // Cells are added in current column order before the first render of the row.
            foreach (var col in Columns)
                item.Internal_AddCell(col);
            item.RenderCells();
        }

        internal void Internal_ItemRemoved(PlusGridItem item)
        {
            // The detail cell is switched off before the row leaves the tbody.
            item.DetailCellVisible = false;
            _tbody.RemoveChild(item);
        }

        private EventHandler<PlusGridEventArgs> _itemCheckedChanged;
        /// <summary>
        /// fired when item checked changed
        /// </summary>
        protected internal void FireItemCheckedChanged(PlusGridEventArgs args)
        {
            if (_itemCheckedChanged != null)
                _itemCheckedChanged(this, args);
        }
        /// <summary>
        /// fired when item checked changed
        /// </summary>
        public event EventHandler<PlusGridEventArgs> ItemCheckedChanged
        {
            add { _itemCheckedChanged += value; }
            remove { _itemCheckedChanged -= value; }
        }
        private EventHandler<PlusGridEventArgs> _itemDetailCellInit;
        /// <summary>
        /// fired when item detail cell is create or update
        /// </summary>
        /// <param name="args"></param>
        protected internal void FireItemDetailInit(PlusGridEventArgs args)
        {
            if (_itemDetailCellInit != null)
                _itemDetailCellInit(this, args);
        }
        /// <summary>
        /// fired when item detail cell is create or update
        /// </summary>
        public event EventHandler<PlusGridEventArgs> ItemDetailInit
        {
            add { _itemDetailCellInit += value; }
            remove { _itemDetailCellInit -= value; }
        }

        private EventHandler<PlusGridEventArgs> _itemClick;
        /// <summary>
        /// Fired when item clicked, need refresh item after call server to show the new item state
        /// </summary>
        public event EventHandler<PlusGridEventArgs> ItemClick
        {
            add
            {
                // Subscribing sets grid-icl on the table; removing the last handler sets it back
                // to null.
                _itemClick += value;
                this.Attribute("grid-icl", "1");
            }
            remove
            {
                _itemClick -= value;
                this.Attribute("grid-icl", _itemClick == null ? null : "1");
            }
        }
        private EventHandler<PlusGridEventArgs> _itemDoubleClick;
        /// <summary>
        /// Fired when item double clicked, need refresh item after call server to show the new item state
        /// </summary>
        public event EventHandler<PlusGridEventArgs> ItemDoubleClick
        {
            add
            {
                _itemDoubleClick += value;
                this.Attribute("grid-idc", "1");
            }
            remove
            {
                _itemDoubleClick -= value;
                this.Attribute("grid-idc", _itemDoubleClick == null ? null : "1");
            }
        }

        public override void AcceptClientCommand(PlusEventArgs args)
        {
            base.AcceptClientCommand(args);
            EventHandler<PlusGridEventArgs> handler = null;
            // Only ItemClick and ItemDoubleClick are handled here; the base runs first for every
            // command.
            if (args.Name == "ItemClick")
                handler = _itemClick;
            if (args.Name == "ItemDoubleClick")
                handler = _itemDoubleClick;
            if (handler != null)
            {
                // Arguments[0] is the ID of the clicked control; the item and the cell are found
                // by walking up from it.
                var control = Session!.FindControl(Convert.ToInt32(args.Arguments![0]));
                var item = control.SelectParent<PlusGridItem>();
                // Clicks whose enclosing item is not in this grid's items are ignored.
                if (!_items.Contains(item))
                    return;
                PlusGridEventArgs pga = new PlusGridEventArgs();
                pga.GridView = this;
                pga.Item = item;
                var cell = control.SelectParent<PlusGridCell>();
                // Column stays null when the clicked control is not inside a cell.
                if (cell != null)
                    pga.Column = cell.Column;
                handler(this, pga);
            }
        }
    }


}
