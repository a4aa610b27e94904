/*
 * Represents one contract row of the pbs_CONTRACT table as a CSLA editable object, with its
 * payment plan rows (CPPs) and contacts (CNTs) as lazily created child lists. Every factory method
 * checks AppConfig.UseAPIDataPortal first and then goes either through the REST helpers, which map
 * server dictionaries onto a fresh instance, or through the local DataPortal, which runs
 * DataPortal_Create, DataPortal_Fetch, DataPortal_Insert/Update or DataPortal_Delete. Dates and
 * numbers are held as SmartDate, SmartInt32 and SmartFloat but shown as strings, and SignedBy and
 * Dag share one fixed-width column. SaveBOAsync runs dirty, savable and duplicate checks before
 * saving and then clears the CTRInfoList cache unless batch saving is on.
 */
using System;
using System.Threading.Tasks;
using System.Data;
using Csla;
using Csla.Rules;
using Csla.Rules.CommonRules;
using Csla.Data;
using static JALRATO.Ctx;
using JALRATO.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using JALRATO.BO.Rules;
using JALRATO.CORE;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.SmartData;
using JALRATO.CORE.Annotation;
using JALRATO.Database;
using JALRATO.API;
using JALRATO.Services.UI;
using JALRATO.Helper.Exceptions;
using JALRATO.UI;

namespace JALRATO.BO.RE
{
    /// <summary>
    /// The class implements three contracts: IEditable through SaveBOAsync, IDocLink through
    /// GetDocLinkRef and GetDocType, and ISupportScripts through GetScriptDictionary. The DB
    /// attribute names pbs_CONTRACT, the same table that the SQL below reads and deletes from.
    /// </summary>
    [Serializable()]
    [DB(TableName = "pbs_CONTRACT")]
    [PhoebusCommand(Desc ="Contract (RE)")]
    public class CTR : EBO<CTR>, IEditable, IDocLink, ISupportScripts
    {
        #region Static Fields
        /// <summary>
        /// This command name is passed to every RESTDataPortal call (create, fetch, save, delete),
        /// so the server must route it to this object type.
        /// </summary>
        public const string APICommand = "pbs_bo_re_ctr";
#pragma warning disable 0169
        #endregion Static Fields

        #region Properties
        /// <summary>
        /// DTB is the entity code that every query filters on. It defaults to an empty string, has
        /// no rules or UI cell, and is filled from GetMasterEntityCode or from Criteria.DB. Because
        /// it is read and written with ReadProperty/LoadProperty, changing it neither marks the
        /// object dirty nor runs rules.
        /// </summary>
        public static readonly PropertyInfo<string> DTBProperty = RegisterProperty<string>(c => c.DTB, string.Empty);
        internal string DTB
        {
            get { return ReadProperty(DTBProperty); }
            set { LoadProperty(DTBProperty, value); }
        }

        /// <summary>
        /// This is the key column. The private setter means it is set only by DataPortal_Create,
        /// CopyBOAsync or the load in FetchObject, so callers choose the id through NewCTRAsync or
        /// CopyBOAsync.
        /// </summary>
        public static readonly PropertyInfo<string> ContractIdProperty = RegisterProperty<string>(c => c.ContractId);
        [DataObjectField(true, false)]
        [CellInfo("CTR", CellDataType.Text, "", CtrlType.Lookup, GroupName = "Short Info")]
        [Rule(Required = true)]
        public string ContractId
        {
            get { return GetProperty(ContractIdProperty); }
            private set { LoadProperty(ContractIdProperty, value); }
        }

        public static readonly PropertyInfo<string> TitleProperty = RegisterProperty<string>(c => c.Title);
        [CellInfo(GroupName = "Short Info")]
        public string Title
        {
            get { return GetProperty(TitleProperty); }
            set { SetProperty(TitleProperty, value); }
        }
        /// <summary>
        /// ContractType has no field of its own. Reading or writing it goes straight to AnalO8, so
        /// change notification and the stored column are those of AnalO8.
        /// </summary>
        [CellInfo(GroupName = "Short Info", Tips = "Contract type is used to classify contracts to groups. It stored to Analysis O8")]
        public string ContractType
        {
            get { return AnalO8; }
            set { AnalO8 = value; }
        }

        /// <summary>
        /// ClientId is required. New objects start with it empty, so the rule is broken until a
        /// client is entered and IsSavable stays false.
        /// </summary>
        public static readonly PropertyInfo<string> ClientIdProperty = RegisterProperty<string>(c => c.ClientId);
        [CellInfo(GroupName = "Client Info")]
        [Rule(Required = true)]
        public string ClientId
        {
            get { return GetProperty(ClientIdProperty); }
            set { SetProperty(ClientIdProperty, value); }
        }

        public static readonly PropertyInfo<string> PropertyIdProperty = RegisterProperty<string>(c => c.PropertyId);
        /// <summary>
        /// PropertyId is picked through a lookup on the RE property object and is stored as a plain
        /// string column.
        /// </summary>
        [CellInfo("JALRATO.BO.RE.PRO", CellDataType.Text, "", CtrlType.Lookup, GroupName = "Property Info")]
        public string PropertyId
        {
            get { return GetProperty(PropertyIdProperty); }
            set { SetProperty(PropertyIdProperty, value); }
        }

        public static readonly PropertyInfo<string> EmplIdProperty = RegisterProperty<string>(c => c.EmplId);
        /// <summary>
        /// EmplId and SignedBy both look up employees, but only EmplId has its own column. SignedBy
        /// shares the SIGNED_BY column with Dag.
        /// </summary>
        [CellInfo("JALRATO.BO.HR.EMP", CellDataType.Text, "", CtrlType.Lookup, GroupName = "Short Info", Tips = "Person in charge, who take care of this contract")]
        public string EmplId
        {
            get { return GetProperty(EmplIdProperty); }
            set { SetProperty(EmplIdProperty, value); }
        }

        public static readonly PropertyInfo<string> SignedByProperty = RegisterProperty<string>(c => c.SignedBy);
        [CellInfo("JALRATO.BO.HR.EMP", CellDataType.Text, "", CtrlType.Lookup, GroupName = "Short Info", Tips = "Employee who signs this contract")]
        public string SignedBy
        {
            get { return GetProperty(SignedByProperty); }
            set { SetProperty(SignedByProperty, value); }
        }

        public static readonly PropertyInfo<string> DagProperty = RegisterProperty<string>(c => c.Dag);
        /// <summary>
        /// Dag is not a column of its own. It occupies the last 5 characters of SIGNED_BY, after
        /// the 10 characters of SignedBy.
        /// </summary>
        [CellInfo("JALRATO.UsrMan.DA", CellDataType.Text, "", CtrlType.Lookup, GroupName = "Short Info")]
        public string Dag
        {
            get { return GetProperty(DagProperty); }
            set { SetProperty(DagProperty, value); }
        }

        /// <summary>
        /// The date is held as SmartDate and exposed as its Text. Setting the string converts it
        /// back through SetPropertyConvert, and the database keeps it as an Int32 that FetchObject
        /// and AddInsertParameters convert in each direction.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> ContrDateProperty = RegisterProperty<SmartDate>(c => c.ContrDate);
        [CellInfo("Calendar", CellDataType.Text, "", CtrlType.Lookup, GroupName = "Contract Dates", Tips = "The date when contract is signed")]
        public string ContrDate
        {
            get { return GetProperty(ContrDateProperty).Text; }
            set { SetPropertyConvert<SmartDate, string>(ContrDateProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> StartDateProperty = RegisterProperty<SmartDate>(c => c.StartDate);
        [CellInfo("Calendar", CellDataType.Text, "", CtrlType.Lookup, GroupName = "Contract Dates", Tips = "The date when contract start to generate receivables transactions")]
        public string StartDate
        {
            get { return GetProperty(StartDateProperty).Text; }
            set { SetPropertyConvert<SmartDate, string>(StartDateProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> EndDateProperty = RegisterProperty<SmartDate>(c => c.EndDate);
        [CellInfo("Calendar", CellDataType.Text, "", CtrlType.Lookup, GroupName = "Contract Dates", Tips = "The delivery date of this contract. When contract object is handled to customer")]
        public string EndDate
        {
            get { return GetProperty(EndDateProperty).Text; }
            set { SetPropertyConvert<SmartDate, string>(EndDateProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> AnnualRevDateProperty = RegisterProperty<SmartDate>(c => c.AnnualRevDate);
        [CellInfo("Calendar", CellDataType.Text, "", CtrlType.Lookup, GroupName = "Contract Dates", Tips = "In case the contract is needed to revise annually (renting). This date is used to alert the person in charge.", Hidden = true)]
        public string AnnualRevDate
        {
            get { return GetProperty(AnnualRevDateProperty).Text; }
            set { SetPropertyConvert<SmartDate, string>(AnnualRevDateProperty, value); }
        }

        /// <summary>
        /// Unlike the date and amount properties, this getter converts through GetPropertyConvert
        /// rather than reading .Text. It is still stored as an Int32 NOTIFY_DAYS column.
        /// </summary>
        public static readonly PropertyInfo<SmartInt32> NotifyDaysProperty = RegisterProperty<SmartInt32>(c => c.NotifyDays);
        [CellInfo(GroupName = "Contract Dates", Tips = "How many days before the end date of contract. The person incharge should take action.", Hidden = true)]
        public string NotifyDays
        {
            get { return GetPropertyConvert<SmartInt32, string>(NotifyDaysProperty); }
            set { SetPropertyConvert<SmartInt32, string>(NotifyDaysProperty, value); }
        }

        /// <summary>
        /// Amount is held as SmartFloat, shown as text, and written as a Decimal AMOUNT parameter.
        /// </summary>
        public static readonly PropertyInfo<SmartFloat> AmountProperty = RegisterProperty<SmartFloat>(c => c.Amount);
        [CellInfo(GroupName = "Contract Values", Tips = "Enter the contract value")]
        public string Amount
        {
            get { return GetProperty(AmountProperty).Text; }
            set { SetPropertyConvert<SmartFloat, string>(AmountProperty, value); }
        }

        /// <summary>
        /// TaxRate stays a string. The pattern allows only digits, commas and dots, and the * also
        /// lets an empty value pass, so "10.5" and "" are accepted while "10%" is rejected.
        /// </summary>
        public static readonly PropertyInfo<string> TaxRateProperty = RegisterProperty<string>(c => c.TaxRate);
        [CellInfo(GroupName = "Contract Values", Tips = "Enter the tax rate")]
        [Rule(RegexRule = "^[0-9,\\.]*$")]
        public string TaxRate
        {
            get { return GetProperty(TaxRateProperty); }
            set { SetProperty(TaxRateProperty, value); }
        }

        public static readonly PropertyInfo<string> ConvCodeProperty = RegisterProperty<string>(c => c.ConvCode);
        [CellInfo("JALRATO.BO.LA.CN", CellDataType.Text, "", CtrlType.Lookup, GroupName = "Contract Values", Tips = "The currency of contract value")]
        public string ConvCode
        {
            get { return GetProperty(ConvCodeProperty); }
            set { SetProperty(ConvCodeProperty, value); }
        }

        public static readonly PropertyInfo<string> PaymtTermsProperty = RegisterProperty<string>(c => c.PaymtTerms);
        /// <summary>
        /// PaymtTerms holds a code picked from the PTD lookup and is saved as entered. Nothing in
        /// this class falls back to another term when it is empty.
        /// </summary>
        [CellInfo("PTD", CellDataType.Text, "", CtrlType.Lookup, GroupName = "Payment Plan", Tips = "Select from the list of payment term, applying for this contract. If empty, the payment term of the attached unit is used")]
        public string PaymtTerms
        {
            get { return GetProperty(PaymtTermsProperty); }
            set { SetProperty(PaymtTermsProperty, value); }
        }

        public static readonly PropertyInfo<string> PaymtDescProperty = RegisterProperty<string>(c => c.PaymtDesc);
        [CellInfo(GroupName = "Payment Plan", Tips = "Short description of the payment term")]
        public string PaymtDesc
        {
            get { return GetProperty(PaymtDescProperty); }
            set { SetProperty(PaymtDescProperty, value); }
        }

        public static readonly PropertyInfo<string> ContrTemplateProperty = RegisterProperty<string>(c => c.ContrTemplate);
        [CellInfo(GroupName = "Short Info", Tips = "The template, which is used to print out this contract")]
        public string ContrTemplate
        {
            get { return GetProperty(ContrTemplateProperty); }
            set { SetProperty(ContrTemplateProperty, value); }
        }

        /// <summary>
        /// The status enum is stored as its Int32 value. DataPortal_Create starts every new
        /// contract at CTRStatus.Draft.
        /// </summary>
        public static readonly PropertyInfo<CTRStatus> ContrStatusProperty = RegisterProperty<CTRStatus>(c => c.ContrStatus);
        [CellInfo(GroupName = "Short Info", Tips = "Contract status is normally set by contract processing.")]
        public CTRStatus ContrStatus
        {
            get { return GetProperty(ContrStatusProperty); }
            set { SetProperty(ContrStatusProperty, value); }
        }

        public static readonly PropertyInfo<string> NotesProperty = RegisterProperty<string>(c => c.Notes);
        [CellInfo(ControlType = CtrlType.MultiLineText, GroupName = "Memo")]
        public string Notes
        {
            get { return GetProperty(NotesProperty); }
            set { SetProperty(NotesProperty, value); }
        }

        /// <summary>
        /// AnalO0 through AnalO9 map one to one onto the ANAL_O0..ANAL_O9 columns. AnalO8 is also
        /// reachable as ContractType and AnalO9 as InterestProfile.
        /// </summary>
        public static readonly PropertyInfo<string> AnalO0Property = RegisterProperty<string>(c => c.AnalO0);
        public string AnalO0
        {
            get { return GetProperty(AnalO0Property); }
            set { SetProperty(AnalO0Property, value); }
        }

        public static readonly PropertyInfo<string> AnalO1Property = RegisterProperty<string>(c => c.AnalO1);
        public string AnalO1
        {
            get { return GetProperty(AnalO1Property); }
            set { SetProperty(AnalO1Property, value); }
        }

        public static readonly PropertyInfo<string> AnalO2Property = RegisterProperty<string>(c => c.AnalO2);
        public string AnalO2
        {
            get { return GetProperty(AnalO2Property); }
            set { SetProperty(AnalO2Property, value); }
        }

        public static readonly PropertyInfo<string> AnalO3Property = RegisterProperty<string>(c => c.AnalO3);
        public string AnalO3
        {
            get { return GetProperty(AnalO3Property); }
            set { SetProperty(AnalO3Property, value); }
        }

        public static readonly PropertyInfo<string> AnalO4Property = RegisterProperty<string>(c => c.AnalO4);
        public string AnalO4
        {
            get { return GetProperty(AnalO4Property); }
            set { SetProperty(AnalO4Property, value); }
        }

        public static readonly PropertyInfo<string> AnalO5Property = RegisterProperty<string>(c => c.AnalO5);
        public string AnalO5
        {
            get { return GetProperty(AnalO5Property); }
            set { SetProperty(AnalO5Property, value); }
        }

        public static readonly PropertyInfo<string> AnalO6Property = RegisterProperty<string>(c => c.AnalO6);
        public string AnalO6
        {
            get { return GetProperty(AnalO6Property); }
            set { SetProperty(AnalO6Property, value); }
        }

        public static readonly PropertyInfo<string> AnalO7Property = RegisterProperty<string>(c => c.AnalO7);
        public string AnalO7
        {
            get { return GetProperty(AnalO7Property); }
            set { SetProperty(AnalO7Property, value); }
        }

        public static readonly PropertyInfo<string> AnalO8Property = RegisterProperty<string>(c => c.AnalO8);
        public string AnalO8
        {
            get { return GetProperty(AnalO8Property); }
            set { SetProperty(AnalO8Property, value); }
        }

        /// <summary>
        /// InterestProfile is an alias for AnalO9 with no field of its own. Writing either one
        /// changes the same stored value.
        /// </summary>
        [CellInfo(Tips = "This profile is the Pricebook Code, which is used for calculation fine of late payment. See user table OverdueDeptFine")]
        public string InterestProfile
        {
            get { return AnalO9; }
            set { AnalO9 = value; }
        }
        public static readonly PropertyInfo<string> AnalO9Property = RegisterProperty<string>(c => c.AnalO9);
        public string AnalO9
        {
            get { return GetProperty(AnalO9Property); }
            set { SetProperty(AnalO9Property, value); }
        }

        /// <summary>
        /// ExtDesc01 to ExtDesc10 are hidden free-text fields. Each is trimmed on load and written
        /// back unchanged to EXT_DESC01..EXT_DESC10.
        /// </summary>
        public static readonly PropertyInfo<string> ExtDesc01Property = RegisterProperty<string>(c => c.ExtDesc01);
        [CellInfo(GroupName = "Extended", Hidden = true)]
        public string ExtDesc01
        {
            get { return GetProperty(ExtDesc01Property); }
            set { SetProperty(ExtDesc01Property, value); }
        }

        public static readonly PropertyInfo<string> ExtDesc02Property = RegisterProperty<string>(c => c.ExtDesc02);
        [CellInfo(GroupName = "Extended", Hidden = true)]
        public string ExtDesc02
        {
            get { return GetProperty(ExtDesc02Property); }
            set { SetProperty(ExtDesc02Property, value); }
        }

        public static readonly PropertyInfo<string> ExtDesc03Property = RegisterProperty<string>(c => c.ExtDesc03);
        [CellInfo(GroupName = "Extended", Hidden = true)]
        public string ExtDesc03
        {
            get { return GetProperty(ExtDesc03Property); }
            set { SetProperty(ExtDesc03Property, value); }
        }

        public static readonly PropertyInfo<string> ExtDesc04Property = RegisterProperty<string>(c => c.ExtDesc04);
        [CellInfo(GroupName = "Extended", Hidden = true)]
        public string ExtDesc04
        {
            get { return GetProperty(ExtDesc04Property); }
            set { SetProperty(ExtDesc04Property, value); }
        }

        public static readonly PropertyInfo<string> ExtDesc05Property = RegisterProperty<string>(c => c.ExtDesc05);
        [CellInfo(GroupName = "Extended", Hidden = true)]
        public string ExtDesc05
        {
            get { return GetProperty(ExtDesc05Property); }
            set { SetProperty(ExtDesc05Property, value); }
        }

        public static readonly PropertyInfo<string> ExtDesc06Property = RegisterProperty<string>(c => c.ExtDesc06);
        [CellInfo(GroupName = "Extended", Hidden = true)]
        public string ExtDesc06
        {
            get { return GetProperty(ExtDesc06Property); }
            set { SetProperty(ExtDesc06Property, value); }
        }

        public static readonly PropertyInfo<string> ExtDesc07Property = RegisterProperty<string>(c => c.ExtDesc07);
        [CellInfo(GroupName = "Extended", Hidden = true)]
        public string ExtDesc07
        {
            get { return GetProperty(ExtDesc07Property); }
            set { SetProperty(ExtDesc07Property, value); }
        }

        public static readonly PropertyInfo<string> ExtDesc08Property = RegisterProperty<string>(c => c.ExtDesc08);
        [CellInfo(GroupName = "Extended", Hidden = true)]
        public string ExtDesc08
        {
            get { return GetProperty(ExtDesc08Property); }
            set { SetProperty(ExtDesc08Property, value); }
        }

        public static readonly PropertyInfo<string> ExtDesc09Property = RegisterProperty<string>(c => c.ExtDesc09);
        [CellInfo(GroupName = "Extended", Hidden = true)]
        public string ExtDesc09
        {
            get { return GetProperty(ExtDesc09Property); }
            set { SetProperty(ExtDesc09Property, value); }
        }

        public static readonly PropertyInfo<string> ExtDesc10Property = RegisterProperty<string>(c => c.ExtDesc10);
        [CellInfo(GroupName = "Extended", Hidden = true)]
        public string ExtDesc10
        {
            get { return GetProperty(ExtDesc10Property); }
            set { SetProperty(ExtDesc10Property, value); }
        }

        /// <summary>
        /// Updated defaults to an empty SmartDate and has a private, load-only setter. On save, the
        /// parameter is stamped with today's date instead of this value.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, string.Empty, new SmartDate());
        [CellInfo(Hidden = true)]
        public string Updated
        {
            get { return GetProperty(UpdatedProperty).Text; }
            private set { LoadPropertyConvert<SmartDate, string>(UpdatedProperty, value); }
        }

        /// <summary>
        /// UpdatedBy is loaded from the row for display only. AddInsertParameters always sends the
        /// current user code instead.
        /// </summary>
        public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);
        public string UpdatedBy
        {
            get { return GetProperty(UpdatedByProperty); }
            private set { LoadProperty(UpdatedByProperty, value); }
        }

        #endregion Properties

        #region Tostring

        public override string ToString()
        {
            // Returns the id without trailing padding, matching the TrimEnd that FetchObject
            // applies to stored strings.
            return ContractId.TrimEnd();
        }

        string IDocLink.GetDocLinkRef()
        {
            // Combines doc type and id with a hash. With a doc type T and id C001 the result is
            // "T#C001".
            return string.Format("{0}#{1}", (this as IDocLink).GetDocType(), ContractId);
        }

        string IDocLink.GetDocType()
        {
            // The doc type comes from the runtime type via the ToEditableClassName and Leaf
            // extensions, so it follows the actual class of the instance.
            return GetType().ToEditableClassName().Leaf();
        }

        #endregion Tostring

        #region Business Rules


        private void AddSharedCommonRules()
        {
        }
        /// <summary>
        /// Rules are built from schema metadata rather than from hard-coded properties. Each field
        /// in ClassSchema&lt;CTR&gt; adds a Required rule if flagged and a RegExMatch rule if it
        /// has a pattern, resolved by its registered property name.
        /// </summary>
        protected override void AddBusinessRules()
        {
            // The base rules are added first, so the metadata rules below come on top of them.
            base.AddBusinessRules();

            //Dynamic set Required by metadata
            foreach (Field fi in ClassSchema<CTR>._fieldList.Values)
            {
                if (fi.Required == true)
                {
                    // GetRegisteredProperty looks the field up by name, so a schema field whose
                    // name matches no registered property cannot get a rule here.
                    this.BusinessRules.AddRule(new Required(FieldManager.GetRegisteredProperty(fi.PropertyName)));
                }
                if (!string.IsNullOrEmpty(fi.RegexPattern))
                {
                    this.BusinessRules.AddRule(new RegExMatch(FieldManager.GetRegisteredProperty(fi.PropertyName), fi.RegexPattern));
                }
            }

            AddSharedCommonRules();
        }

        #endregion Business Rules

        #region Factory Methods

        /// <summary>
        /// Every Criteria built by the factory methods takes its DB from here, so all calls address
        /// the current master entity.
        /// </summary>
        private static string GetDTB()
        {
            return EntityInfo.GetMasterEntityCode(typeof(CTR));
        }

        /// <summary>
        /// Creates a new contract with the given id. The API path leaves creation to the server,
        /// while the local path first refuses an id that already exists and then runs
        /// DataPortal_Create(Criteria).
        /// </summary>
        public static async Task<CTR> NewCTRAsync(string pContractId)
        {
            if (AppConfig.UseAPIDataPortal(typeof(CTR)))
            {
                return await APIDataPortalCreateAsync(new Criteria { DB = GetDTB(), ContractId = pContractId });
            }
            else
            {
                // Checking here, before DataPortal.CreateAsync, gives the AlreadyExists message
                // before any defaults are built.
                if (await ExistsAsync(pContractId))
                {
                    ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(typeof(CTR).ToString(), pContractId));
                }

                return await DataPortal.CreateAsync<CTR>(new Criteria { DB = GetDTB(), ContractId = pContractId });
            }
        }

        /// <summary>
        /// Loads a contract by id. The API path returns null when the server sends no data, while
        /// the local path runs DataPortal_Fetch, which leaves fields at their defaults if no row
        /// matches.
        /// </summary>
        public static async Task<CTR> GetCTRAsync(string pContractId)
        {
            if (AppConfig.UseAPIDataPortal(typeof(CTR)))
            {
                return await APIDataPortalFetchAsync(new Criteria { DB = GetDTB(), ContractId = pContractId });
            }
            else
            {
                return await DataPortal.FetchAsync<CTR>(new Criteria { DB = GetDTB(), ContractId = pContractId });
            }
        }

        /// <summary>
        /// Deletes by id and returns a text result. The API path returns the filter parameter
        /// string, or an empty string when there is no response, while the local path returns the
        /// id it was given.
        /// </summary>
        public static async Task<string> DeleteCTRAsync(string pContractId)
        {
            if (AppConfig.UseAPIDataPortal(typeof(CTR)))
            {
                return await APIDataPortalDeleteAsync(new Criteria { DB = GetDTB(), ContractId = pContractId });
            }
            else
            {
                await DataPortal.DeleteAsync<CTR>(new Criteria { DB = GetDTB(), ContractId = pContractId });
                return pContractId;
            }
        }

        /// <summary>
        /// A null or empty id counts as absent without querying. Otherwise one COUNT(*) query over
        /// DTB plus id is sent through RESTDataPortal or SQLCommander, and any count above zero
        /// means the id is taken.
        /// </summary>
        public static async Task<bool> ExistsAsync(string pContractId)
        {
            if (string.IsNullOrEmpty(pContractId)) return false;

            // Single quotes in the id are doubled to stay inside the SQL literal, so O'Neil is
            // sent as O''Neil.
            string sSQL = string.Format("SELECT COUNT(*) FROM pbs_CONTRACT WHERE DTB='{0}' AND CONTRACT_ID = '{1}'", EntityInfo.GetMasterEntityCode(typeof(CTR)), pContractId.Replace("'", "''"));
            if (AppConfig.UseAPIDataPortal(typeof(CTR)))
            {
                var count = await RESTDataPortal.GetScalarIntegerAsync((sSQL));
                return count > 0;
            }
            else
            {
                var count = await SQLCommander.GetScalarIntegerAsync(sSQL, "");
                return count > 0;
            }
        }

        /// <summary>
        /// The steps run in a fixed order: reject a clean object, reject an unsavable one, reject a
        /// new object whose id exists, commit edits, then save. Because IsDirty and IsValid include
        /// the child lists, a change only in payment plan rows still counts as dirty.
        /// </summary>
        public async Task<IEditable> SaveBOAsync()
        {
            //Operation check
            if (!IsDirty) ExceptionThower.WarningAndStop(ResStrConst.NotDirty(this));

            // IsSavable folds in IsValid, so any broken Required or RegExMatch rule, including one
            // on a child list, stops the save here.
            if (!IsSavable) ExceptionThower.WarningAndStop(ResStrConst.NotSavable(this));

            //Duplicated check
            if (IsNew)
            {
                // Only new objects run the duplicate query. Existing ones are saved in place
                // through the same stored procedure.
                if (await ExistsAsync(ContractId))
                {
                    ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(this));
                }
            }

            // CSLA refuses to save while edit levels are open, so pending BeginEdit levels are
            // committed before either save path runs.
            ApplyEdit();

            CTR retVal = this;
            if (AppConfig.UseAPIDataPortal(typeof(CTR)))
            {
                // The API path returns either a new instance built from the server's response or
                // this same object when the response has no data.
                retVal = await APIDataPortalPostAsync(this);
            }
            else
            {
                // The CSLA save returns the saved instance, so callers should keep the returned
                // object rather than this one.
                retVal = await base.SaveAsync();
            }
            // if not batch saving, invalidate the cache.
            if (!Ctx.IsBatchSavingMode)
            {
                // Clearing the list cache after each single save keeps later CTRInfoList reads
                // current. In batch mode this step is left to the caller.
                CTRInfoList.InvalidateCache();
            }

            return retVal;
        }
        /// <summary>
        /// Copies this contract under a new id and returns it unsaved. The target id is checked
        /// first, then the clone is re-keyed, marked new and committed, so a later SaveBOAsync
        /// inserts it and runs the duplicate check again.
        /// </summary>
        public async Task<CTR> CopyBOAsync(string pContractId)
        {
            //Duplicated check
            if (await ExistsAsync(pContractId))
            {
                // The message is the translated CreateAlreadyExists text formatted with this
                // type's command description.
                ExceptionThower.BusinessRuleStop(string.Format(Voca.Translate("CreateAlreadyExists"), GetType().PhoebusCommandDesc()));
            }

            // The CSLA Clone copies the object graph, so the copy carries the source's field
            // values and child lists.
            var clone = Clone();
            //Reset Primary key
            clone.DTB = EntityInfo.GetMasterEntityCode(typeof(CTR));
            // Assigning works because the private setter is reachable inside the class. It uses
            // LoadProperty, so this assignment alone runs no rules.
            clone.ContractId = pContractId;

            //MarkNew to let it run Exists method
            clone.MarkNew();

            //ApplyEdit to let it clear IsDirty. 
            clone.BusinessRules.CheckRules();
            // MarkNew also marks the clone dirty, so after ApplyEdit and CheckRules it is savable
            // whenever its rules pass.
            clone.ApplyEdit();

            return clone;
        }
        #endregion Factory Methods
        #region Required Methods

        #endregion 
        #region API DataPortal Methods
        /// <summary>
        /// A bare instance is made first through the parameterless Create, which sets DTB. If the
        /// server returns data, that instance is replaced by one mapped from the data. Either way
        /// it is marked new so the next save inserts.
        /// </summary>
        private static async Task<CTR> APIDataPortalCreateAsync(Criteria criteria)
        {
            CTR? ret = DataPortal.Create<CTR>();
            var ApiData = await RESTDataPortal.CreateAsync(APICommand, criteria.GetFilter());
            if (ApiData != null && ApiData.Data != null)
            {
                ret = Fetch(ApiData.Data);
            }
            ret.MarkNew();
            return ret;
        }
        /// <summary>
        /// Returns null when the server has no record. Otherwise the mapped object is marked old so
        /// that a later save updates instead of inserting.
        /// </summary>
        private static async Task<CTR> APIDataPortalFetchAsync(Criteria criteria)
        {
            APIBOReader? rd = await RESTDataPortal.FetchAsync<APIBOReader>(APICommand, criteria.GetFilter());
            if (rd != null && rd.Data != null)
            {
                var obj = CTR.Fetch(rd.Data);
                obj.MarkOld();
                return obj;
            }
            return null;
        }
        /// <summary>
        /// Keys in the dictionary are mapped onto properties of the same name, with mapping errors
        /// suppressed, on an instance that already has DTB set by Create.
        /// </summary>
        private static CTR Fetch(Dictionary<string, object> pDic)
        {
            var instance = DataPortal.Create<CTR>();
            Csla.Data.DataMapper.Map(pDic, instance, true);
            return instance;
        }
        /// <summary>
        /// A save with data in the reply is rebuilt from the server's copy, marked old, and its
        /// message is shown. Without data, the object that was passed in is returned as it is.
        /// </summary>
        private static async Task<CTR> APIDataPortalPostAsync(Csla.Core.BusinessBase pBO)
        {
            var resultdata = await JALRATO.API.RESTDataPortal.SaveAsync(APICommand, pBO);
            if (resultdata != null && resultdata.Data != null)
            {
                var obj = Fetch(resultdata.Data);
                obj.MarkOld();
                AlertService.Alert(resultdata.Message);
                return obj;
            }
            return pBO as CTR;
        }
        /// <summary>
        /// A non-null reply shows the server message and returns the filter as a parameter string.
        /// A null reply returns an empty string and shows nothing.
        /// </summary>
        private static async Task<string> APIDataPortalDeleteAsync(Criteria criteria)
        {
            var resutlt = await JALRATO.API.RESTDataPortal.DeleteAsync(APICommand, criteria.GetFilter());
            if (resutlt != null)
            {
                AlertService.Alert(resutlt.Message);
                return criteria.GetFilter().ToParametersString();
            }
            return string.Empty;
        }

        #endregion API DataPortal Methods



        #region Classic Data Access

        /// <summary>
        /// Called when creating new object
        /// </summary>
        [RunLocal]
        [Create]
        private void Create()
        {
            // DataPortal.Create with no criteria, as used by the API helpers, runs this method,
            // which only sets DTB.
            DTB = JALRATO.Ctx.EntityInfo.GetMasterEntityCode(typeof(CTR));
        }

        /// <summary>
        /// Every field is set inside BypassPropertyChecks so the per-property rule and
        /// authorization checks are skipped. CheckRules then runs once at the end, so a blank
        /// ClientId shows as broken as soon as the object exists.
        /// </summary>
        [RunLocal]
        [Create]
        private void DataPortal_Create(Criteria criteria)
        {
            using (BypassPropertyChecks)
            {
                DTB = criteria.DB;
                ContractId = criteria.ContractId;

                Title = string.Empty;
                // ContractType and InterestProfile write to AnalO8 and AnalO9, which are also
                // cleared by name further down.
                ContractType = string.Empty;
                ClientId = string.Empty;
                PropertyId = string.Empty;
                EmplId = string.Empty;
                SignedBy = string.Empty;
                Dag = string.Empty;
                ContrDate = string.Empty;
                StartDate = string.Empty;
                EndDate = string.Empty;
                AnnualRevDate = string.Empty;
                NotifyDays = string.Empty;
                Amount = string.Empty;
                TaxRate = string.Empty;
                ConvCode = string.Empty;
                PaymtTerms = string.Empty;
                PaymtDesc = string.Empty;
                ContrTemplate = string.Empty;
                // New contracts always start as Draft, whatever status the caller will later set.
                ContrStatus = CTRStatus.Draft;
                Notes = string.Empty;
                AnalO0 = string.Empty;
                AnalO1 = string.Empty;
                AnalO2 = string.Empty;
                AnalO3 = string.Empty;
                AnalO4 = string.Empty;
                AnalO5 = string.Empty;
                AnalO6 = string.Empty;
                AnalO7 = string.Empty;
                AnalO8 = string.Empty;
                InterestProfile = string.Empty;
                AnalO9 = string.Empty;
                ExtDesc01 = string.Empty;
                ExtDesc02 = string.Empty;
                ExtDesc03 = string.Empty;
                ExtDesc04 = string.Empty;
                ExtDesc05 = string.Empty;
                ExtDesc06 = string.Empty;
                ExtDesc07 = string.Empty;
                ExtDesc08 = string.Empty;
                ExtDesc09 = string.Empty;
                ExtDesc10 = string.Empty;
                // This assignment goes through the private load-only setter, so an empty Updated
                // neither marks the object dirty nor runs rules.
                Updated = string.Empty;
                UpdatedBy = string.Empty;


            }
            this.BusinessRules.CheckRules();
        }

        /// <summary>
        /// DTB must be set before ExecuteFetch because its queries read DTB, not criteria.DB. All
        /// three queries share this one connection.
        /// </summary>
        private void DataPortal_Fetch(Criteria criteria)
        {
            DTB = criteria.DB;

            using (var cn = ConnectionFactory.GetDBConnection())
            {
                ExecuteFetch(cn, criteria);
            }
        }

        /// <summary>
        /// Three parameterized queries run in a fixed order: the contract row, then its payment
        /// plan rows, then its contacts. A null id or DTB is sent as an empty string, which matches
        /// no key.
        /// </summary>
        private void ExecuteFetch(IDbConnection cn, Criteria criteria)
        {
            using (var cm = cn.CreateSQLCommand())
            {
                cm.SetDBCommand(
                    CommandType.Text, "SELECT * FROM pbs_CONTRACT WHERE DTB=@DTB AND CONTRACT_ID = @CONTRACT_ID");
                cm.Parameters.AddWithValue("@DTB", DTB ?? string.Empty);
                cm.Parameters.AddWithValue("@CONTRACT_ID", criteria.ContractId ?? string.Empty);
                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    FetchObject(dr);
                }
            }
            // load child objects
            using (var cm = cn.CreateSQLCommand())
            {
                cm.SetDBCommand(CommandType.Text, "SELECT * FROM pbs_CONTRACT_PAYMENT_PLAN WHERE DTB=@DTB AND CONTRACT_ID = @CONTRACT_ID");
                cm.Parameters.AddWithValue("@DTB", DTB ?? string.Empty);
                cm.Parameters.AddWithValue("@CONTRACT_ID", criteria.ContractId ?? string.Empty);

                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    // Assigning through the private setter loads the list and raises a property
                    // change, which also runs the calculation rules.
                    PaymentPlan = CPPs.GetChildCPPs(dr, this);
                }
            }
            using (var cm = cn.CreateSQLCommand())
            {
                // Contacts are linked by matching their TITLE column to this contract's id under
                // the same DTB.
                cm.SetDBCommand(CommandType.Text, "SELECT * FROM pbs_CONTACT WHERE DTB=@DTB AND TITLE = @TITLE");
                cm.Parameters.AddWithValue("@DTB", DTB ?? string.Empty);
                cm.Parameters.AddWithValue("@TITLE", criteria.ContractId ?? string.Empty);

                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    ContractOwners = CNTs.GetCNTs(dr, this);
                    
                }
            }
        }

        /// <summary>
        /// At most one row is read, and no row means no field is loaded. String columns are trimmed
        /// of trailing padding, and LoadProperty keeps the freshly loaded object clean and free of
        /// rule runs.
        /// </summary>
        private void FetchObject(SafeDataReader dr)
        {
            if (dr.Read())
            {
                using (BypassPropertyChecks)
                {
                    {
                        LoadProperty<string>(ContractIdProperty, dr.GetString("CONTRACT_ID").TrimEnd());
                    }
                    {
                        LoadProperty<string>(TitleProperty, dr.GetString("TITLE").TrimEnd());
                    }
                    {
                        LoadProperty<string>(ClientIdProperty, dr.GetString("CLIENT_ID").TrimEnd());
                    }
                    {
                        LoadProperty<string>(PropertyIdProperty, dr.GetString("PROPERTY_ID").TrimEnd());
                    }
                    {
                        LoadProperty<string>(EmplIdProperty, dr.GetString("EMPL_ID").TrimEnd());
                    }
                    {
                        // SIGNED_BY holds two fields, so it is padded to 15 characters first to
                        // keep both Substring calls in range. "E000000001DAG01" splits into
                        // "E000000001" and "DAG01", and "E01" becomes "E01" with an empty Dag.
                        string signStr = dr.GetString("SIGNED_BY").PadRight(15);
                        SignedBy = signStr.Substring(0, 10).Trim();
                        Dag = signStr.Substring(10, 5).Trim();
                    }
                    {
                        // Stored Int32 dates are converted back into SmartDate values.
                        LoadPropertyConvert<SmartDate, Int32>(ContrDateProperty, dr.GetInt32("CONTR_DATE"));
                    }
                    {
                        LoadPropertyConvert<SmartDate, Int32>(StartDateProperty, dr.GetInt32("START_DATE"));
                    }
                    {
                        LoadPropertyConvert<SmartDate, Int32>(EndDateProperty, dr.GetInt32("END_DATE"));
                    }
                    {
                        LoadPropertyConvert<SmartDate, Int32>(AnnualRevDateProperty, dr.GetInt32("ANNUAL_REV_DATE"));
                    }
                    {
                        LoadPropertyConvert<SmartInt32, Int32>(NotifyDaysProperty, dr.GetInt32("NOTIFY_DAYS"));
                    }
                    {
                        LoadPropertyConvert<SmartFloat, Decimal>(AmountProperty, dr.GetDecimal("AMOUNT"));
                    }
                    {
                        LoadProperty<string>(TaxRateProperty, dr.GetString("TAX_RATE").TrimEnd());
                    }
                    {
                        LoadProperty<string>(ConvCodeProperty, dr.GetString("CONV_CODE").TrimEnd());
                    }
                    {
                        LoadProperty<string>(PaymtTermsProperty, dr.GetString("PAYMT_TERMS").TrimEnd());
                    }
                    {
                        LoadProperty<string>(PaymtDescProperty, dr.GetString("PAYMT_DESC").TrimEnd());
                    }
                    {
                        LoadProperty<string>(ContrTemplateProperty, dr.GetString("CONTR_TEMPLATE").TrimEnd());
                    }
                    {
                        // The stored integer is converted to the CTRStatus enum. A value that is
                        // not defined in the enum is still loaded as a number.
                        LoadPropertyConvert<CTRStatus, Int32>(ContrStatusProperty, dr.GetInt32("CONTR_STATUS"));
                    }
                    {
                        LoadProperty<string>(NotesProperty, dr.GetString("NOTES").TrimEnd());
                    }
                    {
                        LoadProperty<string>(AnalO0Property, dr.GetString("ANAL_O0").TrimEnd());
                    }
                    {
                        LoadProperty<string>(AnalO1Property, dr.GetString("ANAL_O1").TrimEnd());
                    }
                    {
                        LoadProperty<string>(AnalO2Property, dr.GetString("ANAL_O2").TrimEnd());
                    }
                    {
                        LoadProperty<string>(AnalO3Property, dr.GetString("ANAL_O3").TrimEnd());
                    }
                    {
                        LoadProperty<string>(AnalO4Property, dr.GetString("ANAL_O4").TrimEnd());
                    }
                    {
                        LoadProperty<string>(AnalO5Property, dr.GetString("ANAL_O5").TrimEnd());
                    }
                    {
                        LoadProperty<string>(AnalO6Property, dr.GetString("ANAL_O6").TrimEnd());
                    }
                    {
                        LoadProperty<string>(AnalO7Property, dr.GetString("ANAL_O7").TrimEnd());
                    }
                    {
                        LoadProperty<string>(AnalO8Property, dr.GetString("ANAL_O8").TrimEnd());
                    }
                    {
                        LoadProperty<string>(AnalO9Property, dr.GetString("ANAL_O9").TrimEnd());
                    }
                    {
                        LoadProperty<string>(ExtDesc01Property, dr.GetString("EXT_DESC01").TrimEnd());
                    }
                    {
                        LoadProperty<string>(ExtDesc02Property, dr.GetString("EXT_DESC02").TrimEnd());
                    }
                    {
                        LoadProperty<string>(ExtDesc03Property, dr.GetString("EXT_DESC03").TrimEnd());
                    }
                    {
                        LoadProperty<string>(ExtDesc04Property, dr.GetString("EXT_DESC04").TrimEnd());
                    }
                    {
                        LoadProperty<string>(ExtDesc05Property, dr.GetString("EXT_DESC05").TrimEnd());
                    }
                    {
                        LoadProperty<string>(ExtDesc06Property, dr.GetString("EXT_DESC06").TrimEnd());
                    }
                    {
                        LoadProperty<string>(ExtDesc07Property, dr.GetString("EXT_DESC07").TrimEnd());
                    }
                    {
                        LoadProperty<string>(ExtDesc08Property, dr.GetString("EXT_DESC08").TrimEnd());
                    }
                    {
                        LoadProperty<string>(ExtDesc09Property, dr.GetString("EXT_DESC09").TrimEnd());
                    }
                    {
                        LoadProperty<string>(ExtDesc10Property, dr.GetString("EXT_DESC10").TrimEnd());
                    }
                    {
                        LoadPropertyConvert<SmartDate, Int32>(UpdatedProperty, dr.GetInt32("UPDATED"));
                    }
                    {
                        LoadProperty<string>(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
                    }
                }
            }
        }

        /// <summary>
        /// Called when inserting new object.
        /// </summary>
        protected override void DataPortal_Insert()
        {
            // Insert and update share this path: the parent row is written through the stored
            // procedure, then both child lists write their changes on the same connection. The
            // parent goes first so the children follow a row that exists.
            using (var cn = ConnectionFactory.GetDBConnection())
            {
                ExecuteInsert(cn);
                PaymentPlan.Update(cn, this);
                ContractOwners.Update(cn, this);
            }
        }

        private void ExecuteInsert(IDbConnection cn)
        {
            using (var cm = cn.CreateSQLCommand())
            {
                // One stored procedure serves both new and existing rows, which is why
                // DataPortal_Update simply calls this insert path.
                cm.SetDBCommand(CommandType.StoredProcedure, "pbs_CTR_InsertUpdate");
                AddInsertParameters(cm);
                cm.ExecuteNonQuery();
            }
        }

        private void AddInsertParameters(IDbCommand cm)
        {
            {
                cm.Parameters.AddWithValue("@DTB", DTB);
            }
            {
                cm.Parameters.AddWithValue("@SITE", "");
            }
            {
                cm.Parameters.AddWithValue("@CONTRACT_ID", ReadProperty(ContractIdProperty));
            }
            {
                cm.Parameters.AddWithValue("@TITLE", ReadProperty(TitleProperty));
            }
            {
                cm.Parameters.AddWithValue("@CLIENT_ID", ReadProperty(ClientIdProperty));
            }
            {
                cm.Parameters.AddWithValue("@PROPERTY_ID", ReadProperty(PropertyIdProperty));
            }
            {
                cm.Parameters.AddWithValue("@EMPL_ID", ReadProperty(EmplIdProperty));
            }
            {
                //Merge two properties to one
                string signedStr = SignedBy.PadRight(10) + Dag.PadRight(5);
                // This is the inverse of the split in FetchObject, so SignedBy must fit in 10
                // characters and Dag in 5 to read back the same. "E01" and "D1" become "E01
                // D1   ".
                cm.Parameters.AddWithValue("@SIGNED_BY", signedStr);
            }
            {
                // Each SmartDate is converted to an Int32 for its column, mirroring the
                // conversions in FetchObject.
                cm.Parameters.AddWithValue("@CONTR_DATE", ReadPropertyConvert<SmartDate, Int32>(ContrDateProperty));
            }
            {
                cm.Parameters.AddWithValue("@START_DATE", ReadPropertyConvert<SmartDate, Int32>(StartDateProperty));
            }
            {
                cm.Parameters.AddWithValue("@END_DATE", ReadPropertyConvert<SmartDate, Int32>(EndDateProperty));
            }
            {
                cm.Parameters.AddWithValue("@ANNUAL_REV_DATE", ReadPropertyConvert<SmartDate, Int32>(AnnualRevDateProperty));
            }
            {
                cm.Parameters.AddWithValue("@NOTIFY_DAYS", ReadPropertyConvert<SmartInt32, Int32>(NotifyDaysProperty));
            }
            {
                // The SmartFloat amount is sent as a Decimal to match the AMOUNT column read in
                // FetchObject.
                cm.Parameters.AddWithValue("@AMOUNT", ReadPropertyConvert<SmartFloat, Decimal>(AmountProperty));
            }
            {
                cm.Parameters.AddWithValue("@TAX_RATE", ReadProperty(TaxRateProperty));
            }
            {
                cm.Parameters.AddWithValue("@CONV_CODE", ReadProperty(ConvCodeProperty));
            }
            {
                cm.Parameters.AddWithValue("@PAYMT_TERMS", ReadProperty(PaymtTermsProperty));
            }
            {
                cm.Parameters.AddWithValue("@PAYMT_DESC", ReadProperty(PaymtDescProperty));
            }
            {
                cm.Parameters.AddWithValue("@CONTR_TEMPLATE", ReadProperty(ContrTemplateProperty));
            }
            {
                // The status enum is written as its underlying Int32 value.
                cm.Parameters.AddWithValue("@CONTR_STATUS", ReadPropertyConvert<CTRStatus, Int32>(ContrStatusProperty));
            }
            {
                cm.Parameters.AddWithValue("@NOTES", ReadProperty(NotesProperty));
            }
            {
                cm.Parameters.AddWithValue("@ANAL_O0", ReadProperty(AnalO0Property));
            }
            {
                cm.Parameters.AddWithValue("@ANAL_O1", ReadProperty(AnalO1Property));
            }
            {
                cm.Parameters.AddWithValue("@ANAL_O2", ReadProperty(AnalO2Property));
            }
            {
                cm.Parameters.AddWithValue("@ANAL_O3", ReadProperty(AnalO3Property));
            }
            {
                cm.Parameters.AddWithValue("@ANAL_O4", ReadProperty(AnalO4Property));
            }
            {
                cm.Parameters.AddWithValue("@ANAL_O5", ReadProperty(AnalO5Property));
            }
            {
                cm.Parameters.AddWithValue("@ANAL_O6", ReadProperty(AnalO6Property));
            }
            {
                cm.Parameters.AddWithValue("@ANAL_O7", ReadProperty(AnalO7Property));
            }
            {
                cm.Parameters.AddWithValue("@ANAL_O8", ReadProperty(AnalO8Property));
            }
            {
                cm.Parameters.AddWithValue("@ANAL_O9", ReadProperty(AnalO9Property));
            }
            {
                cm.Parameters.AddWithValue("@EXT_DESC01", ReadProperty(ExtDesc01Property));
            }
            {
                cm.Parameters.AddWithValue("@EXT_DESC02", ReadProperty(ExtDesc02Property));
            }
            {
                cm.Parameters.AddWithValue("@EXT_DESC03", ReadProperty(ExtDesc03Property));
            }
            {
                cm.Parameters.AddWithValue("@EXT_DESC04", ReadProperty(ExtDesc04Property));
            }
            {
                cm.Parameters.AddWithValue("@EXT_DESC05", ReadProperty(ExtDesc05Property));
            }
            {
                cm.Parameters.AddWithValue("@EXT_DESC06", ReadProperty(ExtDesc06Property));
            }
            {
                cm.Parameters.AddWithValue("@EXT_DESC07", ReadProperty(ExtDesc07Property));
            }
            {
                cm.Parameters.AddWithValue("@EXT_DESC08", ReadProperty(ExtDesc08Property));
            }
            {
                cm.Parameters.AddWithValue("@EXT_DESC09", ReadProperty(ExtDesc09Property));
            }
            {
                cm.Parameters.AddWithValue("@EXT_DESC10", ReadProperty(ExtDesc10Property));
            }
            {
                // The stamp uses today's date converted by the ToSunDate extension and the current
                // user code, not the Updated and UpdatedBy values held on the object.
                cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
            }
            {
                cm.Parameters.AddWithValue("@UPDATED_BY", UserInfo.CurrentUserCode);
            }
        }

        /// <summary>
        /// Called when updating object.
        /// </summary>
        protected override void DataPortal_Update()
        {
            // Same as insert
            DataPortal_Insert();
        }

        /// <summary>
        /// Both DELETE statements run in one command with the same two parameters, removing the
        /// contract row and then its payment plan rows. Keys come from the criteria because no
        /// object is loaded here.
        /// </summary>
        private void DataPortal_Delete(Criteria criteria)
        {
            using (var cn = ConnectionFactory.GetDBConnection())
            {
                using (var cm = cn.CreateSQLCommand())
                {
                    cm.CommandText = "DELETE FROM pbs_CONTRACT WHERE DTB=@DTB AND CONTRACT_ID = @CONTRACT_ID;" + Environment.NewLine;
                    cm.CommandText += "DELETE FROM pbs_CONTRACT_PAYMENT_PLAN WHERE DTB=@DTB AND CONTRACT_ID= @CONTRACT_ID";
                    cm.Parameters.AddWithValue("@DTB", criteria.DB ?? string.Empty);
                    cm.Parameters.AddWithValue("@CONTRACT_ID", criteria.ContractId ?? string.Empty);
                    cm.ExecuteNonQuery();
                }
            }
        }

        #endregion Classic Data Access
        #region UITasks
        /// <summary>
        /// Builds the UI task behind the BuildPaymentPlan script, a left-side button whose single
        /// step, numbered 10, calls BuildPaymentPlan by name. Using nameof keeps the call tied to
        /// the method if it is renamed.
        /// </summary>
        private UITasks BuildPaymentPlan_Imp()
        {
            var bt = new UITasks(this) { IconName = "", ButtonLocation = ScriptButtonLocation.Left };
            bt.AddCallMethod(10, nameof(BuildPaymentPlan));
            return bt;
        }
        private void BuildPaymentPlan()
        {
        }
        /// <summary>
        /// The dictionary ignores case, so any casing of "BuildPaymentPlan" finds the same task.
        /// This is the only script registered.
        /// </summary>
        Dictionary<string, UITasks> ISupportScripts.GetScriptDictionary()
        {
            var dic = new Dictionary<string, UITasks>(StringComparer.OrdinalIgnoreCase)
            {
                {nameof(BuildPaymentPlan), BuildPaymentPlan_Imp()}
            };
            return dic;
        }
        #endregion UITasks
        #region Request Method
        #endregion Request Method
        #region ChildProperties

        /// <summary>
        /// The list is registered as LazyLoad, so the getter creates an empty child list the first
        /// time it is read before a fetch has loaded one. New contracts and IsValid or IsDirty
        /// checks never see null.
        /// </summary>
        public static readonly PropertyInfo<CPPs> PaymentPlanProperty = RegisterProperty<CPPs>(c => c.PaymentPlan, RelationshipTypes.LazyLoad);
        [TableRangeInfo("Payment Plan")]
        public CPPs PaymentPlan
        {
            get
            {
                if (!FieldManager.FieldExists(PaymentPlanProperty))
                {
                    PaymentPlan =CPPs.NewChildCPPs(this);
                }
                return GetProperty(PaymentPlanProperty);
            }
            private set
            {
                // LoadProperty alone does not notify, so the setter raises the change itself,
                // which also triggers the calculation rules.
                LoadProperty(PaymentPlanProperty, value);
                OnPropertyChanged(PaymentPlanProperty);
            }
        }
        /// <summary>
        /// Contacts follow the same lazy pattern as PaymentPlan: an empty CNTs list is created on
        /// first read if none was loaded.
        /// </summary>
        public static readonly PropertyInfo<CNTs> ContractOwnersProperty = RegisterProperty<CNTs>(c => c.ContractOwners, RelationshipTypes.LazyLoad);
        [TableRangeInfo("")]
        public CNTs ContractOwners
        {
            get
            {
                if (!FieldManager.FieldExists(ContractOwnersProperty))
                {
                    ContractOwners =CNTs.NewChildCNTs(this);
                }
                return GetProperty(ContractOwnersProperty);
            }
            private set
            {
                LoadProperty(ContractOwnersProperty, value);
                OnPropertyChanged(ContractOwnersProperty);
            }
        }
        #endregion ChildProperties
        #region IsValid, IsDirty,IsSavable
        
        /// <summary>
        /// The object is valid only when its own rules and both child lists pass. Reading the
        /// children here may create them lazily.
        /// </summary>
        [Browsable(false)]
        public override bool IsValid
        {
            get
            {
                return base.IsValid
                    
                   && PaymentPlan.IsValid
                   && ContractOwners.IsValid;
            }
        }
        /// <summary>
        /// A change in either child list makes the whole contract dirty, which lets SaveBOAsync
        /// save child-only edits.
        /// </summary>
        [Browsable(false)]
        public override bool IsDirty
        {
            get
            {
                return base.IsDirty
                    
                   || PaymentPlan.IsDirty
                   || ContractOwners.IsDirty;
            }
        }
        #endregion IsValid, IsDirty,IsSavable
        #region Calculation Rules
        /// <summary>
        /// Every raised property change also runs CalculationRules.Calculator with that property's
        /// name. Changes raised during deserialization are ignored so that calculations do not run
        /// on a partly restored object.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            //Match deserialization sequence
            if (_isDeserializing) return;

            base.OnPropertyChanged(propertyName);
            CalculationRules.Calculator(this, propertyName);
        }
        #endregion Calculation Rules
        #region cta
        /// <summary>
        /// get a new object from database by the parameters
        /// </summary>
        [Serializable()]
        class Criteria : CRB<Criteria>
        {
            /// <summary>
            /// The criteria key carries only the id. The DB value read by the data portal methods
            /// is set alongside it by the factory methods.
            /// </summary>
            public static readonly PropertyInfo<string> ContractIdProperty = RegisterProperty<string>(c => c.ContractId);
            public string ContractId
            {
                get { return ReadProperty(ContractIdProperty); }
                set { LoadProperty(ContractIdProperty, value); }
            }
            #region Common Methods
            /// <summary>
            /// Only the id is sent to the API, under a case-insensitive "ContractId" key, so id
            /// C001 yields {"ContractId": "C001"}.
            /// </summary>
            internal Dictionary<String,String> GetFilter()
            {
                return new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase)
                {
                    {"ContractId", ContractId}
                };
            }
            public override string ToString()
            {
                // Returns the trimmed id, matching CTR.ToString.
                return ContractId.TrimEnd();
            }
            #endregion Common Methods

        }
        #endregion cta
    }
}
