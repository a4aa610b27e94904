/*
 * Keeps the ordered column list of one grid view and reports each change to the owning grid.
 * Adding, reordering and removing a column update _list first and only then call the matching
 * Internal_Column method on the grid, so the grid sees the new order or count. Lookup by name
 * scans the list and returns the first match or null. AddCheckBoxColumn builds on Add and installs
 * header and cell render handlers that share one captured header checkbox. Checking the header
 * then reaches every row, and a change on a row updates the header and raises the grid's
 * item-checked event.
 */
using System.Collections.Generic;

namespace BlazorPlus
{
    /// <summary>
    /// the column collection of the grid
    /// </summary>
    public class PlusGridColumnCollection : PlusBaseCollection<PlusGridColumn>
    {
        /// <summary>
        /// Grid that receives the Internal_Column notifications; set once by the internal
        /// constructor.
        /// </summary>
        PlusGridView _owner;
        internal PlusGridColumnCollection(PlusGridView owner)
        {
            _owner = owner;
        }
        /// <summary>
        /// get the column by the name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public PlusGridColumn this[string name]
        {
            get
            {
                foreach (var col in _list)
                {
                    // Compares with ==, so the first column whose name matches exactly wins;
                    // columns added through Add(text) keep a null name and match only a null
                    // lookup.
                    if (col.ColumnName == name)
                        return col;
                }
                return null;
            }
        }

        /// <summary>
        /// add a checkbox column in the column collection
        /// </summary>
        /// <param name="text">the header text of the col</param>
        /// <param name="name">the column's name</param>
        /// <param name="headerBox">whether create a header checkbox, here will create a header cell template for the checkbox</param>
        public PlusGridColumn AddCheckBoxColumn(string text, string name, bool headerBox)
        {
            PlusGridColumn col = Add(text, name);
            col.ColumnFlag = "checkbox";
            // Shared by both render handlers below; it stays null unless headerBox is true and the
            // header has rendered, and the cell handler uses that null to skip updating the
            // header.
            PlusControl headercheckbox = null;

            if (headerBox)
            {
                col.HeaderTemplate.RenderHandler = (_col, container) =>
                {
                    headercheckbox = container.Create("input type='checkbox'");
                    container.CssText("position", "relative");
                    headercheckbox.ID = "cb" + headercheckbox.ControlID;
                    // The label is stretched over the whole relatively positioned container and
                    // tied to the checkbox by its ID, so a click anywhere in the header cell
                    // toggles the box.
                    var lab = container.Create("label for=" + headercheckbox.ID + " style='position:absolute;left:0%;top:0%;width:100%;height:100%'");

                    // Pushes the header state to every row, setting the value and firing change
                    // only on inputs that differ, so each toggled row runs its own change handler
                    // once.
                    headercheckbox.OnChange((a, b) =>
                    {
                        bool ck = headercheckbox.Attribute_Checked;
                        foreach (var item in _owner.Items)
                        {
                            var cell = item.Cells[col].SelectSingle("input");
                            if (cell.Attribute_Checked != ck)
                            {
                                cell.Attribute_Checked = ck;
                                cell.InvokeEvent("change");
                            }
                        }

                    });
                };
                // Renders the header right away with the handler just assigned.
                col.HeaderTemplate.Render();
            }
            col.CellTemplate.RenderHandler = (cell, container) =>
             {
                 var check = container.Create("input type='checkbox'");
                 container.CssText("position", "relative");
                 check.ID = "cb" + check.ControlID;
                 // Same label overlay as in the header, but inset to 10% from the top left and 80%
                 // of the cell's size.
                 var lab = container.Create("label for=" + check.ID + " style='position:absolute;left:10%;top:10%;width:80%;height:80%'");
                 check.OnChange((a, b) =>
                 {
                     if (headercheckbox != null)
                     {
                         // The header ends up checked only when every row's input is checked; the
                         // loop stops at the first unchecked one, e.g. rows checked, unchecked,
                         // checked give false after two rows.
                         bool ck = true;
                         foreach (var item in _owner.Items)
                         {
                             var input = item.Cells[col].SelectSingle("input");
                             if (!input.Attribute_Checked)
                             {
                                 ck = false;
                                 break;
                             }
                         }
                         headercheckbox.Attribute_Checked = ck;
                     }

                     PlusGridEventArgs args = new PlusGridEventArgs();
                     args.GridView = _owner;
                     args.Column = col;
                     // The row is found by walking up from the cell container, because one handler
                     // is set per column and runs for the cell of every row.
                     args.Item = container.SelectParent<PlusGridItem>();
                     _owner.FireItemCheckedChanged(args);
                 });


             };

            return col;
        }
        /// <summary>
        /// add a column
        /// </summary>
        /// <param name="text"></param>
        public PlusGridColumn Add(string text)
        {
            // Leaves ColumnName unset, unlike the two-argument overload.
            PlusGridColumn col = new PlusGridColumn(_owner);
            col.HeaderText = text;
            _list.Add(col);
            _owner.Internal_ColumnAdded(col);
            return col;
        }
        /// <summary>
        /// ad a column with name
        /// </summary>
        /// <param name="text"></param>
        /// <param name="name"></param>
        public PlusGridColumn Add(string text, string name)
        {
            PlusGridColumn col = new PlusGridColumn(_owner);
            col.ColumnName = name;
            col.HeaderText = text;
            _list.Add(col);
            _owner.Internal_ColumnAdded(col);
            return col;
        }


        /// <summary>
        /// change the column's index
        /// </summary>
        public void SetIndex(PlusGridColumn column, int index)
        {
            // The range is checked against the count before removal; e.g. with columns A, B, C,
            // SetIndex(A, 2) removes A to give B, C, inserts at 2 to give B, C, A, and the grid is
            // told to=2, from=0.
            if (index < 0 || index >= _list.Count)
                throw new System.ArgumentOutOfRangeException(nameof(index));

            int oldindex = _list.IndexOf(column);
            // A column that is not in this collection, or one already at the index, is ignored and
            // the grid is not notified.
            if (oldindex == -1 || oldindex == index)
                return;
            _list.Remove(column);
            _list.Insert(index, column);
            _owner.Internal_ColumnIndexChanged(column, index, oldindex);
        }
        /// <summary>
        /// remove column from the list
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Remove(PlusGridColumn item)
        {
            var rs = _list.Remove(item);
            // The grid is notified only when the column was actually in the list.
            if (rs)
                _owner.Internal_ColumnRemoved(item);
            return rs;
        }
        /// <summary>
        /// remove all column
        /// </summary>
        public void Clear()
        {
            // Removes from the end so the indices still to visit do not shift, and each removal
            // goes through Remove so the grid is notified once per column.
            for (int i = _list.Count - 1; i >= 0; i--)
                Remove(_list[i]);
        }
    }
}
