/*
 * Implements an editable business object for one row of a per-entity time-table table, which holds
 * handover lookup criteria and a list of time slots. Each public static factory (new, get, delete,
 * exists) and SaveBOAsync first asks AppConfig whether the type goes through the REST API; if so
 * the API client methods run, otherwise the data portal methods run against the database. Both
 * paths share DTB, the master entity code that is appended to the table and stored procedure
 * names. GenerateTimeSlots is exposed as a script: it asks for a start time, an end time and a
 * duration, then appends consecutive slots.
 */
using Csla;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Csla.Core;
using Csla.Data;
using Csla.Rules.CommonRules;
using JALRATO.API;
using JALRATO.CORE;
using JALRATO.CORE.Annotation;
using JALRATO.Helper;
using JALRATO.Helper.Exceptions;
using JALRATO.Interfaces;
using JALRATO.UI;
using System.Collections.Generic;
using System.Xml.Linq;
using JALRATO.Services;
using JALRATO.Helper.Extension;
using JALRATO.Services.UI;
using JALRATO.SmartData;
using JALRATO.BO.Serializer;
using JALRATO.BO.CRM.TimeTable;
using JALRATO.BO.Rules;
using static JALRATO.Ctx;
using SmartDate = JALRATO.SmartData.SmartDate;


namespace JALRATO.BO.RE
{
    /// <summary>
    /// Time-Table for handovers
    /// </summary>
    [PhoebusCommand(Desc = "Time-Table for Handover (RE)")]
    [DB(TableName = "velvatix_CRM_TIMETABLE_XXX")]
    [Serializable]
    public class TIMETBL : EBO<TIMETBL>, IDocLink, ISupportScripts
    {
        /// <summary>
        /// REST command name passed to every RESTDataPortal call in the API client region.
        /// </summary>
        public const string APICommand = "velvatix_bo_re_timetbl";
        public const string RecType = "HO";

        #region Business Rules

        /// <summary>
        /// This method is invoked immediately after the IsDirty (et.al) 
        /// is changed. It runs the calculation rules before raising the base notification.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            // Returning before the calculator and base call means no calculation and no change
            // notification is raised while fields are being restored.
            if (_isDeserializing) return;//Ignore calculations and validation during deserializztion
            if (string.IsNullOrEmpty(propertyName)) return;

            #region  Call Calculation Rules defined in JALRATO.BO.Rules
            // Runs before the base notification, so listeners see values the calculator has
            // already derived from this change.
            CalculationRules.Calculator(this, propertyName);
            #endregion
            // Skipped for a null or empty property name, so such a change raises no notification
            // at all.
            base.OnPropertyChanged(propertyName);
        }
        /// <summary>
        /// Add any SPECIFIC rules for this business object, 
        /// other than those defined in the RuleAttribute on property declaration
        /// </summary>
        private void AddSharedCommonRules()
        {
        }

        /// <summary>
        /// Add Data Input Validation Rules here.
        /// </summary>
        protected override void AddBusinessRules()
        {
            base.AddBusinessRules();

            // Rules declared by RuleAttribute on the properties
            foreach (var field in ClassSchema<TIMETBL>._fieldList.Values)
            {
                // Each field flagged Required in the class schema gets a Required rule on its
                // registered property.
                if (field.Required)
                {
                    BusinessRules.AddRule(new Required(FieldManager.GetRegisteredProperty(field.PropertyName)));
                }
                // A regex rule is added only when the schema gives a non-empty pattern; an empty
                // pattern adds nothing.
                if (!string.IsNullOrEmpty(field.RegexPattern))
                {
                    BusinessRules.AddRule(new RegExMatch(FieldManager.GetRegisteredProperty(field.PropertyName), field.RegexPattern));
                }
            }
            // Called last, so object-specific rules are added after the schema-driven ones.
            AddSharedCommonRules();
        }

        #endregion
        /// <summary>
        /// Master entity code for this type; it becomes DTB and is appended to every table and
        /// stored procedure name below.
        /// </summary>
        private static string GetDTB() { return JALRATO.Ctx.EntityInfo.GetMasterEntityCode(typeof(TIMETBL)); }

        #region Factory Methods

        /// <summary>
        /// Parameterless create, reached by DataPortal.Create&lt;TIMETBL&gt;() with no criteria, as
        /// in Fetch and the API create fallback.
        /// </summary>
        [RunLocal]
        [Create]
        private void Create()
        {
            // Set outside the bypass block; DTB is loaded, not set, so it triggers no rules either
            // way.
            DTB = GetDTB();

            // Inside this block the setters skip rule checks, so the empty defaults do not each
            // trigger validation.
            using (BypassPropertyChecks)//Done without checking all business rules
            {
                LineNo = string.Empty;
                Description = string.Empty;
                EffectiveDate = string.Empty;
                HandoverPerson = string.Empty;
                DayType = string.Empty;
                DayOfWeek = string.Empty;
                Date = string.Empty;
                Updated = string.Empty;
                UpdatedBy = string.Empty;
            }
            // Runs every rule once after defaults are in place, so required fields left empty show
            // as broken straight away.
            BusinessRules.CheckRules(); //**Use BypassPropertyChecks if individual checkRules is not required
        }

        /// <summary> Create a new instance of <see cref="TIMETBL"/>. 
        /// In DBA, the PK should have Identity property, so that this method is not abstract
        /// </summary>
        public static async Task<TIMETBL> NewTIMETBLAsync(string pLineNo)
        {
            // Pass parameters to assembly Factory method via a Criteria class
            if (AppConfig.UseAPIDataPortal(typeof(TIMETBL)))
            {
                // The API path skips the existence check below and lets the server decide.
                return await APIDataPortalCreateAsync(new Criteria(pLineNo));
            }
            // Locally, an existing line number is handed to ExceptionThower.BusinessRuleStop
            // before any create is attempted.
            if (await ExistsAsync(pLineNo))
            {
                ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(typeof(TIMETBL).ToString(), pLineNo));
            }
            // The Criteria carries both the line number and DTB into DataPortal_Create.
            return await DataPortal.CreateAsync<TIMETBL>(new Criteria(pLineNo));
        }

        /// <summary> asynchronously Get an object from database based on PK
        /// </summary>
        public static async Task<TIMETBL> GetTIMETBLAsync(string pLineNo)
        {
            // When the type is routed through the API, APIDataPortalFetchAsync returns null if the
            // server sends no data.
            if (AppConfig.UseAPIDataPortal(typeof(TIMETBL)))
            {
                return await APIDataPortalFetchAsync(new Criteria(pLineNo));
            }
            return await DataPortal.FetchAsync<TIMETBL>(new Criteria(pLineNo));
        }

        /// <summary>
        /// Asynchronously Delete an object from database, PK - LineNo. 
        /// Returns the key of the deleted object.
        /// </summary>
        public static async Task<string> DeleteTIMETBLAsync(string pLineNo)
        {
            if (AppConfig.UseAPIDataPortal(typeof(TIMETBL)))
            {
                return await APIDataPortalDeleteAsync(new Criteria(pLineNo));
            }
            // The local path returns the key as passed in, whereas the API path returns the filter
            // string or an empty string.
            await DataPortal.DeleteAsync<TIMETBL>(new Criteria(pLineNo));
            return pLineNo;
        }

        /// <summary>
        /// Asynchronously Determine whether an instance exists or not
        /// </summary>
        public static async Task<bool> ExistsAsync(string pLineNo)
        {
            // A null or empty key returns false without running a query.
            if (string.IsNullOrEmpty(pLineNo)) return false;
            // The key goes through ToInteger before it is placed in the text, and DTB picks the
            // table.
            string cmdText = "SELECT COUNT(*) FROM velvatix_CRM_TIMETABLE_" + GetDTB() + " WHERE LINE_NO = '" + pLineNo.ToInteger() + "'";
            if (AppConfig.UseAPIDataPortal(typeof(TIMETBL)))
            {
                // Both paths run the same count text; any count above zero means the row exists.
                return await RESTDataPortal.GetScalarIntegerAsync(cmdText) > 0;
            }
            return await JALRATO.Database.SQLCommander.GetScalarIntegerAsync(cmdText) > 0;
        }

        /// <summary>
        /// Asynchronously Save the current object. IsDirty property could be used to check 
        /// </summary>
        public async Task<IEditable> SaveBOAsync()
        {
            // Both checks run before ApplyEdit, so a clean or invalid object is stopped without
            // ending its edit level.
            if (!IsDirty) ExceptionThower.BusinessRuleStop(ResStrConst.NotDirty(this));
            if (!IsSavable) ExceptionThower.BusinessRuleStop(ResStrConst.NotSavable(this));
            // Commits any open edit level before saving, as Csla requires for a root object.
            ApplyEdit();
            TIMETBL savedEBO = this;
            if (AppConfig.UseAPIDataPortal(typeof(TIMETBL)))
            {
                savedEBO = await APIDataPortalPostAsync(this);
            }
            else
            {
                // Csla returns a new saved instance; callers must carry on with the returned
                // object, not this one.
                savedEBO = await base.SaveAsync();
            }
            // In batch saving mode the list cache is left as is, so the batch owner has to
            // invalidate it.
            if (!IsBatchSavingMode) TIMETBLInfoList.InvalidateCache();
            return savedEBO;
        }

        /// <summary>
        /// Get a copy of current instance, except the new PK - lineNo. 
        /// Useful when a copy of instance is required, for instance, save-as.
        /// </summary>
        public Task<TIMETBL> CopyBOAsync(string pLineNo)
        {
            // The clone includes the time slots, since they are held in a registered property.
            TIMETBL clone = Clone();
            clone.DTB = JALRATO.Ctx.EntityInfo.GetMasterEntityCode(typeof(TIMETBL));
            clone.LineNo = pLineNo;
            // Marking it new makes the next save an insert, which assigns a new LINE_NO from the
            // stored procedure output.
            clone.MarkNew();
            clone.BusinessRules.CheckRules();
            // ApplyEdit commits edit levels only; the clone stays new and so is still treated as
            // an insert.
            clone.ApplyEdit();//**Mark all fields as clean, check business rules, should be corresponding to save()!
            // All the work is synchronous; the result is wrapped in a completed task to match the
            // async API.
            return System.Threading.Tasks.Task.FromResult(clone);
        }

        #endregion

        #region API Client

        /// <summary>
        /// Asks the server to create a new instance for the criteria filter.
        /// </summary>
        private static async Task<TIMETBL> APIDataPortalCreateAsync(Criteria criteria)
        {
            var reader = await RESTDataPortal.CreateAsync(APICommand, criteria.GetFilter());
            // If the server sends no data, a local default instance from the parameterless Create
            // is used instead.
            var instance = reader != null && reader.Data != null ? Fetch(reader.Data) : DataPortal.Create<TIMETBL>();
            // Marked new on both paths so a later save posts it as an insert.
            instance.MarkNew();
            return instance;
        }

        private static async Task<TIMETBL> APIDataPortalFetchAsync(Criteria criteria)
        {
            // Returns null when the server sends nothing, so callers of GetTIMETBLAsync must check
            // for null.
            var oReader = await RESTDataPortal.FetchAsync<APIBOReader>(APICommand, criteria.GetFilter());
            if (oReader != null && oReader.Data != null)
            {
                var pRoot = Fetch(oReader.Data);
                pRoot.MarkOld();
                return pRoot;
            }
            return null;
        }

        /// <summary>
        /// Builds a default instance and overwrites its fields from the server dictionary; each
        /// caller then sets the new or old state.
        /// </summary>
        private static TIMETBL Fetch(Dictionary<string, object> pDic)
        {
            var instance = DataPortal.Create<TIMETBL>();
            // Field values come from the key/value dictionary returned by the server.
            JsonSerialization.PopulateObjectData(instance, pDic);
            return instance;
        }

        /// <summary>
        /// The saved state returned by the server replaces the local object and is marked old, so
        /// the next save is an update.
        /// </summary>
        private static async Task<TIMETBL> APIDataPortalPostAsync(BusinessBase pBO)
        {
            APIBOReader oReader = await RESTDataPortal.SaveAsync(APICommand, pBO);
            if (oReader != null && oReader.Data != null)
            {
                var pRoot = Fetch(oReader.Data);
                pRoot.MarkOld();
                AlertService.Alert(oReader.Message);
                return pRoot;
            }
            // With no data returned, the posted object itself is returned without being marked
            // old.
            return pBO as TIMETBL;
        }

        private static async Task<string> APIDataPortalDeleteAsync(Criteria criteria)
        {
            var oDataReader = await RESTDataPortal.DeleteAsync(APICommand, criteria.GetFilter());
            if (oDataReader != null)
            {
                AlertService.Alert(oDataReader.Message);
                return criteria.GetFilter().ToParametersString();
            }
            // An empty string signals that no reply came back from the server.
            return string.Empty;
        }

        #endregion

        #region Data Portal Methods

        /// <summary>
        /// RunLocal keeps creation on the client, so no server trip is needed just to set defaults.
        /// </summary>
        [RunLocal]
        [Create]
        private void DataPortal_Create(Criteria criteria)
        {
            // DTB comes from the criteria, which took it from GetDTB when the criteria was built.
            DTB = criteria.DB;

            using (BypassPropertyChecks)
            {
                LineNo = criteria.LineNo;
                Description = string.Empty;
                EffectiveDate = string.Empty;
                HandoverPerson = string.Empty;
                DayType = string.Empty;
                DayOfWeek = string.Empty;
                Date = string.Empty;
                Updated = string.Empty;
                UpdatedBy = string.Empty;
            }
            // Checked after the bypass block ends, as in the parameterless Create.
            BusinessRules.CheckRules();
        }

        /// <summary>
        /// Opens a connection for the fetch and disposes it when the read ends.
        /// </summary>
        private void DataPortal_Fetch(Criteria criteria)
        {
            // Must be set before ExecuteFetch, because DTB names the table being read.
            DTB = criteria.DB;
            using (var cn = JALRATO.Database.ConnectionFactory.GetDBConnection(true))
            {
                ExecuteFetch(cn, criteria);
            }
        }

        /// <summary>
        /// Reads at most one row; if no row matches, the object keeps its unset defaults.
        /// </summary>
        private void ExecuteFetch(System.Data.IDbConnection cn, Criteria criteria)
        {
            using (var cm = cn.CreateSQLCommand(System.Data.CommandType.Text))
            {
                cm.SetDBCommand(System.Data.CommandType.Text, "SELECT * FROM velvatix_CRM_TIMETABLE_" + DTB + " WHERE LINE_NO = " + criteria.LineNo);
                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    // Only the first row is loaded; a missing row is not reported here.
                    if (dr.Read())
                    {
                        FetchObject(dr);
                    }
                }
            }
        }

        /// <summary>
        /// Loads fields with LoadProperty so no rules, calculations or dirty flags fire while
        /// reading.
        /// </summary>
        private void FetchObject(SafeDataReader dr)
        {
            using (BypassPropertyChecks)
            {
                // LINE_NO is held as an int; the string LineNo property converts it on read.
                LoadProperty(LineNoProperty, dr.GetInt32("LINE_NO"));
                LoadProperty(DescriptionProperty, dr.GetString("DESCRIPTION").TrimEnd());
                // Dates are stored as integers and converted into SmartDate values on load.
                LoadPropertyConvert<SmartDate, int>(EffectiveDateProperty, dr.GetInt32("EFFECTIVE_DATE"));
                // The handover person is read from the CODE column.
                LoadProperty(HandoverPersonProperty, dr.GetString("CODE").TrimEnd());
                LoadProperty(DayTypeProperty, dr.GetString("DAY_TYPE").TrimEnd());
                LoadProperty(DayOfWeekProperty, dr.GetString("DAY_OF_WEEK").TrimEnd());
                LoadPropertyConvert<SmartDate, int>(DateProperty, dr.GetInt32("DATE"));
                LoadPropertyConvert<SmartDate, int>(UpdatedProperty, dr.GetInt32("UPDATED"));
                LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());

                // Slot data is decompressed, parsed as XML, and each ts element becomes one
                // TimeSlot.
                string timeSlotsData = dr.GetString("TIME_SLOTS");
                try
                {
                    // Descendants finds ts elements at any depth under the root.
                    foreach (var element in XElement.Parse(Compressor.Decompress(timeSlotsData)).Descendants("ts"))
                    {
                        TimeSlot slot = TimeSlot.FromXML(element);
                        TimeSlots.Add(slot);
                    }
                }
                catch (Exception ex)
                {
                    // Unreadable slot data is not loaded as no slots, which a save would store over it
                    throw new InvalidOperationException("The time slots of time table " + LineNo + " cannot be read.", ex);
                }
            }
        }

        /// <summary>
        /// Csla calls this for a new object; it opens a connection and hands it to ExecuteInsert.
        /// </summary>
        protected override void DataPortal_Insert()
        {
            using (var cn = JALRATO.Database.ConnectionFactory.GetDBConnection(true))
            {
                ExecuteInsert(cn);
            }
        }

        /// <summary>
        /// Inserts through the DTB-specific stored procedure, then takes the key the database
        /// assigns.
        /// </summary>
        private void ExecuteInsert(System.Data.IDbConnection cn)
        {
            using (var cm = cn.CreateSQLCommand(System.Data.CommandType.Text))
            {
                cm.SetDBCommand(System.Data.CommandType.StoredProcedure, "velvatix_TIMETBL_" + DTB + "_Insert");
                // LINE_NO is an output parameter, so the value sent in is replaced by the identity
                // the procedure returns.
                cm.Parameters.AddWithValue("@LINE_NO", LineNo.ToInteger()).Direction = System.Data.ParameterDirection.Output;
                AddInsertParameters(cm);
                cm.ExecuteNonQuery();
                // Writing LineNo here gives the saved object its database key.
                LineNo = cm.GetReturnIdAsInteger("@LINE_NO").ToString();
            }
        }

        /// <summary>
        /// Shared by insert and update, so both write the same column set.
        /// </summary>
        private void AddInsertParameters(System.Data.IDbCommand cm)
        {
            cm.Parameters.AddWithValue("@DESCRIPTION", ReadProperty(DescriptionProperty));
            cm.Parameters.AddWithValue("@EFFECTIVE_DATE", ReadPropertyConvert<SmartDate, int>(EffectiveDateProperty));
            cm.Parameters.AddWithValue("@CODE", ReadProperty(HandoverPersonProperty));
            cm.Parameters.AddWithValue("@DAY_TYPE", ReadProperty(DayTypeProperty));
            cm.Parameters.AddWithValue("@DAY_OF_WEEK", ReadProperty(DayOfWeekProperty));
            cm.Parameters.AddWithValue("@DATE", ReadPropertyConvert<SmartDate, int>(DateProperty));
            // Always writes today's date and the current user code, not the Updated or UpdatedBy
            // property values.
            cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
            cm.Parameters.AddWithValue("@UPDATED_BY", UserInfo.CurrentUserCode);

            // Slots are written as a slots element holding each slot's own XML, in list order.
            var slots = new XElement("slots");
            foreach (TimeSlot slot in TimeSlots)
            {
                slots.Add(slot.ToXML());
            }
            // An empty list still writes an empty slots element.
            cm.Parameters.AddWithValue("@TIME_SLOTS", slots.ToString());
        }

        /// <summary>
        /// Updates the row whose LINE_NO is the current key, with the same parameters as insert.
        /// </summary>
        protected override void DataPortal_Update()
        {
            using (var cn = JALRATO.Database.ConnectionFactory.GetDBConnection(true))
            {
                using (var cm = cn.CreateSQLCommand(System.Data.CommandType.Text))
                {
                    cm.SetDBCommand(System.Data.CommandType.StoredProcedure, "velvatix_TIMETBL_" + DTB + "_Update");
                    // Here LINE_NO is an input parameter, because the key already exists.
                    cm.Parameters.AddWithValue("@LINE_NO", LineNo.ToInteger());
                    AddInsertParameters(cm);
                    cm.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Deletes by key without fetching the object first.
        /// </summary>
        private void DataPortal_Delete(Criteria criteria)
        {
            // DTB is taken from the criteria, because no fetch has set it on this instance.
            DTB = criteria.DB;
            using (var cn = JALRATO.Database.ConnectionFactory.GetDBConnection(true))
            {
                using (var cm = cn.CreateSQLCommand(System.Data.CommandType.Text))
                {
                    cm.CommandText = "DELETE FROM velvatix_CRM_TIMETABLE_" + DTB + " WHERE LINE_NO = " + criteria.LineNo + " ";
                    cm.ExecuteNonQuery();
                }
            }
        }

        #endregion
		
		#region Data Access Methods

        /// <summary>
        /// Primary key; hidden in the grid and settable only from inside the class.
        /// </summary>
        [DataObjectField(true, true)]
        [CellInfo(Hidden = true)]
        public string LineNo //PK
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return GetPropertyConvert<int, string>(LineNoProperty); }
            // The string is turned into the stored int through ToInteger.
            private set { LoadProperty(LineNoProperty, value.ToInteger()); }
        }

        /// <summary>
        /// Public registration for the private DTB property; it is only loaded, never set through
        /// rules.
        /// </summary>
        public static readonly PropertyInfo<string> DTBProperty = RegisterProperty<string>(c => c.DTB, string.Empty);
        private string DTB
        {
            get { return ReadProperty(DTBProperty); }
            set { LoadProperty(DTBProperty, value); }
        }

        /// <summary>
        /// Registered as int although LineNo is exposed as a string; the property accessors convert
        /// between them.
        /// </summary>
        public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);

        public static readonly PropertyInfo<string> DescriptionProperty = RegisterProperty<string>(c => c.Description);
        [CellInfo(GroupName ="Description")]
        public string Description
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return GetProperty(DescriptionProperty); }
            set { SetProperty(DescriptionProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> EffectiveDateProperty = RegisterProperty<SmartDate>(c => c.EffectiveDate);
        [CellInfo("Calendar", GroupName = "Description", Tips = "The date when this time table come into effect")]
        [Rule(Required = true)]
        public string EffectiveDate
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return GetProperty(EffectiveDateProperty).Text; }
            set { SetPropertyConvert<SmartDate, string>(EffectiveDateProperty, value); }
        }

        public static readonly PropertyInfo<string> HandoverPersonProperty = RegisterProperty<string>(c => c.HandoverPerson);
        [CellInfo("velvatix.BO.RE.HandOverPerson", GroupName ="Lookup Criteria", Tips = "The employee code of the handover person")]
        public string HandoverPerson
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return GetProperty(HandoverPersonProperty); }
            set { SetProperty(HandoverPersonProperty, value); }
        }

        public static readonly PropertyInfo<string> DayTypeProperty = RegisterProperty<string>(c => c.DayType);
        [CellInfo(ControlType = CtrlType.RangeList, GroupName ="Lookup Criteria", Tips = "The day type a.k.a Working Day/ Weekend/ Holiday, which this table apply to")]
        public string DayType
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return GetProperty(DayTypeProperty); }
            set { SetProperty(DayTypeProperty, value); }
        }

        public static readonly PropertyInfo<string> DayOfWeekProperty = RegisterProperty<string>(c => c.DayOfWeek);
        [CellInfo(ControlType = CtrlType.RangeList, GroupName ="Lookup Criteria", Tips = "The day of Week a.k.a MON/TUE/WED/THU/FRI/STA/SUN, which this table apply to")]
        public string DayOfWeek
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return GetProperty(DayOfWeekProperty); }
            set { SetProperty(DayOfWeekProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> DateProperty = RegisterProperty<SmartDate>(c => c.Date);
        [CellInfo("Calendar", GroupName = "Lookup Criteria", Tips = "The exact date, which this table apply to")]
        public string Date
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return GetProperty(DateProperty).Text; }
            set { SetPropertyConvert<SmartDate, string>(DateProperty, value); }
        }

        /// <summary>
        /// Default is an empty SmartDate, so Updated reads as that date's text until a row is
        /// loaded.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, string.Empty, new SmartDate());
        public string Updated
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return GetProperty(UpdatedProperty).Text; }
            private set { LoadPropertyConvert<SmartDate, string>(UpdatedProperty, value); }
        }

        public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);
        public string UpdatedBy
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return GetProperty(UpdatedByProperty); }
            private set { LoadProperty(UpdatedByProperty, value); }
        }
       
		/// <summary>
		/// Registered as lazy-loaded; the getter creates an empty list on first access.
		/// </summary>
		public static readonly PropertyInfo<ExtendedBindingList<TimeSlot>> TimeSlotsProperty = RegisterProperty<ExtendedBindingList<TimeSlot>>(c => c.TimeSlots, RelationshipTypes.LazyLoad);
        /// <summary>
        /// Get a child list property in display member NOT suitable for GUI editing
        /// </summary>
        [TableRangeInfo("TimeSlots")]
        public ExtendedBindingList<TimeSlot> TimeSlots
        {
            get
            {
                // If neither create nor fetch has put a list in the field, an empty one is created
                // so callers never get null.
                if (!FieldManager.FieldExists(TimeSlotsProperty))//Check if Create or Fetch method has been called
                {
                    TimeSlots = new ExtendedBindingList<TimeSlot>();
                }
                return GetProperty(TimeSlotsProperty);
            }
            private set
            {
                // LoadProperty stores the list without running rules; the change is then announced
                // explicitly.
                LoadProperty(TimeSlotsProperty, value);
                OnPropertyChanged(TimeSlotsProperty);
            }
        }

        /// <summary>
        /// Valid only if all the time slots are valid as well
        /// </summary>
        [Browsable(false)]
        public override bool IsValid => base.IsValid && TimeSlots.IsValid();
        /// <summary>
        /// A change inside any time slot makes the whole object dirty, so editing only slots still
        /// allows SaveBOAsync.
        /// </summary>
        [Browsable(false)]
        public override bool IsDirty => base.IsDirty || TimeSlots.IsDirty();

        #endregion
        #region Presentation Methods

        /// <summary>
        /// Be careful for primitive data type returned from property, sometimes, it might be "null" ***
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return LineNo.TrimEnd();
        }
        #endregion
        /// <summary>
        /// Reference is the doc type, a hash and the key, e.g. "&lt;doc type&gt;#12".
        /// </summary>
        string IDocLink.GetDocLinkRef()
        {
            return $"{((IDocLink)this).GetDocType()}#{LineNo}";
        }

        /// <summary>
        /// The doc type is the last segment of this type's editable class name.
        /// </summary>
        string IDocLink.GetDocType()
        {
            return this.GetType().ToEditableClassName().Leaf();
        }

        #region JSON CheckList Generation
        /// <summary>
        /// Defines the row button that calls GenerateTimeSlots by name, so the string must match
        /// that method's name.
        /// </summary>
        UITasks GenerateList_Imp()
        {
            var Tasks = new UITasks(this) { CaptionKey = "Generate Time-Slots", ButtonLocation = ScriptButtonLocation.Row };
            // ActionType.Update marks the call as one that changes this object.
            Tasks.AddCallMethod(ActionType.Update, "GenerateTimeSlots");
            return Tasks;
        }

        /// <summary>
        /// Builds the survey definition with three questions numbered 001 to 003: start time, end
        /// time and slot duration.
        /// </summary>
        private static string GetConfirmXML()
        {
            var testXml = XElement.Parse("<survey><SURVEY_ID>TimeSlot</SURVEY_ID><TITLE>Generation rules</TITLE><NAME>Select Criteria</NAME><Questions>"
                + "   <question>"
                + "         <LINE_NO>001</LINE_NO>"
                + " <SORTING_NO></SORTING_NO>"
                + " <DATASOURCE_URL>Hour</DATASOURCE_URL>"
                + " <MULTI_VALUE>False</MULTI_VALUE>"
                + " <QUESTION_TYPE></QUESTION_TYPE>"
                + " <GROUP_NAME></GROUP_NAME>"
                + "         <QUESTION>Select the Start Time</QUESTION>"
                + "   </question>"
                + "   <question>"
                + "         <LINE_NO>002</LINE_NO><SORTING_NO></SORTING_NO><DATASOURCE_URL>Hour</DATASOURCE_URL>"
                + " <MULTI_VALUE>False</MULTI_VALUE><QUESTION>Select the Ending Time</QUESTION>"
                + "   </question>"
                + "   <question>"
                + "         <LINE_NO>003</LINE_NO><SORTING_NO>03</SORTING_NO><DATASOURCE_URL>Hour</DATASOURCE_URL><QUESTION>Enter a slot duration, default is defined in velvatix.BO.RE.RED</QUESTION>"
                + "         <EXPLANATION>Select time</EXPLANATION>"
                + "   </question>"
                + "</Questions></survey>").ToString();
            // Parsing then serialising checks the literal is well-formed XML and returns it as
            // text.
            return testXml;
        }

        /// <summary>
        /// Appends slots to the existing list; slots already in the list are kept, and numbering
        /// continues from their count.
        /// </summary>
        async Task GenerateTimeSlots()
        {
            // Defaults shown in the survey; the same keys and values are used again when the
            // answers are read back.
            var answers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "Q001","8:00" },
                { "Q002","17:00" },
                { "Q003","1:30" }
            };

            // A null result means the survey gave no answers, and nothing is added.
            var surveyResult = await SurveyService.SurveyByXMLAsync(GetConfirmXML(), answers);
            if (surveyResult != null)
            {
                // Any answer that is missing falls back to the same default that was shown.
                SmartTime startTime = new SmartTime(surveyResult.GetValueByKey("Q001", "8:00"));
                SmartTime endTime = new SmartTime(surveyResult.GetValueByKey("Q002", "17:00"));
                SmartDuration duration = new SmartDuration(surveyResult.GetValueByKey("Q003", "1:30"));
                // slotStart marks the end of the current slot; with 8:00 to 17:00 and 90 minutes
                // it starts at 9:30.
                var slotStart = startTime.Date.AddMinutes(duration.TotalMinutes);
                // With three existing slots the new ones are numbered from 4 upward.
                int _NO = TimeSlots.Count();
                // A slot is added only when its end fits by the end time; with 8:00 to 17:00 and
                // 90 minutes, six slots are made, ending at 9:30, 11:00, 12:30, 14:00, 15:30 and
                // 17:00. With a two-hour duration the last slot is 14:00 to 16:00, and 16:00 to
                // 17:00 is left without a slot.
                while (slotStart <= endTime.Date)
                {
                    _NO++;
                    // The start is the end minus one duration; the end is passed in as text.
                    TimeSlot slot = DataPortal.Create<TimeSlot>("T", slotStart.AddMinutes(-duration.TotalMinutes), slotStart.ToString());
                    if (slot != null)
                    {
                        slot.No = _NO;
                        TimeSlots.Add(slot);
                        // MarkDirty runs only if the object is not already dirty, so the first
                        // slot added enables saving.
                        if (!IsDirty) MarkDirty();
                    }
                    // Moves the end forward one duration; the loop stops once it passes the end
                    // time.
                    slotStart = slotStart.AddMinutes(duration.TotalMinutes);
                }
            }
        }

        /// <summary>
        /// Scripts available for this object, by name.
        /// </summary>
        Dictionary<string, UITasks> ISupportScripts.GetScriptDictionary()
        {
            // Keys are case-insensitive, so script names match regardless of case.
            return new Dictionary<string, UITasks>(StringComparer.OrdinalIgnoreCase)
            {
                { "GenerateTimeSlots",GenerateList_Imp() }
            };
        }
        #endregion

        #region Criteria

        /// <summary>
        /// Carries the key and DTB to the data portal methods and builds the REST filter.
        /// </summary>
        [Serializable]
        private class Criteria : CRB<Criteria>
        {
            /// <summary>
            /// Holds the key as an int, so it is normalised on the way in.
            /// </summary>
            public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
            public string LineNo
            {
                get { return ReadProperty(LineNoProperty).ToString(); }
                set { LoadProperty(LineNoProperty, value.ToInteger()); }
            }

            internal Criteria(string pLineNo)
            {
                // DB is fixed at construction, so every data portal method gets the current master
                // entity code.
                DB = GetDTB();
                LineNo = pLineNo;
            }

            /// <summary>
            /// The REST filter has one case-insensitive LineNo entry holding the normalised key.
            /// </summary>
            internal Dictionary<string, string> GetFilter()
            {
                return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                {
                    { "LineNo", LineNo.ToString() }
                };
            }

            public override string ToString()
            {
                return LineNo.TrimEnd();
            }
        }

        #endregion

    }
}
