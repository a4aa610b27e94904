/*
 * Defines an editable CSLA business object for one row of a table named from a fixed prefix plus
 * the DTB value, keyed by an integer LINE_NO, with each column exposed as a string property. The
 * static factories for new, get, delete and exists each take one of two paths. When
 * AppConfig.UseAPIDataPortal is set for the type, they call the REST data portal with APICommand
 * and a filter built by Criteria. Otherwise they go through the CSLA DataPortal, which runs the
 * DataPortal_* methods against a database connection. DTB is shared state that names the tables
 * and stored procedures; the portal methods copy it from Criteria.DB, while Create and CopyBOAsync
 * take it from GetDTB. Child rows are built by NewChildFBKD or GetChildFBKD and written with
 * Insert, Update and DeleteSelf on a connection the caller supplies.
 */
using Csla;
using Csla.Data;
using JALRATO.API;
using JALRATO.BO.Serializer;
using JALRATO.CORE;
using JALRATO.CORE.Annotation;
using static JALRATO.Ctx;
using JALRATO.Database;
using JALRATO.BO.Rules;
using JALRATO.Helper;
using JALRATO.Helper.Exceptions;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.Services.UI;
using JALRATO.SmartData;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Threading.Tasks;

namespace JALRATO.BO.RE
{
    /// <summary>
    /// Serializable is needed because CSLA moves the object through the data portal and Clone
    /// copies it by serialization; the DB attribute carries the table name pattern alongside the
    /// DTB-based names built in the SQL below.
    /// </summary>
    [Serializable()]
    [PhoebusCommand(Desc = "Feedback Detail")]
    [DB(TableName = "pbs_RE_FBKD_XXX")]
    public class FBKD : EBO<FBKD>, IDocLink
    {
        /// <summary>
        /// Command name sent with every RESTDataPortal create, fetch, save and delete call in the
        /// API Remote region; ExistsAsync in API mode sends raw SQL instead and does not use it.
        /// </summary>
        public const string APICommand = "pbs_bo_re_fbkd";
        #region Business Methods

        /// <summary>
        /// CalculationRules.Calculator runs before the base notification, so any values it derives
        /// are already in place when listeners hear about propertyName. While _isDeserializing is
        /// true, or when the name is null or empty, the method returns at once and neither the
        /// calculator nor the base notification runs.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            if (_isDeserializing) return;
            if (String.IsNullOrEmpty(propertyName)) return;
            CalculationRules.Calculator(this, propertyName);
            base.OnPropertyChanged(propertyName);
        }
        #endregion

        #region Business Rules

        /// <summary>
        /// DTB is read and written with ReadProperty and LoadProperty, so setting it runs no rules
        /// and does not mark the object dirty. It supplies the suffix of every table and stored
        /// procedure name used here, and it defaults to an empty string.
        /// </summary>
        public static readonly PropertyInfo<string> DTBProperty = RegisterProperty<string>(c => c.DTB, string.Empty);
        internal string DTB
        {
            get { return ReadProperty(DTBProperty); }
            set { LoadProperty(DTBProperty, value); }
        }

        /// <summary>
        /// The line number is held as an int but exposed as a string: the setter converts with
        /// ToInteger and the getter converts back, so "12" is stored as 12 and read as "12".
        /// DataObjectField marks it as key and identity.
        /// </summary>
        public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
        [DataObjectField(true, true)]
        [CellInfo(Hidden = true)]
        public string LineNo
        {
            get { return GetPropertyConvert<int, string>(LineNoProperty); }
            // The internal setter uses LoadProperty, so assigning a line number neither runs rules
            // nor marks the object dirty; Insert replaces it with the value the stored procedure
            // hands back.
            internal set { LoadProperty(LineNoProperty, value.ToInteger()); }
        }

        /// <summary>
        /// Stored as SmartInt32 and set through SetProperty, so a change runs rules and marks the
        /// object dirty; NewChildFBKD puts the parent id passed to it here.
        /// </summary>
        public static readonly PropertyInfo<SmartInt32> FbkIdProperty = RegisterProperty<SmartInt32>(c => c.FbkId);
        [CellInfo("pbs.BO.RE.FBK", GroupName = "General Info")]
        public string FbkId
        {
            get { return GetPropertyConvert<SmartInt32, string>(FbkIdProperty); }
            set { SetProperty(FbkIdProperty, value.ToInteger()); }
        }

        public static readonly PropertyInfo<string> ProjectCodeProperty = RegisterProperty<string>(c => c.ProjectCode);
        [CellInfo("pbs.BO.RE.PRJ", GroupName = "General Info")]
        public string ProjectCode
        {
            get { return GetProperty(ProjectCodeProperty); }
            set { SetProperty(ProjectCodeProperty, value); }
        }

        public static readonly PropertyInfo<string> PropertyIdProperty = RegisterProperty<string>(c => c.PropertyId);
        [CellInfo("pbs.BO.RE.PRO", GroupName = "General Info")]
        public string PropertyId
        {
            get { return GetProperty(PropertyIdProperty); }
            set { SetProperty(PropertyIdProperty, value); }
        }

        /// <summary>
        /// Each date property keeps a SmartDate and exposes its Text, with the setter converting
        /// the string through SetPropertyConvert. The database side is an int column, read with
        /// GetInt32 in FetchObject and written with ReadPropertyConvert&lt;SmartDate, int&gt; in
        /// AddInsertParameters; NextActionDate and ExtDate0 to ExtDate4 follow the same pattern.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> PerformanceDateProperty = RegisterProperty<SmartDate>(c => c.PerformanceDate);
        [CellInfo("Calendar", GroupName = "General Info")]
        [Rule(Required = true)]
        public string PerformanceDate
        {
            get { return GetProperty(PerformanceDateProperty).Text; }
            set { SetPropertyConvert(PerformanceDateProperty, value); }
        }

        /// <summary>
        /// Like PerformanceDate, this carries a Rule attribute with Required set, and it is blanked
        /// on create, so a fresh object starts with it empty.
        /// </summary>
        public static readonly PropertyInfo<string> DescriptnProperty = RegisterProperty<string>(c => c.Descriptn);
        [CellInfo(GroupName = "General Info")]
        [Rule(Required = true)]
        public string Descriptn
        {
            get { return GetProperty(DescriptnProperty); }
            set { SetProperty(DescriptnProperty, value); }
        }

        public static readonly PropertyInfo<string> StatusProperty = RegisterProperty<string>(c => c.Status);
        [CellInfo(GroupName = "General Info")]
        public string Status
        {
            get { return GetProperty(StatusProperty); }
            set { SetProperty(StatusProperty, value); }
        }

        public static readonly PropertyInfo<string> NextActionProperty = RegisterProperty<string>(c => c.NextAction);
        [CellInfo(GroupName = "General Info")]
        public string NextAction
        {
            get { return GetProperty(NextActionProperty); }
            set { SetProperty(NextActionProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> NextActionDateProperty = RegisterProperty<SmartDate>(c => c.NextActionDate);
        [CellInfo("Calendar", GroupName = "General Info")]
        public string NextActionDate
        {
            get { return GetProperty(NextActionDateProperty).Text; }
            set { SetPropertyConvert(NextActionDateProperty, value); }
        }

        public static readonly PropertyInfo<string> PicProperty = RegisterProperty<string>(c => c.Pic);
        [CellInfo(GroupName = "General Info")]
        public string Pic
        {
            get { return GetProperty(PicProperty); }
            set { SetProperty(PicProperty, value); }
        }

        public static readonly PropertyInfo<string> NotesProperty = RegisterProperty<string>(c => c.Notes);
        [CellInfo(GroupName = "General Info")]
        public string Notes
        {
            get { return GetProperty(NotesProperty); }
            set { SetProperty(NotesProperty, value); }
        }

        /// <summary>
        /// NcFd0 through NcFd9 are plain strings in the Analysis group; FetchObject loads each with
        /// trailing whitespace trimmed, and AddInsertParameters writes each back unchanged.
        /// </summary>
        public static readonly PropertyInfo<string> NcFd0Property = RegisterProperty<string>(c => c.NcFd0);
        [CellInfo(GroupName = "Analysis")]
        public string NcFd0
        {
            get { return GetProperty(NcFd0Property); }
            set { SetProperty(NcFd0Property, value); }
        }

        public static readonly PropertyInfo<string> NcFd1Property = RegisterProperty<string>(c => c.NcFd1);
        [CellInfo(GroupName = "Analysis")]
        public string NcFd1
        {
            get { return GetProperty(NcFd1Property); }
            set { SetProperty(NcFd1Property, value); }
        }

        public static readonly PropertyInfo<string> NcFd2Property = RegisterProperty<string>(c => c.NcFd2);
        [CellInfo(GroupName = "Analysis")]
        public string NcFd2
        {
            get { return GetProperty(NcFd2Property); }
            set { SetProperty(NcFd2Property, value); }
        }

        public static readonly PropertyInfo<string> NcFd3Property = RegisterProperty<string>(c => c.NcFd3);
        [CellInfo(GroupName = "Analysis")]
        public string NcFd3
        {
            get { return GetProperty(NcFd3Property); }
            set { SetProperty(NcFd3Property, value); }
        }

        public static readonly PropertyInfo<string> NcFd4Property = RegisterProperty<string>(c => c.NcFd4);
        [CellInfo(GroupName = "Analysis")]
        public string NcFd4
        {
            get { return GetProperty(NcFd4Property); }
            set { SetProperty(NcFd4Property, value); }
        }

        public static readonly PropertyInfo<string> NcFd5Property = RegisterProperty<string>(c => c.NcFd5);
        [CellInfo(GroupName = "Analysis")]
        public string NcFd5
        {
            get { return GetProperty(NcFd5Property); }
            set { SetProperty(NcFd5Property, value); }
        }

        public static readonly PropertyInfo<string> NcFd6Property = RegisterProperty<string>(c => c.NcFd6);
        [CellInfo(GroupName = "Analysis")]
        public string NcFd6
        {
            get { return GetProperty(NcFd6Property); }
            set { SetProperty(NcFd6Property, value); }
        }

        public static readonly PropertyInfo<string> NcFd7Property = RegisterProperty<string>(c => c.NcFd7);
        [CellInfo(GroupName = "Analysis")]
        public string NcFd7
        {
            get { return GetProperty(NcFd7Property); }
            set { SetProperty(NcFd7Property, value); }
        }

        public static readonly PropertyInfo<string> NcFd8Property = RegisterProperty<string>(c => c.NcFd8);
        [CellInfo(GroupName = "Analysis")]
        public string NcFd8
        {
            get { return GetProperty(NcFd8Property); }
            set { SetProperty(NcFd8Property, value); }
        }

        public static readonly PropertyInfo<string> NcFd9Property = RegisterProperty<string>(c => c.NcFd9);
        [CellInfo(GroupName = "Analysis")]
        public string NcFd9
        {
            get { return GetProperty(NcFd9Property); }
            set { SetProperty(NcFd9Property, value); }
        }

        public static readonly PropertyInfo<SmartDate> ExtDate0Property = RegisterProperty<SmartDate>(c => c.ExtDate0);
        [CellInfo("Calendar", GroupName = "Extended Date")]
        public string ExtDate0
        {
            get { return GetProperty(ExtDate0Property).Text; }
            set { SetPropertyConvert(ExtDate0Property, value); }
        }

        public static readonly PropertyInfo<SmartDate> ExtDate1Property = RegisterProperty<SmartDate>(c => c.ExtDate1);
        [CellInfo("Calendar", GroupName = "Extended Date")]
        public string ExtDate1
        {
            get { return GetProperty(ExtDate1Property).Text; }
            set { SetPropertyConvert(ExtDate1Property, value); }
        }

        public static readonly PropertyInfo<SmartDate> ExtDate2Property = RegisterProperty<SmartDate>(c => c.ExtDate2);
        [CellInfo("Calendar", GroupName = "Extended Date")]
        public string ExtDate2
        {
            get { return GetProperty(ExtDate2Property).Text; }
            set { SetPropertyConvert(ExtDate2Property, value); }
        }

        public static readonly PropertyInfo<SmartDate> ExtDate3Property = RegisterProperty<SmartDate>(c => c.ExtDate3);
        [CellInfo("Calendar", GroupName = "Extended Date")]
        public string ExtDate3
        {
            get { return GetProperty(ExtDate3Property).Text; }
            set { SetPropertyConvert(ExtDate3Property, value); }
        }

        public static readonly PropertyInfo<SmartDate> ExtDate4Property = RegisterProperty<SmartDate>(c => c.ExtDate4);
        [CellInfo("Calendar", GroupName = "Extended Date")]
        public string ExtDate4
        {
            get { return GetProperty(ExtDate4Property).Text; }
            set { SetPropertyConvert(ExtDate4Property, value); }
        }

        public static readonly PropertyInfo<string> ExtDesc0Property = RegisterProperty<string>(c => c.ExtDesc0);
        [CellInfo(GroupName = "Extended Description")]
        public string ExtDesc0
        {
            get { return GetProperty(ExtDesc0Property); }
            set { SetProperty(ExtDesc0Property, value); }
        }

        public static readonly PropertyInfo<string> ExtDesc1Property = RegisterProperty<string>(c => c.ExtDesc1);
        [CellInfo(GroupName = "Extended Description")]
        public string ExtDesc1
        {
            get { return GetProperty(ExtDesc1Property); }
            set { SetProperty(ExtDesc1Property, value); }
        }

        public static readonly PropertyInfo<string> ExtDesc2Property = RegisterProperty<string>(c => c.ExtDesc2);
        [CellInfo(GroupName = "Extended Description")]
        public string ExtDesc2
        {
            get { return GetProperty(ExtDesc2Property); }
            set { SetProperty(ExtDesc2Property, value); }
        }

        public static readonly PropertyInfo<string> ExtDesc3Property = RegisterProperty<string>(c => c.ExtDesc3);
        [CellInfo(GroupName = "Extended Description")]
        public string ExtDesc3
        {
            get { return GetProperty(ExtDesc3Property); }
            set { SetProperty(ExtDesc3Property, value); }
        }

        public static readonly PropertyInfo<string> ExtDesc4Property = RegisterProperty<string>(c => c.ExtDesc4);
        [CellInfo(GroupName = "Extended Description")]
        public string ExtDesc4
        {
            get { return GetProperty(ExtDesc4Property); }
            set { SetProperty(ExtDesc4Property, value); }
        }

        /// <summary>
        /// ExtValue0 to ExtValue4 keep a SmartFloat exposed as its Text; they are loaded from
        /// decimal columns and written back through ReadPropertyConvert&lt;SmartFloat, decimal&gt;.
        /// </summary>
        public static readonly PropertyInfo<SmartFloat> ExtValue0Property = RegisterProperty<SmartFloat>(c => c.ExtValue0);
        [CellInfo(GroupName = "Extended Value")]
        public string ExtValue0
        {
            get { return GetProperty(ExtValue0Property).Text; }
            set { SetPropertyConvert(ExtValue0Property, value); }
        }

        public static readonly PropertyInfo<SmartFloat> ExtValue1Property = RegisterProperty<SmartFloat>(c => c.ExtValue1);
        [CellInfo(GroupName = "Extended Value")]
        public string ExtValue1
        {
            get { return GetProperty(ExtValue1Property).Text; }
            set { SetPropertyConvert(ExtValue1Property, value); }
        }

        public static readonly PropertyInfo<SmartFloat> ExtValue2Property = RegisterProperty<SmartFloat>(c => c.ExtValue2);
        [CellInfo(GroupName = "Extended Value")]
        public string ExtValue2
        {
            get { return GetProperty(ExtValue2Property).Text; }
            set { SetPropertyConvert(ExtValue2Property, value); }
        }

        public static readonly PropertyInfo<SmartFloat> ExtValue3Property = RegisterProperty<SmartFloat>(c => c.ExtValue3);
        [CellInfo(GroupName = "Extended Value")]
        public string ExtValue3
        {
            get { return GetProperty(ExtValue3Property).Text; }
            set { SetPropertyConvert(ExtValue3Property, value); }
        }

        public static readonly PropertyInfo<SmartFloat> ExtValue4Property = RegisterProperty<SmartFloat>(c => c.ExtValue4);
        [CellInfo(GroupName = "Extended Value")]
        public string ExtValue4
        {
            get { return GetProperty(ExtValue4Property).Text; }
            set { SetPropertyConvert(ExtValue4Property, value); }
        }

        /// <summary>
        /// The private setter uses LoadPropertyConvert, so only this class sets it.
        /// AddInsertParameters sends today's date for this column whatever the property holds, so
        /// the value seen here changes only when a row is fetched.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated);
        [CellInfo(Hidden = true)]
        public string Updated
        {
            get { return GetProperty(UpdatedProperty).Text; }
            private set { LoadPropertyConvert(UpdatedProperty, value); }
        }

        /// <summary>
        /// Loaded only from the UPDATED_BY column; on insert and update the value sent is
        /// Ctx.UserInfo.CurrentUserCode, not this property.
        /// </summary>
        public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);
        [CellInfo(Hidden = true)]
        public string UpdatedBy
        {
            get { return GetProperty(UpdatedByProperty); }
            private set { LoadProperty(UpdatedByProperty, value); }
        }

        /// <summary>
        /// Returns the line number text without trailing whitespace, for example "12".
        /// </summary>
        public override string ToString()
        {
            return LineNo.TrimEnd();
        }

        // IDocLink [start]
        string IDocLink.GetDocLinkRef()
        {
            // Joins the document type and the line number with "#", so a row with LineNo "12"
            // yields the GetDocType result followed by "#12".
            return $"{((IDocLink)this).GetDocType()}#{LineNo}";
        }
        string IDocLink.GetDocType()
        {
            // Built from the runtime type through ToEditableClassName and Leaf, so the result
            // follows GetType() rather than a fixed string.
            return GetType().ToEditableClassName().Leaf();
        }
        // IDocLink [end]

        private void AddSharedCommonRules()
        {
        }

        /// <summary>
        /// The base rules are added first. Then, for each field in
        /// ClassSchema&lt;FBKD&gt;._fieldList, a Required rule is added when the field is flagged
        /// Required, and a RegExMatch rule is added when it has a non-empty pattern. A field can
        /// receive both rules. Each rule is attached to the registered property looked up by
        /// field.PropertyName.
        /// </summary>
        protected override void AddBusinessRules()
        {
            base.AddBusinessRules();
            foreach (Field field in ClassSchema<FBKD>._fieldList.Values)
            {
                if (field.Required)
                {
                    BusinessRules.AddRule(new Csla.Rules.CommonRules.Required(FieldManager.GetRegisteredProperty(field.PropertyName)));

                }
                if (!string.IsNullOrEmpty(field.RegexPattern))
                {
                    BusinessRules.AddRule(new Csla.Rules.CommonRules.RegExMatch(FieldManager.GetRegisteredProperty(field.PropertyName), field.RegexPattern));
                }
            }
            AddSharedCommonRules();
        }
        /// <summary>
        /// The value depends on Ctx.EntityInfo at the time of the call, so objects and criteria
        /// created under different context settings can name different tables.
        /// </summary>
        private static string GetDTB()
        {
            return Ctx.EntityInfo.GetMasterEntityCode(typeof(FBKD));
        }
        #endregion

        #region Factory Methods

        /// <summary>
        /// The parameterless create runs locally. It is what DataPortal.Create&lt;FBKD&gt;()
        /// reaches from Fetch and from the fallback in APIDataPortalCreateAsync, giving a blank
        /// object with DTB taken from GetDTB.
        /// </summary>
        [RunLocal]
        [Create]
        private void Create()
        {
            DTB = GetDTB();

			// Inside BypassPropertyChecks the setters assign without firing rules for each
			// property; all rules then run once at the end.
			using (BypassPropertyChecks)
            {
                LineNo = string.Empty;
                FbkId = string.Empty;
                ProjectCode = string.Empty;
                PropertyId = string.Empty;
                PerformanceDate = string.Empty;
                Descriptn = string.Empty;
                Status = string.Empty;
                NextAction = string.Empty;
                NextActionDate = string.Empty;
                Pic = string.Empty;
                Notes = string.Empty;
                NcFd0 = string.Empty;
                NcFd1 = string.Empty;
                NcFd2 = string.Empty;
                NcFd3 = string.Empty;
                NcFd4 = string.Empty;
                NcFd5 = string.Empty;
                NcFd6 = string.Empty;
                NcFd7 = string.Empty;
                NcFd8 = string.Empty;
                NcFd9 = string.Empty;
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
                ExtValue0 = string.Empty;
                ExtValue1 = string.Empty;
                ExtValue2 = string.Empty;
                ExtValue3 = string.Empty;
                ExtValue4 = string.Empty;
                Updated = string.Empty;
                UpdatedBy = string.Empty;
            }
            // The rules are checked after every property has been blanked, so rules such as
            // Required evaluate the empty values and a new object reports broken rules until those
            // fields are filled.
            BusinessRules.CheckRules();
        }

        /// <summary>
        /// The API path returns before any existence check. The local path calls ExistsAsync and,
        /// on a match, calls BusinessRuleStop with an already-exists message before creating. An
        /// empty pLineNo makes ExistsAsync return false, so that check never stops it.
        /// </summary>
        public static async Task<FBKD> NewFBKDAsync(string pLineNo)
        {
            if (AppConfig.UseAPIDataPortal(typeof(FBKD)))
            {
                return await APIDataPortalCreateAsync(new Criteria(pLineNo));
            }
            if (await ExistsAsync(pLineNo)) ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(typeof(FBKD).ToString(), pLineNo));
            return await DataPortal.CreateAsync<FBKD>(new Criteria(pLineNo));
        }

        /// <summary>
        /// In API mode the result is null when the REST call returns no data. Locally,
        /// DataPortal_Fetch leaves the properties unloaded if no row matches.
        /// </summary>
        public static async Task<FBKD> GetFBKDAsync(string pLineNo)
        {
            if (AppConfig.UseAPIDataPortal(typeof(FBKD)))
            {
                return await APIDataPortalFetchAsync(new Criteria(pLineNo));
            }
            return await DataPortal.FetchAsync<FBKD>(new Criteria(pLineNo));
        }

        /// <summary>
        /// The local path returns pLineNo as given once the delete completes. The API path returns
        /// whatever APIDataPortalDeleteAsync builds, which is an empty string when no response
        /// comes back.
        /// </summary>
        public static async Task<string> DeleteFBKDAsync(string pLineNo)
        {
            if (AppConfig.UseAPIDataPortal(typeof(FBKD)))
            {
                return await APIDataPortalDeleteAsync(new Criteria(pLineNo));
            }
            await DataPortal.DeleteAsync<FBKD>(new Criteria(pLineNo));
            return pLineNo;
        }

        /// <summary>
        /// Null or empty input returns false without a query. Otherwise a COUNT(*) on the line
        /// number is sent to the REST portal or to SQLCommander, depending on the mode, and any
        /// count above zero means the row exists.
        /// </summary>
        public static async Task<bool> ExistsAsync(string pLineNo)
        {
            if (String.IsNullOrEmpty(pLineNo)) return false;

            // The table name is taken from GetDTB at call time, and the line number goes into the
            // SQL text after conversion with ToInteger.
            string sql = "SELECT COUNT(*) FROM pbs_RE_FBKD_" + GetDTB() + " WHERE  LINE_NO = " + pLineNo.ToInteger();
            if (AppConfig.UseAPIDataPortal(typeof(FBKD)))
            {
                int _result = await RESTDataPortal.GetScalarIntegerAsync(sql);
                return _result > 0;
            }

            return await SQLCommander.GetScalarIntegerAsync(sql, "") > 0;
        }

        /// <summary>
        /// Dirty state is checked before savability, so an unchanged object fails with the
        /// not-dirty message even if it is also invalid. ApplyEdit commits the current edit level
        /// before sending. The caller should keep the returned object, because both save paths can
        /// hand back an instance other than this one.
        /// </summary>
        public async Task<IEditable> SaveBOAsync()
        {
            if (!IsDirty)
                ExceptionThower.BusinessRuleStop(ResStrConst.NotDirty(this));
            if (!IsSavable)
                ExceptionThower.BusinessRuleStop(ResStrConst.NotSavable(this));
            ApplyEdit();
            FBKD _bo = this;
            if (AppConfig.UseAPIDataPortal(typeof(FBKD)))
                _bo = await APIDataPortalPostAsync(this);
            else
                _bo = await base.SaveAsync();
            // In batch saving mode the FBKDInfoList cache is left as it is, so whoever runs the
            // batch has to refresh it.
            if (!Ctx.IsBatchSavingMode)
                FBKDInfoList.InvalidateCache();
            return _bo;
        }

        /// <summary>
        /// Clones this object, then resets DTB from the current entity code and sets the new line
        /// number. MarkNew makes the next save insert rather than update. Rules are rechecked on
        /// the copy and its edits committed. The work is synchronous and only wrapped in a
        /// completed Task.
        /// </summary>
        public Task<FBKD> CopyBOAsync(string pLineNo)
        {
            var _bo = Clone();
            _bo.DTB = Ctx.EntityInfo.GetMasterEntityCode(typeof(FBKD));
            _bo.LineNo = pLineNo;
            _bo.MarkNew();
            _bo.BusinessRules.CheckRules();
            _bo.ApplyEdit();
            return Task.FromResult(_bo);
        }
        #endregion

        #region API Remote

        /// <summary>
        /// Asks the REST portal to create a row from the criteria filter and builds the object from
        /// the returned data.
        /// </summary>
        private static async Task<FBKD> APIDataPortalCreateAsync(Criteria criteria)
        {
            FBKD _bo;
            APIBOReader _r = await RESTDataPortal.CreateAsync(APICommand, criteria.GetFilter());
            if (_r != null && _r.Data != null)
            {
                _bo = Fetch(_r.Data);
            }
            else
            {
                // With no response data, the object comes from the local parameterless Create, so
                // it is blank and carries DTB from GetDTB.
                _bo = DataPortal.Create<FBKD>();
            }
            // The object is marked new in both branches, so its first save becomes an insert.
            _bo.MarkNew();
            return _bo;
        }

        private static async Task<FBKD> APIDataPortalFetchAsync(Criteria criteria)
        {
            APIBOReader _r = await RESTDataPortal.FetchAsync<APIBOReader>(APICommand, criteria.GetFilter());
            if (_r != null && _r.Data != null)
            {
                var _bo = Fetch(_r.Data);
                // Marked old so that a later SaveBOAsync sends an update for this row instead of
                // an insert.
                _bo.MarkOld();
                return _bo;
            }
            return null;
        }

        /// <summary>
        /// DataPortal.Create&lt;FBKD&gt;() first runs the parameterless Create, which gives DTB and
        /// blank values; PopulateObjectData then writes the dictionary entries over that object.
        /// </summary>
        private static FBKD Fetch(Dictionary<string, object> pDic)
        {
            FBKD _bo = DataPortal.Create<FBKD>();
            JsonSerialization.PopulateObjectData(_bo, pDic);
            return _bo;
        }

        /// <summary>
        /// When the REST save returns data, the object is rebuilt from it, marked old, and the
        /// server message is passed to AlertService.
        /// </summary>
        private static async Task<FBKD> APIDataPortalPostAsync(Csla.Core.BusinessBase pBO)
        {
            APIBOReader _r = await RESTDataPortal.SaveAsync(APICommand, pBO);
            if (_r != null && _r.Data != null)
            {
                var _bo = Fetch(_r.Data);
                _bo.MarkOld();
                AlertService.Alert(_r.Message);
                return _bo;
            }
            else
            {
                // With no data in the response, the object that was sent comes back as it was,
                // with its new or old state unchanged.
                return pBO as FBKD;
            }
        }

        /// <summary>
        /// A non-null response counts as done: the server message is shown and the filter is
        /// returned as a parameter string. A null response gives an empty string.
        /// </summary>
        private static async Task<string> APIDataPortalDeleteAsync(Criteria criteria)
        {
            APIDataReader _r = await RESTDataPortal.DeleteAsync(APICommand, criteria.GetFilter());
            if (_r != null)
            {
                AlertService.Alert(_r.Message);
                return criteria.GetFilter().ToParametersString();
            }
            else
            {
                return string.Empty;
            }
        }
        #endregion

        #region Data Access Portal

        /// <summary>
        /// Works like the parameterless Create, but DTB comes from criteria.DB and LineNo from the
        /// criteria's line number, for example "12", instead of being blank.
        /// </summary>
        [RunLocal]
        [Create]
        private void DataPortal_Create(Criteria criteria)
        {
            DTB = criteria.DB;

			using (BypassPropertyChecks)
            {
                LineNo = criteria.LineNo.ToString();
                FbkId = string.Empty;
                ProjectCode = string.Empty;
                PropertyId = string.Empty;
                PerformanceDate = string.Empty;
                Descriptn = string.Empty;
                Status = string.Empty;
                NextAction = string.Empty;
                NextActionDate = string.Empty;
                Pic = string.Empty;
                Notes = string.Empty;
                NcFd0 = string.Empty;
                NcFd1 = string.Empty;
                NcFd2 = string.Empty;
                NcFd3 = string.Empty;
                NcFd4 = string.Empty;
                NcFd5 = string.Empty;
                NcFd6 = string.Empty;
                NcFd7 = string.Empty;
                NcFd8 = string.Empty;
                NcFd9 = string.Empty;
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
                ExtValue0 = string.Empty;
                ExtValue1 = string.Empty;
                ExtValue2 = string.Empty;
                ExtValue3 = string.Empty;
                ExtValue4 = string.Empty;
                Updated = string.Empty;
                UpdatedBy = string.Empty;
            }
            BusinessRules.CheckRules();
        }

        /// <summary>
        /// DTB is copied from the criteria before the query, because ExecuteFetch builds the table
        /// name from it. The connection is disposed when the using block ends.
        /// </summary>
        private void DataPortal_Fetch(Criteria criteria)
        {
            DTB = criteria.DB;
            using (IDbConnection cn = ConnectionFactory.GetDBConnection())
            {
                ExecuteFetch(cn, criteria);
            }
        }

        /// <summary>
        /// Only the first row the query returns is read. If there is none, FetchObject does not run
        /// and nothing is loaded.
        /// </summary>
        private void ExecuteFetch(IDbConnection cn, Criteria criteria)
        {
            using (var cm = cn.CreateSQLCommand())
            {
                cm.SetDBCommand(CommandType.Text, "SELECT * FROM pbs_RE_FBKD_" + DTB + " WHERE LINE_NO = " + criteria.LineNo);
                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    if (dr.Read())
                    {
                        FetchObject(dr);
                    }

                }
            }
        }

        /// <summary>
        /// Maps the reader's current row onto the properties: string columns are trimmed at the
        /// end, int columns become SmartDate values and decimal columns become SmartFloat values.
        /// LoadProperty and LoadPropertyConvert neither mark the object dirty nor run rules.
        /// GetChildFBKD also calls this, so the caller must have already moved the reader to the
        /// row.
        /// </summary>
        private void FetchObject(SafeDataReader dr)
        {
            using (BypassPropertyChecks)
            {
                LoadProperty(LineNoProperty, dr.GetInt32("LINE_NO"));
                LoadPropertyConvert(FbkIdProperty, dr.GetInt32("FBK_ID"));
                LoadProperty(ProjectCodeProperty, dr.GetString("PROJECT_CODE").TrimEnd());
                LoadProperty(PropertyIdProperty, dr.GetString("PROPERTY_ID").TrimEnd());
                LoadPropertyConvert(PerformanceDateProperty, dr.GetInt32("PERFORMANCE_DATE"));
                LoadProperty(DescriptnProperty, dr.GetString("DESCRIPTN").TrimEnd());
                LoadProperty(StatusProperty, dr.GetString("STATUS").TrimEnd());
                LoadProperty(NextActionProperty, dr.GetString("NEXT_ACTION").TrimEnd());
                LoadPropertyConvert(NextActionDateProperty, dr.GetInt32("NEXT_ACTION_DATE"));
                LoadProperty(PicProperty, dr.GetString("PIC").TrimEnd());
                LoadProperty(NotesProperty, dr.GetString("NOTES").TrimEnd());
                LoadProperty(NcFd0Property, dr.GetString("NC_FD0").TrimEnd());
                LoadProperty(NcFd1Property, dr.GetString("NC_FD1").TrimEnd());
                LoadProperty(NcFd2Property, dr.GetString("NC_FD2").TrimEnd());
                LoadProperty(NcFd3Property, dr.GetString("NC_FD3").TrimEnd());
                LoadProperty(NcFd4Property, dr.GetString("NC_FD4").TrimEnd());
                LoadProperty(NcFd5Property, dr.GetString("NC_FD5").TrimEnd());
                LoadProperty(NcFd6Property, dr.GetString("NC_FD6").TrimEnd());
                LoadProperty(NcFd7Property, dr.GetString("NC_FD7").TrimEnd());
                LoadProperty(NcFd8Property, dr.GetString("NC_FD8").TrimEnd());
                LoadProperty(NcFd9Property, dr.GetString("NC_FD9").TrimEnd());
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
                LoadPropertyConvert(ExtValue0Property, dr.GetDecimal("EXT_VALUE0"));
                LoadPropertyConvert(ExtValue1Property, dr.GetDecimal("EXT_VALUE1"));
                LoadPropertyConvert(ExtValue2Property, dr.GetDecimal("EXT_VALUE2"));
                LoadPropertyConvert(ExtValue3Property, dr.GetDecimal("EXT_VALUE3"));
                LoadPropertyConvert(ExtValue4Property, dr.GetDecimal("EXT_VALUE4"));
                LoadPropertyConvert(UpdatedProperty, dr.GetInt32("UPDATED"));
                LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
            }
        }

        /// <summary>
        /// Opens its own connection and hands it to Insert; a caller can also call Insert directly
        /// on a connection it already holds.
        /// </summary>
        protected override void DataPortal_Insert()
        {
            using (IDbConnection cn = ConnectionFactory.GetDBConnection())
            {
                Insert(cn);
            }
        }

        /// <summary>
        /// Shared by Insert and Update, it adds every column except LINE_NO. Dates go out as ints
        /// and extended values as decimals. UPDATED and UPDATED_BY always come from today's date
        /// and the current user, not from the Updated and UpdatedBy properties.
        /// </summary>
        private void AddInsertParameters(IDbCommand cm)
        {
            cm.Parameters.AddWithValue("@FBK_ID", ReadPropertyConvert<SmartInt32, int>(FbkIdProperty));
            cm.Parameters.AddWithValue("@PROJECT_CODE", ReadProperty(ProjectCodeProperty));
            cm.Parameters.AddWithValue("@PROPERTY_ID", ReadProperty(PropertyIdProperty));
            cm.Parameters.AddWithValue("@PERFORMANCE_DATE", ReadPropertyConvert<SmartDate, int>(PerformanceDateProperty));
            cm.Parameters.AddWithValue("@DESCRIPTN", ReadProperty(DescriptnProperty));
            cm.Parameters.AddWithValue("@STATUS", ReadProperty(StatusProperty));
            cm.Parameters.AddWithValue("@NEXT_ACTION", ReadProperty(NextActionProperty));
            cm.Parameters.AddWithValue("@NEXT_ACTION_DATE", ReadPropertyConvert<SmartDate, int>(NextActionDateProperty));
            cm.Parameters.AddWithValue("@PIC", ReadProperty(PicProperty));
            cm.Parameters.AddWithValue("@NOTES", ReadProperty(NotesProperty));
            cm.Parameters.AddWithValue("@NC_FD0", ReadProperty(NcFd0Property));
            cm.Parameters.AddWithValue("@NC_FD1", ReadProperty(NcFd1Property));
            cm.Parameters.AddWithValue("@NC_FD2", ReadProperty(NcFd2Property));
            cm.Parameters.AddWithValue("@NC_FD3", ReadProperty(NcFd3Property));
            cm.Parameters.AddWithValue("@NC_FD4", ReadProperty(NcFd4Property));
            cm.Parameters.AddWithValue("@NC_FD5", ReadProperty(NcFd5Property));
            cm.Parameters.AddWithValue("@NC_FD6", ReadProperty(NcFd6Property));
            cm.Parameters.AddWithValue("@NC_FD7", ReadProperty(NcFd7Property));
            cm.Parameters.AddWithValue("@NC_FD8", ReadProperty(NcFd8Property));
            cm.Parameters.AddWithValue("@NC_FD9", ReadProperty(NcFd9Property));
            cm.Parameters.AddWithValue("@EXT_DATE0", ReadPropertyConvert<SmartDate, int>(ExtDate0Property));
            cm.Parameters.AddWithValue("@EXT_DATE1", ReadPropertyConvert<SmartDate, int>(ExtDate1Property));
            cm.Parameters.AddWithValue("@EXT_DATE2", ReadPropertyConvert<SmartDate, int>(ExtDate2Property));
            cm.Parameters.AddWithValue("@EXT_DATE3", ReadPropertyConvert<SmartDate, int>(ExtDate3Property));
            cm.Parameters.AddWithValue("@EXT_DATE4", ReadPropertyConvert<SmartDate, int>(ExtDate4Property));
            cm.Parameters.AddWithValue("@EXT_DESC0", ReadProperty(ExtDesc0Property));
            cm.Parameters.AddWithValue("@EXT_DESC1", ReadProperty(ExtDesc1Property));
            cm.Parameters.AddWithValue("@EXT_DESC2", ReadProperty(ExtDesc2Property));
            cm.Parameters.AddWithValue("@EXT_DESC3", ReadProperty(ExtDesc3Property));
            cm.Parameters.AddWithValue("@EXT_DESC4", ReadProperty(ExtDesc4Property));
            cm.Parameters.AddWithValue("@EXT_VALUE0", ReadPropertyConvert<SmartFloat, decimal>(ExtValue0Property));
            cm.Parameters.AddWithValue("@EXT_VALUE1", ReadPropertyConvert<SmartFloat, decimal>(ExtValue1Property));
            cm.Parameters.AddWithValue("@EXT_VALUE2", ReadPropertyConvert<SmartFloat, decimal>(ExtValue2Property));
            cm.Parameters.AddWithValue("@EXT_VALUE3", ReadPropertyConvert<SmartFloat, decimal>(ExtValue3Property));
            cm.Parameters.AddWithValue("@EXT_VALUE4", ReadPropertyConvert<SmartFloat, decimal>(ExtValue4Property));
            cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
            cm.Parameters.AddWithValue("@UPDATED_BY", Ctx.UserInfo.CurrentUserCode);
        }
        /// <summary>
        /// Opens its own connection and hands it to Update, which uses DTB to name the update
        /// procedure.
        /// </summary>
        protected override void DataPortal_Update()
        {
            using (IDbConnection cn = ConnectionFactory.GetDBConnection())
            {
                Update(cn);
            }
        }

        /// <summary>
        /// The table name here comes from criteria.DB; DTB is set to the same value first.
        /// </summary>
        private void DataPortal_Delete(Criteria criteria)
        {
            DTB = criteria.DB;
            using (IDbConnection cn = ConnectionFactory.GetDBConnection())
            {
                using (var cm = cn.CreateSQLCommand())
                {
                    cm.CommandText = "DELETE FROM pbs_RE_FBKD_" + criteria.DB + " WHERE LINE_NO = '" + criteria.LineNo + "' ";
                    cm.ExecuteNonQuery();
                }
            }
        }
        #endregion

        #region Static Method(s)

        /// <summary>
        /// Creates a child through the data portal and stores pParentId in FbkId, which converts it
        /// with ToInteger.
        /// </summary>
        public static FBKD NewChildFBKD(string pParentId)
        {
            FBKD _bo = DataPortal.CreateChild<FBKD>();
            _bo.FbkId = pParentId;
            return _bo;
        }

        /// <summary>
        /// Loads from the reader's current row, then marks the object as a child and as old, so a
        /// later Update call writes to this existing row. DTB is not read from the reader.
        /// </summary>
        public static FBKD GetChildFBKD(SafeDataReader dr)
        {
            FBKD _fBKD = DataPortal.CreateChild<FBKD>();
            _fBKD.FetchObject(dr);
            _fBKD.MarkAsChild();
            _fBKD.MarkOld();
            return _fBKD;
        }
        #endregion

        #region Crud Method(s)

        /// <summary>
        /// Deletes the row matching this object's LineNo from the table named by its DTB. The
        /// caller owns the connection and any transaction around it.
        /// </summary>
        public void DeleteSelf(IDbConnection cn)
        {
            using (var cm = cn.CreateSQLCommand())
            {
                cm.CommandType = CommandType.Text;
                cm.CommandText = $"DELETE FROM pbs_RE_FBKD_{DTB} WHERE LINE_NO = {LineNo.ToInteger()}";
                cm.ExecuteNonQuery();
            }
        }

        public void Insert(IDbConnection cn)
        {
            using (var cm = cn.CreateSQLCommand())
            {
                cm.CommandType = CommandType.StoredProcedure;
                cm.CommandText = $"pbs_RE_FBKD_{DTB}_Insert";
                cm.Parameters.AddWithValue("@LINE_NO", LineNo).Direction = ParameterDirection.Output;
                AddInsertParameters(cm);
                cm.ExecuteNonQuery();
                LineNo = cm.GetReturnIdAsInteger("@LINE_NO").ToString();
            }
        }

        /// <summary>
        /// Sends the current line number as an input parameter with the same column parameters as
        /// Insert, to the update procedure named from DTB.
        /// </summary>
        public void Update(IDbConnection cn)
        {
            using (var cm = cn.CreateSQLCommand())
            {
                cm.CommandType = CommandType.StoredProcedure;
                cm.CommandText = $"pbs_RE_FBKD_{DTB}_Update";
                cm.Parameters.AddWithValue("@LINE_NO", LineNo.ToInteger());
                AddInsertParameters(cm);
                cm.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// After MarkNew, the object's next save goes through the insert path.
        /// </summary>
        public void MarkAsNewChild()
        {
            MarkNew();
        }

        /// <summary>
        /// Lets code in the same assembly run all rules again, for example after properties were
        /// loaded without checks.
        /// </summary>
        internal void CheckRules()
        {
            BusinessRules.CheckRules();
        }
        #endregion

        /// <summary>
        /// Carries the line number, plus the DB value inherited from CRB, into the data portal
        /// methods and into the REST filter.
        /// </summary>
        [Serializable()]
        private class Criteria : CRB<Criteria>
        {
            #region Business Rules
            /// <summary>
            /// Kept as an int and exposed as a string, with ToInteger on set, so "12" is stored as
            /// 12.
            /// </summary>
            public static readonly PropertyInfo<int> LineNoProperty =
                RegisterProperty<int>(c => c.LineNo);
            public string LineNo
            {
                get { return ReadProperty(LineNoProperty).ToString(); }
                set { LoadProperty(LineNoProperty, value.ToInteger()); }
            }
            #endregion

            #region Factory Methods
            /// <summary>
            /// DB is fixed from GetDTB when the criteria object is built, and the DataPortal_*
            /// methods copy it into the business object's DTB.
            /// </summary>
            internal Criteria(string pLineNo)
            {
                DB = FBKD.GetDTB();
                LineNo = pLineNo;
            }
            #endregion

            #region Method(s)
            /// <summary>
            /// Builds a case-insensitive dictionary with a single entry keyed by the property name,
            /// for example LineNo mapped to "12", which is the filter sent to the REST portal.
            /// </summary>
            internal Dictionary<string, string> GetFilter()
            {
                var _param = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
                    { nameof(LineNo), LineNo.ToString() }
                };
                return _param;
            }

            /// <summary>
            /// Returns the line number text without trailing whitespace, matching FBKD.ToString.
            /// </summary>
            public override string ToString()
            {
                return LineNo.TrimEnd();
            }
            #endregion
        }

    }
}
