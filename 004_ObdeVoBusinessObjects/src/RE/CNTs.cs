/*
 * Keeps the owners of a contract as child rows of pbs_CONTACT, where TITLE holds the parent CTR's
 * contract id. CNTs.GetCNTs reads every remaining row of a reader into CNT children. CNTs.Update
 * hands the base list's Update a LineNo test, a delete action and two save actions, and all of
 * them use the caller's connection. CNT.Save inserts when LineNo is 0 and takes the new key from
 * last_insert_rowid(); otherwise it updates by LineNo. In both cases the child is then marked old.
 */
using System;
using System.Data;
using Csla;
using Csla.Data;
using JALRATO.Helper.Extension;

namespace JALRATO.BO.RE
{
    /// <summary>A contract owner: a row of pbs_CONTACT whose TITLE is the contract id.</summary>
    [Serializable]
    public class CNT : BusinessBase<CNT>
    {
        /// <summary>
        /// The row key. 0 means the owner is not stored yet. There is no public setter; only
        /// loading and Save change it.
        /// </summary>
        public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
        public int LineNo => GetProperty(LineNoProperty);

        public static readonly PropertyInfo<string> ContactIdProperty = RegisterProperty<string>(c => c.ContactId, string.Empty);
        public string ContactId
        {
            get { return GetProperty(ContactIdProperty); }
            set { SetProperty(ContactIdProperty, value); }
        }

        public static readonly PropertyInfo<string> NameProperty = RegisterProperty<string>(c => c.Name, string.Empty);
        public string Name
        {
            get { return GetProperty(NameProperty); }
            set { SetProperty(NameProperty, value); }
        }

        [RunLocal]
        [Create]
        private void Create()
        {
            // As a child, the object is saved through its parent list rather than on its own.
            MarkAsChild();
        }

        /// <summary>
        /// A new owner starts with LineNo 0, so its first Save inserts it.
        /// </summary>
        public static CNT NewCNT() => DataPortal.Create<CNT>();

        internal static CNT GetCNT(SafeDataReader dr)
        {
            var item = DataPortal.Create<CNT>();
            item.LoadProperty(LineNoProperty, dr.GetInt32("LINE_NO"));
            item.LoadProperty(ContactIdProperty, dr.GetString("CONTACT_ID").TrimEnd());
            item.LoadProperty(NameProperty, dr.GetString("NAME").TrimEnd());
            // Loaded from the database, so the owner is marked old rather than new.
            item.MarkOld();
            return item;
        }

        internal void Save(IDbConnection cn, CTR pParent)
        {
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                // Example: a new owner has LineNo 0, so the INSERT runs and SELECT
                // last_insert_rowid() returns, say, 57, which becomes LineNo. The next Save then
                // runs UPDATE WHERE LINE_NO = 57.
                cm.CommandText = LineNo == 0
                    ? "INSERT INTO pbs_CONTACT (DTB, TITLE, CONTACT_ID, NAME, UPDATED, UPDATED_BY) VALUES (@DTB, @TITLE, @CONTACT_ID, @NAME, @UPDATED, @UPDATED_BY); SELECT last_insert_rowid()"
                    : "UPDATE pbs_CONTACT SET DTB = @DTB, TITLE = @TITLE, CONTACT_ID = @CONTACT_ID, NAME = @NAME, UPDATED = @UPDATED, UPDATED_BY = @UPDATED_BY WHERE LINE_NO = @LINE_NO";
                // Added for both statements; the INSERT does not use it.
                cm.Parameters.AddWithValue("@LINE_NO", LineNo);
                // DTB and TITLE always come from the parent, so the row is tied to the parent's
                // entity and contract id each time it is saved.
                cm.Parameters.AddWithValue("@DTB", pParent.DTB);
                cm.Parameters.AddWithValue("@TITLE", pParent.ContractId);
                cm.Parameters.AddWithValue("@CONTACT_ID", ContactId);
                cm.Parameters.AddWithValue("@NAME", Name);
                cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
                cm.Parameters.AddWithValue("@UPDATED_BY", Ctx.UserInfo.CurrentUserCode);
                // On an UPDATE no value is selected, and the result is used only after an insert.
                object id = cm.ExecuteScalar();
                if (LineNo == 0) LoadProperty(LineNoProperty, Convert.ToInt32(id));
            }
            // Clears the new and dirty state, so the next Save updates by LineNo.
            MarkOld();
        }

        internal void DeleteSelf(IDbConnection cn)
        {
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                // Deletes by the key alone. For an owner still at LineNo 0 no row carries that
                // key.
                cm.CommandText = "DELETE FROM pbs_CONTACT WHERE LINE_NO = @LINE_NO";
                cm.Parameters.AddWithValue("@LINE_NO", LineNo);
                cm.ExecuteNonQuery();
            }
        }
    }

    /// <summary>Contract owners (CNT) of a contract (CTR).</summary>
    [Serializable]
    public class CNTs : ChildList<CNT>
    {
        /// <summary>
        /// Gives an empty list for a new contract.
        /// </summary>
        public static CNTs NewChildCNTs(CTR pParent) => new CNTs();

        /// <summary>
        /// Reads until the reader runs out, so the reader must hold only this contract's owner rows
        /// from its current position on.
        /// </summary>
        public static CNTs GetCNTs(SafeDataReader dr, CTR pParent)
        {
            var list = new CNTs();
            while (dr.Read()) list.Add(CNT.GetCNT(dr));
            return list;
        }

        public void Update(IDbConnection cn, CTR pParent)
        {
            // Both save actions call Save, which itself picks INSERT or UPDATE from LineNo.
            Update(c => c.LineNo != 0, c => c.DeleteSelf(cn), c => c.Save(cn, pParent), c => c.Save(cn, pParent));
        }
    }
}
