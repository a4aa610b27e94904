/*
 * Builds a read-only list of business objects from a system query: the query returns only line
 * numbers, and each one is then loaded as a full object through the subclass's GetItemAsync. An
 * unfiltered result is kept in a static cache, one per closed generic type, together with the
 * master entity code it was read for. A filtered call queries the database afresh every time.
 * InvalidateCache drops the unfiltered list, so the next unfiltered call reloads it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Csla;
using Csla.Data;
using JALRATO.Database;
using JALRATO.Helper.Extension;

namespace JALRATO.BO.CRM
{
    /// <summary>
    /// Business objects of one kind chosen by a filter through their system query (QD "X_QUERY"; property name -> value, with an
    /// optional &lt;&gt;, &gt;=, &lt;=, &gt; or &lt; in front, as QD reads it); with no filter all of them, cached until an object is saved.
    /// </summary>
    [Serializable]
    public abstract class QueryInfoList<TList, TItem> : ReadOnlyListBase<TList, TItem> where TList : QueryInfoList<TList, TItem>
    {
        /// <summary>
        /// Static fields of a generic class exist once per closed type, so each subclass
        /// (CRNInfoList, NEWSInfoList) has its own cached list.
        /// </summary>
        [NonSerialized] private static TList _list;
        private static string _DTB = string.Empty;
        private static readonly object _cacheLock = new object();

        /// <summary>
        /// Called once per row found by the query, so a result of n rows costs the query plus n
        /// further loads.
        /// </summary>
        protected abstract Task<TItem> GetItemAsync(string pLineNo);

        public static async Task<TList> GetInfoListAsync(Dictionary<string, string> pFilters)
        {
            // A non-empty filter skips the cache both ways: its result is neither read from the
            // cache nor stored in it. A null or empty dictionary means all objects.
            if (pFilters != null && pFilters.Count > 0) return await FetchInfoListAsync(pFilters);
            var dtb = Ctx.EntityInfo.GetMasterEntityCode(typeof(TItem));
            TList list;
            string cachedDtb;
            // Both fields are copied under the lock and the fetch is awaited outside it, since a
            // lock cannot be held across an await. Two callers that miss at the same moment may
            // both fetch, and the later store wins.
            lock (_cacheLock) { list = _list; cachedDtb = _DTB; }
            if (list == null || cachedDtb != dtb)
            {
                list = await FetchInfoListAsync(null);
                lock (_cacheLock) { _DTB = dtb; _list = list; }
            }
            return list;
        }

        internal static void InvalidateCache()
        {
            // Clearing the list alone is enough, because a null list forces a reload whatever _DTB
            // holds.
            _list = null;
        }

        private static async Task<TList> FetchInfoListAsync(Dictionary<string, string> pFilters)
        {
            // The query definition is named after the item type, e.g. NEWS_QUERY for NEWS items.
            var qd = JALRATO.QD.QD.GetSystemQD(typeof(TItem).Name + "_QUERY");
            qd.AnalQ0 = typeof(TItem).Name;
            if (pFilters != null) qd.InsertUpdateFilterDictionary(pFilters);
            qd.XL_DTB = Ctx.EntityInfo.GetMasterEntityCode(typeof(TItem));
            // Only LINE_NO is read from the result. It is read as an Int32 and turned into the
            // string key that GetItemAsync takes.
            qd.AddSelectedField("LINE_NO");
            var lineNos = new List<string>();
            using (var cn = ConnectionFactory.GetDBConnection(true))
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                cm.SetDBCommand(CommandType.Text, qd.BuildSQL());
                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                    while (dr.Read()) lineNos.Add(dr.GetInt32("LINE_NO").ToString());
            }
            var list = DataPortal.Create<TList>();
            // The list is opened for adding with change events off, then made read-only again and
            // events restored once every item is in.
            list.RaiseListChangedEvents = false;
            list.IsReadOnly = false;
            foreach (var lineNo in lineNos) list.Add(await list.GetItemAsync(lineNo));
            list.IsReadOnly = true;
            list.RaiseListChangedEvents = true;
            return list;
        }
    }
}
