/*
 * Represents one editable media link row, stored in a table whose name is pbs_CRM_MEDIA_ plus an
 * entity code (DTB) looked up from Ctx.EntityInfo. Each static factory method (new, get, delete,
 * exists) and SaveBOAsync checks Ctx.AppConfig.UseAPIDataPortal. It then either calls
 * RESTDataPortal under APICommand or goes through the CSLA DataPortal, whose DataPortal_ handlers
 * run SQL text and stored procedures directly. A private Criteria carries the entity code and line
 * number from the factory methods to those handlers and into the REST filters. Internal child
 * methods let a parent insert, update or delete the row on a connection it supplies, and saving
 * clears the MEDIAInfoList cache outside batch mode.
 */
using Csla;
using Csla.Rules.CommonRules;
using Csla.Data;
using JALRATO.Helper;
using JALRATO.CORE;
using JALRATO.CORE.Annotation;
using JALRATO.SmartData;
using JALRATO.Helper.Exceptions;
using System;
using System.ComponentModel;
using System.Data;
using System.Threading.Tasks;
using System.Linq;
using JALRATO.Database;
using JALRATO.BO.Rules;
using System.Collections.Generic;
using JALRATO.API;
using JALRATO.Interfaces;
using static JALRATO.Helper.Extension.jalratoExtensions;
using JALRATO.Helper.Extension;
using JALRATO.BO.Serializer;
using JALRATO.Services.UI;

namespace JALRATO.BO.CRM
{
    /// <summary>
    /// Media Link.<br />
    /// This is a serializable class.
    /// </summary>
    [Serializable()]
    [DB(TableName = "pbs_CRM_MEDIA_XXX")]
    [PhoebusCommand (Desc = "Media Link")]
    public class MEDIA : EBO<MEDIA>, IEditable, IInfo, IDocLink
    {
        /// <summary>  The API Command path </summary>		
        public const string APICommand = "pbs_bo_crm_media";
        #region Overrides
        /// <summary>
        /// Runs the calculation rules for the changed property before the base class raises the
        /// change notification, so listeners already see any derived values.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            // Skips all work while the object is being rebuilt from a serialized stream, so
            // calculations never fire against a half-loaded object.
            if (_isDeserializing)
            {
                return;
            }
            // A null or empty name stands for a change of the whole object rather than of one
            // property, so there is nothing for the calculator to key on; the base notification is
            // dropped as well.
            if (string.IsNullOrEmpty(propertyName))
            {
                return;
            }

            CalculationRules.Calculator(this, propertyName);
            base.OnPropertyChanged(propertyName);
        }

         #endregion

        #region Instance Properties


        #region Table Columns

        #region DTB

        /// <summary>
        /// Entity code appended to pbs_CRM_MEDIA_ to form the table and stored procedure names; it
        /// is set with LoadProperty, so assigning it neither marks the object dirty nor runs rules.
        /// </summary>
        public static readonly PropertyInfo<string> DTBProperty = RegisterProperty<string>(c => c.DTB, string.Empty);
        internal string DTB
        {
            get { return ReadProperty<string>(DTBProperty); }
            set { LoadProperty<string>(DTBProperty, value); }
        }
        #endregion

        #region Line_No

        /// <summary>
        /// The line number is stored as an int but exposed as a string: the setter converts
        /// incoming text with ToInteger, and the getter converts the stored int back, so a stored
        /// 42 reads as "42".
        /// </summary>
        public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
        /// <summary>
        /// Line_No .
        /// </summary>
        [System.ComponentModel.DataObjectField(true, true)]
        [CellInfo(Hidden = true)]
        public string LineNo
        {
            get { return GetPropertyConvert<int, string>(LineNoProperty); }
            // Uses LoadProperty, so assigning the key (as the insert does with the generated
            // value) does not mark the object dirty or run rules.
            internal set { LoadProperty(LineNoProperty, value.ToInteger()); }
        }
       
        #endregion

        #region Parent_Id

        public static readonly PropertyInfo<string> ParentIdProperty = RegisterProperty<string>(c => c.ParentId);
        /// <summary>
        /// Gets/Sets Parent_Id .
        /// </summary>
        [CellInfo(GroupName = "Media Info")]
        public string ParentId
        {
            get { return GetProperty<string>(ParentIdProperty); }
            set { SetProperty(ParentIdProperty, value); }
        }

        #endregion

        #region Media_Name

        public static readonly PropertyInfo<string> MediaNameProperty = RegisterProperty<string>(c => c.MediaName);
        /// <summary>
        /// Gets/Sets Media_Name .
        /// </summary>
        [CellInfo(GroupName = "Media Info")]
        public string MediaName
        {
            get { return GetProperty<string>(MediaNameProperty); }
            set { SetProperty(MediaNameProperty, value); }
        }

        #endregion

        #region Media_Type

        public static readonly PropertyInfo<string> MediaTypeProperty = RegisterProperty<string>(c => c.MediaType);
        /// <summary>
        /// Gets/Sets Media_Type .
        /// </summary>
        [CellInfo(GroupName = "Media Info")]
        public string MediaType
        {
            get { return GetProperty<string>(MediaTypeProperty); }
            set { SetProperty(MediaTypeProperty, value); }
        }

        #endregion

        #region Descriptn

        public static readonly PropertyInfo<string> DescriptnProperty = RegisterProperty<string>(c => c.Descriptn);
        /// <summary>
        /// Gets/Sets Descriptn .
        /// </summary>
        [CellInfo(GroupName = "Media Info")]
        public string Descriptn
        {
            get { return GetProperty<string>(DescriptnProperty); }
            set { SetProperty(DescriptnProperty, value); }
        }

        #endregion

        #region Url

        /// <summary>
        /// Url is the one property here that carries a Rule attribute with Required set;
        /// DataPortal_Create sets it to an empty string before checking rules.
        /// </summary>
        public static readonly PropertyInfo<string> UrlProperty = RegisterProperty<string>(c => c.Url);
        /// <summary>
        /// Gets/Sets Url .
        /// </summary>
        [CellInfo(GroupName = "Media Info")]
        [Rule(Required = true)]
        public string Url
        {
            get { return GetProperty<string>(UrlProperty); }
            set { SetProperty(UrlProperty, value); }
        }

        #endregion

        #region Updated

        /// <summary>
        /// Stored as a SmartDate with an empty default and exposed as its Text; the database column
        /// is an int that LoadPropertyConvert turns into the SmartDate.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, "", new SmartDate());
        [CellInfo(Hidden = true)]
        public string Updated
        {
            get { return GetProperty(UpdatedProperty).Text; }
            // The private setter only loads values on create or fetch; what is written to UPDATED
            // on save is always today's date from AddInsertParameters, not this value.
            private set { LoadPropertyConvert(UpdatedProperty, value); }

        }
        #endregion

        #region UpdatedBy

        /// <summary>
        /// Stamped with Ctx.UserInfo.CurrentUserCode on every insert and update rather than taken
        /// from this property.
        /// </summary>
        public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);
        [CellInfo(Hidden = true)]
        public string UpdatedBy
        {
            get { return GetProperty(UpdatedByProperty); }
            private set { LoadProperty(UpdatedByProperty, value); }

        }
        #endregion
        #endregion

         #region ToString


        /// <summary>
        ///  Returns the Line_No.
        /// </summary>
        /// <returns><see cref="LineNo"/>.</returns>
        public override string ToString()
        {
            return LineNo.TrimEnd();
        }

        #endregion

        #endregion

        #region Table Info implementation

        /// <summary>
        /// Code is the line number, Description the description, and Lookup joins type and name
        /// with a dot, e.g. type "IMG" and name "logo" give "IMG.logo".
        /// </summary>
        string IInfo.Code => LineNo;

        string IInfo.Description => Descriptn;

        string IInfo.Lookup => $"{MediaType}.{MediaName}";

        /// <summary>
        /// Status is always empty on the editable object, while MEDIAInfo reports the URL here.
        /// </summary>
        string IInfo.Status => "";


        #endregion


        #region IDocLink 

        string IDocLink.GetDocLinkRef()
        {
            return $"{((IDocLink)this).GetDocType()}#{LineNo}";
        }

        string IDocLink.GetDocType()
        {
            // The document type is derived from the runtime type through ToEditableClassName and
            // Leaf, not stored on the row.
            return this.GetType().ToEditableClassName().Leaf();
        }

        #endregion

        #region AddSharedCommonRules


        /// <summary>
        /// Called at the end of AddBusinessRules, so any rule added here runs on top of the
        /// schema-driven ones.
        /// </summary>
        private void AddSharedCommonRules()
        {

        }

        #endregion

        #region AddBusinessRules

        protected override void AddBusinessRules()
        {
            base.AddBusinessRules();
            // Rules come from the field metadata in ClassSchema<MEDIA>: each field marked required
            // gets a Required rule, and each field with a non-empty regex pattern gets a
            // RegExMatch rule; one field can get both.
            foreach (Field _field in ClassSchema<MEDIA>._fieldList.Values)
            {
                if (_field.Required)
                {
                    // The property is looked up by name in the field manager, so a schema field
                    // name must match a registered property name.
                    BusinessRules.AddRule(new Required(FieldManager.GetRegisteredProperty(_field.PropertyName)));
                }
                if (!string.IsNullOrEmpty(_field.RegexPattern))
                {
                    BusinessRules.AddRule(new RegExMatch(FieldManager.GetRegisteredProperty(_field.PropertyName), _field.RegexPattern));
                }

            }
            AddSharedCommonRules();
        }
 
        #endregion

        #region Factory Methods

        /// <summary>
        /// Looked up on every call rather than cached, so new objects and criteria always take the
        /// entity code current at that moment.
        /// </summary>
        static string GetDTB() => Ctx.EntityInfo.GetMasterEntityCode(typeof(MEDIA));


        #region New Methods


        /// <summary>
        /// Parameterless create reached by the DataPortal.Create&lt;MEDIA&gt;() calls in the API
        /// paths; it only sets the entity code, and all other properties keep their registered
        /// defaults.
        /// </summary>
        [Create]
        [RunLocal]
        private void Create()
        {

            DTB = GetDTB();
        }
        /// <summary>
        /// Factory method. Creates a new <see cref="MEDIA"/> object, if same<see cref="MEDIA"/> object exists will throws an Exception.
        /// </summary>
        /// <returns>The new <see cref="MEDIA"/> object.</returns>
        public async static Task<MEDIA> NewMEDIAAsync(string pLineNo)
        {
            // On the API path the local existence check is skipped and the criteria go straight to
            // the REST create.
            if (Ctx.AppConfig.UseAPIDataPortal(typeof(MEDIA)))
            {
                return await APIDataPortalCreateAsync(new Criteria(pLineNo));
            }
            // An empty line number makes ExistsAsync return false, so it never blocks creation
            // here.
            if (await ExistsAsync(pLineNo))
            {
                ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(typeof(MEDIA).ToString(), pLineNo));
            }
            // A synchronous create inside the async method; it ends in
            // DataPortal_Create(Criteria), which fills empty values and checks rules.
            return  DataPortal.Create<MEDIA>(new Criteria(pLineNo));
        }

        #endregion

        #region Get Methods

        /// <summary>
        /// Factory method. Loads a <see cref="MEDIA"/> object, based on given parameters.
        /// </summary>
        /// <param name="pLineNo">The LineNo parameter of the MEDIA to fetch.</param>
        /// <returns>A reference to the fetched <see cref="MEDIA"/> object.</returns>
        public async static Task<MEDIA> GetMEDIAAsync(string pLineNo)
        {
            // The API path returns null when the response carries no data, so callers must handle
            // a null result.
            if (Ctx.AppConfig.UseAPIDataPortal(typeof(MEDIA)))
            {
                return await APIDataPortalFetchAsync(new Criteria(pLineNo));
            }
            // Locally this reaches DataPortal_Fetch; when no row matches, the object keeps its
            // default values instead of being null.
            return await DataPortal.FetchAsync<MEDIA>(new Criteria(pLineNo));
        }
  
        #endregion

        #region Delete Methods

        /// <summary>
        /// Factory method. Deletes a <see cref="MEDIA"/> object, based on given parameters.
        /// </summary>
        /// <param name="pLineNo">The LineNo parameter of the MEDIA to delete.</param>
        /// <returns>The key of the deleted <see cref="MEDIA"/> object.</returns>
        public async static Task<string> DeleteMEDIAAsync(string pLineNo)
        {
            // The return value differs by path: the API path returns the filter as parameter text,
            // or an empty string without a response, while the local path echoes pLineNo.
            if (Ctx.AppConfig.UseAPIDataPortal(typeof(MEDIA)))
            {
                return await APIDataPortalDeleteAsync(new Criteria(pLineNo));
            }
            await DataPortal.DeleteAsync<MEDIA>(new Criteria(pLineNo));
            return pLineNo;
        }

        #endregion

        #region Exists
        /// <summary>
        /// Checks if the <see cref="MEDIA"/> object already exists.
        /// </summary>
        /// <param name="pLineNo">The LineNo of the MEDIA to check.</param>
        /// <returns>A value indicating if the given Line_No exists.</returns>
        public async static Task<bool> ExistsAsync(string pLineNo)
        {

            // A null or empty key counts as not existing and sends no query.
            if (string.IsNullOrEmpty(pLineNo))
            {
                return false;
            }

            // The key is converted to an integer before it goes into the SQL text; the same
            // statement is sent either to the REST scalar endpoint or to the local commander, and
            // any count above zero means the row exists.
            var sql= "SELECT COUNT(*) FROM pbs_CRM_MEDIA_" + GetDTB() +" WHERE  LINE_NO = " + pLineNo.ToInteger() ;
            if (Ctx.AppConfig.UseAPIDataPortal(typeof(MEDIA)))
            {
                return (await RESTDataPortal.GetScalarIntegerAsync(sql)) > 0;

            }

            return (await SQLCommander.GetScalarIntegerAsync(sql, "")) > 0;
        }
        #endregion 
                
        #region Save
        /// <summary>
        /// Saves the  <see cref="MEDIA"/> Object.
        /// </summary>
        public async Task<IEditable> SaveBOAsync()
        {
            // An unchanged object is stopped first, then one that is not savable (such as one with
            // broken rules), each through a business-rule stop.
            if (!IsDirty)
            {
                ExceptionThower.BusinessRuleStop(ResStrConst.NotDirty(this));
            }
            if (!IsSavable)
            {
                ExceptionThower.BusinessRuleStop( ResStrConst.NotSavable(this));
            }

            // Commits pending edit levels before saving, because CSLA refuses to save an object
            // that still has an open edit session.
            ApplyEdit();

            // Callers must use the returned object, since both paths can hand back a different
            // instance from this one.
            MEDIA ret = this;
     
            if (Ctx.AppConfig.UseAPIDataPortal(typeof(MEDIA)))
            {
                // When the API response carries data, a fresh server copy replaces this instance;
                // otherwise this same object comes back.
                ret = await APIDataPortalPostAsync(this);

            }else
            {
                // The local save goes through the data portal, which calls DataPortal_Insert for a
                // new object and DataPortal_Update for an existing one.
                ret = await base.SaveAsync();
            }

            // In batch saving mode the cached MEDIAInfoList is left as is; otherwise every save
            // clears it so lists reload the changed row.
            if(!Ctx.IsBatchSavingMode )
            {
                MEDIAInfoList.InvalidateCache();
            }
            return ret;
        }
        #endregion

        #region Clone
        /// <summary>
        /// Create a copy of <see cref="MEDIA"/> Object.
        /// </summary>
        public Task<MEDIA> CopyBOAsync(string pLineNo)
        {
            // The clone takes the current entity code and the given line number and is marked new,
            // so its next save inserts a row. Its rules are rechecked and edits applied before it
            // is returned as an already completed task.
            var r = Clone();
            r.DTB = Ctx.EntityInfo.GetMasterEntityCode(typeof(MEDIA));
            r.LineNo = pLineNo;
            r.MarkNew();
            r.BusinessRules.CheckRules();
            r.ApplyEdit();
            return Task.FromResult(r);
        }

        #endregion
        #region API Fetch
        /// <summary>
        /// Starts from a locally created empty object so that a usable object comes back even when
        /// the REST create returns no data; either way the result is marked new so its first save
        /// inserts.
        /// </summary>
        private static async Task<MEDIA> APIDataPortalCreateAsync(Criteria criteria)
        {
            var ret = DataPortal.Create<MEDIA>();
            var rd = await RESTDataPortal.CreateAsync(APICommand, criteria.GetFilter()); ;
            if (rd != null && rd.Data != null)
            {
                ret = Fetch(rd.Data);
            }
            ret.MarkNew();
            return ret;
        }

        /// <summary>
        /// A found row is marked old so its next save is an update; a response without data gives
        /// null.
        /// </summary>
        private static async Task<MEDIA> APIDataPortalFetchAsync(Criteria criteria)
        {
            var rd = await RESTDataPortal.FetchAsync<APIBOReader>(APICommand, criteria.GetFilter());
            if (rd != null && rd.Data != null)
            {
                var ret = Fetch(rd.Data);
                ret.MarkOld();
                return ret;
            }
            return null;
        }

        /// <summary>
        /// Shared by the API paths: creates an object through the parameterless create, then copies
        /// the dictionary values into its properties through the serializer.
        /// </summary>
        private static MEDIA Fetch(Dictionary<string, object> pDic)
        {
            var ret = DataPortal.Create<MEDIA>();
            JsonSerialization.PopulateObjectData(ret, pDic);
            return ret;
        }
        #endregion

        #region API Post

        /// <summary>
        /// On success it shows the server message and returns the server copy marked old; without
        /// response data no alert is shown and the caller gets the original object back.
        /// </summary>
        private async static Task<MEDIA> APIDataPortalPostAsync(Csla.Core.BusinessBase pBO)
        {
            var rd = await RESTDataPortal.SaveAsync(APICommand, pBO); ;
            if (rd != null && rd.Data != null)
            {
                var ret = Fetch(rd.Data);
                ret.MarkOld();
                AlertService.Alert(rd.Message);
                return ret;

            }
            return pBO as MEDIA;
        }
        #endregion

        #region API Delete
        /// <summary>
        /// A null response yields an empty string; otherwise the server message is shown and the
        /// filter is returned as parameter text.
        /// </summary>
        private static async Task<string> APIDataPortalDeleteAsync(Criteria criteria)
        {
            var rd = await RESTDataPortal.DeleteAsync(APICommand , criteria.GetFilter());
            if (rd != null)
            {
                AlertService.Alert(rd.Message);
                return criteria.GetFilter().ToParametersString();
            }
            return string.Empty;
        }
        #endregion

        #region Data Access

        /// <summary>
        /// Every column is set under BypassPropertyChecks, so no per-assignment rules or
        /// notifications run; the single CheckRules afterwards evaluates all rules at once, so a
        /// required field left empty shows as broken immediately.
        /// </summary>
        [RunLocal]
        [Create]
        private void DataPortal_Create(Criteria criteria)
        {

            using (BypassPropertyChecks)
            {
                DTB = criteria.DB;
                // criteria.LineNo is already text; the setter converts it back to an int.
                LineNo = criteria.LineNo.ToString();
                ParentId = string.Empty;
                MediaName = string.Empty;
                MediaType = string.Empty;
                Descriptn = string.Empty;
                Url = string.Empty;
                Updated = string.Empty;
                UpdatedBy = string.Empty;
            }
            BusinessRules.CheckRules();
        }


        /// <summary>
        /// Sets the entity code from the criteria before reading, so that a later update or delete
        /// targets the same table.
        /// </summary>
        private void DataPortal_Fetch(Criteria criteria)
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                DTB = criteria.DB;
                ExecuteFetch(cn, criteria);
            }
        }
        private void  ExecuteFetch(IDbConnection cn, Criteria criteria)
        {
           
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {

               // Selects every column of the row whose LINE_NO matches the criteria, from the
               // table for the criteria's entity code.
               cm.SetDBCommand(CommandType.Text, "SELECT * FROM pbs_CRM_MEDIA_" + criteria.DB + " WHERE  LINE_NO = '" + criteria.LineNo + "'");
     
                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    // Only the first row is loaded; when nothing matches, the properties keep
                    // their defaults.
                    if (dr.Read())
                    {
                        FetchObject(dr);
                    }
                }
            }

        }
        /// <summary>
        /// Shared by the data portal fetch and GetChildMEDIA. String columns are trimmed of
        /// trailing spaces, and the int UPDATED column is converted into the SmartDate.
        /// </summary>
        private void FetchObject(SafeDataReader dr)
        {
            using (BypassPropertyChecks)
            {

                LoadProperty(LineNoProperty, dr.GetInt32("LINE_NO"));
                LoadProperty(ParentIdProperty, dr.GetString("PARENT_ID").TrimEnd());
                LoadProperty(MediaNameProperty, dr.GetString("MEDIA_NAME").TrimEnd());
                LoadProperty(MediaTypeProperty, dr.GetString("MEDIA_TYPE").TrimEnd());
                LoadProperty(DescriptnProperty, dr.GetString("DESCRIPTN").TrimEnd());
                LoadProperty(UrlProperty, dr.GetString("URL").TrimEnd());
                LoadPropertyConvert(UpdatedProperty, dr.GetInt32("UPDATED"));
                LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());

            }

        }

        /// <summary>
        /// Runs for new objects on its own connection, unlike the child Insert, which writes on the
        /// connection its caller passes in.
        /// </summary>
        protected override  void DataPortal_Insert()
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                ExecuteInsert(cn);
            }
        }
        private void  ExecuteInsert(IDbConnection cn)
        {

            using (var cm = cn.CreateSQLCommand())
			{

				// The procedure name is built as pbs_CRM_MEDIA_ plus the entity code plus _Insert.
				cm.SetDBCommand(CommandType.StoredProcedure,"pbs_CRM_MEDIA_" + DTB + "_Insert");
                // LINE_NO is an output parameter: the procedure supplies the key, and it is read
                // back into LineNo afterwards, so any number set before the insert is replaced.
                cm.Parameters.AddWithValue("@LINE_NO", LineNo.ToInteger()).Direction = ParameterDirection.Output;
                AddInsertParameters(cm);
                cm.ExecuteNonQuery();
                LineNo = cm.GetReturnIdAsInteger("@LINE_NO").ToString();
			}
		}

        /// <summary>
        /// Shared by insert and update. UPDATED is always today's date through ToSunDate and
        /// UPDATED_BY is always the current user code, whatever the object holds, so every save
        /// restamps both.
        /// </summary>
        private void AddInsertParameters(IDbCommand cm)
        {

            cm.Parameters.AddWithValue("@PARENT_ID", ReadProperty(ParentIdProperty));
            cm.Parameters.AddWithValue("@MEDIA_NAME", ReadProperty(MediaNameProperty));
            cm.Parameters.AddWithValue("@MEDIA_TYPE", ReadProperty(MediaTypeProperty));
            cm.Parameters.AddWithValue("@DESCRIPTN", ReadProperty(DescriptnProperty));
            cm.Parameters.AddWithValue("@URL", ReadProperty(UrlProperty));
            cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
            cm.Parameters.AddWithValue("@UPDATED_BY", Ctx.UserInfo.CurrentUserCode );

        }
        /// <summary>
        /// Runs for existing dirty objects on its own connection, in the same way as the insert.
        /// </summary>
        protected override  void DataPortal_Update()
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                ExecuteUpdate(cn);
            }
        }
        private void ExecuteUpdate(IDbConnection cn)
        {

            using (var cm = cn.CreateSQLCommand())
			{
				cm.SetDBCommand(CommandType.StoredProcedure, "pbs_CRM_MEDIA_" + DTB + "_Update");
                // Here LINE_NO is an input that selects the row to change, and the remaining
                // parameters come from AddInsertParameters.
                cm.Parameters.AddWithValue("@LINE_NO", LineNo.ToInteger());
                AddInsertParameters(cm);
                cm.ExecuteNonQuery();
			}
		}


        /// <summary>
        /// Deletes by the criteria's entity code and line number on a fresh connection, without
        /// loading the object first.
        /// </summary>
        private void DataPortal_Delete(Criteria criteria)
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                using (var cm = cn.CreateSQLCommand())
                {
                    cm.CommandText = "DELETE FROM pbs_CRM_MEDIA_" + criteria.DB + " WHERE LINE_NO = '" + criteria.LineNo + "'";
                    cm.ExecuteNonQuery();
                }
            }
        }
        #endregion

        #region Child Methods

        /// <summary>
        /// Lets a parent re-run all rules on this child, for example before saving the whole set.
        /// </summary>
        internal void CheckRules()
        {
            BusinessRules.CheckRules();
        }

        /// <summary>
        /// A new child takes the current entity code and its parent id. The parent id goes through
        /// SetProperty, so rules and calculations run and the child is dirty; MarkAsChild means it
        /// is saved through its parent rather than on its own.
        /// </summary>
        internal static MEDIA NewChildMEDIA(string pParentId)
        {
            var child = DataPortal.CreateChild<MEDIA>();
            child.DTB = GetDTB();
            child.ParentId = pParentId;
            child.MarkAsChild();
            return child;
        }

        /// <summary>
        /// Builds a child from the row the caller's reader is already positioned on, and marks it
        /// old so its next save is an update rather than an insert.
        /// </summary>
        internal static MEDIA GetChildMEDIA(SafeDataReader dr, bool SuppressValidation)
        {
            var child = DataPortal.CreateChild<MEDIA>();
            child.DTB = GetDTB();
            child.FetchObject(dr);
            child.MarkAsChild(); child.MarkOld();
            return child;
        }

        /// <summary>
        /// A new child has no row in the table yet, so there is nothing to delete.
        /// </summary>
        internal void DeleteSelf(IDbConnection cn)
        {
            if (IsNew)
            {
                return;
            }
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                cm.CommandText = "DELETE FROM pbs_CRM_MEDIA_" + DTB + " WHERE LINE_NO = " + LineNo + " ";
                cm.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Only dirty children are written; MarkOld afterwards clears the dirty flag so that later
        /// saves update the row instead of inserting it again.
        /// </summary>
        internal void Insert(IDbConnection cn)
        {
            if (!IsDirty)
            {
                return;
            }
            ExecuteInsert(cn);
            MarkOld();
        }

        /// <summary>
        /// A clean child is skipped, and after the update MarkOld resets its state so the same
        /// changes are not written twice.
        /// </summary>
        internal void Update(IDbConnection cn)
        {
            if (!IsDirty)
            {
                return;
            }
            ExecuteUpdate(cn);
            MarkOld();
        }

        #endregion

        #endregion

        #region Criteria

        /// <summary>
        /// Criteria for <see cref="MEDIA"/> Object.
        /// </summary>
        [Serializable]
        private class Criteria : CRB<Criteria>
        {
 
            #region LineNo
            /// <summary>
            /// Stored as an int like MEDIA.LineNo and exposed as text, so the filter and SQL always
            /// receive the converted number.
            /// </summary>
            public string LineNo
            {
                get { return ReadProperty(LineNoProperty).ToString(); }
                private set { LoadProperty(LineNoProperty, value.ToInteger()); }
            }
            public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
            #endregion

            /// <summary>
            /// Captures the entity code when the criteria is built, so every handler uses the table
            /// chosen at the time of the request.
            /// </summary>
            internal Criteria(string pLineNo)
            {
                DB = Ctx.EntityInfo.GetMasterEntityCode(typeof(MEDIA));
                LineNo = pLineNo;
            }

            /// <summary>
            /// Keys are compared case-insensitively, so "lineno" also finds the single LineNo
            /// entry.
            /// </summary>
            internal Dictionary<string, string> GetFilter()
            {
                var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                          
                d.Add("LineNo", LineNo.ToString());

                return d;
            }
            /// <summary>
            ///  Returns the LineNo.
            /// </summary>
            /// <returns><see cref="LineNo"/>.</returns>
            public override string ToString()
            {
                return LineNo.TrimEnd(); 
            }
        }
        #endregion

 

    }

}
