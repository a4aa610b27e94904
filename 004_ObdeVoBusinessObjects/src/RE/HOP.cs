/*
 * Defines a handover profile: a code, descriptive fields, two formulas, a duration and a list of
 * check items, all stored as one row of the shared pbs_RFMSC table. Each row is keyed by the
 * master entity code, the table tag "HOP" and the trimmed Code. Each static factory method chooses
 * per call between a REST API portal and the local Csla data portal, based on
 * AppConfig.UseAPIDataPortal. A local fetch decompresses the row's PSM_DATA column into XML and
 * reads fields and "ci" elements back, while insert and update both build that XML, compress it
 * and write it with one command. SaveBOAsync checks dirtiness, validity and duplicates before
 * persisting, then clears the HOPInfoList cache. A Reset script renumbers check items in sort
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Threading.Tasks;
using Csla;
using Csla.Security;
using Csla.Core;
using Csla.Serialization;
using Csla.Rules.CommonRules;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.UI;
using static JALRATO.Ctx;
namespace JALRATO.BO.RE
{
	/// <summary>
	/// HandOver Profile ( Editable Root Business object ).<br />
	/// This class is an editable root business object.
	/// </summary>
	/// <remarks>
	/// This class contains one child collection:
	/// </remarks>
	[Serializable]
	[DBAttribute(TableName="pbs_RFMSC/HOP")] 
	[PhoebusCommandAttribute(Desc= "HandOver Profile" )] 
	public class HOP : BusinessBase<HOP>, IEditable, IDocLink, ISupportScripts
	{
		#region Business Properties and Methods
        /// <summary>
        /// Command name passed to every RESTDataPortal call (create, fetch, save, delete), so all
        /// API traffic for this object goes through this one identifier.
        /// </summary>
        public const string APICommand = "pbs_bo_re_hop";
        /// <summary>
        /// Table tag written to the PBS_TB column and passed to the fetch and delete commands;
        /// ExistsAsync repeats the same literal in its SQL, so the two must stay in step.
        /// </summary>
        public const string PBS_TB = "HOP";
        #region DTB Property
		/// <summary>
		/// Gets or sets the DB name.
		/// </summary>
		public static readonly PropertyInfo<string> DTBProperty = RegisterProperty<string>(c => c.DTB,string.Empty);
		/// <summary>
		/// Holds the master entity code used as PBS_DB. It is set by Create, DataPortal_Create,
		/// DataPortal_Fetch and CopyBOAsync, and read when building the fetch command and the
		/// insert parameters.
		/// </summary>
		private string DTB
		{
			get { return ReadProperty(DTBProperty); }
			set { LoadProperty(DTBProperty, value); }
		}
        #endregion
        #region Code Property

        /// <summary>
        /// Code
        /// </summary>
        /// <value>The HandOver Profile Code</value>
        [System.ComponentModel.DataObjectField(true, false)]
        [CORE.Annotation.CellInfo(GroupName = "Info")]
        public string Code
		{
			get { return GetProperty(CodeProperty); }
            // The setter is private, so Code changes only through creation, fetch or CopyBOAsync;
            // after that it is the record key.
            private set { LoadProperty(CodeProperty, value); }
		}
		public static readonly PropertyInfo<string> CodeProperty = RegisterProperty<string>(c => c.Code);
        #endregion
        #region Description Property

        /// <summary>
        /// Description
        /// </summary>
        [CORE.Annotation.CellInfo(GroupName = "Info")]
        public string Description
		{
			get { return GetProperty(DescriptionProperty); }
			set { SetProperty(DescriptionProperty, value); }
		}
		public static readonly PropertyInfo<string> DescriptionProperty = RegisterProperty<string>(c => c.Description);
        #endregion
        #region Sequence Property

        /// <summary>
        /// Sequence
        /// </summary>
        [CORE.Annotation.CellInfo("JALRATO.BO.SEQ", GroupName = "Info", Tips = "Sequence number rule for HandOver Lists")]
        public string Sequence
		{
			get { return GetProperty(SequenceProperty); }
			set { SetProperty(SequenceProperty, value); }
		}
		public static readonly PropertyInfo<string> SequenceProperty = RegisterProperty<string>(c => c.Sequence);
        #endregion
        #region PersonInChargeFormula Property

        /// <summary>
        /// PersonInChargeFormula
        /// </summary>
        [CORE.Annotation.CellInfo("FormulaEditor?id=JALRATO.BO.RE.PRO", ControlType = Helper.CtrlType.Web, GroupName = "People", Tips = "Formula for determining who is represent company to handover the unit to client")]
        public string PersonInChargeFormula
		{
			get { return GetProperty(PersonInChargeFormulaProperty); }
			set { SetProperty(PersonInChargeFormulaProperty, value); }
		}
		public static readonly PropertyInfo<string> PersonInChargeFormulaProperty = RegisterProperty<string>(c => c.PersonInChargeFormula);
        #endregion
        #region PurchaserFormula Property

        /// <summary>
        /// PurchaserFormula
        /// </summary>
        [CORE.Annotation.CellInfo("FormulaEditor?id=pbs.BO.RE.PRO", ControlType = Helper.CtrlType.Web, GroupName = "People", Tips = "Formula for determining the purchaser, who will involve in handover")]
        public string PurchaserFormula
		{
			get { return GetProperty(PurchaserFormulaProperty); }
			set { SetProperty(PurchaserFormulaProperty, value); }
		}
		public static readonly PropertyInfo<string> PurchaserFormulaProperty = RegisterProperty<string>(c => c.PurchaserFormula);
        #endregion
        #region Notes Property

        /// <summary>
        /// Notes
        /// </summary>
        [CORE.Annotation.CellInfo(GroupName = "Info", ControlType = Helper.CtrlType.Web)]
        public string Notes
		{
			get { return GetProperty(NotesProperty); }
			set { SetProperty(NotesProperty, value); }
		}
		public static readonly PropertyInfo<string> NotesProperty = RegisterProperty<string>(c => c.Notes);
        #endregion
        #region Suspend Property

        /// <summary>
        /// Suspend
        /// </summary>
        [CORE.Annotation.CellInfo("Suspend", GroupName = "Info")]
        public string Suspend
		{
			get { return GetProperty(SuspendProperty); }
			set { SetProperty(SuspendProperty, value); }
		}
		public static readonly PropertyInfo<string> SuspendProperty = RegisterProperty<string>(c => c.Suspend);
        #endregion
        #region Duration Property

        /// <summary>
        /// Duration
        /// </summary>
        [CORE.Annotation.CellInfo("Hour", GroupName = "Info", Tips = "How long it takes for the handover?")]
        public string Duration
		{
			// Stored as a SmartDuration and exposed as text; the convert calls translate in both
			// directions, and the insert path writes it back through SafeTextValue.
			get { return GetPropertyConvert<SmartData.SmartDuration, string>(DurationProperty); }
			set { SetPropertyConvert<SmartData.SmartDuration, string>(DurationProperty, value); }
		}
		public static readonly PropertyInfo<SmartData.SmartDuration> DurationProperty = RegisterProperty<SmartData.SmartDuration>(c => c.Duration);
        #endregion
        #region Updated Property

        /// <summary>
        /// Updated date
        /// </summary>
        [CORE.Annotation.CellInfo(GroupName = "System", Hidden = true)]
        public string Updated
        {
            // Reads the Text of the stored SmartDate, so callers always see a string even when no
            // date is set (the registered default is an empty SmartDate).
            get { return GetProperty(UpdatedProperty).Text; }
            set { SetPropertyConvert<SmartData.SmartDate, string>(UpdatedProperty, value); }
        }
        public static readonly PropertyInfo<SmartData.SmartDate> UpdatedProperty = RegisterProperty<SmartData.SmartDate>(c => c.Updated, "", new SmartData.SmartDate());
        #endregion

        #region ToString
        /// <summary>
        ///  Use the Code of the HandOver Profile as the ToString() return value.
        /// </summary>
        /// <returns>Use the Code of the HandOver Profile as the ToString() return value.</returns>
        public override string ToString()
		{
            // Trailing spaces are removed because this value becomes KEY_FIELDS on insert.
            // Criteria.ToString trims the same way, so for example "AB  " is both stored and
            // looked up as "AB".
            return Code.TrimEnd();
        }
        #endregion

        #region IDocLink
        string IDocLink.GetDocLinkRef()
        {
            // Builds the reference as the document type, a '#', then the untrimmed Code.
            return string.Format("{0}#{1}", ((IDocLink)this).GetDocType(), Code);
        }
        string IDocLink.GetDocType()
        {
            return this.GetType().ToEditableClassName().Leaf();
        }
        #endregion
        #endregion

        #region Data Access
        #endregion

        #region Factory Methods
        private void AddSharedCommonRules()
        {
        }
        /// <summary>
        /// Field-level rules come from the class schema: each field marked Required gets a Required
        /// rule, and each with a RegexPattern gets a RegExMatch rule bound to the registered
        /// property of the same name.
        /// </summary>
        protected override void AddBusinessRules()
		{
			// add base rules
			base.AddBusinessRules();
			// add property rules
			foreach (var itm in ClassSchema<HOP>._fieldList.Values)
			{
				if (itm.Required) BusinessRules.AddRule(new Required(FieldManager.GetRegisteredProperty(itm.PropertyName)));
				if (!string.IsNullOrEmpty(itm.RegexPattern)) BusinessRules.AddRule(new RegExMatch(FieldManager.GetRegisteredProperty(itm.PropertyName), itm.RegexPattern));
			}
            // add common rules
            AddSharedCommonRules();
        }
        private static string GetDTB()
        {
            // Same value that Create assigns to DTB, so criteria built by the factories point at
            // the same PBS_DB as newly created objects.
            return EntityInfo.GetMasterEntityCode(typeof(HOP));
        }
        #region Business Methods

        #region Create

        /// <summary>
        /// The parameterless Create runs when DataPortal.Create&lt;HOP&gt;() is called without
        /// criteria, as the API helpers and Fetch(Dictionary) do, so those objects still get DTB
        /// set.
        /// </summary>
        [RunLocal]
		[Create]
		private void Create()
		{
            DTB = EntityInfo.GetMasterEntityCode(typeof(HOP));
		}
		/// <summary>
		/// Factory method. Creates a new <see cref="HOP"/> object.
		/// </summary>
		/// <returns>A reference to the created <see cref="HOP"/> object.</returns>
		public static async System.Threading.Tasks.Task<HOP> NewHOPAsync(string pCode)
		{
            // The portal choice is made on every call, so one process can switch between API and
            // local access without changing callers.
            if (AppConfig.UseAPIDataPortal(typeof(HOP)))
            {
                return await APIDataPortalCreateAsync(new Criteria { DB = GetDTB(), Code = pCode });
            }
            else
            {
                return await DataPortal.CreateAsync<HOP>(new Criteria { DB = GetDTB(), Code = pCode });
            }
        }
        #endregion

        #region Factory Method

        /// <summary>
        /// Factory method. Loads a <see cref="HOP"/> object, based on given parameters.
        /// </summary>
        /// <param name="pCode">The Code parameter of the HOP to fetch.</param>
        /// <returns>A reference to the fetched <see cref="HOP"/> object.</returns>
        public static async System.Threading.Tasks.Task<HOP> GetHOPAsync(string pCode)
		{
            if (AppConfig.UseAPIDataPortal(typeof(HOP)))
            {
                // In API mode the result is null when the server returns no data; callers must
                // handle a missing profile.
                return await APIDataPortalFetchAsync(new Criteria { DB = GetDTB(), Code = pCode });
            }
            else
            {
                return await DataPortal.FetchAsync<HOP>(new Criteria { DB = GetDTB(), Code = pCode });
            }
        }
        #endregion

        #region Delete

        /// <summary>
        /// Factory method. Deletes a <see cref="HOP"/> object, based on given parameters.
        /// </summary>
        /// <param name="pCode">The Code of the HOP to delete.</param>
        public static async System.Threading.Tasks.Task<string> DeleteHOPAsync(string pCode)
		{
            if (AppConfig.UseAPIDataPortal(typeof(HOP)))
            {
                return await APIDataPortalDeleteAsync(new Criteria { DB = GetDTB(), Code = pCode });
            }
            else
            {
                // The local delete returns nothing itself, so the requested code is echoed back to
                // give both branches the same string result.
                await DataPortal.DeleteAsync<HOP>(new Criteria { DB = GetDTB(), Code = pCode });
                return pCode;
            }
        }
        #endregion

        #region Exists
        public static async System.Threading.Tasks.Task<bool> ExistsAsync(string pCode)
        {
            // A null or empty code short-circuits to false without touching the database.
            if (string.IsNullOrEmpty(pCode)) return false;
            Criteria crit = new Criteria { DB = GetDTB(), Code = pCode };
            // Apostrophes in the key are doubled so they fit inside the quoted SQL literal; the
            // key is the trimmed code, matching what insert stores in KEY_FIELDS.
            string sqlstr = @"SELECT COUNT(*) FROM pbs_RFMSC WHERE PBS_DB='" + EntityInfo.GetMasterEntityCode(typeof(HOP)) + "' AND PBS_TB = 'HOP' AND KEY_FIELDS='" + crit.ToString().Replace("'", "''") + "'";
            if (AppConfig.UseAPIDataPortal(typeof(HOP)))
            {
                // The count query is the same in both modes; only the executor differs, and any
                // count above zero means the code is taken.
                return await API.RESTDataPortal.GetScalarIntegerAsync(sqlstr) > 0;
            }
            else
            {
                return await Database.SQLCommander.GetScalarIntegerAsync(sqlstr) > 0;
            }
        }
        #endregion

        #region SaveBO

        /// <summary>
        /// Steps run in order: reject an unchanged object, reject an unsavable one, and for a new
        /// object reject a code that already exists. Then ApplyEdit, persist, and invalidate the
        /// list cache. Because IsDirty and IsValid include CheckItems, an edit made only to a check
        /// item still passes the first two checks.
        /// </summary>
        public async System.Threading.Tasks.Task<IEditable> SaveBOAsync()
        {
            // reject no change or invalid object
            if (!IsDirty) Helper.Exceptions.ExceptionThower.BusinessRuleStop(Helper.ResStrConst.NotDirty(this));
            if (!IsSavable) Helper.Exceptions.ExceptionThower.BusinessRuleStop(Helper.ResStrConst.NotSavable(this));
            // test the rule of the obj
            if (IsNew)
            {
                if (await ExistsAsync(Code)) Helper.Exceptions.ExceptionThower.BusinessRuleStop(Helper.ResStrConst.AlreadyExists(this));
            }
            // apply edit
            ApplyEdit();
            // save
            HOP rtn = this;
            if (AppConfig.UseAPIDataPortal(typeof(HOP)))
            {
                // The API save returns a freshly populated object when the server sends data back;
                // otherwise the same instance is returned.
                rtn = await APIDataPortalPostAsync(this);
            }
            else
            {
                rtn = await SaveAsync();
            }
            // In batch saving mode the cache is left as it is, so the list is not reloaded after
            // each single save.
            if (!Ctx.IsBatchSavingMode) HOPInfoList.InvalidateCache();
            return rtn;
        }
        #endregion

        #region Copy Method

        /// <summary>
        /// Produces an unsaved copy under a new code: first it rejects a code that already exists,
        /// then it clones, resets DTB and Code and marks the copy new so that saving inserts it.
        /// Rules are re-run on the copy. The caller must still call SaveBOAsync to persist it.
        /// </summary>
        public async System.Threading.Tasks.Task<HOP> CopyBOAsync(string pCode)
        {
            if (await ExistsAsync(pCode))
            {
                Helper.Exceptions.ExceptionThower.BusinessRuleStop(string.Format(Helper.Voca.Translate("CreateAlreadyExists", ""), this.GetType().PhoebusCommandDesc()));
            }
            HOP obj = this.Clone();
            obj.DTB = EntityInfo.GetMasterEntityCode(typeof(HOP));
            obj.Code = pCode;
            // MarkNew makes SaveBOAsync run its existence check again and route the copy through
            // the insert path.
            obj.MarkNew();
            obj.BusinessRules.CheckRules();
            obj.ApplyEdit();
            return obj;
        }
        #endregion

        #region API Data Access

        private static async System.Threading.Tasks.Task<HOP> APIDataPortalCreateAsync(Criteria criteria)
        {

            // Starts from a locally created default, used as the result when the server returns no
            // data. When data comes back, that object is replaced by one populated from the
            // response.
            HOP ret = DataPortal.Create<HOP>();
            API.APIBOReader reader = await API.RESTDataPortal.CreateAsync(APICommand, criteria.GetFilter());
            if (reader != null && reader.Data != null) ret = Fetch(reader.Data);
            // Marked new in both cases so a later save inserts rather than updates.
            ret.MarkNew();
            return ret;
		}

		private static async System.Threading.Tasks.Task<HOP> APIDataPortalFetchAsync(Criteria criteria)
        {
            API.APIBOReader reader = await API.RESTDataPortal.FetchAsync<API.APIBOReader>(APICommand, criteria.GetFilter());
            if (reader != null && reader.Data != null)
            {
                HOP obj = Fetch(reader.Data);
                // Marked old so a later save goes through update, not insert.
                obj.MarkOld();
                return obj;
            }
            else return null;
        }

        private static HOP Fetch(Dictionary<string, object> pDic)
        {
            HOP model = DataPortal.Create<HOP>();
            // Populates a default instance from the server's name/value dictionary; properties
            // absent from the dictionary keep their defaults.
            Serializer.JsonSerialization.PopulateObjectData(model, pDic);
            return model;
        }

        private static async System.Threading.Tasks.Task<HOP> APIDataPortalPostAsync(BusinessBase pBO)
        {
            API.APIBOReader reader = await API.RESTDataPortal.SaveAsync(APICommand,pBO);
            if (reader != null && reader.Data != null)
            {
                HOP obj =  Fetch(reader.Data);
                obj.MarkOld();
                // The server message is shown to the user only when a result came back.
                Services.UI.AlertService.Alert(reader.Message);
                return obj;
            }
            else return pBO as HOP;
        }

		private static async System.Threading.Tasks.Task<string> APIDataPortalDeleteAsync(Criteria criteria)
        {
            API.APIDataReader reader = await API.RESTDataPortal.DeleteAsync(APICommand, criteria.GetFilter());
            if (reader != null)
            {
                Services.UI.AlertService.Alert(reader.Message);
                // On any response the delete reports the filter as a parameter string; with no
                // response it returns an empty string.
                return criteria.GetFilter().ToParametersString(false);
            }
            else return string.Empty;
        }

        #endregion

        #region Criteria

        /// <summary>
        /// Carries the database code (DB, from the CRB base) and the profile Code; it is used both
        /// for portal calls and to build the row key.
        /// </summary>
        [Serializable]
        private class Criteria : CORE.CRB<Criteria>
        {
            #region Code Property

            /// <summary>
            /// Code
            /// </summary>
            /// <value>The Code</value>
            public string Code
            {
                get { return ReadProperty(CodeProperty); }
                internal set { LoadProperty(CodeProperty, value); }
            }
            public static readonly PropertyInfo<string> CodeProperty = RegisterProperty<string>(c => c.Code);
            #endregion
            #region Methods
            internal System.Collections.Generic.Dictionary<string, string> GetFilter()
            {
                // Case-insensitive keys so the API filter matches "Code" regardless of casing.
                System.Collections.Generic.Dictionary<string, string> p = new System.Collections.Generic.Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
                p.Add("Code", Code);
                return p;
            }
            public override string ToString()
            {
                // Expects Code to be set; the trimmed value is the KEY_FIELDS key used by fetch,
                // delete and ExistsAsync.
                return Code.TrimEnd();
            }
            #endregion

        }
        #endregion
        #region Data Access - Create

        [RunLocal]
        [Create]
        private void DataPortal_Create(Criteria criteria)
        {
            // Assignments bypass rule checks one by one; the single CheckRules call afterwards
            // then evaluates every rule at once, so Required fields show as broken right after
            // creation.
            using (BypassPropertyChecks)
            {
                DTB = criteria.DB;
                Code = criteria.Code;
                Description = string.Empty;
                Sequence = string.Empty;
                PersonInChargeFormula = string.Empty;
                PurchaserFormula = string.Empty;
                Notes = string.Empty;
                Suspend = string.Empty;
                Duration = string.Empty;
                // Empty text gives the SmartDate an empty value, which the Updated getter reads
                // back as empty Text.
                Updated = string.Empty;
            }
            BusinessRules.CheckRules();
        }
        #endregion

        #region Data Access - Fetch

        /// <summary>
        /// Loads a <see cref="HOP"/> object from the database, based on given criteria.
        /// </summary>
        /// <param name="criteria">The criteria with DB and code.</param>
        private void DataPortal_Fetch(Criteria criteria)
        {
            // DTB must be set before ExecuteFetch, because the fetch command is built from DTB
            // rather than from the criteria.
            DTB = criteria.DB;
            using (var cn = Database.ConnectionFactory.GetDBConnection(true))
            {
                ExecuteFetch(cn, criteria);
            }
        }

        /// <summary>
        ///  fetch from pbs_RFMSC
        /// </summary>
        /// <param name="criteria"> with DB and code</param>
        private void ExecuteFetch(System.Data.IDbConnection cn, Criteria criteria)
        {
            // Selects the row by PBS_DB, the "HOP" tag and the trimmed code.
            using (var cm = cn.Get_RFMSCFetchCommand(DTB, PBS_TB, criteria.ToString()))
            {
                using (var dr = new Csla.Data.SafeDataReader(cm.ExecuteReader()))
                {
                    FetchObject(dr);
                }
            }
        }
        /// <summary>
        ///  fetch from pbs_RFMSC
        /// </summary>
        /// <param name="dr"></param>
        private void FetchObject(Csla.Data.SafeDataReader dr)
        {
            // Value properties
            if (dr.Read())
            {
                // When no row is found, nothing is loaded and the object keeps its default values,
                // including an unset Code.
                using (BypassPropertyChecks)
                {


                    // Code comes from KEY_FIELDS, not from the XML, even though insert writes it
                    // in both places.
                    LoadProperty(CodeProperty, dr.GetString("KEY_FIELDS").TrimEnd());
                    string val = dr.GetString("PSM_DATA").TrimEnd();
                    if (!string.IsNullOrEmpty(val))
                    {
                        try
                        {
                            // XML element names come from GuessFieldName on each property name,
                            // the same call AddInsertParameters uses, so reading and writing
                            // agree. Any failure while decompressing or parsing is caught and the
                            // fields keep whatever was loaded up to that point.
                            System.Xml.Linq.XElement xml = System.Xml.Linq.XElement.Parse(Services.Compressor.Decompress(val));
                            Description = xml.GetString(nameof(Description).GuessFieldName()).TrimEnd();
                            Sequence = xml.GetString(nameof(Sequence).GuessFieldName()).TrimEnd();
                            PersonInChargeFormula = xml.GetString(nameof(PersonInChargeFormula).GuessFieldName()).TrimEnd();
                            PurchaserFormula = xml.GetString(nameof(PurchaserFormula).GuessFieldName()).TrimEnd();
                            Notes = xml.GetString(nameof(Notes).GuessFieldName()).TrimEnd();
                            Suspend = xml.GetString(nameof(Suspend).GuessFieldName()).TrimEnd();
                            Duration = xml.GetString(nameof(Duration).GuessFieldName()).TrimEnd();
                            // Each "ci" element becomes a CheckItem marked old; reading CheckItems
                            // creates the list first if it does not exist yet.
                            foreach (var e in xml.Elements("ci")) { var ci = CheckItem.GetCheckItem(e); ci.MarkAsOld(); CheckItems.Add(ci); }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }
        #endregion

        #region Data Access - Insert

        /// <summary>
        /// Insert a <see cref="HOP"/> object in database.
        /// </summary>
        protected override void DataPortal_Insert()
        {
            using (var cn = Database.ConnectionFactory.GetDBConnection(true))
            {
                ExecuteInsert(cn);
            }
        }

        private void ExecuteInsert(System.Data.IDbConnection cn)
        {
            using (var cm = cn.Get_pbs_RFMSC_InsertUpdateCommand())
            {
                // Insert and update share this path, so every save rewrites the whole record:
                // scalar fields plus all check items.
                AddInsertParameters(cm);
                cm.ExecuteNonQuery();
            }
        }
        private void AddInsertParameters(System.Data.IDbCommand cm)
        {
            // Builds the payload under a root "d" element; FetchObject reads it back by the same
            // field names.
            System.Xml.Linq.XElement xml = new System.Xml.Linq.XElement("d");
            xml.AddWithValue(nameof(Code).GuessFieldName(), ReadProperty(CodeProperty).TrimEnd());
            xml.AddWithValue(nameof(Description).GuessFieldName(), ReadProperty(DescriptionProperty).TrimEnd());
            xml.AddWithValue(nameof(Sequence).GuessFieldName(), ReadProperty(SequenceProperty).TrimEnd());
            xml.AddWithValue(nameof(PersonInChargeFormula).GuessFieldName(), ReadProperty(PersonInChargeFormulaProperty).TrimEnd());
            xml.AddWithValue(nameof(PurchaserFormula).GuessFieldName(), ReadProperty(PurchaserFormulaProperty).TrimEnd());
            xml.AddWithValue(nameof(Notes).GuessFieldName(), ReadProperty(NotesProperty).TrimEnd());
            xml.AddWithValue(nameof(Suspend).GuessFieldName(), ReadProperty(SuspendProperty).TrimEnd());
            xml.AddWithValue(nameof(Duration).GuessFieldName(), ReadProperty(DurationProperty).SafeTextValue());
            // Each check item becomes a "ci" element with six attributes named after its
            // properties; LineNo is written in its zero-padded text form and GetCheckItem reads it
            // back by the same name.
            foreach (var ci in CheckItems) xml.Add(new System.Xml.Linq.XElement("ci", new System.Xml.Linq.XAttribute(nameof(ci.LineNo), ci.LineNo), new System.Xml.Linq.XAttribute(nameof(ci.Sorting), ci.Sorting), new System.Xml.Linq.XAttribute(nameof(ci.Group), ci.Group), new System.Xml.Linq.XAttribute(nameof(ci.Description), ci.Description), new System.Xml.Linq.XAttribute(nameof(ci.PersonInCharge), ci.PersonInCharge), new System.Xml.Linq.XAttribute(nameof(ci.Contractor), ci.Contractor)));
            cm.Parameters.AddWithValue("@PBS_DB", DTB);
            cm.Parameters.AddWithValue("@PBS_TB", PBS_TB);
            // KEY_FIELDS is the trimmed Code from ToString, which is the value ExistsAsync and
            // Criteria.ToString look for.
            cm.Parameters.AddWithValue("@KEY_FIELDS", ToString());
            cm.Parameters.AddWithValue("@LOOKUP", string.Empty);
            // The UPDATED column always receives today's date, converted by ToSunDate, regardless
            // of the Updated property.
            cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
            // PSM_DATA is the XML text after compression; FetchObject reverses this by
            // decompressing before parsing.
            cm.Parameters.AddWithValue("@PSM_DATA", Services.Compressor.Compress(xml.ToString()));
        }
        #endregion

        #region Data Access - Update

        protected override void DataPortal_Update()
        {
            // Update reuses the insert routine, so an update writes through the same command and
            // parameters as an insert.
            DataPortal_Insert();
        }

        #endregion

        #region Data Access - Delete

        /// <summary>
        ///  Self-delete from pbs_RFMSC
        /// </summary>
        private void DataPortal_Delete(Criteria criteria)
        {
            using (var cn = Database.ConnectionFactory.GetDBConnection(true))
            {
                // Uses criteria.DB rather than DTB because delete runs from criteria alone,
                // without a fetched object.
                using (var cm = cn.Get_RFMSC_DeleteCommand(criteria.DB, PBS_TB,criteria.ToString()))
                {
                    cm.ExecuteNonQuery();
                }
            }
        }
        #endregion

        #endregion

        #endregion

        #region Child Data
        #region CheckItems Property
        /// <summary>
        /// List of CheckItems
        /// </summary>
        /// <value>The CheckItems List.</value>
        [CORE.Annotation.TableRangeInfo("Details")]
        public ExtendedBindingList<CheckItem> CheckItems
		{
			get 
			{
				// Creates the list on first access, so CheckItems is never null for callers,
				// FetchObject or AddInsertParameters.
				if (!FieldManager.FieldExists(CheckItemsProperty)) CheckItems = new ExtendedBindingList<CheckItem>();
				return GetProperty(CheckItemsProperty); 
			}
			// LoadProperty sets the value without rule checks or dirty tracking, so
			// PropertyChanged is raised by hand to notify bound views.
			private set { LoadProperty<ExtendedBindingList<CheckItem>>(CheckItemsProperty, value); OnPropertyChanged(CheckItemsProperty); }
		}
		public static readonly PropertyInfo<ExtendedBindingList<CheckItem>> CheckItemsProperty = RegisterProperty<ExtendedBindingList<CheckItem>>(c => c.CheckItems, RelationshipTypes.LazyLoad);
		#endregion

        [Browsable(false)]
        public override bool IsValid
        {
            // The child list is included so an invalid check item blocks saving even when the
            // root's own fields are valid.
            get { return base.IsValid && CheckItems.IsValid(); }
        }

        [Browsable(false)]
        public override bool IsDirty
        {
            // The child list is included so an edit made only to check items still counts as a
            // change for SaveBOAsync.
            get { return base.IsDirty || CheckItems.IsDirty(); }
        }

		#region CheckItem Class

		/// <summary>
		/// List of CheckItems (Editable child object).
		/// </summary>
		/// <remarks>
		/// This class is child of <see cref="HOP"/> editable root object.<br/>
		/// The items of the collection are <see cref="CheckItem"/> objects.
		/// </remarks>
		[Serializable]
		[PhoebusCommandAttribute(Hide = true, Desc = "HandOver Preset Item Rule")]
		public class CheckItem : BusinessBase<CheckItem>
		{
			#region Business Methods
			#region Create

			/// <summary>
			/// Runs when GetCheckItem calls DataPortal.Create&lt;CheckItem&gt;(); no defaults are
			/// set beyond the registered property defaults.
			/// </summary>
			[RunLocal]
			[Create]
			private void Create()
			{
                // Do nothing here
            }
            #endregion
            #region LineNo Property

            /// <summary>
            /// LineNo
            /// </summary>
            /// <value>The LineNo</value>
            public string LineNo
			{
				// Stored as an int and shown zero-padded to three digits: 7 becomes "007", 42
				// becomes "042", and 1234 stays "1234". The setter converts text back to an int.
				get { return string.Format("{0:000}", GetProperty(LineNoProperty)); }
				set { SetProperty(LineNoProperty, value.ToInteger()); }
			}
			public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
            #endregion
            #region Sorting Property

            /// <summary>
            /// Sorting
            /// </summary>
            /// <value>The Sorting</value>
            public string Sorting
			{
				get { return GetProperty(SortingProperty); }
				set { SetProperty(SortingProperty, value); }
			}
			public static readonly PropertyInfo<string> SortingProperty = RegisterProperty<string>(c => c.Sorting, "");
            #endregion
            #region Group Property

            /// <summary>
            /// Group
            /// </summary>
            /// <value>The Group</value>
            public string Group
			{
				get { return GetProperty(GroupProperty); }
				set { SetProperty(GroupProperty, value); }
			}
			public static readonly PropertyInfo<string> GroupProperty = RegisterProperty<string>(c => c.Group, "");
            #endregion
            #region Description Property

            /// <summary>
            /// Description
            /// </summary>
            /// <value>The Description</value>
            public string Description
			{
				get { return GetProperty(DescriptionProperty); }
				set { SetProperty(DescriptionProperty, value); }
			}
			public static readonly PropertyInfo<string> DescriptionProperty = RegisterProperty<string>(c => c.Description, "");
            #endregion
            #region PersonInCharge Property

            /// <summary>
            /// PersonInCharge
            /// </summary>
            /// <value>The PersonInCharge</value>
            [CORE.Annotation.CellInfo("JALRATO.BO.HR.EMP", Tips = "Employee, responsible to check with customer")]
            public string PersonInCharge
			{
				get { return GetProperty(PersonInChargeProperty); }
				set { SetProperty(PersonInChargeProperty, value); }
			}
			public static readonly PropertyInfo<string> PersonInChargeProperty = RegisterProperty<string>(c => c.PersonInCharge, "");
            #endregion
            #region Contractor Property

            /// <summary>
            /// Contractor
            /// </summary>
            /// <value>The Contractor</value>
            [CORE.Annotation.CellInfo("JALRATO.BO.RE.CTR", Tips = "Contractor, who is responsible for building the checking item")]
            public string Contractor
			{
				get { return GetProperty(ContractorProperty); }
				set { SetProperty(ContractorProperty, value); }
			}
            #endregion



            public static readonly PropertyInfo<string> ContractorProperty = RegisterProperty<string>(c => c.Contractor, "");
			public override string ToString()
			{
				// The padded line number is the item's display text.
				return LineNo;
			}
            internal void MarkAsOld()
            {
                // Exposes the protected MarkOld so HOP's fetch can flag loaded items as existing
                // rather than new.
                MarkOld();
            }

            #endregion

            #region Parse XML
            internal static CheckItem GetCheckItem(System.Xml.Linq.XElement ele)
            {
                if (ele == null) return null;
                CheckItem item = Csla.DataPortal.Create<CheckItem>();
                // The remaining properties are filled from the element by ApplyPresetFormXml, then
                // LineNo is set explicitly from its own attribute.
                item.ApplyPresetFormXml(ele, true);
                item.LineNo = ele.GetStringAttribute(nameof(LineNo));
                return item;
            }
            #endregion
        }
		#endregion

		#endregion

        #region Scripting
        Dictionary<string, UITasks> ISupportScripts.GetScriptDictionary()
        {
            // Exposes a single script named "Reset", looked up case-insensitively, whose task is
            // built by Reset_Imp.
            return new Dictionary<string, UITasks>(StringComparer.OrdinalIgnoreCase) { { nameof(Reset), Reset_Imp() } };
        }


        private Task Reset()
        {
            int i = 1;
            // Items are ordered by Sorting, then LineNo, and renumbered from 1. Because LineNo
            // text is zero-padded, ordering it as a string matches numeric order up to 999. For
            // example, A/005, A/002 and B/001 become A/001, A/002 and B/003, with A/005 taking the
            // second slot.
            foreach (var ci in CheckItems.OrderBy(itm => itm.Sorting).ThenBy(itm => itm.LineNo))
            {
                ci.LineNo = i.ToString();
                i++;
            }
            return Task.CompletedTask;
        }
        private UITasks Reset_Imp()
        {
            UITasks useCase = new UITasks(this);
            // Registers a call to the Reset method by name, so renaming Reset also requires
            // updating this nameof reference.
            useCase.AddCallMethod(20, nameof(Reset));
            useCase.ButtonLocation = ScriptButtonLocation.UnderPropertyGrid;
            return useCase;
        }
        #endregion
    }
}
