/*
 * Loads and caches read-only lists of PROInfo rows, either through a REST data portal or by
 * running SQL through the CSLA data portal. A request with no filters is served from the static
 * _list, and a request with filters is fetched fresh each time and never stored. GetInfoDic builds
 * a lookup keyed by each PROInfo's ToString. GetPROInfo and ContainsCode read through that lookup.
 * Both caches are tied to the master entity code kept in _DTB, so a change of that code forces a
 * reload, and InvalidateCache drops both caches.
 */
using System;
using System.Collections.Generic;
using System.Data;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using System.Threading.Tasks;
using JALRATO.CORE;
using JALRATO.Database;
using JALRATO.API;
using static JALRATO.Ctx;
using JALRATO.Helper.Transform;
using Csla;
using Csla.Data;
using Csla.Serialization;
namespace JALRATO.BO.RE
{

    [Serializable()]
    public class PROInfoList: ReadOnlyListBase<PROInfoList, PROInfo>
    {
        #region Factory Methods

        /// <summary>
        /// Master entity code that the cached _list and _dic were loaded for; DataPortal_Fetch also
        /// overwrites it from the criteria and binds it into the default query.
        /// </summary>
        private static string _DTB=string.Empty;

        [RunLocal()]
        [Create]
        private void Create()
        {
        }

        /// <summary>
        /// With null or empty filters the cached list is reused, and it is loaded only when missing
        /// or stale; any non-empty filter set triggers a fresh fetch whose result leaves the cache
        /// untouched. Both paths pass through DataFilter.FilterInfoList.
        /// </summary>
        public static async Task<PROInfoList> GetInfoListAsync(Dictionary<string, string> pFilters)
        {
            if (pFilters == null || pFilters.Count == 0)
            {
                // Stale means the cache was loaded for another entity: if it was filled for entity
                // A and the master code now reads B, the list is fetched again for B.
                if (_list == null || _DTB != EntityInfo.GetMasterEntityCode(typeof(PRO)))
                {
                    _DTB = EntityInfo.GetMasterEntityCode(typeof(PRO));
                    _list = await FetchInfoListAsync( pFilters);
                    // The dictionary was built from the previous list, so it is dropped and
                    // rebuilt lazily by GetInfoDic.
                    _dic = null;
                }
                return DataFilter.FilterInfoList<PROInfoList>(_list, "Dag",  pFilters);
            }
            return DataFilter.FilterInfoList<PROInfoList>(await FetchInfoListAsync( pFilters), "Dag",  pFilters);
        }
        /// <summary>
        /// Synchronous twin of GetInfoListAsync, with the same caching rules.
        /// </summary>
        public static PROInfoList GetInfoList(Dictionary<string, string> pFilters)
        {
            if (pFilters == null || pFilters.Count == 0)
            {
                if (_list == null || _DTB != EntityInfo.GetMasterEntityCode(typeof(PRO)))
                {
                    _DTB = EntityInfo.GetMasterEntityCode(typeof(PRO));
                    _list = FetchInfoList(pFilters);
                    _dic = null;
                }
                return DataFilter.FilterInfoList<PROInfoList>(_list, "Dag",  pFilters);
            }
            return DataFilter.FilterInfoList<PROInfoList>(FetchInfoList(pFilters), "Dag",  pFilters);
        }
         private static async Task<PROInfoList> FetchInfoListAsync( Dictionary<string, string> pFilters)
        {
            // When the API data portal is configured for PRO, rows come from REST and no SQL text
            // is built.
            if (AppConfig.UseAPIDataPortal(typeof(PRO).ToString()))
            {
                return await APIDataPortalFetchAsync( pFilters);
            }
            // Empty filters yield empty SQL text, which makes DataPortal_Fetch fall back to its
            // default DTB-filtered query.
            string sqlText = Query.BuildSQLText(pFilters);
            return await DataPortal.FetchAsync<PROInfoList>(new QueryCriteria { DB = _DTB, SqlText = sqlText });
        }
        private static PROInfoList FetchInfoList(Dictionary<string, string> pFilters)
        {
            if (AppConfig.UseAPIDataPortal(typeof(PRO).ToString()))
            {
                return APIDataPortalFetch( pFilters);
            }
            string sqlText =  Query.BuildSQLText(pFilters);
            return DataPortal.Fetch<PROInfoList>(new QueryCriteria { DB = _DTB , SqlText = sqlText });
        }
        /// <summary>
        /// The key must match PROInfo.ToString of a cached row. A missing key gives a placeholder
        /// when EmptyInfo is true, else null; a null key makes Dictionary.TryGetValue throw
        /// ArgumentNullException.
        /// </summary>
        public static PROInfo GetPROInfo(string pPropertyId, bool EmptyInfo = false)
        {
            if (!GetInfoDic().TryGetValue(pPropertyId, out PROInfo info))
            {
                return EmptyInfo ? PROInfo.EmptyPROInfo(pPropertyId) : null;
            }
            return info;
        }
        public static bool ContainsCode(string pPropertyId)
        {
            return GetInfoDic().ContainsKey(pPropertyId);
        }
         /// <summary>
         /// Clears both caches but keeps _DTB, so the next access fetches again for the same
         /// entity.
         /// </summary>
         internal static void InvalidateCache()
        {
            _list = null;
            _dic = null;
        }
        private static async Task<PROInfoList> APIDataPortalFetchAsync(Dictionary<string, string> pFilters)
        {
            return ReadJSON(await RESTDataPortal.FetchAsync<APIListReader>("pbs_bo_re_pro", pFilters));
        }
        private static PROInfoList APIDataPortalFetch(Dictionary<string, string> pFilters)
        {
            return ReadJSON(RESTDataPortal.Fetch<APIListReader>("pbs_bo_re_pro", pFilters));
        }
        /// <summary>
        /// A null reader or null Data yields an empty list. Otherwise the list is unlocked and its
        /// change events are muted while one PROInfo is added per row dictionary, and then both are
        /// restored.
        /// </summary>
        private static PROInfoList ReadJSON(APIListReader reader)
        {
            PROInfoList retInfoList = DataPortal.Create<PROInfoList>();
            if (reader != null && reader.Data != null)
            {
                retInfoList.IsReadOnly = false;
                retInfoList.RaiseListChangedEvents = false;
                foreach (Dictionary<string, object> item in reader.Data)
                {
                    PROInfo propInfo = PROInfo.GetPROInfo(item);
                    retInfoList.Add(propInfo);
                }
                retInfoList.IsReadOnly = true;
                retInfoList.RaiseListChangedEvents = true;
            }
            return retInfoList;
        }
        #endregion

        #region Data Access

        /// <summary>
        /// Carries the SQL text alongside the DB value that callers set through the CRB base.
        /// </summary>
        [Serializable()]
        private class QueryCriteria : CRB<QueryCriteria>
        {
            public static readonly PropertyInfo<string> SqlTextProperty = RegisterProperty<string>(c => c.SqlText, "");
            public string SqlText
            {
                get { return ReadProperty<string>(SqlTextProperty); }
                set { LoadProperty<string>(SqlTextProperty, value); }
            }
        }
        #endregion

        private void DataPortal_Fetch(QueryCriteria criteria)
        {
            lock(_lockObj){
                _DTB = criteria.DB;
            RaiseListChangedEvents = false;
            IsReadOnly = false;
            using (var connection = ConnectionFactory.GetDBConnection(true))
            {
                using (var cmd = connection.CreateSQLCommand(CommandType.Text))
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = string.IsNullOrWhiteSpace(criteria.SqlText) ?
                                         "SELECT * FROM pbs_REM_PROPERTY WHERE DTB=@DTB" : criteria.SqlText;
                    // Only the default query uses @DTB; built query text is executed without
                    // parameters.
                    if (string.IsNullOrWhiteSpace(criteria.SqlText))
                    {
                        var dtbParam = cmd.CreateParameter();
                        dtbParam.ParameterName = "@DTB";
                        // A null entity code is bound as an empty string.
                        dtbParam.Value = _DTB ?? string.Empty;
                        cmd.Parameters.Add(dtbParam);
                    }
                    using (var dr = new SafeDataReader(cmd.ExecuteReader()))
                    {
                        while (dr.Read())
                        {
                            PROInfo info = PROInfo.GetPROInfo(dr);
                            Add(info);
                        }
                    }
                }
            }
            IsReadOnly = true;
            RaiseListChangedEvents = true;
            }
        }
        #region Singleton

        /// <summary>
        /// Shared unfiltered list, reused by GetInfoList, GetInfoListAsync and GetInfoDic.
        /// </summary>
        [NonSerialized]
        private static PROInfoList _list = null;

        /// <summary>
        /// Serialises dictionary rebuilds and database fetches across threads.
        /// </summary>
        [NonSerialized, NotUndoable]
        static object _lockObj = new object();

        #endregion


        /// <summary>
        /// Rows keyed by PROInfo.ToString, built only by GetInfoDic.
        /// </summary>
        [NonSerialized()]
        static Dictionary<string, PROInfo> _dic = null;
        /// <summary>
        /// Under the lock it rebuilds when there is no dictionary or the entity code changed. It
        /// fetches the unfiltered list synchronously, indexes it, and stores both the list and the
        /// dictionary, so GetInfoList reuses the same fetch.
        /// </summary>
        private static Dictionary<string, PROInfo> GetInfoDic()
        {
            lock (_lockObj)
            {
            if (_dic == null || _DTB != EntityInfo.GetMasterEntityCode(typeof(PRO)))
            {
                _DTB = EntityInfo.GetMasterEntityCode(typeof(PRO));
                var list = FetchInfoList(null);
                var dic = new Dictionary<string, PROInfo>();

                foreach (var info in list)
                {
                    // Duplicate keys keep the first row: two rows whose ToString is "P1" leave
                    // only the earlier one.
                    if (!dic.ContainsKey(info.ToString()))
                    {
                        dic.Add(info.ToString(), info);
                    }
                }
                _list = list;
                _dic = dic;
            }
            return _dic;
            }
        }
        [Serializable()]
        private class Query
       {
           /// <summary>
           /// No filters yields an empty string, which DataFilter callers and DataPortal_Fetch
           /// treat as the default query. Otherwise the filters and the "$Entity" system key, which
           /// defaults to empty, are loaded into the "PRO_QUERY" object, and its BuildSQL result is
           /// returned.
           /// </summary>
           internal static string BuildSQLText(Dictionary<string, string> pFilters)
           {
               if (pFilters == null || pFilters.Count == 0)
               {
                   return string.Empty;
               }
               var qd = QD.QD.GetSystemQD("PRO_QUERY");
               qd.Descriptn = "System query";
               qd.AnalQ0 = "PRO";
               qd.InsertUpdateFilterDictionary(pFilters);
               qd.XL_DTB = pFilters.GetSystemKey("$Entity",string.Empty);
               qd.AddSelectedField("*");
               return qd.BuildSQL("","");
           }
       }

    }
}
