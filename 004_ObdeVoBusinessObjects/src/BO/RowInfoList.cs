using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Csla;
using JALRATO.Database;
using JALRATO.Helper.Extension;

namespace JALRATO.BO
{
    /// <summary>
    /// A read-only row of a business object's table (column name -> value).
    /// </summary>
    [Serializable]
    public class RowInfo
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal RowInfo(IDataRecord dr)
        {
            for (int i = 0; i < dr.FieldCount; i++)
            {
                // A DB null is stored as null. If a column name repeats, ignoring case, the last
                // value wins.
                _values[dr.GetName(i)] = dr.IsDBNull(i) ? null : dr.GetValue(i);
            }
        }

        /// <summary>
        /// An unknown column also gives null, so it cannot be told apart from a DB null.
        /// </summary>
        public object this[string pColumn] => _values.TryGetValue(pColumn, out object v) ? v : null;
    }

    /// <summary>
    /// Read-only list of a business object's rows, through the system query of the object (QD "X_QUERY") and the
    /// caller's filter dictionary; the unfiltered list is cached until InvalidateCache (which the object calls when it saves).
    /// </summary>
    [Serializable]
    public abstract class RowInfoList<T> : ReadOnlyListBase<T, RowInfo> where T : RowInfoList<T>, new()
    {
        [NonSerialized]
        private static T _list;
        private static string _DTB = string.Empty;
        private static readonly object _cacheLock = new object();

        /// <summary>The system query code (QD) of the object</summary>
        protected abstract string QueryCode { get; }

        public static Task<T> GetInfoListAsync(Dictionary<string, string> pFilters)
        {
            string dtb = Ctx.EntityInfo.GetMasterEntityCode(typeof(T));
            // Only the unfiltered list is cached. Any non-empty filter queries the database on
            // every call, and an empty dictionary counts as no filter.
            if (pFilters != null && pFilters.Count > 0) return Task.FromResult(Fetch(dtb, pFilters));
            lock (_cacheLock)
            {
                // The cached list is fetched again when the entity code differs from the one it
                // was read under.
                if (_list == null || _DTB != dtb)
                {
                    _list = Fetch(dtb, null);
                    _DTB = dtb;
                }
                return Task.FromResult(_list);
            }
        }

        public static void InvalidateCache()
        {
            _list = null;
        }

        private static T Fetch(string pDTB, Dictionary<string, string> pFilters)
        {
            // QueryCode is an instance member, so an instance is created before the query can be
            // looked up.
            var list = new T();
            list.RaiseListChangedEvents = false;
            list.IsReadOnly = false;
            var qd = QD.QD.GetSystemQD(list.QueryCode);
            // The query is bound to the entity code before the caller's filters are merged in.
            qd.XL_DTB = pDTB;
            if (pFilters != null) qd.InsertUpdateFilterDictionary(pFilters);
            using (var cn = ConnectionFactory.GetDBConnection(true))
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                cm.SetDBCommand(CommandType.Text, qd.BuildSQL());
                using (var dr = cm.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        list.Add(new RowInfo(dr));
                    }
                }
            }
            list.IsReadOnly = true;
            list.RaiseListChangedEvents = true;
            return list;
        }
    }
}
