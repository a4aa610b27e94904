namespace BlazorPlus
{
    /// <summary>
    /// column in the gridview
    /// </summary>
    public class PlusGridColumn : PlusControl
    {
        private PlusGridView _owner;
        private PlusControl _content = new PlusControl("div");
        private BlazorPlus.Runtime.PlusTemplateRender<PlusGridColumn> _headerTemplate;
        private BlazorPlus.Runtime.PlusTemplateBase<PlusGridCell> _cellTemplate = new BlazorPlus.Runtime.PlusTemplateBase<PlusGridCell>();

        internal PlusGridColumn(PlusGridView owner)
                : base("th")
        {
            _owner = owner;
            AppendChild(_content);
            _headerTemplate = new BlazorPlus.Runtime.PlusTemplateRender<PlusGridColumn>(this, _content);
        }

        /// <summary>
        /// the gridview who's the owner of the column
        /// </summary>
        public PlusGridView GridView
        {
            get { return _owner; }
        }

        public override string ControlClassName()
        {
            return base.ControlClassName() + " bpcgridcolumn";
        }
        internal string ColumnFlag;

        private string _name;
        /// <summary>
        /// the name of the column
        /// </summary>
        public string ColumnName
        {
            get { return _name; }
            set { _name = value; }
        }
        /// <summary>
        /// the column's header text
        /// </summary>
        public string HeaderText
        {
            get { return _headerTemplate.Text; }
            set { _headerTemplate.Text = value; }
        }
        /// <summary>
        /// the column's header html
        /// </summary>
        public string HeaderHtml
        {
            get { return _headerTemplate.Html; }
            set { _headerTemplate.Html = value; }
        }
        /// <summary>
        /// the header cell's template
        /// </summary>
        public BlazorPlus.Runtime.PlusTemplateRender<PlusGridColumn> HeaderTemplate
        {
            get { return _headerTemplate; }
        }
        /// <summary>
        /// the template for the cell in the column
        /// </summary>
        public BlazorPlus.Runtime.PlusTemplateBase<PlusGridCell> CellTemplate
        {
            get { return _cellTemplate; }
        }
        /// <summary>
        /// re-render the cells in the column
        /// </summary>
        public void RenderCells()
        {
            foreach (var item in _owner.Items)
            {
                var cell = item.Cells[this];
                if (cell != null)
                    cell.RenderTemplate();
            }
        }
    }
}
