/*
 * The child list of a NEWS post's media links, which keeps track of removals. RemoveItem moves
 * each removed child into _deleted. Update runs on the parent's connection: it deletes those
 * children first, then inserts new ones with the post's LineNo as ParentId and updates the rest.
 * Every child gets the parent's DTB before its SQL runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using Csla.Data;

namespace JALRATO.BO.CRM
{
    /// <summary>Media links of a <see cref="NEWS"/> post (child list, rows of pbs_CRM_MEDIA_XXX with PARENT_ID = the post's LINE_NO).</summary>
    [Serializable]
    public class MEDIAs : BindingList<MEDIA>
    {
        private readonly List<MEDIA> _deleted = new List<MEDIA>();

        /// <summary>
        /// A pending deletion makes the list dirty even when no remaining child is.
        /// </summary>
        public bool IsDirty => _deleted.Count > 0 || this.Any(m => m.IsDirty);

        public bool IsValid => this.All(m => m.IsValid);

        internal static MEDIAs NewChildMEDIAs(NEWS pParent)
        {
            return new MEDIAs();
        }

        internal static MEDIAs GetChildMEDIAs(SafeDataReader dr, NEWS pParent)
        {
            var list = new MEDIAs();
            while (dr.Read())
            {
                // Each loaded child takes the parent's DTB and has its rules checked, so IsValid
                // reflects the loaded data.
                var child = MEDIA.GetChildMEDIA(dr, true);
                child.DTB = pParent.DTB;
                child.CheckRules();
                list.Add(child);
            }
            return list;
        }

        /// <summary>
        /// AddNew lands here, so a caller gets a new child that is already in the list.
        /// </summary>
        protected override object AddNewCore()
        {
            var child = MEDIA.NewChildMEDIA(string.Empty);
            Add(child);
            return child;
        }

        protected override void RemoveItem(int index)
        {
            _deleted.Add(this[index]);
            base.RemoveItem(index);
        }

        internal void Update(IDbConnection cn, NEWS pParent)
        {
            foreach (var child in _deleted)
            {
                child.DTB = pParent.DTB;
                child.DeleteSelf(cn);
            }
            // Clearing after the deletes stops a second Update from deleting the same rows again.
            _deleted.Clear();
            foreach (var child in this)
            {
                child.DTB = pParent.DTB;
                if (child.IsNew)
                {
                    // ParentId is set only when inserting, so the parent's LineNo must already be
                    // assigned when Update runs.
                    child.ParentId = pParent.LineNo;
                    child.Insert(cn);
                }
                else child.Update(cn);
            }
        }
    }
}
