/*
 * Defines an editable business object for one visit booking: visitor details, visit constraints,
 * scheduling preferences and a status. It reads and writes a table whose name is a fixed prefix
 * plus the current master entity code kept in DTB. Each factory method picks one of two paths per
 * call: the REST data portal keyed by APICommand when AppConfig enables it for this type, or local
 * SQL text and stored procedures through the CSLA data portal. The nested Criteria carries the
 * entity code and integer line number between the factories and the data access methods. DTB must
 * be set before any SQL runs, because it completes both the table name and the procedure names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Threading.Tasks;
using JALRATO.API;
using JALRATO.CORE;
using JALRATO.CORE.Annotation;
using Csla;
using Csla.Core;
using Csla.Data;
using Csla.Rules;
using Csla.Rules.CommonRules;
using JALRATO.BO.Serializer;

using static JALRATO.Ctx;
using JALRATO.Database;
using JALRATO.BO.Rules;
using JALRATO.Services.UI;

using JALRATO.Helper;
using JALRATO.Helper.Exceptions;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.SmartData;

namespace JALRATO.BO.CRM
{
	/// <summary>
	/// [Visit Booking] Visit Booking (CRM)
	/// </summary>
	[Serializable]
	[DB(TableName = "pbs_CRM_VISIT_BOOKING_XXX")]
	[PhoebusCommand(Desc = "Visit Booking (CRM)")]
	public class VBKG : EBO<VBKG>, IEditable, IDocLink, ISupportDynamicCaption, ILookupProvider
	{
		#region Constants
		/// <summary>
		/// Candidate values for Status. Status has a private setter, so within this class it is
		/// only emptied on create or loaded from a data row or API data.
		/// </summary>
		public const string Pending = "";
		public const string Scheduling = "Scheduling";
		public const string Appointment = "Appointment";
		public const string Cancel = "Cancel";
		public const string Confirmed = "Confirmed";
		public const string Done = "Done"; 
        /// <summary>
        /// Command name sent to RESTDataPortal on every API-path create, fetch, save and delete.
        /// </summary>
        public const string APICommand = "pbs_BO_CRM_VBKG";
		#endregion

		#region Property Fileds

		/// <summary>
		/// Master entity code appended to "pbs_CRM_VISIT_BOOKING_" and substituted for "XXX" in
		/// procedure names. It is set in Create, DataPortal_Create, DataPortal_Fetch,
		/// DataPortal_Delete and CopyBOAsync; insert and update rely on it already holding a value.
		/// </summary>
		public static readonly PropertyInfo<string> DTBProperty = RegisterProperty<string>(c => c.DTB, string.Empty);
		private string DTB
		{
			get { return ReadProperty(DTBProperty); }
			set { LoadProperty(DTBProperty, value); }
		}


		/// <summary>
		/// Stored as an int but exposed as text. The private setter converts through ToInteger, and
		/// an insert overwrites the value with the key the stored procedure returns.
		/// </summary>
		public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
		[DataObjectField(true, true)]
		public string LineNo
		{
			get { return GetPropertyConvert<int, string>(LineNoProperty); }
			private set { LoadProperty(LineNoProperty, value.ToInteger()); }
		}


		/// <summary>
		/// Held as a SmartDate, shown as its text, and written to and read from the database as an
		/// integer.
		/// </summary>
		public static readonly PropertyInfo<SmartDate> RegDateProperty = RegisterProperty<SmartDate>(c => c.RegDate);
		[CellInfo("Calendar", CellDataType.Text, GroupName = "Reference", Tips = "Normally automatic entered by system")]
		[Rule(Required = true)]
		public string RegDate
		{
			get { return GetProperty(RegDateProperty).Text; }
			set { SetPropertyConvert<SmartDate, string>(RegDateProperty, value); }
		}


		public static readonly PropertyInfo<string> ReferenceProperty = RegisterProperty<string>(c => c.Reference);
		[CellInfo(GroupName = "Reference")]
		public string Reference
		{
			get { return GetProperty(ReferenceProperty); }
			set { SetProperty(ReferenceProperty, value); }
		}


		public static readonly PropertyInfo<string> VisitorIdProperty = RegisterProperty<string>(c => c.VisitorId);
		[CellInfo(ControlType = CtrlType.Search, GroupName = "Visitor", Tips = "Select pre-rgistered visitor from the list")]
		public string VisitorId
		{
			get { return GetProperty(VisitorIdProperty); }
			set { SetProperty(VisitorIdProperty, value); }
		}


		public static readonly PropertyInfo<string> NameProperty = RegisterProperty<string>(c => c.Name);
		[CellInfo(GroupName = "Visitor", Tips = "If the visitor is not registered yet, enter his/her name here")]
		[Rule(Required = true)]
		public string Name
		{
			get { return GetProperty(NameProperty); }
			set { SetProperty(NameProperty, value); }
		}


		public static readonly PropertyInfo<string> PidProperty = RegisterProperty<string>(c => c.Pid);
		[CellInfo(GroupName = "Visitor", Tips = "If the visitor is not registered yet, enter his/her personal identification number here")]
		public string Pid
		{
			get { return GetProperty(PidProperty); }
			set { SetProperty(PidProperty, value); }
		}


		/// <summary>
		/// The default is an empty SmartDate built from an empty string. The setter wraps the text
		/// in a new SmartDate and goes through SetProperty, so outside bypass it raises change
		/// handling.
		/// </summary>
		public static readonly PropertyInfo<SmartDate> DobProperty = RegisterProperty<SmartDate>(c => c.Dob, string.Empty, new SmartDate(string.Empty));
		[CellInfo(GroupName = "Visitor", Tips = "If the visitor is not registered yet, enter his/her date of birth here")]
		public string Dob
		{
			get { return GetProperty(DobProperty).Text; }
			set { SetProperty(DobProperty, new SmartDate(value)); }
		}


		public static readonly PropertyInfo<string> AddressProperty = RegisterProperty<string>(c => c.Address);
		[CellInfo(GroupName = "Visitor", Tips = "If the visitor is not registered yet, enter his/her address here")]
		public string Address
		{
			get { return GetProperty(AddressProperty); }
			set { SetProperty(AddressProperty, value); }
		}


		public static readonly PropertyInfo<string> PhoneProperty = RegisterProperty<string>(c => c.Phone);
		[CellInfo(GroupName = "Visitor", Tips = "If the visitor is not registered yet, enter his/her telephone here")]
		public string Phone
		{
			get { return GetProperty(PhoneProperty); }
			set { SetProperty(PhoneProperty, value); }
		}


		public static readonly PropertyInfo<string> EmailProperty = RegisterProperty<string>(c => c.Email);
		[CellInfo(GroupName = "Visitor", Tips = "If the visitor is not registered yet, enter his/her email here")]
		public string Email
		{
			get { return GetProperty(EmailProperty); }
			set { SetProperty(EmailProperty, value); }
		}


		/// <summary>
		/// Int value exposed as text; only loading code can set it, and insert and update pass the
		/// raw int.
		/// </summary>
		public static readonly PropertyInfo<int> AppointmentNoProperty = RegisterProperty<int>(c => c.AppointmentNo);
		[CellInfo(GroupName = "Visit", Tips = "Assigned by system when an appointment has been created and bind to this booking")]
		public string AppointmentNo
		{
			get { return GetPropertyConvert<int, string>(AppointmentNoProperty); }
			private set { LoadProperty(AppointmentNoProperty, value.ToInteger()); }
		}


		public static readonly PropertyInfo<string> VisitTypeProperty = RegisterProperty<string>(c => c.VisitType);
		[CellInfo("pbs.BO.CRM.VisitType", CellDataType.Text, GroupName = "Visit", Tips = "Enter the type of the visit. Visit type define the estimating duration of the visit and the constrain for resources and locations")]
		[Rule(Required = true)]
		public string VisitType
		{
			get { return GetProperty(VisitTypeProperty); }
			set { SetProperty(VisitTypeProperty, value); }
		}


		/// <summary>
		/// Held as a SmartDuration and converted to an int for the stored procedures; FetchObject
		/// sets it from the integer column text.
		/// </summary>
		public static readonly PropertyInfo<SmartDuration> EstVisitTimeProperty = RegisterProperty<SmartDuration>(c => c.EstVisitTime);
		[CellInfo(GroupName = "Visit", Tips = "The duration of the visit")]
		[Rule(Required = true)]
		public string EstVisitTime
		{
			get { return GetPropertyConvert<SmartDuration, string>(EstVisitTimeProperty); }
			set { SetPropertyConvert<SmartDuration, string>(EstVisitTimeProperty, value); }
		}


		public static readonly PropertyInfo<string> DescriptionProperty = RegisterProperty<string>(c => c.Description);
		[CellInfo(GroupName = "Visit", Tips = "Enter the description for the visit")]
		public string Description
		{
			get { return GetProperty(DescriptionProperty); }
			set { SetProperty(DescriptionProperty, value); }
		}


		public static readonly PropertyInfo<string> DaysOfWeekProperty = RegisterProperty<string>(c => c.DaysOfWeek);
		[CellInfo("DaysOfWeek", CellDataType.Text, GroupName = "Visit", Tips = "Enter the day of week constrains for the visit: Mon/Tue/Wed/Thu/Fri/Sat/Sun")]
		public string DaysOfWeek
		{
			get { return GetProperty(DaysOfWeekProperty); }
			set { SetProperty(DaysOfWeekProperty, value); }
		}


		public static readonly PropertyInfo<string> DayPeriodsProperty = RegisterProperty<string>(c => c.DayPeriods);
		[CellInfo("DayPeriods", CellDataType.Text, GroupName = "Visit", Tips = "Enter the day of week constrains for the visit: morning/afternoon/evening")]
		public string DayPeriods
		{
			get { return GetProperty(DayPeriodsProperty); }
			set { SetProperty(DayPeriodsProperty, value); }
		}


		/// <summary>
		/// Unlike RegDate, this date is stored in a string column: it is fetched as trimmed text
		/// and saved after conversion to string.
		/// </summary>
		public static readonly PropertyInfo<SmartDate> PreferredDateProperty = RegisterProperty<SmartDate>(c => c.PreferredDate);
		[CellInfo("Calendar", CellDataType.Text, GroupName = "Visit", Tips = "Enter the preferred day the visitor want to visit")]
		public string PreferredDate
		{
			get { return GetProperty(PreferredDateProperty).Text; }
			set { SetPropertyConvert<SmartDate, string>(PreferredDateProperty, value); }
		}


		public static readonly PropertyInfo<string> PreferedTimeProperty = RegisterProperty<string>(c => c.PreferedTime);
		[CellInfo(GroupName = "Visit", Tips = "Enter the preferred time the visitor want to visit")]
		public string PreferedTime
		{
			get { return GetProperty(PreferedTimeProperty); }
			set { SetProperty(PreferedTimeProperty, value); }
		}


		public static readonly PropertyInfo<string> ResourceIdProperty = RegisterProperty<string>(c => c.ResourceId);
		[CellInfo("pbs.BO.CRM.Resource", CellDataType.Text, GroupName = "Visit", Tips = "Enter the resource id for the visit, if applicatble. If let empty, one resource will be assigned to the visit by program")]
		public string ResourceId
		{
			get { return GetProperty(ResourceIdProperty); }
			set { SetProperty(ResourceIdProperty, value); }
		}


		public static readonly PropertyInfo<string> LocationIdProperty = RegisterProperty<string>(c => c.LocationId);
		[CellInfo("pbs.BO.CRM.Location", CellDataType.Text, GroupName = "Visit", Tips = "Select, for example the office, which visitor want to place an appointment. In case the company have many branch")]
		public string LocationId
		{
			get { return GetProperty(LocationIdProperty); }
			set { SetProperty(LocationIdProperty, value); }
		}


		public static readonly PropertyInfo<string> SubmitViaProperty = RegisterProperty<string>(c => c.SubmitVia);
		[CellInfo(Tips = "Submit via mobile/web/operator")]
		public string SubmitVia
		{
			get { return GetProperty(SubmitViaProperty); }
			set { SetProperty(SubmitViaProperty, value); }
		}


		/// <summary>
		/// Private setter: callers outside the class can read Status but cannot assign it.
		/// </summary>
		public static readonly PropertyInfo<string> StatusProperty = RegisterProperty<string>(c => c.Status);
		[CellInfo(Tips = "Normally set by program.")]
		public string Status
		{
			get { return GetProperty(StatusProperty); }
			private set { LoadProperty(StatusProperty, value); }
		}


		/// <summary>
		/// The default is a new SmartDate. Insert and update never send this value; they send
		/// today's date and the current user code instead.
		/// </summary>
		public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, string.Empty, new SmartDate());
		[CellInfo(Hidden = true)]
		public string Updated
		{
			get { return GetProperty(UpdatedProperty).Text; }
			private set { LoadPropertyConvert<SmartDate, string>( UpdatedProperty, value); }
		}

		public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);
		public string UpdatedBy
		{
			get { return GetProperty(UpdatedByProperty); }
			private set { LoadProperty(UpdatedByProperty, value); }
		}


		#endregion

		#region Factory Methods

	/// <summary>
	/// Parameterless create, run on the caller's side. It sets only DTB, so every other field keeps
	/// its registered default. Fetch uses it to get a fresh instance before filling it from API
	/// data.
	/// </summary>
	[RunLocal]
	[Create]
	private void Create() 
	{
		DTB = GetDTB();
	}

	/// <summary>
	/// On the local path, an existing line number stops creation with a business-rule error before
	/// DataPortal_Create runs. On the API path no existence check is made here.
	/// </summary>
	public static async Task<VBKG> NewVBKGAsync(string pLineNo)
	{
		if (AppConfig.UseAPIDataPortal(typeof(VBKG)))
		{
			return await APIDataPortalCreateAsync(new Criteria(pLineNo));
		}
		else
		{
			if (await ExistsAsync(pLineNo))
				ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(typeof(VBKG).ToString(), pLineNo));
			return await DataPortal.CreateAsync<VBKG>(new Criteria(pLineNo));
		}
	}


	/// <summary>
	/// On the API path the result is null when the server returns no data. On the local path a
	/// missing row still yields an object, carrying only what DataPortal_Fetch set.
	/// </summary>
	public static async Task<VBKG> GetVBKGAsync(string pLineNo)
	{
		if (AppConfig.UseAPIDataPortal(typeof(VBKG)))
		{
			return await APIDataPortalFetchAsync(new Criteria(pLineNo));
		}
		else
		{
			return await DataPortal.FetchAsync<VBKG>(new Criteria(pLineNo));
		}
	}


	/// <summary>
	/// The local path echoes the given line number. The API path returns the filter as a parameter
	/// string, or an empty string when the call returns nothing.
	/// </summary>
	public static async Task<string> DeleteVBKGAsync(string pLineNo)
	{
		if (AppConfig.UseAPIDataPortal(typeof(VBKG)))
		{ 
			return await APIDataPortalDeleteAsync(new Criteria(pLineNo));
		}
		else
		{
			await DataPortal.DeleteAsync<VBKG>(new Criteria(pLineNo));
			return pLineNo;
		}
	}


	private static string GetDTB()
	{
		return Ctx.EntityInfo.GetMasterEntityCode(typeof(VBKG));
	}


	/// <summary>
	/// Null or empty input returns false with no query. Otherwise it counts rows matching the line
	/// number after integer conversion, so "007" is matched as 7. Both portals receive the same SQL
	/// text, and any count above zero means the booking exists.
	/// </summary>
	public static async Task<bool> ExistsAsync(string pLineNo)
	{
		if (string.IsNullOrEmpty(pLineNo))
			return false;
		string strSQL = "SELECT COUNT(*) FROM " + "pbs_CRM_VISIT_BOOKING_" + GetDTB() +
			" WHERE  LINE_NO = '" + pLineNo.ToInteger() + "'";
		if (AppConfig.UseAPIDataPortal(typeof(VBKG)))
		{
			return await RESTDataPortal.GetScalarIntegerAsync(strSQL) > 0; 
		}
		else
		{
			return await SQLCommander.GetScalarIntegerAsync(strSQL) > 0;
		}
	}


	#endregion
	
	#region Save and Copy
	/// <summary>
	/// Refuses to save a clean or unsavable object. ApplyEdit commits any open edit level first.
	/// The object returned can be a different instance, so callers must continue with the returned
	/// value. The list cache is invalidated after every save except in batch saving mode.
	/// </summary>
	public async Task<IEditable> SaveBOAsync()
	{
		if (!IsDirty)
			ExceptionThower.BusinessRuleStop(ResStrConst.NotDirty(this));
		if (!IsSavable)
			ExceptionThower.BusinessRuleStop(ResStrConst.NotSavable(this));
		ApplyEdit();
		VBKG t;
		if (AppConfig.UseAPIDataPortal(typeof(VBKG)))
		{
			t = await APIDataPortalPostAsync(this);
		}
		else
		{
			t = await base.SaveAsync();
		}
		// Runs after either save path completes, including the API path that may hand back the
		// unsaved object.
		if (!Ctx.IsBatchSavingMode) VBKGInfoList.InvalidateCache(); return t;
	}


	/// <summary>
	/// Clones the object, rebinds it to the current master entity code and the given line number,
	/// and marks it new so a later save inserts instead of updating. Rules are re-checked for the
	/// copy. No I/O happens, so the task is already complete.
	/// </summary>
	public Task<VBKG> CopyBOAsync(string pLineNo)
	{
		VBKG d = base.Clone();
		d.DTB = Ctx.EntityInfo.GetMasterEntityCode(typeof(VBKG));
		d.LineNo = pLineNo;
		d.MarkNew();
		d.BusinessRules.CheckRules();
		d.ApplyEdit();
		return Task.FromResult(d);
	}


	#endregion

	#region API Support
	/// <summary>
	/// Starts from a locally created default object and replaces it with server data when the
	/// server returns some. The result is marked new either way, so saving it inserts.
	/// </summary>
	private static async Task<VBKG> APIDataPortalCreateAsync(Criteria criteria)
	{
		VBKG ret = DataPortal.Create<VBKG>();
		var data = await RESTDataPortal.CreateAsync(APICommand, criteria.GetFilter());
		if (data != null && data.Data != null)
			ret = Fetch(data.Data);
		ret.MarkNew();
		return ret;
	}


	/// <summary>
	/// Marked old so a later save updates the existing record rather than inserting.
	/// </summary>
	private static async Task<VBKG> APIDataPortalFetchAsync(Criteria criteria)
	{
		var data = await RESTDataPortal.FetchAsync<APIBOReader>(APICommand, criteria.GetFilter());
		if (data != null && data.Data != null)
		{
			VBKG t = Fetch(data.Data);
			t.MarkOld();
			return t;
		}
		else
			return null;
	}


		/// <summary>
		/// Creates an instance through the parameterless Create, which sets DTB, and then copies
		/// the dictionary entries onto its properties.
		/// </summary>
		private static VBKG Fetch(Dictionary<string, dynamic> pDic)
		{
			VBKG ret = DataPortal.Create<VBKG>();
			JsonSerialization.PopulateObjectData(ret, pDic);
			return ret;
		}


		/// <summary>
		/// When the server returns data, the reply becomes a new object marked old and the server
		/// message is shown. Otherwise the passed object is returned as is, or null if it is not a
		/// VBKG.
		/// </summary>
		private static async Task<VBKG> APIDataPortalPostAsync(BusinessBase pBO)
	{
		var data = await RESTDataPortal.SaveAsync(APICommand, pBO);
		if (data != null && data.Data != null)
		{
			VBKG t = Fetch(data.Data);
			t.MarkOld();
			AlertService.Alert(data.Message);
			return t;
		}
		else
			return pBO as VBKG;
	}


	/// <summary>
	/// A non-null reply counts as success even without checking its content. Its message is shown
	/// to the user.
	/// </summary>
	private static async Task<string> APIDataPortalDeleteAsync(Criteria criteria)
	{
		var data = await RESTDataPortal.DeleteAsync(APICommand, criteria.GetFilter());
		if (data != null)
		{
			AlertService.Alert(data.Message);
			return criteria.GetFilter().ToParametersString();
		}
		else
		{
			return string.Empty;
		}
	}


	#endregion

	#region Data Access

	/// <summary>
	/// All fields are emptied inside BypassPropertyChecks, so no rules or calculation run per
	/// field. The single CheckRules afterwards reports the required fields RegDate, Name, VisitType
	/// and EstVisitTime as broken right away.
	/// </summary>
	[RunLocal]
	[Create]
	private void DataPortal_Create(Criteria criteria)
	{
		using (BypassPropertyChecks)
		{
			DTB = criteria.DB;
			LineNo = criteria.LineNo.ToString();
			RegDate = string.Empty;
			Reference = string.Empty;
			VisitorId = string.Empty;
			Name = string.Empty;
			Pid = string.Empty;
			Dob = string.Empty;
			Address = string.Empty;
			Phone = string.Empty;
			Email = string.Empty;
			AppointmentNo = string.Empty;
			VisitType = string.Empty;
			EstVisitTime = string.Empty;
			Description = string.Empty;
			DaysOfWeek = string.Empty;
			DayPeriods = string.Empty;
			PreferredDate = string.Empty;
			PreferedTime = string.Empty;
			ResourceId = string.Empty;
			LocationId = string.Empty;
			SubmitVia = string.Empty;
			Status = string.Empty;
			Updated = string.Empty;
			UpdatedBy = string.Empty;
		}
		BusinessRules.CheckRules();
	}


	/// <summary>
	/// DTB comes from the criteria before ExecuteFetch, because the table name in its query is
	/// built from it.
	/// </summary>
	private void DataPortal_Fetch(Criteria criteria)
	{
		using (IDbConnection cn = ConnectionFactory.GetDBConnection(true))
		{
			DTB = criteria.DB;
			ExecuteFetch(cn, criteria);
		}
	}

	/// <summary>
	/// Only the first row is read. When there is no row, no property is loaded from the database.
	/// </summary>
	private void ExecuteFetch(IDbConnection cn, Criteria criteria)
	{
		using (IDbCommand cm = cn.CreateSQLCommand(CommandType.Text))
		{
			cm.SetDBCommand(CommandType.Text, "SELECT * FROM " + "pbs_CRM_VISIT_BOOKING_" + DTB +
				" WHERE  LINE_NO = '" + criteria.LineNo + "'");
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
	/// String columns are trimmed of trailing spaces. Dob, AppointmentNo and EstVisitTime go
	/// through their setters rather than LoadProperty, but the surrounding bypass still suppresses
	/// change handling.
	/// </summary>
	private void FetchObject(SafeDataReader dr)
	{
		using (BypassPropertyChecks)
		{
			LoadProperty(LineNoProperty, dr.GetInt32("LINE_NO"));
			LoadPropertyConvert<SmartDate, int>(RegDateProperty, dr.GetInt32("REG_DATE"));
			LoadProperty(ReferenceProperty, dr.GetString("REFERENCE").TrimEnd());
			LoadProperty(VisitorIdProperty, dr.GetString("VISITOR_ID").TrimEnd());
			LoadProperty(NameProperty, dr.GetString("NAME").TrimEnd());
			LoadProperty(PidProperty, dr.GetString("PID").TrimEnd());
			// DOB is read as an integer, and its text is turned back into a SmartDate by the Dob
			// setter.
			Dob = dr.GetInt32("DOB").ToString();
			LoadProperty(AddressProperty, dr.GetString("ADDRESS").TrimEnd());
			LoadProperty(PhoneProperty, dr.GetString("PHONE").TrimEnd());
			LoadProperty(EmailProperty, dr.GetString("EMAIL").TrimEnd());
			AppointmentNo = dr.GetInt32("APPOINTMENT_NO").ToString();
			LoadProperty(VisitTypeProperty, dr.GetString("VISIT_TYPE").TrimEnd());
			EstVisitTime = dr.GetInt32("EST_VISIT_TIME").ToString();
			LoadProperty(DescriptionProperty, dr.GetString("DESCRIPTION").TrimEnd());
			LoadProperty(DaysOfWeekProperty, dr.GetString("DAYS_OF_WEEK").TrimEnd());
			LoadProperty(DayPeriodsProperty, dr.GetString("DAY_PERIODS").TrimEnd());
			LoadPropertyConvert<SmartDate, string>(PreferredDateProperty, dr.GetString("PREFERRED_DATE").TrimEnd());
			LoadProperty(PreferedTimeProperty, dr.GetString("PREFERED_TIME").TrimEnd());
			LoadProperty(ResourceIdProperty, dr.GetString("RESOURCE_ID").TrimEnd());
			LoadProperty(LocationIdProperty, dr.GetString("LOCATION_ID").TrimEnd());
			LoadProperty(SubmitViaProperty, dr.GetString("SUBMIT_VIA").TrimEnd());
			LoadProperty(StatusProperty, dr.GetString("STATUS").TrimEnd());
			LoadPropertyConvert<SmartDate, int>(UpdatedProperty, dr.GetInt32("UPDATED"));
			LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
		}
	}

	/// <summary>
	/// Opens a connection and hands it to ExecuteInsert.
	/// </summary>
	protected override void DataPortal_Insert()
	{
		using (IDbConnection cn = ConnectionFactory.GetDBConnection(true))
		{
			ExecuteInsert(cn);
		}
	}

	/// <summary>
	/// LINE_NO is sent as an output parameter. After the procedure runs, LineNo takes the returned
	/// integer, so the object now carries the database-assigned key.
	/// </summary>
	private void ExecuteInsert(IDbConnection cn)
	{
		using (IDbCommand cm = cn.CreateSQLCommand(CommandType.Text))
		{
			cm.SetDBCommand(CommandType.StoredProcedure, "pbs_CRM_VISIT_BOOKING_XXX_Insert".Replace("XXX", DTB));
			cm.Parameters.AddWithValue("@LINE_NO", LineNo.ToInteger()).Direction = ParameterDirection.Output;
			AddInsertParameters(cm);
			cm.ExecuteNonQuery();
			LineNo = cm.GetReturnIdAsInteger("@LINE_NO").ToString();
		}
	}


	/// <summary>
	/// Shared by insert and update, so both procedures must accept the same parameter list. Dates
	/// go as integers except PREFERRED_DATE, which goes as a string.
	/// </summary>
	private void AddInsertParameters(IDbCommand cm)
	{
		cm.Parameters.AddWithValue("@REG_DATE", ReadPropertyConvert<SmartDate, int>(RegDateProperty));
		cm.Parameters.AddWithValue("@REFERENCE", ReadProperty( ReferenceProperty));
		cm.Parameters.AddWithValue("@VISITOR_ID", ReadProperty( VisitorIdProperty));
		cm.Parameters.AddWithValue("@NAME", ReadProperty( NameProperty));
		cm.Parameters.AddWithValue("@PID", ReadProperty( PidProperty));
		cm.Parameters.AddWithValue("@DOB", ReadPropertyConvert<SmartDate, int>( DobProperty));
		cm.Parameters.AddWithValue("@ADDRESS", ReadProperty( AddressProperty));
		cm.Parameters.AddWithValue("@PHONE", ReadProperty( PhoneProperty));
		cm.Parameters.AddWithValue("@EMAIL", ReadProperty( EmailProperty));
		cm.Parameters.AddWithValue("@APPOINTMENT_NO", ReadProperty(AppointmentNoProperty));
		cm.Parameters.AddWithValue("@VISIT_TYPE", ReadProperty( VisitTypeProperty));
		cm.Parameters.AddWithValue("@EST_VISIT_TIME", ReadPropertyConvert<SmartDuration, int>( EstVisitTimeProperty));
		cm.Parameters.AddWithValue("@DESCRIPTION", ReadProperty( DescriptionProperty));
		cm.Parameters.AddWithValue("@DAYS_OF_WEEK", ReadProperty( DaysOfWeekProperty));
		cm.Parameters.AddWithValue("@DAY_PERIODS", ReadProperty( DayPeriodsProperty));
		cm.Parameters.AddWithValue("@PREFERRED_DATE", ReadPropertyConvert<SmartDate, string>( PreferredDateProperty));
		cm.Parameters.AddWithValue("@PREFERED_TIME", ReadProperty( PreferedTimeProperty));
		cm.Parameters.AddWithValue("@RESOURCE_ID", ReadProperty( ResourceIdProperty));
		cm.Parameters.AddWithValue("@LOCATION_ID", ReadProperty( LocationIdProperty));
		cm.Parameters.AddWithValue("@SUBMIT_VIA", ReadProperty( SubmitViaProperty));
		cm.Parameters.AddWithValue("@STATUS", ReadProperty( StatusProperty));
		// Audit values come from the clock and the session, not from the Updated and UpdatedBy
		// properties.
		cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
		cm.Parameters.AddWithValue("@UPDATED_BY", Ctx.UserInfo.CurrentUserCode);
	}

	/// <summary>
	/// Same parameters as insert, but LINE_NO is a plain input that identifies the row to change,
	/// and DTB must already be set from the earlier create or fetch.
	/// </summary>
	protected override void DataPortal_Update()
	{
		using (IDbConnection cn = ConnectionFactory.GetDBConnection(true))
		{
			using (IDbCommand cm = cn.CreateSQLCommand(CommandType.Text))
			{
				cm.SetDBCommand(CommandType.StoredProcedure, "pbs_CRM_VISIT_BOOKING_XXX_Update".Replace("XXX", DTB));
				cm.Parameters.AddWithValue("@LINE_NO", LineNo.ToInteger());
				AddInsertParameters(cm);
				cm.ExecuteNonQuery();
			}
		}
	}


	/// <summary>
	/// DTB is taken from the criteria because a delete by criteria runs on a fresh instance that
	/// has not been fetched.
	/// </summary>
	private void DataPortal_Delete(Criteria criteria)
	{
		using (IDbConnection cn = ConnectionFactory.GetDBConnection(true))
		{
			DTB = criteria.DB;
			using (IDbCommand cm = cn.CreateSQLCommand(CommandType.Text))
			{
				cm.CommandText = "DELETE FROM " + "pbs_CRM_VISIT_BOOKING_" + DTB + " WHERE LINE_NO = '" + criteria.LineNo + "' ";
				cm.ExecuteNonQuery();
			}
		}
	}

	#endregion

	#region Validation
	/// <summary>
	/// Adds a Required or RegExMatch rule for each entry of _fieldList that asks for one, resolving
	/// the property by name. The shared common rules are added afterwards.
	/// </summary>
	protected override void AddBusinessRules()
	{
		base.AddBusinessRules();
		foreach (var p in _fieldList.Values)
		{
			if (p.Required)
			{
				BusinessRules.AddRule(new Required(FieldManager.GetRegisteredProperty(p.PropertyName)));
			}
			if (!string.IsNullOrEmpty(p.RegexPattern))
			{
				BusinessRules.AddRule(new RegExMatch(FieldManager.GetRegisteredProperty(p.PropertyName), p.RegexPattern));
			}
		}
		AddSharedCommonRules();
	}

	private void AddSharedCommonRules()
	{
	}

	#endregion

	#region Private Helper Methods
	/// <summary>
	/// Skipped during deserialization or bypassed loading, so create and fetch do not trigger the
	/// calculator. Calculation runs before the base event is raised, so listeners see the
	/// recalculated values.
	/// </summary>
	protected override void OnPropertyChanged(string propertyName)
	{
		if (DeserializingOrBypassPropertyChecks)
			return;

		if (string.IsNullOrEmpty(propertyName))
			return;
		CalculationRules.Calculator(this, propertyName);
		base.OnPropertyChanged(propertyName);
	}
	#endregion

	/// <summary>
	/// Custom captions for a few property keys. Other keys get an empty string, and Updated and
	/// UpdatedBy get "!".
	/// </summary>
	public string GetCaption(string key)
	{
		switch (key)
		{
			case "Pid":
				return "PersonalID";
			case "Dob":
				return "Date of Birth";  
			case "UpdatedBy":
				return "!"; 
			case "Updated":
				return "!"; 			
			default:
				return string.Empty;
		}
	}

	public string GetToolTips(string key)
	{
		return string.Empty;
	}

	/// <summary>
	/// Marks six properties for highlighting, including the required Name and VisitType; every
	/// other key returns false.
	/// </summary>
	public bool HighLight(string key)
	{
		switch (key)
		{
			case "VisitType":
				return true; 
			case "Name":
				return true; 
			case "PreferredDate":
				return true; 
			case "PreferedTime":
				return true; 
			case "DaysOfWeek":
				return true; 
			case "DayPeriods":
				return true; 
			default:
				return false;
		}
	}

	public Task<System.Collections.IEnumerable> GetLookupListForPropertyAsync(string pName)
	{
		return null;
	}

	public string GetLookupURL(string pName)
	{
		switch(pName)
		{
			default:
				return string.Empty;
		}
	}

	/// <summary>
	/// Joins the document type and Reference with '#', so type X and reference R1 give "X#R1".
	/// </summary>
	string IDocLink.GetDocLinkRef()
	{
		 return $"{((IDocLink)this).GetDocType()}#{Reference}";
	}

	string IDocLink.GetDocType()
	{
		return this.GetType().ToEditableClassName().Leaf();
	}

	/// <summary>
	/// Uses the integer-normalized line number as the display text.
	/// </summary>
	public override string ToString()
	{
		return LineNo.ToString().TrimEnd();
	}

	/// <summary>
	/// Carries the lookup key between the factories and the data portal methods: the entity code
	/// and the line number as an int.
	/// </summary>
	[Serializable()]
	private class Criteria : CRB<Criteria>
	{
		public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
		public string LineNo
		{
			get { return ReadProperty(LineNoProperty).ToString(); }
			private set { LoadProperty(LineNoProperty, value.ToInteger()); }
		}

		/// <summary>
		/// Captures the master entity code at construction time, and the data access methods copy
		/// it into DTB.
		/// </summary>
		internal Criteria(string pLineNo)
		{
			DB = Ctx.EntityInfo.GetMasterEntityCode(typeof(VBKG));
			LineNo = pLineNo;
		}

		/// <summary>
		/// Case-insensitive filter with the single key "LineNo". The value is integer-normalized,
		/// so "0012" is sent as "12".
		/// </summary>
		internal Dictionary<string, string> GetFilter()
		{
			return  new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
				{
					{ "LineNo", LineNo.ToString()}
				};
		}


		public override string ToString()
		{
			return LineNo.ToString().TrimEnd();
		}
	}
	}
}
