/*
 * Implements a CSLA editable root for one customer-concern record, keyed by an integer line number
 * and stored in a table whose name ends with the code returned by
 * Ctx.EntityInfo.GetMasterEntityCode. The static factory methods check AppConfig.UseAPIDataPortal
 * for each operation and then take one of two paths: the REST data portal, which rebuilds objects
 * from returned dictionaries, or the CSLA data portal, which reaches the DataPortal_* methods
 * here. Those methods build SQL text or stored procedure names from the private DTB code, so DTB
 * must be set before any fetch, insert or update runs. Values are exposed as strings, while line
 * numbers and dates are held as Int32 and SmartDate.
 */
using Csla;
using Csla.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Threading.Tasks;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Database;
using JALRATO.SmartData;
using JALRATO.CORE.Annotation;
using JALRATO.Interfaces;
using JALRATO.Helper.Exceptions;
using JALRATO.CORE;
using static JALRATO.Ctx;
using SmartDate = JALRATO.SmartData.SmartDate;

namespace JALRATO.BO.CRM
{
    /// <summary>CRN (editable root object).</summary>
    [Serializable()]
    [PhoebusCommand(Desc = "Customer Concern")]
    [DB(TableName = "pbs_CRM_CRN_XXX")]
    public class CRN : EBO<CRN>, IEditable, IDocLink, ISupportQueryInfoList
    {
        /// <summary>
        /// Command name sent with every REST data portal call (create, fetch, save and delete), so
        /// all four API paths address the same server-side handler.
        /// </summary>
        public const string APICommand = "pbs_bo_crm_crn";

        #region BusinessRules

        /// <summary>
        /// Every property change passes through here. Changes during deserialization and
        /// notifications with no property name are dropped. Any other change runs the calculation
        /// rules first and then raises the base notification, so listeners see values those rules
        /// have already recalculated.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            // While the object is being restored, the calculator is not run, so restored values
            // are not recalculated one by one.
            if (_isDeserializing)
                return;
            if (string.IsNullOrEmpty(propertyName))
                return;
            BO.Rules.CalculationRules.Calculator(this, propertyName);
            base.OnPropertyChanged(propertyName);
        }
        #pragma warning restore IDE0060

        #endregion
        #region Properties

        /// <summary>
        /// Private entity code used as the suffix of the table name and of the stored procedure
        /// names. Create, DataPortal_Create, DataPortal_Fetch and CopyBOAsync assign it. It has a
        /// private LoadProperty setter, so assigning it raises no change notification and runs no
        /// rules.
        /// </summary>
        public static readonly PropertyInfo<String> DTBProperty = RegisterProperty<String>(c => c.DTB, string.Empty);
        private String DTB
        {
            get { return ReadProperty(DTBProperty); }
            set { LoadProperty(DTBProperty, value); }
        }

        /// <summary>
        /// The key is stored as Int32 but exposed as a string. The getter converts the int back to
        /// text, and the private setter parses text through ToInteger, so "15" round-trips as 15
        /// and then "15". The DataObjectField attribute marks it as the key and as an identity
        /// column.
        /// </summary>
        public static readonly PropertyInfo<Int32> LineNoProperty = RegisterProperty<Int32>(c => c.LineNo);
        [DataObjectField(true, true)]
        [CellInfo(Hidden = true)]
        public String LineNo
        {
            get { return GetPropertyConvert<Int32, String>(LineNoProperty); }
            private set { LoadProperty(LineNoProperty, value.ToInteger()); }
        }

        public static readonly PropertyInfo<String> CusCodeProperty = RegisterProperty<String>(c => c.CusCode);
        [CellInfo("CUS", GroupName = "Customer Info", Tips = "Customer Code")]
        public String CusCode
        {
            get { return GetProperty(CusCodeProperty); }
            // Every public setter goes through SetProperty, so any assignment outside
            // BypassPropertyChecks raises OnPropertyChanged and runs the calculator for that
            // property name.
            set { SetProperty(CusCodeProperty, value); }
        }

        public static readonly PropertyInfo<String> ProspectIdProperty = RegisterProperty<String>(c => c.ProspectId);
        [CellInfo("pbs.BO.CRM.PROS", GroupName = "Customer Info", Tips = "Prospect ID")]
        public String ProspectId
        {
            get { return GetProperty(ProspectIdProperty); }
            set { SetProperty(ProspectIdProperty, value); }
        }

        public static readonly PropertyInfo<String> ProductTypeProperty = RegisterProperty<String>(c => c.ProductType);
        [CellInfo(GroupName = "Concern", Tips = "Product Type")]
        public String ProductType
        {
            get { return GetProperty(ProductTypeProperty); }
            set { SetProperty(ProductTypeProperty, value); }
        }

        public static readonly PropertyInfo<String> PriceProperty = RegisterProperty<String>(c => c.Price);
        [CellInfo(GroupName = "Concern", Tips = "Price range")]
        public String Price
        {
            get { return GetProperty(PriceProperty); }
            set { SetProperty(PriceProperty, value); }
        }

        public static readonly PropertyInfo<String> LocationProperty = RegisterProperty<String>(c => c.Location);
        [CellInfo(GroupName = "Concern")]
        public String Location
        {
            get { return GetProperty(LocationProperty); }
            set { SetProperty(LocationProperty, value); }
        }

        /// <summary>
        /// Concern01 to Concern10 are ten parallel free-text slots mapped to CONCERN01 to
        /// CONCERN10. Adding another slot means editing DataPortal_Create, FetchObject and
        /// AddInsertParameters together, because each of them lists the fields by hand.
        /// </summary>
        public static readonly PropertyInfo<String> Concern01Property = RegisterProperty<String>(c => c.Concern01);
        [CellInfo(GroupName = "Concern")]
        public String Concern01
        {
            get { return GetProperty(Concern01Property); }
            set { SetProperty(Concern01Property, value); }
        }

        public static readonly PropertyInfo<String> Concern02Property = RegisterProperty<String>(c => c.Concern02);
        [CellInfo(GroupName = "Concern")]
        public String Concern02
        {
            get { return GetProperty(Concern02Property); }
            set { SetProperty(Concern02Property, value); }
        }

        public static readonly PropertyInfo<String> Concern03Property = RegisterProperty<String>(c => c.Concern03);
        [CellInfo(GroupName = "Concern")]
        public String Concern03
        {
            get { return GetProperty(Concern03Property); }
            set { SetProperty(Concern03Property, value); }
        }

        public static readonly PropertyInfo<String> Concern04Property = RegisterProperty<String>(c => c.Concern04);
        [CellInfo(GroupName = "Concern")]
        public String Concern04
        {
            get { return GetProperty(Concern04Property); }
            set { SetProperty(Concern04Property, value); }
        }

        public static readonly PropertyInfo<String> Concern05Property = RegisterProperty<String>(c => c.Concern05);
        [CellInfo(GroupName = "Concern")]
        public String Concern05
        {
            get { return GetProperty(Concern05Property); }
            set { SetProperty(Concern05Property, value); }
        }

        public static readonly PropertyInfo<String> Concern06Property = RegisterProperty<String>(c => c.Concern06);
        [CellInfo(GroupName = "Concern")]
        public String Concern06
        {
            get { return GetProperty(Concern06Property); }
            set { SetProperty(Concern06Property, value); }
        }

        public static readonly PropertyInfo<String> Concern07Property = RegisterProperty<String>(c => c.Concern07);
        [CellInfo(GroupName = "Concern")]
        public String Concern07
        {
            get { return GetProperty(Concern07Property); }
            set { SetProperty(Concern07Property, value); }
        }

        public static readonly PropertyInfo<String> Concern08Property = RegisterProperty<String>(c => c.Concern08);
        [CellInfo(GroupName = "Concern")]
        public String Concern08
        {
            get { return GetProperty(Concern08Property); }
            set { SetProperty(Concern08Property, value); }
        }

        public static readonly PropertyInfo<String> Concern09Property = RegisterProperty<String>(c => c.Concern09);
        [CellInfo(GroupName = "Concern")]
        public String Concern09
        {
            get { return GetProperty(Concern09Property); }
            set { SetProperty(Concern09Property, value); }
        }

        public static readonly PropertyInfo<String> Concern10Property = RegisterProperty<String>(c => c.Concern10);
        [CellInfo(GroupName = "Concern")]
        public String Concern10
        {
            get { return GetProperty(Concern10Property); }
            set { SetProperty(Concern10Property, value); }
        }

        /// <summary>
        /// Held as a SmartDate and shown through its Text. The setter converts the entered string
        /// to a SmartDate, and the database column is read and written as Int32 through the convert
        /// helpers.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> RecordDateProperty = RegisterProperty<SmartDate>(c => c.RecordDate);
        [CellInfo("Calendar", GroupName = "Record Info")]
        public String RecordDate
        {
            get { return GetProperty(RecordDateProperty).Text; }
            set { SetPropertyConvert<SmartDate, String>(RecordDateProperty, value); }
        }

        public static readonly PropertyInfo<String> RecordSourceProperty = RegisterProperty<String>(c => c.RecordSource);
        [CellInfo(GroupName = "Record Info")]
        public String RecordSource
        {
            get { return GetProperty(RecordSourceProperty); }
            set { SetProperty(RecordSourceProperty, value); }
        }

        public static readonly PropertyInfo<String> RecorderProperty = RegisterProperty<String>(c => c.Recorder);
        [CellInfo("JALRATO.BO.HR.EMP", GroupName = "Record Info", Tips = "Employee code of recorder")]
        public String Recorder
        {
            get { return GetProperty(RecorderProperty); }
            set { SetProperty(RecorderProperty, value); }
        }

        /// <summary>
        /// ExtDesc0 to ExtDesc4 are extension text fields, each mapped to an EXT_DESCn column in
        /// the same order in fetch and insert/update.
        /// </summary>
        public static readonly PropertyInfo<String> ExtDesc0Property = RegisterProperty<String>(c => c.ExtDesc0);
        [CellInfo(GroupName = "Extended Description")]
        public String ExtDesc0
        {
            get { return GetProperty(ExtDesc0Property); }
            set { SetProperty(ExtDesc0Property, value); }
        }

        public static readonly PropertyInfo<String> ExtDesc1Property = RegisterProperty<String>(c => c.ExtDesc1);
        [CellInfo(GroupName = "Extended Description")]
        public String ExtDesc1
        {
            get { return GetProperty(ExtDesc1Property); }
            set { SetProperty(ExtDesc1Property, value); }
        }

        public static readonly PropertyInfo<String> ExtDesc2Property = RegisterProperty<String>(c => c.ExtDesc2);
        [CellInfo(GroupName = "Extended Description")]
        public String ExtDesc2
        {
            get { return GetProperty(ExtDesc2Property); }
            set { SetProperty(ExtDesc2Property, value); }
        }

        public static readonly PropertyInfo<String> ExtDesc3Property = RegisterProperty<String>(c => c.ExtDesc3);
        [CellInfo(GroupName = "Extended Description")]
        public String ExtDesc3
        {
            get { return GetProperty(ExtDesc3Property); }
            set { SetProperty(ExtDesc3Property, value); }
        }

        public static readonly PropertyInfo<String> ExtDesc4Property = RegisterProperty<String>(c => c.ExtDesc4);
        [CellInfo(GroupName = "Extended Description")]
        public String ExtDesc4
        {
            get { return GetProperty(ExtDesc4Property); }
            set { SetProperty(ExtDesc4Property, value); }
        }

        /// <summary>
        /// ExtDate0 to ExtDate4 follow the same SmartDate pattern as RecordDate: text in the UI,
        /// SmartDate in memory, Int32 in the EXT_DATEn columns.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> ExtDate0Property = RegisterProperty<SmartDate>(c => c.ExtDate0);
        [CellInfo("Calendar", GroupName = "Extended Date")]
        public String ExtDate0
        {
            get { return GetProperty(ExtDate0Property).Text; }
            set { SetPropertyConvert<SmartDate, String>(ExtDate0Property, value); }
        }

        public static readonly PropertyInfo<SmartDate> ExtDate1Property = RegisterProperty<SmartDate>(c => c.ExtDate1);
        [CellInfo("Calendar", GroupName = "Extended Date")]
        public String ExtDate1
        {
            get { return GetProperty(ExtDate1Property).Text; }
            set { SetPropertyConvert<SmartDate, String>(ExtDate1Property, value); }
        }

        public static readonly PropertyInfo<SmartDate> ExtDate2Property = RegisterProperty<SmartDate>(c => c.ExtDate2);
        [CellInfo("Calendar", GroupName = "Extended Date")]
        public String ExtDate2
        {
            get { return GetProperty(ExtDate2Property).Text; }
            set { SetPropertyConvert<SmartDate, String>(ExtDate2Property, value); }
        }

        public static readonly PropertyInfo<SmartDate> ExtDate3Property = RegisterProperty<SmartDate>(c => c.ExtDate3);
        [CellInfo("Calendar", GroupName = "Extended Date")]
        public String ExtDate3
        {
            get { return GetProperty(ExtDate3Property).Text; }
            set { SetPropertyConvert<SmartDate, String>(ExtDate3Property, value); }
        }

        public static readonly PropertyInfo<SmartDate> ExtDate4Property = RegisterProperty<SmartDate>(c => c.ExtDate4);
        [CellInfo("Calendar", GroupName = "Extended Date")]
        public String ExtDate4
        {
            get { return GetProperty(ExtDate4Property).Text; }
            set { SetPropertyConvert<SmartDate, String>(ExtDate4Property, value); }
        }

        public static readonly PropertyInfo<String> NotesProperty = RegisterProperty<String>(c => c.Notes);
        [CellInfo(GroupName = "Customer Info", ControlType = CtrlType.Memo)]
        public String Notes
        {
            get { return GetProperty(NotesProperty); }
            set { SetProperty(NotesProperty, value); }
        }

        /// <summary>
        /// Registered with an empty friendly name and a new SmartDate as its default. The private
        /// setter loads without rules. Only FetchObject gives it a stored value. Insert and update
        /// write today's date to the column rather than this property, so after a save the
        /// in-memory value stays as it was.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, string.Empty, new SmartDate());
        [CellInfo(Hidden = true)]
        public String Updated
        {
            get { return GetProperty(UpdatedProperty).Text; }
            private set { LoadPropertyConvert<SmartDate, String>(UpdatedProperty, value); }
        }

        /// <summary>
        /// Filled only from the UPDATED_BY column on fetch. Saves send the current user code
        /// instead, and this property is not refreshed afterwards.
        /// </summary>
        public static readonly PropertyInfo<String> UpdatedByProperty = RegisterProperty<String>(c => c.UpdatedBy);
        [CellInfo(Hidden = true)]
        public String UpdatedBy
        {
            get { return GetProperty(UpdatedByProperty); }
            private set { LoadProperty(UpdatedByProperty, value); }
        }

        #endregion

        #region Initial Server DataAccess

        /// <summary>
        /// The display text is the line number with trailing spaces removed.
        /// </summary>
        public override string ToString() => this.LineNo.TrimEnd();

        /// <summary>
        /// Builds the document link as the document type, then "#", then the line number. For
        /// example, a type of "CRN" and line number "15" give "CRN#15".
        /// </summary>
        string IDocLink.GetDocLinkRef() => $"{((IDocLink)this).GetDocType()}#{this.LineNo}";

        /// <summary>
        /// The document type is derived from the runtime type, so a subclass yields a name based on
        /// its own type.
        /// </summary>
        string IDocLink.GetDocType() => GetType().ToEditableClassName().Leaf();

        /// <summary>
        /// Adds no rules. Because AddBusinessRules calls it last, any rule placed here is
        /// registered after the schema-driven Required and RegExMatch rules.
        /// </summary>
        private void AddSharedCommonRules()
        {
        }

        /// <summary>
        /// Override it to set up Business Rules
        /// </summary>
        protected override void AddBusinessRules()
        {
            base.AddBusinessRules();
            // One rule set is built from the class schema. A field flagged Required gets a
            // Required rule, and a field with a non-empty RegexPattern gets a RegExMatch rule.
            // Each field's PropertyName is looked up in FieldManager, so every schema name must
            // match a registered property here.
            foreach (var field in ClassSchema<CRN>._fieldList.Values)
            {
                if (field.Required)
                    this.BusinessRules.AddRule(new Csla.Rules.CommonRules.Required(FieldManager.GetRegisteredProperty(field.PropertyName)));
                if (!string.IsNullOrEmpty(field.RegexPattern))
                    this.BusinessRules.AddRule(new Csla.Rules.CommonRules.RegExMatch(FieldManager.GetRegisteredProperty(field.PropertyName), field.RegexPattern));
            }
            AddSharedCommonRules();
        }

        [RunLocal]
        [Create]
        private void Create()
        {
            // Parameterless create, run locally. It only sets DTB. It is the overload reached by
            // Csla.DataPortal.Create<CRN>() with no criteria, which APIDataPortalCreateAsync and
            // Fetch use.
            DTB = Ctx.EntityInfo.GetMasterEntityCode(typeof(CRN));
        }

        /// <summary>
        /// Returns the same code that the Criteria constructor assigns to DB, so ExistsAsync
        /// queries the table that fetch and delete target.
        /// </summary>
        private static string GetDTB() => Ctx.EntityInfo.GetMasterEntityCode(typeof(CRN));

        /// <summary>
        /// Factory method. Creates a new <see cref="CRN"/> object.
        /// </summary>
        /// <returns>A reference to the created <see cref="CRN"/> object.</returns>
        public static async System.Threading.Tasks.Task<CRN> NewCRNAsync(string pLineNo)
        {
            // On the API path the existence check is skipped and the server decides. On the CSLA
            // path the check runs first, and CreateAsync with a Criteria reaches
            // DataPortal_Create(Criteria) rather than the parameterless Create.
            if (AppConfig.UseAPIDataPortal(typeof(CRN)))
                return await APIDataPortalCreateAsync(new Criteria(pLineNo));
            // An empty pLineNo makes ExistsAsync return false, so creation proceeds without a
            // duplicate check.
            if (await ExistsAsync(pLineNo))
                ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(typeof(CRN).ToString(), pLineNo));
            return await Csla.DataPortal.CreateAsync<CRN>(new Criteria(pLineNo));
        }

        /// <summary>
        /// Factory method. Loads a <see cref="CRN"/> object, based on given parameters.
        /// </summary>
        /// <returns>A reference to the fetched <see cref="CRN"/> object.</returns>
        public static async System.Threading.Tasks.Task<CRN> GetCRNAsync(string pLineNo)
        {
            // The API path returns null when the response has no data. The CSLA path reaches
            // DataPortal_Fetch, which leaves the object with its registered defaults when no row
            // matches.
            if (AppConfig.UseAPIDataPortal(typeof(CRN)))
                return await APIDataPortalFetchAsync(new Criteria(pLineNo));
            return await Csla.DataPortal.FetchAsync<CRN>(new Criteria(pLineNo));
        }

        /// <summary>
        /// Factory method. Deletes a <see cref="CRN"/> object, based on given parameters.
        /// </summary>
        /// <returns>The key of the deleted <see cref="CRN"/> object.</returns>
        public static async System.Threading.Tasks.Task<string> DeleteCRNAsync(string pLineNo)
        {
            // The return value depends on the path. The API path returns the filter parameter
            // string, or an empty string when there was no response. The CSLA path returns pLineNo
            // exactly as given.
            if (AppConfig.UseAPIDataPortal(typeof(CRN)))
                return await APIDataPortalDeleteAsync(new Criteria(pLineNo));
            await Csla.DataPortal.DeleteAsync<CRN>(new Criteria(pLineNo));
            return pLineNo;
        }
        public static async System.Threading.Tasks.Task<Boolean> ExistsAsync(string pLineNo)
        {
            // An empty key answers false without querying.
            if (string.IsNullOrEmpty(pLineNo)) return false;
            // The key is passed through ToInteger before it is placed in the WHERE clause, so the
            // text compared with LINE_NO is always the integer form of the input.
            var _uCommandText = "SELECT COUNT(*) FROM pbs_CRM_CRN_" + GetDTB() + " WHERE  LINE_NO = '" + pLineNo.ToInteger() + "'";
            // Both paths run the same COUNT(*) text, and any count above zero means the record
            // exists.
            if (AppConfig.UseAPIDataPortal(typeof(CRN)))
                return await API.RESTDataPortal.GetScalarIntegerAsync(_uCommandText) > 0;
            return await Database.SQLCommander.GetScalarIntegerAsync(_uCommandText, "") > 0;
        }

        /// <summary>
        /// Factory method. Saves the <see cref="CRN"/> object to the database.
        /// </summary>
        public async System.Threading.Tasks.Task<IEditable> SaveBOAsync()
        {
            // Saving stops unless the object has changes and passes its rules. The object must be
            // both dirty and savable.
            if (!this.IsDirty) { ExceptionThower.BusinessRuleStop(ResStrConst.NotDirty(this)); }
            if (!this.IsSavable) { ExceptionThower.BusinessRuleStop(ResStrConst.NotSavable(this)); }

            // Commits any open edit level before saving, so the saved state includes uncommitted
            // edits.
            ApplyEdit();
            var _uCRN = this;
            // Both branches return a different instance from this. The API branch builds one from
            // the response, and SaveAsync returns the data portal's result. Callers must continue
            // with the returned object.
            if (AppConfig.UseAPIDataPortal(typeof(CRN)))
                _uCRN = await APIDataPortalPostAsync(this);
            else
                _uCRN = await this.SaveAsync();
            // In batch saving mode the CRNInfoList cache is left as it is. Otherwise it is
            // invalidated after each save.
            if (!IsBatchSavingMode) CRNInfoList.InvalidateCache();
            return _uCRN;
        }

        public Task<CRN> CopyBOAsync(String pLineNo)
        {
            var _uCopy = this.Clone();
            _uCopy.DTB = GetDTB();
            _uCopy.LineNo = pLineNo;
            _uCopy.MarkNew();
            _uCopy.BusinessRules.CheckRules();
            _uCopy.ApplyEdit();
            return Task.FromResult(_uCopy);
        }

        private static async Task<CRN> APIDataPortalCreateAsync(Criteria criteria)
        {
            // Starts from a locally created default object, which runs the parameterless Create
            // and sets DTB. If the server returns data, that object is replaced with one built
            // from the data. Either way the result is marked new, so its first save inserts.
            var _uRet = Csla.DataPortal.Create<CRN>();
            var _uReader = await API.RESTDataPortal.CreateAsync(APICommand, criteria.GetFilter());
            if (_uReader is not null && _uReader.Data is not null)
                _uRet = Fetch(_uReader.Data);
            _uRet.MarkNew();
            return _uRet;
        }

        private static async Task<CRN> APIDataPortalFetchAsync(Criteria criteria)
        {
            // An object built from server data is marked old, so a later save goes to
            // DataPortal_Update or the API's update. With no data, null is returned.
            var _uReader = await API.RESTDataPortal.FetchAsync<API.APIBOReader>(APICommand, criteria.GetFilter());
            if (_uReader is not null && _uReader.Data is not null)
            {
                var _uRet = Fetch(_uReader.Data);
                _uRet.MarkOld();
                return _uRet;
            }
            return null;
        }

        /// <summary>
        /// Builds an object through the parameterless Create, so DTB is set. It then copies
        /// dictionary entries onto its properties through PopulateObjectData.
        /// </summary>
        private static CRN Fetch(Dictionary<string, object> pDic)
        {
            var _uCRN = Csla.DataPortal.Create<CRN>();
            Serializer.JsonSerialization.PopulateObjectData(_uCRN, pDic);
            return _uCRN;
        }


        /// <summary>
        /// When the server returns data, the rebuilt object is marked old and the server message is
        /// shown. Otherwise the object passed in is returned with its state unchanged.
        /// </summary>
        private static async Task<CRN> APIDataPortalPostAsync(Csla.Core.BusinessBase pBO)
        {
            var _uReader = await API.RESTDataPortal.SaveAsync(APICommand, pBO);
            if (_uReader is not null && _uReader.Data is not null)
            {
                var _uRet = Fetch(_uReader.Data);
                _uRet.MarkOld();
                JALRATO.Services.UI.AlertService.Alert(_uReader.Message);
                return _uRet;
            }
            return pBO as CRN;
        }

        /// <summary>
        /// The server message is shown whenever any response arrives. The returned key text is
        /// built from the same filter that was sent.
        /// </summary>
        private static async Task<string> APIDataPortalDeleteAsync(Criteria criteria)
        {
            var _uReader = await API.RESTDataPortal.DeleteAsync(APICommand, criteria.GetFilter());
            if (_uReader is not null)
            {
                JALRATO.Services.UI.AlertService.Alert(_uReader.Message);

                // GetFilter is called again here, so the string returned reflects the criteria's
                // normalised LineNo, not the caller's raw input.
                return criteria.GetFilter().ToParametersString(false);
            }
            return string.Empty;
        }
        #endregion

        #region Server DataPortal

        [RunLocal]
        [Create]
        private void DataPortal_Create(Criteria criteria)
        {
            // Rules and authorization are skipped for these assignments. CheckRules then evaluates
            // all rules once at the end.
            using (BypassPropertyChecks)
            {
                // DB was set by the Criteria constructor, so a new object targets the same table
                // as the existence check.
                DTB = criteria.DB;
                LineNo = criteria.LineNo.ToString();
                CusCode = string.Empty;
                ProspectId = string.Empty;
                ProductType = string.Empty;
                Price = string.Empty;
                Location = string.Empty;
                Concern01 = string.Empty;
                Concern02 = string.Empty;
                Concern03 = string.Empty;
                Concern04 = string.Empty;
                Concern05 = string.Empty;
                Concern06 = string.Empty;
                Concern07 = string.Empty;
                Concern08 = string.Empty;
                Concern09 = string.Empty;
                Concern10 = string.Empty;
                // Date properties are set through their string setters, so an empty string reaches
                // SetPropertyConvert<SmartDate, String>.
                RecordDate = string.Empty;
                RecordSource = string.Empty;
                Recorder = string.Empty;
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
                Notes = string.Empty;
                // Updated and UpdatedBy have private setters that load directly, so these two
                // assignments never run rules even outside the bypass block.
                Updated = string.Empty;
                UpdatedBy = string.Empty;
            }
            // Rules are evaluated after blanking, so Required rules from the schema mark empty
            // fields broken, and a new object can start out not savable.
            BusinessRules.CheckRules();
        }

        private void DataPortal_Fetch(Criteria criteria)
        {
            // DTB is assigned before ExecuteFetch because the SELECT builds its table name from
            // DTB.
            using (var _uConn = ConnectionFactory.GetDBConnection(true))
            {
                DTB = criteria.DB;
                ExecuteFetch(_uConn, criteria);
            }
        }

        private void ExecuteFetch(IDbConnection cn, Criteria criteria)
        {
            using (var _uCmd = cn.CreateSQLCommand(CommandType.Text))
            {
                // criteria.LineNo has already gone through ToInteger and back to text, so the
                // WHERE value is the integer form of the key.
                _uCmd.SetDBCommand(CommandType.Text, "SELECT * FROM pbs_CRM_CRN_" + DTB + " WHERE  LINE_NO = '" + criteria.LineNo + "'");
                using var _uDr = new SafeDataReader(_uCmd.ExecuteReader());
                // Only the first row is read. If no row matches, FetchObject is not called and the
                // properties keep their defaults.
                if (_uDr.Read())
                {
                    FetchObject(_uDr);
                }
            }
        }

        private void FetchObject(SafeDataReader dr)
        {
            using (BypassPropertyChecks)
            {
                // Values are loaded straight into the backing fields without rules. SafeDataReader
                // turns database nulls into defaults, so TrimEnd receives an empty string instead
                // of null. Trailing padding is removed from every text column.
                LoadProperty(LineNoProperty, dr.GetInt32("LINE_NO"));
                LoadProperty(CusCodeProperty, dr.GetString("CUS_CODE").TrimEnd());
                LoadProperty(ProspectIdProperty, dr.GetString("PROSPECT_ID").TrimEnd());
                LoadProperty(ProductTypeProperty, dr.GetString("PRODUCT_TYPE").TrimEnd());
                LoadProperty(PriceProperty, dr.GetString("PRICE").TrimEnd());
                LoadProperty(LocationProperty, dr.GetString("LOCATION").TrimEnd());
                LoadProperty(Concern01Property, dr.GetString("CONCERN01").TrimEnd());
                LoadProperty(Concern02Property, dr.GetString("CONCERN02").TrimEnd());
                LoadProperty(Concern03Property, dr.GetString("CONCERN03").TrimEnd());
                LoadProperty(Concern04Property, dr.GetString("CONCERN04").TrimEnd());
                LoadProperty(Concern05Property, dr.GetString("CONCERN05").TrimEnd());
                LoadProperty(Concern06Property, dr.GetString("CONCERN06").TrimEnd());
                LoadProperty(Concern07Property, dr.GetString("CONCERN07").TrimEnd());
                LoadProperty(Concern08Property, dr.GetString("CONCERN08").TrimEnd());
                LoadProperty(Concern09Property, dr.GetString("CONCERN09").TrimEnd());
                LoadProperty(Concern10Property, dr.GetString("CONCERN10").TrimEnd());
                // Dates are stored as integers and converted to SmartDate on load.
                // AddInsertParameters reverses this with ReadPropertyConvert<SmartDate, Int32>.
                LoadPropertyConvert<SmartDate, Int32>(RecordDateProperty, dr.GetInt32("RECORD_DATE"));
                LoadProperty(RecordSourceProperty, dr.GetString("RECORD_SOURCE").TrimEnd());
                LoadProperty(RecorderProperty, dr.GetString("RECORDER").TrimEnd());
                LoadProperty(ExtDesc0Property, dr.GetString("EXT_DESC0").TrimEnd());
                LoadProperty(ExtDesc1Property, dr.GetString("EXT_DESC1").TrimEnd());
                LoadProperty(ExtDesc2Property, dr.GetString("EXT_DESC2").TrimEnd());
                LoadProperty(ExtDesc3Property, dr.GetString("EXT_DESC3").TrimEnd());
                LoadProperty(ExtDesc4Property, dr.GetString("EXT_DESC4").TrimEnd());
                LoadPropertyConvert<SmartDate, Int32>(ExtDate0Property, dr.GetInt32("EXT_DATE0"));
                LoadPropertyConvert<SmartDate, Int32>(ExtDate1Property, dr.GetInt32("EXT_DATE1"));
                LoadPropertyConvert<SmartDate, Int32>(ExtDate2Property, dr.GetInt32("EXT_DATE2"));
                LoadPropertyConvert<SmartDate, Int32>(ExtDate3Property, dr.GetInt32("EXT_DATE3"));
                LoadPropertyConvert<SmartDate, Int32>(ExtDate4Property, dr.GetInt32("EXT_DATE4"));
                LoadProperty(NotesProperty, dr.GetString("NOTES").TrimEnd());
                LoadPropertyConvert<SmartDate, Int32>(UpdatedProperty, dr.GetInt32("UPDATED"));
                LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
            }
        }

        protected override void DataPortal_Insert()
        {
            // Opens a connection for the insert, which ExecuteInsert runs and which is disposed
            // when the method returns.
            using var _uConn = ConnectionFactory.GetDBConnection(true);
            ExecuteInsert(_uConn);
        }

        private void ExecuteInsert(IDbConnection cn)
        {
            using var _uCmd = cn.CreateSQLCommand(CommandType.Text);
            // Runs the insert stored procedure whose name ends with DTB, so DTB must already be
            // set on a new object.
            _uCmd.SetDBCommand(CommandType.StoredProcedure, "pbs_CRM_CRN_" + DTB + "_Insert");
            // @LINE_NO is sent as an output parameter seeded with the current key. After the call,
            // the key is taken from what the procedure returns.
            _uCmd.Parameters.AddWithValue("@LINE_NO", this.LineNo.ToInteger()).Direction = ParameterDirection.Output;
            AddInsertParameters(_uCmd);
            _uCmd.ExecuteNonQuery();
            // Overwrites LineNo with the procedure's returned id, so after insert the object
            // carries the key stored in the database, which may differ from the key requested at
            // creation.
            LineNo = _uCmd.GetReturnIdAsInteger("@LINE_NO").ToString();
        }

        private void AddInsertParameters(IDbCommand cm)
        {
            cm.Parameters.AddWithValue("@CUS_CODE", this.ReadProperty(CusCodeProperty));
            cm.Parameters.AddWithValue("@PROSPECT_ID", this.ReadProperty(ProspectIdProperty));
            cm.Parameters.AddWithValue("@PRODUCT_TYPE", this.ReadProperty(ProductTypeProperty));
            cm.Parameters.AddWithValue("@PRICE", this.ReadProperty(PriceProperty));
            cm.Parameters.AddWithValue("@LOCATION", this.ReadProperty(LocationProperty));
            cm.Parameters.AddWithValue("@CONCERN01", this.ReadProperty(Concern01Property));
            cm.Parameters.AddWithValue("@CONCERN02", this.ReadProperty(Concern02Property));
            cm.Parameters.AddWithValue("@CONCERN03", this.ReadProperty(Concern03Property));
            cm.Parameters.AddWithValue("@CONCERN04", this.ReadProperty(Concern04Property));
            cm.Parameters.AddWithValue("@CONCERN05", this.ReadProperty(Concern05Property));
            cm.Parameters.AddWithValue("@CONCERN06", this.ReadProperty(Concern06Property));
            cm.Parameters.AddWithValue("@CONCERN07", this.ReadProperty(Concern07Property));
            cm.Parameters.AddWithValue("@CONCERN08", this.ReadProperty(Concern08Property));
            cm.Parameters.AddWithValue("@CONCERN09", this.ReadProperty(Concern09Property));
            cm.Parameters.AddWithValue("@CONCERN10", this.ReadProperty(Concern10Property));
            cm.Parameters.AddWithValue("@RECORD_DATE", this.ReadPropertyConvert<SmartDate, Int32>(RecordDateProperty));
            cm.Parameters.AddWithValue("@RECORD_SOURCE", this.ReadProperty(RecordSourceProperty));
            cm.Parameters.AddWithValue("@RECORDER", this.ReadProperty(RecorderProperty));
            cm.Parameters.AddWithValue("@EXT_DESC0", this.ReadProperty(ExtDesc0Property));
            cm.Parameters.AddWithValue("@EXT_DESC1", this.ReadProperty(ExtDesc1Property));
            cm.Parameters.AddWithValue("@EXT_DESC2", this.ReadProperty(ExtDesc2Property));
            cm.Parameters.AddWithValue("@EXT_DESC3", this.ReadProperty(ExtDesc3Property));
            cm.Parameters.AddWithValue("@EXT_DESC4", this.ReadProperty(ExtDesc4Property));
            cm.Parameters.AddWithValue("@EXT_DATE0", this.ReadPropertyConvert<SmartDate, Int32>(ExtDate0Property));
            cm.Parameters.AddWithValue("@EXT_DATE1", this.ReadPropertyConvert<SmartDate, Int32>(ExtDate1Property));
            cm.Parameters.AddWithValue("@EXT_DATE2", this.ReadPropertyConvert<SmartDate, Int32>(ExtDate2Property));
            cm.Parameters.AddWithValue("@EXT_DATE3", this.ReadPropertyConvert<SmartDate, Int32>(ExtDate3Property));
            cm.Parameters.AddWithValue("@EXT_DATE4", this.ReadPropertyConvert<SmartDate, Int32>(ExtDate4Property));
            cm.Parameters.AddWithValue("@NOTES", this.ReadProperty(NotesProperty));
            // The audit date is always today's date at save time, converted by ToSunDate, whatever
            // the Updated property holds.
            cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
            cm.Parameters.AddWithValue("@UPDATED_BY", JALRATO.Ctx.UserInfo.CurrentUserCode);
        }

        protected override void DataPortal_Update()
        {
            // Update calls the _Update procedure with @LINE_NO as a plain input, so the key is not
            // changed by an update.
            using var _uConn = ConnectionFactory.GetDBConnection(true);
            using var _uCmd = _uConn.CreateSQLCommand(CommandType.Text);
            _uCmd.SetDBCommand(CommandType.StoredProcedure, "pbs_CRM_CRN_" + DTB + "_Update");
            _uCmd.Parameters.AddWithValue("@LINE_NO", this.LineNo.ToInteger());
            AddInsertParameters(_uCmd);
            _uCmd.ExecuteNonQuery();
        }


        /// <summary>
        /// Delete uses criteria.DB, not DTB, for the table name, and runs a text DELETE filtered on
        /// LINE_NO. No check is made of how many rows were removed.
        /// </summary>
        private void DataPortal_Delete(Criteria criteria)
        {
            using var _uConn = ConnectionFactory.GetDBConnection(true);
            using var _uCmd = _uConn.CreateSQLCommand(CommandType.Text);
            _uCmd.CommandText = "DELETE FROM pbs_CRM_CRN_" + criteria.DB + " WHERE LINE_NO = '" + criteria.LineNo + "'";
            _uCmd.ExecuteNonQuery();
        }

        #endregion

        #region Check specific state

        /// <summary>
        /// Delegates to CRNInfoList with the caller's filters unchanged. This satisfies
        /// ISupportQueryInfoList without loading any CRN itself.
        /// </summary>
        public async Task<System.Collections.IEnumerable> GetInfoListAsync(Dictionary<string, string> pFilters)
        {
            return await CRNInfoList.GetInfoListAsync(pFilters);
        }

        #endregion

        #region Common

        /// <summary>
        /// Carries the key for create, fetch and delete. DB is inherited from the base criteria
        /// class and is set in the constructor. LineNo is stored as int and read back as text.
        /// </summary>
        [Serializable()]
        private class Criteria : CORE.CRB<Criteria>
        {
            #region Properties
            public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
            public String LineNo
            {
                get { return this.ReadProperty(LineNoProperty).ToString(); }
                private set { LoadProperty(LineNoProperty, value.ToInteger()); }
            }
            #endregion

            #region Constructor

            /// <summary>Constructor.</summary>
            internal Criteria(string pLineNo)
            {
                // DB is set before LineNo and always comes from the master entity code for CRN, so
                // every criteria targets the same suffixed table as GetDTB.
                DB = Ctx.EntityInfo.GetMasterEntityCode(typeof(CRN));
                this.LineNo = pLineNo;
            }

            #endregion

            internal Dictionary<string, string> GetFilter()
            {
                // The filter key "LineNo" is matched case-insensitively, and its value is the
                // normalised key. For example, a criteria built from "15" gives {LineNo: "15"}.
                var _uFilter = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase){
                    {"LineNo" , this.LineNo.ToString()}
                };
                return _uFilter;
            }
            /// <summary>
            /// Gives the same trimmed key text as CRN.ToString.
            /// </summary>
            public override string ToString() => this.LineNo.TrimEnd();

        }
        #endregion

    }
}

#pragma warning restore IDE1006 // Naming Styles
