/*
 * Defines the CRM notification business object: one row of a notification table, keyed by an
 * integer line number, with its type, title, text, target group or user, click action and dates.
 * Static factory and delete methods pick one of two routes per call: when
 * AppConfig.UseAPIDataPortal says so, the object goes through RESTDataPortal under APICommand;
 * otherwise it goes through the CSLA DataPortal to the DataPortal_* methods, which run SQL and
 * stored procedures directly. Those methods build table and procedure names by appending the DTB
 * code from Criteria or the object, so DTB must be set before any fetch, insert or update. After
 * each save, SaveBOAsync clears the NOTIInfoList cache unless batch saving is on.
 */
namespace JALRATO.BO.CRM
{

    using System.Threading.Tasks;
    using static JALRATO.Ctx;
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Collections.Generic;
    using JALRATO.Interfaces;
    using Csla;
    using Csla.Data;
    using Csla.Rules;
    using Csla.Rules.CommonRules;
    using JALRATO.CORE;
    using JALRATO.CORE.Annotation;
    using JALRATO.SmartData;
    using JALRATO.BO.Rules;
    using JALRATO.Database;
    using JALRATO.API;
    using JALRATO.Helper;
    using JALRATO.Helper.Exceptions;
    using JALRATO.Helper.Extension;
    using JALRATO.Services.UI;

    [DB(TableName = "pbs_CRM_NOTIFICATION_XXX")]
    [PhoebusCommand(Desc = "Notification (CRM)")]
	[Serializable()]
	public class NOTI : EBO<NOTI>, IEditable
	{
		/// <summary>
		/// Command name sent with every REST create, fetch, save and delete call for this type.
		/// </summary>
		public const string APICommand = "pbs_bo_crm_noti";

		protected override void OnPropertyChanged(string propertyName)
		{
		    // Skipping during deserialization keeps calculation rules from firing while fields are
		    // being restored.
		    if (_isDeserializing) return;
			if (string.IsNullOrEmpty(propertyName)) return;
			// Calculation rules run before the base raises the change notification, so listeners
			// see dependent values already recomputed.
			CalculationRules.Calculator(this, propertyName);
			base.OnPropertyChanged(propertyName);
		}

		#region "Field List"

		/// <summary>
		/// Holds the entity code that is appended to table and stored-procedure names; it is
		/// private and set only through LoadProperty, so it never marks the object dirty.
		/// </summary>
		public static readonly PropertyInfo<string> DTBProperty = RegisterProperty<string>(c => c.DTB, string.Empty);
		string DTB {
			get { return ReadProperty(DTBProperty); }
			set { LoadProperty(DTBProperty, value); }
		}
		public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
		/// <summary>
		/// Marked as key and identity; the value is an int in storage and is exposed as a string,
		/// for example "42" is stored as 42.
		/// </summary>
		[DataObjectField(true, true)]
		public string LineNo {
		    get { return GetPropertyConvert<int, string>(LineNoProperty); }
		    // Private so only loading code can set it; insert sets it from the database-generated
		    // id.
		    private set { LoadProperty(LineNoProperty, value.ToInteger()); }
 		}
		public static readonly PropertyInfo<string> NotificationTypeProperty = RegisterProperty<string>(c => c.NotificationType);
		public string NotificationType
		{
			get { return GetProperty(NotificationTypeProperty); }
			set { SetProperty(NotificationTypeProperty, value); }
		}
		public static readonly PropertyInfo<string> TitleProperty = RegisterProperty<string>(c => c.Title);
		[CellInfo(ControlType = CtrlType.MemoEdit)]
		public string Title
		{
			get { return GetProperty(TitleProperty); }
			set { SetProperty(TitleProperty, value); }
		}
		public static readonly PropertyInfo<string> NoticeProperty = RegisterProperty<string>(c => c.Notice);
		[CellInfo(ControlType = CtrlType.MemoEdit)]
		public string Notice
		{
			get { return GetProperty(NoticeProperty); }
			set { SetProperty(NoticeProperty, value); }
		}
		public static readonly PropertyInfo<string> TargetGroupProperty = RegisterProperty<string>(c => c.TargetGroup);
		public string TargetGroup
		{
			get { return GetProperty(TargetGroupProperty); }
			set { SetProperty(TargetGroupProperty, value); }
		}
		public static readonly PropertyInfo<string> TargetUserNameProperty = RegisterProperty<string>(c => c.TargetUserName);
		public string TargetUserName
		{
			get { return GetProperty(TargetUserNameProperty); }
			set { SetProperty(TargetUserNameProperty, value); }
		}
		public static readonly PropertyInfo<string> ClickActionProperty = RegisterProperty<string>(c => c.ClickAction);
		[CellInfo(Tips = "When mobile user read the notification and click to an action. Which function will be used for continuing the user action")]
		public string ClickAction
		{
			get { return GetProperty(ClickActionProperty); }
			set { SetProperty(ClickActionProperty, value); }
		}
		public static readonly PropertyInfo<SmartDate> NoticeDateProperty = RegisterProperty<SmartDate>(c => c.NoticeDate);
		[CellInfo("Calendar", default(CellDataType), "", default(CtrlType), Tips = "The date which this notice is created")]
		public string NoticeDate
		{
			// Dates are held as SmartDate and exposed as text; an empty string gives an empty
			// SmartDate.
			get { return GetProperty(NoticeDateProperty).Text; }
			set { SetPropertyConvert<SmartDate, string>(NoticeDateProperty, value); }
		}
		public static readonly PropertyInfo<SmartDate> PublishDateProperty = RegisterProperty<SmartDate>(c => c.PublishDate);
		[CellInfo("Calendar", default(CellDataType), "", default(CtrlType), Tips = "The date which this notice is published")]
		public string PublishDate
		{
			get { return GetProperty(PublishDateProperty).Text; }
			set { SetPropertyConvert<SmartDate, string>(PublishDateProperty, value); }
		}
		public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);
		public string UpdatedBy
		{
			get { return GetProperty(UpdatedByProperty); }
			private set { LoadProperty(UpdatedByProperty, value); }
		}
		/// <summary>
		/// Defaults to an empty SmartDate so Updated reads as empty text on a new object.
		/// </summary>
		public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, string.Empty, new SmartDate());
		public string Updated
		{
			get { return GetProperty(UpdatedProperty).Text; }
			private set { LoadPropertyConvert<SmartDate, string>(UpdatedProperty, value); }
		}

		#endregion

		#region "Overriding"

		public override string ToString()
		{
			// The line number doubles as the display text of the object.
			return LineNo.TrimEnd();
		}
		#endregion


		#region "Business Rules"


		#region AddSharedCommonRules

		void AddSharedCommonRules()
		{
		}
		#endregion

		protected override void AddBusinessRules()
		{
			base.AddBusinessRules();


            // Required and regex rules come from field metadata in _fieldList rather than from
            // attributes on the properties.
            foreach (Field field in _fieldList.Values)
            {
                if (field.Required) BusinessRules.AddRule(new Required(FieldManager.GetRegisteredProperty(field.PropertyName)));
                if (!string.IsNullOrEmpty(field.RegexPattern)) BusinessRules.AddRule(new RegExMatch(FieldManager.GetRegisteredProperty(field.PropertyName), field.RegexPattern));
            }
            AddSharedCommonRules();
		}

		#endregion

        static string GetDTB() { return EntityInfo.GetMasterEntityCode(typeof(NOTI)); }

		#region Initial

		[RunLocal]
		[Create]
		void Create()
		{
            _ = GetDTB();
        }

		#region Static Title

		/// <summary>
		/// In API mode the server is expected to check for duplicates; in direct mode an existing
		/// line number stops the create with a business-rule exception.
		/// </summary>
		public static async Task<NOTI> NewNOTIAsync(string pLineNo)
		{
		    if (AppConfig.UseAPIDataPortal(typeof(NOTI)))
		    {
		        return await APIDataPortalCreateAsync(new Criteria(pLineNo));
		    }
			if (await ExistsAsync(pLineNo)) ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(typeof(NOTI).ToString(), pLineNo));
			return await DataPortal.CreateAsync<NOTI>(new Criteria(pLineNo));
		}

		public static async Task<NOTI> GetNOTIAsync(string pLineNo)
		{
		    if (AppConfig.UseAPIDataPortal(typeof(NOTI))) return await APIDataPortalFetchAsync(new Criteria(pLineNo));
			return await DataPortal.FetchAsync<NOTI>(new Criteria(pLineNo));
		}

		#endregion

		#endregion

		#region Save / delete 

		/// <summary>
		/// Returns pLineNo in direct mode, but in API mode returns the filter string from the
		/// server path, or empty if no reply came.
		/// </summary>
		public static async Task<string> DeleteNOTIAsync(string pLineNo)
		{
            if (AppConfig.UseAPIDataPortal(typeof(NOTI)))
            {
                return await APIDataPortalDeleteAsync(new Criteria(pLineNo));
            }
            await DataPortal.DeleteAsync<NOTI>(new Criteria(pLineNo));
			return pLineNo;
		}

		public static async Task<bool> ExistsAsync(string pLineNo)
		{
			// An empty or null key is reported as not existing without querying.
			if (string.IsNullOrEmpty(pLineNo)) return false;
			// Single quotes are doubled so the key stays inside the literal; for example O'B
			// becomes 'O''B'.
			string sql = "SELECT COUNT(*) FROM pbs_CRM_NOTIFICATION_" + GetDTB() + " WHERE LINE_NO = '" + pLineNo.Replace("'", "''") + "'";
            // The same SQL text goes to the REST scalar endpoint in API mode and to SQLCommander
            // otherwise; any count above zero means the row exists.
            if (AppConfig.UseAPIDataPortal(typeof(NOTI))) return (await RESTDataPortal.GetScalarIntegerAsync(sql)) > 0;
			return (await SQLCommander.GetScalarIntegerAsync(sql)) > 0;
		}

		/// <summary>
		/// Callers must keep the returned object, since the saved instance can differ from this
		/// one.
		/// </summary>
		public async Task<IEditable> SaveBOAsync()
		{
			if (!IsDirty) ExceptionThower.BusinessRuleStop(ResStrConst.NotDirty(this));
			if (!IsSavable) ExceptionThower.BusinessRuleStop(ResStrConst.NotSavable(this));
			// ApplyEdit commits any open edit level before saving; it runs only after the dirty
			// and savable checks pass.
			ApplyEdit();
			NOTI newNOTIInstance = this;
            if (AppConfig.UseAPIDataPortal(typeof(NOTI))) newNOTIInstance = await APIDataPortalPostAsync(this);
			else { newNOTIInstance = await SaveAsync(); }
			// Cache invalidation is deferred in batch saving mode so a batch does not clear the
			// list once per object.
			if (!JALRATO.Ctx.IsBatchSavingMode) NOTIInfoList.InvalidateCache();
			return newNOTIInstance;
		}

		/// <summary>
		/// The clone gets a fresh DTB and the given line number, and is marked new so the next save
		/// inserts rather than updates.
		/// </summary>
		public Task<NOTI> CopyBOAsync(string pLineNo)
		{
			var cloned = Clone();
			cloned.DTB = EntityInfo.GetMasterEntityCode(typeof(NOTI));
			cloned.LineNo = pLineNo;
			cloned.MarkNew();
			// Rules are rechecked because the key and DTB changed after cloning.
			cloned.BusinessRules.CheckRules();
			cloned.ApplyEdit();
			return Task.FromResult(cloned);
		}
		#endregion

		#region API support

		static async Task<NOTI> APIDataPortalCreateAsync(Criteria criteria)
        {
            // A local blank object is created first so a usable new object is still returned when
            // the server sends no data.
            NOTI ret = DataPortal.Create<NOTI>();
            APIBOReader reader = await RESTDataPortal.CreateAsync(APICommand, criteria.GetFilter());
			if (reader != null && reader.Data != null)
            {
                ret = Fetch(reader.Data);
            }
            // Marked new whether or not server data was applied, so saving it inserts.
            ret.MarkNew();
            return ret;
        }

        static async Task<NOTI> APIDataPortalFetchAsync(Criteria criteria)
        {
            APIBOReader reader = await RESTDataPortal.FetchAsync<APIBOReader>(APICommand, criteria.GetFilter());
            // Returns null when the server finds nothing; callers must handle a null result.
            if (reader != null && reader.Data != null)
            {
                NOTI ret = Fetch(reader.Data);
                ret.MarkOld();
                return ret;
            }
            return null;
        }

        static NOTI Fetch(Dictionary<string, object> pDic)
		{
		    NOTI ret = DataPortal.Create<NOTI>();
		    // Copies the server dictionary onto a fresh object by property name.
		    Serializer.JsonSerialization.PopulateObjectData(ret, pDic);
		    return ret;
		}

        static async Task<NOTI> APIDataPortalPostAsync(Csla.Core.BusinessBase pBO)
        {
            APIBOReader reader = await RESTDataPortal.SaveAsync(APICommand, pBO);
            if (reader != null && reader.Data != null)
            {
                NOTI ret = Fetch(reader.Data);
                // Server data represents a stored row, so it is marked old so later saves update.
                ret.MarkOld();
                AlertService.Alert(reader.Message);
                return ret;
            }
            // With no data back, the unchanged input object is returned, still in its prior state.
            return pBO as NOTI;
        }

        static async Task<string> APIDataPortalDeleteAsync(Criteria criteria)
        {
            APIDataReader dataReader = await RESTDataPortal.DeleteAsync(APICommand, criteria.GetFilter());
            if (dataReader != null)
            {
                AlertService.Alert(dataReader.Message);
                return criteria.GetFilter().ToParametersString();
            }
            return string.Empty;
        }

		#endregion


		[RunLocal]
		[Create]
		void DataPortal_Create(Criteria criteria)
		{
			// BypassPropertyChecks loads defaults without authorization checks or rule runs per
			// field.
			using (BypassPropertyChecks)
			{
			    DTB = criteria.DB;
				LineNo = criteria.LineNo.ToString();
				NotificationType = string.Empty;
				Title = string.Empty;
				Notice = string.Empty;
				TargetGroup = string.Empty;
				TargetUserName = string.Empty;
				ClickAction = string.Empty;
				NoticeDate = string.Empty;
				PublishDate = string.Empty;
				UpdatedBy = string.Empty;
				Updated = string.Empty;
			}
			// Rules run once after all defaults are set, so required fields show as broken on a
			// new object.
			BusinessRules.CheckRules();
		}

		private void DataPortal_Fetch(Criteria criteria)
		{
			// DTB is set before ExecuteFetch because the table name is built from it.
			DTB = criteria.DB;
			using (IDbConnection cn = ConnectionFactory.GetDBConnection(true))
			{
				ExecuteFetch(cn, criteria);
			}
		}

		private void ExecuteFetch(IDbConnection cn, Criteria criteria)
		{
			using (IDbCommand cm = cn.CreateSQLCommand())
			{
				// The line number is inserted unquoted, which fits an integer key; Criteria has
				// already converted it to an int and back.
				cm.SetDBCommand(CommandType.Text, "SELECT * FROM pbs_CRM_NOTIFICATION_" + DTB + " WHERE LINE_NO = " + criteria.LineNo);
				using (var dr = new SafeDataReader(cm.ExecuteReader()))
				{
					// Reads at most one row; if none matches, the object keeps its default values.
					if (dr.Read()) FetchObject(dr);
				}
			}
		}

		private void FetchObject(SafeDataReader dr)
		{
			using (BypassPropertyChecks)
			{
				LoadProperty(LineNoProperty, dr.GetInt32("LINE_NO"));
				// Strings are trimmed of trailing spaces, as fixed-width columns may pad them.
				LoadProperty(NotificationTypeProperty, dr.GetString("NOTIFICATION_TYPE").TrimEnd());
				LoadProperty(TitleProperty, dr.GetString("TITLE").TrimEnd());
				LoadProperty(NoticeProperty, dr.GetString("NOTICE").TrimEnd());
				LoadProperty(TargetGroupProperty, dr.GetString("TARGET_GROUP").TrimEnd());
				LoadProperty(TargetUserNameProperty, dr.GetString("TARGET_USER_NAME").TrimEnd());
				LoadProperty(ClickActionProperty, dr.GetString("CLICK_ACTION").TrimEnd());
				// Dates are stored as integers and converted to SmartDate while loading.
				LoadPropertyConvert<SmartDate, int>(NoticeDateProperty, dr.GetInt32("NOTICE_DATE"));
				LoadPropertyConvert<SmartDate, int>(PublishDateProperty, dr.GetInt32("PUBLISH_DATE"));
				LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
				LoadPropertyConvert<SmartDate, int>(UpdatedProperty, dr.GetInt32("UPDATED"));
			}
		}

		#region CRUD

		protected override void DataPortal_Insert()
		{
			using (IDbConnection cn = ConnectionFactory.GetDBConnection(true))
			{
				ExecuteInsert(cn);
			}
		}

		private void ExecuteInsert(IDbConnection cn)
		{
			using (IDbCommand cm = cn.CreateSQLCommand())
			{
				cm.SetDBCommand(CommandType.StoredProcedure, "pbs_NOTI_" + DTB + "_Insert");
				// @LINE_NO is an output parameter so the procedure can return the generated id.
				cm.Parameters.AddWithValue("@LINE_NO", LineNo.ToInteger(), ParameterDirection.Output);

				AddInsertParameters(cm);
				cm.ExecuteNonQuery();
				// Reading the id back lets the object hold the database key after insert, so a
				// later save can update it.
				LineNo = cm.GetReturnIdAsInteger("@LINE_NO").ToString();
			}
		}

		private void AddInsertParameters(IDbCommand cm)
		{
			cm.Parameters.AddWithValue("@NOTIFICATION_TYPE", ReadProperty(NotificationTypeProperty));
			cm.Parameters.AddWithValue("@TITLE", ReadProperty(TitleProperty));
			cm.Parameters.AddWithValue("@NOTICE", ReadProperty(NoticeProperty));
			cm.Parameters.AddWithValue("@TARGET_GROUP", ReadProperty(TargetGroupProperty));
			cm.Parameters.AddWithValue("@TARGET_USER_NAME", ReadProperty(TargetUserNameProperty));
			cm.Parameters.AddWithValue("@CLICK_ACTION", ReadProperty(ClickActionProperty));
			cm.Parameters.AddWithValue("@NOTICE_DATE", ReadPropertyConvert<SmartDate, int>(NoticeDateProperty));
			cm.Parameters.AddWithValue("@PUBLISH_DATE", ReadPropertyConvert<SmartDate, int>(PublishDateProperty));

			// Audit columns come from the current user and today's date, not from the UpdatedBy
			// and Updated properties.
			cm.Parameters.AddWithValue("@UPDATED_BY", UserInfo.CurrentUserCode);
			cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
		}

		protected override void DataPortal_Update()
		{
			using (IDbConnection cn = ConnectionFactory.GetDBConnection(true))
			{
				using (IDbCommand cm = cn.CreateSQLCommand())
				{
					cm.SetDBCommand(CommandType.StoredProcedure, "pbs_NOTI_" + DTB + "_Update");
					// Update sends @LINE_NO as input to pick the row, then reuses the insert
					// parameter list for the other columns.
					cm.Parameters.AddWithValue("@LINE_NO", LineNo.ToInteger());

					AddInsertParameters(cm);
					cm.ExecuteNonQuery();
				}
			}
		}

        [Serializable()]
        class Criteria : CRB<Criteria>
        {
            public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
            public string LineNo
            {
                get { return ReadProperty(LineNoProperty).ToString(); }
                set { LoadProperty(LineNoProperty, value.ToInteger()); }
            }
            /// <summary>
            /// The DB code is taken from the master entity code, and the line number goes through
            /// ToInteger, so "7" and "07" give the same criteria.
            /// </summary>
            internal Criteria(string pLineNo)
            {
                DB = EntityInfo.GetMasterEntityCode(typeof(NOTI));
                LineNo = pLineNo;
            }

            internal Dictionary<string, string> GetFilter()
            {
                // Keys match case-insensitively, so a server reading "lineno" finds the entry.
                Dictionary<string, string> filter = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                {
                    { "LineNo", LineNo.ToString() },
                };
                return filter;
            }

            public override string ToString()
            {
                return LineNo.TrimEnd();
            }
        }

        private void DataPortal_Delete(Criteria criteria)
		{
			using (IDbConnection cn = ConnectionFactory.GetDBConnection(true))
			{
				using (IDbCommand cm = cn.CreateSQLCommand())
				{
					// Deletes by line number in the table for the criteria's DB code; no rows
					// deleted is not reported.
					cm.CommandText = "DELETE FROM pbs_CRM_NOTIFICATION_" + criteria.DB + " WHERE LINE_NO = " + criteria.LineNo;
					cm.ExecuteNonQuery();
				}
			}
		}

		#endregion
	}
}
