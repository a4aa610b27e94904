/*
 * VisitType is an editable CSLA business object whose records live as rows in the shared pbs_RFMSC
 * table. Each row is keyed by a master entity code (PBS_DB), the tag "CVT" (PBS_TB) and the
 * trimmed Code (KEY_FIELDS), and all other fields are packed into a compressed XML string in
 * PSM_DATA. Each static entry point checks AppConfig.UseAPIDataPortal and then goes either through
 * RESTDataPortal with APICommand or through the local CSLA DataPortal_* methods. The nested
 * Criteria carries DB and Code through both paths. SaveBOAsync checks state before saving and then
 * invalidates the VisitTypeInfoList cache.
 */
using System;
using System.Threading.Tasks;
using JALRATO.Helper;
using static JALRATO.Ctx;
using JALRATO.CORE;
using JALRATO.API;
using JALRATO.BO.Serializer;
using Csla;
using Csla.Data;
using JALRATO.CORE.Annotation;
using JALRATO.Database;
using JALRATO.Helper.Exceptions;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Xml.Linq;
using JALRATO.Helper.Extension;
using Csla.Rules;
using Csla.Rules.CommonRules;
using JALRATO.Interfaces;
using JALRATO.Services;
using JALRATO.Services.UI;
using JALRATO.SmartData;

namespace JALRATO.BO.CRM
{

    /// <summary class="pbsClassName" xmlns="pbsContent">
    ///
    /// Visit Type(CRM)
    ///
    ///
    /// </summary>

    [Serializable()]
    [PhoebusCommand(Desc = "Visit Type(CRM)")]
    [DB(TableName = "pbs_RFMSC/CVT")]
    public class VisitType : EBO<VisitType>, IEditable, IDocLink
    {



        #region pbsConstructors

        public VisitType() { }

        #endregion


        #region pbsPropertyAdditionalDeclaration

        /// <summary>
        /// Command name sent with every RESTDataPortal call (create, fetch, save, delete) on the
        /// API path.
        /// </summary>
        public const string APICommand = "pbs_bo_crm_visittype";
        /// <summary>
        /// Table tag written to PBS_TB and passed to the fetch and delete commands; ExistsAsync
        /// repeats the same 'CVT' literal inside its SQL text.
        /// </summary>
        public const string PBS_TB = "CVT";


        #endregion

        #region pbsCsla

        /// <summary>
        /// Master entity code written as PBS_DB. It is private and set only by Create,
        /// DataPortal_Create, DataPortal_Fetch, DataPortal_Delete and CopyBOAsync, so an object
        /// must pass through one of these before ExecuteFetch or AddInsertParameters can use it.
        /// </summary>
        public static readonly PropertyInfo<string> DTBProperty = RegisterProperty<string>(c => c.DTB, string.Empty);
        private string DTB
        {
            get { return ReadProperty(DTBProperty); }
            set { LoadProperty(DTBProperty, value); }
        }
        /// <summary>
        /// Key of the record; the private setter means it is assigned only through
        /// DataPortal_Create, FetchObject or CopyBOAsync, and its trimmed value becomes KEY_FIELDS.
        /// </summary>
        public static readonly PropertyInfo<string> CodeProperty = RegisterProperty<string>(c => c.Code);
        [DataObjectField(true, false)]
        [CellInfo("pbs.BO.CRM.VisitType", CellDataType.TEXT, "")]
        public string Code
        {
            get { return GetProperty(CodeProperty); }
            private set { LoadProperty(CodeProperty, value); }
        }
        public static readonly PropertyInfo<string> DescriptnProperty = RegisterProperty<string>(c => c.Descriptn);
        /// <summary>
        /// Besides this attribute, AddBusinessRules adds a Required rule for any schema field
        /// flagged Required, so an empty Descriptn leaves the object unsavable.
        /// </summary>
        [Rule(Required = true)]
        public string Descriptn
        {
            get { return GetProperty(DescriptnProperty); }
            set { SetProperty(DescriptnProperty, value); }
        }
        public static readonly PropertyInfo<string> SuspendProperty = RegisterProperty<string>(c => c.Suspend);
        [CellInfo("Suspend", CellDataType.TEXT, "")]
        public string Suspend
        {
            get { return GetProperty(SuspendProperty); }
            set { SetProperty(SuspendProperty, value); }
        }
        /// <summary>
        /// Backing value is a SmartDuration while the public property is a string, converted on
        /// every get and set; AddInsertParameters writes the SmartDuration's DBValue rather than
        /// the display string.
        /// </summary>
        public static readonly PropertyInfo<SmartDuration> EstDurationProperty = RegisterProperty<SmartDuration>(c => c.EstDuration);
        [CellInfo("Hour", CellDataType.TEXT, "", GroupName = "Preset")]
        public string EstDuration
        {
            get { return GetPropertyConvert<SmartDuration, string>(EstDurationProperty); }
            set { SetPropertyConvert<SmartDuration, string>(EstDurationProperty, value); }
        }
        public static readonly PropertyInfo<string> LocationsProperty = RegisterProperty<string>(c => c.Locations);
        [CellInfo(GroupName = "Preset")]
        public string Locations
        {
            get { return GetProperty(LocationsProperty); }
            set { SetProperty(LocationsProperty, value); }
        }
        /// <summary>
        /// Backing value is the string "Y" or "N"; the setter writes one of these two and the
        /// getter converts the stored string with ToBoolean.
        /// </summary>
        public static readonly PropertyInfo<string> ProcessBookingAfterSavingProperty = RegisterProperty<string>(c => c.ProcessBookingAfterSaving);
        [CellInfo(ControlType = CtrlType.Switch, GroupName = "Scheduling", Tips = "After a booking record has been save. System will try to allocate ")]
        public bool ProcessBookingAfterSaving
        {
            get { return GetProperty(ProcessBookingAfterSavingProperty).ToBoolean(); }
            set { SetProperty(ProcessBookingAfterSavingProperty, value ? "Y" : "N"); }
        }
        public static readonly PropertyInfo<string> SubFormFormulaProperty = RegisterProperty<string>(c => c.SubFormFormula);
        [CellInfo("FormulaEditor", CellDataType.TEXT, "")]
        public string SubFormFormula
        {
            get { return GetProperty(SubFormFormulaProperty); }
            set { SetProperty(SubFormFormulaProperty, value); }
        }
        public static readonly PropertyInfo<string> ConfirmInAdvanceProperty = RegisterProperty<string>(c => c.ConfirmInAdvance);
        /// <summary>
        /// Kept as free text; no parsing or range check is applied to the day count in this class,
        /// and the same holds for RemindInAdvance.
        /// </summary>
        [CellInfo(Tips = "Enter the number of days, which an appointment this of this type needs a confirmation with the visitor")]
        public string ConfirmInAdvance
        {
            get { return GetProperty(ConfirmInAdvanceProperty); }
            set { SetProperty(ConfirmInAdvanceProperty, value); }
        }
        public static readonly PropertyInfo<string> RemindInAdvanceProperty = RegisterProperty<string>(c => c.RemindInAdvance);
        [CellInfo(Tips = "Enter the number of minutes, which an appointment this of this type will remind the visitor")]
        public string RemindInAdvance
        {
            get { return GetProperty(RemindInAdvanceProperty); }
            set { SetProperty(RemindInAdvanceProperty, value); }
        }

        /// <summary>
        /// Trimmed code; AddInsertParameters uses this result as KEY_FIELDS, so trailing spaces in
        /// Code never reach the key column.
        /// </summary>
        public override string ToString()
        {
            return this.Code.TrimEnd();

        }
        /// <summary>
        /// Reference is the document type, then "#", then the untrimmed Code.
        /// </summary>
        string IDocLink.GetDocLinkRef()
        {
            return $"{((IDocLink)this).GetDocType()}#{Code}";
        }
        string IDocLink.GetDocType()
        {
            return this.GetType().ToEditableClassName().Leaf();
        }
        private void AddSharedCommonRules()
        {
        }



        /// <summary>
        /// Builds validation from the ClassSchema field list: each field gets Required when flagged
        /// and RegExMatch when it has a non-empty pattern, then the shared-rules hook runs.
        /// </summary>
        protected override void AddBusinessRules()
        {
            base.AddBusinessRules();
            foreach (var f in ClassSchema<VisitType>._fieldList.Values)
            {
                if (f.Required)
                    BusinessRules.AddRule(new Required(FieldManager.GetRegisteredProperty(f.PropertyName)));
                if (!string.IsNullOrEmpty(f.RegexPattern))
                    BusinessRules.AddRule(new RegExMatch(FieldManager.GetRegisteredProperty(f.PropertyName), f.RegexPattern));
            }
            AddSharedCommonRules();
        }

        private static string GetDTB()
        {
            return EntityInfo.GetMasterEntityCode(typeof(VisitType));
        }

        #endregion

        #region pbsDataPortal

        /// <summary>
        /// Runs on the client without a server call and sets only DTB; the parameterless
        /// DataPortal.Create&lt;VisitType&gt;() calls in the API helpers land here, giving a blank
        /// object with the right master entity code.
        /// </summary>
        [RunLocal]
        [Create]
        private void Create()//for Csla local rule check at client
        {
            DTB = GetDTB();
        }

        /// <summary>
        /// Creation routes through the API when configured, otherwise through
        /// DataPortal_Create(Criteria); either way the result is marked new.
        /// </summary>
        public static async Task<VisitType> NewVisitTypeAsync(string pCode)
        {
            if (AppConfig.UseAPIDataPortal(typeof(VisitType)))
                return await APIDataPortalCreateAsync(new Criteria(pCode));
            return await DataPortal.CreateAsync<VisitType>(new Criteria(pCode));
        }

        /// <summary>
        /// On the API path a missing record yields null; on the local path an object whose key
        /// fields stayed empty is returned.
        /// </summary>
        public static async Task<VisitType> GetVisitTypeAsync(string pCode)
        {
            if (AppConfig.UseAPIDataPortal(typeof(VisitType)))
                return await APIDataPortalFetchAsync(new Criteria(pCode));
            return await DataPortal.FetchAsync<VisitType>(new Criteria(pCode));
        }

        /// <summary>
        /// Return value differs by path: the API path returns the filter rendered as a parameter
        /// string, or an empty string when the service gave no response, while the local path
        /// returns pCode unchanged.
        /// </summary>
        public static async Task<string> DeleteVisitTypeAsync(string pCode)
        {
            if (AppConfig.UseAPIDataPortal(typeof(VisitType)))
                return await APIDataPortalDeleteAsync(new VisitType.Criteria(pCode));
            else await DataPortal.DeleteAsync<VisitType>(new Criteria(pCode));
            return pCode;
        }

        /// <summary>
        /// Counts matching rows directly in pbs_RFMSC with inline SQL. Single quotes in the trimmed
        /// code are doubled, so a code O'NEIL is sent as 'O''NEIL'. A null or empty code returns
        /// false without querying.
        /// </summary>
        public static async Task<bool> ExistsAsync(string pCode)
        {
            if (string.IsNullOrEmpty(pCode)) return false;
            var cr = new Criteria(pCode);
            var cmd = "SELECT COUNT(*) FROM pbs_RFMSC WHERE PBS_DB='" + GetDTB() + "' AND PBS_TB = 'CVT' AND KEY_FIELDS='" + cr.ToString().Replace("'", "''") + "'";
            if (AppConfig.UseAPIDataPortal(typeof(VisitType)))
                return await RESTDataPortal.GetScalarIntegerAsync(cmd) > 0;
            return await SQLCommander.GetScalarIntegerAsync(cmd) > 0;
        }
        /// <summary>
        /// Checks run in this order: the object must be dirty, savable (which includes passing
        /// rules), and, if new, its code must not already exist. ApplyEdit commits any pending edit
        /// level before the save. In batch-saving mode the cache is left untouched so the caller
        /// can refresh it once.
        /// </summary>
        public async Task<IEditable> SaveBOAsync()
        {
            if (!IsDirty) ExceptionThower.BusinessRuleStop(ResStrConst.NotDirty(this));
            if (!IsSavable) ExceptionThower.BusinessRuleStop(ResStrConst.NotSavable(this));

            if (IsNew && await ExistsAsync(Code)) ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(this));
            ApplyEdit();
            VisitType rt;
            if (AppConfig.UseAPIDataPortal(typeof(VisitType)))
                rt = await APIDataPortalPostAsync(this);
            else rt = await SaveAsync();
            if (!Ctx.IsBatchSavingMode) VisitTypeInfoList.InvalidateCache();
            return rt;
        }

        /// <summary>
        /// Produces an unsaved copy under a new code. The target code is checked first, then the
        /// clone gets the current master entity code and pCode and is marked new so a later save
        /// inserts rather than updates. Rules are re-run so broken rules show on the copy before it
        /// is returned.
        /// </summary>
        public async Task<VisitType> CopyBOAsync(string pCode)
        {
            if (await ExistsAsync(pCode)) ExceptionThower.BusinessRuleStop(string.Format(Voca.Translate("CreateAlreadyExists"), Reflect.PhoebusCommandDesc(this.GetType())));
            var rt = this.Clone();
            rt.DTB = Ctx.EntityInfo.GetMasterEntityCode(typeof(VisitType));
            rt.Code = pCode;
            rt.MarkNew();
            rt.BusinessRules.CheckRules();
            rt.ApplyEdit();
            return rt;
        }

        #region API ===============================================================


        /// <summary>
        /// Starts from a blank local object and replaces it with the service's data only when both
        /// the reader and its Data are present. It is marked new in both cases.
        /// </summary>
        private static async Task<VisitType> APIDataPortalCreateAsync(Criteria criteria)
        {
            VisitType ret = DataPortal.Create<VisitType>();
            var apiRdr = await RESTDataPortal.CreateAsync(APICommand, criteria.GetFilter());
            if (apiRdr != null && apiRdr.Data != null) ret = Fetch(apiRdr.Data);
            ret.MarkNew();
            return ret;
        }

        /// <summary>
        /// Service data becomes a fresh object marked old so a later save is treated as an update;
        /// null is returned when the service sends nothing.
        /// </summary>
        private static async Task<VisitType> APIDataPortalFetchAsync(Criteria criteria)
        {
            var apiRdr = await RESTDataPortal.FetchAsync<APIBOReader>(APICommand, criteria.GetFilter());
            if (apiRdr != null && apiRdr.Data != null)
            {
                var boTmp = Fetch(apiRdr.Data);
                boTmp.MarkOld();
                return boTmp;
            }
            return null;
        }

        /// <summary>
        /// Shared by the create, fetch and post helpers; a blank object from the local Create is
        /// filled from the dictionary by JsonSerialization.
        /// </summary>
        private static VisitType Fetch(Dictionary<string, object> pDic)
        {
            VisitType bo = DataPortal.Create<VisitType>();
            JsonSerialization.PopulateObjectData(bo, pDic);
            return bo;
        }

        /// <summary>
        /// When the service returns data, a new object built from that reply is marked old and its
        /// message is shown. Otherwise the submitted object itself comes back unchanged, still in
        /// whatever new or old state it had.
        /// </summary>
        private static async Task<VisitType> APIDataPortalPostAsync(Csla.Core.BusinessBase pBO)
        {
            var apiRdr = await RESTDataPortal.SaveAsync(APICommand, pBO);
            if (apiRdr != null && apiRdr.Data != null)
            {
                var boTmp = Fetch(apiRdr.Data);
                boTmp.MarkOld();
                AlertService.Alert(apiRdr.Message);
                return boTmp;
            }
            return pBO as VisitType;
        }

        /// <summary>
        /// The service message is shown only when a reader comes back; the returned text is what
        /// DeleteVisitTypeAsync passes on to its caller.
        /// </summary>
        private static async Task<string> APIDataPortalDeleteAsync(Criteria criteria)
        {
            var apiRdr = await RESTDataPortal.DeleteAsync(APICommand, criteria.GetFilter());
            if (apiRdr != null)
            {
                AlertService.Alert(apiRdr.Message);
                return criteria.GetFilter().ToParametersString(false);
            }
            return string.Empty;
        }
        #endregion API

        /// <summary>
        /// BypassPropertyChecks stops rules from firing on each assignment; the single CheckRules
        /// afterwards evaluates them once. For example, the empty Descriptn is reported as broken
        /// on a brand new object.
        /// </summary>
        [RunLocal]
        [Create]
        private void DataPortal_Create(Criteria criteria)
        {
            using (BypassPropertyChecks)
            {
                DTB = criteria.DB;
                Code = criteria.Code;
                Descriptn = string.Empty;
                Suspend = string.Empty;
                EstDuration = string.Empty;
                Locations = string.Empty;
                ProcessBookingAfterSaving = false;
                SubFormFormula = string.Empty;
                ConfirmInAdvance = string.Empty;
                RemindInAdvance = string.Empty;
            }
            BusinessRules.CheckRules();
        }

        /// <summary>
        /// DTB must be set before ExecuteFetch because the fetch command is built from it.
        /// </summary>
        private void DataPortal_Fetch(Criteria criteria)
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                DTB = criteria.DB;
                ExecuteFetch(cn, criteria);
            }
        }
        /// <summary>
        /// Only the first returned row is read; if none exists the object keeps its default values
        /// and Code stays unset.
        /// </summary>
        private void ExecuteFetch(IDbConnection cn, Criteria criteria)
        {
            using (var cmd = cn.Get_RFMSCFetchCommand(DTB, PBS_TB, criteria.ToString()))
            using (var dr = new SafeDataReader(cmd.ExecuteReader()))
                if (dr.Read()) FetchObject(dr);
        }
        /// <summary>
        /// Code comes from the KEY_FIELDS column, not from the XML. PSM_DATA is decompressed and
        /// parsed, and each field is read from an attribute, trimmed, with the booking flag
        /// converted to bool. If decompression or parsing throws, the exception is caught and any
        /// fields not yet assigned keep their prior values.
        /// </summary>
        private void FetchObject(SafeDataReader dr)
        {
            using (BypassPropertyChecks)
            {
                LoadProperty(CodeProperty, dr.GetString("KEY_FIELDS").TrimEnd());
                var xmlStr = dr.GetString("PSM_DATA").TrimEnd();
                if (!string.IsNullOrEmpty(xmlStr))
                {
                    try
                    {
                        var xd = XElement.Parse(Compressor.Decompress(xmlStr));
                        Descriptn = xd.GetStringAttribute("Descriptn".GuessFieldName()).TrimEnd();
                        Suspend = xd.GetStringAttribute("Suspend".GuessFieldName()).TrimEnd();
                        EstDuration = xd.GetStringAttribute("EstDuration".GuessFieldName()).TrimEnd();
                        Locations = xd.GetStringAttribute("Locations".GuessFieldName()).TrimEnd();
                        ProcessBookingAfterSaving = xd.GetStringAttribute("ProcessBookingAfterSaving".GuessFieldName()).ToBoolean();
                        SubFormFormula = xd.GetStringAttribute("SubFormFormula".GuessFieldName()).TrimEnd();
                        ConfirmInAdvance = xd.GetStringAttribute("ConfirmInAdvance".GuessFieldName()).TrimEnd();
                        RemindInAdvance = xd.GetStringAttribute("RemindInAdvance".GuessFieldName()).TrimEnd();
                    }
                    catch (System.Exception ) { }
                }
            }
        }

        protected override void DataPortal_Insert()
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
                ExecuteInsert(cn);
        }

        /// <summary>
        /// The same insert-update command serves both new and existing records.
        /// </summary>
        private void ExecuteInsert(IDbConnection cn)
        {
            using (var cmd = cn.Get_pbs_RFMSC_InsertUpdateCommand())
            {
                AddInsertParameters(cmd);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Mirror of FetchObject: every field becomes an attribute on a "dt" element, the XML is
        /// compressed into PSM_DATA, and the key columns come from DTB, PBS_TB and ToString(). The
        /// code is also stored as a "VisitType" attribute, though FetchObject takes it from
        /// KEY_FIELDS. The booking flag is written as its raw "Y"/"N" string, and UPDATED is
        /// stamped with the current time in the ToSunDate format.
        /// </summary>
        private void AddInsertParameters(IDbCommand cm)
        {
            XElement xl = new XElement("dt");
            xl.AddAttribute("VisitType".GuessFieldName(), ReadProperty(CodeProperty).TrimEnd());
            xl.AddAttribute("Descriptn".GuessFieldName(), ReadProperty(DescriptnProperty).TrimEnd());
            xl.AddAttribute("Suspend".GuessFieldName(), ReadProperty(SuspendProperty).TrimEnd());
            xl.AddAttribute("EstDuration".GuessFieldName(), ReadProperty(EstDurationProperty).DBValue.ToString());
            xl.AddAttribute("Locations".GuessFieldName(), ReadProperty(LocationsProperty).TrimEnd());
            xl.AddAttribute("ProcessBookingAfterSaving".GuessFieldName(), ReadProperty(ProcessBookingAfterSavingProperty).TrimEnd());
            xl.AddAttribute("SubFormFormula".GuessFieldName(), ReadProperty(SubFormFormulaProperty).TrimEnd());
            xl.AddAttribute("ConfirmInAdvance".GuessFieldName(), ReadProperty(ConfirmInAdvanceProperty).TrimEnd());
            xl.AddAttribute("RemindInAdvance".GuessFieldName(), ReadProperty(RemindInAdvanceProperty).TrimEnd());

            cm.Parameters.AddWithValue("@PBS_DB", DTB);
            cm.Parameters.AddWithValue("@PBS_TB", PBS_TB);
            cm.Parameters.AddWithValue("@KEY_FIELDS", this.ToString());
            cm.Parameters.AddWithValue("@LOOKUP", string.Empty);
            cm.Parameters.AddWithValue("@UPDATED", DateTime.Now.ToSunDate());
            cm.Parameters.AddWithValue("@PSM_DATA", Compressor.Compress(xl.ToString()));
        }

        /// <summary>
        /// Updating reuses the insert path because the underlying command inserts or updates by
        /// key.
        /// </summary>
        protected override void DataPortal_Update()
        {
            DataPortal_Insert();
        }

        /// <summary>
        /// DTB is taken from the criteria first because the delete command is keyed on it together
        /// with PBS_TB and the trimmed code.
        /// </summary>
        private void DataPortal_Delete(Criteria criteria)
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                DTB = criteria.DB;
                using (var cmd = cn.Get_RFMSC_DeleteCommand(DTB, PBS_TB, criteria.ToString()))
                    cmd.ExecuteNonQuery();
            }
        }
        #endregion

        #region pbsNestedClasses
        /// <summary>
        /// Carries the lookup key for every data portal path. DB is always the current master
        /// entity code, GetFilter supplies the REST filter under the key "VisitType" with
        /// case-insensitive matching, and ToString supplies the trimmed code used as KEY_FIELDS in
        /// SQL.
        /// </summary>
        [Serializable()]
        private class Criteria : CRB<Criteria>
        {
            public static readonly PropertyInfo<string> VisitTypeProperty = RegisterProperty<string>(c => c.Code);
            public string Code
            {
                get { return ReadProperty(VisitTypeProperty); }
                private set { LoadProperty(VisitTypeProperty, value); }
            }
            internal Criteria(string pCode)
            {
                DB = Ctx.EntityInfo.GetMasterEntityCode(typeof(VisitType));
                Code = pCode;
            }

            internal Dictionary<string, string> GetFilter()
            {
                var dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { "VisitType", Code } };
                return dic;
            }
            public override string ToString()
            {
                return this.Code.TrimEnd();
            }

        }
        #endregion

    }
}
