/*
 * Keeps an editable record that a notification was read, holding which user read it, on which
 * device and when, in a table whose name ends with the master entity code held in DTB. Each static
 * factory call checks AppConfig.UseAPIDataPortal. When it is true the work goes to RESTDataPortal,
 * and the returned dictionary is turned into a new object by Fetch. Otherwise the CSLA DataPortal
 * runs the DataPortal_Create, Fetch, Insert, Update or Delete method against an on-premise
 * connection. DTB picks the table and stored procedures, so it must be set by creation or fetch
 * before any SQL runs. SaveBOAsync drives both save paths and then invalidates the
 * NRSTATUSInfoList cache.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Csla;
using Csla.Serialization;
using Csla.Security;
using Csla.Data;

using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Helper.Exceptions;
using JALRATO.CORE;
using JALRATO.CORE.Annotation;
using static JALRATO.Ctx;
using JALRATO.Services.UI;
using JALRATO.API;
using JALRATO.Database;
using JALRATO.Interfaces;
using JALRATO.BO.Serializer;
using JALRATO.SmartData;
using JALRATO.BO.Rules;

namespace JALRATO.BO.CRM
{
    [Serializable]
    [PhoebusCommand(Desc = "Notification Read Status")]
    [DBAttribute(TableName = "pbs_CRM_NREADSTATUS_XXX")]
    public class NRSTATUS : EBO<NRSTATUS>, IEditable
    {
        #region common logic

        /// <summary>
        /// Command name sent with every RESTDataPortal call in the API DataPortal Factory region.
        /// </summary>
        public const string APICommand = "pbs_bo_crm_nrstatus";

        /// <summary>
        /// For every non-empty property name, CalculationRules.Calculator runs before CSLA raises
        /// the change notification, so derived values are already updated when listeners see the
        /// event.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            if (this._isDeserializing) return; // careful! work-around of CSLA6 fire propertyChanged after deserialization got wrong values!!
            if (string.IsNullOrEmpty(propertyName)) return;
            CalculationRules.Calculator(this, propertyName);
            base.OnPropertyChanged(propertyName);
        }
        #endregion common logic

        #region Properties and Fields
        #region Codes
        /// <summary>
        /// Private master entity code, empty by default. It is appended to the table name and to
        /// the stored procedure names, so every SQL statement depends on it being set.
        /// </summary>
        public static readonly PropertyInfo<string> DTBProperty = RegisterProperty<string>((NRSTATUS c) => c.DTB, string.Empty);
        private string DTB
        {
            get { return ReadProperty(DTBProperty); }
            set { LoadProperty(DTBProperty, value); }
        }

        /// <summary>
        /// Gets the internal No.
        /// </summary>
        public static readonly PropertyInfo<Int32> LineNoProperty = RegisterProperty<Int32>((NRSTATUS c) => c.LineNo);
        /// <summary>
        /// Stored as Int32 and exposed as a string; the private setter converts with ToInteger.
        /// ExecuteInsert overwrites it with the value the insert procedure returns.
        /// </summary>
        [DataObjectField(true, true)]
        public string LineNo
        {
            get { return GetPropertyConvert<Int32, string>(LineNoProperty); }
            private set { LoadProperty(LineNoProperty, value.ToInteger()); }
        }


        public static readonly PropertyInfo<SmartInt32> NotificationIdProperty = RegisterProperty<SmartInt32>((NRSTATUS c) => c.NotificationId);
        public string NotificationId
        {
            get { return GetPropertyConvert<SmartInt32, string>(NotificationIdProperty); }
            // The string is converted with ToInteger before SetProperty, so rules and change
            // notification see the integer value.
            set { SetProperty(NotificationIdProperty, value.ToInteger()); }
        }

        public static readonly PropertyInfo<string> ReadByMuIdProperty = RegisterProperty<string>((NRSTATUS c) => c.ReadByMuId);
        [CellInfo("pbs.BO.CRM.Mobile.MU",Tips = "This notification has been read by user")]
        internal string ReadByMuId
        {
            get { return GetProperty(ReadByMuIdProperty); }
            set { SetProperty(ReadByMuIdProperty, value); }
        }

        public static readonly PropertyInfo<string> DeviceNoProperty = RegisterProperty<string>((NRSTATUS c) => c.DeviceNo);
        [CellInfo("pbs.BO.CRM.DEVICE",Tips = "This notification has been read on device")]
        public string DeviceNo
        {
            get { return GetProperty(DeviceNoProperty); }
            set { SetProperty(DeviceNoProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> ReadDateProperty = RegisterProperty<SmartDate>((NRSTATUS c) => c.ReadDate);
        /// <summary>
        /// Wraps a SmartDate: the getter returns its Text and the setter converts the string. Saves
        /// do not write this value, because AddInsertParameters always sends the current UTC time.
        /// </summary>
        internal string ReadDate
        {
            get { return GetProperty(ReadDateProperty).Text; }
            set { SetPropertyConvert(ReadDateProperty, value); }
        }
        #endregion Codes
        #endregion Properties and Fields

        #region Override

        public override string ToString()
        {
            return this.LineNo.TrimEnd();
        }

        #endregion
        #region Business Rules

        private void AddSharedCommonRules()
        {
            // rules for shared common fields
        }

        /// <summary>
        /// Builds rules from the ClassSchema field list: Required for required fields and
        /// RegExMatch for fields with a pattern. Each field's PropertyName must match a registered
        /// property for the lookup to succeed.
        /// </summary>
        protected override void AddBusinessRules()
        {
            base.AddBusinessRules();
            foreach (Field field in ClassSchema<NRSTATUS>._fieldList.Values)
            {
                if (field.Required) BusinessRules.AddRule(new Csla.Rules.CommonRules.Required(FieldManager.GetRegisteredProperty(field.PropertyName)));
                if (!string.IsNullOrEmpty(field.RegexPattern)) BusinessRules.AddRule(new Csla.Rules.CommonRules.RegExMatch(FieldManager.GetRegisteredProperty(field.PropertyName), field.RegexPattern));
            }
            AddSharedCommonRules();
        }
        #endregion Business Rules

        #region Factory Methods

        #region Populate Default Values

        private static string GetDTB()
        {
            return EntityInfo.GetMasterEntityCode(typeof(NRSTATUS));
        }

        /// <summary>
        /// Parameterless create sets only DTB. This is the path taken by
        /// DataPortal.Create&lt;NRSTATUS&gt;() in Fetch and APIDataPortalCreateAsync.
        /// </summary>
        [RunLocal]
        [Create]
        private void Create()
        {
            this.DTB = EntityInfo.GetMasterEntityCode(typeof(NRSTATUS));
        }

        #endregion Populate Default Values
        #endregion Factory Methods

        #region Factory Methods

        /// <summary>
        /// return new instance of NRSTATUS, may throw exception.
        /// </summary>
        public static async Task<NRSTATUS> NewNRSTATUSAsync(string pLineNo)
        {
            // On the API path the ExistsAsync duplicate check below is not run here.
            if (AppConfig.UseAPIDataPortal(typeof(NRSTATUS)))
            {
                return await APIDataPortalCreateAsync(
                            new Criteria { DB = GetDTB(), LineNo = pLineNo});
            }
            // A line number that already has a row is stopped with an AlreadyExists business-rule
            // message before any object is created.
            if (await ExistsAsync(pLineNo))
            {
                ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(typeof(NRSTATUS).ToString(), pLineNo));
            }
            return await DataPortal.CreateAsync<NRSTATUS>(new Criteria { DB = GetDTB(), LineNo = pLineNo});
        }

        /// <summary>
        /// Get an existing NRSTATUS, may throw exception.
        /// </summary>
        public static async Task<NRSTATUS> GetNRSTATUSAsync(string pLineNo)
        {
            // The API path returns null when the reader or its data is missing. The local fetch
            // returns an object left at default values when no row matches.
            if (AppConfig.UseAPIDataPortal(typeof(NRSTATUS)))
            {
                return await APIDataPortalFetchAsync(
                                new Criteria { DB = GetDTB(), LineNo = pLineNo}); ;
            }
            return await DataPortal.FetchAsync<NRSTATUS>(new Criteria { DB = GetDTB(), LineNo = pLineNo});
        }

        /// <summary>
        /// Deletes a NRSTATUS using its Id, may throw exception.
        /// </summary>
        public static async Task<string> DeleteNRSTATUSAsync(string pLineNo)
        {
            // The return value differs by path: the API branch returns the filter parameter
            // string, or empty when no reader came back, while the local branch echoes pLineNo.
            if (AppConfig.UseAPIDataPortal(typeof(NRSTATUS)))
            {
                return await APIDataPortalDeleteAsync(
                                new Criteria { DB = GetDTB(), LineNo = pLineNo}); 
            }
            await DataPortal.DeleteAsync<NRSTATUS>(new Criteria { DB = GetDTB(), LineNo = pLineNo});
            return pLineNo;
        }

        public static async Task<bool> ExistsAsync(string pLineNo)
        {
            // An empty or null line number answers false without querying.
            if (string.IsNullOrEmpty(pLineNo)) return false;
            // The line number is embedded as an integer, so "42" yields "... WHERE LINE_NO = 42".
            string sql = "SELECT COUNT(*) FROM pbs_CRM_NREADSTATUS_" + EntityInfo.GetMasterEntityCode(typeof(NRSTATUS))
                        + " WHERE LINE_NO = " + pLineNo.ToInteger();
            if (AppConfig.UseAPIDataPortal(typeof(NRSTATUS)))
            {
                return (await RESTDataPortal.GetScalarIntegerAsync(sql) > 0);
            }
            return (await SQLCommander.GetScalarIntegerAsync(sql) > 0);
        }

        #endregion Factory Methods

        #region Save
        
        /// <summary>
        /// This save function combined Insert / Update / UnDelete / Delete
        /// </summary>
        public async Task<IEditable> SaveBOAsync()
        {
            // Dirty is checked before savable, so an unchanged object reports NotDirty even if its
            // rules are also broken.
            if (!this.IsDirty) ExceptionThower.BusinessRuleStop(ResStrConst.NotDirty(this));
            if (!this.IsSavable) ExceptionThower.BusinessRuleStop(ResStrConst.NotSavable(this));

            // Commits pending edit levels so the saved state includes all edits.
            base.ApplyEdit();

            NRSTATUS obj;
            if (AppConfig.UseAPIDataPortal(typeof(NRSTATUS)))
            {
                obj = await APIDataPortalPostAsync(this);
            }
            else
            {
                // CSLA's SaveAsync returns the saved instance, so callers should keep the returned
                // object rather than this one.
                obj = await this.SaveAsync();
            }

            // Cached info lists are dropped after each single save. In batch saving mode they stay
            // cached, leaving invalidation to the batch.
            if (!JALRATO.Ctx.IsBatchSavingMode) NRSTATUSInfoList.InvalidateCache();

            return obj;
        }

        #endregion

        #region Copy BO 
        /// <summary>
        /// Copy an existing BO and return a new NRSTATUS
        /// </summary>
        public Task<NRSTATUS> CopyBOAsync(string pLineNo)
        {
            // The clone gets a fresh DTB and the given line number. MarkNew makes its next save an
            // insert, and CheckRules re-evaluates rules against the copied values.
            NRSTATUS bo = this.Clone();
            bo.DTB = EntityInfo.GetMasterEntityCode(typeof(NRSTATUS));
            bo.LineNo = pLineNo;
            bo.MarkNew();

            bo.BusinessRules.CheckRules();
            bo.ApplyEdit();

            return Task.FromResult(bo);
        }
        #endregion Copy BO 

        #region API DataPortal Factory
        private static async Task<NRSTATUS> APIDataPortalCreateAsync(Criteria criteria)
        {
            // Created locally first so that a new object is returned even when the REST reply has
            // no data. Both outcomes are then marked new.
            NRSTATUS ret = DataPortal.Create<NRSTATUS>();

            APIBOReader reader = await RESTDataPortal.CreateAsync(APICommand, criteria.GetFilter());
            if (reader != null && reader.Data != null)
            {
                ret = Fetch(reader.Data);
            }
            ret.MarkNew();
            return ret;
        }

        /// <summary>
        /// Marked old so that a later SaveBOAsync performs an update rather than an insert.
        /// </summary>
        private static async Task<NRSTATUS> APIDataPortalFetchAsync(Criteria criteria)
        {
            APIBOReader reader = await RESTDataPortal.FetchAsync<APIBOReader>(APICommand, criteria.GetFilter());
            if (reader != null && reader.Data != null)
            {
                NRSTATUS obj = Fetch(reader.Data);
                obj.MarkOld();
                return obj;
            }
            return null;
        }

        /// <summary>
        /// Only populates values. Callers decide new or old state with MarkNew or MarkOld.
        /// </summary>
        private static NRSTATUS Fetch(Dictionary<string, object> pDic)
        {
            NRSTATUS obj = DataPortal.Create<NRSTATUS>();
            JsonSerialization.PopulateObjectData(obj, pDic);
            return obj;
        }

        private static async Task<NRSTATUS> APIDataPortalPostAsync(Csla.Core.BusinessBase pBO)
        {
            APIBOReader reader = await RESTDataPortal.SaveAsync(APICommand, pBO);
            if (reader != null && reader.Data != null)
            {
                NRSTATUS obj = Fetch(reader.Data);
                obj.MarkOld();
                AlertService.Alert(reader.Message);
                return obj;
            }
            // When the reply has no data, the object passed in is returned unchanged through an
            // as-cast.
            return pBO as NRSTATUS;
        }

        private static async Task<string> APIDataPortalDeleteAsync(Criteria criteria)
        {
            APIDataReader reader = await RESTDataPortal.DeleteAsync(APICommand, criteria.GetFilter());
            if (reader != null)
            {
                AlertService.Alert(reader.Message);
                return criteria.GetFilter().ToParametersString(appendPreUrl: false);
            }
            return string.Empty;
        }
        #endregion API DataPortal Factory

        #region Data Access

        /// <summary>
        /// Data Portal Create method.
        /// </summary>
        [RunLocal]
        [Create]
        private void DataPortal_Create(Criteria criteria)
        {
            // BypassPropertyChecks lets the setters run without per-property rule checks. The
            // single CheckRules call afterwards evaluates everything once.
            using (this.BypassPropertyChecks)
            {
                this.DTB = criteria.DB;
                this.LineNo = criteria.LineNo.ToString();
                this.NotificationId = string.Empty;
                this.ReadByMuId = string.Empty;
                this.DeviceNo = string.Empty;
                this.ReadDate = string.Empty;
            }

            BusinessRules.CheckRules();
        }

        /// <summary>
        /// Data Portal Fetch method.
        /// </summary>
        private void DataPortal_Fetch(Criteria criteria)
        {
            // DTB must be assigned before ExecuteFetch because the SELECT's table name is built
            // from it.
            this.DTB = criteria.DB;
            using (IDbConnection cn = ConnectionFactory.GetDBConnection(OnPremise: true))
            {
                ExecuteFetch(cn, criteria);
            }
        }

        /// <summary>
        /// Fetches the record by its line no.
        /// </summary>
        private void ExecuteFetch(IDbConnection cn, Criteria criteria)
        {
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                // criteria.LineNo comes from an Int32, so the statement always carries a numeric
                // literal.
                cm.SetDBCommand(CommandType.Text, "SELECT * FROM pbs_CRM_NREADSTATUS_" + DTB + " WHERE LINE_NO = " + criteria.LineNo);

                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    // Only the first row is loaded. With no row, the object keeps its default
                    // values.
                    if (dr.Read())
                    {
                        this.FetchObject(dr);
                    }
                }
            }
        }

        /// <summary>
        /// Loads a NRSTATUS object from the data base.
        /// </summary>
        private void FetchObject(SafeDataReader dr)
        {
            using (this.BypassPropertyChecks)
            {
                this.LoadProperty(LineNoProperty, dr.GetInt32("LINE_NO"));
                this.LoadPropertyConvert(NotificationIdProperty, dr.GetInt32("NOTIFICATION_ID"));
                // The GUID is kept as a string; AddInsertParameters parses it back when saving.
                this.LoadProperty(ReadByMuIdProperty, dr.GetGuid("READ_BY_MU_ID").ToString());
                // Trailing spaces are trimmed from the device number.
                this.LoadProperty(DeviceNoProperty, dr.GetString("DEVICE_NO").TrimEnd());
                this.LoadPropertyConvert(ReadDateProperty, dr.GetDateTime("READ_DATE"));
            }
        }

        /// <summary>
        /// Data Portal Insert method used in Save scenario.
        /// </summary>
        protected override void DataPortal_Insert()
        {
            using (IDbConnection cn = ConnectionFactory.GetDBConnection(OnPremise: true))
            {
                ExecuteInsert(cn);
            }
        }

        /// <summary>
        /// Insert a new NRSTATUS object in the database.
        /// </summary>
        private void ExecuteInsert(IDbConnection cn)
        {
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                cm.SetDBCommand(CommandType.StoredProcedure, "pbs_NRSTATUS_" + DTB + "_Insert");
                // LINE_NO is an output parameter. After execution it is read back into LineNo, so
                // a procedure returning 17 leaves LineNo as "17".
                cm.Parameters.AddWithValue("@LINE_NO", LineNo.ToInteger(), ParameterDirection.Output);
                AddInsertParameters(cm);
                cm.ExecuteNonQuery();
                this.LineNo = cm.GetReturnIdAsInteger("@LINE_NO").ToString();
            }
        }

        private void AddInsertParameters(IDbCommand cm)
        {
            cm.Parameters.AddWithValue("@NOTIFICATION_ID", ReadPropertyConvert<SmartInt32,int>(NotificationIdProperty));
            // An empty or unparseable user id is sent as Guid.Empty instead of failing the save.
            if (Guid.TryParse(ReadProperty(ReadByMuIdProperty), out Guid newGuid))
            {
                cm.Parameters.AddWithValue("@READ_BY_MU_ID", newGuid);
            }
            else
            {
                cm.Parameters.AddWithValue("@READ_BY_MU_ID", Guid.Empty);
            }
            cm.Parameters.AddWithValue("@DEVICE_NO", ReadProperty(DeviceNoProperty));
            // The read time is stamped with the current UTC time on every insert and on every
            // update.
            cm.Parameters.AddWithValue("@READ_DATE", DateTime.UtcNow);
        }
        /// <summary>
        /// Data Portal Update method used in Save scenario.
        /// </summary>
        protected override void DataPortal_Update()
        {
            using (IDbConnection cn = ConnectionFactory.GetDBConnection(OnPremise: true))
            {
                using (var cm = cn.CreateSQLCommand(CommandType.Text))
                {
                    cm.SetDBCommand(CommandType.StoredProcedure, "pbs_NRSTATUS_" + DTB + "_Update");
                    // Unlike ExecuteInsert, LINE_NO is an input here and identifies the row to
                    // update; the same value parameters are then added.
                    cm.Parameters.AddWithValue("@LINE_NO", LineNo.ToInteger());
                    AddInsertParameters(cm);
                    cm.ExecuteNonQuery();
                }
            }
        }

        private void DataPortal_Delete(Criteria criteria)
        {
            using (IDbConnection cn = ConnectionFactory.GetDBConnection(OnPremise: true))
            {
                using (var cm = cn.CreateSQLCommand(CommandType.Text))
                {
                    // The table suffix comes from criteria.DB rather than DTB, because this runs
                    // on an object created only for the delete.
                    cm.CommandText = "DELETE FROM pbs_CRM_NREADSTATUS_" + criteria.DB + " WHERE LINE_NO = " + criteria.LineNo + " ";
                    cm.ExecuteNonQuery();
                }
            }
        }
        #endregion // Data Access

        #region Criteria

        /// <summary>
        /// LineNo is held as Int32, so a value such as "007" comes back as "7". GetFilter builds
        /// the case-insensitive LineNo filter sent to RESTDataPortal.
        /// </summary>
        [Serializable]
        private class Criteria : CRB<Criteria>
        {
            public static readonly PropertyInfo<Int32> LineNoProperty = RegisterProperty<Int32>((Criteria c) => c.LineNo);
            public string LineNo
            {
                get { return ReadProperty(LineNoProperty).ToString(); }
                set { LoadProperty(LineNoProperty, value.ToInteger()); }
            }

            internal Dictionary<string, string> GetFilter()
            {
                return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { "LineNo", LineNo.ToString() } };
            }

            public override string ToString()
            {
                return LineNo.TrimEnd();
            }
        }

        #endregion Criteria
    }
}
