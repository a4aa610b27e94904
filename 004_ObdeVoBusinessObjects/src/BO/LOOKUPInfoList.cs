/*
 * Serves the lookup rows of one category from a static, process-wide cache whose keys ignore case.
 * GetLOOKUPInfoList_ByCategory first works out the master entity code. If that code differs from
 * the one the cache was filled for, the whole cache is dropped. A category that is not cached is
 * then read from pbs_LOOKUP and stored. GetLOOKUPInfoAsync searches that cached list for a code,
 * and InvalidateCategoryCache drops one category so the next read fetches it again. Every cache
 * read and write happens under a lock on the dictionary itself.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Csla;
using Csla.Data;
using JALRATO.Database;
using JALRATO.Helper.Extension;

namespace JALRATO.BO
{
    /// <summary>
    /// The lookup values of a category (pbs_LOOKUP), cached per category until InvalidateCategoryCache.
    /// </summary>
    [Serializable]
    public class LOOKUPInfoList : ReadOnlyListBase<LOOKUPInfoList, LOOKUPInfo>
    {
        /// <summary>
        /// Shared by all callers and also used as the lock object. OrdinalIgnoreCase makes "seq"
        /// and "SEQ" the same entry.
        /// </summary>
        [NonSerialized]
        private static Dictionary<string, LOOKUPInfoList> _cache = new Dictionary<string, LOOKUPInfoList>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// The entity code the cached lists belong to. It starts empty, so the first call with a
        /// non-empty code clears the cache and records that code.
        /// </summary>
        private static string _DTB = string.Empty;

        [RunLocal]
        [Create]
        private void Create()
        { }

        public static LOOKUPInfoList GetLOOKUPInfoList_ByCategory(string pCategory)
        {
            string dtb = Ctx.EntityInfo.GetMasterEntityCode(typeof(LOOKUP));
            lock (_cache)
            {
                // Example: the cache was filled under entity A and a call now comes under entity
                // B. Every category is cleared, so lists of two entities never mix.
                if (_DTB != dtb)
                {
                    _cache.Clear();
                    _DTB = dtb;
                }
                // The fetch runs inside the lock, so a second caller for the same category waits
                // for the first read instead of querying the database again.
                if (!_cache.TryGetValue(pCategory, out LOOKUPInfoList list))
                {
                    list = Fetch(dtb, pCategory);
                    _cache[pCategory] = list;
                }
                return list;
            }
        }

        public static Task<LOOKUPInfo> GetLOOKUPInfoAsync(string pCategory, string pCode)
        {
            // The code match is exact and case-sensitive, unlike the category key. When no row
            // matches, the completed task holds null.
            return Task.FromResult(GetLOOKUPInfoList_ByCategory(pCategory).FirstOrDefault(i => i.Code == pCode));
        }

        public static void InvalidateCategoryCache(string pCategory)
        {
            lock (_cache)
            {
                // Leaves _DTB as it is. Removing a category that is not cached does nothing.
                _cache.Remove(pCategory);
            }
        }

        private static LOOKUPInfoList Fetch(string pDTB, string pCategory)
        {
            var list = DataPortal.Create<LOOKUPInfoList>();
            // Change events are off and the list is writable only while it is being filled; both
            // are restored before it is returned.
            list.RaiseListChangedEvents = false;
            list.IsReadOnly = false;
            using (var cn = ConnectionFactory.GetDBConnection(true))
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                // Rows come back ordered by CODE, so the list and any FirstOrDefault search see
                // the codes in ascending order.
                cm.SetDBCommand(CommandType.Text, "SELECT * FROM pbs_LOOKUP WHERE DTB=@DTB AND CATEGORY=@CATEGORY ORDER BY CODE");
                cm.Parameters.AddWithValue("@DTB", pDTB);
                cm.Parameters.AddWithValue("@CATEGORY", pCategory);
                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    while (dr.Read())
                    {
                        list.Add(LOOKUPInfo.GetLOOKUPInfo(dr));
                    }
                }
            }
            list.IsReadOnly = true;
            list.RaiseListChangedEvents = true;
            return list;
        }
    }
}
