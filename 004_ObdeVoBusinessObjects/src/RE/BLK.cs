/*
 * Models one real-estate block record as a CSLA editable business object, with create, fetch,
 * save, copy, existence-check and delete operations. Each public factory, save and exists call
 * first asks AppConfig.UseAPIDataPortal which path BLK takes. One path is the REST portal, which
 * exchanges dictionaries with RESTDataPortal. The other is the CSLA DataPortal, whose DataPortal_*
 * methods run SQL directly. On the database path, table and stored-procedure names are built by
 * appending the master entity code, held in the hidden DTB property or in the criteria, to a fixed
 * prefix.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Data;
using System.ComponentModel;
using JALRATO.CORE;
using JALRATO.CORE.Annotation;
using JALRATO.Interfaces;
using Csla;
using Csla.Rules.CommonRules;
using Csla.Data;
using static JALRATO.Ctx;
using JALRATO.SmartData;
using JALRATO.Services.UI;
using JALRATO.API;
using JALRATO.Database;
using JALRATO.Helper;
using JALRATO.Helper.Exceptions;
using JALRATO.Helper.Extension;

namespace JALRATO.BO.RE
{
    /// <summary>
    /// Real-estate block business object (BLK).
    /// </summary>
    /// <remarks>
    /// This is a generated <see cref="BLK"/> business object. 
    /// This class is an implementation of <see cref="EBO{T}"/>.
    /// </remarks>
    [Serializable]
    [PhoebusCommand(Desc = "Blocks (Real-Estate)")]
    [DB(TableName = "pbs_RE_BLOCK_XXX")]
    public class BLK : EBO<BLK>, IDocLink
    {
        #region Properties and methods

        #region Business Properties and Methods
        /// <summary>
        /// Endpoint name passed to the RESTDataPortal create, fetch, save and delete calls on the
        /// API path. ExistsAsync does not use it.
        /// </summary>
        public const string APICommand = "pbs_bo_re_blk";

        #region Fields

        // hidden fields as DB anchor
        public static readonly PropertyInfo<string> DTBProperty = RegisterProperty<string>(c => c.DTB, string.Empty);
        /// <summary>
        /// Private and assigned only inside the class: from criteria.DB on create and fetch, and
        /// from EntityInfo.GetMasterEntityCode in Create and CopyBOAsync. ExecuteFetch and
        /// ExecuteInsert append it to the table and stored-procedure names.
        /// </summary>
        private string DTB
        {
            get { return ReadProperty<string>(DTBProperty); }
            set { LoadProperty(DTBProperty, value); }
        }

        public static readonly PropertyInfo<string> BlockCodeProperty = RegisterProperty<string>(c => c.BlockCode);
        /// <summary>
        /// DataObjectField(true, false) marks BlockCode as the primary key and not an identity. It
        /// is the key in every WHERE clause and in the criteria filter.
        /// </summary>
        [DataObjectField(true, false)]
        [CellInfo("pbs.BO.RE.BLK", GroupName = "General")]
        [Rule(Required = true)]
        public string BlockCode
        {
            get { return GetProperty(BlockCodeProperty); }
            // The setter is private and uses LoadProperty, so the code can only be assigned inside
            // the class (create, fetch, copy). The assignment itself does not run property rules.
            private set { LoadProperty(BlockCodeProperty, value); }
        }

        public static readonly PropertyInfo<string> DescriptionProperty = RegisterProperty<string>(c => c.Description);
        [CellInfo(GroupName = "General")]
        [Rule(Required = true)]
        public string Description
        {
            get { return GetProperty(DescriptionProperty); }
            set { SetProperty(DescriptionProperty, value); }
        }

        public static readonly PropertyInfo<string> BlockTypeProperty = RegisterProperty<string>(c => c.BlockType);
        [CellInfo(GroupName = "General", Tips = "Shopping mall/ Resident / Office ")]
        public string BlockType
        {
            get { return GetProperty(BlockTypeProperty); }
            set { SetProperty(BlockTypeProperty, value); }
        }

        public static readonly PropertyInfo<string> ProjectCodeProperty = RegisterProperty<string>(c => c.ProjectCode);
        [CellInfo("pbs.BO.RE.PRJ", GroupName = "General", Tips = "the project, which this block belongs to")]
        public string ProjectCode
        {
            get { return GetProperty(ProjectCodeProperty); }
            set { SetProperty(ProjectCodeProperty, value); }
        }

        public static readonly PropertyInfo<string> LocationProperty = RegisterProperty<string>(c => c.Location);
        [CellInfo(GroupName = "Details", Tips = @"Ex : south/north/west/east")]
        public string Location
        {
            get { return GetProperty(LocationProperty); }
            set { SetProperty(LocationProperty, value); }
        }

        public static readonly PropertyInfo<string> GeoLocationProperty = RegisterProperty<string>(c => c.GeoLocation);
        [CellInfo(GroupName = "Address", Tips = "For linking to geo-map system")]
        public string GeoLocation
        {
            get { return GetProperty(GeoLocationProperty); }
            set { SetProperty(GeoLocationProperty, value); }
        }

        public static readonly PropertyInfo<string> Address1Property = RegisterProperty<string>(c => c.Address1);
        [CellInfo(GroupName = "Address")]
        public string Address1
        {
            get { return GetProperty(Address1Property); }
            set { SetProperty(Address1Property, value); }
        }

        public static readonly PropertyInfo<string> Address2Property = RegisterProperty<string>(c => c.Address2);
        [CellInfo(GroupName = "Address")]
        public string Address2
        {
            get { return GetProperty(Address2Property); }
            set { SetProperty(Address2Property, value); }
        }

        public static readonly PropertyInfo<string> PaymentTermProperty = RegisterProperty<string>(c => c.PaymentTerm);
        [CellInfo("pbs.BO.RE.PTD", GroupName = "Payment", Tips = "If not define, the parent project's payment term will be used")]
        public string PaymentTerm
        {
            get { return GetProperty(PaymentTermProperty); }
            set { SetProperty(PaymentTermProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> ProjectionStartDateProperty = RegisterProperty<SmartDate>(c => c.ProjectionStartDate);
        /// <summary>
        /// Stored in the EXT_DATE1 column rather than a column of its own name, as FetchObject and
        /// AddInsertParameters show.
        /// </summary>
        [CellInfo("Calendar", GroupName = "Planning", Tips = "Used for revenue modelling, indicating the assuming revenue date")]
        public string ProjectionStartDate
        {
            // Held as a SmartDate but exposed as its Text, so the UI and DataPortal_Create work
            // with plain strings.
            get { return GetProperty(ProjectionStartDateProperty).Text; }
            // SetPropertyConvert turns the incoming text into a SmartDate before storing it, going
            // through the same change and rule handling as SetProperty.
            set { SetPropertyConvert<SmartDate, string>(ProjectionStartDateProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> ExtDate2Property = RegisterProperty<SmartDate>(c => c.ExtDate2);
		/// <summary>
		/// ExtDate2 to ExtDate5 are hidden "Extended Info" dates mapped one-to-one to the EXT_DATE2
		/// to EXT_DATE5 integer columns.
		/// </summary>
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
		/// Value1 to Value5 are held as SmartFloat and exposed as text, mapped to the VALUE_1 to
		/// VALUE_5 decimal columns.
		/// </summary>
		public static readonly PropertyInfo<SmartFloat> Value1Property = RegisterProperty<SmartFloat>(c => c.Value1);
		[CellInfo(GroupName = "Extended Info", Hidden = true)]
		public string Value1
		{
			get { return GetProperty(Value1Property).Text; }
			set { SetPropertyConvert<SmartFloat, string>(Value1Property, value); }
		}

		public static readonly PropertyInfo<SmartFloat> Value2Property = RegisterProperty<SmartFloat>(c => c.Value2);
		[CellInfo(GroupName = "Extended Info", Hidden = true)]
		public string Value2
		{
			get { return GetProperty(Value2Property).Text; }
			set { SetPropertyConvert<SmartFloat, string>(Value2Property, value); }
		}

		public static readonly PropertyInfo<SmartFloat> Value3Property = RegisterProperty<SmartFloat>(c => c.Value3);
		[CellInfo(GroupName = "Extended Info", Hidden = true)]
		public string Value3
		{
			get { return GetProperty(Value3Property).Text; }
			set { SetPropertyConvert<SmartFloat, string>(Value3Property, value); }
		}

		public static readonly PropertyInfo<SmartFloat> Value4Property = RegisterProperty<SmartFloat>(c => c.Value4);
		[CellInfo(GroupName = "Extended Info", Hidden = true)]
		public string Value4
		{
			get { return GetProperty(Value4Property).Text; }
			set { SetPropertyConvert<SmartFloat, string>(Value4Property, value); }
		}

		public static readonly PropertyInfo<SmartFloat> Value5Property = RegisterProperty<SmartFloat>(c => c.Value5);
		[CellInfo(GroupName = "Extended Info", Hidden = true)]
		public string Value5
		{
			get { return GetProperty(Value5Property).Text; }
			set { SetPropertyConvert<SmartFloat, string>(Value5Property, value); }
		}

		public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);
		[CellInfo(Hidden = true)]
		public string UpdatedBy
		{
			get { return GetProperty(UpdatedByProperty); }
			// Loaded only from the database. On save, the value written comes from
			// UserInfo.CurrentUserCode, not from this property.
			private set { LoadProperty(UpdatedByProperty, value); }
		}

		/// <summary>
		/// Registered with an empty friendly name and a new SmartDate as its default value.
		/// </summary>
		public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, string.Empty, new SmartDate());
		[CellInfo(Hidden=true)]
		public string Updated
		{
			get { return GetProperty(UpdatedProperty).Text; }
			// On save, the UPDATED parameter is taken from DateTime.Today, so this property only
			// reflects what was last read.
			private set { LoadPropertyConvert<SmartDate, string>(UpdatedProperty, value); }
		}

		#endregion

        #region Override

        /// <summary>
        /// String description of the object.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Trailing blanks are dropped, e.g. a code read as "B01  " displays as "B01".
            return this.BlockCode.TrimEnd();
        }

        #endregion

        #region IDocLink
        string IDocLink.GetDocLinkRef()
        {
            // Builds "<doc type>#<block code>". For block B01 the reference ends in "#B01", and
            // the type part comes from GetDocType so the two members stay consistent.
            return String.Format("{0}#{1}", ((IDocLink)this).GetDocType(), BlockCode);
        }
        string IDocLink.GetDocType()
        {
           // The type name is derived from the runtime type through ToEditableClassName and Leaf
           // instead of a literal string.
           return GetType().ToEditableClassName().Leaf();
        }
        #endregion
        #endregion

        #region Validation Rules
        
        /// <summary>
        /// Empty hook called last from AddBusinessRules; rules added here run alongside the
        /// schema-driven ones.
        /// </summary>
        private void AddSharedCommonRules()
        {
            // shared business rules
            
        }

        protected override void AddBusinessRules()
        {
            base.AddBusinessRules();

            // Rules come from ClassSchema<BLK>._fieldList rather than being listed by hand. Each
            // entry flagged Required gets a Required rule, and each with a non-empty RegexPattern
            // gets a RegExMatch rule, both bound to the registered property named by PropertyName.
            foreach (var field in ClassSchema<BLK>._fieldList.Values)
            {
                if (field.Required)
                    BusinessRules.AddRule(new Required(FieldManager.GetRegisteredProperty(field.PropertyName)));

                if (!string.IsNullOrEmpty(field.RegexPattern))
                    BusinessRules.AddRule(new RegExMatch(FieldManager.GetRegisteredProperty(field.PropertyName), field.RegexPattern));
            }

            AddSharedCommonRules();
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Standard Factory method to instantiate an existing object from the database (by primary key).
        /// </summary>
        /// <param name="pBlockCode"></param>
        /// <returns></returns>
        public static async Task<BLK> GetBLKAsync(string pBlockCode)
        {
            // The API branch returns null when the endpoint sends no data. The DataPortal branch
            // runs DataPortal_Fetch against the master entity's table.
            if (AppConfig.UseAPIDataPortal(typeof(BLK)))
                return await APIDataPortalFetchAsync(new Criteria { DB = GetDTB(), BlockCode = pBlockCode });
            else
                return await DataPortal.FetchAsync<BLK>(new Criteria { DB = GetDTB(), BlockCode = pBlockCode });
        }

        /// <summary>
        /// Standard Factory method to create a new object.
        /// </summary>
        /// <param name="pBlockCode"></param>
        /// <returns></returns>
        public static async Task<BLK> NewBLKAsync(string pBlockCode)
        {

            // Only the DataPortal branch checks for an existing code first; the API branch
            // performs no existence check here.
            if (AppConfig.UseAPIDataPortal(typeof(BLK)))
                return await APIDataPortalCreateAsync(new Criteria { DB = GetDTB(), BlockCode = pBlockCode });
            else
            {
                // Example: NewBLKAsync("B01") when B01 is already stored makes ExistsAsync true,
                // and BusinessRuleStop is called with the AlreadyExists message.
                if (await ExistsAsync(pBlockCode))
                    ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(typeof(BLK).ToString(), pBlockCode));
                // CreateAsync with criteria runs DataPortal_Create, which blanks every field and
                // then checks rules.
                return await DataPortal.CreateAsync<BLK>(new Criteria { DB = GetDTB(), BlockCode = pBlockCode });
            }
        }
        
        /// <summary>
        /// Standard Factory method to delete an object.
        /// </summary>
        /// <param name="pBlockCode"></param>
        /// <returns></returns>
        public static async Task<string> DeleteBLKAsync(string pBlockCode)
        {
            if (AppConfig.UseAPIDataPortal(typeof(BLK)))
                return await APIDataPortalDeleteAsync(new Criteria { DB = GetDTB(), BlockCode = pBlockCode });
            else
            {
                // The DataPortal branch returns the requested code itself. The API branch returns
                // the filter's parameter string, or an empty string if no reply comes back.
                await DataPortal.DeleteAsync<BLK>(new Criteria { DB = GetDTB(), BlockCode = pBlockCode });
                return pBlockCode;
            }
        }

        #region Factory Common
        private static string GetDTB()
        {
            // Gives the same value that Create and CopyBOAsync put into DTB, so criteria and
            // objects target the same table.
            return EntityInfo.GetMasterEntityCode(typeof(BLK));
        }
        
        /// <summary>
        /// Parameterless create run locally. Csla.DataPortal.Create&lt;BLK&gt;() in the API helpers
        /// goes through it, so those instances also carry the master entity code in DTB.
        /// </summary>
        [RunLocal]
        [Create]
        private void Create()
        {
            DTB = EntityInfo.GetMasterEntityCode(typeof(BLK));
        }
        #endregion

        #endregion

        #region Save / Copy / Exists
        /// <summary>
        /// Save Method to save the instance
        /// </summary>
        /// <returns></returns>
        public async Task<IEditable> SaveBOAsync()
        {
            // Checks run in this order: dirty, savable, then, for new objects only, a duplicate
            // key.
            if (!IsDirty) ExceptionThower.WarningAndStop(ResStrConst.NotDirty(this));
            if (!IsSavable) ExceptionThower.WarningAndStop(ResStrConst.NotSavable(this));

            if (IsNew)
            {
                // An existing object cannot change its BlockCode because the setter is private, so
                // only new objects are checked against the table.
                if (await ExistsAsync(this.BlockCode))
                    ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(this));
            }

            // ApplyEdit commits any pending edit level before the object is sent to either portal.
            ApplyEdit();
            BLK ret = this;
            // The API branch returns an object rebuilt from the server reply, or this object if
            // none comes back. base.SaveAsync returns the saved instance, so callers must use the
            // returned reference.
            if (AppConfig.UseAPIDataPortal(typeof(BLK)))
                ret = await APIDataPortalPostAsync(this);
            else
                ret = await base.SaveAsync();

            // In batch saving mode the list cache is left alone, so whoever runs the batch decides
            // when to refresh it.
            if (!Ctx.IsBatchSavingMode)
                BLKInfoList.InvalidateCache();
            return ret;
        }

        /// <summary>
        /// Copies this block under a new block code
        /// </summary>
        /// <param name="pBlockCode"></param>
        /// <returns></returns>
        public async Task<BLK> CopyBOAsync(string pBlockCode)
        {
            // The duplicate message names the object type through PhoebusCommandDesc, not the
            // requested code.
            if (await ExistsAsync(pBlockCode))
                ExceptionThower.BusinessRuleStop(String.Format(Voca.Translate("CreateAlreadyExists"), this.GetType().PhoebusCommandDesc()));

            // The clone is a separate object, so the source block keeps its own code and state.
            BLK cloned = this.Clone();
            // DTB is taken from the current master entity code rather than carried over from the
            // source.
            cloned.DTB = EntityInfo.GetMasterEntityCode(typeof(BLK));
            cloned.BlockCode = pBlockCode;

            // MarkNew makes a later SaveBOAsync treat the copy as new, including the
            // duplicate-code check. CheckRules then re-evaluates validation for the new code.
            cloned.MarkNew();
            cloned.BusinessRules.CheckRules();

            cloned.ApplyEdit();

            // The copy is returned unsaved; the caller must call SaveBOAsync to store it.
            return cloned;    
        }

        /// <summary>
        /// Determines whether the block exists in the database.
        /// </summary>
        /// <param name="pBlockCode">Código - Primary Key</param>
        /// <returns>A value indicating if the specified instance already exists.</returns>
        public static async Task<bool> ExistsAsync(string pBlockCode)
        {
            // A null or empty code returns false without any query.
            if (String.IsNullOrEmpty(pBlockCode))
                return false;

            // The code goes through QuoteSql. With master entity code "X" and code O'B, the
            // statement ends "FROM pbs_RE_BLOCK_X WHERE BLOCK_CODE = 'O''B'".
            string sqlStatement = "SELECT COUNT(*) FROM pbs_RE_BLOCK_" + EntityInfo.GetMasterEntityCode(typeof(BLK)) + " WHERE BLOCK_CODE = " + 
                        QuoteSql(pBlockCode);

            // The same SQL text goes to either RESTDataPortal or SQLCommander, and any count above
            // zero means the block exists.
            if (AppConfig.UseAPIDataPortal(typeof(BLK)))
                return await RESTDataPortal.GetScalarIntegerAsync(sqlStatement) > 0;
            else
                return (await SQLCommander.GetScalarIntegerAsync(sqlStatement)) > 0;
        }

        #endregion

        #region API-Portal

        private static async Task<BLK> APIDataPortalCreateAsync(Criteria criteria)
        {
            // Starts from a locally created instance, with DTB set by Create, so there is a result
            // even when the endpoint returns no data.
            var ret = Csla.DataPortal.Create<BLK>();
            var reader = await RESTDataPortal.CreateAsync(APICommand, criteria.GetFilter());
            // When the endpoint returns data, the local instance is replaced by one mapped from
            // the reply.
            if (reader != null && reader.Data != null)
                ret = BLK.Fetch(reader.Data);
            // MarkNew is applied in both cases, so the next save treats the object as new.
            ret.MarkNew();
            return ret;
        }
        private static async Task<BLK> APIDataPortalFetchAsync(Criteria criteria)
        {
            var reader = await RESTDataPortal.FetchAsync<APIBOReader>(APICommand, criteria.GetFilter());
            // A missing reply or missing Data yields null rather than an empty object.
            if (reader != null && reader.Data != null)
            {
                var ret = BLK.Fetch(reader.Data);
                // MarkOld makes a later save treat the object as an existing record.
                ret.MarkOld();
                return ret;
            }
            else
                return null;
        }
        private static BLK Fetch(Dictionary<string, object> pDic)
        {
            var ret = Csla.DataPortal.Create<BLK>();
            // DataMapper.Map copies dictionary entries onto same-named properties. The true
            // argument suppresses mapping exceptions, so keys without a matching property do not
            // stop the mapping.
            Csla.Data.DataMapper.Map(pDic, ret, true);
            return ret;
        }
        private static async Task<BLK> APIDataPortalPostAsync(Csla.Core.BusinessBase pBO)
        {
            // The whole object is posted to the endpoint, and the reply's Data is the saved state.
            var reader = await RESTDataPortal.SaveAsync(APICommand, pBO);
            if (reader != null && reader.Data != null)
            {
                var ret = BLK.Fetch(reader.Data);
                // The rebuilt object is marked old so it is treated as an existing record from now
                // on.
                ret.MarkOld();
                // The server's message is shown to the user only when data came back.
                AlertService.Alert(reader.Message);
                return ret;
            }
            else
                return pBO as BLK;
        }
        private static async Task<string> APIDataPortalDeleteAsync(Criteria criteria)
        {
            var reader = await RESTDataPortal.DeleteAsync(APICommand, criteria.GetFilter());
            if (reader != null)
            {
                AlertService.Alert(reader.Message);
                // Returns the filter as a parameter string, e.g. built from { BlockCode = B01 },
                // rather than the bare code the DataPortal branch returns.
                return criteria.GetFilter().ToParametersString(false);
            }
            else
                return String.Empty;
        }
        #endregion

        #region Data Access

        private static string QuoteSql(string value)
        {
            // Wraps the value in single quotes and doubles any embedded quote. O'B becomes 'O''B',
            // and null becomes ''.
            return "'" + (value ?? string.Empty).Replace("'", "''") + "'";
        }

        #region Criteria
        /// <summary>
        /// Identifies one block by BlockCode. DB is inherited from CRB and is filled from GetDTB by
        /// each factory method.
        /// </summary>
        [Serializable]
        private class Criteria : CRB<Criteria>
        {
            #region Business Properties
            public static readonly PropertyInfo<string> BlockCodeProperty = RegisterProperty<string>(c => c.BlockCode);
            public string BlockCode
            {
                get { return ReadProperty<string>(BlockCodeProperty); }
                set { LoadProperty<string>(BlockCodeProperty, value); }
            }
            #endregion
            /// <summary>
            /// Get the criteria into a dictionary (more generic) representation
            /// </summary>
            /// <returns></returns>
            internal Dictionary<string, string> GetFilter()
            {
                // Keys are case-insensitive, so "blockcode" and "BlockCode" reach the same entry.
                Dictionary<string, string> collection = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

                collection["BlockCode"] = BlockCode;

                return collection;
            }
            public override string ToString()
            {
                // Trims trailing blanks like BLK.ToString, so the criteria prints as the bare
                // code.
                return this.BlockCode.TrimEnd();
            }
        }
        #endregion

        // CREATE
        [RunLocal]
        [Create]
        private void DataPortal_Create(Criteria criteria)
        {
            // BypassPropertyChecks lets the private setters and the SetProperty-based setters
            // assign defaults without authorization or rule checks.
            using (BypassPropertyChecks)
            {
                // DTB and the key come from the criteria built by NewBLKAsync.
                DTB = criteria.DB;
                BlockCode = criteria.BlockCode;

                // Every other field starts as an empty string. Date and number properties receive
                // empty text through their converting setters.
                Description = string.Empty;
                BlockType = string.Empty;
                ProjectCode = string.Empty;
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
                // Audit fields start empty and are filled in only when the row is written.
                UpdatedBy = string.Empty;
                Updated = string.Empty;
            }
            // Rules run once, after all defaults are set, so any required field left blank shows
            // as broken on the new object.
            BusinessRules.CheckRules();
        }

        // FETCH
        private void DataPortal_Fetch(Criteria criteria)
        {
            // DTB must be set before ExecuteFetch, which builds the table name from it.
            DTB = criteria.DB;

            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                ExecuteFetch(cn, criteria);
            }
        }
        private void ExecuteFetch(IDbConnection cn, Criteria criteria)
        {
            using (var cm = cn.CreateSQLCommand())
            {
                // With DTB "X" and code B01, the statement reads from pbs_RE_BLOCK_X where
                // BLOCK_CODE = 'B01'.
                cm.SetDBCommand(CommandType.Text,
                    "SELECT * FROM pbs_RE_BLOCK_" + DTB + " WHERE BLOCK_CODE = " + QuoteSql(criteria.BlockCode));

                // SafeDataReader returns default values (empty string, zero) for database nulls
                // instead of throwing on them.
                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    FetchObject(dr);
                }
            }
        }
        private void FetchObject(SafeDataReader dr)
        {
            // Only the first row is read. If no row matches, nothing is loaded and no error is
            // raised here.
            if (dr.Read())
            {
                using (BypassPropertyChecks)
                {
                    // String columns are trimmed of trailing blanks, so codes compare and display
                    // without padding.
                    LoadProperty<string>(BlockCodeProperty, dr.GetString("BLOCK_CODE").TrimEnd());
                    LoadProperty<string>(DescriptionProperty, dr.GetString("DESCRIPTION").TrimEnd());
                    LoadProperty<string>(BlockTypeProperty, dr.GetString("BLOCK_TYPE").TrimEnd());
                    LoadProperty<string>(ProjectCodeProperty, dr.GetString("PROJECT_CODE").TrimEnd());
                    LoadProperty<string>(LocationProperty, dr.GetString("LOCATION").TrimEnd());
                    LoadProperty<string>(GeoLocationProperty, dr.GetString("GEO_LOCATION").TrimEnd());
                    LoadProperty<string>(Address1Property, dr.GetString("ADDRESS1").TrimEnd());
                    LoadProperty<string>(Address2Property, dr.GetString("ADDRESS2").TrimEnd());
                    LoadProperty<string>(PaymentTermProperty, dr.GetString("PAYMENT_TERM").TrimEnd());
                    // Dates are stored as integers and converted into SmartDate;
                    // ProjectionStartDate is read from EXT_DATE1.
                    LoadPropertyConvert<SmartDate, int>(ProjectionStartDateProperty, dr.GetInt32("EXT_DATE1"));
                    LoadPropertyConvert<SmartDate, int>(ExtDate2Property, dr.GetInt32("EXT_DATE2"));
                    LoadPropertyConvert<SmartDate, int>(ExtDate3Property, dr.GetInt32("EXT_DATE3"));
                    LoadPropertyConvert<SmartDate, int>(ExtDate4Property, dr.GetInt32("EXT_DATE4"));
                    LoadPropertyConvert<SmartDate, int>(ExtDate5Property, dr.GetInt32("EXT_DATE5"));
                    // Decimal columns are converted into SmartFloat values.
                    LoadPropertyConvert<SmartFloat, decimal>(Value1Property, dr.GetDecimal("VALUE_1"));
                    LoadPropertyConvert<SmartFloat, decimal>(Value2Property, dr.GetDecimal("VALUE_2"));
                    LoadPropertyConvert<SmartFloat, decimal>(Value3Property, dr.GetDecimal("VALUE_3"));
                    LoadPropertyConvert<SmartFloat, decimal>(Value4Property, dr.GetDecimal("VALUE_4"));
                    LoadPropertyConvert<SmartFloat, decimal>(Value5Property, dr.GetDecimal("VALUE_5"));
                    LoadProperty<string>(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
                    LoadPropertyConvert<SmartDate, int>(UpdatedProperty, dr.GetInt32("UPDATED"));
                }
            }
        }

        // INSERT
        protected override void DataPortal_Insert()
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                ExecuteInsert(cn);
            }
        }
        private void ExecuteInsert(IDbConnection cn)
        {
            using (var cm = cn.CreateSQLCommand())
            {
                // One stored procedure named from DTB serves both insert and update. With DTB "X"
                // it is pbs_BLK_X_InsertUpdate.
                cm.SetDBCommand(CommandType.StoredProcedure,
                          "pbs_BLK_" + DTB + "_InsertUpdate");
                AddInsertParameters(cm);
                cm.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// ReadProperty is used so the values are read without the authorization checks that
        /// GetProperty applies.
        /// </summary>
        private void AddInsertParameters(IDbCommand cm)
        {
            cm.Parameters.AddWithValue("@BLOCK_CODE", ReadProperty<string>(BlockCodeProperty));
            cm.Parameters.AddWithValue("@DESCRIPTION", ReadProperty<string>(DescriptionProperty));
            cm.Parameters.AddWithValue("@BLOCK_TYPE", ReadProperty<string>(BlockTypeProperty));
            cm.Parameters.AddWithValue("@PROJECT_CODE", ReadProperty<string>(ProjectCodeProperty));
            cm.Parameters.AddWithValue("@LOCATION", ReadProperty<string>(LocationProperty));
            cm.Parameters.AddWithValue("@GEO_LOCATION", ReadProperty<string>(GeoLocationProperty));
            cm.Parameters.AddWithValue("@ADDRESS1", ReadProperty<string>(Address1Property));
            cm.Parameters.AddWithValue("@ADDRESS2", ReadProperty<string>(Address2Property));
            cm.Parameters.AddWithValue("@PAYMENT_TERM", ReadProperty<string>(PaymentTermProperty));
            // Each SmartDate is converted back to int, mirroring the reads in FetchObject, and
            // ProjectionStartDate goes to @EXT_DATE1.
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
            // The audit values are not taken from the object. The current user code and today's
            // date, through ToSunDate, are written on every save.
            cm.Parameters.AddWithValue("@UPDATED_BY", UserInfo.CurrentUserCode);
            cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
        }

        // UPDATE
        protected override void DataPortal_Update()
        {
            // Update reuses the insert path, so the InsertUpdate procedure receives the same
            // parameters either way.
            DataPortal_Insert();
        }

        // DELETE
        private void DataPortal_Delete(Criteria criteria)
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                using (var cm = cn.CreateSQLCommand())
                {
                    // The table name uses criteria.DB, not the DTB property, since no object is
                    // fetched before deleting. With DB "X" and code B01 it deletes from
                    // pbs_RE_BLOCK_X.
                    cm.CommandText = "DELETE FROM pbs_RE_BLOCK_" + criteria.DB + " WHERE BLOCK_CODE = " + QuoteSql(criteria.BlockCode);

                    cm.ExecuteNonQuery();
                }
            }
        }

        #endregion

        #endregion
    }
}
