/*
 * A CSLA editable business object for one news post, with a child collection of media rows. Each
 * static entry point checks AppConfig.UseAPIDataPortal per call and either goes through the REST
 * helpers in the API Data Portal region or through the local CSLA data portal, which reaches the
 * DataPortal_ methods below. Every table and stored procedure name is built by appending the DTB
 * entity code, so DTB must be set from Criteria or Create before any data access runs. Fetch reads
 * the news row and then its media rows; insert and update write the row through a stored procedure
 * and then save the media children on the same connection.
 */
using System;
using System.Data;
using Csla;
using Csla.Core;
using Csla.Data;
using System.Collections.Generic;
using JALRATO.Database;
using static JALRATO.Ctx;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Helper.Exceptions;
using JALRATO.Interfaces;
using JALRATO.API;
using JALRATO.BO.Serializer;
using JALRATO.Services.UI;
using JALRATO.Services;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

using JALRATO.CORE;
using JALRATO.CORE.Annotation;
using JALRATO.SmartData;
using Csla.Core;

namespace JALRATO.BO.CRM
{
    /// <summary>
    /// Marked Serializable because CSLA's Clone, used in CopyBOAsync, copies the object by
    /// serialization.
    /// </summary>
    [Serializable]
    [PhoebusCommand(Desc = "News")]
    [DB(TableName = "pbs_CRM_NEWS_XXX")]

    public class NEWS : BusinessBase<NEWS>, IEditable,IDocLink, ISupportQueryInfoList
    {
        /// <summary>
        /// Command name sent with every REST call in the API Data Portal region: create, fetch,
        /// save and delete.
        /// </summary>
        public const string APICommand = "pbs_bo_crm_news";

        /// <summary>
        /// Key object passed to both portals: the entity code in DB plus the line number, which is
        /// held as an int but exposed as text.
        /// </summary>
        [Serializable]
        private class Criteria : CRB<Criteria>
        {
            public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
            /// <summary>
            /// The setter stores whatever ToInteger makes of the text, and the getter returns that
            /// int as text, so only the integer survives the round trip.
            /// </summary>
            public string LineNo
            {
                get { return ReadProperty(LineNoProperty).ToString(); }
                private set { LoadProperty<int>(LineNoProperty, value.ToInteger()); }
            }
            /// <summary>
            /// DB comes from the same master entity code as GetDTB, so the criteria and the loaded
            /// object use the same table suffix.
            /// </summary>
            internal Criteria(string pLineNo)
            {
                DB = EntityInfo.GetMasterEntityCode(typeof(NEWS));
                LineNo = pLineNo;
            }
            /// <summary>
            /// Builds the filter sent to the REST portal: one "LineNo" entry, with case-insensitive
            /// keys.
            /// </summary>
            internal Dictionary<string, string> GetFilter()
            {
                Dictionary<string, string> _data = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                _data.Add("LineNo", LineNo.ToString());
                return _data;
            }
            public override string ToString()
            {
                return LineNo.TrimEnd();
            }
        }

        #region Business Properties

        /// <summary>
        /// Entity code appended to table and stored procedure names, for example "pbs_CRM_NEWS_" +
        /// DTB. It is set with LoadProperty, so changing it does not mark the object dirty.
        /// </summary>
        public static readonly PropertyInfo<string> DTBProperty = RegisterProperty<string>(c => c.DTB, string.Empty);
        internal string DTB
        {
            get { return ReadProperty(DTBProperty); }
            set { LoadProperty(DTBProperty, value); }
        }

        public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
        [DataObjectField(true, true)]
        [CellInfo(Hidden = true)]
        public string LineNo
        {
            get { return GetPropertyConvert<int, string>(LineNoProperty); }
            private set { LoadProperty(LineNoProperty, value.ToInteger()); }
        }

        public static readonly PropertyInfo<string> CategoryProperty = RegisterProperty<string>(c => c.Category);
        /// <summary>
        /// SetProperty runs rules and marks the object dirty; the Required rule itself is attached
        /// in AddBusinessRules from the class schema.
        /// </summary>
        [CellInfo("pbs.BO.CRM.NewsCategory", GroupName = "Post info", Tips = "Category of this post")]
        [Rule(Required = true)]
        public string Category
        {
            get { return GetProperty(CategoryProperty); }
            set { SetProperty(CategoryProperty, value); }
        }
        
        /// <summary>
        /// Kept as a SmartDate but exposed as text; the setter parses the text, and for the
        /// database the date is converted to an int in AddInsertParameters and back in FetchObject.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> PostDateProperty = RegisterProperty<SmartDate>(c => c.PostDate);
        [CellInfo("Calendar", GroupName = "Post info")]
        public string PostDate
        {
            get { return GetProperty(PostDateProperty).Text; }
            set { SetPropertyConvert<SmartDate, string>(PostDateProperty, value); }
        }
        
        /// <summary>
        /// Same pattern as PostDate, held as a SmartTime and stored as an int column.
        /// </summary>
        public static readonly PropertyInfo<SmartTime> PostTimeProperty = RegisterProperty<SmartTime>(c => c.PostTime);
        [CellInfo(GroupName = "Post info")]
        public string PostTime
        {
            get { return GetProperty(PostTimeProperty).Text; }
            set { SetPropertyConvert<SmartTime, string>(PostTimeProperty, value); }
        }
        
        public static readonly PropertyInfo<string> PostedByProperty = RegisterProperty<string>(c => c.PostedBy);
        [CellInfo(GroupName = "Post info")]
        public string PostedBy
        {
            get { return GetProperty(PostedByProperty); }
            set { SetProperty(PostedByProperty, value); }
        }
        
        public static readonly PropertyInfo<string> TitleProperty = RegisterProperty<string>(c => c.Title);
        [CellInfo(GroupName = "Post content")]
        public string Title
        {
            get { return GetProperty(TitleProperty); }
            set { SetProperty(TitleProperty, value); }
        }
        
        public static readonly PropertyInfo<string> ShortDescProperty = RegisterProperty<string>(c => c.ShortDesc);
        [CellInfo(ControlType = CtrlType.multiLine, GroupName = "Post content")]
        public string ShortDesc
        {
            get { return GetProperty(ShortDescProperty); }
            set { SetProperty(ShortDescProperty, value); }
        }
        
        /// <summary>
        /// Held in memory as plain text; it is compressed on the way into the BODY column and
        /// decompressed on the way out, and unlike the other strings it is not trimmed on load.
        /// </summary>
        public static readonly PropertyInfo<string> BodyProperty = RegisterProperty<string>(c => c.Body);
        [CellInfo(ControlType = CtrlType.multiLine, GroupName = "Post content")]
        public string Body
        {
            get { return GetProperty(BodyProperty); }
            set { SetProperty(BodyProperty, value); }
        }
        
        public static readonly PropertyInfo<string> SourceLinkProperty = RegisterProperty<string>(c => c.SourceLink);
        [CellInfo(GroupName = "Other")]
        public string SourceLink
        {
            get { return GetProperty(SourceLinkProperty); }
            set { SetProperty(SourceLinkProperty, value); }
        }
        
        /// <summary>
        /// First of five spare text fields, ExtDesc0 to ExtDesc4, each trimmed of trailing spaces
        /// when loaded.
        /// </summary>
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
        /// First of five spare date fields, ExtDate0 to ExtDate4, stored as int columns like
        /// PostDate.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> ExtDate0Property = RegisterProperty<SmartDate>(c => c.ExtDate0);
        [CellInfo(GroupName = "Extended Date")]
        public string ExtDate0
        {
            get { return GetProperty(ExtDate0Property).Text; }
            set { SetPropertyConvert<SmartDate, string>(ExtDate0Property, value); }
        }
        
        public static readonly PropertyInfo<SmartDate> ExtDate1Property = RegisterProperty<SmartDate>(c => c.ExtDate1);
        [CellInfo(GroupName = "Extended Date")]
        public string ExtDate1
        {
            get { return GetProperty(ExtDate1Property).Text; }
            set { SetPropertyConvert<SmartDate, string>(ExtDate1Property, value); }
        }
        
        public static readonly PropertyInfo<SmartDate> ExtDate2Property = RegisterProperty<SmartDate>(c => c.ExtDate2);
        [CellInfo(GroupName = "Extended Date")]
        public string ExtDate2
        {
            get { return GetProperty(ExtDate2Property).Text; }
            set { SetPropertyConvert<SmartDate, string>(ExtDate2Property, value); }
        }
        
        public static readonly PropertyInfo<SmartDate> ExtDate3Property = RegisterProperty<SmartDate>(c => c.ExtDate3);
        [CellInfo(GroupName = "Extended Date")]
        public string ExtDate3
        {
            get { return GetProperty(ExtDate3Property).Text; }
            set { SetPropertyConvert<SmartDate, string>(ExtDate3Property, value); }
        }
        
        public static readonly PropertyInfo<SmartDate> ExtDate4Property = RegisterProperty<SmartDate>(c => c.ExtDate4);
        [CellInfo(GroupName = "Extended Date")]
        public string ExtDate4
        {
            get { return GetProperty(ExtDate4Property).Text; }
            set { SetPropertyConvert<SmartDate, string>(ExtDate4Property, value); }
        }
        
        /// <summary>
        /// Registered with an empty SmartDate default. The private setter uses LoadPropertyConvert,
        /// so it never marks the object dirty; the UPDATED column is written from today's date in
        /// AddInsertParameters, not from this property.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, "", new SmartDate());
        public string Updated
        {
            get { return GetProperty(UpdatedProperty).Text; }
            private set { LoadPropertyConvert<SmartDate, string>(UpdatedProperty, value); }
        }
        
        /// <summary>
        /// Like Updated, this is read-only to callers; the UPDATED_BY column is filled from the
        /// current user code at save time.
        /// </summary>
        public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);
        public string UpdatedBy
        {
            get { return GetProperty(UpdatedByProperty); }
            private set { LoadProperty(UpdatedByProperty, value); }
        }

        public override string ToString()
        {
            return LineNo.TrimEnd();
        }
        #endregion
        #region static
        private static string GetDTB()
        {
            return EntityInfo.GetMasterEntityCode(typeof(NEWS));
        }
        /// <summary>
        /// Parameterless create used by DataPortal.Create&lt;NEWS&gt;() in the API helpers; it only
        /// sets DTB and runs no rules.
        /// </summary>
        [RunLocal]
        [Create]
        private void Create()
        {
            DTB = GetDTB();
        }
        /// <summary>
        /// The local path first checks ExistsAsync and stops with a business-rule error if the
        /// number is already used; the API path performs no such check here. Both paths return an
        /// object marked new.
        /// </summary>
        public static async Task<NEWS> NewNEWSAsync(string pLineNo)
        {
            if (AppConfig.UseAPIDataPortal(typeof(NEWS)))
                return await APIDataPortalCreateAsync(new Criteria(pLineNo));
            else
            {
                if (await ExistsAsync(pLineNo))
                    ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(typeof(NEWS).ToString(), pLineNo));
                return await DataPortal.CreateAsync<NEWS>(new Criteria(pLineNo));
            }
        }
        /// <summary>
        /// The API path returns null when the server sends no data. The local path always returns
        /// an object, and if no row matches, its fields keep their defaults.
        /// </summary>
        public static async Task<NEWS> GetNEWSAsync(string pLineNo)
        {
            if (AppConfig.UseAPIDataPortal(typeof(NEWS)))
                return await APIDataPortalFetchAsync(new Criteria(pLineNo));
            else
                return await DataPortal.FetchAsync<NEWS>(new Criteria(pLineNo));
        }
        /// <summary>
        /// Returns an identifier of the deleted record: the local path returns pLineNo as given,
        /// while the API path returns the filter as a parameter string, or empty text if there was
        /// no reply.
        /// </summary>
        public static async Task<string> DeleteNEWSAsync(string pLineNo)
        {
            if (AppConfig.UseAPIDataPortal(typeof(NEWS)))
                return await APIDataPortalDeleteAsync(new Criteria(pLineNo));
            else
            {
                await DataPortal.DeleteAsync<NEWS>(new Criteria(pLineNo));
                return pLineNo;
            }
        }
        
        /// <summary>
        /// Null or empty input returns false without a query. Otherwise it counts matching rows and
        /// returns true when the count is above zero; the number passes through ToInteger before it
        /// goes into the SQL text.
        /// </summary>
        public static async Task<bool> ExistsAsync(string pLineNo)
        {
            if (string.IsNullOrEmpty(pLineNo))
                return false;
            string sqlQuery = "SELECT COUNT(*) FROM pbs_CRM_NEWS_" + GetDTB() + " WHERE  LINE_NO = '" + pLineNo.ToInteger() + "'";
            if (AppConfig.UseAPIDataPortal(typeof(NEWS)))
                return await RESTDataPortal.GetScalarIntegerAsync(sqlQuery) > 0;
             else
                return await SQLCommander.GetScalarIntegerAsync(sqlQuery, "") > 0;
        }
        
        /// <summary>
        /// Preconditions: the object must be dirty, which includes dirty media, and savable, or a
        /// business-rule error stops the save. ApplyEdit commits any open edit level first. CSLA
        /// save returns a new instance, so callers must use the returned object, not this one. The
        /// list cache is cleared after each save except in batch mode.
        /// </summary>
        public async Task<IEditable> SaveBOAsync()
        {
            if (!IsDirty)
                ExceptionThower.BusinessRuleStop(ResStrConst.NotDirty(this));
            if (!IsSavable)
                ExceptionThower.BusinessRuleStop(ResStrConst.NotSavable(this));
            ApplyEdit();
            NEWS _result;
            if (AppConfig.UseAPIDataPortal(typeof(NEWS)))
                _result = await APIDataPortalPostAsync(this);
            else
                _result = await SaveAsync();
            if(!IsBatchSavingMode)
                NEWSInfoList.InvalidateCache();
            return _result;
        }

        /// <summary>
        /// Copies happen entirely in memory: the clone gets a fresh DTB and the given line number,
        /// and MarkNew makes its next save an insert rather than an update. Rules are rechecked so
        /// the copy's broken-rule state matches its values. The result is already completed, and no
        /// existence check is made.
        /// </summary>
        public Task<NEWS> CopyBOAsync(string pLineNo)
        {
            NEWS _result = this.Clone();
            _result.DTB = EntityInfo.GetMasterEntityCode(typeof(NEWS));
            _result.LineNo = pLineNo;
            _result.MarkNew();
            _result.BusinessRules.CheckRules();
            _result.ApplyEdit();
            return Task.FromResult(_result);
        }
        #endregion
        #region API Data Portal

        /// <summary>
        /// Starts from a blank local object. If the server returns data, it is replaced by one
        /// built from that data, and it is marked new either way so that saving it inserts.
        /// </summary>
        private static async Task<NEWS> APIDataPortalCreateAsync(Criteria criteria)
        {
            NEWS _ret = DataPortal.Create<NEWS>();
            APIBOReader _reader = await RESTDataPortal.CreateAsync(APICommand, criteria.GetFilter());

            if (_reader != null && _reader.Data != null)
                _ret = Fetch(_reader.Data);
            _ret.MarkNew();
            return _ret;
        }
        /// <summary>
        /// The result is marked old so that its next save updates the existing record.
        /// </summary>
        private static async Task<NEWS> APIDataPortalFetchAsync(Criteria criteria)
        {
            APIBOReader _reader = await RESTDataPortal.FetchAsync<APIBOReader>(APICommand, criteria.GetFilter());

            if (_reader != null && _reader.Data != null)
            {
                NEWS _ret = Fetch(_reader.Data);
                _ret.MarkOld();
                return _ret;
            }
            else
                return null;
        }
        /// <summary>
        /// DataPortal.Create runs the parameterless Create, which sets DTB; then the dictionary
        /// values are copied onto the properties.
        /// </summary>
        private static NEWS Fetch(Dictionary<string, object> pDic)
        {
            NEWS _bo = DataPortal.Create<NEWS>();

            JsonSerialization.PopulateObjectData(_bo, pDic);

            return _bo;
        }
        /// <summary>
        /// When the server returns data, the saved state becomes a new object marked old and the
        /// server message is shown. Otherwise the object passed in comes back as is, cast to NEWS.
        /// </summary>
        private static async Task<NEWS> APIDataPortalPostAsync(BusinessBase pBO)
        {           
            APIBOReader _reader = await RESTDataPortal.SaveAsync(APICommand, pBO);
            if (_reader != null && _reader.Data != null)
            {
                NEWS _bo = Fetch(_reader.Data);
                _bo.MarkOld();
                AlertService.Alert(_reader.Message);
                return _bo;
            }
            else
                return pBO as NEWS;
        }
        /// <summary>
        /// Shows the server message and returns the filter as a parameter string; with no reply it
        /// returns empty text.
        /// </summary>
        private static async Task<string> APIDataPortalDeleteAsync(Criteria criteria)
        {
            APIDataReader _reader = await RESTDataPortal.DeleteAsync(APICommand, criteria.GetFilter());
            if (_reader != null)
            {
                AlertService.Alert(_reader.Message);
                return criteria.GetFilter().ToParametersString(false);
            }
            else
                return string.Empty;
        }
        #endregion
        #region Data Access

        /// <summary>
        /// Inside BypassPropertyChecks the setters, including the private ones, assign values
        /// without running rules. Every field starts as empty text or an empty date rather than
        /// null. Rules are then checked once at the end, so a new object begins with Category
        /// flagged as required.
        /// </summary>
        [RunLocal]
        [Create]
        private void DataPortal_Create(Criteria criteria)
        {
            using (BypassPropertyChecks)
            {
                LoadProperty(DTBProperty, criteria.DB);
                LineNo = criteria.LineNo.ToString();
                Category = string.Empty;
                PostDate = string.Empty;
                PostTime = string.Empty;
                PostedBy = string.Empty;
                Title = string.Empty;
                ShortDesc = string.Empty;
                Body = string.Empty;
                SourceLink = string.Empty;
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
                Updated = string.Empty;
                UpdatedBy = string.Empty;
            }
            BusinessRules.CheckRules();
        }
        
        /// <summary>
        /// DTB must be assigned before ExecuteFetch because both queries build their table names
        /// from it.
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
        /// Runs two queries on one connection: the news row, then the media rows whose PARENT_ID
        /// equals the line number. Medias is replaced even when no news row is found.
        /// </summary>
        private void ExecuteFetch(IDbConnection cn, Criteria criteria)
        {
            using (IDbCommand cm = cn.CreateSQLCommand(CommandType.Text))
            {
                cm.SetDBCommand(CommandType.Text, "SELECT * FROM pbs_CRM_NEWS_" + DTB + " WHERE LINE_NO = '" + criteria.LineNo + "'");
                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    if (dr.Read())
                        FetchObject(dr);
                }
            }
            using (IDbCommand cm = cn.CreateSQLCommand(CommandType.Text))
            {
                cm.SetDBCommand(CommandType.Text,"SELECT * FROM pbs_CRM_MEDIA_" + DTB + " WHERE PARENT_ID = '" + criteria.LineNo + "'");
                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                    Medias = MEDIAs.GetChildMEDIAs(dr, this);
            }
        }
        /// <summary>
        /// LoadProperty fills fields without marking them dirty. String columns are trimmed of
        /// trailing padding, and int date and time columns are converted to SmartDate and SmartTime
        /// values.
        /// </summary>
        private void FetchObject(SafeDataReader dr)
        {
            using (BypassPropertyChecks)
            {
                LoadProperty(LineNoProperty, dr.GetInt32("LINE_NO"));
                LoadProperty(CategoryProperty, dr.GetString("CATEGORY").TrimEnd());
                LoadPropertyConvert<SmartDate, int>(PostDateProperty, dr.GetInt32("POST_DATE"));
                LoadPropertyConvert<SmartTime, int>(PostTimeProperty, dr.GetInt32("POST_TIME"));
                LoadProperty(PostedByProperty, dr.GetString("POSTED_BY").TrimEnd());
                LoadProperty(TitleProperty, dr.GetString("TITLE").TrimEnd());
                LoadProperty(ShortDescProperty, dr.GetString("SHORT_DESC").TrimEnd());
                LoadProperty(BodyProperty, Compressor.Decompress(dr.GetString("BODY")));
                LoadProperty(SourceLinkProperty, dr.GetString("SOURCE_LINK").TrimEnd());
                LoadProperty(ExtDesc0Property, dr.GetString("EXT_DESC0").TrimEnd());
                LoadProperty(ExtDesc1Property, dr.GetString("EXT_DESC1").TrimEnd());
                LoadProperty(ExtDesc2Property, dr.GetString("EXT_DESC2").TrimEnd());
                LoadProperty(ExtDesc3Property, dr.GetString("EXT_DESC3").TrimEnd());
                LoadProperty(ExtDesc4Property, dr.GetString("EXT_DESC4").TrimEnd());
                LoadPropertyConvert<SmartDate, int>(ExtDate0Property, dr.GetInt32("EXT_DATE0"));
                LoadPropertyConvert<SmartDate, int>(ExtDate1Property, dr.GetInt32("EXT_DATE1"));
                LoadPropertyConvert<SmartDate, int>(ExtDate2Property, dr.GetInt32("EXT_DATE2"));
                LoadPropertyConvert<SmartDate, int>(ExtDate3Property, dr.GetInt32("EXT_DATE3"));
                LoadPropertyConvert<SmartDate, int>(ExtDate4Property, dr.GetInt32("EXT_DATE4"));
                LoadPropertyConvert<SmartDate,int>(UpdatedProperty, dr.GetInt32("UPDATED"));
                LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
            }
        }
        
        /// <summary>
        /// The row is inserted first so that LineNo holds the number returned by the database
        /// before the media children are saved against this object.
        /// </summary>
        protected override void DataPortal_Insert()
        {
            using (IDbConnection cn = ConnectionFactory.GetDBConnection(true))
            {
                ExecuteInsert(cn);
                Medias.Update(cn, this);
            }
        }
        private void ExecuteInsert(IDbConnection cn)
        {
            using (IDbCommand cm = cn.CreateSQLCommand(CommandType.Text))
            {
                cm.SetDBCommand(CommandType.StoredProcedure, "pbs_CRM_NEWS_" + DTB + "_Insert");
                cm.Parameters.AddWithValue("@LINE_NO", LineNo.ToInteger()).Direction = ParameterDirection.Output;
                AddInsertParameters(cm);
                cm.ExecuteNonQuery();
                LineNo = cm.GetReturnIdAsInteger("@LINE_NO").ToString();
            }
        }
        /// <summary>
        /// Shared by insert and update, so both procedures receive the same parameter set. The
        /// audit columns come from today's date and the current user code, and the body is
        /// compressed before it is stored.
        /// </summary>
        private void AddInsertParameters(IDbCommand cm)
        {
            cm.Parameters.AddWithValue("@CATEGORY", ReadProperty(CategoryProperty));
            cm.Parameters.AddWithValue("@POST_DATE", ReadPropertyConvert<SmartDate, int>(PostDateProperty));
            cm.Parameters.AddWithValue("@POST_TIME", ReadPropertyConvert<SmartTime, int>(PostTimeProperty));
            cm.Parameters.AddWithValue("@POSTED_BY", ReadProperty(PostedByProperty));
            cm.Parameters.AddWithValue("@TITLE", ReadProperty(TitleProperty));
            cm.Parameters.AddWithValue("@SHORT_DESC", ReadProperty(ShortDescProperty));
            cm.Parameters.AddWithValue("@BODY", Compressor.Compress(ReadProperty(BodyProperty)));
            cm.Parameters.AddWithValue("@SOURCE_LINK", ReadProperty(SourceLinkProperty));
            cm.Parameters.AddWithValue("@EXT_DESC0", ReadProperty(ExtDesc0Property));
            cm.Parameters.AddWithValue("@EXT_DESC1", ReadProperty(ExtDesc1Property));
            cm.Parameters.AddWithValue("@EXT_DESC2", ReadProperty(ExtDesc2Property));
            cm.Parameters.AddWithValue("@EXT_DESC3", ReadProperty(ExtDesc3Property));
            cm.Parameters.AddWithValue("@EXT_DESC4", ReadProperty(ExtDesc4Property));
            cm.Parameters.AddWithValue("@EXT_DATE0", ReadPropertyConvert<SmartDate, int>(ExtDate0Property));
            cm.Parameters.AddWithValue("@EXT_DATE1", ReadPropertyConvert<SmartDate, int>(ExtDate1Property));
            cm.Parameters.AddWithValue("@EXT_DATE2", ReadPropertyConvert<SmartDate, int>(ExtDate2Property));
            cm.Parameters.AddWithValue("@EXT_DATE3", ReadPropertyConvert<SmartDate, int>(ExtDate3Property));
            cm.Parameters.AddWithValue("@EXT_DATE4", ReadPropertyConvert<SmartDate, int>(ExtDate4Property));
            cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
            cm.Parameters.AddWithValue("@UPDATED_BY", UserInfo.CurrentUserCode);
        }
        
        protected override void DataPortal_Update()
        {
            using (IDbConnection cn = ConnectionFactory.GetDBConnection(true))
            {
                using (IDbCommand cm = cn.CreateSQLCommand(CommandType.Text))
                {
                    cm.SetDBCommand(CommandType.StoredProcedure, "pbs_CRM_NEWS_" + DTB + "_Update");
                    cm.Parameters.AddWithValue("@LINE_NO", LineNo.ToInteger());
                    AddInsertParameters(cm);
                    cm.ExecuteNonQuery();
                }
                Medias.Update(cn, this);
            }
        }
        /// <summary>
        /// One command carries two statements joined by a semicolon, deleting the news row and then
        /// its media rows by PARENT_ID.
        /// </summary>
        private void DataPortal_Delete(Criteria criteria)
        {
            using (IDbConnection cn = ConnectionFactory.GetDBConnection(true))
            {
                DTB = criteria.DB;
                using (IDbCommand cm = cn.CreateSQLCommand(CommandType.Text))
                {
                    cm.CommandText = "DELETE FROM pbs_CRM_NEWS_" + DTB + " WHERE LINE_NO = " + criteria.LineNo;
                    cm.CommandText = cm.CommandText + ";DELETE FROM pbs_CRM_MEDIA_" + DTB + " WHERE PARENT_ID= " + criteria.LineNo;
                    cm.ExecuteNonQuery();
                }
            }
        }
        #endregion
        #region Child Classes

        /// <summary>
        /// Registered as a CSLA child, so its validity and dirty state take part in the parent's,
        /// as the overrides below also state explicitly.
        /// </summary>
        public static readonly PropertyInfo<MEDIAs> MediasProperty = RegisterProperty<MEDIAs>(c => c.Medias, relationship: RelationshipTypes.Child);
        [TableRangeInfo("Links")]
        public MEDIAs Medias
        {
            // Lazy creation: on first access, an empty child list is created if none was loaded,
            // so the save and the IsValid and IsDirty checks never see null.
            get
            {
                if (!FieldManager.FieldExists(MediasProperty))
                    Medias = MEDIAs.NewChildMEDIAs(this);
                return GetProperty(MediasProperty);
            }
            // LoadProperty stores the list without marking the object dirty, and OnPropertyChanged
            // still notifies bound views.
            private set
            {
                LoadProperty(MediasProperty, value);
                OnPropertyChanged(MediasProperty);
            }
        }

        #endregion
        #region Common Rule
        private void AddSharedCommonRules()
        {
        }
        #endregion
        #region AddBusinessRules

        /// <summary>
        /// Adds one Required rule for each schema field flagged as required and one RegExMatch rule
        /// for each field with a pattern. Each field's PropertyName must match a property
        /// registered on this class so that the lookup finds it.
        /// </summary>
        protected override void AddBusinessRules()
        {
            base.AddBusinessRules();
            foreach (JALRATO.Helper.Field _field in ClassSchema<NEWS>._fieldList.Values)
            {
                if(_field.Required)                    
                    this.BusinessRules.AddRule(new Csla.Rules.CommonRules.Required(this.FieldManager.GetRegisteredProperty(_field.PropertyName)));
                if (!string.IsNullOrEmpty(_field.RegexPattern))                    
                    this.BusinessRules.AddRule(new Csla.Rules.CommonRules.RegExMatch(this.FieldManager.GetRegisteredProperty(_field.PropertyName), _field.RegexPattern));
            }
            AddSharedCommonRules();
        }
        #endregion
        #region IDocLink

        string IDocLink.GetDocLinkRef()
        {
            return string.Format($@"{((IDocLink)this).GetDocType()}#{LineNo}");
        }

        string IDocLink.GetDocType()
        {
            return this.GetType().ToEditableClassName().Leaf();
        }
        #endregion
        #region IEditable
        [Browsable(false)]
        public override bool IsValid { get { return base.IsValid && Medias.IsValid; } }

        [Browsable(false)]
        public override bool IsDirty { get { return base.IsDirty || Medias.IsDirty; } }
        #endregion
        #region Query List
        /// <summary>
        /// Delegates to the cached NEWSInfoList, which SaveBOAsync invalidates after saves; the
        /// instance's own state is not used.
        /// </summary>
        public async Task<System.Collections.IEnumerable> GetInfoListAsync(Dictionary<string, string> pFilters)
        {
            return await NEWSInfoList.GetInfoListAsync(pFilters);
        }
        #endregion
    }
}
