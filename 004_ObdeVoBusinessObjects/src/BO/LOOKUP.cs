/*
 * An editable lookup row keyed by company code, category and code, carrying four text fields.
 * Factory methods pass a Criteria through the data portal to the create, fetch and delete
 * handlers. Saving and deleting drop the cached list of that category in LOOKUPInfoList. The same
 * insert, fetch and delete routines also run against a local SQLite connection through
 * ISupportLocalStorage, keyed there by the current business entity code rather than the master
 * entity code.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Csla;
using Csla.Data;
using JALRATO.CORE;
using JALRATO.Database;
using JALRATO.Helper;
using JALRATO.Helper.Exceptions;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;

namespace JALRATO.BO
{
    /// <summary>
    /// A lookup value (pbs_LOOKUP: company, category, code), e.g. the hand-over staff (CRM_RESRC) or the hand-over statuses.
    /// </summary>
    [Serializable]
    [DB(TableName = "pbs_LOOKUP")]
    public class LOOKUP : EBO<LOOKUP>, IEditable, ISupportLocalStorage
    {
        /// <summary>
        /// The company code is private and accessed through ReadProperty and LoadProperty, so it is
        /// set only by the create, fetch and local-storage paths.
        /// </summary>
        public static readonly PropertyInfo<string> DTBProperty = RegisterProperty<string>(c => c.DTB, string.Empty);
        private string DTB
        {
            get { return ReadProperty(DTBProperty); }
            set { LoadProperty(DTBProperty, value); }
        }

        public static readonly PropertyInfo<string> LookupCategoryProperty = RegisterProperty<string>(c => c.LookupCategory, string.Empty);
        /// <summary>
        /// Category and code have private setters. They are set only from a Criteria on create or
        /// fetch, so a loaded object keeps its key.
        /// </summary>
        public string LookupCategory
        {
            get { return GetProperty(LookupCategoryProperty); }
            private set { LoadProperty(LookupCategoryProperty, value); }
        }

        public static readonly PropertyInfo<string> CodeProperty = RegisterProperty<string>(c => c.Code, string.Empty);
        public string Code
        {
            get { return GetProperty(CodeProperty); }
            private set { LoadProperty(CodeProperty, value); }
        }

        public static readonly PropertyInfo<string> DescriptnProperty = RegisterProperty<string>(c => c.Descriptn, string.Empty);
        public string Descriptn
        {
            get { return GetProperty(DescriptnProperty); }
            // A null is stored as an empty string, so the insert parameters always carry a value.
            // The other text fields do the same.
            set { SetProperty(DescriptnProperty, value ?? string.Empty); }
        }

        public static readonly PropertyInfo<string> Descriptn1Property = RegisterProperty<string>(c => c.Descriptn1, string.Empty);
        public string Descriptn1
        {
            get { return GetProperty(Descriptn1Property); }
            set { SetProperty(Descriptn1Property, value ?? string.Empty); }
        }

        public static readonly PropertyInfo<string> StatusProperty = RegisterProperty<string>(c => c.Status, string.Empty);
        public string Status
        {
            get { return GetProperty(StatusProperty); }
            set { SetProperty(StatusProperty, value ?? string.Empty); }
        }

        public static readonly PropertyInfo<string> LookupAltProperty = RegisterProperty<string>(c => c.LookupAlt, string.Empty);
        public string LookupAlt
        {
            get { return GetProperty(LookupAltProperty); }
            set { SetProperty(LookupAltProperty, value ?? string.Empty); }
        }

        public override string ToString()
        {
            return Code;
        }

        /// <summary>
        /// Master entity code for the LOOKUP type. Every server-side key in this class uses it.
        /// </summary>
        private static string GetDTB() { return Ctx.EntityInfo.GetMasterEntityCode(typeof(LOOKUP)); }

        #region Factory Methods

        /// <summary>
        /// A create without criteria sets only DTB; category and code stay empty.
        /// </summary>
        [RunLocal]
        [Create]
        private void Create()
        {
            DTB = GetDTB();
        }

        public static async Task<LOOKUP> NewLOOKUPAsync(string pCategory, string pCode)
        {
            // A key already in the table goes to BusinessRuleStop with an already-exists message
            // before any object is created.
            if (await ExistsAsync(pCategory, pCode))
            {
                ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(typeof(LOOKUP).ToString(), pCode));
            }
            return await DataPortal.CreateAsync<LOOKUP>(new Criteria { DB = GetDTB(), LookupCategory = pCategory, Code = pCode });
        }

        public static Task<LOOKUP> GetLOOKUPAsync(string pCategory, string pCode)
        {
            // A key with no row still yields an object: ExecuteFetch sets category and code and
            // leaves the text fields empty.
            return DataPortal.FetchAsync<LOOKUP>(new Criteria { DB = GetDTB(), LookupCategory = pCategory, Code = pCode });
        }

        public static async Task DeleteLOOKUPAsync(string pCategory, string pCode)
        {
            await DataPortal.DeleteAsync<LOOKUP>(new Criteria { DB = GetDTB(), LookupCategory = pCategory, Code = pCode });
            // Runs after the row is deleted, so the next read of the category no longer includes
            // it.
            LOOKUPInfoList.InvalidateCategoryCache(pCategory);
        }

        public static async Task<bool> ExistsAsync(string pCategory, string pCode)
        {
            // A null or empty code counts as absent without a query, so NewLOOKUPAsync skips its
            // duplicate check for such a code.
            if (string.IsNullOrEmpty(pCode)) return false;
            // The values are placed inside the SQL text with each single quote doubled, e.g. it's
            // becomes it''s.
            return await SQLCommander.GetScalarIntegerAsync("SELECT COUNT(*) FROM pbs_LOOKUP WHERE DTB='" + GetDTB().Replace("'", "''")
                + "' AND CATEGORY='" + pCategory.Replace("'", "''") + "' AND CODE='" + pCode.Replace("'", "''") + "'") > 0;
        }

        public async Task<IEditable> SaveBOAsync()
        {
            // Nothing is saved when the object is unchanged or not savable. ApplyEdit then commits
            // any open edit level before the save.
            if (!IsDirty) ExceptionThower.BusinessRuleStop(ResStrConst.NotDirty(this));
            if (!IsSavable) ExceptionThower.BusinessRuleStop(ResStrConst.NotSavable(this));
            ApplyEdit();
            // The saved object is the one SaveAsync returns, and it is what this method hands
            // back.
            var saved = await SaveAsync();
            // In batch saving mode the category cache is left as it is here.
            if (!Ctx.IsBatchSavingMode) LOOKUPInfoList.InvalidateCategoryCache(LookupCategory);
            return saved;
        }

        #endregion

        #region Data Access

        [RunLocal]
        [Create]
        private void DataPortal_Create(Criteria criteria)
        {
            // The key comes only from the criteria. CheckRules then evaluates the business rules
            // on the new object.
            DTB = criteria.DB;
            LookupCategory = criteria.LookupCategory;
            Code = criteria.Code;
            BusinessRules.CheckRules();
        }

        private void DataPortal_Fetch(Criteria criteria)
        {
            // DTB is set here, not in ExecuteFetch, so the local-storage fetch gets its DTB from
            // DataPortal_Create instead.
            DTB = criteria.DB;
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                ExecuteFetch(cn, criteria);
            }
        }

        private void ExecuteFetch(IDbConnection cn, Criteria criteria)
        {
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                cm.SetDBCommand(CommandType.Text, "SELECT * FROM pbs_LOOKUP WHERE DTB=@DTB AND CATEGORY=@CATEGORY AND CODE=@CODE");
                cm.Parameters.AddWithValue("@DTB", criteria.DB);
                cm.Parameters.AddWithValue("@CATEGORY", criteria.LookupCategory);
                cm.Parameters.AddWithValue("@CODE", criteria.Code);
                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    // Category and code are set even when no row matches, which is why a fetch of
                    // a missing key still returns a keyed object.
                    LookupCategory = criteria.LookupCategory;
                    Code = criteria.Code;
                    if (dr.Read())
                    {
                        // TrimEnd removes trailing spaces from the stored text.
                        LoadProperty(DescriptnProperty, dr.GetString("DESCRIPTN").TrimEnd());
                        LoadProperty(Descriptn1Property, dr.GetString("DESCRIPTN1").TrimEnd());
                        LoadProperty(StatusProperty, dr.GetString("STATUS").TrimEnd());
                        LoadProperty(LookupAltProperty, dr.GetString("LOOKUP_ALT").TrimEnd());
                    }
                }
            }
        }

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
                // SetDBCommand turns the command into a call of the stored procedure
                // pbs_LOOKUP_InsertUpdate. DataPortal_Update uses the same path, so the procedure
                // receives the full row whether the object is new or old.
                cm.SetDBCommand(CommandType.StoredProcedure, "pbs_LOOKUP_InsertUpdate");
                cm.Parameters.AddWithValue("@DTB", DTB);
                cm.Parameters.AddWithValue("@CATEGORY", LookupCategory);
                cm.Parameters.AddWithValue("@CODE", Code);
                cm.Parameters.AddWithValue("@DESCRIPTN", ReadProperty(DescriptnProperty));
                cm.Parameters.AddWithValue("@DESCRIPTN1", ReadProperty(Descriptn1Property));
                cm.Parameters.AddWithValue("@STATUS", ReadProperty(StatusProperty));
                cm.Parameters.AddWithValue("@LOOKUP_ALT", ReadProperty(LookupAltProperty));
                // Stamps the row with today's date as ToSunDate and the current user's code.
                cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
                cm.Parameters.AddWithValue("@UPDATED_BY", Ctx.UserInfo.CurrentUserCode);
                cm.ExecuteNonQuery();
            }
        }

        protected override void DataPortal_Update()
        {
            DataPortal_Insert();
        }

        private void DataPortal_Delete(Criteria criteria)
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                // The static Delete is shared with DeleteInLocalStorageAsync, which passes a
                // SQLite connection instead.
                Delete(cn, criteria);
            }
        }

        private static void Delete(IDbConnection cn, Criteria criteria)
        {
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                cm.CommandText = "DELETE FROM pbs_LOOKUP WHERE DTB=@DTB AND CATEGORY=@CATEGORY AND CODE=@CODE";
                cm.Parameters.AddWithValue("@DTB", criteria.DB);
                cm.Parameters.AddWithValue("@CATEGORY", criteria.LookupCategory);
                cm.Parameters.AddWithValue("@CODE", criteria.Code);
                cm.ExecuteNonQuery();
            }
        }

        #endregion

        #region ISupportLocalStorage

        Task ISupportLocalStorage.CopyToLocalStorageAsync()
        {
            // Overwrites this object's DTB with the current business entity code, so the object
            // keeps that code after the copy.
            DTB = Ctx.EntityInfo.CurrentBECode;
            using (var cn = SqliteProvider.GetConnection())
            {
                ExecuteInsert(cn);
            }
            return Task.CompletedTask;
        }

        Task<ISupportLocalStorage> ISupportLocalStorage.FetchFromLocalStorageAsync(string pObjectId)
        {
            // The category comes from this instance and the code from the argument, so the
            // instance it is called on must already have the right category.
            var criteria = new Criteria { DB = Ctx.EntityInfo.CurrentBECode, LookupCategory = LookupCategory, Code = pObjectId };
            // Create with criteria runs DataPortal_Create, which sets the key and DTB.
            // ExecuteFetch then loads the text fields from SQLite, and MarkOld flags the object as
            // existing, so its next save goes through DataPortal_Update.
            var bo = DataPortal.Create<LOOKUP>(criteria);
            using (var cn = SqliteProvider.GetConnection())
            {
                bo.ExecuteFetch(cn, criteria);
            }
            bo.MarkOld();
            return Task.FromResult<ISupportLocalStorage>(bo);
        }

        Task ISupportLocalStorage.DeleteInLocalStorageAsync(string pObjectId)
        {
            using (var cn = SqliteProvider.GetConnection())
            {
                // Deletes the row keyed by the current business entity code, this instance's
                // category and the given code.
                Delete(cn, new Criteria { DB = Ctx.EntityInfo.CurrentBECode, LookupCategory = LookupCategory, Code = pObjectId });
            }
            return Task.CompletedTask;
        }

        #endregion

        /// <summary>
        /// Adds category and code to CRB's DB, which together form the full three-part key.
        /// </summary>
        [Serializable]
        private class Criteria : CRB<Criteria>
        {
            public static readonly PropertyInfo<string> LookupCategoryProperty = RegisterProperty<string>(c => c.LookupCategory, "");
            public string LookupCategory
            {
                get { return ReadProperty(LookupCategoryProperty); }
                set { LoadProperty(LookupCategoryProperty, value); }
            }

            public static readonly PropertyInfo<string> CodeProperty = RegisterProperty<string>(c => c.Code, "");
            public string Code
            {
                get { return ReadProperty(CodeProperty); }
                set { LoadProperty(CodeProperty, value); }
            }
        }
    }
}
