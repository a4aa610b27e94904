/*
 * Carries the list view, item, column and mouse event of a list view interaction to its handlers,
 * together with a CancelBubble flag. A handler can set this flag, and the code that raised the
 * event can read it back afterwards.
 */
using System;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components;

namespace BlazorPlus
{
    public class BlazorListViewEventArgs : EventArgs
    {
        private BlazorListView _mListView;
        public BlazorListView ListView
        {
            get => _mListView;
            set => _mListView = value;
        }
        private BlazorListViewItem _mListItem;
        public BlazorListViewItem ListItem
        {
            get => _mListItem;
            set => _mListItem = value;
        }
        private BlazorListViewColumn _mListColumn;
        public BlazorListViewColumn ListColumn
        {
            get => _mListColumn;
            set => _mListColumn = value;
        }
        private MouseEventArgs _mMouseEvent;
        public MouseEventArgs MouseEvent
        {
            get => _mMouseEvent;
            set => _mMouseEvent = value;
        }
        /// <summary>
        /// False unless a handler sets it.
        /// </summary>
        private bool _mCancelBubble;
        public bool CancelBubble
        {
            get => _mCancelBubble;
            set => _mCancelBubble = value;
        }
    }
}
