/*
 * Holds one editable floor record keyed by FloorCode and persists it either through ADO.NET
 * against a table named "pbs_RE_FLOOR_" plus the master entity code, or through a REST API
 * whenever AppConfig.UseAPIDataPortal returns true for this type. The static factory methods build
 * a private Criteria that carries that entity code and the floor code. They then branch to the API
 * helpers or to the CSLA DataPortal, whose DataPortal_* handlers run the SQL. The entity code is
 * kept in the private DTB property and picks table and procedure names, so it must be set before
 * any fetch or insert. SaveBOAsync is the save path: it checks state and duplicates, posts, then
 * clears the FLRInfoList cache.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Data;

using Csla;
using Csla.Data;

using JALRATO.CORE;
using JALRATO.CORE.Annotation;
using JALRATO.Helper;
using JALRATO.Helper.Exceptions;
using JALRATO.Interfaces;
using JALRATO.SmartData;

using static JALRATO.Ctx;
using JALRATO.Database;
using JALRATO.API;
using JALRATO.Helper.Extension;
using System.Threading.Tasks;
using JALRATO.Services.UI;

namespace JALRATO.BO.RE
{
    /// <summary>
    /// The DB attribute names a table, while the SQL in this class builds its table and procedure
    /// names at run time from the master entity code.
    /// </summary>
    [PhoebusCommand(Desc = "Floors"), Serializable()]
    [DB(TableName = "pbs_RE_FLOOR_XXX")]
    public class FLR : EBO<FLR>, IDocLink
    {
        #region Business Properties And Methods

        //non-editable properties
        /// <summary>
        /// The application call to this BO via Restful API
        /// </summary>
        public const string APICommand = "pbs_bo_re_flr";
        /// <summary>
        /// Holds the master entity code that is appended to table and stored procedure names. It is
        /// written with LoadProperty, so setting it neither marks the object dirty nor runs rules.
        /// </summary>
        public static readonly PropertyInfo<string> DTBProperty = RegisterProperty<string>(c => c.DTB, string.Empty);
        string DTB { get { return ReadProperty(DTBProperty); } set { LoadProperty(DTBProperty, value); } }

        /// <summary>
        /// Key field, flagged as primary key and not identity. The private setter uses
        /// LoadProperty, so the key can only be set by create, fetch, copy or API mapping, and
        /// never through ordinary edits.
        /// </summary>
        [DataObjectField(true, false)]
        [Helper.Rule(Required = true)]
        [CellInfo("JALRATO.BO.RE.FLR", CellDataType.Text, "", CtrlType.None, GroupName = "General")]
        public string FloorCode
        {
            get { return GetProperty(FloorCodeProperty); }
            private set { LoadProperty(FloorCodeProperty, value); }
        }

        public static readonly PropertyInfo<string> FloorCodeProperty = RegisterProperty<string>(c => c.FloorCode);

        #region Properties
        //editable properties

        [CellInfo(GroupName = "General")]
        [Rule(Required = true)]
        public string Description
        {
            get { return GetProperty(DescriptionProperty); }
            set { SetProperty(DescriptionProperty, value); }
        }
        public static readonly PropertyInfo<string> DescriptionProperty = RegisterProperty<string>(c => c.Description);

        [CellInfo(GroupName = "General", Tips = "Shopping mall/ Resident / Office ")]
        public string FloorType
        {
            get { return GetProperty(FloorTypeProperty); }
            set { SetProperty(FloorTypeProperty, value); }
        }
        public static readonly PropertyInfo<string> FloorTypeProperty = RegisterProperty<string>(c => c.FloorType);

        [CellInfo("JALRATO.BO.RE.BLK", CellDataType.Text, "", CtrlType.None, GroupName = "General", Tips = "the project, which this Floor belongs to")]
        public string BlockCode
        {
            get { return GetProperty(BlockCodeProperty); }
            set { SetProperty(BlockCodeProperty, value); }
        }
        public static readonly PropertyInfo<string> BlockCodeProperty = RegisterProperty<string>(c => c.BlockCode);

        [CellInfo(GroupName = "Details", Tips = "Ex : south/north/west/east")]
        public string Location
        {
            get { return GetProperty(LocationProperty); }
            set { SetProperty(LocationProperty, value); }
        }
        public static readonly PropertyInfo<string> LocationProperty = RegisterProperty<string>(c => c.Location);

        [CellInfo(GroupName = "Address", Tips = "For linking to geo-map system")]
        public string GeoLocation
        {
            get { return GetProperty(GeoLocationProperty); }
            set { SetProperty(GeoLocationProperty, value); }
        }
        public static readonly PropertyInfo<string> GeoLocationProperty = RegisterProperty<string>(c => c.GeoLocation);

        [CellInfo(GroupName = "Address")]
        public string Address1
        {
            get { return GetProperty(Address1Property); }
            set { SetProperty(Address1Property, value); }
        }
        public static readonly PropertyInfo<string> Address1Property = RegisterProperty<string>(c => c.Address1);

        [CellInfo(GroupName = "Address")]
        public string Address2
        {
            get { return GetProperty(Address2Property); }
            set { SetProperty(Address2Property, value); }
        }
        public static readonly PropertyInfo<string> Address2Property = RegisterProperty<string>(c => c.Address2);

        [CellInfo("JALRATO.BO.RE.PTD", CellDataType.Text, "", CtrlType.None, GroupName = "Payment", Tips = "If not define, the parent project's payment term will be used")]
        public string PaymentTerm
        {
            get { return GetProperty(PaymentTermProperty); }
            set { SetProperty(PaymentTermProperty, value); }
        }
        public static readonly PropertyInfo<string> PaymentTermProperty = RegisterProperty<string>(c => c.PaymentTerm);

        /// <summary>
        /// Exposed as text but stored as a SmartDate. SetPropertyConvert turns the string into a
        /// SmartDate, so an empty string gives an empty date. It is persisted as an integer in
        /// column EXT_DATE1, not in a column named after the property.
        /// </summary>
        [CellInfo("Calendar", CellDataType.Text, "", CtrlType.None, GroupName = "Planning", Tips = "Used for revenue modelling, indicating the assuming revenue date")]
        public string ProjectionStartDate
        {
            get { return GetProperty(ProjectionStartDateProperty).Text; }
            set { SetPropertyConvert(ProjectionStartDateProperty, value); }
        }
        public static readonly PropertyInfo<SmartDate> ProjectionStartDateProperty = RegisterProperty<SmartDate>(c => c.ProjectionStartDate);

        /// <summary>
        /// ExtDate2 to ExtDate5 follow the same text-over-SmartDate pattern and map to EXT_DATE2 to
        /// EXT_DATE5 as integers.
        /// </summary>
        [CellInfo("Calendar", CellDataType.Text, "", CtrlType.None, GroupName = "Extended Info", Hidden = true)]
        public string ExtDate2
        {
            get { return GetProperty(ExtDate2Property).Text; }
            set { SetPropertyConvert(ExtDate2Property, value); }
        }
        public static readonly PropertyInfo<SmartDate> ExtDate2Property = RegisterProperty<SmartDate>(c => c.ExtDate2);

        [CellInfo("Calendar", CellDataType.Text, "", CtrlType.None, GroupName = "Extended Info", Hidden = true)]
        public string ExtDate3
        {
            get { return GetProperty(ExtDate3Property).Text; }
            set { SetPropertyConvert(ExtDate3Property, value); }
        }
        public static readonly PropertyInfo<SmartDate> ExtDate3Property = RegisterProperty<SmartDate>(c => c.ExtDate3);

        [CellInfo("Calendar", CellDataType.Text, "", CtrlType.None, GroupName = "Extended Info", Hidden = true)]
        public string ExtDate4
        {
            get { return GetProperty(ExtDate4Property).Text; }
            set { SetPropertyConvert(ExtDate4Property, value); }
        }
        public static readonly PropertyInfo<SmartDate> ExtDate4Property = RegisterProperty<SmartDate>(c => c.ExtDate4);

        [CellInfo("Calendar", CellDataType.Text, "", CtrlType.None, GroupName = "Extended Info", Hidden = true)]
        public string ExtDate5
        {
            get { return GetProperty(ExtDate5Property).Text; }
            set { SetPropertyConvert(ExtDate5Property, value); }
        }
        public static readonly PropertyInfo<SmartDate> ExtDate5Property = RegisterProperty<SmartDate>(c => c.ExtDate5);

        // For the extended fields, it must be Text. others it will cause exception.
        [CellInfo(GroupName = "Extended Info", Hidden = true)]
        public string Value1
        {
            get { return GetProperty(Value1Property).Text; }
            set { SetPropertyConvert(Value1Property, value); }
        }
        /// <summary>
        /// Value1 to Value5 are stored as SmartFloat and are read from and written to the VALUE_n
        /// columns as decimals through the convert helpers.
        /// </summary>
        public static readonly PropertyInfo<SmartFloat> Value1Property = RegisterProperty<SmartFloat>(c => c.Value1);

        [CellInfo(GroupName = "Extended Info", Hidden = true)]
        public string Value2
        {
            get { return GetProperty(Value2Property).Text; }
            set { SetPropertyConvert(Value2Property, value); }
        }
        public static readonly PropertyInfo<SmartFloat> Value2Property = RegisterProperty<SmartFloat>(c => c.Value2);

        [CellInfo(GroupName = "Extended Info", Hidden = true)]
        public string Value3
        {
            get { return GetProperty(Value3Property).Text; }
            set { SetPropertyConvert(Value3Property, value); }
        }
        public static readonly PropertyInfo<SmartFloat> Value3Property = RegisterProperty<SmartFloat>(c => c.Value3);

        [CellInfo(GroupName = "Extended Info", Hidden = true)]
        public string Value4
        {
            get { return GetProperty(Value4Property).Text; }
            set { SetPropertyConvert(Value4Property, value); }
        }
        public static readonly PropertyInfo<SmartFloat> Value4Property = RegisterProperty<SmartFloat>(c => c.Value4);

        [CellInfo(GroupName = "Extended Info", Hidden = true)]
        public string Value5
        {
            get { return GetProperty(Value5Property).Text; }
            set { SetPropertyConvert(Value5Property, value); }
        }
        public static readonly PropertyInfo<SmartFloat> Value5Property = RegisterProperty<SmartFloat>(c => c.Value5);

        /// <summary>
        /// Loaded only from the database. Inserts and updates send the current user code instead of
        /// this value.
        /// </summary>
        [CellInfo(Hidden = true)]
        public string UpdatedBy
        {
            get { return GetProperty(UpdatedByProperty); }
            private set { LoadProperty(UpdatedByProperty, value); }
        }
        public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);

        /// <summary>
        /// Private setter that goes through LoadPropertyConvert, so assigning it never marks the
        /// object dirty. On save the stored value is replaced with today's date.
        /// </summary>
        [CellInfo(Hidden = true)]
        public string Updated
        {
            get { return GetProperty(UpdatedProperty).Text; }
            private set { LoadPropertyConvert(UpdatedProperty, value); }
        }
        /// <summary>
        /// Registered with an empty friendly name and a new SmartDate as its default value.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, string.Empty, new SmartDate());

        #endregion

        #region Methods

        /// <summary>
        /// Trailing spaces are trimmed so that the display text matches the bare floor code.
        /// </summary>
        public override string ToString()
        {
            return this.FloorCode.TrimEnd();
        }

        #endregion

        #endregion

        #region IDocLink

        /// <summary>
        /// Builds "&lt;doc type&gt;#&lt;floor code&gt;". For example, if GetDocType returns "X" and
        /// FloorCode is "F01", the result is "X#F01".
        /// </summary>
        string IDocLink.GetDocLinkRef()
        {
            return string.Format("{0}#{1}", ((IDocLink)this).GetDocType(), this.FloorCode);
        }

        string IDocLink.GetDocType()
        {
            // The doc type comes from the runtime type through ToEditableClassName and then Leaf,
            // so it does not depend on any instance data.
            return this.GetType().ToEditableClassName().Leaf();
        }

        #endregion

        #region Private Delegates

        /// <summary>
        /// Called last from AddBusinessRules. Any rule added here is registered after the rules
        /// derived from the schema.
        /// </summary>
        private void AddSharedCommonRules()
        {

        }
        #endregion

        #region Validation Rules
        /// <summary>
        /// Turns the schema's field list into CSLA rules. A field gets a Required rule when it is
        /// flagged Required, and a RegExMatch rule when it has a non-empty pattern. Each
        /// Field.PropertyName must match a registered property name, because GetRegisteredProperty
        /// looks the property up by that name.
        /// </summary>
        protected override void AddBusinessRules()
        {
            base.AddBusinessRules();
            foreach (Field f in ClassSchema<FLR>._fieldList.Values)
            {
                if (f.Required)
                {
                    this.BusinessRules.AddRule(new Csla.Rules.CommonRules.Required(this.FieldManager.GetRegisteredProperty(f.PropertyName)));
                }

                if (!string.IsNullOrEmpty(f.RegexPattern))
                {
                    this.BusinessRules.AddRule(new Csla.Rules.CommonRules.RegExMatch(this.FieldManager.GetRegisteredProperty(f.PropertyName), f.RegexPattern));
                }
            }
            AddSharedCommonRules();
        }

        #endregion

        #region Constructor
        /// <summary>
        /// Returns the table code of this BO defined in the framework. If undefined, blank will be return;
        /// </summary>
        /// <returns></returns>
        static string GetDTB()
        {
            // Supplies Criteria.DB in every factory method, so the server-side handlers know which
            // table and procedure to use without an instance.
            return EntityInfo.GetMasterEntityCode(typeof(FLR));
        }
        #endregion

        #region Factory Methods

        #region New BO
        /// <summary>
        /// Parameterless create handler, reached through DataPortal.Create&lt;FLR&gt;() in the API
        /// helpers and in Fetch. It only sets DTB, and the API-mapped objects rely on that to carry
        /// the entity code.
        /// </summary>
        [RunLocal]
        [Create]
        private void Create()
        {
            DTB = EntityInfo.GetMasterEntityCode(typeof(FLR));
        }

        /// <summary>
        /// Create
        /// </summary>
        /// <param name="pFloorCode"></param>
        public static async Task<FLR> NewFLRAsync(string pFloorCode)
        {   
            // On the API path the local duplicate check below is not run before the create call.
            if (AppConfig.UseAPIDataPortal(typeof(FLR)))
            {
                return await APIDataPortalCreateAsync(new Criteria { DB = FLR.GetDTB(), FloorCode = pFloorCode });
            }
            // Rejects an existing key through BusinessRuleStop before any object is created
            // locally.
            if (await ExistsAsync(pFloorCode))
            {
                ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(typeof(FLR).ToString(), pFloorCode));
            }
            // The Criteria argument routes to DataPortal_Create(Criteria) rather than to the
            // parameterless Create.
            return await DataPortal.CreateAsync<FLR>(new Criteria { DB = FLR.GetDTB(), FloorCode = pFloorCode });
        }

        #endregion

        #region Fetch BO

        /// <summary>
        /// Get
        /// </summary>
        /// <param name="pFloorCode"></param>
        public async static Task<FLR> GetFLRAsync(string pFloorCode)
        {
            // The API path returns null when the service sends no data.
            if (AppConfig.UseAPIDataPortal(typeof(FLR)))
            {
                return await APIDataPortalFetchAsync(new Criteria { DB = FLR.GetDTB(), FloorCode = pFloorCode });
            }
            // The local path returns an object even when no row matches. FetchObject then reads
            // nothing and the properties keep their registered defaults.
            return await DataPortal.FetchAsync<FLR>(new Criteria { DB = FLR.GetDTB(), FloorCode = pFloorCode });
        }

        #endregion

        #region Delete BO
        /// <summary>
        /// Delte
        /// </summary>
        /// <param name="pFloorCode"></param>
        public async static Task<string> DeleteFLRAsync(string pFloorCode)
        {
            if (AppConfig.UseAPIDataPortal(typeof(FLR)))
            {
                // The API path returns the filter rendered by ToParametersString, or an empty
                // string, instead of the floor code.
                return await APIDataPortalDeleteAsync(new Criteria { DB = FLR.GetDTB(), FloorCode = pFloorCode }); 
            }
            // Runs DataPortal_Delete as an immediate delete, without fetching the object first.
            await DataPortal.DeleteAsync<FLR>(new Criteria { DB = FLR.GetDTB(), FloorCode = pFloorCode });
            return pFloorCode;
        }

        #endregion

        #region Exists method
        /// <summary>
        /// whether key property with value exsits in database
        /// </summary>
        /// <param name="pFloorCode"></param>
        /// <returns></returns>
        public async static Task<bool> ExistsAsync(string pFloorCode)
        {
            // A null or empty code returns false without issuing any query.
            if (string.IsNullOrEmpty(pFloorCode)) { return false; }
            // Single quotes in the code are doubled before the code is placed into the literal.
            // For example, O'K becomes 'O''K'. The table name comes from the master entity code.
            string sqlCommand = "SELECT COUNT(*) FROM pbs_RE_FLOOR_" + EntityInfo.GetMasterEntityCode(typeof(FLR)) + " WHERE FLOOR_CODE = '" + pFloorCode.Replace("'", "''") + "'";
            if (AppConfig.UseAPIDataPortal(typeof(FLR)))
            {
                // The same SQL text goes to the REST scalar call. Any count above zero counts as
                // existing.
                return (await RESTDataPortal.GetScalarIntegerAsync(sqlCommand) > 0) ? true : false;
            }
            return (await SQLCommander.GetScalarIntegerAsync(sqlCommand) > 0) ? true : false;
        }

        #endregion

        #region Save BO
        /// <summary>
        /// Save, which is async method
        /// </summary>
        public async Task<IEditable> SaveBOAsync()
        {
            // Both guards stop the save before anything is sent when nothing has changed or the
            // object is invalid or busy.
            if (!this.IsDirty) { ExceptionThower.WarningAndStop(ResStrConst.NotDirty(this)); }
            if (!this.IsSavable) { ExceptionThower.WarningAndStop(ResStrConst.NotSavable(this)); }

            // Only new objects are checked for a duplicate key. Existing ones are saved as updates
            // on their own key.
            if (this.IsNew)
            {
                if (await ExistsAsync(this.FloorCode)) { ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(this)); }
            }

            // Commits any open BeginEdit levels. CSLA refuses to save an object whose edit level
            // is above zero.
            this.ApplyEdit();

            // Callers must use the returned object, because both save paths can hand back a
            // different instance than this one.
            FLR temp = this;
            if (AppConfig.UseAPIDataPortal(typeof(FLR)))
            {
                temp = await APIDataPortalPostAsync(this);
            }
            else
            {
                temp = await this.SaveAsync();
            }

            // In batch saving mode the FLRInfoList cache is left in place, so cached lists may lag
            // until it is invalidated.
            if (!Ctx.IsBatchSavingMode)
            {
                FLRInfoList.InvalidateCache();
            }
            return temp;
        }
        #endregion

        #region Copy BO

        /// <summary>
        /// Copy the existing BO for creating new booking code
        /// </summary>
        /// <param name="pFloorCode"></param>
        /// <returns></returns>
        public async Task<FLR> CopyBOAsync(string pFloorCode)
        {
            // Refuses to copy onto a key that already exists. The message is built from the
            // translated "CreateAlreadyExists" text and the command description.
            if (await FLR.ExistsAsync(pFloorCode))
            {
                ExceptionThower.BusinessRuleStop(string.Format(Voca.Translate("CreateAlreadyExists"), this.GetType().PhoebusCommandDesc()));
            }

            // CSLA Clone makes a deep copy, so edits to the copy do not touch this object.
            FLR temp = this.Clone();
            // The entity code is refreshed, and the private key setter is reachable here because
            // the copy is an FLR.
            temp.DTB = EntityInfo.GetMasterEntityCode(typeof(FLR));
            temp.FloorCode = pFloorCode;

            // MarkNew makes the next SaveBOAsync insert and run the duplicate check. CheckRules
            // revalidates with the new key, and ApplyEdit leaves the edit level at zero. The copy
            // is not saved by this method.
            temp.MarkNew();
            temp.BusinessRules.CheckRules();
            temp.ApplyEdit();

            return temp;
        }
        #endregion

        #region API Methods
        /// <summary>
        /// Starts from a local blank object with DTB set. If the service returns data, the blank is
        /// replaced by an object mapped from that data. Either way the result is marked new, so
        /// saving it inserts.
        /// </summary>
        private async static Task<FLR> APIDataPortalCreateAsync(Criteria criteria)
        {
            FLR editableObject = DataPortal.Create<FLR>();
            APIBOReader reader = await RESTDataPortal.CreateAsync(FLR.APICommand, criteria.GetFilter());
            
            if (reader != null && reader.Data != null)
            {
                editableObject = FLR.Fetch(reader.Data);
            }
            editableObject.MarkNew();
            return editableObject;
        }

        /// <summary>
        /// A mapped result is marked old, so a later save treats it as an update. If the service
        /// sends no data the method returns null.
        /// </summary>
        private async static Task<FLR> APIDataPortalFetchAsync(Criteria criteria)
        {
            APIBOReader reader = await RESTDataPortal.FetchAsync<APIBOReader>(FLR.APICommand, criteria.GetFilter());
            if (reader != null && reader.Data != null)
            {
                FLR editableObject = FLR.Fetch(reader.Data);
                editableObject.MarkOld();
                return editableObject;
            }
            return null;
        }

        /// <summary>
        /// Copies dictionary entries onto properties with matching names. The suppress flag ignores
        /// keys and values that cannot be mapped instead of throwing. DTB comes from the
        /// parameterless Create rather than from the dictionary.
        /// </summary>
        private static FLR Fetch(Dictionary<string, object> pDic)
        {
            FLR obj = DataPortal.Create<FLR>();
            Csla.Data.DataMapper.Map(pDic, obj, true);
            return obj;
        }

        /// <summary>
        /// When the service returns data, a fresh mapped object marked old is returned and the
        /// service message is shown. Otherwise the passed object is returned through an "as" cast.
        /// </summary>
        private async static Task<FLR> APIDataPortalPostAsync(Csla.Core.BusinessBase pBO)
        {
            APIBOReader reader = await RESTDataPortal.SaveAsync(FLR.APICommand, pBO);
            if (reader != null && reader.Data != null)
            {
                FLR obj = FLR.Fetch(reader.Data);
                obj.MarkOld();
                AlertService.Alert(reader.Message);
                return obj;
            }
            return pBO as FLR;
        }
        
        /// <summary>
        /// A non-null reader counts as done: its message is shown and the filter is returned as a
        /// parameter string. A null reader yields an empty string.
        /// </summary>
        private async static Task<string> APIDataPortalDeleteAsync(Criteria criteria)
        {
            APIDataReader reader = await RESTDataPortal.DeleteAsync(FLR.APICommand, criteria.GetFilter());
            if (reader != null)
            {
                AlertService.Alert(reader.Message);
                return criteria.GetFilter().ToParametersString(false);
            }
            return string.Empty;
        }
        #endregion

        #endregion

        #region Data Access

        #region Criteria

        /// <summary>
        /// Serializable so it can cross the data portal. It carries the entity code in DB alongside
        /// FloorCode, and the handlers read the table name from it.
        /// </summary>
        [Serializable()]
        private class Criteria : CRB<FLR.Criteria>
        {
            #region PropertyList
            // Criterions properties
            /// <summary>
            /// ID
            /// </summary>
            public string FloorCode
            {
                get { return ReadProperty(FloorCodeProperty); }
                set { LoadProperty(FloorCodeProperty, value); }
            }
            public static readonly PropertyInfo<string> FloorCodeProperty = RegisterProperty<string>(c => c.FloorCode);

            #endregion

            #region CriteriaMethods
            /// <summary>
            /// Gives the API calls a single "FloorCode" key. The case-insensitive comparer lets
            /// "floorcode" find the same entry.
            /// </summary>
            internal Dictionary<String, string> GetFilter()
            {
                Dictionary<String, string> filterCondition = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

                filterCondition["FloorCode"] = this.FloorCode;

                return filterCondition;
            }

            public override string ToString()
            {
                return this.FloorCode.TrimEnd();
            }
            #endregion

        }

        #endregion

        #region Fetch
        /// <summary>
        /// RunLocal keeps creation on the client. BypassPropertyChecks lets every setter run,
        /// including the private ones, without per-assignment rule checks. The text setters turn
        /// the empty strings into empty SmartDate and SmartFloat values.
        /// </summary>
        [RunLocal]
        [Create]
        private void DataPortal_Create(Criteria criteria)
        {
            using (base.BypassPropertyChecks)
            {
                this.DTB = criteria.DB;
                this.FloorCode = criteria.FloorCode;

                Description = string.Empty;
                FloorType = string.Empty;
                BlockCode = string.Empty;
                Location = string.Empty;
                GeoLocation = string.Empty;
                Address1 = string.Empty;
                Address2 = string.Empty;
                PaymentTerm = string.Empty;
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

            // Rules run once after all fields are set, so a new object stays invalid until
            // required fields such as Description are filled.
            BusinessRules.CheckRules();
        }

        /// <summary>
        /// Fetch the object from DB
        /// </summary>
        private void DataPortal_Fetch(Criteria criteria)
        {
            // DTB must be set before ExecuteFetch, because the SELECT builds the table name from
            // it.
            this.DTB = criteria.DB;
            using (IDbConnection cn = ConnectionFactory.GetDBConnection(true))
            {
                ExecuteFetch(cn, criteria);
            }
        }
        private void ExecuteFetch(IDbConnection cn, Criteria criteria)
        {

            using (IDbCommand cm = cn.CreateSQLCommand(CommandType.Text))
            {
                cm.SetDBCommand(CommandType.Text, "SELECT * FROM pbs_RE_FLOOR_" + this.DTB + " WHERE FLOOR_CODE = @FLOOR_CODE");
                // A null code is sent as an empty string, so it matches no row.
                cm.Parameters.AddWithValue("@FLOOR_CODE", criteria.FloorCode ?? string.Empty);

                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    FetchObject(dr);
                }
            }
        }

        private void FetchObject(SafeDataReader dr)
        {
            // Only the first row is read. With no row the object keeps its defaults and no error
            // is raised.
            if (dr.Read())
            {
                using (base.BypassPropertyChecks)
                {
                    // SafeDataReader turns database nulls into empty strings or zeros. TrimEnd
                    // strips trailing spaces so keys and text compare without padding.
                    base.LoadProperty(FloorCodeProperty, dr.GetString("FLOOR_CODE").TrimEnd());
                    base.LoadProperty(DescriptionProperty, dr.GetString("DESCRIPTION").TrimEnd());
                    base.LoadProperty(FloorTypeProperty, dr.GetString("FLOOR_TYPE").TrimEnd());
                    base.LoadProperty(BlockCodeProperty, dr.GetString("BLOCK_CODE").TrimEnd());
                    base.LoadProperty(LocationProperty, dr.GetString("LOCATION").TrimEnd());
                    base.LoadProperty(GeoLocationProperty, dr.GetString("GEO_LOCATION").TrimEnd());
                    base.LoadProperty(Address1Property, dr.GetString("ADDRESS1").TrimEnd());
                    base.LoadProperty(Address2Property, dr.GetString("ADDRESS2").TrimEnd());
                    base.LoadProperty(PaymentTermProperty, dr.GetString("PAYMENT_TERM").TrimEnd());
                    // Dates come back as integers and LoadPropertyConvert turns them into
                    // SmartDate values. SaveBOAsync writes them back through ReadPropertyConvert,
                    // so both directions must keep the same integer form.
                    base.LoadPropertyConvert(ProjectionStartDateProperty, dr.GetInt32("EXT_DATE1"));
                    base.LoadPropertyConvert(ExtDate2Property, dr.GetInt32("EXT_DATE2"));
                    base.LoadPropertyConvert(ExtDate3Property, dr.GetInt32("EXT_DATE3"));
                    base.LoadPropertyConvert(ExtDate4Property, dr.GetInt32("EXT_DATE4"));
                    base.LoadPropertyConvert(ExtDate5Property, dr.GetInt32("EXT_DATE5"));
                    base.LoadPropertyConvert(Value1Property, dr.GetDecimal("VALUE_1"));
                    base.LoadPropertyConvert(Value2Property, dr.GetDecimal("VALUE_2"));
                    base.LoadPropertyConvert(Value3Property, dr.GetDecimal("VALUE_3"));
                    base.LoadPropertyConvert(Value4Property, dr.GetDecimal("VALUE_4"));
                    base.LoadPropertyConvert(Value5Property, dr.GetDecimal("VALUE_5"));
                    base.LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
                    base.LoadPropertyConvert(UpdatedProperty, dr.GetInt32("UPDATED"));
                }
            }
        }
        #endregion

        #region Insert/Update
        /// <summary>
        /// Insert
        /// </summary>
        protected override void DataPortal_Insert()
        {
            // A single stored procedure serves both inserts and updates. DataPortal_Update calls
            // this method too.
            using (IDbConnection cn = ConnectionFactory.GetDBConnection(true))
            {
                ExecuteInsert(cn);
            }
        }


        private void ExecuteInsert(IDbConnection cn)
        {
            using (IDbCommand cm = cn.CreateSQLCommand(CommandType.Text))
            {
                // The procedure name is built from DTB, so an object whose DTB was never set calls
                // a procedure with no entity code in its name.
                cm.SetDBCommand(CommandType.StoredProcedure, "pbs_FLR_" + this.DTB + "_InsertUpdate");
                AddInsertParameters(cm);
                cm.ExecuteNonQuery();
            }

        }

        private void AddInsertParameters(IDbCommand cm)
        {

            // ReadProperty reads the field values directly, without running property
            // authorization.
            cm.Parameters.AddWithValue("@FLOOR_CODE", this.ReadProperty(FloorCodeProperty));
            cm.Parameters.AddWithValue("@DESCRIPTION", this.ReadProperty(DescriptionProperty));
            cm.Parameters.AddWithValue("@FLOOR_TYPE", this.ReadProperty(FloorTypeProperty));
            cm.Parameters.AddWithValue("@BLOCK_CODE", this.ReadProperty(BlockCodeProperty));
            cm.Parameters.AddWithValue("@LOCATION", this.ReadProperty(LocationProperty));
            cm.Parameters.AddWithValue("@GEO_LOCATION", this.ReadProperty(GeoLocationProperty));
            cm.Parameters.AddWithValue("@ADDRESS1", this.ReadProperty(Address1Property));
            cm.Parameters.AddWithValue("@ADDRESS2", this.ReadProperty(Address2Property));
            cm.Parameters.AddWithValue("@PAYMENT_TERM", this.ReadProperty(PaymentTermProperty));
            // The conversions mirror FetchObject: SmartDate goes to int and SmartFloat goes to
            // decimal.
            cm.Parameters.AddWithValue("@EXT_DATE1", ReadPropertyConvert<SmartDate, int>(ProjectionStartDateProperty));
            cm.Parameters.AddWithValue("@EXT_DATE2", ReadPropertyConvert<SmartDate, int>(ExtDate2Property));
            cm.Parameters.AddWithValue("@EXT_DATE3", ReadPropertyConvert<SmartDate, int>(ExtDate3Property));
            cm.Parameters.AddWithValue("@EXT_DATE4", ReadPropertyConvert<SmartDate, int>(ExtDate4Property));
            cm.Parameters.AddWithValue("@EXT_DATE5", ReadPropertyConvert<SmartDate, int>(ExtDate5Property));
            cm.Parameters.AddWithValue("@VALUE_1", ReadPropertyConvert<SmartFloat, decimal>(Value1Property));
            cm.Parameters.AddWithValue("@VALUE_2", ReadPropertyConvert<SmartFloat, decimal>(Value2Property));
            cm.Parameters.AddWithValue("@VALUE_3", ReadPropertyConvert<SmartFloat, decimal>(Value3Property));
            cm.Parameters.AddWithValue("@VALUE_4", ReadPropertyConvert<SmartFloat, decimal>(Value4Property));
            cm.Parameters.AddWithValue("@VALUE_5", ReadPropertyConvert<SmartFloat, decimal>(Value5Property));
            // The audit columns always take the current user and today's date, converted with
            // ToSunDate, and ignore the object's own UpdatedBy and Updated.
            cm.Parameters.AddWithValue("@UPDATED_BY", Ctx.UserInfo.CurrentUserCode);
            cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
        }

        /// <summary>
        /// Update
        /// </summary>
        protected override void DataPortal_Update()
        {
            // Delegates to the insert path. The InsertUpdate procedure decides between insert and
            // update from the key.
            DataPortal_Insert();
        }

        #endregion

        #region Delete
        /// <summary>
        /// Delete
        /// </summary>
        private void DataPortal_Delete(Criteria criteria)
        {

            using (IDbConnection cn = ConnectionFactory.GetDBConnection(true))
            {
                using (IDbCommand cm = cn.CreateSQLCommand(CommandType.Text))
                {
                    // Uses criteria.DB rather than DTB, because an immediate delete never loads
                    // this instance's DTB.
                    cm.CommandText = "DELETE FROM pbs_RE_FLOOR_" + criteria.DB + " WHERE FLOOR_CODE = @FLOOR_CODE";
                    cm.Parameters.AddWithValue("@FLOOR_CODE", criteria.FloorCode ?? string.Empty);
                    cm.ExecuteNonQuery();
                }
            }
        }
        #endregion

        #endregion
    }
}
