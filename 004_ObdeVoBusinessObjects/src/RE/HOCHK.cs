/*
 * Loads, saves and deletes one handover checklist header together with its check items. Both kinds
 * of record live in a single table named pbs_RE_HOCHKLIST_ plus the entity code: the header is the
 * REC_TYPE 'H' row, and its items are REC_TYPE 'D' rows whose HEADER_NO holds the header's
 * LINE_NO. Each public static entry point builds a Criteria and then asks
 * AppConfig.UseAPIDataPortal whether to go through the REST portal (APICommand) or through the
 * CSLA DataPortal, which runs the SQL and stored-procedure methods further down. Insert and update
 * write the header first and then pass the same connection to CheckItems.Update. The object can
 * also be copied to and read from a local SQLite store, turned into a DataSet for report layouts,
 * and built from a handover profile, with its "?" placeholder number replaced from a sequence.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Csla;
using JALRATO.BO.Serializer;
using JALRATO.CORE;
using JALRATO.Helper.Exceptions;
using JALRATO.Helper;
using Csla.Data;
using JALRATO.SmartData;
using JALRATO.Interfaces;
using JALRATO.Helper.Extension;
using JALRATO.Database;
using JALRATO.Services.UI;
using Csla.Rules;
using Csla.Rules.CommonRules;
using System.Threading.Tasks;
using System.Data.Common;
using static JALRATO.Ctx;
using System.Linq;
using JALRATO.ReportEngine;
using JALRATO.CORE.Annotation;
using System.ComponentModel;
using JALRATO.BO.RE;
using Microsoft.Data.Sqlite;
using JALRATO.API;
using JALRATO.Helper.Transform;

namespace JALRATO.BO.RE
{
    /// <summary>
    /// Header business object. IsValid, IsDirty, MarkOld and MarkNew are overridden so that the
    /// CheckItems child list counts toward validity and dirtiness and follows the header's new or
    /// old state.
    /// </summary>
    [Serializable()]
    [PhoebusCommand(Desc = "HandOver Check List")]
    [DB(TableName = "pbs_RE_HOCHKLIST_XXX")]
    public class HOCHK : EBO<HOCHK>, IEditable, IDocLink, ISupportAutoReference, ISupportDocumentDataSet, ISupportLocalStorage
    {
        #region Constants
        /// <summary>
        /// Command name sent with every RESTDataPortal call (create, fetch, save, delete) when the
        /// API data portal is in use.
        /// </summary>
        public const string APICommand = "pbs_bo_re_hochk";
        public const string _recType = "H";
        /// <summary>
        /// Status values. The Status property has a private setter that uses LoadProperty, so its
        /// value arrives only from the database, the API payload or DataPortal_Create.
        /// </summary>
        public const string Status_Pending = "Pending";
        public const string Status_Appointment = "Appointment";
        public const string Status_Cancel = "Cancel";
        public const string Status_Confirmed = "Confirmed";
        public const string Status_Updating = "Updating";
        public const string Status_Corrective = "Corrective";
        public const string Status_Done = "Done";
        #endregion
        #region Property Registration
        /// <summary>
        /// Holds the entity code that is appended to the table and stored-procedure names. It
        /// defaults to empty until a create or fetch fills it.
        /// </summary>
        public static readonly PropertyInfo<string> DTBProperty = RegisterProperty<string>(c => c.DTB, string.Empty);
        /// <summary>
        /// Stored as int but exposed through the LineNo property as a string; the setter converts
        /// in the other direction with ToInteger.
        /// </summary>
        public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
        public static readonly PropertyInfo<string> TransTypeProperty = RegisterProperty<string>(c => c.TransType);
        public static readonly PropertyInfo<string> CheckListNoProperty = RegisterProperty<string>(c => c.CheckListNo);
        /// <summary>
        /// The date, period and time fields are held as SmartDate, SmartPeriod or SmartTime but
        /// exposed as text. The database stores them as integer columns.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> ScheduledDateProperty = RegisterProperty<SmartDate>(c => c.ScheduledDate);
        public static readonly PropertyInfo<SmartDate> ActualDateProperty = RegisterProperty<SmartDate>(c => c.ActualDate);
        public static readonly PropertyInfo<SmartPeriod> PeriodProperty = RegisterProperty<SmartPeriod>(c => c.Period);
        public static readonly PropertyInfo<string> PersonInChargeProperty = RegisterProperty<string>(c => c.PersonInCharge);
        public static readonly PropertyInfo<string> PropertyCodeProperty = RegisterProperty<string>(c => c.PropertyCode);
        public static readonly PropertyInfo<string> ContractNoProperty = RegisterProperty<string>(c => c.ContractNo);
        public static readonly PropertyInfo<string> NotesProperty = RegisterProperty<string>(c => c.Notes);
        public static readonly PropertyInfo<string> SortingNoProperty = RegisterProperty<string>(c => c.SortingNo);
        public static readonly PropertyInfo<string> CheckGroupProperty = RegisterProperty<string>(c => c.CheckGroup);
        public static readonly PropertyInfo<string> CheckItemProperty = RegisterProperty<string>(c => c.CheckItem);
        public static readonly PropertyInfo<string> EmplCodeProperty = RegisterProperty<string>(c => c.EmplCode);
        public static readonly PropertyInfo<string> ClientCodeProperty = RegisterProperty<string>(c => c.ClientCode);
        public static readonly PropertyInfo<string> ContractorProperty = RegisterProperty<string>(c => c.Contractor);
        public static readonly PropertyInfo<SmartDate> CheckingDateProperty = RegisterProperty<SmartDate>(c => c.CheckingDate);
        public static readonly PropertyInfo<SmartTime> CheckingTimeProperty = RegisterProperty<SmartTime>(c => c.CheckingTime);
        public static readonly PropertyInfo<string> CheckingNotesProperty = RegisterProperty<string>(c => c.CheckingNotes);
        public static readonly PropertyInfo<string> StatusProperty = RegisterProperty<string>(c => c.Status);
        public static readonly PropertyInfo<string> WoNumProperty = RegisterProperty<string>(c => c.WoNum, "");
        public static readonly PropertyInfo<string> TaskNumProperty = RegisterProperty<string>(c => c.TaskNum, "");
        /// <summary>
        /// Filled from the UPDATED column on fetch. The value saved to that column comes from
        /// today's date, not from this property.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, "", new SmartDate());
        public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);
        /// <summary>
        /// Child list of check items. It is created on first access by the CheckItems getter, not
        /// by DataPortal_Create.
        /// </summary>
        public static readonly PropertyInfo<HOCHIs> CheckItemsProperty = RegisterProperty<HOCHIs>(c => c.CheckItems);
        #endregion
        #region Properties
        /// <summary>
        /// Uses ReadProperty and LoadProperty, so changing it runs no business rules and does not
        /// mark the object dirty.
        /// </summary>
        internal string DTB
        {
            get { return this.ReadProperty<string>(DTBProperty); }
            set { this.LoadProperty<string>(DTBProperty, value); }
        }

        /// <summary>
        /// Marks LineNo as the key and identity field. Insert replaces the value with the id
        /// returned by the stored procedure.
        /// </summary>
        [DataObjectField(true, true)]
        public string LineNo
        {
            // Converts the stored int to a string on every read.
            get { return GetPropertyConvert<int, String>(LineNoProperty); }
            // Private: only create, insert, copy and generate code inside this class set the line
            // number.
            private set { LoadProperty<int>(LineNoProperty, value.ToInteger()); }
        }

        [JALRATO.CORE.Annotation.CellInfo("JALRATO.BO.RE.HOP", GroupName = "Info")]
        public string TransType
        {
            get { return GetProperty(TransTypeProperty); }
            set { SetProperty(TransTypeProperty, value); }
        }

        [JALRATO.CORE.Annotation.CellInfo(GroupName = "Check List", Tips = "Check List No")]
        [Rule(Required = true)]
        public string CheckListNo
        {
            get { return GetProperty(CheckListNoProperty); }
            set { SetProperty(CheckListNoProperty, value); }
        }

        /// <summary>
        /// The getter returns SmartDate.Text. The setter converts the incoming string, so an empty
        /// string gives an empty date, which is how DataPortal_Create clears it.
        /// </summary>
        [JALRATO.CORE.Annotation.CellInfo("Calendar", GroupName = "Date Time", Tips = "Planning Date")]
        public string ScheduledDate
        {
            get { return this.GetProperty(ScheduledDateProperty).Text; }
            set { SetPropertyConvert(ScheduledDateProperty, value); }
        }

        [JALRATO.CORE.Annotation.CellInfo("Calendar", GroupName = "Date Time", Tips = "Updated after checking. represnt the actual checking date")]
        public string ActualDate
        {
            get { return this.GetProperty(ActualDateProperty).Text; }
            set { SetPropertyConvert(ActualDateProperty, value); }
        }

        /// <summary>
        /// Hidden in the UI. It is still loaded from the PERIOD column and saved as an int.
        /// </summary>
        [JALRATO.CORE.Annotation.CellInfo("Period", GroupName = "Date Time", Hidden = true)]
        public string Period
        {
            get { return this.GetProperty(PeriodProperty).Text; }
            set { SetPropertyConvert(PeriodProperty, value); }
        }

        [JALRATO.CORE.Annotation.CellInfo("JALRATO.BO.RE.HandOverPerson", GroupName = "Checking Team", Tips = "Employee Code of representative of seller")]
        public string PersonInCharge
        {
            get { return GetProperty(PersonInChargeProperty); }
            set { SetProperty(PersonInChargeProperty, value); }
        }

        [JALRATO.CORE.Annotation.CellInfo("JALRATO.BO.RE.PRO", GroupName = "Unit")]
        [Rule(Required = true)]
        public string PropertyCode
        {
            get { return this.GetProperty(PropertyCodeProperty); }
            set { this.SetProperty(PropertyCodeProperty, value); }
        }

        [JALRATO.CORE.Annotation.CellInfo("JALRATO.BO.RE.CTR", GroupName = "Unit")]
        public string ContractNo
        {
            get { return this.GetProperty(ContractNoProperty); }
            set { this.SetProperty(ContractNoProperty, value); }
        }

        [JALRATO.CORE.Annotation.CellInfo(ControlType = CtrlType.TextArea, GroupName = "Unit")]
        public string Notes
        {
            get { return GetProperty(NotesProperty); }
            set { SetProperty(NotesProperty, value); }
        }

        [JALRATO.CORE.Annotation.CellInfo(GroupName = "Check Item", Tips = "For displaying/printing checking items", Hidden = true)]
        public string SortingNo
        {
            get { return GetProperty(SortingNoProperty); }
            set { SetProperty(SortingNoProperty, value); }
        }

        [JALRATO.CORE.Annotation.CellInfo(GroupName = "Check Item", Tips = "Check item is classified in groups for checking convenience", Hidden = true)]
        public string CheckGroup
        {
            get { return GetProperty(CheckGroupProperty); }
            set { SetProperty(CheckGroupProperty, value); }
        }

        [JALRATO.CORE.Annotation.CellInfo(ControlType = CtrlType.TextArea, GroupName = "Check Item", Tips = "Checking Item Description", Hidden = true)]
        public string CheckItem
        {
            get { return GetProperty(CheckItemProperty); }
            set { SetProperty(CheckItemProperty, value); }
        }

        [JALRATO.CORE.Annotation.CellInfo("JALRATO.BO.HR.EMP", GroupName = "Checking Team", Tips = "Representative person of the seller")]
        public string EmplCode
        {
            get { return GetProperty(EmplCodeProperty); }
            set { SetProperty(EmplCodeProperty, value); }
        }

        [JALRATO.CORE.Annotation.CellInfo("JALRATO.BO.CRM.CUS", GroupName = "Checking Team", Tips = "Representative person of the buyer")]
        public string ClientCode
        {
            get { return GetProperty(ClientCodeProperty); }
            set { SetProperty(ClientCodeProperty, value); }
        }

        [JALRATO.CORE.Annotation.CellInfo("JALRATO.BO.LA.CL", GroupName = "Checking Team", Tips = "Representative person of the builder")]
        public string Contractor
        {
            get { return GetProperty(ContractorProperty); }
            set { SetProperty(ContractorProperty, value); }
        }

        [JALRATO.CORE.Annotation.CellInfo("Calendar", GroupName = "Actual Time")]
        public string CheckingDate
        {
            get { return this.GetProperty(CheckingDateProperty).Text; }
            set { SetPropertyConvert(CheckingDateProperty, value); }
        }

        [JALRATO.CORE.Annotation.CellInfo("Hour", GroupName = "Actual Time")]
        public string CheckingTime
        {
            get { return this.GetProperty(CheckingTimeProperty).Text; }
            set { SetPropertyConvert(CheckingTimeProperty, value); }
        }

        [JALRATO.CORE.Annotation.CellInfo(GroupName = "Notes", ControlType = CtrlType.TextArea, Tips = "Notes or instruction for the checking team")]
        public string CheckingNotes
        {
            get { return GetProperty(CheckingNotesProperty); }
            set { SetProperty(CheckingNotesProperty, value); }
        }

        /// <summary>
        /// The setter uses LoadProperty, so setting Status neither marks the object dirty nor runs
        /// rules, unlike WoNum and TaskNum below.
        /// </summary>
        [JALRATO.CORE.Annotation.CellInfo(GroupName = "System", Tips = "Updated by command. represent the status of the checking item")]
        public string Status
        {
            get { return GetProperty(StatusProperty); }
            private set { LoadProperty(StatusProperty, value); }
        }

        [JALRATO.CORE.Annotation.CellInfo(GroupName = "Work-Order", Tips = "Corrective WorkOrder")]
        public string WoNum
        {
            get { return GetProperty(WoNumProperty); }
            // Unlike Status, this private setter uses SetProperty, so assigning a new value marks
            // the object dirty.
            private set { SetProperty(WoNumProperty, value); }
        }

        [JALRATO.CORE.Annotation.CellInfo(GroupName = "Work-Order", Tips = "Corrective Task")]
        public string TaskNum
        {
            get { return GetProperty(TaskNumProperty); }
            private set { SetProperty(TaskNumProperty, value); }
        }

        [JALRATO.CORE.Annotation.CellInfo(GroupName = "System", Hidden = true)]
        public string Updated
        {
            get { return this.GetProperty(UpdatedProperty).Text; }
            // LoadPropertyConvert changes the value without marking the object dirty.
            private set { LoadPropertyConvert(UpdatedProperty, value); }
        }

        [JALRATO.CORE.Annotation.CellInfo(GroupName = "System", Hidden = true)]
        public string UpdatedBy
        {
            get { return GetProperty(UpdatedByProperty); }
            private set { LoadProperty(UpdatedByProperty, value); }
        }
        #endregion
        #region Common Methods
        /// <summary>
        /// Shows the record by its line number.
        /// </summary>
        public override string ToString()
        {
            return LineNo;
        }
        string IDocLink.GetDocLinkRef()
        {
            // Produces "<doc type>#<CheckListNo>". The doc type comes from GetDocType below.
            return string.Format("{0}#{1}", ((IDocLink)this).GetDocType(), CheckListNo);
        }

        string IDocLink.GetDocType()
        {
            // Takes the leaf of the editable class name derived from the runtime type.
            return this.GetType().ToEditableClassName().Leaf();
        }

        private void AddSharedCommonRules()
        {
        }

        protected override void AddBusinessRules()
        {
            // Base rules are registered first, then rules for this class are added from its schema
            // metadata.
            base.AddBusinessRules();

            // add rules
            foreach (var fld in ClassSchema.GetDBFields(this.GetType()).Values)
            {
                // For every database field in ClassSchema that is flagged Required, a CSLA
                // Required rule is attached to the property of the same name.
                if (fld.Required)
                {
                    this.BusinessRules.AddRule(new Required(this.FieldManager.GetRegisteredProperty(fld.PropertyName)));
                }
                if (!string.IsNullOrEmpty(fld.RegexPattern))
                {
                    // Fields that carry a regex pattern get a RegExMatch rule with that pattern.
                    this.BusinessRules.AddRule(new RegExMatch(this.FieldManager.GetRegisteredProperty(fld.PropertyName), fld.RegexPattern));
                }
            }
            AddSharedCommonRules();
        }

        private static string GetDTB()
        {
            // This master entity code becomes DTB and is appended to the table and
            // stored-procedure names.
            return Ctx.EntityInfo.GetMasterEntityCode(typeof(HOCHK));
        }
        [RunLocal]
        [Create]
        private void Create()
        {
            // Runs for DataPortal.Create<HOCHK>() calls that pass no criteria. It only sets DTB,
            // so every other field keeps its registered default.
            this.DTB = EntityInfo.GetMasterEntityCode(typeof(HOCHK));
        }

        /// <summary>
        /// The line number passes through Criteria, which stores it as an int, so it reaches
        /// DataPortal_Create already normalized.
        /// </summary>
        public static async Task<HOCHK> NewHOCHKAsync(string pLineNo)
        {
            var criteria = new Criteria()
            {
                DB = GetDTB(),
                LineNo = pLineNo
            };
            // In API mode the server supplies the initial values; otherwise DataPortal_Create
            // fills blank values locally.
            if (AppConfig.UseAPIDataPortal(typeof(HOCHK)))
                return await APIDataPortalCreateAsync(criteria);
            return await DataPortal.CreateAsync<HOCHK>(criteria);
        }

        public static async Task<HOCHK> GetHOCHKAsync(string pLineNo)
        {

            var criteria = new Criteria()
            {
                DB = GetDTB(),
                LineNo = pLineNo
            };
            // In API mode this returns null when the server sends no data. The DataPortal path
            // returns an object even when no header row matched.
            if (AppConfig.UseAPIDataPortal(typeof(HOCHK)))
                return await APIDataPortalFetchAsync(criteria);
            else
                return await DataPortal.FetchAsync<HOCHK>(criteria);
        }

        // This has turn to static calling to facilitate shared business object framework.
        // O/w . no way to let aggregate offline sql from variouse source
        public static async Task<string> DeleteHOCHKAsync(string pLineNo)
        {
            // The API path returns the filter string built from the criteria. The direct path
            // returns the caller's pLineNo unchanged.
            var criteria = new Criteria()
            {
                DB = GetDTB(),
                LineNo = pLineNo
            };
            if (AppConfig.UseAPIDataPortal(typeof(HOCHK)))
                return await APIDataPortalDeleteAsync(criteria);
            await DataPortal.DeleteAsync<HOCHK>(criteria);
            return pLineNo;
        }
        public static async Task<bool> ExistsAsync(string pLineNo)
        {
            // A null or empty line number returns false without running any query.
            if (string.IsNullOrEmpty(pLineNo))
                return false;

            // Counts header and item rows alike, because REC_TYPE is not filtered. The line number
            // is converted to an integer and then quoted in the SQL text.
            var sql = $"SELECT COUNT(*) FROM pbs_RE_HOCHKLIST_{EntityInfo.GetMasterEntityCode(typeof(HOCHK))} WHERE LINE_NO = '{pLineNo.ToInteger()}'";
            // The same SQL runs either through the REST scalar call or directly through
            // SQLCommander.
            if (AppConfig.UseAPIDataPortal(typeof(HOCHK)))
                return (await RESTDataPortal.GetScalarIntegerAsync(sql) > 0);
            else
                return (await SQLCommander.GetScalarIntegerAsync(sql) > 0);
        }

        #endregion
        #region Standard data portal
        public async Task<IEditable> SaveBOAsync()
        {
            // Because IsDirty also includes CheckItems, editing only an item is enough to pass
            // this check.
            if (!this.IsDirty)
                ExceptionThower.WarningAndStop(ResStrConst.NotDirty(this));
            if (!this.IsSavable)
                ExceptionThower.WarningAndStop(ResStrConst.NotSavable(this));
            // Commits any pending n-level edit before the object is sent to the portal.
            this.ApplyEdit();
            HOCHK obj = this;
            if (JALRATO.Ctx.AppConfig.UseAPIDataPortal(typeof(HOCHK)))
                obj = await APIDataPortalPostAsync(this);
            else
                obj = await base.SaveAsync();

            // In batch saving mode the list cache is left as it is; otherwise HOCHKInfoList is
            // invalidated after every save.
            if (!JALRATO.Ctx.IsBatchSavingMode)
                HOCHKInfoList.InvalidateCache();
            return obj;
        }

        /// <summary>
        /// Makes a local copy that will be inserted, not updated, on its next save. No portal call
        /// is made; the result is returned as a completed Task.
        /// </summary>
        public Task<HOCHK> CopyBOAsync(string pLineNo)
        {
            var dest = this.Clone();
            // The copy gets the current master entity code, not necessarily the source's DTB.
            dest.DTB = EntityInfo.GetMasterEntityCode(typeof(HOCHK));
            dest.LineNo = pLineNo;
            // The MarkNew override also marks every cloned check item as new, so the items are
            // inserted with the header.
            dest.MarkNew();
            // Runs the rules again so that the copy's broken-rule state matches its copied values.
            dest.BusinessRules.CheckRules();
            dest.ApplyEdit();
            return Task.FromResult(dest);
        }

        #endregion

        #region API Data Portal
        private static async Task<HOCHK> APIDataPortalCreateAsync(Criteria criteria)
        {
            // Starts from a locally created blank object so that an object can still be returned
            // when the server sends nothing back.
            HOCHK obj = DataPortal.Create<HOCHK>();

            var reader = await RESTDataPortal.CreateAsync(HOCHK.APICommand, criteria.GetFilter());
            if (reader != null && reader.Data != null)
            {
                // When server data arrives, the blank object is replaced by one rebuilt from the
                // returned dictionary.
                obj = Fetch(reader.Data);
            }

            // Marked new in both cases, so the first save goes down the insert path.
            obj.MarkNew();
            return obj;
        }

        private static async Task<HOCHK> APIDataPortalFetchAsync(Criteria criteria)
        {
            var reader = await RESTDataPortal.FetchAsync<APIBOReader>(HOCHK.APICommand, criteria.GetFilter());
            // A null reader or null payload means the record was not found, and null is returned.
            if (reader != null && reader.Data != null)
            {
                var obj = Fetch(reader.Data);
                // Marked old so that saving it later goes down the update path.
                obj.MarkOld();
                return obj;
            }
            else
                return null;
        }

        private static HOCHK Fetch(Dictionary<string, object> pDic)
        {
            var dest = DataPortal.Create<HOCHK>();
            // Copies the dictionary values onto the properties of a fresh blank object. It starts
            // with only DTB set by Create().
            JsonSerialization.PopulateObjectData(dest, pDic);
            return dest;
        }

        private static async Task<HOCHK> APIDataPortalPostAsync(Csla.Core.BusinessBase pBO)
        {
            // Sends the whole business object to the server, which performs the insert or update.
            var reader = await RESTDataPortal.SaveAsync(HOCHK.APICommand, pBO);
            if (reader != null && reader.Data != null)
            {
                var obj = Fetch(reader.Data);
                obj.MarkOld();
                // The server's message is shown to the user only on success with data.
                AlertService.Alert(reader.Message);
                return obj;
            }
            // When no data comes back, the object that was passed in is returned as it is, still
            // marked new or dirty.
            return pBO as HOCHK;
        }

        private static async Task<string> APIDataPortalDeleteAsync(Criteria criteria)
        {
            var reader = await RESTDataPortal.DeleteAsync(HOCHK.APICommand, criteria.GetFilter());
            if (reader != null)
            {
                AlertService.Alert(reader.Message);
                // Reports the deleted key back as the filter in parameter-string form.
                return criteria.GetFilter().ToParametersString(false);
            }
            else
                return string.Empty;
        }

        #endregion

        #region Data Access
        #region Common Methods

        /// <summary>
        /// Initiate blank BO
        /// </summary>
        /// <param name="criteria"></param>
        [RunLocal]
        [Create]
        private void DataPortal_Create(Criteria criteria)
        {
            // Bypasses property checks so that the blank assignments below set values without
            // triggering rules each time.
            using (BypassPropertyChecks)
            {
                this.DTB = criteria.DB;
                // criteria.LineNo has already gone through an int, so for example "5" stays "5".
                this.LineNo = criteria.LineNo.ToString();
                this.TransType = string.Empty;
                this.CheckListNo = string.Empty;
                this.ScheduledDate = string.Empty;
                this.ActualDate = string.Empty;
                this.Period = string.Empty;
                this.PersonInCharge = string.Empty;
                this.PropertyCode = string.Empty;
                this.ContractNo = string.Empty;
                this.Notes = string.Empty;
                this.SortingNo = string.Empty;
                this.CheckGroup = string.Empty;
                this.CheckItem = string.Empty;
                this.EmplCode = string.Empty;
                this.ClientCode = string.Empty;
                this.Contractor = string.Empty;
                this.CheckingDate = string.Empty;
                this.CheckingTime = string.Empty;
                this.CheckingNotes = string.Empty;
                // Status, WoNum, TaskNum, Updated and UpdatedBy have private setters and are
                // cleared only here.
                this.Status = string.Empty;
                this.WoNum = string.Empty;
                this.TaskNum = string.Empty;
                this.Updated = string.Empty;
                this.UpdatedBy = string.Empty;
            }
            // Rules run once against the blank values, so required fields start out as broken
            // rules.
            BusinessRules.CheckRules();
        }

        /// <summary>
        /// Retrieve from DB
        /// </summary>
        /// <param name="criteria"></param>
        private void DataPortal_Fetch(Criteria criteria)
        {
            // DTB must be set before ExecuteFetch, because the table name in its SQL is built from
            // it.
            DTB = criteria.DB;
            using (IDbConnection cn = ConnectionFactory.GetDBConnection())
            {
                ExecuteFetch(cn, criteria);
            }
        }
        /// <summary>
        /// Also used by FetchFromLocalStorageAsync with a SQLite connection, so the SQL must stay
        /// valid for both databases.
        /// </summary>
        private void ExecuteFetch(IDbConnection cn, Criteria criteria)
        {
            using (var cm = cn.CreateSQLCommand())
            {
                // For LineNo 12 this reads the row WHERE LINE_NO = '12' AND REC_TYPE = 'H'.
                cm.SetDBCommand(CommandType.Text,
                        "SELECT * FROM pbs_RE_HOCHKLIST_" + this.DTB +
                        " WHERE LINE_NO = '" + criteria.LineNo + "' AND REC_TYPE = 'H'");
                using (SafeDataReader dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    // Only the first matching row is read. If there is none, the header keeps its
                    // current values but the items are still loaded and the object is marked old.
                    if (dr.Read())
                        this.FetchObject(dr);
                }


                // Reuses the same command object to load the item rows whose HEADER_NO equals this
                // header's line number.
                cm.SetDBCommand(CommandType.Text,
                       "SELECT * FROM pbs_RE_HOCHKLIST_" + this.DTB +
                       " WHERE HEADER_NO = '" + criteria.LineNo + "' AND REC_TYPE = 'D'");
                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    // The list is built from the reader with this header as parent, and it
                    // replaces any list that existed before.
                    this.CheckItems = HOCHIs.GetHOCHIs(dr, this);
                }

                // The MarkOld override also marks each loaded item as old.
                this.MarkOld();
            }
        }

        /// <summary>
        /// Retrival of information from DB file to BO
        /// </summary>
        /// <param name="dr">Safe DataReader from SQL execution</param>
        private void FetchObject(SafeDataReader dr)
        {
            // Columns are mapped by name. Text columns are trimmed of trailing spaces, and integer
            // columns are converted into the SmartDate, SmartPeriod and SmartTime types.
            using (BypassPropertyChecks)
            {
                LoadProperty(LineNoProperty, dr.GetInt32("LINE_NO"));
                LoadProperty(TransTypeProperty, dr.GetString("TRANS_TYPE").TrimEnd());
                LoadProperty(CheckListNoProperty, dr.GetString("CHECK_LIST_NO").TrimEnd());
                LoadPropertyConvert(ScheduledDateProperty, dr.GetInt32("SCHEDULED_DATE"));
                LoadPropertyConvert(ActualDateProperty, dr.GetInt32("ACTUAL_DATE"));
                LoadPropertyConvert(PeriodProperty, dr.GetInt32("PERIOD"));
                LoadProperty(PersonInChargeProperty, dr.GetString("PERSON_IN_CHARGE").TrimEnd());
                LoadProperty(PropertyCodeProperty, dr.GetString("PROPERTY_CODE").TrimEnd());
                LoadProperty(ContractNoProperty, dr.GetString("CONTRACT_NO").TrimEnd());
                LoadProperty(NotesProperty, dr.GetString("NOTES").TrimEnd());
                LoadProperty(SortingNoProperty, dr.GetString("SORTING_NO").TrimEnd());
                LoadProperty(CheckGroupProperty, dr.GetString("CHECK_GROUP").TrimEnd());
                LoadProperty(CheckItemProperty, dr.GetString("CHECK_ITEM").TrimEnd());
                LoadProperty(EmplCodeProperty, dr.GetString("EMPL_CODE").TrimEnd());
                LoadProperty(ClientCodeProperty, dr.GetString("CLIENT_CODE").TrimEnd());
                LoadProperty(ContractorProperty, dr.GetString("CONTRACTOR").TrimEnd());
                LoadPropertyConvert(CheckingDateProperty, dr.GetInt32("CHECKING_DATE"));
                LoadPropertyConvert(CheckingTimeProperty, dr.GetInt32("CHECKING_TIME"));
                LoadProperty(CheckingNotesProperty, dr.GetString("CHECKING_NOTES").TrimEnd());
                LoadProperty(StatusProperty, dr.GetString("STATUS").TrimEnd());
                LoadProperty(WoNumProperty, dr.GetString("WO_NUM").TrimEnd());
                LoadProperty(TaskNumProperty, dr.GetString("TASK_NUM").TrimEnd());
                LoadPropertyConvert(UpdatedProperty, dr.GetInt32("UPDATED"));
                LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
            }
        }

        /// <summary>
        /// Insert to DB
        /// </summary>
        protected override void DataPortal_Insert()
        {
            using (IDbConnection cn = ConnectionFactory.GetDBConnection())
            {
                // The header is inserted first so that its new LineNo exists before the items are
                // written with this header as parent.
                ExecuteInsert(cn);
                this.CheckItems.Update(cn, this);
            }

        }
        private void ExecuteInsert(IDbConnection cn)
        {
            using (IDbCommand cm = cn.CreateSQLCommand())
            {
                // The stored-procedure name includes DTB, so each entity code has its own insert
                // procedure.
                cm.SetDBCommand(CommandType.StoredProcedure, "pbs_HOCHK3_" + this.DTB + "_Insert");
                // Declared as an output parameter. After the call, the id assigned by the
                // procedure is read back into LineNo.
                cm.Parameters.AddWithValue("@LINE_NO", this.LineNo, ParameterDirection.Output);
                AddInsertParameters(cm);

                cm.ExecuteNonQuery();
                this.LineNo = cm.GetReturnIdAsInteger("@LINE_NO").ToString();
            }
        }

        /// <summary>
        /// Used by database insert, database update and the SQLite copy, so any parameter added
        /// here must be accepted by all three procedures.
        /// </summary>
        private void AddInsertParameters(IDbCommand cm)
        {
            cm.Parameters.AddWithValue("@REC_TYPE", _recType);
            cm.Parameters.AddWithValue("@TRANS_TYPE", this.ReadProperty(TransTypeProperty));
            cm.Parameters.AddWithValue("@CHECK_LIST_NO", this.ReadProperty(CheckListNoProperty));
            cm.Parameters.AddWithValue("@SCHEDULED_DATE", this.ReadPropertyConvert<SmartDate, int>(ScheduledDateProperty));
            cm.Parameters.AddWithValue("@ACTUAL_DATE", this.ReadPropertyConvert<SmartDate, int>(ActualDateProperty));
            cm.Parameters.AddWithValue("@PERIOD", this.ReadPropertyConvert<SmartPeriod, int>(PeriodProperty));
            cm.Parameters.AddWithValue("@PERSON_IN_CHARGE", this.ReadProperty(PersonInChargeProperty));
            cm.Parameters.AddWithValue("@PROPERTY_CODE", this.ReadProperty(PropertyCodeProperty));
            cm.Parameters.AddWithValue("@CONTRACT_NO", this.ReadProperty(ContractNoProperty));
            cm.Parameters.AddWithValue("@NOTES", this.ReadProperty(NotesProperty));
            // A header row always has HEADER_NO 0. Only item rows point to a header.
            cm.Parameters.AddWithValue("@HEADER_NO", 0);
            cm.Parameters.AddWithValue("@SORTING_NO", this.ReadProperty(SortingNoProperty));
            cm.Parameters.AddWithValue("@CHECK_GROUP", this.ReadProperty(CheckGroupProperty));
            cm.Parameters.AddWithValue("@CHECK_ITEM", this.ReadProperty(CheckItemProperty));
            cm.Parameters.AddWithValue("@EMPL_CODE", this.ReadProperty(EmplCodeProperty));
            cm.Parameters.AddWithValue("@CLIENT_CODE", this.ReadProperty(ClientCodeProperty));
            cm.Parameters.AddWithValue("@CONTRACTOR", this.ReadProperty(ContractorProperty));
            cm.Parameters.AddWithValue("@CHECKING_DATE", this.ReadPropertyConvert<SmartDate, int>(CheckingDateProperty));
            cm.Parameters.AddWithValue("@CHECKING_TIME", this.ReadPropertyConvert<SmartTime, int>(CheckingTimeProperty));
            cm.Parameters.AddWithValue("@CHECKING_NOTES", this.ReadProperty(CheckingNotesProperty));
            cm.Parameters.AddWithValue("@STATUS", this.ReadProperty(StatusProperty));
            // INTERNAL_STATUS and IS_INTERNAL_WO are always sent as empty strings from the header.
            cm.Parameters.AddWithValue("@INTERNAL_STATUS", "");
            cm.Parameters.AddWithValue("@WO_NUM", this.ReadProperty(WoNumProperty));
            cm.Parameters.AddWithValue("@IS_INTERNAL_WO", "");
            cm.Parameters.AddWithValue("@TASK_NUM", this.ReadProperty(TaskNumProperty));
            // UPDATED and UPDATED_BY come from today's date and the current user, not from the
            // Updated and UpdatedBy properties, so those properties change only after the next
            // fetch.
            cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
            cm.Parameters.AddWithValue("@UPDATED_BY", UserInfo.CurrentUserCode);
        }

        /// <summary>
        /// Update to DB
        /// </summary>
        protected override void DataPortal_Update()
        {
            using (IDbConnection cn = ConnectionFactory.GetDBConnection())
            {
                using (IDbCommand cm = cn.CreateSQLCommand())
                {
                    // Same parameter set as insert, except that LINE_NO is an input that
                    // identifies the row to update.
                    cm.SetDBCommand(CommandType.StoredProcedure, "pbs_HOCHK3_" + this.DTB + "_Update");

                    cm.Parameters.AddWithValue("@LINE_NO", this.LineNo);
                    AddInsertParameters(cm);
                    cm.ExecuteNonQuery();
                }
                // Items are saved on the same connection after the header row is updated.
                this.CheckItems.Update(cn, this);
            }
        }

        /// <summary>
        /// Remove from DB
        /// </summary>
        /// <param name="criteria"></param>
        private void DataPortal_Delete(Criteria criteria)
        {
            using (IDbConnection cn = ConnectionFactory.GetDBConnection())
            {
                using (IDbCommand cm = cn.CreateSQLCommand())
                {
                    // Both DELETE statements go in one command text: the header row by LINE_NO and
                    // REC_TYPE 'H', then its item rows by HEADER_NO and REC_TYPE 'D'.
                    cm.CommandText = "DELETE FROM pbs_RE_HOCHKLIST_" + criteria.DB +
                        " WHERE REC_TYPE = 'H' AND LINE_NO = '" + criteria.LineNo + "';" + Environment.NewLine;
                    cm.CommandText += "DELETE FROM pbs_RE_HOCHKLIST_" + criteria.DB +
                        " WHERE REC_TYPE = 'D' AND HEADER_NO = " + criteria.LineNo;
                    cm.ExecuteNonQuery();
                }
            }
        }
        #endregion

        #endregion

        #region Public Methods

        async Task ISupportAutoReference.TakeNextReferenceAsync()
        {
            // Acts only on unsaved objects whose CheckListNo still holds a "?" placeholder, such
            // as the one GenerateHOAsync sets.
            if (this.IsNew && CheckListNo.StartsWith("?"))
            {
                // The handover profile is looked up by TransType. Its Sequence names the number
                // series to draw from.
                var profile = HOPInfoList.GetHOPInfo(TransType);
                if (!string.IsNullOrEmpty(profile.Sequence))
                {
                    // A number is taken only if the sequence code exists in SEQInfoList; otherwise
                    // the "?" placeholder is kept.
                    if (!string.IsNullOrEmpty(profile.Sequence) && await SEQInfoList.ContainsCodeAsync(profile.Sequence))
                        CheckListNo = await SEQ.TakeNumberAsync(profile.Sequence);
                }
            }
        }
        /// <summary>
        /// Returns the raw SmartDate so that callers can read DBValueInt instead of the display
        /// text.
        /// </summary>
        private SmartDate SScheduledDate() { return this.ReadProperty(ScheduledDateProperty); }
        /// <summary>
        /// Returns null when the unit has no handover profile. Otherwise it builds an unsaved
        /// header plus items from that profile.
        /// </summary>
        internal static async Task<HOCHK> GenerateHOAsync(HandOverStatus.UnitHandOver info, string pDate)
        {
            if (!string.IsNullOrEmpty(info.HandOverProfile))
            {
                // An empty line number is passed to the create path, so the real LineNo is
                // assigned at insert.
                var ho = await HOCHK.NewHOCHKAsync("");
                ho.PropertyCode = info.PropertyId;
                var hop = HOPInfoList.GetHOPInfo(info.HandOverProfile);
                ho.ScheduledDate = pDate;
                ho.TransType = info.HandOverProfile;
                // The "?" prefix marks this as an estimated number, which TakeNextReferenceAsync
                // replaces with a real sequence number.
                ho.CheckListNo = "?" + hop.EstimateSeqNumber();
                ho.ContractNo = info.UnitInfo.ContrNo;
                ho.PersonInCharge = hop.GetPersonInCharge(info.UnitInfo);
                ho.ClientCode = hop.GetClientCode(info.UnitInfo);
                ho.Notes = hop.GetNotes(info.UnitInfo);
                // Items are added in profile order: by Sorting first, then by LineNo.
                var chkItems = hop.CheckItems.Values.OrderBy(itm => itm.Sorting).ThenBy(itm => itm.LineNo);
                int sorting = 1;
                foreach (var hop_itm in chkItems)
                {
                    var itm = HOCHI.NewChildHOCHI(hop_itm);
                    ho.CheckItems.Add(itm);
                    // An item inherits the header's person in charge, client and scheduled date
                    // only when its own value is empty.
                    if (string.IsNullOrEmpty(itm.PersonInCharge))
                        itm.PersonInCharge = ho.PersonInCharge;
                    if (string.IsNullOrEmpty(itm.ClientCode))
                        itm.ClientCode = ho.ClientCode;
                    if (string.IsNullOrEmpty(itm.ScheduledDate))
                        itm.ScheduledDate = ho.SScheduledDate().DBValueInt.ToString();
                    ho.LineNo = sorting.ToString();
                    sorting++;
                }



                return ho;
            }
            else
                return null;
        }

        [TableRangeInfo("CheckItems")]
        public HOCHIs CheckItems
        {
            get
            {
                // Creates an empty child list with this header as parent the first time it is
                // accessed, so CheckItems is not null on objects built without a fetch.
                if (!FieldManager.FieldExists(CheckItemsProperty))
                    CheckItems = HOCHIs.NewHOCHIs(this);

                return GetProperty(CheckItemsProperty);
            }
            private set { SetProperty(CheckItemsProperty, value); }
        }
        #endregion

        #region ISupportDocumentDataSet Methods
        Task<DataSet> ISupportDocumentDataSet.GetDataSetAsync()
        {
            // The header becomes a single-row table and the items become a second table. Table
            // names "HOCHK" and "HOCHI" are the names a report layout refers to.
            var header = List2Table.CreateTableFromSingleObject(this, "HOCHK");
            var details = List2Table.Obj2Table(this.CheckItems, "HOCHI");
            var ds = new DataSet("HandOver") { Tables = { header, details } };
            // The relation links the tables on CheckListNo with constraints created, so items
            // whose CheckListNo differs from the header's can make adding the relation fail.
            var relation = new DataRelation("CheckListNo", header.Columns["CheckListNo"], details.Columns["CheckListNo"], true);
            ds.Relations.Add(relation);
            return Task.FromResult(ds);
        }

        async Task<string> ISupportDocumentDataSet.GetTemplateCodeAsync()
        {
            // Report layout code used to render this document.
            return await RD.GetOneLayoutAsync("RE_HOCHK");
        }
        #endregion

        #region Overrides - must have Computed and BO Properties to override
        [Browsable(false)]
        public override bool IsValid => base.IsValid && this.CheckItems.IsValid;
        [Browsable(false)]
        public override bool IsDirty => base.IsDirty || this.CheckItems.IsDirty;
        /// <summary>
        /// HOOK Marks the object and each of its child objects as old.
        /// </summary>
        protected override void MarkOld()
        {
            // After the base marks the header old, every item is marked old as well, so the next
            // save updates rather than inserts them.
            base.MarkOld();
            foreach (var itm in this.CheckItems)
                itm.MarkAsOld();
        }
        /// <summary>
        /// HOOK The default implementation sets the IsNew property of the object and each of its child objects to true.
        /// </summary>
        protected override void MarkNew()
        {
            // Every item is marked new along with the header, which CopyBOAsync relies on to
            // insert the cloned items.
            base.MarkNew();
            foreach (var itm in this.CheckItems)
                itm.MarkAsNew();
        }
        #endregion

        #region ISupportLocalStorage Methods
        async Task ISupportLocalStorage.CopyToLocalStorageAsync()
        {
            // Existing local rows for this header and its current items are removed before
            // writing, so the InsertUpdate call starts from a clean state.
            await (this as ISupportLocalStorage).DeleteInLocalStorageAsync(this.LineNo);
            using (var cn = SqliteProvider.GetConnection())
            {
                using (var cm = cn.CreateSQLCommand())
                {
                    // Uses the "pbs_HOCHK_" procedure prefix with InsertUpdate, unlike the
                    // "pbs_HOCHK3_" procedures used against the main database.
                    cm.SetDBCommand(CommandType.StoredProcedure, "pbs_HOCHK_" + this.DTB + "_InsertUpdate");
                    cm.Parameters.AddWithValue("@LINE_NO", this.LineNo);
                    AddInsertParameters(cm);
                    cm.ExecuteNonQuery();
                }

            }
            // Need to save the HandOverPerson as well
            if (!string.IsNullOrEmpty(this.PersonInCharge))
            {
                var ho = await HandOverPerson.GetHandOverPersonAsync(PersonInCharge);
                await (ho as ISupportLocalStorage).CopyToLocalStorageAsync();
            }

            // Each item writes its own local rows through its own local-storage implementation.
            foreach (HOCHI hochkd in this.CheckItems)
            {
                await (hochkd as ISupportLocalStorage).CopyToLocalStorageAsync();
            }
        }

        Task<ISupportLocalStorage> ISupportLocalStorage.FetchFromLocalStorageAsync(string pObjectId)
        {
            // Uses the current entity code, not the master entity code used by the online paths.
            var criteria = new Criteria()
            {
                DB = Ctx.EntityInfo.CurrentBECode,
                LineNo = pObjectId
            };
            // Created through the portal with the criteria, then given the same DTB so that
            // ExecuteFetch reads the matching SQLite table.
            var bo = DataPortal.Create<HOCHK>(criteria);
            bo.DTB = Ctx.EntityInfo.CurrentBECode;
            using (var connection = SqliteProvider.GetConnection())
            {
                bo.ExecuteFetch(connection, criteria);
                bo.BusinessRules.CheckRules();
                // Marked old and then dirty, so a record loaded from local storage is treated as
                // an existing record with unsaved changes, and SaveBOAsync sends it down the
                // update path.
                bo.MarkOld();
                bo.MarkDirty();

                foreach (var child in bo.CheckItems)
                {
                    // Each item is likewise flagged dirty and old so that it is saved by update
                    // along with the header.
                    child.MarkAsDirty();
                    child.MarkAsOld();
                }
            }

            return Task.FromResult((ISupportLocalStorage)bo);
        }

        async Task ISupportLocalStorage.DeleteInLocalStorageAsync(string pObjectId)
        {
            // Items are deleted by their own line numbers first, using the items currently in
            // memory.
            foreach (HOCHI hochkd in this.CheckItems)
            {
                await (hochkd as ISupportLocalStorage).DeleteInLocalStorageAsync(hochkd.LineNo);
            }

            var criteria = new Criteria()
            {
                DB = Ctx.EntityInfo.CurrentBECode,
                LineNo = pObjectId
            };
            using (var cn = SqliteProvider.GetConnection())
            {
                using (var cm = cn.CreateSQLCommand())
                {
                    // The header row and the item rows are removed by two separate executions of
                    // the same command.
                    cm.CommandText = "DELETE FROM pbs_RE_HOCHKLIST_" + criteria.DB +
                      " WHERE REC_TYPE = 'H' AND LINE_NO = '" + criteria.LineNo + "' " + Environment.NewLine;
                    cm.ExecuteNonQuery();
                    cm.CommandText = "DELETE FROM " + " pbs_RE_HOCHKLIST_" + criteria.DB +
                    " WHERE REC_TYPE = 'D' AND HEADER_NO = " + criteria.LineNo;
                    cm.ExecuteNonQuery();
                }
            }
        }

        public static async Task<HOCHK> GetHOCHKFromLocalStorageAsync(string pObjectId)
        {
            // A blank instance is created only to reach the explicit interface method. The object
            // that method returns is then cast back to HOCHK.
            return await (DataPortal.Create<HOCHK>() as ISupportLocalStorage).FetchFromLocalStorageAsync(pObjectId) as HOCHK;
        }
        #endregion

        #region Criteria
        /// <summary>
        /// Key for create, fetch and delete. DB carries the entity code and LineNo carries the
        /// record number.
        /// </summary>
        [Serializable()]
        private class Criteria : CRB<Criteria>
        {
            public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
            /// <summary>
            /// Stored as an int, so any string input is normalized: a value that converts to 7
            /// always reads back as "7".
            /// </summary>
            public string LineNo
            {
                get { return ReadProperty<int>(LineNoProperty).ToString(); }
                set { LoadProperty<int>(LineNoProperty, value.ToInteger()); }
            }

            internal Dictionary<string, string> GetFilter()
            {
                // Keys are matched without regard to case. This single LineNo entry is what the
                // REST calls send as their filter.
                return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { "LineNo", LineNo.ToString() } };
            }

            public override string ToString()
            {
                // Returns the normalized line number text.
                return LineNo;
            }
        }
        #endregion
    }
}
