/*
 * Reads every row of one company's table into info objects through the subclass's Read. The result
 * is cached in a static field, one per closed generic type, together with the company code it was
 * read for. GetInfoList holds the lock for the whole synchronous fetch, so concurrent callers wait
 * for one load rather than each loading.
 */
using System;
using System.Data;
using Csla;
using Csla.Data;
using JALRATO.CORE;
using JALRATO.Database;
using JALRATO.Helper.Extension;

namespace JALRATO.BO.CRM
{
    /// <summary>Every row of one CRM table of the current company, read into info objects (cached until the editable object is saved).</summary>
    [Serializable]
    public abstract class TableInfoList<TList, TItem> : ReadOnlyListBase<TList, TItem> where TList : TableInfoList<TList, TItem>
    {
        [NonSerialized] private static TList _list;
        private static string _DTB = string.Empty;
        private static readonly object _cacheLock = new object();

        /// <summary>The table name without the company code, e.g. "pbs_CRM_MEDIA_".</summary>
        protected abstract string Table { get; }

        protected abstract TItem Read(SafeDataReader dr);

        public static TList GetInfoList()
        {
            var dtb = Ctx.EntityInfo.GetMasterEntityCode(typeof(TItem));
            lock (_cacheLock)
            {
                // Reloads when nothing is cached or the master entity code differs from the one
                // the cached list was read for, e.g. after the current entity changes.
                if (_list == null || _DTB != dtb)
                {
                    _DTB = dtb;
                    // DataPortal.Fetch runs DataPortal_Fetch below with this criteria, still
                    // inside the lock.
                    _list = DataPortal.Fetch<TList>(new Criteria { DB = dtb });
                }
                return _list;
            }
        }

        internal static void InvalidateCache()
        {
            lock (_cacheLock)
                _list = null;
        }

        private void DataPortal_Fetch(Criteria criteria)
        {
            // Change events are off and the list is writable only while the rows are added. Both
            // are restored afterwards.
            RaiseListChangedEvents = false;
            IsReadOnly = false;
            using (var cn = ConnectionFactory.GetDBConnection(true))
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                // The table name is the Table prefix followed by the company code, e.g.
                // pbs_CRM_MEDIA_ followed by the code.
                cm.SetDBCommand(CommandType.Text, "SELECT * FROM " + Table + criteria.DB);
                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                    while (dr.Read()) Add(Read(dr));
            }
            IsReadOnly = true;
            RaiseListChangedEvents = true;
        }

        /// <summary>
        /// Adds nothing to CRB. Only its DB, the company code, is set here.
        /// </summary>
        [Serializable]
        private class Criteria : CRB<Criteria> { }
    }
}
