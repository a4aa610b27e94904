/*
 * Loads customer group records read-only from either a database or a REST API, caches them per
 * master entity code, and looks them up by code. CustomerGroupInfo builds each item either from a
 * reader row, whose compressed XML payload supplies the fields, or from a dictionary mapped onto
 * its properties. CustomerGroupInfoList keeps two static caches: the full list, and a dictionary
 * keyed by trimmed code. Each cache is rebuilt when the master entity code it was built for
 * changes, and InvalidateCache clears both together. GetInfoList always applies the Dag filter to
 * the cached list, and applies the caller's search criteria only when some are given.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml.Linq;
using JALRATO.Helper.Extension;
using Csla;
using Csla.Data;
using static JALRATO.Ctx;
using JALRATO.API;
using JALRATO.Database;
using JALRATO.Interfaces;
using System.Threading;
namespace JALRATO.BO.CRM
{
    [Serializable]
    public class CustomerGroupInfo : ReadOnlyBase<CustomerGroupInfo>, IDocLink,IInfo
    {
        public static readonly PropertyInfo<string> CodeProperty = RegisterProperty<string>(c => c.Code);
        [System.ComponentModel.DataObjectField(true, false)]
        public string Code
        {
            get { return ReadProperty<string>(CodeProperty); }
            private set { LoadProperty(CodeProperty, value); }
        }
        public static readonly PropertyInfo<string> NameProperty = RegisterProperty<string>(c => c.Name);
        public string Name
        {
            get { return ReadProperty<string>(NameProperty); }
            private set { LoadProperty(NameProperty, value); }
        }
        public static readonly PropertyInfo<string> DagProperty = RegisterProperty<string>(c => c.Dag);
        public string Dag
        {
            get { return ReadProperty<string>(DagProperty); }
            private set { LoadProperty(DagProperty, value); }
        }
        public static readonly PropertyInfo<string> SeqCodeProperty = RegisterProperty<string>(c => c.SeqCode);
        public string SeqCode
        {
            get { return ReadProperty<string>(SeqCodeProperty); }
            private set { LoadProperty(SeqCodeProperty, value); }
        }
        /// <summary>
        /// The flag is registered and stored as a "Y"/"N" string while exposed as a bool, so the
        /// getter converts with ToBoolean and the setter writes the letter.
        /// </summary>
        public static readonly PropertyInfo<string> AllowTaxCodeDuplicationProperty = RegisterProperty<string>(c => c.AllowTaxCodeDuplication);
        public bool AllowTaxCodeDuplication
        {
            get { return ReadProperty<string>(AllowTaxCodeDuplicationProperty).ToBoolean(); }
            private set { LoadProperty(AllowTaxCodeDuplicationProperty, value ? "Y" : "N"); }
        }
        /// <summary>
        /// The trimmed code is the key used by GetInfoDic, so a lookup must pass the code without
        /// trailing spaces.
        /// </summary>
        public override string ToString() { return this.Code.TrimEnd(); }
        string IInfo.Description { get { return Name; } }
        string IInfo.Lookup { get { return SeqCode; } }

        string IInfo.Status { get => ""; }

        string IDocLink.GetDocLinkRef()
        {
            // Joins the doc type and the code with '#', the doc type coming from GetDocType below.
            return string.Format("{0}#{1}", ((IDocLink)this).GetDocType(), Code);
        }

        string IDocLink.GetDocType()
        {
            return this.GetType().ToEditableClassName().Leaf();
        }

        [RunLocal]
        [Create]
        private void Create()
        {
        }
        /// <summary>
        /// Only Code is set; every other property keeps its default, which is what
        /// GetCustomerGroupInfo returns for an unknown code when EmptyInfo is true.
        /// </summary>
        internal static CustomerGroupInfo EmptyCustomerGroupInfo(string pCode = "")
        {
            var item = DataPortal.Create<CustomerGroupInfo>();
            item.LoadProperty(CustomerGroupInfo.CodeProperty, pCode);
            return item;
        }
        internal static CustomerGroupInfo GetCustomerGroupInfo(SafeDataReader dr)
        {
            CustomerGroupInfo item = DataPortal.Create<CustomerGroupInfo>();
            item.FetchObject(dr);
            return item;
        }
        internal static CustomerGroupInfo GetCustomerGroupInfo(Dictionary<string, object> pDic)
        {
            CustomerGroupInfo item = DataPortal.Create<CustomerGroupInfo>();
            // With the last argument true, Csla's DataMapper suppresses mapping exceptions, so
            // keys that match no writable property do not stop the item from being built.
            DataMapper.Map(pDic, item, true);
            return item;
        }

        private void FetchObject(SafeDataReader dr)
        {
            // KEY_FIELDS supplies the code; the remaining fields all live in the compressed XML in
            // PSM_DATA.
            LoadProperty(CodeProperty, dr.GetString("KEY_FIELDS").TrimEnd());
            string psmData = dr.GetString("PSM_DATA").TrimEnd();
            // When PSM_DATA is empty, the item carries only its code.
            if (!string.IsNullOrEmpty(psmData))
                try
                {
                    // Any exception from decompressing, parsing or reading elements is caught
                    // below. Properties assigned before the failure keep their values, and the
                    // rest stay at their defaults.
                    XElement psm = XElement.Parse(JALRATO.Services.Compressor.Decompress(psmData));
                    Name = psm.GetString("Name").TrimEnd();
                    Dag = psm.GetString("Dag").TrimEnd();
                    SeqCode =psm.GetString("SeqCode").TrimEnd();
                    AllowTaxCodeDuplication = psm.GetString("AllowTaxCodeDuplication").ToBoolean();
                }
                catch (System.Exception)
                {
                }

        }
    }

    [Serializable]
    public class CustomerGroupInfoList : ReadOnlyListBase<CustomerGroupInfoList, CustomerGroupInfo>
    {
        /// <summary>
        /// _DTB holds the database of the last fetch; _listDTB and _dicDTB hold the entity code
        /// each cache was built for.
        /// </summary>
        static string _DTB = string.Empty;
        static string _listDTB = string.Empty;
        static string _dicDTB = string.Empty;
        /// <summary>
        /// Read on every cache check, so a change of master entity code is noticed on the next
        /// call.
        /// </summary>
        static string GetDTB()
        {
            return JALRATO.Ctx.EntityInfo.GetMasterEntityCode(typeof(JALRATO.BO.CRM.CustomerGroup));
        }

        #region ---- Factory method
        [RunLocal]
        [Create]
        private void Create()
        {
        }
        [NonSerialized]
        static CustomerGroupInfoList _list = null;
        [NonSerialized]
        [NotUndoable]
        private static object _lockObj = new object();

        public static CustomerGroupInfoList GetInfoList(Dictionary<string, string> pFilters)
        {
            // The list is rebuilt on first use or when the entity code differs from the one it was
            // built for.
            if (_list == null || _listDTB != GetDTB())
            {
                _list = FetchInfoList();
                _listDTB = GetDTB();
            }
            return FilteredList(_list, pFilters);
        }

        private static CustomerGroupInfoList FilteredList(CustomerGroupInfoList pList, Dictionary<string, string> pFilters)
        {
            // The Dag filter is applied on every call, by the "Dag" property.
            var filtered = Helper.Transform.DataFilter.FilterByDAG("Dag", pList);
            
            if (pFilters != null && pFilters.Count > 0)
                filtered = Helper.Transform.DataFilter.FilterInfoList_BySearchingCriteria(filtered, pFilters);
            
            CustomerGroupInfoList returnList=Helper.Transform.DataFilter.CreateInfoListFrom(filtered) as CustomerGroupInfoList;
            // If the built list is not a CustomerGroupInfoList, the as-cast yields null and an
            // empty list is returned instead.
            return (returnList!=null)?returnList:DataPortal.Create<CustomerGroupInfoList>();
        }

        private static CustomerGroupInfoList FetchInfoList()
        {
            // Configuration keyed by the type name decides between the REST fetch and the database
            // fetch.
            if (AppConfig.UseAPIDataPortal(typeof(JALRATO.BO.CRM.CustomerGroup).ToString()))
            {
                return APIDataPortalFetch();
            }
            else
                return DataPortal.Fetch<CustomerGroupInfoList>(new Criteria { DB = GetDTB() });
        }

        #region call method
        /// <summary>
        /// The lookup goes through the code dictionary. For an absent code "X", the result is null,
        /// or an item whose Code is "X" when EmptyInfo is true.
        /// </summary>
        public static CustomerGroupInfo GetCustomerGroupInfo(string pCode, bool EmptyInfo = false)
        {
            CustomerGroupInfo info;
            if (!GetInfoDic().TryGetValue(pCode, out info))
            {
                return EmptyInfo ? CustomerGroupInfo.EmptyCustomerGroupInfo(pCode) : null;
            }
            else
                return info;
        }
        public static bool ContainsCode(string pCode)
        {
            return GetInfoDic().ContainsKey(pCode);
        }

        /// <summary>
        /// Only the caches are nulled; their null checks alone force a reload on the next call.
        /// </summary>
        internal static void InvalidateCache()
        {
            _list = null;
            _dic = null;
        }
        #endregion

        #endregion

        #region API Data portal
        /// <summary>
        /// Returns an empty list when the response or its Data is null. The list is made writable
        /// and events are silenced while items are added, then both settings are restored.
        /// </summary>
        private static CustomerGroupInfoList APIDataPortalFetch()
        {
            CustomerGroupInfoList slist = DataPortal.Create<CustomerGroupInfoList>();
            APIListReader vlist = JALRATO.API.RESTDataPortal.Fetch<APIListReader>("velvatix_bo_crm_customergroup", null, null, default(CancellationToken));
            if (vlist != null && vlist.Data != null)
            {
                slist.IsReadOnly = false;
                slist.RaiseListChangedEvents = false;
                foreach (var item in vlist.Data)
                {
                    var obj = CustomerGroupInfo.GetCustomerGroupInfo(item);
                    slist.Add(obj);
                }
                slist.IsReadOnly = true;
                slist.RaiseListChangedEvents = true;
            }
            return slist;

        }
        #endregion

        #region Data Access

        /// <summary>
        /// Carries the DB value that DataPortal_Fetch reads.
        /// </summary>
        [Serializable]
        private class Criteria : JALRATO.CORE.CRB<Criteria>
        {
            public Criteria() { }
            public static readonly PropertyInfo<string> SqlTextProperty = RegisterProperty<string>(c => c.SqlText, "");
            public string SqlText
            {
                get { return ReadProperty<string>(SqlTextProperty); }
                set { LoadProperty(SqlTextProperty, value); }
            }
        }

        /// <summary>
        /// Reads every row fetched under "CUG" for the given database. The lock serializes fetches,
        /// which share the static _DTB.
        /// </summary>
        private void DataPortal_Fetch(Criteria criteria)
        {
            lock (_lockObj)
            {
                _DTB = criteria.DB;

                // Add needs the list writable; list-changed events are held off during the bulk
                // load and switched back on at the end.
                this.RaiseListChangedEvents = false;
                IsReadOnly = false;
                using (var cn = ConnectionFactory.GetDBConnection(true))
                {
                    using (IDbCommand cm = cn.Get_RFMSC_FetchAllCommand(_DTB, "CUG"))
                    {
                        using (SafeDataReader dr = new SafeDataReader(cm.ExecuteReader()))
                        {
                            while (dr.Read())
                            {
                                CustomerGroupInfo info = CustomerGroupInfo.GetCustomerGroupInfo(dr);
                                this.Add(info);
                            }
                        }
                    }
                }
                IsReadOnly = true;
                this.RaiseListChangedEvents = true;
            }
        }
        #endregion
        #region dic
        [NonSerialized]
        static Dictionary<string, CustomerGroupInfo> _dic;

        /// <summary>
        /// Built from a fresh FetchInfoList call rather than the cached _list, and with no Dag
        /// filter, so it can hold codes that GetInfoList filters out.
        /// </summary>
        private static Dictionary<string, CustomerGroupInfo> GetInfoDic()
        {
            if (_dic == null || (_dicDTB != JALRATO.Ctx.EntityInfo.GetMasterEntityCode(typeof(JALRATO.BO.CRM.CustomerGroup))))
            {
                var dtb = JALRATO.Ctx.EntityInfo.GetMasterEntityCode(typeof(JALRATO.BO.CRM.CustomerGroup));
                var list = FetchInfoList();

                var dic = new Dictionary<string, CustomerGroupInfo>();

                foreach (CustomerGroupInfo item in list)
                {
                    // When trimmed codes collide, the first item wins; for example "A1" and "A1 "
                    // both key to "A1", and only the earlier one is kept.
                    if (!dic.ContainsKey(item.ToString()))
                        dic.Add(item.ToString(), item);
                }
                // The fetch runs outside the lock; only the swap is locked, so _dic and _dicDTB
                // are set together.
                lock (_lockObj)
                {
                    _dic = dic;
                    _dicDTB = dtb;
                }
                return dic;
            }
            return _dic;
        }
        #endregion
    }
}
