/*
 * Represents one table row of the grid: it holds the row's data item, its cells in column order
 * and an optional detail row that sits right after it in the grid body. The grid drives cell
 * creation, removal and reordering through the Internal_ methods, which change the cell list and
 * the row's child elements together and keep the detail cell's colspan equal to the column count.
 * The detail cell is built on first access and filled through the grid's ItemDetailInit event. It
 * is shown or hidden by attaching its row to TBody or detaching it. Checkbox state is read from
 * the input inside the cell of a checkbox column.
 */
using System;
using System.Collections.Generic;

namespace BlazorPlus
{
    /// <summary>
    /// the item(row) in the gridview
    /// </summary>
    public class PlusGridItem : PlusControl
    {
        PlusGridView _owner;
        object _dataItem;
        PlusGridCellCollection _cells = new PlusGridCellCollection();
        /// <summary>
        /// The td of the detail row; null until DetailCell is first read, and null again after
        /// RemoveDetailCell. Its parent tr is attached to TBody only while the detail row is
        /// visible.
        /// </summary>
        PlusControl _detailCell;

        internal PlusGridItem(PlusGridView owner, object dataitem)
                : base("tr")
        {
            _owner = owner;
            _dataItem = dataitem;
        }
        /// <summary>
        /// the gridview's owner of the item
        /// </summary>
        public PlusGridView GridView { get { return _owner; } }

        public override string ControlClassName()
        {
            return base.ControlClassName() + " bpcgriditem";
        }
        /// <summary>
        /// the data source item of the item
        /// </summary>
        public object DataItem
        {
            get { return _dataItem; }
            // Assigning pushes the new item to every existing cell.
            set
            {
                _dataItem = value;
                foreach (var cell in _cells)
                    cell.Internal_DataItemChanged(_dataItem);
            }
        }
        /// <summary>
        /// cells in the item
        /// </summary>
        public PlusGridCellCollection Cells
        {
            get { return _cells; }
        }
        /// <summary>
        /// re-render cells in the item
        /// </summary>
        public void RenderCells()
        {
            RenderCells(true);
        }
        /// <summary>
        /// re-render cells in the item
        /// </summary>
        /// <param name="includeDetailCell"></param>
        public void RenderCells(bool includeDetailCell)
        {
            foreach (var cell in _cells)
                cell.RenderTemplate();
            // When the detail row is visible, its content is cleared and ItemDetailInit fires
            // again so the handler rebuilds it; a hidden detail cell is left unchanged.
            if (includeDetailCell)
            {
                if (DetailCellVisible)
                {
                    DetailCell.ClearChildren();
                    PlusGridEventArgs args = new PlusGridEventArgs();
                    args.GridView = _owner;
                    args.Item = this;
                    _owner.FireItemDetailInit(args);
                }
            }
        }
        /// <summary>
        /// whether the checkbox is checked, only avaliable when there is a checkbox column
        /// </summary>
        public bool Checked
        {
            // Uses the first column flagged checkbox, in column order, and throws
            // InvalidOperationException when the grid has none; the setter does the same lookup.
            get
            {
                foreach (var col in _owner.Columns)
                {
                    if (col.ColumnFlag == "checkbox")
                    {
                        return Cells[col].SelectSingle("input").Attribute_Checked;
                    }
                }
                throw new InvalidOperationException();
            }
            set
            {
                foreach (var col in _owner.Columns)
                {
                    if (col.ColumnFlag == "checkbox")
                    {
                        Cells[col].SelectSingle("input").Attribute_Checked = value;
                        return;
                    }
                }
                throw new InvalidOperationException();
            }
        }
        /// <summary>
        /// get whether the checkbox's in the column is checked
        /// </summary>
        /// <param name="columnname"></param>
        /// <returns></returns>
        public bool GetChecked(string columnname)
        {
            var col = _owner.Columns[columnname];
            // Unlike Checked, this names a specific checkbox column and throws ArgumentException
            // when the name matches no column or matches a column that is not a checkbox column.
            if (col == null || col.ColumnFlag != "checkbox")
                throw new ArgumentException("columnname not exists or not checkbox");
            return Cells[col].SelectSingle("input").Attribute_Checked;
        }
        /// <summary>
        /// set whether the checkbox's in the column is checked
        /// </summary>
        /// <param name="columnname"></param>
        /// <returns></returns>
        public void SetChecked(string columnname, bool value)
        {
            var col = _owner.Columns[columnname];
            if (col == null || col.ColumnFlag != "checkbox")
                throw new ArgumentException("columnname not exists or not checkbox");
            Cells[col].SelectSingle("input").Attribute_Checked = value;
        }


        /// <summary>
        /// Moves the cell at position from to position to, in both the cell list and the row's
        /// child elements, so the two keep the same order; e.g. from=0, to=2 on cells a, b, c gives
        /// b, c, a.
        /// </summary>
        internal void Internal_CellIndexChanged(PlusGridColumn col, int to, int from)
        {
            var cell = _cells[from];
            _cells._list.RemoveAt(from);
            _cells._list.Insert(to, cell);
            SetChildIndex(cell, to);
        }
        internal void Internal_AddCell(PlusGridColumn col)
        {
            PlusGridCell gc = new PlusGridCell(this, col);
            _cells._list.Add(gc);
            AppendChild(gc);
            // The detail cell's colspan follows the grid's column count so the detail row keeps
            // spanning the whole row.
            if (_detailCell != null)
                _detailCell.Attribute("colspan", _owner.Columns.Count.ToString());
        }
        internal void Internal_RemoveCell(PlusGridColumn col)
        {
            // Only the first cell for the column is removed, and the break ends the loop right
            // after the list has been changed.
            foreach (var gc in _cells)
            {
                if (gc.Column == col)
                {
                    _cells._list.Remove(gc);
                    RemoveChild(gc);
                    break;
                }
            }
            if (_detailCell != null)
                _detailCell.Attribute("colspan", _owner.Columns.Count.ToString());
        }

        /// <summary>
        /// get the element of detail cell
        /// </summary>
        public PlusControl DetailCell
        {
            get
            {
                if (_detailCell != null)
                    return _detailCell;
                // The detail row is a separate tr holding one td; it is attached to the table only
                // when DetailCellVisible is set to true.
                PlusControl tr = new PlusControl("tr");
                var td = new PlusControl("td");
                td.CssClass = "bpcgriddetailcell";
                td.Attribute("colspan", _owner.Columns.Count.ToString());
                tr.AppendChild(td);
                _detailCell = td;

                // Fires ItemDetailInit once, on creation, so the handler can fill the new cell;
                // later reads return the cached td without firing.
                PlusGridEventArgs args = new PlusGridEventArgs();
                args.GridView = _owner;
                args.Item = this;
                _owner.FireItemDetailInit(args);
                return _detailCell;
            }
        }
        /// <summary>
        /// remove the detailcell, will hide it if necessary
        /// </summary>
        public void RemoveDetailCell()
        {
            if (_detailCell == null)
                return;
            // Hides the row first so it does not stay in TBody after the reference is dropped; the
            // next DetailCell read builds a new cell and fires the init event again.
            if (DetailCellVisible)
                DetailCellVisible = false;
            _detailCell = null;
        }
        /// <summary>
        /// whether detailcell is visible
        /// </summary>
        public bool DetailCellVisible
        {
            get
            {
                // Visible means the detail tr currently has a parent, that is, it is attached to
                // the grid body.
                if (_detailCell == null)
                    return false;
                PlusControl tr = _detailCell.Parent;
                if (tr.Parent == null)
                    return false;
                return true;
            }
            set
            {
                if (DetailCellVisible == value)
                    return;
                if (value)
                {
                    // Reading DetailCell may create the cell and fire ItemDetailInit before the
                    // row is attached.
                    PlusControl tr = DetailCell.Parent;
                    if (tr.Parent != null)
                        return;

                    _owner.TBody.AppendChild(tr);
                    // Moves the appended row to just after this row, e.g. a row at index 3 gets
                    // its detail row at index 4.
                    _owner.TBody.SetChildIndex(tr, _owner.TBody.GetChildIndex(this) + 1);
                }
                else
                {
                    if (_detailCell == null)
                        return;
                    PlusControl tr = DetailCell.Parent;
                    if (tr.Parent == null)
                        return;
                    // Only detaches the row; _detailCell is kept, so showing it again reuses the
                    // same content.
                    _owner.TBody.RemoveChild(tr);
                }
            }
        }
    }
}
