/*
 * Stores project records as CSLA editable business objects and lets callers create, fetch, copy,
 * save, delete or check the existence of a project by its code. Each static entry point asks
 * AppConfig.UseAPIDataPortal whether to go through the REST service, using APICommand and the
 * Criteria filter dictionary, or through the local CSLA DataPortal, whose DataPortal_* methods run
 * SQL directly. On the local path the private DTB value, the master entity code, is appended to
 * every table and stored procedure name, so it must be set before any fetch, insert or update
 * runs. Dates are kept as SmartDate and numbers as SmartFloat but exposed as strings; they are
 * stored as int and decimal columns. After a save, the PRJInfoList cache is invalidated unless
 * batch saving mode is on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Threading.Tasks;
using Csla;
using Csla.Data;
using static JALRATO.Ctx;
using JALRATO.Database;
using JALRATO.Helper;
using JALRATO.Helper.Exceptions;
using JALRATO.Helper.Extension;
using JALRATO.API;
using JALRATO.CORE.Annotation;
using JALRATO.Interfaces;
using JALRATO.SmartData;
using JALRATO.CORE;
using JALRATO.Services.UI;

namespace JALRATO.BO.RE
{
    /// <summary>
    /// Editable project entity; the attributes register a command description and a table name,
    /// while the SQL below builds its table names from DTB instead.
    /// </summary>
    [Serializable]
    [PhoebusCommand(Desc = "Project (RE)")]
    [DB(TableName = "pbs_RE_PROJECT_XXX")]
    public class PRJ : EBO<PRJ>, IDocLink
    {
        /// <summary>
        /// Command name sent with every RESTDataPortal create, fetch, save and delete call on the
        /// API path.
        /// </summary>
        public const string APICommand = "pbs_bo_re_prj";

        #region List DataModel
        #endregion

        #region Main Properties

        /// <summary>
        /// Master entity code used as the suffix of the table and stored procedure names. It is
        /// private and has no UI cell, and it is set by Create, DataPortal_Create, DataPortal_Fetch
        /// and CopyBOAsync.
        /// </summary>
        public static readonly PropertyInfo<string> DTBProperty = RegisterProperty<string>(c => c.DTB, string.Empty);
        private string DTB
        {
            get { return ReadProperty(DTBProperty); }
            set { LoadProperty(DTBProperty, value); }
        }

        /// <summary>
        /// Key of the record (DataObjectField marks it as primary key). The private setter uses
        /// LoadProperty, so the code is only assigned while creating, loading or copying, never
        /// through ordinary editing.
        /// </summary>
        public static readonly PropertyInfo<string> ProjectCodeProperty = RegisterProperty<string>(c => c.ProjectCode);
        [DataObjectField(true, false)]
        [CellInfo(GroupName = "General", Tips = "Project code is unique")]
        [Rule(Required = true)]
        public string ProjectCode
        {
            get { return GetProperty(ProjectCodeProperty); }
            private set { LoadProperty(ProjectCodeProperty, value); }
        }

        public static readonly PropertyInfo<string> NameProperty = RegisterProperty<string>(c => c.Name);
        [CellInfo(GroupName = "General", Tips = "Project name")]
        [Rule(Required = true)]
        public string Name
        {
            get { return GetProperty(NameProperty); }
            set { SetProperty(NameProperty, value); }
        }

        public static readonly PropertyInfo<string> Address1Property = RegisterProperty<string>(c => c.Address1);
        [CellInfo(GroupName = "Address", Tips = "Project Address")]
        public string Address1
        {
            get { return GetProperty(Address1Property); }
            set { SetProperty(Address1Property, value); }
        }

        public static readonly PropertyInfo<string> Address2Property = RegisterProperty<string>(c => c.Address2);
        [CellInfo(GroupName = "Address", Tips = "Project Address 2")]
        public string Address2
        {
            get { return GetProperty(Address2Property); }
            set { SetProperty(Address2Property, value); }
        }

        public static readonly PropertyInfo<string> DistrictProperty = RegisterProperty<string>(c => c.District);
        [CellInfo(GroupName = "Address")]
        public string District
        {
            get { return GetProperty(DistrictProperty); }
            set { SetProperty(DistrictProperty, value); }
        }

        public static readonly PropertyInfo<string> CityProperty = RegisterProperty<string>(c => c.City);
        [CellInfo(GroupName = "Address")]
        public string City
        {
            get { return GetProperty(CityProperty); }
            set { SetProperty(CityProperty, value); }
        }

        public static readonly PropertyInfo<string> GeoLocationProperty = RegisterProperty<string>(c => c.GeoLocation);
        [CellInfo(GroupName = "Address", Tips = "Coordinate for linking to online map")]
        public string GeoLocation
        {
            get { return GetProperty(GeoLocationProperty); }
            set { SetProperty(GeoLocationProperty, value); }
        }

        public static readonly PropertyInfo<string> ParentProjectProperty = RegisterProperty<string>(c => c.ParentProject);
        /// <summary>
        /// The first CellInfo argument names this same class, so the value is another project's
        /// code, forming the project hierarchy.
        /// </summary>
        [CellInfo("JALRATO.BO.RE.PRJ", GroupName = "Analysis", Tips = "Parent Project define the hierarchy of all project")]
        public string ParentProject
        {
            get { return GetProperty(ParentProjectProperty); }
            set { SetProperty(ParentProjectProperty, value); }
        }

        public static readonly PropertyInfo<string> ProjectTypeProperty = RegisterProperty<string>(c => c.ProjectType);
        [CellInfo(GroupName = "Analysis", Tips = "Project classification like : Resident/Office/ShopingCenter")]
        public string ProjectType
        {
            get { return GetProperty(ProjectTypeProperty); }
            set { SetProperty(ProjectTypeProperty, value); }
        }
        public static readonly PropertyInfo<string> PaymentTermProperty = RegisterProperty<string>(c => c.PaymentTerm);
        [CellInfo("JALRATO.BO.RE.PTD", GroupName = "Payment", Tips = "Payment profile for this project")]
        public string PaymentTerm
        {
            get { return GetProperty(PaymentTermProperty); }
            set { SetProperty(PaymentTermProperty, value); }
        }

        /// <summary>
        /// Hidden analysis code stored in column NC_RE1; NcRe2 to NcRe4 follow the same pattern
        /// with their own columns.
        /// </summary>
        public static readonly PropertyInfo<string> NcRe1Property = RegisterProperty<string>(c => c.NcRe1);
        [CellInfo(GroupName = "Analysis", Hidden = true)]
        public string NcRe1
        {
            get { return GetProperty(NcRe1Property); }
            set { SetProperty(NcRe1Property, value); }
        }
        public static readonly PropertyInfo<string> NcRe2Property = RegisterProperty<string>(c => c.NcRe2);
        [CellInfo(GroupName = "Analysis", Hidden = true)]
        public string NcRe2
        {
            get { return GetProperty(NcRe2Property); }
            set { SetProperty(NcRe2Property, value); }
        }
        public static readonly PropertyInfo<string> NcRe3Property = RegisterProperty<string>(c => c.NcRe3);
        [CellInfo(GroupName = "Analysis", Hidden = true)]
        public string NcRe3
        {
            get { return GetProperty(NcRe3Property); }
            set { SetProperty(NcRe3Property, value); }
        }
        public static readonly PropertyInfo<string> NcRe4Property = RegisterProperty<string>(c => c.NcRe4);
        [CellInfo(GroupName = "Analysis", Hidden = true)]
        public string NcRe4
        {
            get { return GetProperty(NcRe4Property); }
            set { SetProperty(NcRe4Property, value); }
        }
        /// <summary>
        /// Stored in the NC_RE5 column rather than a column of its own name, both when loading and
        /// when saving.
        /// </summary>
        public static readonly PropertyInfo<string> DataAccessGroupProperty = RegisterProperty<string>(c => c.DataAccessGroup);
        [CellInfo("DA")]
        public string DataAccessGroup
        {
            get { return GetProperty(DataAccessGroupProperty); }
            set { SetProperty(DataAccessGroupProperty, value); }
        }

        /// <summary>
        /// Saved to the EXT_DATE1 column as an int. The getter returns the SmartDate text, and the
        /// setter converts the given string into a SmartDate, so an empty string gives an empty
        /// date.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> ProjectionStartDateProperty = RegisterProperty<SmartDate>(c => c.ProjectionStartDate);
        [CellInfo("Calendar", GroupName = "Planning", Tips = "Used for revenue modelling, indicating the assuming revenue date")]
        public string ProjectionStartDate
        {
            get { return GetProperty(ProjectionStartDateProperty).Text; }
            set { SetPropertyConvert<SmartDate, string>(ProjectionStartDateProperty, value); }
        }

        /// <summary>
        /// Hidden extra dates two to five map one to one onto EXT_DATE2 to EXT_DATE5.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> ExtDate2Property = RegisterProperty<SmartDate>(c => c.ExtDate2);
        [CellInfo("Calendar", GroupName = "Extended Info", Hidden = true)]
        public string ExtDate2
        {
            get { return GetProperty(ExtDate2Property).Text; }
            set { SetPropertyConvert<SmartDate, string>(ExtDate2Property, value); }
        }

        public static readonly PropertyInfo<SmartDate> ExtDate3Property = RegisterProperty<SmartDate>(c => c.ExtDate3);
        [CellInfo("Calendar", GroupName = "Extended Info", Hidden = true)]
        public string ExtDate3
        {
            get { return GetProperty(ExtDate3Property).Text; }
            set { SetPropertyConvert<SmartDate, string>(ExtDate3Property, value); }
        }

        public static readonly PropertyInfo<SmartDate> ExtDate4Property = RegisterProperty<SmartDate>(c => c.ExtDate4);
        [CellInfo("Calendar", GroupName = "Extended Info", Hidden = true)]
        public string ExtDate4
        {
            get { return GetProperty(ExtDate4Property).Text; }
            set { SetPropertyConvert<SmartDate, string>(ExtDate4Property, value); }
        }

        public static readonly PropertyInfo<SmartDate> ExtDate5Property = RegisterProperty<SmartDate>(c => c.ExtDate5);
        [CellInfo("Calendar", GroupName = "Extended Info", Hidden = true)]
        public string ExtDate5
        {
            get { return GetProperty(ExtDate5Property).Text; }
            set { SetPropertyConvert<SmartDate, string>(ExtDate5Property, value); }
        }

        /// <summary>
        /// Hidden numeric slots backed by SmartFloat and exposed as strings in both directions;
        /// they are saved as decimals in VALUE_1 to VALUE_5.
        /// </summary>
        public static readonly PropertyInfo<SmartFloat> Value1Property = RegisterProperty<SmartFloat>(c => c.Value1);
        [CellInfo(GroupName = "Extended Info", Hidden = true)]
        public string Value1
        {
            get { return GetPropertyConvert<SmartFloat, string>(Value1Property); }
            set { SetPropertyConvert<SmartFloat, string>(Value1Property, value); }
        }

        public static readonly PropertyInfo<SmartFloat> Value2Property = RegisterProperty<SmartFloat>(c => c.Value2);
        [CellInfo(GroupName = "Extended Info", Hidden = true)]
        public string Value2
        {
            get { return GetPropertyConvert<SmartFloat, string>(Value2Property); }
            set { SetPropertyConvert<SmartFloat, string>(Value2Property, value); }
        }

        public static readonly PropertyInfo<SmartFloat> Value3Property = RegisterProperty<SmartFloat>(c => c.Value3);
        [CellInfo(GroupName = "Extended Info", Hidden = true)]
        public string Value3
        {
            get { return GetPropertyConvert<SmartFloat, string>(Value3Property); }
            set { SetPropertyConvert<SmartFloat, string>(Value3Property, value); }
        }

        public static readonly PropertyInfo<SmartFloat> Value4Property = RegisterProperty<SmartFloat>(c => c.Value4);
        [CellInfo(GroupName = "Extended Info", Hidden = true)]
        public string Value4
        {
            get { return GetPropertyConvert<SmartFloat, string>(Value4Property); }
            set { SetPropertyConvert<SmartFloat, string>(Value4Property, value); }
        }

        public static readonly PropertyInfo<SmartFloat> Value5Property = RegisterProperty<SmartFloat>(c => c.Value5);
        [CellInfo(GroupName = "Extended Info", Hidden = true)]
        public string Value5
        {
            get { return GetPropertyConvert<SmartFloat, string>(Value5Property); }
            set { SetPropertyConvert<SmartFloat, string>(Value5Property, value); }
        }

        /// <summary>
        /// Read-only to callers. The value written on save comes from the current user in
        /// AddInsertParameters, not from this property.
        /// </summary>
        public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);
        [CellInfo(Hidden = true)]
        public string UpdatedBy
        {
            get { return GetProperty(UpdatedByProperty); }
            private set { LoadProperty(UpdatedByProperty, value); }
        }

        /// <summary>
        /// Registered with an empty SmartDate as default. Like UpdatedBy, it is only loaded from
        /// the database, and saves write today's date instead.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, string.Empty, new SmartDate());
        [CellInfo(Hidden = true)]
        public string Updated
        {
            get { return GetProperty(UpdatedProperty).Text; }
            private set { LoadPropertyConvert<SmartDate, string>(UpdatedProperty, value); }
        }

        /// <summary>
        /// Trailing spaces are trimmed; a null ProjectCode would throw here.
        /// </summary>
        public override string ToString()
        {
            return this.ProjectCode.TrimEnd();
        }
        #endregion

        #region Common Tasks

        /// <summary>
        /// Carries the project code plus the DB entity code inherited from CRB; the same object
        /// drives both the REST filter and the local data portal methods.
        /// </summary>
        [Serializable]
        private class Criteria : CRB<Criteria>
        {
            public static readonly PropertyInfo<string> ProjectCodeProperty = RegisterProperty<string>(c => c.ProjectCode);
            public string ProjectCode
            {
                get { return ReadProperty(ProjectCodeProperty); }
                set { LoadProperty(ProjectCodeProperty, value); }
            }
            /// <summary>
            /// Builds the key filter for REST calls; the case-insensitive comparer lets the
            /// service's field names match regardless of case.
            /// </summary>
            internal Dictionary<string, string> GetFilter()
            {
                Dictionary<string, string> lFilter = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                lFilter.Add("ProjectCode", ProjectCode);
                return lFilter;
            }
            public override string ToString()
            {
                return this.ProjectCode.TrimEnd();
            }
        }

        /// <summary>
        /// Reference has the form "&lt;doc type&gt;#&lt;project code&gt;", with the type taken from
        /// GetDocType below.
        /// </summary>
        string IDocLink.GetDocLinkRef() { return $"{((IDocLink)this).GetDocType()}#{ProjectCode}"; }
        string IDocLink.GetDocType() { return this.GetType().ToEditableClassName().Leaf(); }

        private void AddSharedCommonRules()
        {
        }

        /// <summary>
        /// Turns schema metadata into CSLA rules. For every field in ClassSchema&lt;PRJ&gt; it adds
        /// a Required rule if the field is required and a RegExMatch rule if it has a pattern.
        /// </summary>
        protected override void AddBusinessRules()
        {
            base.AddBusinessRules();
            // Each field is resolved by name to its registered PropertyInfo, so a schema field
            // without a matching registered property would fail here.
            foreach (Field field in ClassSchema<PRJ>._fieldList.Values)
            {
                if (field.Required)
                    BusinessRules.AddRule(new Csla.Rules.CommonRules.Required(FieldManager.GetRegisteredProperty(field.PropertyName)));
                if (!string.IsNullOrEmpty(field.RegexPattern))
                    BusinessRules.AddRule(new Csla.Rules.CommonRules.RegExMatch(FieldManager.GetRegisteredProperty(field.PropertyName), field.RegexPattern));
            }
            AddSharedCommonRules();
        }

        /// <summary>
        /// Used by the static factories to fill Criteria.DB before any portal call.
        /// </summary>
        private static string GetDTB()
        {
            return EntityInfo.GetMasterEntityCode(typeof(PRJ));
        }

        /// <summary>
        /// Parameterless create, run locally. DataPortal.Create&lt;PRJ&gt;() in the API helpers
        /// lands here, which is how objects built from REST data still get DTB.
        /// </summary>
        [RunLocal]
        [Create]
        private void Create()
        {
            DTB = EntityInfo.GetMasterEntityCode(typeof(PRJ));
        }

        /// <summary>
        /// On the API path the server decides whether the code is free. On the local path
        /// ExistsAsync is checked first, and BusinessRuleStop is called with an already-exists
        /// message before DataPortal_Create fills the blank object.
        /// </summary>
        public static async Task<PRJ> NewPRJAsync(string pProjectCode)
        {
            if (AppConfig.UseAPIDataPortal(typeof(PRJ)))
                return await APIDataPortalCreateAsync(new Criteria { DB = GetDTB(), ProjectCode = pProjectCode });
            else
            {
                if (await ExistsAsync(pProjectCode)) ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(typeof(PRJ).ToString(), pProjectCode));
                return await DataPortal.CreateAsync<PRJ>(new Criteria { DB = GetDTB(), ProjectCode = pProjectCode });
            }
        }

        /// <summary>
        /// Local fetch returns an object even when no row matches, with only DTB set by the fetch.
        /// The API fetch returns null when the service sends no data.
        /// </summary>
        public static async Task<PRJ> GetPRJAsync(string pProjectCode)
        {
            if (AppConfig.UseAPIDataPortal(typeof(PRJ)))
                return await APIDataPortalFetchAsync(new Criteria { DB = GetDTB(), ProjectCode = pProjectCode });
            else
                return await DataPortal.FetchAsync<PRJ>(new Criteria { DB = GetDTB(), ProjectCode = pProjectCode });
        }

        /// <summary>
        /// Local path returns the code it was given. The API path returns the filter rendered as a
        /// parameter string, or an empty string when the service returns nothing.
        /// </summary>
        public static async Task<string> DeletePRJAsync(string pProjectCode)
        {
            if (AppConfig.UseAPIDataPortal(typeof(PRJ)))
                return await APIDataPortalDeleteAsync(new Criteria { DB = GetDTB(), ProjectCode = pProjectCode });
            else
            {
                await DataPortal.DeleteAsync<PRJ>(new Criteria { DB = GetDTB(), ProjectCode = pProjectCode });
                return pProjectCode;
            }
        }

        /// <summary>
        /// Null or empty codes short-circuit to false without touching the database.
        /// </summary>
        public static async Task<bool> ExistsAsync(string pProjectCode)
        {
            if (string.IsNullOrEmpty(pProjectCode)) return false;
            // The code is embedded as a literal with each single quote doubled, so O'Hara becomes
            // 'O''Hara'. The same SQL text is sent to either the REST scalar endpoint or the local
            // SQL commander.
            string lSQL = "SELECT COUNT(*) FROM " + "pbs_RE_PROJECT_" + EntityInfo.GetMasterEntityCode(typeof(PRJ)) + " WHERE PROJECT_CODE = '" + pProjectCode.Replace("'", "''") + "'";
            if (AppConfig.UseAPIDataPortal(typeof(PRJ)))
                return await RESTDataPortal.GetScalarIntegerAsync(lSQL) > 0;
            else
                return await SQLCommander.GetScalarIntegerAsync(lSQL) > 0;
        }

        /// <summary>
        /// Checks run in a fixed order: the dirty check, then the savable check, then a duplicate
        /// check only for new objects, and only after those ApplyEdit and the save.
        /// </summary>
        public async Task<IEditable> SaveBOAsync()
        {
            if (!IsDirty) ExceptionThower.WarningAndStop(ResStrConst.NotDirty(this));
            if (!IsSavable) ExceptionThower.WarningAndStop(ResStrConst.NotSavable(this));
            if (this.IsNew)
            {
                if (await ExistsAsync(this.ProjectCode)) ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(this));
            }
            // CSLA refuses to save an object that still has an open edit level, so pending edits
            // are committed first.
            ApplyEdit();
            PRJ lResult;
            if (AppConfig.UseAPIDataPortal(typeof(PRJ)))
                lResult = await APIDataPortalPostAsync(this);
            else
                lResult = await base.SaveAsync();
            // The cached project list would otherwise keep showing the old values. Batch saving
            // mode skips this step, once per object.
            if (!Ctx.IsBatchSavingMode) PRJInfoList.InvalidateCache();
            return lResult;
        }

        /// <summary>
        /// Returns an unsaved copy under the new code; the caller must still call SaveBOAsync to
        /// persist it.
        /// </summary>
        public async Task<PRJ> CopyBOAsync(string pProjectCode)
        {
            if (await ExistsAsync(pProjectCode)) ExceptionThower.BusinessRuleStop(string.Format(Voca.Translate("CreateAlreadyExists"), this.GetType().PhoebusCommandDesc()));
            // The copy keeps every field of this object. DTB is then reset to the current master
            // entity code, and MarkNew makes the next save an insert rather than an update.
            PRJ lClone = this.Clone();
            lClone.DTB = EntityInfo.GetMasterEntityCode(typeof(PRJ));
            lClone.ProjectCode = pProjectCode;
            lClone.MarkNew();
            // Rules are rechecked because the key changed after cloning, and ApplyEdit leaves the
            // copy with no open edit level, ready to save.
            lClone.BusinessRules.CheckRules();
            lClone.ApplyEdit();
            return lClone;
        }
        #endregion

        #region API Data Acccess

        /// <summary>
        /// Starts from a local blank object, so DTB is set, and replaces it with the server's data
        /// when some is returned. MarkNew is called in both cases so the next save is treated as an
        /// insert.
        /// </summary>
        private static async Task<PRJ> APIDataPortalCreateAsync(Criteria criteria)
        {
            PRJ ret = DataPortal.Create<PRJ>();
            APIBOReader lAPIObject = await RESTDataPortal.CreateAsync(APICommand, criteria.GetFilter());
            if (lAPIObject != null && lAPIObject.Data != null)
                ret = Fetch(lAPIObject.Data);
            ret.MarkNew();
            return ret;
        }

        /// <summary>
        /// MarkOld flags the loaded object as existing and clean, so a later save sends an update.
        /// </summary>
        private static async Task<PRJ> APIDataPortalFetchAsync(Criteria criteria)
        {
            APIBOReader lAPIObject = await RESTDataPortal.FetchAsync<APIBOReader>(APICommand, criteria.GetFilter());
            if (lAPIObject != null && lAPIObject.Data != null)
            {
                var cm = Fetch(lAPIObject.Data);
                cm.MarkOld();
                return cm;
            }
            return null;
        }

        /// <summary>
        /// The third Map argument suppresses mapping errors, so dictionary keys with no matching
        /// property, or values that fail to convert, are skipped instead of throwing.
        /// </summary>
        private static PRJ Fetch(Dictionary<string, object> pDic)
        {
            PRJ cm = DataPortal.Create<PRJ>();
            Csla.Data.DataMapper.Map(pDic, cm, true);
            return cm;
        }

        /// <summary>
        /// When the service returns data, the saved object is rebuilt from it and its message is
        /// shown. Otherwise the object that was posted is returned as is.
        /// </summary>
        private static async Task<PRJ> APIDataPortalPostAsync(Csla.Core.BusinessBase pBO)
        {
            APIBOReader lAPIObject = await RESTDataPortal.SaveAsync(APICommand, pBO);
            if (lAPIObject != null && lAPIObject.Data != null)
            {
                var cm = Fetch(lAPIObject.Data);
                cm.MarkOld();
                AlertService.Alert(lAPIObject.Message);
                return cm;
            }
            return pBO as PRJ;
        }

        /// <summary>
        /// Shows the service message and returns the key filter as a parameter string, or an empty
        /// string if the service returned no reply.
        /// </summary>
        private static async Task<string> APIDataPortalDeleteAsync(Criteria criteria)
        {
            APIDataReader lR = await RESTDataPortal.DeleteAsync(APICommand, criteria.GetFilter());
            if (lR != null)
            {
                AlertService.Alert(lR.Message);
                return criteria.GetFilter().ToParametersString();
            }
            return string.Empty;
        }

        #endregion

        #region DataEntry Access

        /// <summary>
        /// Runs locally, so no database call is made. BypassPropertyChecks lets every setter assign
        /// its blank value without firing rules or change tracking.
        /// </summary>
        [RunLocal]
        [Create]
        private void DataPortal_Create(Criteria criteria)
        {
            using (BypassPropertyChecks)
            {
                DTB = criteria.DB;
                ProjectCode = criteria.ProjectCode;
                Name = string.Empty;
                Address1 = string.Empty;
                Address2 = string.Empty;
                District = string.Empty;
                City = string.Empty;
                GeoLocation = string.Empty;
                ParentProject = string.Empty;
                ProjectType = string.Empty;
                PaymentTerm = string.Empty;
                NcRe1 = string.Empty;
                NcRe2 = string.Empty;
                NcRe3 = string.Empty;
                NcRe4 = string.Empty;
                DataAccessGroup = string.Empty;
                ProjectionStartDate = string.Empty;
                ExtDate2 = string.Empty;
                ExtDate3 = string.Empty;
                ExtDate4 = string.Empty;
                ExtDate5 = string.Empty;
                Value1 = string.Empty;
                Value2 = string.Empty;
                Value3 = string.Empty;
                Value4 = string.Empty;
                Value5 = string.Empty;
                UpdatedBy = string.Empty;
                Updated = string.Empty;
            }
            // Rules run once after all fields are blank, so required fields such as Name start out
            // broken until the user fills them.
            BusinessRules.CheckRules();
        }

        /// <summary>
        /// DTB must be set before ExecuteFetch, because it becomes part of the table name in the
        /// query.
        /// </summary>
        private void DataPortal_Fetch(Criteria criteria)
        {
            DTB = criteria.DB;
            using (IDbConnection cn = ConnectionFactory.GetDBConnection(true))
            {
                this.ExecuteFetch(cn, criteria);
            }
        }

        private void ExecuteFetch(IDbConnection cn, Criteria criteria)
        {
            using (IDbCommand cm = cn.CreateSQLCommand(CommandType.Text))
            {
                // Only the table suffix is concatenated; the project code goes in as a parameter,
                // with null sent as an empty string.
                cm.SetDBCommand(CommandType.Text, "SELECT * FROM " + "pbs_RE_PROJECT_" + DTB + " WHERE PROJECT_CODE = @PROJECT_CODE");
                cm.Parameters.AddWithValue("@PROJECT_CODE", criteria.ProjectCode ?? string.Empty);
                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    FetchObject(dr);
                }
            }
        }

        /// <summary>
        /// Reads at most one row. If the code is not found, nothing is loaded and the object keeps
        /// its defaults without any error.
        /// </summary>
        private void FetchObject(SafeDataReader dr)
        {
            if (dr.Read())
            {
                using (BypassPropertyChecks)
                {
                    // Values are loaded directly to skip rules and dirty tracking. Strings lose
                    // trailing spaces, int columns become SmartDate and decimal columns become
                    // SmartFloat.
                    this.LoadProperty(ProjectCodeProperty, dr.GetString("PROJECT_CODE").TrimEnd());
                    this.LoadProperty(NameProperty, dr.GetString("NAME").TrimEnd());
                    this.LoadProperty(Address1Property, dr.GetString("ADDRESS1").TrimEnd());
                    this.LoadProperty(Address2Property, dr.GetString("ADDRESS2").TrimEnd());
                    this.LoadProperty(DistrictProperty, dr.GetString("DISTRICT").TrimEnd());
                    this.LoadProperty(CityProperty, dr.GetString("CITY").TrimEnd());
                    this.LoadProperty(GeoLocationProperty, dr.GetString("GEO_LOCATION").TrimEnd());
                    this.LoadProperty(ParentProjectProperty, dr.GetString("PARENT_PROJECT").TrimEnd());
                    this.LoadProperty(ProjectTypeProperty, dr.GetString("PROJECT_TYPE").TrimEnd());
                    this.LoadProperty(PaymentTermProperty, dr.GetString("PAYMENT_TERM").TrimEnd());
                    this.LoadProperty(NcRe1Property, dr.GetString("NC_RE1").TrimEnd());
                    this.LoadProperty(NcRe2Property, dr.GetString("NC_RE2").TrimEnd());
                    this.LoadProperty(NcRe3Property, dr.GetString("NC_RE3").TrimEnd());
                    this.LoadProperty(NcRe4Property, dr.GetString("NC_RE4").TrimEnd());
                    this.LoadProperty(DataAccessGroupProperty, dr.GetString("NC_RE5").TrimEnd());
                    this.LoadPropertyConvert<SmartDate, int>(ProjectionStartDateProperty, dr.GetInt32("EXT_DATE1"));
                    this.LoadPropertyConvert<SmartDate, int>(ExtDate2Property, dr.GetInt32("EXT_DATE2"));
                    this.LoadPropertyConvert<SmartDate, int>(ExtDate3Property, dr.GetInt32("EXT_DATE3"));
                    this.LoadPropertyConvert<SmartDate, int>(ExtDate4Property, dr.GetInt32("EXT_DATE4"));
                    this.LoadPropertyConvert<SmartDate, int>(ExtDate5Property, dr.GetInt32("EXT_DATE5"));
                    this.LoadPropertyConvert<SmartFloat, decimal>(Value1Property, dr.GetDecimal("VALUE_1"));
                    this.LoadPropertyConvert<SmartFloat, decimal>(Value2Property, dr.GetDecimal("VALUE_2"));
                    this.LoadPropertyConvert<SmartFloat, decimal>(Value3Property, dr.GetDecimal("VALUE_3"));
                    this.LoadPropertyConvert<SmartFloat, decimal>(Value4Property, dr.GetDecimal("VALUE_4"));
                    this.LoadPropertyConvert<SmartFloat, decimal>(Value5Property, dr.GetDecimal("VALUE_5"));
                    this.LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
                    this.LoadPropertyConvert<SmartDate, int>(UpdatedProperty, dr.GetInt32("UPDATED"));
                }
            }
        }

        #endregion

        #region Persistence Access
        /// <summary>
        /// Inserts and updates both call the same InsertUpdate stored procedure with the same
        /// parameters.
        /// </summary>
        protected override void DataPortal_Insert()
        {
            using (IDbConnection cn = ConnectionFactory.GetDBConnection(true))
            {
                ExecuteInsert(cn);
            }
        }

        private void ExecuteInsert(IDbConnection cn)
        {
            using (IDbCommand cm = cn.CreateSQLCommand(CommandType.Text))
            {
                    cm.SetDBCommand(CommandType.StoredProcedure, "pbs_RE_PRJ_" + DTB + "_InsertUpdate");
                    AddInsertParameters(cm);
                cm.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Parameters mirror the columns read in FetchObject, including NC_RE5 for DataAccessGroup
        /// and EXT_DATE1 for ProjectionStartDate, with dates converted to int and values to
        /// decimal.
        /// </summary>
        private void AddInsertParameters(IDbCommand cm)
        {
            cm.Parameters.AddWithValue("@PROJECT_CODE", this.ReadProperty(ProjectCodeProperty));
            cm.Parameters.AddWithValue("@NAME", this.ReadProperty(NameProperty));
            cm.Parameters.AddWithValue("@ADDRESS1", this.ReadProperty(Address1Property));
            cm.Parameters.AddWithValue("@ADDRESS2", this.ReadProperty(Address2Property));
            cm.Parameters.AddWithValue("@DISTRICT", this.ReadProperty(DistrictProperty));
            cm.Parameters.AddWithValue("@CITY", this.ReadProperty(CityProperty));
            cm.Parameters.AddWithValue("@GEO_LOCATION", this.ReadProperty(GeoLocationProperty));
            cm.Parameters.AddWithValue("@PARENT_PROJECT", this.ReadProperty(ParentProjectProperty));
            cm.Parameters.AddWithValue("@PROJECT_TYPE", this.ReadProperty(ProjectTypeProperty));
            cm.Parameters.AddWithValue("@PAYMENT_TERM", this.ReadProperty(PaymentTermProperty));
            cm.Parameters.AddWithValue("@NC_RE1", this.ReadProperty(NcRe1Property));
            cm.Parameters.AddWithValue("@NC_RE2", this.ReadProperty(NcRe2Property));
            cm.Parameters.AddWithValue("@NC_RE3", this.ReadProperty(NcRe3Property));
            cm.Parameters.AddWithValue("@NC_RE4", this.ReadProperty(NcRe4Property));
            cm.Parameters.AddWithValue("@NC_RE5", this.ReadProperty(DataAccessGroupProperty));
            cm.Parameters.AddWithValue("@EXT_DATE1", this.ReadPropertyConvert<SmartDate, int>(ProjectionStartDateProperty));
            cm.Parameters.AddWithValue("@EXT_DATE2", this.ReadPropertyConvert<SmartDate, int>(ExtDate2Property));
            cm.Parameters.AddWithValue("@EXT_DATE3", this.ReadPropertyConvert<SmartDate, int>(ExtDate3Property));
            cm.Parameters.AddWithValue("@EXT_DATE4", this.ReadPropertyConvert<SmartDate, int>(ExtDate4Property));
            cm.Parameters.AddWithValue("@EXT_DATE5", this.ReadPropertyConvert<SmartDate, int>(ExtDate5Property));
            cm.Parameters.AddWithValue("@VALUE_1", this.ReadPropertyConvert<SmartFloat, decimal>(Value1Property));
            cm.Parameters.AddWithValue("@VALUE_2", this.ReadPropertyConvert<SmartFloat, decimal>(Value2Property));
            cm.Parameters.AddWithValue("@VALUE_3", this.ReadPropertyConvert<SmartFloat, decimal>(Value3Property));
            cm.Parameters.AddWithValue("@VALUE_4", this.ReadPropertyConvert<SmartFloat, decimal>(Value4Property));
            cm.Parameters.AddWithValue("@VALUE_5", this.ReadPropertyConvert<SmartFloat, decimal>(Value5Property));
            // The audit columns come from the current user and today's date, converted with
            // ToSunDate, rather than from UpdatedBy and Updated.
            cm.Parameters.AddWithValue("@UPDATED_BY", Ctx.UserInfo.CurrentUserCode);
            cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
        }

        /// <summary>
        /// Same stored procedure and parameters as ExecuteInsert, written out inline.
        /// </summary>
        protected override void DataPortal_Update()
        {
            using (IDbConnection cn = ConnectionFactory.GetDBConnection(true))
            {
                using (IDbCommand cm = cn.CreateSQLCommand(CommandType.Text))
                {
                        cm.SetDBCommand(CommandType.StoredProcedure, "pbs_RE_PRJ_" + DTB + "_InsertUpdate");
                        AddInsertParameters(cm);
                    cm.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Works from the criteria alone with no loaded instance, so the table suffix comes from
        /// criteria.DB rather than DTB.
        /// </summary>
        private void DataPortal_Delete(Criteria criteria)
        {
            using (IDbConnection cn = ConnectionFactory.GetDBConnection(true))
            {
                using (IDbCommand cm = cn.CreateSQLCommand(CommandType.Text))
                {
                    cm.CommandText = "DELETE FROM " + "pbs_RE_PROJECT_" + criteria.DB + " WHERE PROJECT_CODE = @PROJECT_CODE";
                    cm.Parameters.AddWithValue("@PROJECT_CODE", criteria.ProjectCode ?? string.Empty);
                    cm.ExecuteNonQuery();
                }
            }
        }

        #endregion

    }
}
