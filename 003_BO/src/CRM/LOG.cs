/*
 * Defines an editable record for one row of a CRM log table, whose name is built from a fixed
 * prefix plus a database code held in DTB. Most values are stored in typed form (SmartDate,
 * SmartTime, SmartInt32, SmartFloat, int) but exposed to callers as strings, and setters convert
 * the text on the way in. Each static factory method calls AppConfig.UseAPIDataPortal and then
 * takes one of two paths. The REST path builds objects locally from a returned dictionary and
 * marks them new or old itself. The data portal path runs the DataPortal_ methods below, which
 * read with SQL text and write through insert and update stored procedures, with the nested
 * Criteria carrying the line number and database code. SaveBOAsync is the entry point for
 * persisting edits and clears the LOGInfoList cache afterwards unless batch saving is on.
 */
using Csla;
using Csla.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.ComponentModel;
using System.Threading.Tasks;
using JALRATO.API;
using JALRATO.BO.Rules;
using static JALRATO.Ctx;
using JALRATO.CORE;
using JALRATO.CORE.Annotation;
using JALRATO.Database;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Helper.Exceptions;
using JALRATO.Interfaces;
using JALRATO.Services.UI;
using JALRATO.SmartData;
using JALRATO.BO.Serializer;
using SmartDate = JALRATO.SmartData.SmartDate;

namespace JALRATO.BO.CRM {
    [Serializable]
    [PhoebusCommand(Desc = "CRM Log")]
    [DB(TableName = "pbs_CRM_LOG_XXX")]
    public class LOG : EBO<LOG>, IEditable, IDocLink, ISupportQueryInfoList {

        #region Call Back System Function
        /// <summary>
        /// Command name passed to RESTDataPortal by every API helper in this class (create, fetch,
        /// save, delete), so changing it redirects all four together.
        /// </summary>
        public const string APICommand = "pbs_bo_crm_log";
        /// <summary>
        /// Runs CalculationRules.Calculator for the changed property before raising the base
        /// notification, so derived values are already updated when listeners react. Nothing
        /// happens while deserializing. A null or empty property name returns early, so such a
        /// notification neither runs calculations nor reaches the base class.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName) {
            if (_isDeserializing) return;
            if (string.IsNullOrEmpty(propertyName)) return;
            CalculationRules.Calculator(this, propertyName);
            base.OnPropertyChanged(propertyName);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Database code used to build table and procedure names such as pbs_CRM_LOG_{DTB}. It is
        /// filled by Create, DataPortal_Create, DataPortal_Fetch, DataPortal_Delete and
        /// CopyBOAsync, and it must be set before any SQL here runs. It uses
        /// ReadProperty/LoadProperty, so it skips rules and change notification.
        /// </summary>
        public static readonly PropertyInfo<string> DTBProperty = RegisterProperty<string>(c => c.DTB, string.Empty);
        internal string DTB {
            get { return ReadProperty(DTBProperty); }
            set { LoadProperty(DTBProperty, value); }
        }

        /// <summary>
        /// Key of the row, held as int but exposed as text. The DataObjectField attribute marks it
        /// as primary key and identity. The setter is private, so only creation, copying and the
        /// insert read-back change it.
        /// </summary>
        public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
        [DataObjectField(primaryKey: true, isIdentity: true)]
        [CellInfo(Hidden = true)]
        public string LineNo {
            // Converts the stored int to text on each read, so a stored 12 comes back as "12".
            get { return GetPropertyConvert<int, string>(LineNoProperty); }
            // Loads rather than sets, so assigning the key raises no change notification and runs
            // no calculation rules.
            private set { LoadProperty(LineNoProperty, value.ToInteger()); }
        }

        public static readonly PropertyInfo<string> LogTypeProperty = RegisterProperty<string>(c => c.LogType);
        [CellInfo(GroupName = "Log Info", Tips = "Log type")]
        public string LogType {
            get { return GetProperty(LogTypeProperty); }
            set { SetProperty(LogTypeProperty, value); }
        }

        /// <summary>
        /// Stored as SmartDate and exposed as its Text. The Rule(Required) attribute marks it
        /// mandatory, which AddBusinessRules turns into a Csla Required rule when the schema
        /// reports the field as required.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> LogDateProperty = RegisterProperty<SmartDate>(c => c.LogDate);
        [CellInfo("Calendar", GroupName = "Log Info", Tips = "Log date")]
        [Rule(Required = true)]
        public string LogDate {
            get { return GetProperty(LogDateProperty).Text; }
            // SetPropertyConvert turns the incoming text into a SmartDate, so what is read back is
            // SmartDate's text form, not necessarily the exact string assigned.
            set { SetPropertyConvert<SmartDate, string>(LogDateProperty, value); }
        }

        /// <summary>
        /// Same pattern as LogDate but with SmartTime, and also marked required.
        /// </summary>
        public static readonly PropertyInfo<SmartTime> LogTimeProperty = RegisterProperty<SmartTime>(c => c.LogTime);
        [CellInfo("HOUR", GroupName = "Log Info", Tips = "Log time")]
        [Rule(Required = true)]
        public string LogTime {
            get { return GetProperty(LogTimeProperty).Text; }
            set { SetPropertyConvert<SmartTime, string>(LogTimeProperty, value); }
        }

        public static readonly PropertyInfo<string> LogObjectProperty = RegisterProperty<string>(c => c.LogObject);
        [CellInfo(GroupName = "Log Info", Tips = "Log object")]
        public string LogObject {
            get { return GetProperty(LogObjectProperty); }
            set { SetProperty(LogObjectProperty, value); }
        }

        /// <summary>
        /// Marked required; DataPortal_Create leaves it empty, so a freshly created log stays
        /// unsavable until a message is entered.
        /// </summary>
        public static readonly PropertyInfo<string> LogMessageProperty = RegisterProperty<string>(c => c.LogMessage);
        [CellInfo(GroupName = "Log Info", Tips = "Log message")]
        [Rule(Required = true)]
        public string LogMessage {
            get { return GetProperty(LogMessageProperty); }
            set { SetProperty(LogMessageProperty, value); }
        }

        public static readonly PropertyInfo<string> DescriptnProperty = RegisterProperty<string>(c => c.Descriptn);
        [CellInfo(GroupName = "Log Info", Tips = "Description")]
        public string Descriptn {
            get { return GetProperty(DescriptnProperty); }
            set { SetProperty(DescriptnProperty, value); }
        }

        public static readonly PropertyInfo<string> PriorityProperty = RegisterProperty<string>(c => c.Priority);
        [CellInfo(GroupName = "Log Info", Tips = "Priority")]
        public string Priority {
            get { return GetProperty(PriorityProperty); }
            set { SetProperty(PriorityProperty, value); }
        }

        /// <summary>
        /// Integer identifiers (BphNo, FormDataId, LeadId, ProspectId, TaskId) follow one pattern.
        /// The setter converts text with ToInteger before storing it in the SmartInt32 field, and
        /// the getter converts back to text.
        /// </summary>
        public static readonly PropertyInfo<SmartInt32> BphNoProperty = RegisterProperty<SmartInt32>(c => c.BphNo);
        [CellInfo(GroupName = "Batch posting Info", Tips = "Batch posting no")]
        public string BphNo {
            get { return GetPropertyConvert<SmartInt32, string>(BphNoProperty); }
            set { SetProperty(BphNoProperty, value.ToInteger()); }
        }

        public static readonly PropertyInfo<SmartInt32> FormDataIdProperty = RegisterProperty<SmartInt32>(c => c.FormDataId);
        [CellInfo( GroupName = "Other Info", Tips = "From Data ID")]
        public string FormDataId {
            get { return GetPropertyConvert<SmartInt32, string>(FormDataIdProperty); }
            set { SetProperty(FormDataIdProperty, value.ToInteger()); }
        }

        public static readonly PropertyInfo<SmartInt32> LeadIdProperty = RegisterProperty<SmartInt32>(c => c.LeadId);
        /// <summary>
        /// The first CellInfo argument names the object this value is looked up from. Only the
        /// integer id is stored here.
        /// </summary>
        [CellInfo("pbs.BO.CRM.LEAD", GroupName = "Log Info", Tips = "Lead Id. Lookup from CRM.LEAD")]
        public string LeadId {
            get { return GetPropertyConvert<SmartInt32, string>(LeadIdProperty); }
            set { SetProperty(LeadIdProperty, value.ToInteger()); }
        }



        public static readonly PropertyInfo<SmartInt32> ProspectIdProperty = RegisterProperty<SmartInt32>(c => c.ProspectId);
        [CellInfo("pbs.BO.CRM.PROS", GroupName = "Log Info", Tips = "Log type")]
        public string ProspectId {
            get { return GetPropertyConvert<SmartInt32, string>(ProspectIdProperty); }
            set { SetProperty(ProspectIdProperty, value.ToInteger()); }
        }

        /// <summary>
        /// Customer code is held as plain text. UpdateCustomerCodeForProspect rewrites this column
        /// directly in the table for every row with a given prospect.
        /// </summary>
        public static readonly PropertyInfo<string> CustomerCodeProperty = RegisterProperty<string>(c => c.CustomerCode);
        [CellInfo("pbs.BO.CRM.CUS", GroupName = "Log Info", Tips = "Customer code")]
        public string CustomerCode {
            get { return GetProperty(CustomerCodeProperty); }
            set { SetProperty(CustomerCodeProperty, value); }
        }

        public static readonly PropertyInfo<string> NextActionProperty = RegisterProperty<string>(c => c.NextAction);
        [CellInfo(GroupName = "Log Info", Tips = "Next action")]
        public string NextAction {
            get { return GetProperty(NextActionProperty); }
            set { SetProperty(NextActionProperty, value); }
        }

        public static readonly PropertyInfo<SmartInt32> TaskIdProperty = RegisterProperty<SmartInt32>(c => c.TaskId);
        [CellInfo(GroupName = "Log Info", Tips = "Task Id")]
        public string TaskId {
            get { return GetPropertyConvert<SmartInt32, string>(TaskIdProperty); }
            set { SetProperty(TaskIdProperty, value.ToInteger()); }
        }

        public static readonly PropertyInfo<string> AssignedToProperty = RegisterProperty<string>(c => c.AssignedTo);
        [CellInfo(GroupName = "Log Info", Tips = "Assigned to")]
        public string AssignedTo {
            get { return GetProperty(AssignedToProperty); }
            set { SetProperty(AssignedToProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> AssignedDateProperty = RegisterProperty<SmartDate>(c => c.AssignedDate);
        [CellInfo("Calendar", GroupName = "Log Info", Tips = "Assigned date")]
        public string AssignedDate {
            get { return GetProperty(AssignedDateProperty).Text; }
            set { SetPropertyConvert<SmartDate, string>(AssignedDateProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> DeadlineProperty = RegisterProperty<SmartDate>(c => c.Deadline);
        [CellInfo("Calendar", GroupName = "Log Info", Tips = "Deadline")]
        public string Deadline {
            get { return GetProperty(DeadlineProperty).Text; }
            set { SetPropertyConvert<SmartDate, string>(DeadlineProperty, value); }
        }

        public static readonly PropertyInfo<SmartTime> ReminderTimeProperty = RegisterProperty<SmartTime>(c => c.ReminderTime);
        [CellInfo("HOUR", GroupName = "Log Info", Tips = "Reminder time")]
        public string ReminderTime {
            get { return GetProperty(ReminderTimeProperty).Text; }
            set { SetPropertyConvert<SmartTime, string>(ReminderTimeProperty, value); }
        }

        public static readonly PropertyInfo<string> NotesProperty = RegisterProperty<string>(c => c.Notes);
        [CellInfo(GroupName = "Log Info", Tips = "Notes")]
        public string Notes {
            get { return GetProperty(NotesProperty); }
            set { SetProperty(NotesProperty, value); }
        }

        public static readonly PropertyInfo<string> SeminarCodeProperty = RegisterProperty<string>(c => c.SeminarCode);
        [CellInfo(GroupName = "Log Info", Tips = "Seminar code")]
        public string SeminarCode {
            get { return GetProperty(SeminarCodeProperty); }
            set { SetProperty(SeminarCodeProperty, value); }
        }

        /// <summary>
        /// Ten free-text analysis fields, NcLg0 to NcLg9, follow. Each maps one-to-one to the
        /// NC_LG0 to NC_LG9 columns in FetchObject and AddInsertParameters.
        /// </summary>
        public static readonly PropertyInfo<string> NcLg0Property = RegisterProperty<string>(c => c.NcLg0);
        [CellInfo(GroupName = "Analysis")]
        public string NcLg0 {
            get { return GetProperty(NcLg0Property); }
            set { SetProperty(NcLg0Property, value); }
        }

        public static readonly PropertyInfo<string> NcLg1Property = RegisterProperty<string>(c => c.NcLg1);
        [CellInfo(GroupName = "Analysis")]
        public string NcLg1 {
            get { return GetProperty(NcLg1Property); }
            set { SetProperty(NcLg1Property, value); }
        }

        public static readonly PropertyInfo<string> NcLg2Property = RegisterProperty<string>(c => c.NcLg2);
        [CellInfo(GroupName = "Analysis")]
        public string NcLg2 {
            get { return GetProperty(NcLg2Property); }
            set { SetProperty(NcLg2Property, value); }
        }

        public static readonly PropertyInfo<string> NcLg3Property = RegisterProperty<string>(c => c.NcLg3);
        [CellInfo(GroupName = "Analysis")]
        public string NcLg3 {
            get { return GetProperty(NcLg3Property); }
            set { SetProperty(NcLg3Property, value); }
        }

        public static readonly PropertyInfo<string> NcLg4Property = RegisterProperty<string>(c => c.NcLg4);
        [CellInfo(GroupName = "Analysis")]
        public string NcLg4 {
            get { return GetProperty(NcLg4Property); }
            set { SetProperty(NcLg4Property, value); }
        }

        public static readonly PropertyInfo<string> NcLg5Property = RegisterProperty<string>(c => c.NcLg5);
        [CellInfo(GroupName = "Analysis")]
        public string NcLg5 {
            get { return GetProperty(NcLg5Property); }
            set { SetProperty(NcLg5Property, value); }
        }

        public static readonly PropertyInfo<string> NcLg6Property = RegisterProperty<string>(c => c.NcLg6);
        [CellInfo(GroupName = "Analysis")]
        public string NcLg6 {
            get { return GetProperty(NcLg6Property); }
            set { SetProperty(NcLg6Property, value); }
        }

        public static readonly PropertyInfo<string> NcLg7Property = RegisterProperty<string>(c => c.NcLg7);
        [CellInfo(GroupName = "Analysis")]
        public string NcLg7 {
            get { return GetProperty(NcLg7Property); }
            set { SetProperty(NcLg7Property, value); }
        }

        public static readonly PropertyInfo<string> NcLg8Property = RegisterProperty<string>(c => c.NcLg8);
        [CellInfo(GroupName = "Analysis")]
        public string NcLg8 {
            get { return GetProperty(NcLg8Property); }
            set { SetProperty(NcLg8Property, value); }
        }

        public static readonly PropertyInfo<string> NcLg9Property = RegisterProperty<string>(c => c.NcLg9);
        [CellInfo(GroupName = "Analysis")]
        public string NcLg9 {
            get { return GetProperty(NcLg9Property); }
            set { SetProperty(NcLg9Property, value); }
        }

        /// <summary>
        /// Five extended text fields, ExtDesc0 to ExtDesc4, mapped to EXT_DESC0 to EXT_DESC4.
        /// </summary>
        public static readonly PropertyInfo<string> ExtDesc0Property = RegisterProperty<string>(c => c.ExtDesc0);
        [CellInfo(GroupName = "Extended Descriptin")]
        public string ExtDesc0 {
            get { return GetProperty(ExtDesc0Property); }
            set { SetProperty(ExtDesc0Property, value); }
        }

        public static readonly PropertyInfo<string> ExtDesc1Property = RegisterProperty<string>(c => c.ExtDesc1);
        [CellInfo(GroupName = "Extended Descriptin")]
        public string ExtDesc1 {
            get { return GetProperty(ExtDesc1Property); }
            set { SetProperty(ExtDesc1Property, value); }
        }

        public static readonly PropertyInfo<string> ExtDesc2Property = RegisterProperty<string>(c => c.ExtDesc2);
        [CellInfo(GroupName = "Extended Descriptin")]
        public string ExtDesc2 {
            get { return GetProperty(ExtDesc2Property); }
            set { SetProperty(ExtDesc2Property, value); }
        }

        public static readonly PropertyInfo<string> ExtDesc3Property = RegisterProperty<string>(c => c.ExtDesc3);
        [CellInfo(GroupName = "Extended Descriptin")]
        public string ExtDesc3 {
            get { return GetProperty(ExtDesc3Property); }
            set { SetProperty(ExtDesc3Property, value); }
        }

        public static readonly PropertyInfo<string> ExtDesc4Property = RegisterProperty<string>(c => c.ExtDesc4);
        [CellInfo(GroupName = "Extended Descriptin")]
        public string ExtDesc4 {
            get { return GetProperty(ExtDesc4Property); }
            set { SetProperty(ExtDesc4Property, value); }
        }

        /// <summary>
        /// Five extended dates, ExtDate0 to ExtDate4, stored as SmartDate in memory and as integer
        /// columns in the table. The conversion happens in FetchObject and AddInsertParameters.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> ExtDate0Property = RegisterProperty<SmartDate>(c => c.ExtDate0);
        [CellInfo("Calendar", GroupName = "Extended date")]
        public string ExtDate0 {
            get { return GetProperty(ExtDate0Property).Text; }
            set { SetPropertyConvert<SmartDate, string>(ExtDate0Property, value); }
        }

        public static readonly PropertyInfo<SmartDate> ExtDate1Property = RegisterProperty<SmartDate>(c => c.ExtDate1);
        [CellInfo("Calendar", GroupName = "Extended date")]
        public string ExtDate1 {
            get { return GetProperty(ExtDate1Property).Text; }
            set { SetPropertyConvert<SmartDate, string>(ExtDate1Property, value); }
        }

        public static readonly PropertyInfo<SmartDate> ExtDate2Property = RegisterProperty<SmartDate>(c => c.ExtDate2);
        [CellInfo("Calendar", GroupName = "Extended date")]
        public string ExtDate2 {
            get { return GetProperty(ExtDate2Property).Text; }
            set { SetPropertyConvert<SmartDate, string>(ExtDate2Property, value); }
        }

        public static readonly PropertyInfo<SmartDate> ExtDate3Property = RegisterProperty<SmartDate>(c => c.ExtDate3);
        [CellInfo("Calendar", GroupName = "Extended date")]
        public string ExtDate3 {
            get { return GetProperty(ExtDate3Property).Text; }
            set { SetPropertyConvert<SmartDate, string>(ExtDate3Property, value); }
        }

        public static readonly PropertyInfo<SmartDate> ExtDate4Property = RegisterProperty<SmartDate>(c => c.ExtDate4);
        [CellInfo("Calendar", GroupName = "Extended date")]
        public string ExtDate4 {
            get { return GetProperty(ExtDate4Property).Text; }
            set { SetPropertyConvert<SmartDate, string>(ExtDate4Property, value); }
        }

        /// <summary>
        /// Five extended numeric fields, ExtValue0 to ExtValue4, held as SmartFloat. They are read
        /// from and written to decimal columns.
        /// </summary>
        public static readonly PropertyInfo<SmartFloat> ExtValue0Property = RegisterProperty<SmartFloat>(c => c.ExtValue0);
        [CellInfo(GroupName = "Extended value")]
        public string ExtValue0 {
            get { return GetProperty(ExtValue0Property).Text; }
            set { SetPropertyConvert<SmartFloat, string>(ExtValue0Property, value); }
        }

        public static readonly PropertyInfo<SmartFloat> ExtValue1Property = RegisterProperty<SmartFloat>(c => c.ExtValue1);
        [CellInfo(GroupName = "Extended value")]
        public string ExtValue1 {
            get { return GetProperty(ExtValue1Property).Text; }
            set { SetPropertyConvert<SmartFloat, string>(ExtValue1Property, value); }
        }

        public static readonly PropertyInfo<SmartFloat> ExtValue2Property = RegisterProperty<SmartFloat>(c => c.ExtValue2);
        [CellInfo(GroupName = "Extended value")]
        public string ExtValue2 {
            get { return GetProperty(ExtValue2Property).Text; }
            set { SetPropertyConvert<SmartFloat, string>(ExtValue2Property, value); }
        }

        public static readonly PropertyInfo<SmartFloat> ExtValue3Property = RegisterProperty<SmartFloat>(c => c.ExtValue3);
        [CellInfo(GroupName = "Extended value")]
        public string ExtValue3 {
            get { return GetProperty(ExtValue3Property).Text; }
            set { SetPropertyConvert<SmartFloat, string>(ExtValue3Property, value); }
        }

        public static readonly PropertyInfo<SmartFloat> ExtValue4Property = RegisterProperty<SmartFloat>(c => c.ExtValue4);
        [CellInfo(GroupName = "Extended value")]
        public string ExtValue4 {
            get { return GetProperty(ExtValue4Property).Text; }
            set { SetPropertyConvert<SmartFloat, string>(ExtValue4Property, value); }
        }
        /// <summary>
        /// Registered with an empty SmartDate default. The private setter means only this class
        /// loads it. The database, however, always receives today's date for UPDATED from
        /// AddInsertParameters, whatever this property holds.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, "", new SmartDate());
        public string Updated {
            get { return GetProperty(UpdatedProperty).Text; }
            private set { LoadPropertyConvert<SmartDate, string>(UpdatedProperty, value); }
        }

        /// <summary>
        /// Loaded from the table on fetch. On insert and update the stored value comes from
        /// UserInfo.CurrentUserCode rather than from this property, and the in-memory value is not
        /// refreshed after a save.
        /// </summary>
        public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);
        public string UpdatedBy {
            get { return GetProperty(UpdatedByProperty); }
            private set { LoadProperty(UpdatedByProperty, value); }
        }
        #endregion

        #region Override

        /// <summary>
        /// Uses the key text as the display string; since LineNo is int text, TrimEnd normally has
        /// nothing to remove.
        /// </summary>
        public override string ToString() {
            return LineNo.TrimEnd();
        }
        #endregion

        #region IDocLink

        string IDocLink.GetDocLinkRef() {
            return string.Format("{0}#{1}", ((IDocLink)this).GetDocType(), LineNo);
        }

        /// <summary>
        /// Derives the doc type from the runtime type, so a subclass reports its own name rather
        /// than this one.
        /// </summary>
        string IDocLink.GetDocType() {
            return GetType().ToEditableClassName().Leaf();
        }
        #endregion
        #region Common Rules
        private void AddSharedCommonRules() {
        }
        #endregion

        #region Business Rules
        /// <summary>
        /// Builds rules from ClassSchema metadata rather than from hand-written rules. Each field
        /// flagged Required gets a Csla Required rule, and each field with a regex pattern gets a
        /// RegExMatch rule, both bound through the registered property looked up by name. The base
        /// call runs first so inherited rules are kept.
        /// </summary>
        protected override void AddBusinessRules() {

            base.AddBusinessRules();
            foreach (Field field in ClassSchema<LOG>._fieldList.Values) {
                if (field.Required) {
                    // GetRegisteredProperty looks the property up by name, so a schema field name
                    // must match a registered property name here.
                    BusinessRules.AddRule(new Csla.Rules.CommonRules.Required(FieldManager.GetRegisteredProperty(field.PropertyName)));
                }
                if (!string.IsNullOrEmpty(field.RegexPattern)) {
                    BusinessRules.AddRule(new Csla.Rules.CommonRules.RegExMatch(FieldManager.GetRegisteredProperty(field.PropertyName), field.RegexPattern));
                }
            }
            AddSharedCommonRules();
        }

        #endregion

        #region DB Methods
        /// <summary>
        /// Get Database name conside archievement
        /// </summary>
        /// <returns></returns>
        private static string GetDTB() {
            // Master entity code for LOG. Criteria and CopyBOAsync call the same EntityInfo
            // method, so every path targets the same pbs_CRM_LOG_{code} table and procedures.
            return EntityInfo.GetMasterEntityCode(typeof(LOG));
        }
        #endregion

        #region Factory Methods
        #region Lightweight Object 

        /// <summary>
        /// Parameterless create used when Csla.DataPortal.Create&lt;LOG&gt;() is called without
        /// criteria, as Fetch and APIDataPortalCreateAsync do. RunLocal keeps it on the calling
        /// side, and it only sets DTB; every other property keeps its registered default.
        /// </summary>
        [RunLocal]
        [Create]
        private void Create() {
            DTB = GetDTB();
        }

        #endregion

        #region New LOG

        /// <summary>
        /// On the API path creation is delegated entirely to the REST service. Otherwise it first
        /// checks the table for the line number and stops with an AlreadyExists business rule error
        /// if a row is found. Only then does it run DataPortal_Create through the data portal with
        /// a Criteria for the number.
        /// </summary>
        public static async Task<LOG> NewLOGAsync(string pLineNo) {
            if (AppConfig.UseAPIDataPortal(typeof(LOG)))
                return await APIDataPortalCreateAsync(new Criteria(pLineNo));
            if (await ExistsAsync(pLineNo)) {
                // BusinessRuleStop is expected to throw, since the create below is not guarded by
                // an else.
                ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(typeof(LOG).ToString(), pLineNo));
            }
            return await DataPortal.CreateAsync<LOG>(new Criteria(pLineNo));
        }
        #endregion

        #region Get LOG

        /// <summary>
        /// The API path returns null when the service sends no data. The data portal path runs
        /// DataPortal_Fetch, and if no row matches, the returned object carries only DTB and the
        /// registered defaults.
        /// </summary>
        public static async Task<LOG> GetLOGAsync(string pLineNo) {
            if (AppConfig.UseAPIDataPortal(typeof(LOG)))
                return await APIDataPortalFetchAsync(new Criteria(pLineNo));

            return await DataPortal.FetchAsync<LOG>(new Criteria(pLineNo));
        }
        #endregion

        #region Delete LOG
        /// <summary>
        /// Return values differ by path. The data portal path echoes pLineNo, while the API path
        /// returns the filter as a parameter string, or an empty string if the service answered
        /// nothing.
        /// </summary>
        public static async Task<string> DeleteLOGAsync(string pLineNo) {
            if (AppConfig.UseAPIDataPortal(typeof(LOG)))
                return await APIDataPortalDeleteAsync(new Criteria(pLineNo));
            await DataPortal.DeleteAsync<LOG>(new Criteria(pLineNo));
            return pLineNo;
        }

        #endregion

        /// <summary>
        /// Returns false for null or empty input without querying. Otherwise it counts rows whose
        /// LINE_NO equals the integer form of pLineNo, through REST or SQLCommander depending on
        /// configuration, and any count above zero means true.
        /// </summary>
        public static async Task<bool> ExistsAsync(string pLineNo) {
            if (string.IsNullOrEmpty(pLineNo)) return false;
            var qry = $"SELECT COUNT(*) FROM pbs_CRM_LOG_{GetDTB()} WHERE  LINE_NO = {pLineNo.ToInteger()}";
            if (AppConfig.UseAPIDataPortal(typeof(LOG)))
                return (await RESTDataPortal.GetScalarIntegerAsync(qry)) > 0;
            else
                return (await SQLCommander.GetScalarIntegerAsync(qry)) > 0;
        }

        #region Save
        /// <summary>
        /// Refuses to save an unchanged or invalid object via business rule stops. ApplyEdit
        /// commits pending edit levels before saving. The saved result is a different instance from
        /// this one, so callers must continue with the returned object.
        /// </summary>
        public async Task<IEditable> SaveBOAsync() {
            if (!IsDirty) ExceptionThower.BusinessRuleStop(ResStrConst.NotDirty(this));
            if (!IsSavable) ExceptionThower.BusinessRuleStop(ResStrConst.NotSavable(this));
            ApplyEdit();
            LOG newObj;
            if (AppConfig.UseAPIDataPortal(typeof(LOG)))
                newObj = await APIDataPortalPostAsync(this);
            else
                newObj = await SaveAsync();
            // In batch saving mode the list cache is left alone, so whoever runs the batch is
            // responsible for invalidating it.
            if (!Ctx.IsBatchSavingMode) LOGInfoList.InvalidateCache();
            return newObj;
        }
        #endregion

        #region Clone
        /// <summary>
        /// Makes an in-memory copy under a new key without touching storage. The clone gets the
        /// current database code and the given line number, and MarkNew makes its next save an
        /// insert rather than an update. Rules are rechecked so validation state reflects the
        /// copied values, and ApplyEdit commits the changes.
        /// </summary>
        public Task<LOG> CopyBOAsync(string pLineNo) {
            LOG newObj = Clone();
            newObj.DTB = EntityInfo.GetMasterEntityCode(typeof(LOG));
            newObj.LineNo = pLineNo;
            newObj.MarkNew();
            newObj.BusinessRules.CheckRules();
            newObj.ApplyEdit();
            return Task.FromResult(newObj);
        }
        #endregion
        #endregion

        #region Web Service Methods

        private static async Task<LOG> APIDataPortalCreateAsync(Criteria criteria) {
            // Starts from a locally created object (running Create, which sets DTB) so there is
            // still a result if the service returns no data.
            LOG ret = Csla.DataPortal.Create<LOG>();
            APIBOReader dataReader = await RESTDataPortal.CreateAsync(APICommand, criteria.GetFilter());
            if (dataReader?.Data != null) {
                ret = Fetch(dataReader.Data);
            }
            // Marks the result new in both cases, so saving it performs an insert even when its
            // fields came from the service.
            ret.MarkNew();
            return ret;
        }


        /// <summary>
        /// Returns null when the service finds nothing. Otherwise the populated object is marked
        /// old so its next save is an update.
        /// </summary>
        private static async Task<LOG> APIDataPortalFetchAsync(Criteria criteria) {
            APIBOReader dataReader = await RESTDataPortal.FetchAsync<APIBOReader>(APICommand, criteria.GetFilter());
            if (dataReader?.Data != null) {
                var obj = Fetch(dataReader.Data);
                obj.MarkOld();
                return obj;
            }
            else return null;
        }

        /// <summary>
        /// Creates a blank object through the local Create and copies dictionary entries onto it
        /// with JsonSerialization.PopulateObjectData; entries are matched to this object's members
        /// by that helper.
        /// </summary>
        private static LOG Fetch(Dictionary<string, object> pDic) {
            LOG newObj = Csla.DataPortal.Create<LOG>();
            JsonSerialization.PopulateObjectData(newObj, pDic);
            return newObj;
        }

        /// <summary>
        /// When the service returns data, a fresh object is built from it, marked old, and the
        /// service message is shown through AlertService. With no data the posted object itself is
        /// returned, cast to LOG.
        /// </summary>
        private static async Task<LOG> APIDataPortalPostAsync(Csla.Core.BusinessBase pBO) {
            APIBOReader dataReader = await RESTDataPortal.SaveAsync(APICommand, pBO);
            if (dataReader?.Data != null) {
                LOG newObj = Fetch(dataReader.Data);
                newObj.MarkOld();
                AlertService.Alert(dataReader.Message);
                return newObj;
            }
            else return pBO as LOG;
        }

        /// <summary>
        /// Shows the service message and returns the filter as a parameter string when a reader
        /// comes back; with no reader it returns an empty string and shows nothing.
        /// </summary>
        private static async Task<string> APIDataPortalDeleteAsync(Criteria criteria) {
            APIDataReader dataReader = await RESTDataPortal.DeleteAsync(APICommand, criteria.GetFilter());
            if (dataReader != null) {
                AlertService.Alert(dataReader.Message);
                return criteria.GetFilter().ToParametersString();
            }
            else return string.Empty;
        }

        #endregion
        #region Nested
        /// <summary>
        /// All required data for the FETCH factory should be
        /// transported in a Criteria object, encapsulating the
        /// ID and any other required data.
        /// </summary>
        [Serializable]
        private class Criteria : CRB<Criteria> {
            /// <summary>
            /// Stores the key as int, so text such as "12" becomes 12 and is read back as "12".
            /// </summary>
            public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
            public string LineNo {
                get { return ReadProperty(LineNoProperty).ToString(); }
                private set { LoadProperty(LineNoProperty, value.ToInteger()); }
            }

            /// <summary>
            /// DB is filled from the master entity code before the key, so every Criteria carries
            /// the database code that the server-side methods copy into DTB.
            /// </summary>
            internal Criteria(string pLineNo) {
                DB = EntityInfo.GetMasterEntityCode(typeof(LOG));
                LineNo = pLineNo;
            }

            internal Dictionary<string, string> GetFilter() {
                // Single-entry filter keyed "LineNo". The case-insensitive comparer lets lookups
                // such as "lineno" find it.
                return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { "LineNo", LineNo.ToString() } };
            }

            public override string ToString() {
                return LineNo.TrimEnd();
            }
        }
        #endregion Criteria
        #region Server side methods

        /// <summary>
        /// BypassPropertyChecks lets the setters assign defaults without running rules or
        /// authorization on each one. The single CheckRules call at the end then evaluates
        /// everything once, so required fields left empty (such as LogMessage) mark the new object
        /// as invalid from the start.
        /// </summary>
        [RunLocal]
        [Create]
        private void DataPortal_Create(Criteria criteria) {
            using (BypassPropertyChecks) {
                DTB = criteria.DB;
                // Copies the key from the criteria. DTB is set first because later table and
                // procedure names depend on it.
                LineNo = criteria.LineNo.ToString();
                LogType = string.Empty;
                // These text values go through the SmartDate and SmartTime converters, which
                // decide the stored date and time.
                LogDate = "T";
                LogTime = "N";
                LogObject = string.Empty;
                LogMessage = string.Empty;
                Descriptn = string.Empty;
                Priority = string.Empty;
                // Empty text for integer fields goes through ToInteger before being stored, so the
                // result depends on how that helper treats an empty string.
                BphNo = string.Empty;
                FormDataId = string.Empty;
                LeadId = string.Empty;
                ProspectId = string.Empty;
                CustomerCode = string.Empty;
                NextAction = string.Empty;
                TaskId = string.Empty;
                AssignedTo = string.Empty;
                AssignedDate = string.Empty;
                Deadline = string.Empty;
                ReminderTime = string.Empty;
                Notes = string.Empty;
                SeminarCode = string.Empty;
                NcLg0 = string.Empty;
                NcLg1 = string.Empty;
                NcLg2 = string.Empty;
                NcLg3 = string.Empty;
                NcLg4 = string.Empty;
                NcLg5 = string.Empty;
                NcLg6 = string.Empty;
                NcLg7 = string.Empty;
                NcLg8 = string.Empty;
                NcLg9 = string.Empty;
                ExtDesc0 = string.Empty;
                ExtDesc1 = string.Empty;
                ExtDesc2 = string.Empty;
                ExtDesc3 = string.Empty;
                ExtDesc4 = string.Empty;
                ExtDate0 = string.Empty;
                ExtDate1 = string.Empty;
                ExtDate2 = string.Empty;
                ExtDate3 = string.Empty;
                ExtDate4 = string.Empty;
                ExtValue0 = string.Empty;
                ExtValue1 = string.Empty;
                ExtValue2 = string.Empty;
                ExtValue3 = string.Empty;
                ExtValue4 = string.Empty;
                // These use private setters that load rather than set. The values stored in the
                // table on save come from AddInsertParameters anyway.
                Updated = string.Empty;
                UpdatedBy = string.Empty;
            }
            BusinessRules.CheckRules();
        }

        /// <summary>
        /// Sets DTB from the criteria before ExecuteFetch because the query's table name is built
        /// from it. The connection is disposed when the using block ends.
        /// </summary>
        private void DataPortal_Fetch(Criteria criteria) {
            using (var cn = ConnectionFactory.GetDBConnection(true)) {
                DTB = criteria.DB;
                ExecuteFetch(cn, criteria);
            }
        }

        private void ExecuteFetch(IDbConnection cn, Criteria criteria) {
            using (var cm = cn.CreateSQLCommand()) {
                // Only the first row read is used. If none matches, FetchObject is skipped and the
                // object keeps its defaults rather than raising an error.
                cm.SetDBCommand(CommandType.Text, $"SELECT * FROM pbs_CRM_LOG_{DTB} WHERE  LINE_NO = '{criteria.LineNo}'");
                using (SafeDataReader dr = new SafeDataReader(cm.ExecuteReader())) {
                    if (dr.Read()) {
                        FetchObject(dr);
                    }
                }
            }
        }

        /// <summary>
        /// Copies one reader row into the fields with LoadProperty, which runs no rules and raises
        /// no change notification. Strings have trailing whitespace removed with TrimEnd. Dates and
        /// times come from integer columns through LoadPropertyConvert, and extended values come
        /// from decimal columns. Column names here must match those written by AddInsertParameters.
        /// </summary>
        private void FetchObject(SafeDataReader dr) {
            using (BypassPropertyChecks) {
                LoadProperty(LineNoProperty, dr.GetInt32("LINE_NO"));
                LoadProperty(LogTypeProperty, dr.GetString("LOG_TYPE").TrimEnd());
                LoadPropertyConvert<SmartDate, int>(LogDateProperty, dr.GetInt32("LOG_DATE"));
                LoadPropertyConvert<SmartTime, int>(LogTimeProperty, dr.GetInt32("LOG_TIME"));
                LoadProperty(LogObjectProperty, dr.GetString("LOG_OBJECT").TrimEnd());
                LoadProperty(LogMessageProperty, dr.GetString("LOG_MESSAGE").TrimEnd()); LoadProperty(DescriptnProperty, dr.GetString("DESCRIPTION").TrimEnd());
                LoadProperty(PriorityProperty, dr.GetString("PRIORITY").TrimEnd());
                LoadPropertyConvert<SmartInt32, int>(BphNoProperty, dr.GetInt32("BPH_NO"));
                LoadPropertyConvert<SmartInt32, int>(FormDataIdProperty, dr.GetInt32("FORM_DATA_ID"));
                LoadPropertyConvert<SmartInt32, int>(LeadIdProperty, dr.GetInt32("LEAD_ID"));
                LoadPropertyConvert<SmartInt32, int>(ProspectIdProperty, dr.GetInt32("PROSPECT_ID"));
                LoadProperty(CustomerCodeProperty, dr.GetString("CUSTOMER_CODE").TrimEnd());
                LoadProperty(NextActionProperty, dr.GetString("NEXT_ACTION").TrimEnd());
                LoadPropertyConvert<SmartInt32, int>(TaskIdProperty, dr.GetInt32("TASK_ID"));
                LoadProperty(AssignedToProperty, dr.GetString("ASSIGNED_TO").TrimEnd());
                LoadPropertyConvert<SmartDate, int>(AssignedDateProperty, dr.GetInt32("ASSIGNED_DATE"));
                LoadPropertyConvert<SmartDate, int>(DeadlineProperty, dr.GetInt32("DEADLINE"));
                LoadPropertyConvert<SmartTime, int>(ReminderTimeProperty, dr.GetInt32("REMINDER_TIME"));
                LoadProperty(NotesProperty, dr.GetString("NOTES").TrimEnd());
                LoadProperty(SeminarCodeProperty, dr.GetString("SEMINAR_CODE").TrimEnd());
                LoadProperty(NcLg0Property, dr.GetString("NC_LG0").TrimEnd());
                LoadProperty(NcLg1Property, dr.GetString("NC_LG1").TrimEnd());
                LoadProperty(NcLg2Property, dr.GetString("NC_LG2").TrimEnd());
                LoadProperty(NcLg3Property, dr.GetString("NC_LG3").TrimEnd());
                LoadProperty(NcLg4Property, dr.GetString("NC_LG4").TrimEnd());
                LoadProperty(NcLg5Property, dr.GetString("NC_LG5").TrimEnd());
                LoadProperty(NcLg6Property, dr.GetString("NC_LG6").TrimEnd());
                LoadProperty(NcLg7Property, dr.GetString("NC_LG7").TrimEnd());
                LoadProperty(NcLg8Property, dr.GetString("NC_LG8").TrimEnd());
                LoadProperty(NcLg9Property, dr.GetString("NC_LG9").TrimEnd());
                LoadProperty(ExtDesc0Property, dr.GetString("EXT_DESC0").TrimEnd());
                LoadProperty(ExtDesc1Property, dr.GetString("EXT_DESC1").TrimEnd());
                LoadProperty(ExtDesc2Property, dr.GetString("EXT_DESC2").TrimEnd());
                LoadProperty(ExtDesc3Property, dr.GetString("EXT_DESC3").TrimEnd());
                LoadProperty(ExtDesc4Property, dr.GetString("EXT_DESC4").TrimEnd());
                LoadPropertyConvert<SmartDate, int>(ExtDate0Property, dr.GetInt32("EXT_DATE0"));
                LoadPropertyConvert<SmartDate, int>(ExtDate1Property, dr.GetInt32("EXT_DATE1"));
                LoadPropertyConvert<SmartDate, int>(ExtDate2Property, dr.GetInt32("EXT_DATE2"));
                LoadPropertyConvert<SmartDate, int>(ExtDate3Property, dr.GetInt32("EXT_DATE3"));
                LoadPropertyConvert<SmartDate, int>(ExtDate4Property, dr.GetInt32("EXT_DATE4"));
                LoadPropertyConvert<SmartFloat, decimal>(ExtValue0Property, dr.GetDecimal("EXT_VALUE0"));
                LoadPropertyConvert<SmartFloat, decimal>(ExtValue1Property, dr.GetDecimal("EXT_VALUE1"));
                LoadPropertyConvert<SmartFloat, decimal>(ExtValue2Property, dr.GetDecimal("EXT_VALUE2"));
                LoadPropertyConvert<SmartFloat, decimal>(ExtValue3Property, dr.GetDecimal("EXT_VALUE3"));
                LoadPropertyConvert<SmartFloat, decimal>(ExtValue4Property, dr.GetDecimal("EXT_VALUE4"));
                // UPDATED is read as an integer and converted to SmartDate; it is the only place
                // the in-memory Updated value is refreshed from storage.
                LoadPropertyConvert<SmartDate, int>(UpdatedProperty, dr.GetInt32("UPDATED"));
                LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
            }
        }

        /// <summary>
        /// Called by the data portal when a new object is saved. It opens a connection and
        /// delegates to ExecuteInsert inside the using block.
        /// </summary>
        protected override void DataPortal_Insert() {
            using (var cn = ConnectionFactory.GetDBConnection(true))
                ExecuteInsert(cn);
        }

        private void ExecuteInsert(IDbConnection cn) {
            using (IDbCommand cm = cn.CreateSQLCommand()) {
                cm.SetDBCommand(CommandType.StoredProcedure, $"pbs_CRM_LOG_{DTB}_Insert");
                // LINE_NO is an output parameter. The current key is sent as the initial value,
                // and after execution the value assigned by the procedure is read back.
                cm.Parameters.AddWithValue("@LINE_NO", LineNo.ToInteger()).Direction = ParameterDirection.Output;
                AddInsertParameters(cm);
                cm.ExecuteNonQuery();
                // Replacing the key after insert ensures the saved object carries the identity
                // chosen by the database instead of the value it was created with.
                LineNo = cm.GetReturnIdAsInteger("@LINE_NO").ToString();
            }
        }

        /// <summary>
        /// Shared by insert and update, so both procedures must accept exactly this parameter set.
        /// A new column added here reaches both, and the parameter names must match the procedure
        /// parameters.
        /// </summary>
        private void AddInsertParameters(IDbCommand cm) {
            cm.Parameters.AddWithValue("@LOG_TYPE", ReadProperty(LogTypeProperty));
            cm.Parameters.AddWithValue("@LOG_DATE", ReadPropertyConvert<SmartDate, int>(LogDateProperty));
            cm.Parameters.AddWithValue("@LOG_TIME", ReadPropertyConvert<SmartTime, int>(LogTimeProperty));
            cm.Parameters.AddWithValue("@LOG_OBJECT", ReadProperty(LogObjectProperty));
            cm.Parameters.AddWithValue("@LOG_MESSAGE", ReadProperty(LogMessageProperty));
            cm.Parameters.AddWithValue("@DESCRIPTION", ReadProperty(DescriptnProperty));
            cm.Parameters.AddWithValue("@PRIORITY", ReadProperty(PriorityProperty));
            cm.Parameters.AddWithValue("@BPH_NO", ReadPropertyConvert<SmartInt32, int>(BphNoProperty));
            cm.Parameters.AddWithValue("@FORM_DATA_ID", ReadPropertyConvert<SmartInt32, int>(FormDataIdProperty));
            cm.Parameters.AddWithValue("@LEAD_ID", ReadPropertyConvert<SmartInt32, int>(LeadIdProperty));
            cm.Parameters.AddWithValue("@PROSPECT_ID", ReadPropertyConvert<SmartInt32, int>(ProspectIdProperty));
            cm.Parameters.AddWithValue("@CUSTOMER_CODE", ReadProperty(CustomerCodeProperty));
            cm.Parameters.AddWithValue("@NEXT_ACTION", ReadProperty(NextActionProperty));
            cm.Parameters.AddWithValue("@TASK_ID", ReadPropertyConvert<SmartInt32, int>(TaskIdProperty));
            cm.Parameters.AddWithValue("@ASSIGNED_TO", ReadProperty(AssignedToProperty));
            cm.Parameters.AddWithValue("@ASSIGNED_DATE", ReadPropertyConvert<SmartDate, int>(AssignedDateProperty));
            cm.Parameters.AddWithValue("@DEADLINE", ReadPropertyConvert<SmartDate, int>(DeadlineProperty));
            cm.Parameters.AddWithValue("@REMINDER_TIME", ReadPropertyConvert<SmartTime, int>(ReminderTimeProperty));
            cm.Parameters.AddWithValue("@NOTES", ReadProperty(NotesProperty));
            cm.Parameters.AddWithValue("@SEMINAR_CODE", ReadProperty(SeminarCodeProperty));
            cm.Parameters.AddWithValue("@NC_LG0", ReadProperty(NcLg0Property));
            cm.Parameters.AddWithValue("@NC_LG1", ReadProperty(NcLg1Property));
            cm.Parameters.AddWithValue("@NC_LG2", ReadProperty(NcLg2Property));
            cm.Parameters.AddWithValue("@NC_LG3", ReadProperty(NcLg3Property));
            cm.Parameters.AddWithValue("@NC_LG4", ReadProperty(NcLg4Property));
            cm.Parameters.AddWithValue("@NC_LG5", ReadProperty(NcLg5Property));
            cm.Parameters.AddWithValue("@NC_LG6", ReadProperty(NcLg6Property));
            cm.Parameters.AddWithValue("@NC_LG7", ReadProperty(NcLg7Property));
            cm.Parameters.AddWithValue("@NC_LG8", ReadProperty(NcLg8Property));
            cm.Parameters.AddWithValue("@NC_LG9", ReadProperty(NcLg9Property));
            cm.Parameters.AddWithValue("@EXT_DESC0", ReadProperty(ExtDesc0Property));
            cm.Parameters.AddWithValue("@EXT_DESC1", ReadProperty(ExtDesc1Property));
            cm.Parameters.AddWithValue("@EXT_DESC2", ReadProperty(ExtDesc2Property));
            cm.Parameters.AddWithValue("@EXT_DESC3", ReadProperty(ExtDesc3Property));
            cm.Parameters.AddWithValue("@EXT_DESC4", ReadProperty(ExtDesc4Property));
            cm.Parameters.AddWithValue("@EXT_DATE0", ReadPropertyConvert<SmartDate, int>(ExtDate0Property));
            cm.Parameters.AddWithValue("@EXT_DATE1", ReadPropertyConvert<SmartDate, int>(ExtDate1Property));
            cm.Parameters.AddWithValue("@EXT_DATE2", ReadPropertyConvert<SmartDate, int>(ExtDate2Property));
            cm.Parameters.AddWithValue("@EXT_DATE3", ReadPropertyConvert<SmartDate, int>(ExtDate3Property));
            cm.Parameters.AddWithValue("@EXT_DATE4", ReadPropertyConvert<SmartDate, int>(ExtDate4Property));
            cm.Parameters.AddWithValue("@EXT_VALUE0", ReadPropertyConvert<SmartFloat, decimal>(ExtValue0Property));
            cm.Parameters.AddWithValue("@EXT_VALUE1", ReadPropertyConvert<SmartFloat, decimal>(ExtValue1Property));
            cm.Parameters.AddWithValue("@EXT_VALUE2", ReadPropertyConvert<SmartFloat, decimal>(ExtValue2Property));
            cm.Parameters.AddWithValue("@EXT_VALUE3", ReadPropertyConvert<SmartFloat, decimal>(ExtValue3Property));
            cm.Parameters.AddWithValue("@EXT_VALUE4", ReadPropertyConvert<SmartFloat, decimal>(ExtValue4Property));
            // UPDATED is always today's date converted with ToSunDate, and UPDATED_BY is the
            // current user code. The Updated and UpdatedBy properties are ignored when writing.
            cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
            cm.Parameters.AddWithValue("@UPDATED_BY", UserInfo.CurrentUserCode);
        }

        /// <summary>
        /// Called by the data portal when an existing object is saved. LINE_NO is passed as a plain
        /// input to identify the row, followed by the same parameters as the insert.
        /// </summary>
        protected override void DataPortal_Update() {
            using (var cn = ConnectionFactory.GetDBConnection(true)) {
                using (var cm = cn.CreateSQLCommand()) {
                    cm.SetDBCommand(CommandType.StoredProcedure, $"pbs_CRM_LOG_{DTB}_Update");
                    cm.Parameters.AddWithValue("@LINE_NO", LineNo.ToInteger());
                    AddInsertParameters(cm);
                    cm.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// DTB is taken from the criteria because this runs on a fresh object, and the delete
        /// statement's table name depends on it.
        /// </summary>
        private void DataPortal_Delete(Criteria criteria) {
            using (var cn = ConnectionFactory.GetDBConnection(true)) {
                DTB = criteria.DB;
                using (var cm = cn.CreateSQLCommand()) {
                    cm.CommandText = $"DELETE FROM pbs_CRM_LOG_{DTB} WHERE LINE_NO = '{criteria.LineNo}' ";
                    cm.ExecuteNonQuery();
                }
            }
        }
        #endregion

        #region Update Column
        /// <summary>
        /// Rewrites CUSTOMER_CODE on every log row linked to the given prospect, with the prospect
        /// id converted through ToInteger. A null or empty prospect returns 0 without touching the
        /// table. Single quotes in the code are doubled, so A'B is written as A''B, and a null code
        /// gives an empty literal. The result of RunInsertUpdate is returned, and 0 when an
        /// exception occurs.
        /// </summary>
        protected static int UpdateCustomerCodeForProspect(string pProspect, string pCustomerCode) {
            try {
                if (string.IsNullOrEmpty(pProspect)) return 0;

                return SQLCommander.RunInsertUpdate($"UPDATE pbs_CRM_LOG_{GetDTB()} SET CUSTOMER_CODE = '{pCustomerCode?.Replace("'", "''")}' WHERE PROSPECT_ID = {pProspect.ToInteger()}", "");
            } catch (Exception) {
            }
            return 0;
        }
        /// <summary>
        /// Moves every log row with the given lead id to the given prospect id, both converted
        /// through ToInteger. A null or empty lead returns 0 without running the update, and an
        /// exception also yields 0.
        /// </summary>
        protected static int UpdateProspectForLead(string pLead, string pProspect) {
            try {
                if (string.IsNullOrEmpty(pLead)) return 0;

                return SQLCommander.RunInsertUpdate($"UPDATE pbs_CRM_LOG_{GetDTB()} SET PROSPECT_ID = {pProspect.ToInteger()} WHERE LEAD_ID = {pLead.ToInteger()}", "");
            } catch (Exception) {
            }
            return 0;
        }

        #endregion

        #region ISupportQueryInfoList
        /// <summary>
        /// Delegates filtering to LOGInfoList, so the filter keys accepted are whatever that list's
        /// query supports.
        /// </summary>
        public async Task<IEnumerable> GetInfoListAsync(Dictionary<string, string> pFilters) {
            return await LOGInfoList.GetInfoListAsync(pFilters);
        }
        #endregion
    }
}
