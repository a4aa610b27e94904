/*
 * Defines a CSLA editable business object for one feedback record, keyed by an integer line number
 * and owning a lazily created child collection of detail rows. Each static factory method asks
 * Ctx.AppConfig.UseAPIDataPortal(typeof(FBK)) whether to go through RESTDataPortal with APICommand
 * or through the CSLA data portal, whose DataPortal_* methods run SQL and stored procedures. Those
 * table and procedure names are built by appending DTB, so DTB must be set from the master entity
 * code or the criteria before any SQL text is built. Dates are held as SmartDate, exposed as
 * strings and stored as integers. Saving goes through SaveBOAsync, which also invalidates the
 * FBKInfoList cache unless batch saving mode is on.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Data;
using System.Collections.Generic;
using Csla;
using Csla.Data;
using Csla.Rules.CommonRules;
using JALRATO;
using JALRATO.API;
using JALRATO.Database;
using JALRATO.Helper;
using JALRATO.Helper.Exceptions;
using JALRATO.CORE;
using JALRATO.CORE.Annotation;
using JALRATO.Interfaces;
using System.Threading.Tasks;
using JALRATO.Helper.Extension;
using JALRATO.SmartData;
using JALRATO.BO.Rules;

namespace JALRATO.BO.RE
{
    /// <summary>
    /// IsValid and IsDirty further down combine this object's own state with Details, so an edit
    /// made only to a detail row is enough for the object to count as dirty and be saved.
    /// </summary>
    [Serializable]
    [PhoebusCommandAttribute(Desc = "Feedback")]
    [DBAttribute(TableName = "pbs_RE_FBK_XXX")]
    public class FBK : EBO<FBK>, IEditable, IDocLink
    {
        #region API execute command
        /// <summary>
        /// Command name passed to every RESTDataPortal call in this class: create, fetch, save and
        /// delete on the API route.
        /// </summary>
        public const string APICommand = "pbs_bo_re_fbk";
        #endregion

        #region Business Methods

        /// <summary>
        /// Runs CalculationRules.Calculator for the changed property before the base raises the
        /// change event, so listeners are notified only after the calculator has run for that name.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            // While _isDeserializing is set, both the calculator and the base notification are
            // skipped, so restoring a serialized object does not recompute values.
            if (_isDeserializing) return;
            // A null or empty name returns here, so neither the calculator nor the base event runs
            // for it.
            if (string.IsNullOrEmpty(propertyName)) return;
            CalculationRules.Calculator(this, propertyName);
            base.OnPropertyChanged(propertyName);
        }

        #region Property DTB
        /// <summary>
        /// Suffix appended to every table and procedure name, as in "pbs_RE_FBK_" + DTB. The getter
        /// and setter use ReadProperty and LoadProperty, so changing it runs no rules and raises no
        /// change event. It defaults to an empty string until Create, a DataPortal method or
        /// CopyBOAsync assigns it.
        /// </summary>
        internal string DTB
        {
            get { return ReadProperty(DTBProperty); }
            set { LoadProperty(DTBProperty, value); }
        }
        public static readonly PropertyInfo<string> DTBProperty = RegisterProperty<string>(c => c.DTB, string.Empty);
        #endregion

        #region Property Info (HIDDEN)
        /// <summary>
        /// Stored as an int but exposed as a string. The private setter converts with ToInteger, so
        /// "42" is held as 42 and read back as "42". ExecuteInsert replaces the value with the
        /// number returned by the insert procedure.
        /// </summary>
        [DataObjectField(true, true)]
        [CellInfo(Hidden = true)]
        public string LineNo
        {
            get { return base.GetPropertyConvert<int, string>(LineNoProperty); }
            private set { base.LoadProperty(LineNoProperty, value.ToInteger()); }
        }
        public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
        #endregion

        [CellInfo("pbs.BO.RE.PRJ", GroupName = "General Info")]
        public string ProjectCode
        {
            get { return GetProperty(ProjectCodeProperty); }
            set { SetProperty(ProjectCodeProperty, value); }
        }
        public static readonly PropertyInfo<string> ProjectCodeProperty = RegisterProperty<string>(c => c.ProjectCode);

        #region Property
        /// <summary>
        /// The next four fields in the Feedback From group (PropertyId, CusCode, ResidentId, Name)
        /// are plain strings. Each one maps to its own column and procedure parameter in
        /// FetchObject and AddInsertParameters.
        /// </summary>
        [CellInfo("pbs.BO.RE.PRO", GroupName = "Feedback From")]
        public string PropertyId
        {
            get { return GetProperty(PropertyIdProperty); }
            set { SetProperty(PropertyIdProperty, value); }
        }
        public static readonly PropertyInfo<string> PropertyIdProperty = RegisterProperty<string>(c => c.PropertyId);
        #endregion

        #region Customer
        [CellInfo("pbs.BO.CRM.CUS", GroupName = "Feedback From")]
        public string CusCode
        {
            get { return GetProperty(CusCodeProperty); }
            set { SetProperty(CusCodeProperty, value); }
        }
        public static readonly PropertyInfo<string> CusCodeProperty = RegisterProperty<string>(c => c.CusCode);
        #endregion

        #region Resident
        [CellInfo("pbs.BO.RE.RESI", GroupName = "Feedback From")]
        public string ResidentId
        {
            get { return GetProperty(ResidentIdProperty); }
            set { SetProperty(ResidentIdProperty, value); }
        }
        public static readonly PropertyInfo<string> ResidentIdProperty = RegisterProperty<string>(c => c.ResidentId);
        #endregion

        #region Name
        [CellInfo(GroupName = "Feedback From")]
        public string Name
        {
            get { return GetProperty(NameProperty); }
            set { SetProperty(NameProperty, value); }
        }
        public static readonly PropertyInfo<string> NameProperty = RegisterProperty<string>(c => c.Name);
        #endregion
        /// <summary>
        /// Classify, FeedbackType and FeedbackContent form the Feedback Info text fields.
        /// FetchObject trims trailing spaces from each before loading it.
        /// </summary>
        [CellInfo(GroupName = "Feedback Info")]
        public string Classify
        {
            get { return GetProperty(ClassifyProperty); }
            set { SetProperty(ClassifyProperty, value); }
        }
        public static readonly PropertyInfo<string> ClassifyProperty = RegisterProperty<string>(c => c.Classify);
        #region Feedback Type
        [CellInfo(GroupName = "Feedback Info")]
        public string FeedbackType
        {
            get { return GetProperty(FeedbackTypeProperty); }
            set { SetProperty(FeedbackTypeProperty, value); }
        }
        public static readonly PropertyInfo<string> FeedbackTypeProperty = RegisterProperty<string>(c => c.FeedbackType);
        #endregion

        #region Feedback Content
        /// <summary>
        /// Only property carrying a Rule marker. AddBusinessRules adds a Required rule for every
        /// ClassSchema&lt;FBK&gt; field whose Required flag is set. Create leaves this field empty
        /// and then checks rules, so if the schema flags it, a new object is not savable until
        /// content is entered.
        /// </summary>
        [CellInfo(GroupName = "Feedback Info", ControlType = CtrlType.Memo)]
        [Rule(Required = true)]
        public string FeedbackContent
        {
            get { return GetProperty(FeedbackContentProperty); }
            set { SetProperty(FeedbackContentProperty, value); }
        }
        public static readonly PropertyInfo<string> FeedbackContentProperty = RegisterProperty<string>(c => c.FeedbackContent);
        #endregion
        #region Feedback Date
        /// <summary>
        /// The getter returns SmartDate.Text and the setter converts a string to SmartDate through
        /// SetPropertyConvert. The "T" that Create assigns is parsed by SmartDate as today's date,
        /// and an empty string gives an empty date.
        /// </summary>
        [CellInfo("Calendar", GroupName = "Feedback Info")]
        public string FeedbackDate
        {
            get { return GetProperty(FeedbackDateProperty).Text; }
            set { SetPropertyConvert(FeedbackDateProperty, value); }
        }
        public static readonly PropertyInfo<SmartDate> FeedbackDateProperty = RegisterProperty<SmartDate>(c => c.FeedbackDate);
        #endregion

        #region Submit Date
        /// <summary>
        /// Same string/SmartDate handling as FeedbackDate. Both creation paths also start this
        /// field at "T", meaning today.
        /// </summary>
        [CellInfo("Calendar", GroupName = "Feedback Info")]
        public string SubmitDate
        {
            get { return GetProperty(SubmitDateProperty).Text; }
            set { SetPropertyConvert(SubmitDateProperty, value); }
        }
        public static readonly PropertyInfo<SmartDate> SubmitDateProperty = RegisterProperty<SmartDate>(c => c.SubmitDate);
        #endregion
        [CellInfo(GroupName = "Feedback Info")]
        public string Via
        {
            get { return GetProperty(ViaProperty); }
            set { SetProperty(ViaProperty, value); }
        }
        public static readonly PropertyInfo<string> ViaProperty = RegisterProperty<string>(c => c.Via);

        #region Process Date
        /// <summary>
        /// Solution Info date. Unlike the two feedback dates, both creation paths start it as an
        /// empty SmartDate.
        /// </summary>
        [CellInfo("Calendar", GroupName = "Solution Info")]
        public string ProcessDate
        {
            get { return GetProperty(ProcessDateProperty).Text; }
            set { SetPropertyConvert(ProcessDateProperty, value); }
        }
        public static readonly PropertyInfo<SmartDate> ProcessDateProperty = RegisterProperty<SmartDate>(c => c.ProcessDate);
        #endregion

        #region Status
        /// <summary>
        /// Status, Solution and AssignTo are plain strings in the Solution Info group. No rule or
        /// calculation in this file reads them.
        /// </summary>
        [CellInfo(GroupName = "Solution Info")]
        public string Status
        {
            get { return GetProperty(StatusProperty); }
            set { SetProperty(StatusProperty, value); }
        }
        public static readonly PropertyInfo<string> StatusProperty = RegisterProperty<string>(c => c.Status);
        #endregion
        [CellInfo(GroupName = "Solution Info")]
        public string Solution
        {
            get { return GetProperty(SolutionProperty); }
            set { SetProperty(SolutionProperty, value); }
        }
        public static readonly PropertyInfo<string> SolutionProperty = RegisterProperty<string>(c => c.Solution);

        #region Assign To
        [CellInfo(GroupName = "Solution Info")]
        public string AssignTo
        {
            get { return GetProperty(AssignToProperty); }
            set { SetProperty(AssignToProperty, value); }
        }
        public static readonly PropertyInfo<string> AssignToProperty = RegisterProperty<string>(c => c.AssignTo);
        #endregion

        #region Due Date
        /// <summary>
        /// DueDate and CompletionDate follow the same SmartDate text pattern and start empty. They
        /// are read from integer columns through LoadPropertyConvert.
        /// </summary>
        [CellInfo("Calendar", GroupName = "Solution Info")]
        public string DueDate
        {
            get { return GetProperty(DueDateProperty).Text; }
            set { SetPropertyConvert(DueDateProperty, value); }
        }
        public static readonly PropertyInfo<SmartDate> DueDateProperty = RegisterProperty<SmartDate>(c => c.DueDate);
        #endregion

        #region Completion Date
        [CellInfo("Calendar", GroupName = "Solution Info")]
        public string CompletionDate
        {
            get { return GetProperty(CompletionDateProperty).Text; }
            set { SetPropertyConvert(CompletionDateProperty, value); }
        }
        public static readonly PropertyInfo<SmartDate> CompletionDateProperty = RegisterProperty<SmartDate>(c => c.CompletionDate);
        #endregion

        #region Notes
        /// <summary>
        /// Memo-style text in the Solution Info group, stored in NOTES.
        /// </summary>
        [CellInfo(GroupName = "Solution Info", ControlType = CtrlType.Memo)]
        public string Notes
        {
            get { return GetProperty(NotesProperty); }
            set { SetProperty(NotesProperty, value); }
        }
        public static readonly PropertyInfo<string> NotesProperty = RegisterProperty<string>(c => c.Notes);
        #endregion
        #region NcFb0
        [CellInfo(GroupName = "Analysis")]
        public string NcFb0
        {
            get { return GetProperty(NcFb0Property); }
            set { SetProperty(NcFb0Property, value); }
        }
        public static readonly PropertyInfo<string> NcFb0Property = RegisterProperty<string>(c => c.NcFb0);
        #endregion
        #region NcFb1
        [CellInfo(GroupName = "Analysis")]
        public string NcFb1
        {
            get { return GetProperty(NcFb1Property); }
            set { SetProperty(NcFb1Property, value); }
        }
        public static readonly PropertyInfo<string> NcFb1Property = RegisterProperty<string>(c => c.NcFb1);
        #endregion
        #region NcFb2
        [CellInfo(GroupName = "Analysis")]
        public string NcFb2
        {
            get { return GetProperty(NcFb2Property); }
            set { SetProperty(NcFb2Property, value); }
        }
        public static readonly PropertyInfo<string> NcFb2Property = RegisterProperty<string>(c => c.NcFb2);
        #endregion
        #region NcFb3
        [CellInfo(GroupName = "Analysis")]
        public string NcFb3
        {
            get { return GetProperty(NcFb3Property); }
            set { SetProperty(NcFb3Property, value); }
        }
        public static readonly PropertyInfo<string> NcFb3Property = RegisterProperty<string>(c => c.NcFb3);
        #endregion
        #region NcFb4
        [CellInfo(GroupName = "Analysis")]
        public string NcFb4
        {
            get { return GetProperty(NcFb4Property); }
            set { SetProperty(NcFb4Property, value); }
        }
        public static readonly PropertyInfo<string> NcFb4Property = RegisterProperty<string>(c => c.NcFb4);
        #endregion
        #region NcFb5
        [CellInfo(GroupName = "Analysis")]
        public string NcFb5
        {
            get { return GetProperty(NcFb5Property); }
            set { SetProperty(NcFb5Property, value); }
        }
        public static readonly PropertyInfo<string> NcFb5Property = RegisterProperty<string>(c => c.NcFb5);
        #endregion
        #region NcFb6
        [CellInfo(GroupName = "Analysis")]
        public string NcFb6
        {
            get { return GetProperty(NcFb6Property); }
            set { SetProperty(NcFb6Property, value); }
        }
        public static readonly PropertyInfo<string> NcFb6Property = RegisterProperty<string>(c => c.NcFb6);
        #endregion
        #region NcFb7
        [CellInfo(GroupName = "Analysis")]
        public string NcFb7
        {
            get { return GetProperty(NcFb7Property); }
            set { SetProperty(NcFb7Property, value); }
        }
        public static readonly PropertyInfo<string> NcFb7Property = RegisterProperty<string>(c => c.NcFb7);
        #endregion
        #region NcFb8
        [CellInfo(GroupName = "Analysis")]
        public string NcFb8
        {
            get { return GetProperty(NcFb8Property); }
            set { SetProperty(NcFb8Property, value); }
        }
        public static readonly PropertyInfo<string> NcFb8Property = RegisterProperty<string>(c => c.NcFb8);
        #endregion
        #region NcFb9
        [CellInfo(GroupName = "Analysis")]
        public string NcFb9
        {
            get { return GetProperty(NcFb9Property); }
            set { SetProperty(NcFb9Property, value); }
        }
        public static readonly PropertyInfo<string> NcFb9Property = RegisterProperty<string>(c => c.NcFb9);
        #endregion

        #region Extended Date 0
        /// <summary>
        /// First of five SmartDate fields, ExtDate0 to ExtDate4, each mapped to EXT_DATEn. Like the
        /// other dates, the database holds an integer that LoadPropertyConvert and
        /// ReadPropertyConvert translate.
        /// </summary>
        [CellInfo("Calendar", GroupName = "Extended Date")]
        public string ExtDate0
        {
            get { return GetProperty(ExtDate0Property).Text; }
            set { SetPropertyConvert(ExtDate0Property, value); }
        }
        public static readonly PropertyInfo<SmartDate> ExtDate0Property = RegisterProperty<SmartDate>(c => c.ExtDate0);
        #endregion

        #region Extended Date 1
        [CellInfo("Calendar", GroupName = "Extended Date")]
        public string ExtDate1
        {
            get { return GetProperty(ExtDate1Property).Text; }
            set { SetPropertyConvert(ExtDate1Property, value); }
        }
        public static readonly PropertyInfo<SmartDate> ExtDate1Property = RegisterProperty<SmartDate>(c => c.ExtDate1);
        #endregion

        #region Extended Date 2
        [CellInfo("Calendar", GroupName = "Extended Date")]
        public string ExtDate2
        {
            get { return GetProperty(ExtDate2Property).Text; }
            set { SetPropertyConvert(ExtDate2Property, value); }
        }
        public static readonly PropertyInfo<SmartDate> ExtDate2Property = RegisterProperty<SmartDate>(c => c.ExtDate2);
        #endregion

        #region Extended Date 3
        [CellInfo("Calendar", GroupName = "Extended Date")]
        public string ExtDate3
        {
            get { return GetProperty(ExtDate3Property).Text; }
            set { SetPropertyConvert(ExtDate3Property, value); }
        }
        public static readonly PropertyInfo<SmartDate> ExtDate3Property = RegisterProperty<SmartDate>(c => c.ExtDate3);
        #endregion

        #region Extended Date 4
        [CellInfo("Calendar", GroupName = "Extended Date")]
        public string ExtDate4
        {
            get { return GetProperty(ExtDate4Property).Text; }
            set { SetPropertyConvert(ExtDate4Property, value); }
        }
        public static readonly PropertyInfo<SmartDate> ExtDate4Property = RegisterProperty<SmartDate>(c => c.ExtDate4);
        #endregion

        #region Extended Description 0
        /// <summary>
        /// First of five plain string fields, ExtDesc0 to ExtDesc4, mapped to EXT_DESCn the same
        /// way as the other text fields.
        /// </summary>
        [CellInfo(GroupName = "Extended Description")]
        public string ExtDesc0
        {
            get { return GetProperty(ExtDesc0Property); }
            set { SetProperty(ExtDesc0Property, value); }
        }
        public static readonly PropertyInfo<string> ExtDesc0Property = RegisterProperty<string>(c => c.ExtDesc0);
        #endregion

        #region Extended Description 1
        [CellInfo(GroupName = "Extended Description")]
        public string ExtDesc1
        {
            get { return GetProperty(ExtDesc1Property); }
            set { SetProperty(ExtDesc1Property, value); }
        }
        public static readonly PropertyInfo<string> ExtDesc1Property = RegisterProperty<string>(c => c.ExtDesc1);
        #endregion

        #region Extended Description 2
        [CellInfo(GroupName = "Extended Description")]
        public string ExtDesc2
        {
            get { return GetProperty(ExtDesc2Property); }
            set { SetProperty(ExtDesc2Property, value); }
        }
        public static readonly PropertyInfo<string> ExtDesc2Property = RegisterProperty<string>(c => c.ExtDesc2);
        #endregion

        #region Extended Description 3
        [CellInfo(GroupName = "Extended Description")]
        public string ExtDesc3
        {
            get { return GetProperty(ExtDesc3Property); }
            set { SetProperty(ExtDesc3Property, value); }
        }
        public static readonly PropertyInfo<string> ExtDesc3Property = RegisterProperty<string>(c => c.ExtDesc3);
        #endregion

        #region Extended Description 4
        [CellInfo(GroupName = "Extended Description")]
        public string ExtDesc4
        {
            get { return GetProperty(ExtDesc4Property); }
            set { SetProperty(ExtDesc4Property, value); }
        }
        public static readonly PropertyInfo<string> ExtDesc4Property = RegisterProperty<string>(c => c.ExtDesc4);
        #endregion

        #region Property Info (HIDDEN)
        /// <summary>
        /// Hidden audit date with a private setter that uses LoadPropertyConvert, so no rules or
        /// events fire. AddInsertParameters writes today's date for this column rather than this
        /// value, and the in-memory value is refreshed only when the record is fetched again.
        /// </summary>
        [CellInfo(Hidden = true)]
        public string Updated
        {
            get { return GetProperty(UpdatedProperty).Text; }
            private set { LoadPropertyConvert(UpdatedProperty, value); }
        }
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, string.Empty, new SmartDate());

        [CellInfo(Hidden = true)]
        public string UpdatedBy
        {
            get { return GetProperty(UpdatedByProperty); }
            private set { LoadProperty(UpdatedByProperty, value); }
        }
        public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);
        #endregion

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance. Used in MaintenancePage
        /// </summary>
        /// <returns>
        /// A <see cref="string" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Display text is just the line number, for example "42".
            return LineNo.TrimEnd();
        }

        #region IDocLink

        /// <summary>
        /// Builds "&lt;doc type&gt;#&lt;line no&gt;" from GetDocType and LineNo. If GetDocType
        /// returned T and LineNo were "42", the result would be "T#42".
        /// </summary>
        string IDocLink.GetDocLinkRef()
        {
            return string.Format("{0}#{1}", ((IDocLink)this).GetDocType(), this.LineNo);
        }

        string IDocLink.GetDocType()
        {
            // Derived from the runtime type through ToEditableClassName().Leaf(), so a subclass
            // would report its own name instead of this class's.
            return this.GetType().ToEditableClassName().Leaf();
        }

        #endregion
        #endregion

        #region Shared Common Rule

        /// <summary>
        /// Adds no rules. AddBusinessRules calls it last, so rules placed here are registered after
        /// the schema-driven Required and RegExMatch rules.
        /// </summary>
        private void AddSharedCommonRules()
        {

        }
        #endregion

        #region Validation Rules

        /// <summary>
        /// Calls the base first, then turns each ClassSchema&lt;FBK&gt; field entry into CSLA
        /// rules. Each field's PropertyName is looked up with FieldManager.GetRegisteredProperty,
        /// so schema names must match properties registered on this class.
        /// </summary>
        protected override void AddBusinessRules()
        {
            base.AddBusinessRules();
            foreach (var field in ClassSchema<FBK>._fieldList.Values)
            {
                // A field flagged Required gets a CSLA Required rule, which breaks while the value
                // is empty.
                if (field.Required)
                {
                    BusinessRules.AddRule(new Required(base.FieldManager.GetRegisteredProperty(field.PropertyName)));
                }
                // A regex rule is added only when a pattern is present; a null or empty pattern
                // adds nothing.
                if (!string.IsNullOrEmpty(field.RegexPattern))
                {
                    BusinessRules.AddRule(new RegExMatch(base.FieldManager.GetRegisteredProperty(field.PropertyName), field.RegexPattern));
                }
            }
            AddSharedCommonRules();
        }
        #endregion

        #region Authorization Rules

        #endregion

        #region Factory Methods
        /// <summary>
        /// Master entity code for this type, used as DTB by Create, ExistsAsync and CopyBOAsync.
        /// The Criteria constructor reads the same value for its DB.
        /// </summary>
        private static string GetDTB()
        {
            return Ctx.EntityInfo.GetMasterEntityCode(typeof(FBK));
        }
        /// <summary>
        /// Initializes a new <see cref="FBK" /> object.
        /// </summary>
        /// Automatically created by Phoebus
        [RunLocal]
        [Create]
        private void Create()
        {
            // DTB is set before the bypass block through its Load-based setter. Inside the block,
            // the public setters change values without per-property rule checks.
            DTB = GetDTB();
            using (BypassPropertyChecks)
            {
                LineNo = string.Empty;
                ProjectCode = string.Empty;
                PropertyId = string.Empty;
                CusCode = string.Empty;
                ResidentId = string.Empty;
                Name = string.Empty;
                Classify = string.Empty;
                FeedbackType = string.Empty;
                FeedbackContent = string.Empty;
                // "T" makes the feedback and submit dates default to today, while every other date
                // starts empty.
                FeedbackDate = "T";
                SubmitDate = "T";
                Via = string.Empty;
                ProcessDate = string.Empty;
                Status = string.Empty;
                Solution = string.Empty;
                AssignTo = string.Empty;
                DueDate = string.Empty;
                CompletionDate = string.Empty;
                Notes = string.Empty;
                NcFb0 = string.Empty;
                NcFb1 = string.Empty;
                NcFb2 = string.Empty;
                NcFb3 = string.Empty;
                NcFb4 = string.Empty;
                NcFb5 = string.Empty;
                NcFb6 = string.Empty;
                NcFb7 = string.Empty;
                NcFb8 = string.Empty;
                NcFb9 = string.Empty;
                ExtDate0 = string.Empty;
                ExtDate1 = string.Empty;
                ExtDate2 = string.Empty;
                ExtDate3 = string.Empty;
                ExtDate4 = string.Empty;
                ExtDesc0 = string.Empty;
                ExtDesc1 = string.Empty;
                ExtDesc2 = string.Empty;
                ExtDesc3 = string.Empty;
                ExtDesc4 = string.Empty;
                // Updated and UpdatedBy use their private setters here, which load values directly
                // without rule checks.
                Updated = string.Empty;
                UpdatedBy = string.Empty;
            }
            // Runs every rule once after all defaults are in place, so broken rules reflect the
            // starting values rather than values set partway through.
            BusinessRules.CheckRules();
        }

        /// <summary>
        /// On the API route, creation goes straight to the server without the local existence
        /// check. On the local route, an existing line number stops the call through
        /// BusinessRuleStop before DataPortal_Create runs. A null or empty pLineNo never counts as
        /// existing.
        /// </summary>
        public static async Task<FBK> NewFBKAsync(string pLineNo)
        {
            if (Ctx.AppConfig.UseAPIDataPortal(typeof(FBK)))
            {
                return await APIDataPortalCreateAsync(new Criteria(pLineNo));
            }

            // ExistsAsync compares the number after ToInteger, so any text that converts to the
            // same integer as an existing row is rejected.
            if (await ExistsAsync(pLineNo)) ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(typeof(FBK).ToString(), pLineNo));
            return await DataPortal.CreateAsync<FBK>(new Criteria(pLineNo));
        }

        /// <summary>
        /// Factory method. Loads a <see cref="FBK" /> object, based on given parameters.
        /// </summary>
        /// <param name="pLineNo">The LineNo.</param>
        /// <returns>A reference to the fetched <see cref="FBK" /> object.</returns>
        /// Automatically created by Phoebus
        public static async Task<FBK> GetFBKAsync(string pLineNo)
        {
            // On the API route, the result is null when the server sends no data.
            if (Ctx.AppConfig.UseAPIDataPortal(typeof(FBK)))
            {
                return await APIDataPortalFetchAsync(new Criteria(pLineNo));
            }

            // On the local route, DataPortal_Fetch runs. If no header row matches, the object
            // still comes back with its default values and whatever detail rows match.
            return await DataPortal.FetchAsync<FBK>(new Criteria(pLineNo));
        }

        /// <summary>
        /// Factory method. Deletes a <see cref="FBK" /> object, based on given parameters.
        /// </summary>
        /// <param name="pLineNo">The LineNo.</param>
        /// Automatically created by Phoebus
        public static async Task<string> DeleteFBKAsync(string pLineNo)
        {
            // The return value differs by route. The API route returns the filter rendered by
            // ToParametersString, or an empty string when no result comes back. The local route
            // returns pLineNo unchanged after DataPortal_Delete has run.
            if (Ctx.AppConfig.UseAPIDataPortal(typeof(FBK)))
            {
                return await APIDataPortalDeleteAsync(new Criteria(pLineNo));
            }

            await DataPortal.DeleteAsync<FBK>(new Criteria(pLineNo));
            return pLineNo;
        }

        /// <summary>
        /// Returns false for null or empty input without querying. Otherwise it counts rows, for
        /// example "42" becomes "... WHERE LINE_NO = 42", and reports whether the count is above
        /// zero. The same SQL text is sent through RESTDataPortal or SQLCommander depending on the
        /// API setting.
        /// </summary>
        public static async Task<Boolean> ExistsAsync(string pLineNo)
        {
            if (string.IsNullOrEmpty(pLineNo)) return false;
            var iSql = "SELECT COUNT(*) FROM pbs_RE_FBK_" + GetDTB() + " WHERE LINE_NO = " + pLineNo.ToInteger();
            return Ctx.AppConfig.UseAPIDataPortal(typeof(FBK)) ? (await RESTDataPortal.GetScalarIntegerAsync(iSql)) > 0 : (await SQLCommander.GetScalarIntegerAsync(iSql)) > 0;
        }

        /// <summary>
        /// Returns the saved object, which can be a different instance from this one on either
        /// route. Callers should keep using the returned reference.
        /// </summary>
        public async Task<IEditable> SaveBOAsync()
        {
            // IsDirty includes Details, so a change made only to child rows passes this check.
            // Invalid children fail the IsSavable check below, because IsValid also includes them.
            if (!this.IsDirty) ExceptionThower.BusinessRuleStop(ResStrConst.NotDirty(this));
            if (!this.IsSavable) ExceptionThower.BusinessRuleStop(ResStrConst.NotSavable(this));

            // CSLA refuses to save an object that still has open edit levels, so pending BeginEdit
            // levels are committed first.
            this.ApplyEdit();
            FBK bo = this;
            // On the API route, APIDataPortalPostAsync returns either a fresh object built from
            // the server reply or this object when the reply has no data.
            if (Ctx.AppConfig.UseAPIDataPortal(typeof(FBK)))
            {
                bo = await APIDataPortalPostAsync(this);
            }
            else bo = await base.SaveAsync();
            // The cached FBKInfoList is dropped after each save, except in batch saving mode.
            if (!Ctx.IsBatchSavingMode) FBKInfoList.InvalidateCache();
            return bo;
        }

        /// <summary>
        /// base.Clone copies this object and its Details. The copy is given the current master code
        /// as DTB and the requested LineNo. MarkNew makes its next save an insert, which then
        /// replaces LineNo with the value returned by the insert procedure. The work is synchronous
        /// and is wrapped in a completed task.
        /// </summary>
        public Task<FBK> CopyBOAsync(string pLineNo)
        {
            FBK other = base.Clone();
            other.DTB = Ctx.EntityInfo.GetMasterEntityCode(typeof(FBK));
            other.LineNo = pLineNo;
            other.MarkNew();
            // Rules are rechecked on the copy before ApplyEdit, so its broken-rule state matches
            // its new key and DTB.
            other.BusinessRules.CheckRules();
            other.ApplyEdit();
            return Task.FromResult(other);
        }

        /// <summary>
        /// When the server returns data, the object is built from it through Fetch. Otherwise a
        /// local DataPortal.Create&lt;FBK&gt;() runs the parameterless Create, which leaves LineNo
        /// empty. MarkNew is applied in both cases so the next save inserts.
        /// </summary>
        private async static Task<FBK> APIDataPortalCreateAsync(Criteria criteria)
        {
            var apiReader = await RESTDataPortal.CreateAsync(APICommand, criteria.GetFilter());
            var bo = apiReader?.Data != null ? FBK.Fetch(apiReader.Data) : DataPortal.Create<FBK>();
            bo.MarkNew();
            return bo;
        }

        private async static Task<FBK> APIDataPortalFetchAsync(Criteria criteria)
        {
            // MarkOld makes a later save on the fetched object run as an update rather than an
            // insert.
            var apiReader = await RESTDataPortal.FetchAsync<APIBOReader>(APICommand, criteria.GetFilter());
            if (apiReader != null && apiReader.Data != null)
            {
                var bo = FBK.Fetch(apiReader.Data);
                bo.MarkOld();
                return bo;
            }
            return null;
        }

        /// <summary>
        /// Creates the object through the data portal so the parameterless Create sets DTB and
        /// defaults first. PopulateObjectData then fills it from the dictionary.
        /// </summary>
        private static FBK Fetch(Dictionary<string, object> pDic)
        {
            var bo = DataPortal.Create<FBK>();
            Serializer.JsonSerialization.PopulateObjectData(bo, pDic);
            return bo;
        }

        /// <summary>
        /// Only called with this object from SaveBOAsync. When the reply has data, the server's
        /// copy is marked old and its message is shown through AlertService. Otherwise the passed
        /// object is returned as it was.
        /// </summary>
        private async static Task<FBK> APIDataPortalPostAsync(Csla.Core.BusinessBase pBO)
        {
            var apiReader = await RESTDataPortal.SaveAsync(APICommand, pBO);
            if (apiReader != null && apiReader.Data != null)
            {
                var bo = FBK.Fetch(apiReader.Data);
                bo.MarkOld();
                JALRATO.Services.UI.AlertService.Alert(apiReader.Message);
                return bo;
            }
            return pBO as FBK;
        }

        /// <summary>
        /// Shows the server message and returns the filter as a parameter string when a result
        /// arrives. A null result gives an empty string.
        /// </summary>
        private async static Task<string> APIDataPortalDeleteAsync(Criteria criteria)
        {
            var apiResult = await RESTDataPortal.DeleteAsync(APICommand, criteria.GetFilter());
            if (apiResult != null)
            {
                JALRATO.Services.UI.AlertService.Alert(apiResult.Message);
                return criteria.GetFilter().ToParametersString(false);
            }
            return string.Empty;
        }
        #endregion

        #region Data Access

        /// <summary>
        /// Initializes a new <see cref="FBK" /> object from the given criteria.
        /// </summary>
        /// Automatically created by Phoebus
        [RunLocal]
        [Create]
        private void DataPortal_Create(Criteria criteria)
        {
            // Differs from Create only in taking DTB from the criteria and LineNo from it.
            // Criteria stores LineNo as an int, so a criteria built from "42" gives LineNo "42".
            DTB = criteria.DB;
            using (BypassPropertyChecks)
            {
                LineNo = criteria.LineNo.ToString();
                ProjectCode = string.Empty;
                PropertyId = string.Empty;
                CusCode = string.Empty;
                ResidentId = string.Empty;
                Name = string.Empty;
                Classify = string.Empty;
                FeedbackType = string.Empty;
                FeedbackContent = string.Empty;
                FeedbackDate = "T";
                SubmitDate = "T";
                Via = string.Empty;
                ProcessDate = string.Empty;
                Status = string.Empty;
                Solution = string.Empty;
                AssignTo = string.Empty;
                DueDate = string.Empty;
                CompletionDate = string.Empty;
                Notes = string.Empty;
                NcFb0 = string.Empty;
                NcFb1 = string.Empty;
                NcFb2 = string.Empty;
                NcFb3 = string.Empty;
                NcFb4 = string.Empty;
                NcFb5 = string.Empty;
                NcFb6 = string.Empty;
                NcFb7 = string.Empty;
                NcFb8 = string.Empty;
                NcFb9 = string.Empty;
                ExtDate0 = string.Empty;
                ExtDate1 = string.Empty;
                ExtDate2 = string.Empty;
                ExtDate3 = string.Empty;
                ExtDate4 = string.Empty;
                ExtDesc0 = string.Empty;
                ExtDesc1 = string.Empty;
                ExtDesc2 = string.Empty;
                ExtDesc3 = string.Empty;
                ExtDesc4 = string.Empty;
                Updated = string.Empty;
                UpdatedBy = string.Empty;
            }
            BusinessRules.CheckRules();
        }

        /// <summary>
        /// Loads a <see cref="FBK" /> object from the database, based on given criteria.
        /// </summary>
        /// <param name="criteria">The criteria.</param>
        /// Automatically created by Phoebus
        private void DataPortal_Fetch(Criteria criteria)
        {
            // DTB has to be set before ExecuteFetch, because both of its queries build table names
            // from it. The connection stays open for both queries and is disposed afterwards.
            DTB = criteria.DB;
            using (var cn = ConnectionFactory.GetDBConnection())
            {
                ExecuteFetch(cn, criteria);
            }
        }

        /// <summary>
        /// Loads the header row first, then the detail rows, on the same connection.
        /// </summary>
        private void ExecuteFetch(System.Data.IDbConnection cn, Criteria criteria)
        {
            using (var cmd = cn.CreateSQLCommand())
            {
                // criteria.LineNo is an int rendered as text, so the quoted value is always
                // digits, optionally with a minus sign.
                cmd.SetDBCommand(CommandType.Text, "SELECT * FROM pbs_RE_FBK_" + DTB + " WHERE LINE_NO = '" + criteria.LineNo + "'");
                using (SafeDataReader dr = new SafeDataReader(cmd.ExecuteReader()))
                {
                    // Only the first matching row is read. With no row, the properties keep the
                    // defaults they had before the fetch.
                    if (dr.Read()) FetchObject(dr);
                }
            }
            using (var cmd = cn.CreateSQLCommand())
            {
                // Detail rows are keyed by FBK_ID, which is matched against the header's line
                // number.
                cmd.SetDBCommand(CommandType.Text, "SELECT * FROM pbs_RE_FBKD_" + DTB + " WHERE FBK_ID = '" + criteria.LineNo + "'");
                using (SafeDataReader dr = new SafeDataReader(cmd.ExecuteReader()))
                {
                    // Details is always replaced here, even when no header row was found.
                    Details = FBKDs.GetFBKDs(dr);
                }
            }
        }

        /// <summary>
        /// LoadProperty skips rules and change events while loading. Text columns have trailing
        /// spaces trimmed, and CSLA's SafeDataReader returns an empty string for a null string
        /// column and 0 for a null integer column. Date columns are integers that
        /// LoadPropertyConvert turns into SmartDate.
        /// </summary>
        private void FetchObject(SafeDataReader dr)
        {
            using (BypassPropertyChecks)
            {
                LoadProperty(LineNoProperty, dr.GetInt32("LINE_NO"));
                LoadProperty(ProjectCodeProperty, dr.GetString("PROJECT_CODE").TrimEnd());
                LoadProperty(PropertyIdProperty, dr.GetString("PROPERTY_ID").TrimEnd());
                LoadProperty(CusCodeProperty, dr.GetString("CUS_CODE").TrimEnd());
                LoadProperty(ResidentIdProperty, dr.GetString("RESIDENT_ID").TrimEnd());
                LoadProperty(NameProperty, dr.GetString("NAME").TrimEnd());
                LoadProperty(ClassifyProperty, dr.GetString("CLASSIFY").TrimEnd());
                LoadProperty(FeedbackTypeProperty, dr.GetString("FEEDBACK_TYPE").TrimEnd());
                LoadProperty(FeedbackContentProperty, dr.GetString("FEEDBACK_CONTENT").TrimEnd());
                // Each date column goes through the same int-to-SmartDate conversion; a null
                // column reaches it as 0.
                LoadPropertyConvert(FeedbackDateProperty, dr.GetInt32("FEEDBACK_DATE"));
                LoadPropertyConvert(SubmitDateProperty, dr.GetInt32("SUBMIT_DATE"));
                LoadProperty(ViaProperty, dr.GetString("VIA").TrimEnd());
                LoadPropertyConvert(ProcessDateProperty, dr.GetInt32("PROCESS_DATE"));
                LoadProperty(StatusProperty, dr.GetString("STATUS").TrimEnd());
                LoadProperty(SolutionProperty, dr.GetString("SOLUTION").TrimEnd());
                LoadProperty(AssignToProperty, dr.GetString("ASSIGN_TO").TrimEnd());
                LoadPropertyConvert(DueDateProperty, dr.GetInt32("DUE_DATE"));
                LoadPropertyConvert(CompletionDateProperty, dr.GetInt32("COMPLETION_DATE"));
                LoadProperty(NotesProperty, dr.GetString("NOTES").TrimEnd());
                LoadProperty(NcFb0Property, dr.GetString("NC_FB0").TrimEnd());
                LoadProperty(NcFb1Property, dr.GetString("NC_FB1").TrimEnd());
                LoadProperty(NcFb2Property, dr.GetString("NC_FB2").TrimEnd());
                LoadProperty(NcFb3Property, dr.GetString("NC_FB3").TrimEnd());
                LoadProperty(NcFb4Property, dr.GetString("NC_FB4").TrimEnd());
                LoadProperty(NcFb5Property, dr.GetString("NC_FB5").TrimEnd());
                LoadProperty(NcFb6Property, dr.GetString("NC_FB6").TrimEnd());
                LoadProperty(NcFb7Property, dr.GetString("NC_FB7").TrimEnd());
                LoadProperty(NcFb8Property, dr.GetString("NC_FB8").TrimEnd());
                LoadProperty(NcFb9Property, dr.GetString("NC_FB9").TrimEnd());
                LoadPropertyConvert(ExtDate0Property, dr.GetInt32("EXT_DATE0"));
                LoadPropertyConvert(ExtDate1Property, dr.GetInt32("EXT_DATE1"));
                LoadPropertyConvert(ExtDate2Property, dr.GetInt32("EXT_DATE2"));
                LoadPropertyConvert(ExtDate3Property, dr.GetInt32("EXT_DATE3"));
                LoadPropertyConvert(ExtDate4Property, dr.GetInt32("EXT_DATE4"));
                LoadProperty(ExtDesc0Property, dr.GetString("EXT_DESC0").TrimEnd());
                LoadProperty(ExtDesc1Property, dr.GetString("EXT_DESC1").TrimEnd());
                LoadProperty(ExtDesc2Property, dr.GetString("EXT_DESC2").TrimEnd());
                LoadProperty(ExtDesc3Property, dr.GetString("EXT_DESC3").TrimEnd());
                LoadProperty(ExtDesc4Property, dr.GetString("EXT_DESC4").TrimEnd());
                LoadPropertyConvert(UpdatedProperty, dr.GetInt32("UPDATED"));
                LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
            }
        }

        /// <summary>
        /// Inserts a new <see cref="FBK" /> object in the database.
        /// </summary>
        /// Automatically created by Phoebus
        protected override void DataPortal_Insert()
        {
            // The header is inserted before Details.Update. Details.Update receives this object
            // after LineNo has been replaced by the generated value, and both steps share one
            // connection.
            using (var cn = ConnectionFactory.GetDBConnection())
            {
                ExecuteInsert(cn);
                Details.Update(cn, this);
            }
        }

        private void ExecuteInsert(System.Data.IDbConnection cn)
        {
            using (var cm = cn.CreateSQLCommand())
            {
                // Procedure name is "pbs_RE_FBK_" + DTB + "_Insert", so DTB must already be set.
                cm.SetDBCommand(CommandType.StoredProcedure, "pbs_RE_FBK_" + DTB + "_Insert");
                // @LINE_NO is an output parameter. Its starting value is the current LineNo
                // converted to an int, and the procedure supplies the real key.
                cm.Parameters.AddWithValue("@LINE_NO", LineNo.ToInteger()).Direction = ParameterDirection.Output;
                AddInsertParameters(cm);
                cm.ExecuteNonQuery();
                // The generated key is read back and stored through the private setter. If the
                // procedure returned 57, LineNo becomes "57".
                LineNo = cm.GetReturnIdAsInteger("@LINE_NO").ToString();
            }
        }

        /// <summary>
        /// Shared by insert and update, so the parameter set must match both procedures'
        /// signatures. ReadProperty reads the values without authorization checks, and the date
        /// fields are converted from SmartDate by ReadPropertyConvert.
        /// </summary>
        private void AddInsertParameters(IDbCommand cm)
        {
            cm.Parameters.AddWithValue("@PROJECT_CODE", ReadProperty(ProjectCodeProperty));
            cm.Parameters.AddWithValue("@PROPERTY_ID", ReadProperty(PropertyIdProperty));
            cm.Parameters.AddWithValue("@CUS_CODE", ReadProperty(CusCodeProperty));
            cm.Parameters.AddWithValue("@RESIDENT_ID", ReadProperty(ResidentIdProperty));
            cm.Parameters.AddWithValue("@NAME", ReadProperty(NameProperty));
            cm.Parameters.AddWithValue("@CLASSIFY", ReadProperty(ClassifyProperty));
            cm.Parameters.AddWithValue("@FEEDBACK_TYPE", ReadProperty(FeedbackTypeProperty));
            cm.Parameters.AddWithValue("@FEEDBACK_CONTENT", ReadProperty(FeedbackContentProperty));
            cm.Parameters.AddWithValue("@FEEDBACK_DATE", ReadPropertyConvert(FeedbackDateProperty));
            cm.Parameters.AddWithValue("@SUBMIT_DATE", ReadPropertyConvert(SubmitDateProperty));
            cm.Parameters.AddWithValue("@VIA", ReadProperty(ViaProperty));
            cm.Parameters.AddWithValue("@PROCESS_DATE", ReadPropertyConvert(ProcessDateProperty));
            cm.Parameters.AddWithValue("@STATUS", ReadProperty(StatusProperty));
            cm.Parameters.AddWithValue("@SOLUTION", ReadProperty(SolutionProperty));
            cm.Parameters.AddWithValue("@ASSIGN_TO", ReadProperty(AssignToProperty));
            cm.Parameters.AddWithValue("@DUE_DATE", ReadPropertyConvert(DueDateProperty));
            cm.Parameters.AddWithValue("@COMPLETION_DATE", ReadPropertyConvert(CompletionDateProperty));
            cm.Parameters.AddWithValue("@NOTES", ReadProperty(NotesProperty));
            cm.Parameters.AddWithValue("@NC_FB0", ReadProperty(NcFb0Property));
            cm.Parameters.AddWithValue("@NC_FB1", ReadProperty(NcFb1Property));
            cm.Parameters.AddWithValue("@NC_FB2", ReadProperty(NcFb2Property));
            cm.Parameters.AddWithValue("@NC_FB3", ReadProperty(NcFb3Property));
            cm.Parameters.AddWithValue("@NC_FB4", ReadProperty(NcFb4Property));
            cm.Parameters.AddWithValue("@NC_FB5", ReadProperty(NcFb5Property));
            cm.Parameters.AddWithValue("@NC_FB6", ReadProperty(NcFb6Property));
            cm.Parameters.AddWithValue("@NC_FB7", ReadProperty(NcFb7Property));
            cm.Parameters.AddWithValue("@NC_FB8", ReadProperty(NcFb8Property));
            cm.Parameters.AddWithValue("@NC_FB9", ReadProperty(NcFb9Property));
            cm.Parameters.AddWithValue("@EXT_DATE0", ReadPropertyConvert(ExtDate0Property));
            cm.Parameters.AddWithValue("@EXT_DATE1", ReadPropertyConvert(ExtDate1Property));
            cm.Parameters.AddWithValue("@EXT_DATE2", ReadPropertyConvert(ExtDate2Property));
            cm.Parameters.AddWithValue("@EXT_DATE3", ReadPropertyConvert(ExtDate3Property));
            cm.Parameters.AddWithValue("@EXT_DATE4", ReadPropertyConvert(ExtDate4Property));
            cm.Parameters.AddWithValue("@EXT_DESC0", ReadProperty(ExtDesc0Property));
            cm.Parameters.AddWithValue("@EXT_DESC1", ReadProperty(ExtDesc1Property));
            cm.Parameters.AddWithValue("@EXT_DESC2", ReadProperty(ExtDesc2Property));
            cm.Parameters.AddWithValue("@EXT_DESC3", ReadProperty(ExtDesc3Property));
            cm.Parameters.AddWithValue("@EXT_DESC4", ReadProperty(ExtDesc4Property));
            // The audit columns take today's date and the current user code, not the Updated and
            // UpdatedBy properties.
            cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
            cm.Parameters.AddWithValue("@UPDATED_BY", Ctx.UserInfo.CurrentUserCode);
        }

        /// <summary>
        /// Updates in the database all changes made to the <see cref="FBK" /> object.
        /// </summary>
        /// Automatically created by Phoebus
        protected override void DataPortal_Update()
        {
            // Runs the update procedure with @LINE_NO as a plain input key plus the same field
            // parameters as insert, then updates the children on the same connection.
            using (var cn = ConnectionFactory.GetDBConnection())
            {
                using (var cm = cn.CreateSQLCommand())
                {
                    // Like insert, the procedure name depends on DTB, which is set by the fetch or
                    // creation that produced this object.
                    cm.SetDBCommand(CommandType.StoredProcedure, "pbs_RE_FBK_" + DTB + "_Update");
                    cm.Parameters.AddWithValue("@LINE_NO", LineNo.ToInteger());
                    AddInsertParameters(cm);
                    cm.ExecuteNonQuery();
                }
                Details.Update(cn, this);
            }
        }

        /// <summary>
        /// Self deletes the <see cref="FBK" /> object from database.
        /// </summary>
        /// Automatically created by Phoebus
        private void DataPortal_Delete(Criteria criteria)
        {
            // DTB comes from the criteria because a delete by criteria never loads the object.
            // Header and detail rows are removed by two statements in one command, run by a single
            // ExecuteNonQuery.
            using (var cn = ConnectionFactory.GetDBConnection())
            {
                DTB = criteria.DB;
                using (var cm = cn.CreateSQLCommand())
                {
                    // The command text is set directly rather than through SetDBCommand, so the
                    // command type is left at its default.
                    cm.CommandText = "DELETE FROM pbs_RE_FBK_" + DTB + " WHERE LINE_NO = '" + criteria.LineNo + "';";
                    cm.CommandText += "DELETE FROM pbs_RE_FBKD_" + DTB + " WHERE FBK_ID= " + criteria.LineNo;
                    cm.ExecuteNonQuery();
                }
            }
        }

        //Child updates via parent update

        [TableRangeInfo("Details")]
        public FBKDs Details
        {
            get
            {
                // The first read on an object with nothing loaded creates an empty child list
                // through the private setter. That setter raises a change notification, so even
                // reading Details can fire one.
                if (!FieldManager.FieldExists(DetailsProperty)) this.Details = FBKDs.NewChildFBKDs();
                return GetProperty(DetailsProperty);
            }
            private set
            {
                // LoadProperty stores the list without rule checks, and the explicit
                // OnPropertyChanged then announces the change.
                LoadProperty(DetailsProperty, value); ;
                OnPropertyChanged(DetailsProperty);
            }
        }
        /// <summary>
        /// Registered as LazyLoad, which lets the getter test FieldExists and fill the field on
        /// demand instead of requiring it at creation.
        /// </summary>
        public static readonly PropertyInfo<FBKDs> DetailsProperty = RegisterProperty<FBKDs>(c => c.Details, RelationshipTypes.LazyLoad);

        [Browsable(false)]
        public override bool IsValid
        {
            // Valid only when both this object and every detail pass. Reading Details here may
            // create the empty list.
            get { return base.IsValid && Details.IsValid; }
        }

        [Browsable(false)]
        public override bool IsDirty
        {
            // Dirty when either the header or the child list has changes, which lets SaveBOAsync
            // accept saves of detail-only edits.
            get { return base.IsDirty || Details.IsDirty; }
        }

        #endregion

        #region Criteria

        /// <summary>
        /// Criteria.
        /// </summary>
        [Serializable]
        private class Criteria : CRB<Criteria>
        {
            /// <summary>
            /// Stored as an int. The string property converts in both directions, so criteria built
            /// from "42" reports "42".
            /// </summary>
            public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
            public string LineNo
            {
                get { return ReadProperty(LineNoProperty).ToString(); }
                set { LoadProperty(LineNoProperty, value.ToInteger()); }
            }
            /// <summary>
            /// DB is taken from the master entity code at construction. DataPortal_Create,
            /// DataPortal_Fetch and DataPortal_Delete copy it into DTB.
            /// </summary>
            internal Criteria(string pLineNo)
            {
                this.DB = Ctx.EntityInfo.GetMasterEntityCode(typeof(FBK));
                this.LineNo = pLineNo;
            }

            /// <summary>
            /// Single-entry, case-insensitive filter passed to RESTDataPortal, for example
            /// {"LineNo": "42"}.
            /// </summary>
            internal Dictionary<string, string> GetFilter()
            {
                return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
                    { "LineNo", this.LineNo.ToString() }
                };
            }
            /// <summary>
            /// Renders as the line number text, for example "42".
            /// </summary>
            public override string ToString()
            {
                return LineNo.TrimEnd();
            }
        }

        #endregion
    }
}
