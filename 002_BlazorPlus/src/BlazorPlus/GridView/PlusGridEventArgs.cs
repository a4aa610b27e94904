using System;

namespace BlazorPlus
{
    /// <summary>
    /// event args for the gridview
    /// </summary>
    public class PlusGridEventArgs : EventArgs
    {
        private PlusGridView _gridView;
        private PlusGridColumn _column;
        private PlusGridItem _item;

        /// <summary>
        /// the item's GridView
        /// </summary>
        public PlusGridView GridView
        {
            get { return _gridView; }
            set { _gridView = value; }
        }
        /// <summary>
        /// the column
        /// </summary>
        public PlusGridColumn Column
        {
            get { return _column; }
            set { _column = value; }
        }
        /// <summary>
        /// the item
        /// </summary>
        public PlusGridItem Item
        {
            get { return _item; }
            set { _item = value; }
        }
    }
}
