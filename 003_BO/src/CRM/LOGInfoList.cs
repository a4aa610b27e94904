/*
 * Loads LOG entries as a read-only list of LOGInfo, either from the REST endpoint pbs_bo_crm_log
 * or by SQL through the CSLA data portal, as AppConfig.UseAPIDataPortal decides. Unfiltered
 * requests share one static list, and lookups by key use a case-insensitive dictionary built from
 * that list. Both are rebuilt when the master entity code for LOG differs from the one they were
 * loaded for, and InvalidateCache drops them. Filtered requests always fetch anew and are never
 * cached.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Csla;
using static JALRATO.Ctx;
using Csla.Data;

using System.Threading.Tasks;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.API;
using JALRATO.QD;
using JALRATO.CORE;
using JALRATO.Database;

namespace JALRATO.BO.CRM
{
     [Serializable]
   public class LOGInfoList : ReadOnlyListBase<LOGInfoList, LOGInfo>      
   {
	   #region Factory Methods
	   [RunLocal]
       [Create]
       private void Create()
       { /* nothing else to do */ }

       /// <summary>
       /// Null or empty filters return the cached list, refetched when it is missing or the entity
       /// code has changed; any other filters bypass the cache.
       /// </summary>
       public static async Task<LOGInfoList?> GetInfoListAsync(Dictionary<string, string>? pFilters) 
       { 
	       if (pFilters == null || pFilters.Count == 0) {
		       if (_list == null || _listDTB != EntityInfo.GetMasterEntityCode(typeof(LOG)))       {
			       _list = await FetchInfoListAsync(pFilters); 
			       _listDTB = EntityInfo.GetMasterEntityCode(typeof(LOG));
		       }
		       return _list; 
	       }
	       return  await FetchInfoListAsync(pFilters); 
       }

       private static async Task<LOGInfoList?> FetchInfoListAsync(Dictionary<string, string>? pFilters) 
       { 
	       if (AppConfig.UseAPIDataPortal(typeof(LOG).ToString())) {
		       return await APIDataPortalFetchAsync(pFilters); 
	       }
	       var sqlTxt = Query.BuildSQLText(pFilters);
	       return  await DataPortal.FetchAsync<LOGInfoList?>(new QueryCriteria() {SqlText = sqlTxt}); 
       }

       private static LOGInfoList? FetchInfoList(Dictionary<string,string>? pFilters)
       {
	       if (AppConfig.UseAPIDataPortal(typeof(LOG).ToString())) {
		       return APIDataPortalFetch(pFilters); 
	       }
	       var sqlTxt = Query.BuildSQLText(pFilters);
	       return  DataPortal.Fetch<LOGInfoList?>(new QueryCriteria() {SqlText =sqlTxt});
       }

        /// <summary>
        /// A key missing from the shared dictionary returns null, or an EmptyLOGInfo placeholder
        /// for pLineNo when EmptyInfo is true.
        /// </summary>
        public static async Task<LOGInfo?> GetLOGInfoAsync(string pLineNo, bool EmptyInfo = false)
        {
	        return (await GetInfoDicAsync()).TryGetValue(pLineNo, out var Info) ? Info : EmptyInfo ? LOGInfo.EmptyLOGInfo(pLineNo) : null;
        }
        public static async Task<bool> ContainsCodeAsync(string pLineNo)
        {
	        return (await GetInfoDicAsync()).ContainsKey(pLineNo);
        }
       
        /// <summary>
        /// Clearing the list and dictionary is enough, because both getters reload when their field
        /// is null, whatever entity code is stored.
        /// </summary>
        internal static void InvalidateCache()
        {
	       _list = null;
	       _dic = null; 
        }


       #endregion Factory Methods

       /// <summary>
       /// Entity code of the last SQL fetch; it names the table in the default query.
       /// </summary>
       private static string _DTB = string.Empty;
       private static string _listDTB = string.Empty;
       private static string _dicDTB = string.Empty;

       private static async Task<LOGInfoList?> APIDataPortalFetchAsync(Dictionary<string, string>? pFilters)
	        {
		       return  ReadJSON(await RESTDataPortal.FetchAsync<APIListReader>("pbs_bo_crm_log",pFilters,null,default));
	        }
	       
	        private static LOGInfoList? APIDataPortalFetch(Dictionary<string, string>? pFilters)
	        {
		        return  ReadJSON(RESTDataPortal.Fetch<APIListReader>("pbs_bo_crm_log",pFilters,null,default));
	        }

         /// <summary>
         /// A null reader or null Data gives an empty list rather than null. Read-only is lifted
         /// only while items are added, with change events off.
         /// </summary>
         private static LOGInfoList? ReadJSON(APIListReader? reader)
         {
               LOGInfoList? list = DataPortal.Create<LOGInfoList>();
		    if (reader?.Data != null) {
			    list.IsReadOnly = false;
			    list.RaiseListChangedEvents = false;
			    foreach (var d in reader.Data) {
				    var info = LOGInfo.GetLOGInfo(d);
				    list.Add(info);
			    }
			    list.IsReadOnly = true;
			    list.RaiseListChangedEvents = true;
		    }
		    return list;
         }
         
	    private void DataPortal_Fetch(QueryCriteria criteria)
	    {
		    // The lock object is static, so fetches run one at a time across all instances,
		    // including their writes to _DTB.
		    lock (_lockObj)
		    {
			    RaiseListChangedEvents = false;
			    IsReadOnly = false;
			    _DTB = criteria.DB;
			   
			    using var cn = ConnectionFactory.GetDBConnection();
			    using var cm = cn.CreateSQLCommand(CommandType.Text);
			    cm.CommandType = CommandType.Text;
			    // Blank SqlText, which BuildSQLText returns when there are no filters, falls back
			    // to every row of the table named pbs_CRM_LOG_ with the entity code appended.
			    cm.CommandText = string.IsNullOrWhiteSpace(criteria.SqlText) ? "SELECT * FROM pbs_CRM_LOG_" + _DTB + " " : criteria.SqlText;

			    using var dr = new SafeDataReader(cm.ExecuteReader());
			    while (dr.Read()) {
				    var info = LOGInfo.GetLOGInfo(dr);
				    Add(info);
			    }
			    IsReadOnly = true;
			    RaiseListChangedEvents = true;
		    }
	    }

	    /// <summary>
	    /// Builds the dictionary from the unfiltered list, keyed by each info's ToString and
	    /// ignoring case; when two entries share a key, the first one is kept.
	    /// </summary>
	    private static async Task<Dictionary<string, LOGInfo>> GetInfoDicAsync()
	    {
		    if (_dic == null || _dicDTB != EntityInfo.GetMasterEntityCode(typeof(LOG))) {
			    var dtb = EntityInfo.GetMasterEntityCode(typeof(LOG));
			    var list = await GetInfoListAsync(null);
			    var dic = new Dictionary<string, LOGInfo>(StringComparer.OrdinalIgnoreCase);
			    foreach (var info in list!) {
				    if (!dic.ContainsKey(info.ToString())) {
					    dic.Add(info.ToString(), info);
				    }
			    }
			    _dic = dic;
			    _dicDTB = dtb;
		    }
		    return _dic;
	    }
	    
	    
	     //NotSerialized fields
        [NonSerialized]private static LOGInfoList? _list = null;
        [NonSerialized, NotUndoable] private static object _lockObj = new object();
        [NonSerialized] private static Dictionary<string, LOGInfo>? _dic;

	    #region Query Criteria & Query
	    
	    
             [Serializable]
            private class QueryCriteria:CRB<QueryCriteria>
            {
               #region Properties

		    public static readonly PropertyInfo<string> SqlTextProperty = RegisterProperty<string>(c => c.SqlText);
		    public string SqlText
		    {
			    get => ReadProperty(SqlTextProperty);
			    set => LoadProperty(SqlTextProperty, value);
		    }  
		    /// <summary>
		    /// DB is set at construction to the master entity code of LOG, which DataPortal_Fetch
		    /// uses in the default table name.
		    /// </summary>
		    public QueryCriteria()
		    {
			    DB = EntityInfo.GetMasterEntityCode(typeof(LOG));
		    }
	            #endregion Properties
            }

            [Serializable]
            private class Query
            {

	                internal static string BuildSQLText(Dictionary<string, string>? pFilters)
		    {
			    // Without filters the result is an empty string, which makes DataPortal_Fetch use
			    // its default query.
			    if (pFilters == null ||pFilters.Count==0) return string.Empty;
			    JALRATO.QD.QD qd = JALRATO.QD.QD.GetSystemQD("LOG_QUERY");
			    qd.Descriptn = "System query";
			    qd.AnalQ0 = "LOG";
			    qd.InsertUpdateFilterDictionary(pFilters);
			    // The $Entity filter entry, or an empty string when it is absent, goes into
			    // XL_DTB.
			    qd.XL_DTB = pFilters.GetSystemKey("$Entity", string.Empty);
			    qd.AddSelectedField("*");
			    return qd.BuildSQL();
		    }
    
            }
            #endregion Query Criteria & Query
    }
}
