/*
 * Keeps a doubly linked list with head and foot pointers, locking on the list instance in every
 * operation. Add appends and returns the node, which a caller keeps to Remove that exact node
 * later without searching; ToList copies the node references in order.
 */
using System.Collections.Generic;

namespace BlazorPlus
{
    public class DualLinkedNode<T>
    {
        public T Value { get; internal set; }
        internal DualLinkedNode<T> _prev;
        internal DualLinkedNode<T> _next;
    }

    public class DualLinkList<T>
    {
        #region 属性

        private DualLinkedNode<T> _head;
        private DualLinkedNode<T> _foot;

        public List<DualLinkedNode<T>> ToList()
        {
            var result = new List<DualLinkedNode<T>>();
            lock (this)
            {
                // The returned list is separate from the links, so later Add or Remove calls don't
                // change it.
                for (var v = _head; v != null; v = v._next)
                {
                    result.Add(v);
                }
                return result;
            }
        }
        #endregion

        #region 操作

        #region Add

        public DualLinkedNode<T> Add(T obj)
        {
            var node = new DualLinkedNode<T>
            {
                Value = obj
            };
            lock (this)
            {
                // A null _foot means the list is empty, so the node becomes both head and foot.
                if (_foot == null)
                {
                    _head = node;
                    _foot = node;
                }
                else
                {
                    _foot._next = node;
                    node._prev = _foot;
                    _foot = node;
                }
            }
            return node;
        }
        #endregion

        #region Remove

        public void Remove(DualLinkedNode<T> node)
        {
            lock (this)
            {
                // The branches cover a middle node, the head with a successor, the foot with a
                // predecessor, and a node with no links.
                if (node._next != null)
                {
                    if (node._prev != null)
                    {
                        node._next._prev = node._prev;
                        node._prev._next = node._next;

                        node._prev = null;
                        node._next = null;
                    }
                    else
                    {
                        _head = node._next;
                        _head._prev = null;
                        node._next = null;
                    }
                }
                else
                {
                    if (node._prev != null)
                    {
                        _foot = node._prev;
                        _foot._next = null;
                        node._prev = null;
                    }
                    else if (_head == node)
                    {
                        // Only a link-free node that is the current head, the sole node, empties
                        // the list; any other link-free node, such as one already removed, changes
                        // nothing.
                        _head = null;
                        _foot = null;
                    }
                }
            }
        }
        #endregion



        #endregion
    }

}
