/*
 * Defines a CSLA editable business object for one appointment row, stored in a table whose name
 * ends with the entity code held in DTB. Each factory method checks AppConfig.UseAPIDataPortal and
 * then takes either a REST path through APICommand or the CSLA data portal, which reaches SQL
 * through stored procedures and direct queries. Both paths describe the target row with the
 * private Criteria, which carries the entity code and the integer line number. SaveBOAsync applies
 * edits and persists the object. Outside batch mode it then invalidates the info list cache, and
 * for a newly inserted record, when settings enable it, it sends an email notification. The same
 * column mapping is reused to copy records to and from a local SQLite store.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using Csla;
using Csla.Data;
using JALRATO.API;
using JALRATO.BO.Rules;
using JALRATO.BO.Serializer;
using JALRATO.CORE;
using JALRATO.CORE.Annotation;
using static JALRATO.Ctx;
using JALRATO.Database;
using JALRATO.Helper;
using JALRATO.Helper.Exceptions;
using JALRATO.Helper.Extension;
using JALRATO.Helper.Transform;
using JALRATO.Interfaces;
using JALRATO.Services;
using JALRATO.Services.COM;
using JALRATO.Services.UI;
using JALRATO.SmartData;

namespace JALRATO.BO.RE
{
    [Serializable]
    [PhoebusCommand(Desc = "HandOver Appointment (RE)")]
    [DB(TableName = "pbs_CRM_APPOINTMENT_XXX")]
    public class APTM : EBO<APTM>, IDocLink, ISupportQueryInfoList, ISupportLocalStorage
    {

        #region Constant

        /// <summary>
        /// Command name passed to each REST create, fetch, save and delete call for this type;
        /// ExistsAsync sends a raw query instead and does not use it.
        /// </summary>
        public const string APICommand = "pbs_bo_re_aptm";

        #endregion

        /// <summary>
        /// Calculations are suppressed while _isDeserializing is set, so restoring serialized state
        /// does not recompute dependent fields. An empty or null property name returns before the
        /// base call, so no change notification is raised for it at all.
        /// CalculationRules.Calculator runs before the base notification for the changed property.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            if (_isDeserializing)
            {
                return;
            }
            if (string.IsNullOrEmpty(propertyName))
            {
                return;
            }
            CalculationRules.Calculator(this, propertyName);
            base.OnPropertyChanged(propertyName);
        }

        #region Properties

        #region DTB

        /// <summary>
        /// Entity code used as the suffix of the table and stored procedure names; it defaults to
        /// an empty string and is set by Create, DataPortal_Create, DataPortal_Fetch, CopyBOAsync
        /// and the local storage fetch. The private setter uses LoadProperty, so assigning it runs
        /// no rules and marks nothing dirty.
        /// </summary>
        public static readonly PropertyInfo<string> DTBProperty = RegisterProperty<string>(c => c.DTB, string.Empty);

        /// <summary>
        /// Get/Set DTB 
        /// </summary>
        string DTB
        {
            get { return ReadProperty(DTBProperty); }
            set { LoadProperty(DTBProperty, value); }
        }
        #endregion

        #region LineNo

        /// <summary>
        /// Stored as an int, while the LineNo property exposes it as text; the setter parses text
        /// back with ToInteger, so "000042" round-trips to 42. DataObjectField(true, true) flags it
        /// as the primary key and identity column for data-bound tools.
        /// </summary>
        public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);

        /// <summary>
        /// Get/Set LineNo 
        /// </summary>
       [DataObjectField(true, true)]
        public string LineNo
        {
            // Pads to at least six digits: 42 becomes "000042", and 1234567 prints in full as
            // "1234567".
            get { return string.Format("{0:000000}", GetProperty(LineNoProperty)); }
            private set { LoadProperty(LineNoProperty, value.ToInteger()); }
        }

        #endregion

        #region ApDate

        /// <summary>
        /// Held as a SmartDate and exposed as its text; the setter converts through
        /// SetPropertyConvert, so rules and change notification run. FetchObject loads it from the
        /// integer AP_DATE column, and AddInsertParameters writes it back as an Int32.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> ApDateProperty = RegisterProperty<SmartDate>(c => c.ApDate);

        /// <summary>
        /// Get/Set ApDate 
        /// </summary>
        [CellInfo("Calendar", CellDataType.Text, GroupName = "Appointment", Tips = "Appointment Date")]
        public string ApDate
        {
            get { return GetProperty(ApDateProperty).Text; }
            set { SetPropertyConvert<SmartDate, String>(ApDateProperty, value); }
        }

        #endregion

        #region TransType | Visit Type

        /// <summary>
        /// Mapped to the VISIT_TYPE column; DataPortal_Create does not reset it, so a new object
        /// keeps the registered default "".
        /// </summary>
        public static readonly PropertyInfo<string> TransTypeProperty = RegisterProperty<string>(c => c.TransType, "");

        /// <summary>
        /// Get/Set TransType 
        /// </summary>
        [CellInfo(GroupName = "System", Hidden = true)]
        public string TransType
        {
            get { return GetProperty(TransTypeProperty); }
            internal set { SetProperty(TransTypeProperty, value); }
        }
        #endregion

        #region Reference | Appointment No

        /// <summary>
        /// Used as the Reference in document links and in the fallback email subject; it maps to
        /// the REFERENCE column.
        /// </summary>
        public static readonly PropertyInfo<string> ReferenceProperty = RegisterProperty<string>(c => c.Reference);

        /// <summary>
        /// Get/Set Reference 
        /// </summary>
        [CellInfo(GroupName = "Appointment", Tips = "Appointment Number")]
        public string Reference
        {
            get { return GetProperty(ReferenceProperty); }
            set { SetProperty(ReferenceProperty, value); }
        }
        #endregion

        #region PropertyId

        /// <summary>
        /// Mapped to the LOCATION_ID column; the fallback notification body prints it as the
        /// location.
        /// </summary>
        public static readonly PropertyInfo<string> PropertyIdProperty = RegisterProperty<string>(c => c.PropertyId);

        /// <summary>
        /// Get/Set PropertyId 
        /// </summary>
        [CellInfo("JALRATO.BO.RE.PRO", CellDataType.Text, ControlType = CtrlType.OBJREF, GroupName = "Appointment")]
        public string PropertyId
        {
            get { return GetProperty(PropertyIdProperty); }
            set { SetProperty(PropertyIdProperty, value); }
        }
        #endregion

        #region EmplCode | Agent

        /// <summary>
        /// Mapped to the RESOURCE_ID column.
        /// </summary>
        public static readonly PropertyInfo<string> EmplCodeProperty = RegisterProperty<string>(c => c.EmplCode);

        /// <summary>
        /// Get/Set EmplCode 
        /// </summary>
        [CellInfo("JALRATO.BO.CRM.Resource", CellDataType.Text, ControlType = CtrlType.OBJREF, GroupName = "Appointment")]
        public string EmplCode
        {
            get { return GetProperty(EmplCodeProperty); }
            set { SetProperty(EmplCodeProperty, value); }
        }

        #endregion

        #region FromTime

        /// <summary>
        /// Held as a SmartTime; it is read from the integer FROM_TIME column and written back
        /// through DBValue.
        /// </summary>
        public static readonly PropertyInfo<SmartTime> FromTimeProperty = RegisterProperty<SmartTime>(c => c.FromTime);

        /// <summary>
        /// Get/Set FromTime 
        /// </summary>
        [CellInfo("Hour", CellDataType.Text, GroupName = "Scheduling")]
        public string FromTime
        {
            get { return GetProperty(FromTimeProperty).Text; }
            set { SetPropertyConvert<SmartTime, String>(FromTimeProperty, value); }
        }
        #endregion

        #region ToTime

        /// <summary>
        /// Mapped to TO_TIME in the same way as FromTime: read as Int32 and written through
        /// DBValue.
        /// </summary>
        public static readonly PropertyInfo<SmartTime> ToTimeProperty = RegisterProperty<SmartTime>(c => c.ToTime);

        /// <summary>
        /// Get/Set ToTime 
        /// </summary>
        [CellInfo("Hour", CellDataType.Text, GroupName = "Scheduling")]
        public string ToTime
        {
            get { return GetProperty(ToTimeProperty).Text; }
            set { SetPropertyConvert<SmartTime, String>(ToTimeProperty, value); }
        }

        #endregion

        #region CustomerId

        /// <summary>
        /// Mapped to the VISITOR_ID column.
        /// </summary>
        public static readonly PropertyInfo<string> CustomerIdProperty = RegisterProperty<string>(c => c.CustomerId);

        /// <summary>
        /// Get/Set CustomerId 
        /// </summary>
        [CellInfo(GroupName = "Visitor", ControlType = CtrlType.OBJREF)]
        public string CustomerId
        {
            get { return GetProperty(CustomerIdProperty); }
            set { SetProperty(CustomerIdProperty, value); }
        }

        #endregion

        #region HandOverId

        /// <summary>
        /// Mapped to the BOOKING_NO column and written through its Int value. Unlike most public
        /// setters here, the setter uses LoadPropertyConvert. Assigning it therefore runs no rules,
        /// does not mark the object dirty and does not reach OnPropertyChanged or the calculation
        /// rules.
        /// </summary>
        public static readonly PropertyInfo<SmartInt32> HandOverIdProperty = RegisterProperty<SmartInt32>(c => c.HandOverId);

        /// <summary>
        /// Get/Set HandOverId 
        /// </summary>
        [CellInfo( GroupName = "Scheduling")]
        public string HandOverId
        {
            get { return GetPropertyConvert<SmartInt32, String>(HandOverIdProperty); }
            set { LoadPropertyConvert<SmartInt32, int>(HandOverIdProperty, value.ToInteger()); }
        }

        #endregion

        #region ScheduledBy

        /// <summary>
        /// The internal setter uses LoadProperty, so assignments bypass rules and dirty tracking;
        /// the value is persisted as SCHEDULED_BY.
        /// </summary>
        public static readonly PropertyInfo<string> ScheduledByProperty = RegisterProperty<string>(c => c.ScheduledBy);

        /// <summary>
        /// Get/Set ScheduledBy 
        /// </summary>
        [CellInfo(GroupName = "Scheduling")]
        public string ScheduledBy
        {
            get { return GetProperty(ScheduledByProperty); }
            internal set { LoadProperty(ScheduledByProperty, value); }
        }

        #endregion

        #region SchedulingProfile

        /// <summary>
        /// Only FetchObject and the private setter change it; DataPortal_Create leaves the
        /// registered default "". It is still written on every insert, update and local copy.
        /// </summary>
        public static readonly PropertyInfo<string> SchedulingProfileProperty = RegisterProperty<string>(c => c.SchedulingProfile, "");

        /// <summary>
        /// Get/Set SchedulingProfile 
        /// </summary>
        [CellInfo(GroupName = "System", Hidden = true)]
        public string SchedulingProfile
        {
            get { return GetProperty(SchedulingProfileProperty); }
            private set { SetProperty(SchedulingProfileProperty, value); }
        }

        #endregion

        #region Status

        /// <summary>
        /// The internal setter loads the value without rules or dirty marking; CopyBOAsync clears
        /// it on the copy.
        /// </summary>
        public static readonly PropertyInfo<string> StatusProperty = RegisterProperty<string>(c => c.Status);

        /// <summary>
        /// Get/Set Status 
        /// </summary>
        [CellInfo(GroupName = "Scheduling")]
        public string Status
        {
            get { return GetProperty(StatusProperty); }
            internal set { LoadProperty(StatusProperty, value); }
        }

        #endregion

        #region Email

        /// <summary>
        /// Recipient address for SendNotificationIfNeededAsync; when it is empty a toast is shown
        /// and no message is sent.
        /// </summary>
        public static readonly PropertyInfo<string> EmailProperty = RegisterProperty<string>(c => c.Email);

        /// <summary>
        /// Get/Set Email 
        /// </summary>
        [CellInfo(GroupName = "Visitor")]
        public string Email
        {
            get { return GetProperty(EmailProperty); }
            set { SetProperty(EmailProperty, value); }
        }

        #endregion

        #region Phone

        public static readonly PropertyInfo<string> PhoneProperty = RegisterProperty<string>(c => c.Phone);

        /// <summary>
        /// Get/Set Phone 
        /// </summary>
        [CellInfo(GroupName = "Visitor")]
        public string Phone
        {
            get { return GetProperty(PhoneProperty); }
            set { SetProperty(PhoneProperty, value); }
        }

        #endregion

        #region Description | Notes

        public static readonly PropertyInfo<string> DescriptionProperty = RegisterProperty<string>(c => c.Description);

        /// <summary>
        /// Get/Set Description 
        /// </summary>
        [CellInfo(GroupName = "Visitor")]
        public string Description
        {
            get { return GetProperty(DescriptionProperty); }
            set { SetProperty(DescriptionProperty, value); }
        }

        #endregion

        #region NotificationStatus

        /// <summary>
        /// Persisted as NOTIFICATION_STATUS; nothing in this class changes it after a notification
        /// is sent.
        /// </summary>
        public static readonly PropertyInfo<string> NotificationStatusProperty = RegisterProperty<string>(c => c.NotificationStatus);

        /// <summary>
        /// Get/Set NotificationStatus 
        /// </summary>
        [CellInfo(GroupName = "Visitor")]
        public string NotificationStatus
        {
            get { return GetProperty(NotificationStatusProperty); }
            set { SetProperty(NotificationStatusProperty, value); }
        }

        #endregion

        #region Notes

        public static readonly PropertyInfo<string> NotesProperty = RegisterProperty<string>(c => c.Notes);

        /// <summary>
        /// Get/Set Notes 
        /// </summary>
        [CellInfo(ControlType = CtrlType.MEMO, GroupName = "Assistant")]
        public string Notes
        {
            get { return GetProperty(NotesProperty); }
            set { SetProperty(NotesProperty, value); }
        }

        #endregion

        #region Assistant

        public static readonly PropertyInfo<string> AssistantProperty = RegisterProperty<string>(c => c.Assistant);

        /// <summary>
        /// Get/Set Assistant 
        /// </summary>
        [CellInfo("EMP", CellDataType.Text, GroupName = "Assistant")]
        public string Assistant
        {
            get { return GetProperty(AssistantProperty); }
            set { SetProperty(AssistantProperty, value); }
        }

        #endregion

        #region UpdatedBy

        /// <summary>
        /// Display value only: inserts and updates send UserInfo.CurrentUserCode for UPDATED_BY
        /// rather than this property.
        /// </summary>
        public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);

        /// <summary>
        /// Get/Set UpdatedBy 
        /// </summary>
        public string UpdatedBy
        {
            get { return GetProperty(UpdatedByProperty); }
            private set { LoadProperty(UpdatedByProperty, value); }
        }

        #endregion

        #region Updated

        /// <summary>
        /// Registered with an empty SmartDate default. Inserts and updates store today's date
        /// (DateTime.Today.ToSunDate()) instead of this value, so the object shows the old stamp
        /// until it is fetched again.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, "", new SmartDate());

        /// <summary>
        /// Get/Set Updated 
        /// </summary>
        public string Updated
        {
            get { return GetProperty(UpdatedProperty).Text; }
            private set { LoadPropertyConvert<SmartDate, String>(UpdatedProperty, value); }
        }

        #endregion
        #endregion
        #region Server-Side Methods

        /// <summary>
        /// Returns the zero-padded line number, for example "000042".
        /// </summary>
        public override string ToString()
        {
            return this.LineNo.TrimEnd();
        }
        #region IDocLink
        /// <summary>
        /// Combines the document type and Reference as "type#reference"; with an empty Reference
        /// the result ends in "#".
        /// </summary>
        string IDocLink.GetDocLinkRef()
        {
            return String.Format("{0}#{1}", (this as IDocLink).GetDocType(),this.Reference);
        }

        /// <summary>
        /// Derived from the runtime type through ToEditableClassName and Leaf, so GetDocLinkRef
        /// follows this value.
        /// </summary>
        string IDocLink.GetDocType()
        {
            return this.GetType().ToEditableClassName().Leaf();
        }
        #endregion

        #region Validation

        /// <summary>
        /// Add bussiness rule.
        /// </summary>
        private void AddSharedCommonRules()
        {
        }

        /// <summary>
        /// Builds validation rules from the ClassSchema field metadata rather than listing them
        /// here. For each field, Required adds a required rule and a non-empty RegexPattern adds a
        /// RegExMatch rule, so one field can carry both. Each schema PropertyName is resolved
        /// against this class's registered properties.
        /// </summary>
        protected override void AddBusinessRules()
        {
            base.AddBusinessRules();

            foreach (var item in ClassSchema<APTM>._fieldList.Values)
            {
                if (item.Required)
                {
                    BusinessRules.AddRule(new Csla.Rules.CommonRules.Required(FieldManager.GetRegisteredProperty(item.PropertyName)));
                }
                if (!String.IsNullOrEmpty(item.RegexPattern))
                {
                    BusinessRules.AddRule(new Csla.Rules.CommonRules.RegExMatch(FieldManager.GetRegisteredProperty(item.PropertyName), item.RegexPattern));
                }
            }

            AddSharedCommonRules();
        #endregion
        }

        /// <summary>
        /// Master entity code for this type; the static factories put it in Criteria.DB so the
        /// server side knows which suffixed table to use.
        /// </summary>
        private static String GetDTB()
        {
            return EntityInfo.GetMasterEntityCode(typeof(APTM));
        }
        #endregion


        #region Factory Methods

        /// <summary>
        /// Parameterless create, used by DataPortal.Create&lt;APTM&gt;() with no criteria in the
        /// API helpers; RunLocal keeps it on the calling side, and it sets only DTB.
        /// </summary>
        [RunLocal]
        [Csla.Create]
        void Create()
        {
            DTB = EntityInfo.GetMasterEntityCode(typeof(APTM));
        }

        /// <summary>
        /// The data portal path runs DataPortal_Create, which loads empty values; the API path asks
        /// the server for initial data and falls back to a local blank object.
        /// </summary>
        public static async Task<APTM> NewAPTMAsync(String pLineNo)
        {
            if (AppConfig.UseAPIDataPortal(typeof(APTM)))
            {
                return await APIDataPortalCreateAsync(new Criteria() { DB = GetDTB(), LineNo = pLineNo });
            }
            return await DataPortal.CreateAsync<APTM>(new Criteria() { DB = GetDTB(), LineNo = pLineNo });
        }

        /// <summary>
        /// On the API path this returns null when the server sends no data. On the data portal path
        /// a missing row yields an object with the values left by the parameterless state rather
        /// than null.
        /// </summary>
        public static async Task<APTM> GetAPTMAsync(String pLineNo)
        {
            if (AppConfig.UseAPIDataPortal(typeof(APTM)))
            {
                return await APIDataPortalFetchAsync(new Criteria() { DB = GetDTB(), LineNo = pLineNo });
            }
            return await DataPortal.FetchAsync<APTM>(new Criteria() { DB = GetDTB(), LineNo = pLineNo });
        }
        /// <summary>
        /// The return value differs by path: the API path returns the filter as a parameter string,
        /// or empty if no reply came. The data portal path returns the requested pLineNo.
        /// </summary>
        public static async Task<string> DeleteAPTMAsync(String pLineNo)
        {
            if (AppConfig.UseAPIDataPortal(typeof(APTM)))
            {
                return await APIDataPortalDeleteAsync(new Criteria() { DB = GetDTB(), LineNo = pLineNo });
            }
            await DataPortal.DeleteAsync<APTM>(new Criteria() { DB = GetDTB(), LineNo = pLineNo });
            return pLineNo;
        }

        /// <summary>
        /// A null or empty number returns false without querying. Otherwise the count of rows with
        /// that LINE_NO in the current entity's table decides the result, so any count above zero
        /// means the record exists.
        /// </summary>
        public static async Task<bool> ExistsAsync(String pLineNo)
        {
            if (String.IsNullOrEmpty(pLineNo))
            {
                return false;
            }
            // Single quotes are doubled before the number is placed in the literal, so a value
            // like 1'2 is sent as '1''2'.
            var query = String.Format("SELECT COUNT(*) FROM pbs_CRM_APPOINTMENT_{0} WHERE LINE_NO = '{1}'", EntityInfo.GetMasterEntityCode(typeof(APTM)), pLineNo.Replace("'", "''") );
            if (AppConfig.UseAPIDataPortal(typeof(APTM)))
            {
                return await RESTDataPortal.GetScalarIntegerAsync(query) > 0;
            }
            return await SQLCommander.GetScalarIntegerAsync(query) > 0;
        }

        /// <summary>
        /// Dirty and savable state are checked first and reported through BusinessRuleStop. Callers
        /// must use the returned instance, because both save paths can hand back an object other
        /// than this one.
        /// </summary>
        public async Task<IEditable> SaveBOAsync()
        {
            if (!this.IsDirty)
            {
                ExceptionThower.BusinessRuleStop(ResStrConst.NotDirty(this));
            }
            if (!this.IsSavable)
            {
                ExceptionThower.BusinessRuleStop(ResStrConst.NotSavable(this));
            }

            // Captured before saving because a successful save leaves the returned object marked
            // old, so IsNew could no longer tell an insert from an update.
            bool isNewAppointment = this.IsNew;

            // Commits any open edit levels before saving, so pending BeginEdit changes are part of
            // what is persisted.
            base.ApplyEdit();
            var ret = this;
            if(AppConfig.UseAPIDataPortal(typeof(APTM)))
            {
                ret = await APIDataPortalPostAsync(this);
            }
            else
            {
                // CSLA SaveAsync returns the object that came back from the data portal, which
                // becomes the result of this method.
                ret = await this.SaveAsync();
            }
           
            // In batch saving mode the cache is left alone, leaving any refresh to the code
            // driving the batch.
            if (!Ctx.IsBatchSavingMode)
            {
                APTMInfoList.InvalidateCache();
            }

            // Only inserts trigger a notification, and only when the settings flag is on; the
            // saved instance is passed so the message uses stored values such as the new line
            // number.
            if (isNewAppointment && Settings.GetSettings().SendAppointmentNotification)
            {
                await SendNotificationIfNeededAsync(ret);
            }
            return ret;
        }

        /// <summary>
        /// Sends a notification email to the customer after a new appointment is saved.
        /// Shows a notice when the appointment has no email address.
        /// </summary>
        /// <param name="pAppointment">The saved appointment instance.</param>
        private async Task SendNotificationIfNeededAsync(APTM pAppointment)
        {
            // Any exception here is logged through TextLogger and not rethrown, so a failed
            // notification does not undo or fail the save that already happened.
            try
            {
                if (!string.IsNullOrEmpty(this.Email))
                {
                    String lSubj = "";
                    String lBody = string.Empty;
					// When an "APTM_NOTICE" template exists, the saved appointment's fields are
					// turned into a dictionary, with the address added under "Recipient". The body
					// comes from a second lookup with the flag set, and the subject from the first
					// template's Subject filled from the same dictionary.
					var lTpl = FormatedTextInfoList.GetFormatedTextInfo("APTM_NOTICE", false);
                    if (lTpl != null)
                    {
                        var lDic = Helper.Transform.Convert.Obj2Dictionary(pAppointment);
                        lDic.Merge("Recipient", pAppointment.Email, true);
						var tpl = FormatedTextInfoList.GetFormatedTextInfo("APTM_NOTICE", true);
                        lBody = tpl.GetFormatedTextFromObj(lDic, true, true);
                        lSubj = lTpl.Subject.DecorateWithDictionary(lDic);
                    }
                    else
                    {
                         // Without a template, a fixed body is built with ** and * emphasis
                         // markers around the email, start time, date, location and description.
                         lBody = @"
Dear **" + pAppointment.Email + @"**,   
  
We have just created an appointment with You at **" + pAppointment.FromTime + @"**  on  " + pAppointment.ApDate + @".  
   
  - **Location :** " + pAppointment.PropertyId + @"

  - **Notes:** " + pAppointment.Description + @"  

                                             
We are looking forward to seeing you soon. Thank you for your business.  

*This email is generated automatically, please do not reply.*";
                    }

                    var lDict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    // Used when there is no template or the template subject comes out empty. For
                    // example, Reference "R7", FromTime "09:00" and ApDate "01/02" give
                    // "Appointment# R7 at 09:00 01/02", after the format string itself is
                    // translated.
                    if (String.IsNullOrEmpty(lSubj))
                    {
                        lSubj = String.Format(Helper.Voca.Translate("Appointment# {0} at {1} {2}"), pAppointment.Reference, pAppointment.FromTime, pAppointment.ApDate);
                    }
                    // These keys are what MessageServices receives. "Reference" carries the padded
                    // line number, not the Reference property. The dictionary ignores case, so
                    // lookups match regardless of key casing.
                    lDict.Add("SendTo", Email);
                    lDict.Add("Subject", lSubj);
                    lDict.Add("Body", lBody);
                    lDict.Add("ClassId", pAppointment.GetType().ToString());
                    lDict.Add("Reference", pAppointment.LineNo);
                    lDict.Add("MsgType", "APTM");

                    
                    await MessageServices.SendNotificationWithContextAsync(pAppointment, lDict);
                }
                else
                {
                    AlertService.Toast(Helper.Voca.Translate("There is no email defined in appointment record."));
                }
            }
            catch (Exception ex)
            {
                TextLogger.Log(ex);
            }
        }
        /// <summary>
        /// Produces an unsaved copy: a clone takes the current master entity code and the given
        /// line number, is marked new so a save inserts it, and has Status cleared. Rules are
        /// re-checked and edits applied before it is returned. The work is synchronous and wrapped
        /// in a completed task.
        /// </summary>
        public  Task<APTM> CopyBOAsync(String pLineNo)
        {
            var lCopy = this.Clone();
            lCopy.DTB = EntityInfo.GetMasterEntityCode(typeof(APTM));
            // Goes through the private LineNo setter, so the text is parsed with ToInteger;
            // "000123" is stored as 123.
            lCopy.LineNo = pLineNo;
            lCopy.MarkNew();
            lCopy.Status = "";
            lCopy.BusinessRules.CheckRules();
            lCopy.ApplyEdit();
            return Task.FromResult(lCopy);
        }

        #endregion Factory Methods

        #region Various Ctor Support
        #region API
        
        /// <summary>
        /// Starts from a locally created blank object, which has DTB set. If the API returns data,
        /// it is replaced by an object populated from that data. Either way the result is marked
        /// new, so a later save inserts it.
        /// </summary>
        private static async Task<APTM> APIDataPortalCreateAsync(Criteria criteria)
        {
            var ret = DataPortal.Create<APTM>();
            APIBOReader reader = await RESTDataPortal.CreateAsync(APICommand, criteria.GetFilter(), null);
            if (reader != null&& reader.Data!=null)
            {
                ret = Fetch(reader.Data);
            }
            ret.MarkNew();
            return ret;
        }

        /// <summary>
        /// Returns null when the server sends nothing; a populated result is marked old so a later
        /// save runs an update.
        /// </summary>
        private static async Task<APTM> APIDataPortalFetchAsync(Criteria criteria)
        {
            APIBOReader reader = await RESTDataPortal.FetchAsync<APIBOReader>(APICommand, criteria.GetFilter(), null);
            if (reader != null&& reader.Data!=null)
            {
                var aptm = Fetch(reader.Data);
                aptm.MarkOld();
                return aptm;
            }
            return null;
        }

        /// <summary>
        /// Builds the object through the parameterless create and then copies dictionary values
        /// onto it with JsonSerialization.PopulateObjectData.
        /// </summary>
        private static APTM Fetch(Dictionary<string,object> pDic)
        {
            var rec = DataPortal.Create<APTM>();
            JsonSerialization.PopulateObjectData(rec, pDic);
            return rec;
        }

        /// <summary>
        /// On a data reply, the server's version becomes a new object marked old, and the server
        /// message is shown. Without data, the object passed in is returned unchanged, so its IsNew
        /// and IsDirty state stay as they were.
        /// </summary>
        private static async Task<APTM> APIDataPortalPostAsync(Csla.Core.BusinessBase pBO)
        {
            APIBOReader reader = await RESTDataPortal.SaveAsync(APICommand, pBO);
            if (reader != null && reader.Data != null)
            {
                APTM aptm = Fetch(reader.Data);
                aptm.MarkOld();
                AlertService.Alert(reader.Message);
                return aptm;
            }
            return pBO as APTM;
        }

        /// <summary>
        /// Shows the server message and returns the filter as a parameter string; with no reply it
        /// returns an empty string.
        /// </summary>
        private static async Task<string> APIDataPortalDeleteAsync(Criteria criteria)
        {
            APIDataReader reader = await RESTDataPortal.DeleteAsync(APICommand, criteria.GetFilter());
            if (reader != null)
            {
                AlertService.Alert(reader.Message);
                return criteria.GetFilter().ToParametersString();
            }
            return String.Empty;
        }
        #endregion
        #endregion

        #region Data Access

        /// <summary>
        /// Runs on the calling side. Values are loaded inside BypassPropertyChecks, so no rules or
        /// notifications fire per assignment. CheckRules then runs once so the broken-rule state
        /// reflects the empty values.
        /// </summary>
        [RunLocal]
        [Csla.Create]
        private void DataPortal_Create(Criteria criteria)
        {


            using (BypassPropertyChecks)
            {
                DTB = criteria.DB;
                // Criteria.LineNo is the unpadded integer text; "5" is stored as 5 and shown as
                // "000005".
                LineNo = criteria.LineNo.ToString();
                ApDate = String.Empty;
                Reference = String.Empty;
                PropertyId = String.Empty;
                EmplCode = String.Empty;
                FromTime = String.Empty;
                ToTime = String.Empty;
                CustomerId = String.Empty;
                HandOverId = String.Empty;
                ScheduledBy = String.Empty;
                Status = String.Empty;
                Email = String.Empty;
                Phone = String.Empty;
                Description = String.Empty;
                NotificationStatus = String.Empty;
                Notes = String.Empty;
                Assistant = String.Empty;
                UpdatedBy = String.Empty;
                Updated = String.Empty;
            }
            BusinessRules.CheckRules();
        }

        /// <summary>
        /// DTB must be set before ExecuteFetch because the table name is built from it.
        /// </summary>
        private void DataPortal_Fetch(Criteria criteria)
        {
            DTB = criteria.DB;
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                ExecuteFetch(cn, criteria);
            }
        }

        /// <summary>
        /// Shared by the server fetch and the SQLite local fetch. Only the first row is read. If no
        /// row matches, the object keeps whatever values it already had.
        /// </summary>
        private void ExecuteFetch(IDbConnection cn, Criteria criteria)
        {
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                cm.SetDBCommand(CommandType.Text, "SELECT * FROM pbs_CRM_APPOINTMENT_" + DTB + " WHERE LINE_NO = " + criteria.LineNo);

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
        /// Each column is loaded inside BypassPropertyChecks with LoadProperty, so fetching marks
        /// nothing dirty and runs no rules. Text columns are right-trimmed, and date and time
        /// columns are read as Int32 and converted to SmartDate or SmartTime.
        /// </summary>
        private void FetchObject(SafeDataReader dr)
        {
            using (BypassPropertyChecks)
            {
                LoadProperty(LineNoProperty, dr.GetInt32("LINE_NO"));
                LoadPropertyConvert<SmartDate, Int32>(ApDateProperty, dr.GetInt32("AP_DATE"));
                LoadProperty(TransTypeProperty, dr.GetString("VISIT_TYPE").TrimEnd());
                LoadProperty(ReferenceProperty, dr.GetString("REFERENCE").TrimEnd());
                LoadProperty(PropertyIdProperty, dr.GetString("LOCATION_ID").TrimEnd());
                LoadProperty(EmplCodeProperty, dr.GetString("RESOURCE_ID").TrimEnd());
                LoadPropertyConvert<SmartTime, Int32>(FromTimeProperty, dr.GetInt32("FROM_TIME"));
                LoadPropertyConvert<SmartTime, Int32>(ToTimeProperty, dr.GetInt32("TO_TIME"));
                LoadProperty(CustomerIdProperty, dr.GetString("VISITOR_ID").TrimEnd());
                LoadPropertyConvert<SmartInt32, int>(HandOverIdProperty, dr.GetInt32("BOOKING_NO"));
                LoadProperty(ScheduledByProperty, dr.GetString("SCHEDULED_BY").TrimEnd());
                LoadProperty(SchedulingProfileProperty, dr.GetString("SCHEDULING_PROFILE").TrimEnd());
                LoadProperty(StatusProperty, dr.GetString("STATUS").TrimEnd());
                LoadProperty(EmailProperty, dr.GetString("EMAIL").TrimEnd());
                LoadProperty(PhoneProperty, dr.GetString("PHONE").TrimEnd());
                LoadProperty(DescriptionProperty, dr.GetString("DESCRIPTION").TrimEnd());
                LoadProperty(NotificationStatusProperty, dr.GetString("NOTIFICATION_STATUS").TrimEnd());
                LoadProperty(NotesProperty, dr.GetString("NOTES").TrimEnd());
                LoadProperty(AssistantProperty, dr.GetString("ASSISTANT").TrimEnd());
                LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
                LoadPropertyConvert<SmartDate, Int32>(UpdatedProperty, dr.GetInt32("UPDATED"));
            }
        }

        /// <summary>
        /// Called by the CSLA data portal when a new object is saved.
        /// </summary>
        protected override void DataPortal_Insert()
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                ExecuteInsert(cn);
            }
        }

        private void ExecuteInsert(IDbConnection cn)
        {
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                // The procedure name carries the entity suffix. LINE_NO is sent as an output
                // parameter, so the database supplies the stored number.
                cm.SetDBCommand(CommandType.StoredProcedure, "pbs_CRM_APTM1_" + DTB + "_Insert");
                cm.Parameters.AddWithValue("@LINE_NO", LineNo.ToInteger(), ParameterDirection.Output);
                AddInsertParameters(cm);
                cm.ExecuteNonQuery();

                // Reads the generated number back; an output of 123 leaves LineNo as "000123".
                LineNo=cm.GetReturnIdAsInteger("@LINE_NO").ToString();
            }


        }

        /// <summary>
        /// Shared by insert, update and local storage, each of which adds LINE_NO first with its
        /// own direction. The last two values come from the current user and today's date, not from
        /// the object.
        /// </summary>
        private void AddInsertParameters(IDbCommand cm)
        {
            cm.Parameters.AddWithValue("@AP_DATE", ReadPropertyConvert<SmartDate, Int32>(ApDateProperty));
            cm.Parameters.AddWithValue("@VISIT_TYPE", ReadProperty(TransTypeProperty));
            cm.Parameters.AddWithValue("@REFERENCE", ReadProperty(ReferenceProperty));
            cm.Parameters.AddWithValue("@LOCATION_ID", ReadProperty(PropertyIdProperty));
            cm.Parameters.AddWithValue("@RESOURCE_ID", ReadProperty(EmplCodeProperty));
            cm.Parameters.AddWithValue("@FROM_TIME", ReadProperty(FromTimeProperty).DBValue);
            cm.Parameters.AddWithValue("@TO_TIME", ReadProperty(ToTimeProperty).DBValue);
            cm.Parameters.AddWithValue("@VISITOR_ID", ReadProperty(CustomerIdProperty));
            cm.Parameters.AddWithValue("@BOOKING_NO", ReadProperty(HandOverIdProperty).Int);
            cm.Parameters.AddWithValue("@SCHEDULED_BY", ReadProperty(ScheduledByProperty));
            cm.Parameters.AddWithValue("@SCHEDULING_PROFILE", ReadProperty(SchedulingProfileProperty));
            cm.Parameters.AddWithValue("@STATUS", ReadProperty(StatusProperty));
            cm.Parameters.AddWithValue("@EMAIL", ReadProperty(EmailProperty));
            cm.Parameters.AddWithValue("@PHONE", ReadProperty(PhoneProperty));
            cm.Parameters.AddWithValue("@DESCRIPTION", ReadProperty(DescriptionProperty));
            cm.Parameters.AddWithValue("@NOTIFICATION_STATUS", ReadProperty(NotificationStatusProperty));
            cm.Parameters.AddWithValue("@NOTES", ReadProperty(NotesProperty));
            cm.Parameters.AddWithValue("@ASSISTANT", ReadProperty(AssistantProperty));
            cm.Parameters.AddWithValue("@UPDATED_BY", UserInfo.CurrentUserCode);
            cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
        }
        /// <summary>
        /// LINE_NO is sent as input to identify the row, with the same value set as an insert.
        /// Nothing is read back, so UpdatedBy and Updated on the object keep their old values.
        /// </summary>
        protected override void DataPortal_Update()
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                using (var cm = cn.CreateSQLCommand(CommandType.Text))
                {
                    cm.SetDBCommand(CommandType.StoredProcedure, "pbs_CRM_APTM1_" + DTB + "_Update");
                    cm.Parameters.AddWithValue("@LINE_NO", LineNo.ToInteger());
                    AddInsertParameters(cm);
                    cm.ExecuteNonQuery();

                }
            }
        }

        /// <summary>
        /// Uses criteria.DB rather than DTB because no object is loaded for a delete; the row is
        /// matched on LINE_NO as a quoted literal.
        /// </summary>
        private void DataPortal_Delete(Criteria criteria)
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                using (var cm = cn.CreateSQLCommand(CommandType.Text))
                {
                    cm.CommandText = "DELETE FROM pbs_CRM_APPOINTMENT_" + criteria.DB + " WHERE LINE_NO = '" + criteria.LineNo + "'";
                    cm.ExecuteNonQuery();
                }
            }
        }
        #endregion Data Access

        #region ISupportQueryInfoList
        /// <summary>
        /// Passes the filters unchanged to APTMInfoList so generic list screens can query this
        /// type.
        /// </summary>
        async Task<System.Collections.IEnumerable> ISupportQueryInfoList.GetInfoListAsync(Dictionary<string, string> pFilters)
        {
            return await APTMInfoList.GetInfoListAsync(pFilters);
        }
        #endregion

        #region ISupportLocalStorage

        /// <summary>
        /// Returns at once when AppConfig.IsOffline is set. Otherwise it writes this record to
        /// SQLite through the entity's InsertUpdate procedure, with the same parameters as a server
        /// update. The work is synchronous despite the Task return.
        /// </summary>
        Task ISupportLocalStorage.CopyToLocalStorageAsync()
        {
            if (AppConfig.IsOffline)
            {
                return Task.CompletedTask;
            }
            // To support local Database API!
            using (var cn = Database.SqliteProvider.GetConnection())
            {
                using (var cm = cn.CreateSQLCommand(CommandType.Text))
                {
                    cm.SetDBCommand(CommandType.StoredProcedure, "pbs_CRM_APTM_" + DTB + "_InsertUpdate");
                    cm.Parameters.AddWithValue("@LINE_NO", LineNo.ToInteger());
                    AddInsertParameters(cm);
                    cm.ExecuteNonQuery();
                }
            }
            return Task.CompletedTask;
        }


        /// <summary>
        /// Creates the object with criteria, which runs DataPortal_Create and loads empty values,
        /// then fills it from the local table of the current entity code. If no row matches, the
        /// blank object is returned rather than null.
        /// </summary>
        Task<ISupportLocalStorage> ISupportLocalStorage.FetchFromLocalStorageAsync(string pObjectId)
        {
            var criteria = new Criteria { DB=EntityInfo.CurrentBECode,LineNo=pObjectId };
            var ret = DataPortal.Create<APTM>(criteria);
            ret.DTB=EntityInfo.CurrentBECode;
            using (var cn = Database.SqliteProvider.GetConnection())
            {
                ret.ExecuteFetch(cn, criteria);
            }
            return Task.FromResult((ret as ISupportLocalStorage));
        }

        /// <summary>
        /// Removes the row with the given line number from the current entity's local table;
        /// nothing signals whether a row existed.
        /// </summary>
        Task ISupportLocalStorage.DeleteInLocalStorageAsync(string pObjectId)
        {
            var criteria = new Criteria { DB=EntityInfo.CurrentBECode,LineNo=pObjectId };
            using (var cn = Database.SqliteProvider.GetConnection())
            {
                using (var cm = cn.CreateSQLCommand(CommandType.Text))
                {
                    cm.CommandText = "DELETE FROM pbs_CRM_APPOINTMENT_" + criteria.DB + " WHERE LINE_NO = '" + criteria.LineNo + "'";
                    cm.ExecuteNonQuery();
                }
            }
            return Task.CompletedTask;
        }
        #endregion

        #region Criteria

        /// <summary>
        /// Describes one record: DB, from the base class, names the entity suffix, and LineNo holds
        /// the number as an int.
        /// </summary>
        [Serializable]
        private class Criteria : CRB<Criteria>
        {
            public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);

            /// <summary>
            /// The getter returns the number without padding: "000042" set here reads back as "42".
            /// </summary>
            public string LineNo
            {
                get { return ReadProperty(LineNoProperty).ToString(); }
                set { LoadProperty(LineNoProperty, value.ToInteger()); }
            }

            /// <summary>
            /// Single-entry filter sent to REST calls; the key is matched without regard to case.
            /// </summary>
            internal Dictionary<string, string> GetFilter()
            {
                return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { "LineNo", LineNo.ToString() } };
            }

            /// <summary>
            /// Returns the unpadded line number text.
            /// </summary>
            public override string ToString()
            {
                return LineNo;
            }
        }

        #endregion
    }
}
