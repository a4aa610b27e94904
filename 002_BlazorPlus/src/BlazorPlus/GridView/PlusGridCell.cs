/*
 * Renders one grid item's value under one column as a td element, through a template render seeded
 * from the column's cell template and bound to the item's data item. The grid item pushes new data
 * in through Internal_DataItemChanged, and RenderTemplate either renders directly or hands
 * rendering to the grid view's CustomCellRenderer.
 */
namespace BlazorPlus
{
    /// <summary>
    /// cell in the gridview row
    /// </summary>
    public class PlusGridCell : PlusControl
    {
        private PlusGridItem _item;
        private PlusGridColumn _column;
        private BlazorPlus.Runtime.PlusTemplateRender<PlusGridCell> _template;

        internal PlusGridCell(PlusGridItem item, PlusGridColumn column)
                : base("td")
        {
            _item = item;
            _column = column;
            // The template renders into this cell and starts from the column's shared
            // CellTemplate, so the column decides how each of its cells looks.
            _template = new BlazorPlus.Runtime.PlusTemplateRender<PlusGridCell>(this, this, column.CellTemplate);
            _template.DataItem = _item.DataItem;
        }
        internal void Internal_DataItemChanged(object obj)
        {
            _template.DataItem = obj;
        }

        public override string ControlClassName()
        {
            return base.ControlClassName() + " bpcgridcell";
        }
        /// <summary>
        /// the item's owner
        /// </summary>
        public PlusGridItem Item { get { return _item; } }
        /// <summary>
        /// the column's owner
        /// </summary>
        public PlusGridColumn Column { get { return _column; } }
        /// <summary>
        /// the template
        /// </summary>
        public BlazorPlus.Runtime.PlusTemplateRender<PlusGridCell> Template
        {
            get { return _template; }
        }
        /// <summary>
        /// render the control
        /// </summary>
        public void RenderTemplate()
        {
            if (_item.GridView.CustomCellRenderer != null)
            {
                // The custom renderer gets this cell and the default render as a callback; the
                // default output only appears if the renderer calls that callback.
                _item.GridView.CustomCellRenderer(this, _template.Render);
                return;
            }
            _template.Render();
        }
    }
}
