using System;
using System.Collections.Generic;

namespace BlazorPlus
{
    /// <summary>
    /// item list in the gridview
    /// </summary>
    public class PlusGridItemCollection : PlusBaseCollection<PlusGridItem>
    {
        PlusGridView _owner;

        internal PlusGridItemCollection(PlusGridView owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// add a item
        /// </summary>
        /// <param name="dataitem">the item'data item</param>
        /// <returns></returns>
        public PlusGridItem Add(object dataitem)
        {
            PlusGridItem item = new PlusGridItem(_owner, dataitem);
            _list.Add(item);
            _owner.Internal_ItemAdded(item);
            return item;
        }
        /// <summary>
        /// change the item's index
        /// </summary>
        public void SetIndex(PlusGridItem item, int index)
        {
            if (index < 0 || index >= _list.Count)
                throw new System.ArgumentOutOfRangeException();

            int oldindex = _list.IndexOf(item);
            if (oldindex == -1 || oldindex == index)
                return;
            _list.Remove(item);
            _list.Insert(index, item);
            _owner.Internal_ItemIndexChanged(item, index, oldindex);
        }
        /// <summary>
        /// remove item from the list
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Remove(PlusGridItem item)
        {
            var rs = _list.Remove(item);
            if (rs)
                _owner.Internal_ItemRemoved(item);
            return rs;
        }
        /// <summary>
        /// remove all items
        /// </summary>
        public void Clear()
        {
            for (int i = _list.Count - 1; i >= 0; i--)
                Remove(_list[i]);
        }
    }
}
