using System;
using System.Collections.Generic;
using System.Linq;
using Csla.Core;

namespace JALRATO.BO.RE
{
    /// <summary>
    /// A parent's list of child objects: remembers the removed ones so that the parent's save can delete them.
    /// </summary>
    [Serializable]
    public abstract class ChildList<C> : ExtendedBindingList<C> where C : BusinessBase
    {
        protected readonly List<C> DeletedList = new List<C>();

        protected override void RemoveItem(int index)
        {
            // Take the child before the base call, since the slot at this index holds another item
            // afterwards.
            DeletedList.Add(this[index]);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            // Without this, clearing the list would drop every child without its row being deleted
            // on save.
            DeletedList.AddRange(this);
            base.ClearItems();
        }

        /// <summary>
        /// Pending deletes alone make the list dirty.
        /// </summary>
        public bool IsDirty => DeletedList.Count > 0 || this.Any(c => c.IsDirty);

        public bool IsValid => this.All(c => c.IsValid);

        /// <summary>Deletes the removed children (that are stored), then inserts the new ones and updates the dirty ones.</summary>
        protected void Update(Func<C, bool> pIsStored, Action<C> pDelete, Action<C> pInsert, Action<C> pUpdate)
        {
            // Removed children that were never stored are only dropped.
            foreach (var child in DeletedList.Where(pIsStored)) pDelete(child);
            // Cleared so that a second save does not delete them again.
            DeletedList.Clear();
            // Loop over a copy so a callback that changes the list cannot break the enumeration.
            foreach (var child in this.ToList())
            {
                // An unstored child is inserted even when it is not dirty.
                if (!pIsStored(child)) pInsert(child);
                else if (child.IsDirty) pUpdate(child);
            }
        }
    }
}
