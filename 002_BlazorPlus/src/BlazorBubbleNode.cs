/*
 * Implements event bubbling: a node raises its own Bubble event, then passes the same arguments to
 * its parent unless a handler set IsHandled, so propagation climbs until handled or until a node
 * without a parent.
 */
using System;

namespace BlazorPlus
{
    public class BlazorBubbleNode : IBlazorBubbleNode
    {
        #region 属性

        IBlazorBubbleNode _parentNode =  null ;

        #region Bubble

        public void FireBubble(BlazorPlusEventArgs data)
        {
            Bubble?.Invoke(this, data);
            if (data.IsHandled)
                return;
            this.ParentNode?.FireBubble(data);
        }

        public event EventHandler<BlazorPlusEventArgs> Bubble;

        public IBlazorBubbleNode ParentNode { get => _parentNode; set => _parentNode = value; }
        #endregion

        #endregion
    }
}
