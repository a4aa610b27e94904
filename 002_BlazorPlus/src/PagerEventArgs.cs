/*
 * Carries one page request to a fetch handler: page index, page size and already loaded items are
 * fixed at construction, and the handler answers by setting Items.
 */
using System;
using System.Collections.Generic;

namespace BlazorPlus
{
    public class PagerEventArgs<T> :EventArgs
    {
        public PagerEventArgs(int pageIndex, int pageSize, IReadOnlyList<T> existingItems)
        {
            this.PageIndex = pageIndex;
            this.PageSize = pageSize;
            this.ExistingItems = existingItems;
        }
        public IReadOnlyList<T> ExistingItems{get;}
        public int PageSize { get; }
        public int PageIndex { get; }
        public T[] Items { get; set; }
    }

}
