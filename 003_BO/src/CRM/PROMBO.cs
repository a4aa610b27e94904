/*
 * Represents one promotion record as a Csla editable business object. Each user-facing property
 * maps to a column of a table whose name is a fixed prefix plus the master entity code held in
 * DTB. Static factory methods create, fetch, delete and check existence, and each one uses either
 * a REST API data portal or the local Csla data portal, depending on AppConfig.UseAPIDataPortal.
 * On the local path, DataPortal_Create fills defaults, DataPortal_Fetch reads one row by promotion
 * code, and both insert and update run one InsertUpdate stored procedure. Date, time and period
 * values are held as SmartData types, shown as text and stored as integers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

using Csla;
using Csla.Data;

using JALRATO.API;
using JALRATO.BO.Rules;
using JALRATO.BO.Serializer;
using JALRATO.CORE;
using JALRATO.CORE.Annotation;
using JALRATO.Database;
using JALRATO.Interfaces;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Helper.Exceptions;
using static JALRATO.Ctx;

using JALRATO.Services.UI;

namespace JALRATO.BO.CRM
{
    /// <summary>
    /// The attributes supply a command description and table metadata to the wider framework. The
    /// SQL statements in this class build their table names from the DTB value instead of reading
    /// this attribute.
    /// </summary>
    [Serializable]
    [PhoebusCommand(Desc = "Promotion")]
    [DB(TableName = "pbs_CRM_PROM_XXX")]
    public class PROM : EBO<PROM>, IDocLink
    {
        /// <summary>
        /// Command name passed to every RESTDataPortal call in this class. Changing it redirects
        /// create, fetch, save and delete on the API path together.
        /// </summary>
        public const string APICommand = "pbs_bo_crm_prom";

        /// <summary>
        /// Holds the master entity code that is appended to table and stored procedure names.
        /// Create, DataPortal_Create, DataPortal_Fetch, DataPortal_Delete and CopyBOAsync set it,
        /// and the SQL builders read it. ReadProperty and LoadProperty are used so that it never
        /// marks the object dirty or runs rules.
        /// </summary>
        private string DTB
        {
            get { return ReadProperty(DTBProperty); }
            // LoadProperty stores the value directly, so a change of DTB is not a user edit and
            // raises no rule checks.
            set { LoadProperty(DTBProperty, value); }
        }

        /// <summary>	
        /// Column Name: PROMOTION_CODE	
        /// </summary>	
        [DataObjectField(true, false)]
        [CellInfo(GroupName = "Promotion Info", Tips = "Promotion Code")]
        [Rule(Required = true)]
        public string PromotionCode
        {
            // The key has a private setter that uses LoadProperty. Only code inside this class
            // (criteria handling and CopyBOAsync) can change it, and doing so neither marks the
            // object dirty nor runs rules.
            get { return GetProperty(PromotionCodeProperty); }
            private set { LoadProperty(PromotionCodeProperty, value); }
        }

        /// <summary>	
        /// Column Name: PROM_NAME	
        /// </summary>	
        [CellInfo(GroupName = "Promotion Info", Tips = "Short description of this promotion")]
        public string PromotionName
        {
            get { return GetProperty(PromotionNameProperty); }
            // SetProperty marks the object dirty, runs the rules for this property and raises
            // PropertyChanged, which passes through the OnPropertyChanged override below. Every
            // editable string property follows this same pattern.
            set { SetProperty(PromotionNameProperty, value); }
        }

        /// <summary>	
        /// Column Name: DESCRIPTION	
        /// </summary>	
        [CellInfo(ControlType = CtrlType.MultiLines, GroupName = "Promotion Info", Tips = "Description")]
        public string Descriptn
        {
            get { return GetProperty(DescriptnProperty); }
            set { SetProperty(DescriptnProperty, value); }
        }

        /// <summary>	
        /// Column Name: PROM_CONTENT	
        /// </summary>	
        [CellInfo(ControlType = CtrlType.MultiLines, GroupName = "Promotion Info", Tips = "Content of this promotion.")]
        [Rule(Required = true)]
        public string PromContent
        {
            get { return GetProperty(PromContentProperty); }
            set { SetProperty(PromContentProperty, value); }
        }

        /// <summary>	
        /// Column Name: PROM_TYPE	
        /// </summary>	
        [CellInfo(GroupName = "Promotion Info")]
        public string PromType
        {
            get { return GetProperty(PromTypeProperty); }
            set { SetProperty(PromTypeProperty, value); }
        }

        /// <summary>	
        /// Column Name: START_DATE	
        /// </summary>	
        [CellInfo("Calendar", CellDataType.Undefined, "", CtrlType.Undefined, GroupName = "Promotion Date")]
        [Rule(Required = true)]
        public string StartDate
        {
            // The backing value is a SmartDate. The getter exposes its Text, and the setter
            // converts the incoming string through SetPropertyConvert, so callers only ever handle
            // strings.
            get { return GetProperty(StartDateProperty).Text; }
            set { SetPropertyConvert(StartDateProperty, value); }
        }

        /// <summary>	
        /// Column Name: START_TIME	
        /// </summary>	
        [CellInfo(GroupName = "Promotion Date")]
        public string StartTime
        {
            // Same text-to-value conversion as the dates, with a SmartTime backing value.
            get { return GetProperty(StartTimeProperty).Text; }
            set { SetPropertyConvert(StartTimeProperty, value); }
        }

        /// <summary>	
        /// Column Name: END_DATE	
        /// </summary>	
        [CellInfo("Calendar", CellDataType.Undefined, "", CtrlType.Undefined, GroupName = "Promotion Date")]
        public string EndDate
        {
            // The end date has no Required rule, unlike StartDate, so it may stay empty when the
            // object is saved.
            get { return GetProperty(EndDateProperty).Text; }
            set { SetPropertyConvert(EndDateProperty, value); }
        }

        /// <summary>	
        /// Column Name: END_TIME	
        /// </summary>	
        [CellInfo(GroupName = "Promotion Date")]
        public string EndTime
        {
            // Converted through a SmartTime backing value, like StartTime.
            get { return GetProperty(EndTimeProperty).Text; }
            set { SetPropertyConvert(EndTimeProperty, value); }
        }

        /// <summary>	
        /// Column Name: START_PERIOD	
        /// </summary>	
        [CellInfo("Period", CellDataType.Undefined, "", CtrlType.Undefined, GroupName = "Promotion Date")]
        public string StartPeriod
        {
            // The start and end periods use SmartPeriod backing values. When saving, they are
            // written as integers through ReadPropertyConvert.
            get { return GetProperty(StartPeriodProperty).Text; }
            set { SetPropertyConvert(StartPeriodProperty, value); }
        }

        /// <summary>	
        /// Column Name: END_PERIOD	
        /// </summary>	
        [CellInfo("Period", CellDataType.Undefined, "", CtrlType.Undefined, GroupName = "Promotion Date")]
        public string EndPeriod
        {
            get { return GetProperty(EndPeriodProperty).Text; }
            set { SetPropertyConvert(EndPeriodProperty, value); }
        }

        /// <summary>	
        /// Column Name: APPLY_FOR	
        /// </summary>	
        [CellInfo(ControlType = CtrlType.MultiLines, GroupName = "Mobile Content", Tips = "Describe this promotion apply for which group of audience")]
        public string ApplyFor
        {
            get { return GetProperty(ApplyForProperty); }
            set { SetProperty(ApplyForProperty, value); }
        }

        /// <summary>	
        /// Column Name: TERMS	
        /// </summary>	
        [CellInfo(ControlType = CtrlType.MultiLines, GroupName = "Mobile Content", Tips = "Describe this the condition, which applies to this promotion")]
        public string Terms
        {
            get { return GetProperty(TermsProperty); }
            set { SetProperty(TermsProperty, value); }
        }

        /// <summary>	
        /// Column Name: PRIORITY	
        /// </summary>	
        [CellInfo(GroupName = "Promotion Info", Tips = "Priority of this promotion compared with other promotion. E.g.: 1, 2...")]
        public string Priority
        {
            // Held as free text. Nothing in this class parses or range-checks it as a number,
            // whatever the tip text suggests.
            get { return GetProperty(PriorityProperty); }
            set { SetProperty(PriorityProperty, value); }
        }

        /// <summary>	
        /// Column Name: APPLIED_LOCATION	
        /// </summary>	
        [CellInfo(GroupName = "Other")]
        public string AppliedLocation
        {
            get { return GetProperty(AppliedLocationProperty); }
            set { SetProperty(AppliedLocationProperty, value); }
        }

        /// <summary>	
        /// Column Name: ALLOW_MUTIPLE	
        /// </summary>	
        [CellInfo(GroupName = "Other")]
        public string AllowMutiple
        {
            // The spelling AllowMutiple matches the ALLOW_MUTIPLE column and stored procedure
            // parameter. Renaming one requires renaming the others.
            get { return GetProperty(AllowMutipleProperty); }
            set { SetProperty(AllowMutipleProperty, value); }
        }

        /// <summary>	
        /// Column Name: NOTES	
        /// </summary>	
        [CellInfo(ControlType = CtrlType.MultiLines, GroupName = "Other")]
        public string Notes
        {
            get { return GetProperty(NotesProperty); }
            set { SetProperty(NotesProperty, value); }
        }

        /// <summary>	
        /// Column Name: NC_PM0	
        /// </summary>	
        [CellInfo(GroupName = "Analysis")]
        public string NcPm0
        {
            // NcPm0 to NcPm9 are ten plain string columns in the Analysis group. They are loaded,
            // defaulted and saved in the same order in every data access method.
            get { return GetProperty(NcPm0Property); }
            set { SetProperty(NcPm0Property, value); }
        }

        /// <summary>	
        /// Column Name: NC_PM1	
        /// </summary>	
        [CellInfo(GroupName = "Analysis")]
        public string NcPm1
        {
            get { return GetProperty(NcPm1Property); }
            set { SetProperty(NcPm1Property, value); }
        }

        /// <summary>	
        /// Column Name: NC_PM2	
        /// </summary>	
        [CellInfo(GroupName = "Analysis")]
        public string NcPm2
        {
            get { return GetProperty(NcPm2Property); }
            set { SetProperty(NcPm2Property, value); }
        }

        /// <summary>	
        /// Column Name: NC_PM3	
        /// </summary>	
        [CellInfo(GroupName = "Analysis")]
        public string NcPm3
        {
            get { return GetProperty(NcPm3Property); }
            set { SetProperty(NcPm3Property, value); }
        }

        /// <summary>	
        /// Column Name: NC_PM4	
        /// </summary>	
        [CellInfo(GroupName = "Analysis")]
        public string NcPm4
        {
            get { return GetProperty(NcPm4Property); }
            set { SetProperty(NcPm4Property, value); }
        }

        /// <summary>	
        /// Column Name: NC_PM5	
        /// </summary>	
        [CellInfo(GroupName = "Analysis")]
        public string NcPm5
        {
            get { return GetProperty(NcPm5Property); }
            set { SetProperty(NcPm5Property, value); }
        }

        /// <summary>	
        /// Column Name: NC_PM6	
        /// </summary>	
        [CellInfo(GroupName = "Analysis")]
        public string NcPm6
        {
            get { return GetProperty(NcPm6Property); }
            set { SetProperty(NcPm6Property, value); }
        }

        /// <summary>	
        /// Column Name: NC_PM7	
        /// </summary>	
        [CellInfo(GroupName = "Analysis")]
        public string NcPm7
        {
            get { return GetProperty(NcPm7Property); }
            set { SetProperty(NcPm7Property, value); }
        }

        /// <summary>	
        /// Column Name: NC_PM8	
        /// </summary>	
        [CellInfo(GroupName = "Analysis")]
        public string NcPm8
        {
            get { return GetProperty(NcPm8Property); }
            set { SetProperty(NcPm8Property, value); }
        }

        /// <summary>	
        /// Column Name: NC_PM9	
        /// </summary>	
        [CellInfo(GroupName = "Analysis")]
        public string NcPm9
        {
            get { return GetProperty(NcPm9Property); }
            set { SetProperty(NcPm9Property, value); }
        }

        /// <summary>	
        /// Column Name: EXT_DESC0	
        /// </summary>	
        [CellInfo(GroupName = "Extended description")]
        public string ExtDesc0
        {
            // ExtDesc0 to ExtDesc4 are five plain string columns. Each is trimmed on read and
            // written back unchanged.
            get { return GetProperty(ExtDesc0Property); }
            set { SetProperty(ExtDesc0Property, value); }
        }

        /// <summary>	
        /// Column Name: EXT_DESC1	
        /// </summary>	
        [CellInfo(GroupName = "Extended description")]
        public string ExtDesc1
        {
            get { return GetProperty(ExtDesc1Property); }
            set { SetProperty(ExtDesc1Property, value); }
        }

        /// <summary>	
        /// Column Name: EXT_DESC2	
        /// </summary>	
        [CellInfo(GroupName = "Extended description")]
        public string ExtDesc2
        {
            get { return GetProperty(ExtDesc2Property); }
            set { SetProperty(ExtDesc2Property, value); }
        }

        /// <summary>	
        /// Column Name: EXT_DESC3	
        /// </summary>	
        [CellInfo(GroupName = "Extended description")]
        public string ExtDesc3
        {
            get { return GetProperty(ExtDesc3Property); }
            set { SetProperty(ExtDesc3Property, value); }
        }

        /// <summary>	
        /// Column Name: EXT_DESC4	
        /// </summary>	
        [CellInfo(GroupName = "Extended description")]
        public string ExtDesc4
        {
            get { return GetProperty(ExtDesc4Property); }
            set { SetProperty(ExtDesc4Property, value); }
        }

        /// <summary>	
        /// Column Name: EXT_DATE0	
        /// </summary>	
        [CellInfo("Calendar", CellDataType.Undefined, "", CtrlType.Undefined, GroupName = "Extended date")]
        public string ExtDate0
        {
            // ExtDate0 to ExtDate4 are SmartDate values exposed as text. They are read from and
            // written to integer columns through the convert helpers.
            get { return GetProperty(ExtDate0Property).Text; }
            set { SetPropertyConvert(ExtDate0Property, value); }
        }

        /// <summary>	
        /// Column Name: EXT_DATE1	
        /// </summary>	
        [CellInfo("Calendar", CellDataType.Undefined, "", CtrlType.Undefined, GroupName = "Extended date")]
        public string ExtDate1
        {
            get { return GetProperty(ExtDate1Property).Text; }
            set { SetPropertyConvert(ExtDate1Property, value); }
        }

        /// <summary>	
        /// Column Name: EXT_DATE2	
        /// </summary>	
        [CellInfo("Calendar", CellDataType.Undefined, "", CtrlType.Undefined, GroupName = "Extended date")]
        public string ExtDate2
        {
            get { return GetProperty(ExtDate2Property).Text; }
            set { SetPropertyConvert(ExtDate2Property, value); }
        }

        /// <summary>	
        /// Column Name: EXT_DATE3	
        /// </summary>	
        [CellInfo("Calendar", CellDataType.Undefined, "", CtrlType.Undefined, GroupName = "Extended date")]
        public string ExtDate3
        {
            get { return GetProperty(ExtDate3Property).Text; }
            set { SetPropertyConvert(ExtDate3Property, value); }
        }

        /// <summary>	
        /// Column Name: EXT_DATE4	
        /// </summary>	
        [CellInfo("Calendar", CellDataType.Undefined, "", CtrlType.Undefined, GroupName = "Extended date")]
        public string ExtDate4
        {
            get { return GetProperty(ExtDate4Property).Text; }
            set { SetPropertyConvert(ExtDate4Property, value); }
        }

        /// <summary>	
        /// Column Name: UPDATED	
        /// </summary>	
        public string Updated
        {
            // The private setter uses LoadPropertyConvert. Saving ignores this value and sends
            // today's date instead, so this property only reflects what was last read.
            get { return GetProperty(UpdatedProperty).Text; }
            private set { LoadPropertyConvert(UpdatedProperty, value); }
        }

        /// <summary>	
        /// Column Name: UPDATED_BY	
        /// </summary>	
        public string UpdatedBy
        {
            get { return GetProperty(UpdatedByProperty); }
            // Read-only to callers. On save the stored procedure receives the current user code,
            // not this value.
            private set { LoadProperty(UpdatedByProperty, value); }
        }

        /// <summary>
        /// Call used to trigger any CalteCalculationRules for the property indicated.  
        /// </summary>
        /// <param name="propertyName"></param>
        protected override void OnPropertyChanged(string propertyName)
        {
            // During deserialization, property loads must not trigger calculations or
            // notifications. The flag comes from the base class.
            if (_isDeserializing)
                return;

            // An empty name identifies no single property for the calculator. Returning here also
            // skips the base notification for that call.
            if (string.IsNullOrEmpty(propertyName))
                return;

            // Calculations run before the base event is raised, so any values the calculator
            // changes are already in place when listeners react.
            CalculationRules.Calculator(this, propertyName);

            base.OnPropertyChanged(propertyName);
        }

        public override string ToString()
        {
            // Trailing spaces are trimmed, matching the TrimEnd applied to every string read from
            // the database.
            return this.PromotionCode.TrimEnd();
        }

 		#region IDocLink
		/// <summary>
		/// Combines the document type and the key with a hash sign. For a document type T and code
		/// SUMMER10, the result is T#SUMMER10.
		/// </summary>
		string IDocLink.GetDocLinkRef()
		{
			return string.Format("{0}#{1}", ((IDocLink)this).GetDocType(), PromotionCode);
		}

		/// <summary>
		/// Derived from the runtime type through the ToEditableClassName and Leaf helpers rather
		/// than from a constant, so it follows the object's actual type.
		/// </summary>
		string IDocLink.GetDocType()
		{
			return GetType().ToEditableClassName().Leaf();
		}
		#endregion
 
      #region Shared Rules
        /// <summary>
        /// Add each of the shared rules from CommonRules Library.
        /// </summary>
        private void AddSharedCommonRules()
        {
        }
        #endregion

        /// <summary>
		/// Add each of the rules..
		/// </summary>
        protected override void AddBusinessRules()
        {
            // Base rules are registered first, then rules driven by the class schema.
            base.AddBusinessRules();

            // Add the Required and RegExMatch rules declared in the class schema.
            foreach (Field field in ClassSchema<PROM>._fieldList.Values) {
                // Every schema field marked Required gets a Csla Required rule, bound to the
                // registered property whose name matches the field's PropertyName.
                if (field.Required)
                    BusinessRules.AddRule(new Csla.Rules.CommonRules.Required(FieldManager.GetRegisteredProperty(field.PropertyName)));

                // A non-empty RegexPattern adds a RegExMatch rule. Fields with a null or empty
                // pattern get no pattern rule.
                if (!string.IsNullOrEmpty(field.RegexPattern))
                    BusinessRules.AddRule(new Csla.Rules.CommonRules.RegExMatch(FieldManager.GetRegisteredProperty(field.PropertyName), field.RegexPattern));
            }

            AddSharedCommonRules();
        }

        #region (Factory Methods)

        /// <summary>
        /// Looks up the master entity code for PROM from the context. Both ExistsAsync and Create
        /// depend on it to pick the table.
        /// </summary>
        private static string GetDTB()
        {
            return Ctx.EntityInfo.GetMasterEntityCode(typeof(PROM));
        }

        /// <summary>
        /// A parameterless create that runs locally and sets only DTB.
        /// DataPortal.Create&lt;PROM&gt;() in the API helpers reaches this method, so objects built
        /// there get DTB but none of the defaults from DataPortal_Create.
        /// </summary>
        [RunLocal]
        [Create]
        private void Create()
        {
            DTB = GetDTB();
        }

        /// <summary>
        /// On the API path the server supplies the new record. On the local path the Criteria
        /// reaches DataPortal_Create, which blanks every field and checks rules.
        /// </summary>
        public async static Task<PROM> NewPROMAsync(string pPromotionCode)
        {
            if (AppConfig.UseAPIDataPortal(typeof(PROM)))
                return await APIDataPortalCreateAsync(new Criteria(pPromotionCode));
            else
                return await DataPortal.CreateAsync<PROM>(new Criteria(pPromotionCode));
        }

        /// <summary>
        /// Gets a PROM.
        /// </summary>
        /// <returns></returns>
        public async static Task<PROM> GetPROMAsync(string pPromotionCode)
        {
            // On the API path, a missing record yields null. On the local path, a missing row
            // still yields an object, with only DTB set from the criteria and no columns loaded.
            if (AppConfig.UseAPIDataPortal(typeof(PROM)))
                return await APIDataPortalFetchAsync(new Criteria(pPromotionCode));
            else
                return await DataPortal.FetchAsync<PROM>(new Criteria(pPromotionCode));
        }

        /// <summary>
        /// The local path returns the code that was passed in. The API path returns either the
        /// filter's parameter string or an empty string, so callers get different text depending on
        /// the configuration.
        /// </summary>
        public async static Task<string> DeletePROMAsync(string pPromotionCode)
        {
            if (AppConfig.UseAPIDataPortal(typeof(PROM)))
                return await APIDataPortalDeleteAsync(new Criteria(pPromotionCode));
            else
            {
                await DataPortal.DeleteAsync<PROM>(new Criteria(pPromotionCode));
                return pPromotionCode;
            }
        }

        /// <summary>
        /// A null or empty code returns false at once, without running a query.
        /// </summary>
        public async static Task<bool> ExistsAsync(string pPromotionCode)
        {
            if (string.IsNullOrEmpty(pPromotionCode))
                return false;

            // Single quotes are doubled inside the literal. For example, the code A'B becomes
            // 'A''B' in the WHERE clause. The table name uses the current master entity code.
            var cmdText = "SELECT COUNT(*) FROM pbs_CRM_PROM_" + GetDTB() + " WHERE  PROMOTION_CODE = '" + pPromotionCode.Replace("'", "''") + "'";

            // The same SQL text goes either to the REST scalar endpoint or to the local SQL
            // commander. Any count above zero means the code exists.
            if (AppConfig.UseAPIDataPortal(typeof(PROM)))
                return await RESTDataPortal.GetScalarIntegerAsync(cmdText) > 0;
            else
                return await SQLCommander.GetScalarIntegerAsync(cmdText) > 0;
        }

        // Allows the BO to save itself.
        public async Task<IEditable> SaveBOAsync()
        {
            // The guards run in a fixed order: not dirty, then not savable, then a duplicate key
            // for new objects. Each one passes a message to ExceptionThower.BusinessRuleStop.
            if (!IsDirty)
            {
                ExceptionThower.BusinessRuleStop(ResStrConst.NotDirty(this));
            }
            if (!IsSavable)
            {
                ExceptionThower.BusinessRuleStop(ResStrConst.NotSavable(this));
            }
            if (IsNew)
            {
                // The duplicate check applies only to new objects. Existing objects keep their key
                // and are written through the InsertUpdate procedure.
                if (await ExistsAsync(PromotionCode))
                    ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(this));
            }

            // ApplyEdit commits any open edit levels. Csla refuses to save an object that is still
            // being edited.
            this.ApplyEdit();
            PROM saved = this;

            // Either path can return a different instance from this one. Callers must keep the
            // returned object, not the instance they called this method on.
            if (AppConfig.UseAPIDataPortal(typeof(PROM)))
                saved = await APIDataPortalPostAsync(saved);
            else
                saved = await saved.SaveAsync();

            // In batch saving mode, the list cache is left as it is. Otherwise the cached
            // PROMInfoList is invalidated so that lists reload with the saved change.
            if (!IsBatchSavingMode)
                PROMInfoList.InvalidateCache();

            return saved;
        }

        /// <summary>
        /// Builds an unsaved copy under a new code. The caller still has to call SaveBOAsync, where
        /// the copy is treated as new and checked again for duplicates.
        /// </summary>
        public async Task<PROM> CopyBOAsync(string pPromotionCode)
        {
            // Stops early if the target code is already taken, using a translated message with the
            // command description.
            if (await ExistsAsync(pPromotionCode))
            {
                ExceptionThower.BusinessRuleStop(string.Format(Voca.Translate("CreateAlreadyExists"), Reflect.PhoebusCommandDesc(this.GetType())));
            }

            // Csla Clone produces a deep copy, so edits to the copy leave this object unchanged.
            PROM copy = this.Clone();
            // The copy takes the current master entity code, not necessarily the source object's
            // DTB.
            copy.DTB = Ctx.EntityInfo.GetMasterEntityCode(typeof(PROM));
            copy.PromotionCode = pPromotionCode;
            // MarkNew makes the copy new and dirty, so saving runs DataPortal_Insert and the
            // existence check.
            copy.MarkNew();

            // Rules are checked again, so the broken-rule state reflects the copied values under
            // the new key.
            copy.BusinessRules.CheckRules();
            copy.ApplyEdit();

            return copy;
        }
        #endregion
 
        #region (API Connectivity)

        #region (API DataPortal)

        /// <summary>
        /// Starts from a locally created object with only DTB set, then replaces it with server
        /// data when the response carries any.
        /// </summary>
        private static async Task<PROM> APIDataPortalCreateAsync(Criteria criteria)
        {
            var ret = DataPortal.Create<PROM>();
            // The filter is a case-insensitive dictionary holding just the promotion code.
            var bor = await RESTDataPortal.CreateAsync(APICommand, criteria.GetFilter());
            if (bor != null && bor.Data != null)
            {
                ret = Fetch(bor.Data);
            }
            // Marked new whichever object is returned, so a later SaveBOAsync treats it as an
            // insert and runs the duplicate check.
            ret.MarkNew();
            return ret;
        }

        private static async Task<PROM> APIDataPortalFetchAsync(Criteria criteria)
        {
            // Returns null when the response or its data is missing, unlike the local fetch, which
            // returns an object.
            var bor = await RESTDataPortal.FetchAsync<APIBOReader>(APICommand, criteria.GetFilter());
            if (bor != null && bor.Data != null)
            {
                var ret = Fetch(bor.Data);
                // MarkOld clears the new and dirty flags, so the loaded object saves as an update
                // and reports no pending changes.
                ret.MarkOld();
                return ret;
            }
            return null;
        }

        /// <summary>
        /// Creates through the parameterless Create, which sets DTB, then copies the dictionary
        /// values onto the object through JsonSerialization.
        /// </summary>
        private static PROM Fetch(Dictionary<string, object> pDic)
        {
            var ret = DataPortal.Create<PROM>();
            JsonSerialization.PopulateObjectData(ret, pDic);
            return ret;
        }

        /// <summary>
        /// Posts the whole object. When data comes back, the object is rebuilt from the server's
        /// copy and marked old, and the server's message is shown through AlertService.
        /// </summary>
        private static async Task<PROM> APIDataPortalPostAsync(Csla.Core.BusinessBase pBO)
        {
            var bor = await RESTDataPortal.SaveAsync(APICommand, pBO);

            if (bor != null && bor.Data != null)
            {
                var ret = Fetch(bor.Data);
                ret.MarkOld();
                AlertService.Alert(bor.Message);
                return ret;
            }
            // With no data in the response, the posted object is returned as it was, still with
            // its previous new and dirty state.
            return pBO as PROM;
        }

        /// <summary>
        /// Any non-null response shows its message and returns the filter as a parameter string. A
        /// null response returns an empty string.
        /// </summary>
        private static async Task<string> APIDataPortalDeleteAsync(Criteria criteria)
        {
            var ret = await RESTDataPortal.DeleteAsync(APICommand, criteria.GetFilter());
            if (ret != null)
            {
                AlertService.Alert(ret.Message);
                return criteria.GetFilter().ToParametersString();
            }
            return string.Empty;
        }
        #endregion
        #endregion


        /// <summary>
        /// Initializes a new instance of the <see cref="PROM"/> class.
        /// </summary>
        public PROM() {}

        /// <summary>
        /// Carries the promotion code together with the master entity code. Because DB is captured
        /// in the constructor, the table is fixed when the criteria is built, not when the data
        /// portal runs.
        /// </summary>
        [Serializable]
        private class Criteria : JALRATO.CORE.CRB<Criteria>
        {
            #region Business Properties
            /// <summary>
            /// Maintains metadata about <see cref="PromotionCode"/> property.
            /// </summary>
            public static readonly PropertyInfo<string> PromotionCodeProperty = RegisterProperty<string>(c => c.PromotionCode);

            /// <summary>	
            /// Column Name:PROMOTION_CODE	
            /// Gets the PromotionCode used to find the BO.
            /// </summary>
            public string PromotionCode
            {
                // ReadProperty and LoadProperty skip authorization. The private setter means only
                // the constructor assigns the code.
                get { return ReadProperty(PromotionCodeProperty); }
                private set { LoadProperty(PromotionCodeProperty, value); }
            }


            #endregion
           
            internal Criteria(string pPromotionCode)
            {
                // DB is inherited from the base criteria class, and the DataPortal methods copy it
                // into DTB before any SQL runs.
                DB = Ctx.EntityInfo.GetMasterEntityCode(typeof(PROM));

                PromotionCode = pPromotionCode;
            }

            internal Dictionary<string, string> GetFilter()
            {
                // The comparer makes lookups such as promotioncode find the PromotionCode entry.
                return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
                   { "PromotionCode", PromotionCode }
                };
            }

            public override string ToString()
            {
                // Trimmed the same way as PROM.ToString, so both give the same text for the same
                // code.
                return this.PromotionCode.TrimEnd();
            }
        }
        #region (Data Access - Connectivity)
        /// <summary>
        /// Runs locally. Inside BypassPropertyChecks the property setters assign values without
        /// authorization or rule checks, so rules are checked once at the end instead of after
        /// every field.
        /// </summary>
        [RunLocal]
        [Create]
        private void DataPortal_Create(Criteria criteria)
        {
            using (BypassPropertyChecks)
			{
                // DTB and the key come from the criteria, and every other field starts empty.
                DTB = criteria.DB; 
                PromotionCode = criteria.PromotionCode; 
				PromotionName = string.Empty; 
				Descriptn = string.Empty; 
				PromContent = string.Empty; 
				PromType = string.Empty; 
				// Empty text goes through the same SetPropertyConvert path as user input, so date,
				// time and period fields start from whatever empty text converts to.
				StartDate = string.Empty; 
				StartTime = string.Empty; 
				EndDate = string.Empty; 
				EndTime = string.Empty; 
				StartPeriod = string.Empty; 
				EndPeriod = string.Empty; 
				ApplyFor = string.Empty; 
				Terms = string.Empty; 
				Priority = string.Empty; 
				AppliedLocation = string.Empty; 
				AllowMutiple = string.Empty; 
				Notes = string.Empty; 
				NcPm0 = string.Empty; 
				NcPm1 = string.Empty; 
				NcPm2 = string.Empty; 
				NcPm3 = string.Empty; 
				NcPm4 = string.Empty; 
				NcPm5 = string.Empty; 
				NcPm6 = string.Empty; 
				NcPm7 = string.Empty; 
				NcPm8 = string.Empty; 
				NcPm9 = string.Empty; 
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
				// Updated has a private LoadPropertyConvert setter, and this assignment goes
				// through it like the others.
				Updated = string.Empty; 
				UpdatedBy = string.Empty; 
            }

            // Checking rules after the bypass block reports the broken Required rules (for example
            // on PromContent and StartDate) before the user edits anything.
            BusinessRules.CheckRules();
        }

        /// <summary>
        /// The connection is disposed when the using block ends. DTB must be set before
        /// ExecuteFetch because the SELECT statement reads it to build the table name.
        /// </summary>
        private void DataPortal_Fetch(Criteria criteria)
        {
            using (var cn = ConnectionFactory.GetDBConnection())
            {
                DTB = criteria.DB;
                ExecuteFetch(cn, criteria);
            }
        }
        private void ExecuteFetch(System.Data.IDbConnection cn, Criteria criteria)
        {
            using (var cm = cn.CreateSQLCommand())
            {
                // The table name comes from DTB, while the code is passed as a parameter. SELECT *
                // means columns are matched by name in FetchObject.
                cm.SetDBCommand(System.Data.CommandType.Text, "SELECT * FROM pbs_CRM_PROM_" + DTB +  " WHERE  PROMOTION_CODE = @PROMOTION_CODE");
                cm.Parameters.AddWithValue("@PROMOTION_CODE", criteria.PromotionCode);
                using (var sdr = new SafeDataReader(cm.ExecuteReader()))
                {
                    // Only the first row is read. If there is none, FetchObject never runs and the
                    // object keeps its unloaded values.
                    if (sdr.Read())
                    {
                        FetchObject(sdr);
                    }
                }

            }
        }

        private void FetchObject(SafeDataReader dr)
        {
            using (BypassPropertyChecks)
            {
				// Csla SafeDataReader returns an empty string for a null column, so TrimEnd always
				// has a string to work on. Trimming drops the trailing spaces stored in the
				// column.
				LoadProperty(PromotionCodeProperty, dr.GetString("PROMOTION_CODE").TrimEnd()); 
				LoadProperty(PromotionNameProperty, dr.GetString("PROM_NAME").TrimEnd()); 
				LoadProperty(DescriptnProperty, dr.GetString("DESCRIPTION").TrimEnd()); 
				LoadProperty(PromContentProperty, dr.GetString("PROM_CONTENT").TrimEnd()); 
				LoadProperty(PromTypeProperty, dr.GetString("PROM_TYPE").TrimEnd()); 
				// Integer columns are converted into SmartDate, SmartTime or SmartPeriod values.
				// SafeDataReader returns zero for a null integer.
				LoadPropertyConvert(StartDateProperty, dr.GetInt32("START_DATE")); 
				LoadPropertyConvert(StartTimeProperty, dr.GetInt32("START_TIME")); 
				LoadPropertyConvert(EndDateProperty, dr.GetInt32("END_DATE")); 
				LoadPropertyConvert(EndTimeProperty, dr.GetInt32("END_TIME")); 
				LoadPropertyConvert(StartPeriodProperty, dr.GetInt32("START_PERIOD")); 
				LoadPropertyConvert(EndPeriodProperty, dr.GetInt32("END_PERIOD")); 
				LoadProperty(ApplyForProperty, dr.GetString("APPLY_FOR").TrimEnd()); 
				LoadProperty(TermsProperty, dr.GetString("TERMS").TrimEnd()); 
				LoadProperty(PriorityProperty, dr.GetString("PRIORITY").TrimEnd()); 
				LoadProperty(AppliedLocationProperty, dr.GetString("APPLIED_LOCATION").TrimEnd()); 
				LoadProperty(AllowMutipleProperty, dr.GetString("ALLOW_MUTIPLE").TrimEnd()); 
				LoadProperty(NotesProperty, dr.GetString("NOTES").TrimEnd()); 
				LoadProperty(NcPm0Property, dr.GetString("NC_PM0").TrimEnd()); 
				LoadProperty(NcPm1Property, dr.GetString("NC_PM1").TrimEnd()); 
				LoadProperty(NcPm2Property, dr.GetString("NC_PM2").TrimEnd()); 
				LoadProperty(NcPm3Property, dr.GetString("NC_PM3").TrimEnd()); 
				LoadProperty(NcPm4Property, dr.GetString("NC_PM4").TrimEnd()); 
				LoadProperty(NcPm5Property, dr.GetString("NC_PM5").TrimEnd()); 
				LoadProperty(NcPm6Property, dr.GetString("NC_PM6").TrimEnd()); 
				LoadProperty(NcPm7Property, dr.GetString("NC_PM7").TrimEnd()); 
				LoadProperty(NcPm8Property, dr.GetString("NC_PM8").TrimEnd()); 
				LoadProperty(NcPm9Property, dr.GetString("NC_PM9").TrimEnd()); 
				LoadProperty(ExtDesc0Property, dr.GetString("EXT_DESC0").TrimEnd()); 
				LoadProperty(ExtDesc1Property, dr.GetString("EXT_DESC1").TrimEnd()); 
				LoadProperty(ExtDesc2Property, dr.GetString("EXT_DESC2").TrimEnd()); 
				LoadProperty(ExtDesc3Property, dr.GetString("EXT_DESC3").TrimEnd()); 
				LoadProperty(ExtDesc4Property, dr.GetString("EXT_DESC4").TrimEnd()); 
				LoadPropertyConvert(ExtDate0Property, dr.GetInt32("EXT_DATE0")); 
				LoadPropertyConvert(ExtDate1Property, dr.GetInt32("EXT_DATE1")); 
				LoadPropertyConvert(ExtDate2Property, dr.GetInt32("EXT_DATE2")); 
				LoadPropertyConvert(ExtDate3Property, dr.GetInt32("EXT_DATE3")); 
				LoadPropertyConvert(ExtDate4Property, dr.GetInt32("EXT_DATE4")); 
				// Updated is stored as an integer, like the other date columns, and converted into
				// a SmartDate.
				LoadPropertyConvert(UpdatedProperty, dr.GetInt32("UPDATED")); 
				LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd()); 
            }
        }

        /// <summary>
        /// Opens a connection for the duration of one insert and closes it afterwards.
        /// </summary>
        protected override void DataPortal_Insert()
        {
		using (var cn = ConnectionFactory.GetDBConnection())
			{
				ExecuteInsert(cn);
			}
        }
		private void ExecuteInsert(System.Data.IDbConnection cn)
        {
			using (var cm = cn.CreateSQLCommand())
			{
				// A single stored procedure, named with the PROM1 prefix and the DTB value, serves
				// both insert and update.
				cm.SetDBCommand(System.Data.CommandType.StoredProcedure, "pbs_CRM_PROM1_" + DTB +  "_InsertUpdate");
				AddInsertParameters(cm);
				cm.ExecuteNonQuery();
			}
        }
        /// <summary>
        /// Parameter names must match the stored procedure's names exactly. ReadProperty reads
        /// values without authorization checks, and each SmartData value is converted to an
        /// integer.
        /// </summary>
        private void AddInsertParameters(System.Data.IDbCommand cm)
        {
            cm.Parameters.AddWithValue("@PROMOTION_CODE", ReadProperty(PromotionCodeProperty));
            cm.Parameters.AddWithValue("@PROM_NAME", ReadProperty(PromotionNameProperty));
            cm.Parameters.AddWithValue("@DESCRIPTION", ReadProperty(DescriptnProperty));
            cm.Parameters.AddWithValue("@PROM_CONTENT", ReadProperty(PromContentProperty));
            cm.Parameters.AddWithValue("@PROM_TYPE", ReadProperty(PromTypeProperty));
            cm.Parameters.AddWithValue("@START_DATE", ReadPropertyConvert<SmartData.SmartDate, int>(StartDateProperty));
            cm.Parameters.AddWithValue("@START_TIME", ReadPropertyConvert<SmartData.SmartTime, int>(StartTimeProperty));
            cm.Parameters.AddWithValue("@END_DATE", ReadPropertyConvert<SmartData.SmartDate, int>(EndDateProperty));
            cm.Parameters.AddWithValue("@END_TIME", ReadPropertyConvert<SmartData.SmartTime, int>(EndTimeProperty));
            cm.Parameters.AddWithValue("@START_PERIOD", ReadPropertyConvert<SmartData.SmartPeriod, int>(StartPeriodProperty));
            cm.Parameters.AddWithValue("@END_PERIOD", ReadPropertyConvert<SmartData.SmartPeriod, int>(EndPeriodProperty));
            cm.Parameters.AddWithValue("@APPLY_FOR", ReadProperty(ApplyForProperty));
            cm.Parameters.AddWithValue("@TERMS", ReadProperty(TermsProperty));
            cm.Parameters.AddWithValue("@PRIORITY", ReadProperty(PriorityProperty));
            cm.Parameters.AddWithValue("@APPLIED_LOCATION", ReadProperty(AppliedLocationProperty));
            cm.Parameters.AddWithValue("@ALLOW_MUTIPLE", ReadProperty(AllowMutipleProperty));
            cm.Parameters.AddWithValue("@NOTES", ReadProperty(NotesProperty));
            cm.Parameters.AddWithValue("@NC_PM0", ReadProperty(NcPm0Property));
            cm.Parameters.AddWithValue("@NC_PM1", ReadProperty(NcPm1Property));
            cm.Parameters.AddWithValue("@NC_PM2", ReadProperty(NcPm2Property));
            cm.Parameters.AddWithValue("@NC_PM3", ReadProperty(NcPm3Property));
            cm.Parameters.AddWithValue("@NC_PM4", ReadProperty(NcPm4Property));
            cm.Parameters.AddWithValue("@NC_PM5", ReadProperty(NcPm5Property));
            cm.Parameters.AddWithValue("@NC_PM6", ReadProperty(NcPm6Property));
            cm.Parameters.AddWithValue("@NC_PM7", ReadProperty(NcPm7Property));
            cm.Parameters.AddWithValue("@NC_PM8", ReadProperty(NcPm8Property));
            cm.Parameters.AddWithValue("@NC_PM9", ReadProperty(NcPm9Property));
            cm.Parameters.AddWithValue("@EXT_DESC0", ReadProperty(ExtDesc0Property));
            cm.Parameters.AddWithValue("@EXT_DESC1", ReadProperty(ExtDesc1Property));
            cm.Parameters.AddWithValue("@EXT_DESC2", ReadProperty(ExtDesc2Property));
            cm.Parameters.AddWithValue("@EXT_DESC3", ReadProperty(ExtDesc3Property));
            cm.Parameters.AddWithValue("@EXT_DESC4", ReadProperty(ExtDesc4Property));
            cm.Parameters.AddWithValue("@EXT_DATE0", ReadPropertyConvert<SmartData.SmartDate, int>(ExtDate0Property));
            cm.Parameters.AddWithValue("@EXT_DATE1", ReadPropertyConvert<SmartData.SmartDate, int>(ExtDate1Property));
            cm.Parameters.AddWithValue("@EXT_DATE2", ReadPropertyConvert<SmartData.SmartDate, int>(ExtDate2Property));
            cm.Parameters.AddWithValue("@EXT_DATE3", ReadPropertyConvert<SmartData.SmartDate, int>(ExtDate3Property));
            cm.Parameters.AddWithValue("@EXT_DATE4", ReadPropertyConvert<SmartData.SmartDate, int>(ExtDate4Property));
            // The audit columns take today's date (converted with ToSunDate) and the current user
            // code, not the Updated and UpdatedBy properties.
            cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
            cm.Parameters.AddWithValue("@UPDATED_BY", Ctx.UserInfo.CurrentUserCode);
        }
        /// <summary>
        /// Updates reuse the insert path, because the InsertUpdate procedure handles both cases.
        /// </summary>
        protected override void DataPortal_Update()
        {
		DataPortal_Insert();

        }

        /// <summary>
        /// DTB is set from the criteria before the table name is built. Every row with the given
        /// code is removed.
        /// </summary>
        private void DataPortal_Delete(Criteria criteria)
        {
            using (var cn = ConnectionFactory.GetDBConnection())
            {
                DTB = criteria.DB;
                using (var cm = cn.CreateSQLCommand())
                {
                    cm.CommandText = "DELETE FROM pbs_CRM_PROM_" + DTB +  " WHERE PROMOTION_CODE = @PROMOTION_CODE ";
                    cm.Parameters.AddWithValue("@PROMOTION_CODE", criteria.PromotionCode);
                    cm.ExecuteNonQuery();
                }
            }
        }
        #endregion
		#region Properties
        /// <summary>
        /// Maintains metadata about <see cref="DTB"/> property.
        /// </summary>
        public static readonly PropertyInfo<string> DTBProperty = RegisterProperty<string>(c => c.DTB, string.Empty);

        /// <summary>	
        /// Maintains metadata about <see cref="PromotionCode"/> property.
        /// Column Name:PROMOTION_CODE	
        /// </summary>	
        public static readonly PropertyInfo<string> PromotionCodeProperty = RegisterProperty<string>(c => c.PromotionCode);

        /// <summary>
        /// Maintains metadata about <see cref="PromotionName"/> property.  
        /// </summary>
        public static readonly PropertyInfo<string> PromotionNameProperty = RegisterProperty<string>(c => c.PromotionName);

        /// <summary>
        /// Maintains metadata about <see cref="Descriptn"/> property.  
        /// </summary>
        public static readonly PropertyInfo<string> DescriptnProperty = RegisterProperty<string>(c => c.Descriptn);

        /// <summary>
        /// Maintains metadata about <see cref="PromContent"/> property.  
        /// </summary>
        public static readonly PropertyInfo<string> PromContentProperty = RegisterProperty<string>(c => c.PromContent);

        /// <summary>
        /// Maintains metadata about <see cref="PromType"/> property.  
        /// </summary>
        public static readonly PropertyInfo<string> PromTypeProperty = RegisterProperty<string>(c => c.PromType);

        /// <summary>
        /// Maintains metadata about <see cref="StartDate"/> property.  
        /// </summary>
        public static readonly PropertyInfo<SmartData.SmartDate> StartDateProperty = RegisterProperty<SmartData.SmartDate>(c => c.StartDate);

        /// <summary>
        /// Maintains metadata about <see cref="StartTime"/> property.  
        /// </summary>
        public static readonly PropertyInfo<SmartData.SmartTime> StartTimeProperty = RegisterProperty<SmartData.SmartTime>(c => c.StartTime);

        /// <summary>
        /// Maintains metadata about <see cref="EndDate"/> property.  
        /// </summary>
        public static readonly PropertyInfo<SmartData.SmartDate> EndDateProperty = RegisterProperty<SmartData.SmartDate>(c => c.EndDate);

        /// <summary>
        /// Maintains metadata about <see cref="EndTime"/> property.  
        /// </summary>
        public static readonly PropertyInfo<SmartData.SmartTime> EndTimeProperty = RegisterProperty<SmartData.SmartTime>(c => c.EndTime);

        /// <summary>
        /// Maintains metadata about <see cref="StartPeriod"/> property.  
        /// </summary>
        public static readonly PropertyInfo<SmartData.SmartPeriod> StartPeriodProperty = RegisterProperty<SmartData.SmartPeriod>(c => c.StartPeriod);

        /// <summary>
        /// Maintains metadata about <see cref="EndPeriod"/> property.  
        /// </summary>
        public static readonly PropertyInfo<SmartData.SmartPeriod> EndPeriodProperty = RegisterProperty<SmartData.SmartPeriod>(c => c.EndPeriod);

        /// <summary>
        /// Maintains metadata about <see cref="ApplyFor"/> property.  
        /// </summary>
        public static readonly PropertyInfo<string> ApplyForProperty = RegisterProperty<string>(c => c.ApplyFor);

        /// <summary>
        /// Maintains metadata about <see cref="Terms"/> property.  
        /// </summary>
        public static readonly PropertyInfo<string> TermsProperty = RegisterProperty<string>(c => c.Terms);

        /// <summary>
        /// Maintains metadata about <see cref="Priority"/> property.  
        /// </summary>
        public static readonly PropertyInfo<string> PriorityProperty = RegisterProperty<string>(c => c.Priority);

        /// <summary>
        /// Maintains metadata about <see cref="AppliedLocation"/> property.  
        /// </summary>
        public static readonly PropertyInfo<string> AppliedLocationProperty = RegisterProperty<string>(c => c.AppliedLocation);

        /// <summary>
        /// Maintains metadata about <see cref="AllowMutiple"/> property.  
        /// </summary>
        public static readonly PropertyInfo<string> AllowMutipleProperty = RegisterProperty<string>(c => c.AllowMutiple);

        /// <summary>
        /// Maintains metadata about <see cref="Notes"/> property.  
        /// </summary>
        public static readonly PropertyInfo<string> NotesProperty = RegisterProperty<string>(c => c.Notes);

        /// <summary>
        /// Maintains metadata about <see cref="NcPm0"/> property.  
        /// </summary>
        public static readonly PropertyInfo<string> NcPm0Property = RegisterProperty<string>(c => c.NcPm0);

        /// <summary>
        /// Maintains metadata about <see cref="NcPm1"/> property.  
        /// </summary>
        public static readonly PropertyInfo<string> NcPm1Property = RegisterProperty<string>(c => c.NcPm1);

        /// <summary>
        /// Maintains metadata about <see cref="NcPm2"/> property.  
        /// </summary>
        public static readonly PropertyInfo<string> NcPm2Property = RegisterProperty<string>(c => c.NcPm2);

        /// <summary>
        /// Maintains metadata about <see cref="NcPm3"/> property.  
        /// </summary>
        public static readonly PropertyInfo<string> NcPm3Property = RegisterProperty<string>(c => c.NcPm3);

        /// <summary>
        /// Maintains metadata about <see cref="NcPm4"/> property.  
        /// </summary>
        public static readonly PropertyInfo<string> NcPm4Property = RegisterProperty<string>(c => c.NcPm4);

        /// <summary>
        /// Maintains metadata about <see cref="NcPm5"/> property.  
        /// </summary>
        public static readonly PropertyInfo<string> NcPm5Property = RegisterProperty<string>(c => c.NcPm5);

        /// <summary>
        /// Maintains metadata about <see cref="NcPm6"/> property.  
        /// </summary>
        public static readonly PropertyInfo<string> NcPm6Property = RegisterProperty<string>(c => c.NcPm6);

        /// <summary>
        /// Maintains metadata about <see cref="NcPm7"/> property.  
        /// </summary>
        public static readonly PropertyInfo<string> NcPm7Property = RegisterProperty<string>(c => c.NcPm7);

        /// <summary>
        /// Maintains metadata about <see cref="NcPm8"/> property.  
        /// </summary>
        public static readonly PropertyInfo<string> NcPm8Property = RegisterProperty<string>(c => c.NcPm8);

        /// <summary>
        /// Maintains metadata about <see cref="NcPm9"/> property.  
        /// </summary>
        public static readonly PropertyInfo<string> NcPm9Property = RegisterProperty<string>(c => c.NcPm9);

        /// <summary>
        /// Maintains metadata about <see cref="ExtDesc0"/> property.  
        /// </summary>
        public static readonly PropertyInfo<string> ExtDesc0Property = RegisterProperty<string>(c => c.ExtDesc0);

        /// <summary>
        /// Maintains metadata about <see cref="ExtDesc1"/> property.  
        /// </summary>
        public static readonly PropertyInfo<string> ExtDesc1Property = RegisterProperty<string>(c => c.ExtDesc1);

        /// <summary>
        /// Maintains metadata about <see cref="ExtDesc2"/> property.  
        /// </summary>
        public static readonly PropertyInfo<string> ExtDesc2Property = RegisterProperty<string>(c => c.ExtDesc2);

        /// <summary>
        /// Maintains metadata about <see cref="ExtDesc3"/> property.  
        /// </summary>
        public static readonly PropertyInfo<string> ExtDesc3Property = RegisterProperty<string>(c => c.ExtDesc3);

        /// <summary>
        /// Maintains metadata about <see cref="ExtDesc4"/> property.  
        /// </summary>
        public static readonly PropertyInfo<string> ExtDesc4Property = RegisterProperty<string>(c => c.ExtDesc4);

        /// <summary>
        /// Maintains metadata about <see cref="ExtDate0"/> property.  
        /// </summary>
        public static readonly PropertyInfo<SmartData.SmartDate> ExtDate0Property = RegisterProperty<SmartData.SmartDate>(c => c.ExtDate0);

        /// <summary>
        /// Maintains metadata about <see cref="ExtDate1"/> property.  
        /// </summary>
        public static readonly PropertyInfo<SmartData.SmartDate> ExtDate1Property = RegisterProperty<SmartData.SmartDate>(c => c.ExtDate1);

        /// <summary>
        /// Maintains metadata about <see cref="ExtDate2"/> property.  
        /// </summary>
        public static readonly PropertyInfo<SmartData.SmartDate> ExtDate2Property = RegisterProperty<SmartData.SmartDate>(c => c.ExtDate2);

        /// <summary>
        /// Maintains metadata about <see cref="ExtDate3"/> property.  
        /// </summary>
        public static readonly PropertyInfo<SmartData.SmartDate> ExtDate3Property = RegisterProperty<SmartData.SmartDate>(c => c.ExtDate3);

        /// <summary>
        /// Maintains metadata about <see cref="ExtDate4"/> property.  
        /// </summary>
        public static readonly PropertyInfo<SmartData.SmartDate> ExtDate4Property = RegisterProperty<SmartData.SmartDate>(c => c.ExtDate4);

        /// <summary>
        /// Maintains metadata about <see cref="Updated"/> property.  
        /// </summary>
        public static readonly PropertyInfo<SmartData.SmartDate> UpdatedProperty = RegisterProperty<SmartData.SmartDate>(c => c.Updated, "", new SmartData.SmartDate());

        /// <summary>
        /// Maintains metadata about <see cref="UpdatedBy"/> property.  
        /// </summary>
        public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);

		#endregion
    }
}
