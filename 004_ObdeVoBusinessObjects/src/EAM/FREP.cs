/*
 * Loads a work or fault report row from pbs_RFMSC, where reports are tagged FRP, and copies it to
 * and from a local SQLite store through ISupportLocalStorage. GetFREPAsync reads from the main
 * database under the master entity code. The local-storage methods use the current BE code
 * instead, so one Fetch serves both connections. A missing row leaves a new object that carries
 * only the requested code. In the same file, WOTInfoList caches the rows of the work-order type
 * table as RowInfo items until InvalidateCache. Everything runs synchronously, and each task is
 * returned already completed.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Csla;
using Csla.Data;
using JALRATO.CORE;
using JALRATO.Database;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;

namespace JALRATO.BO.EAM
{
    /// <summary>
    /// A work/fault report (kept in pbs_RFMSC as 'FRP'); a hand-over check item takes it into the local store with itself.
    /// </summary>
    [Serializable]
    public class FREP : EBO<FREP>, ISupportLocalStorage
    {
        /// <summary>
        /// The table tag that sets reports apart from other record kinds in pbs_RFMSC. Both the
        /// main and the local store use it.
        /// </summary>
        private const string PBS_TB = "FRP";

        public static readonly PropertyInfo<string> CodeProperty = RegisterProperty<string>(c => c.Code, string.Empty);
        public string Code
        {
            get { return GetProperty(CodeProperty); }
            // The private setter uses LoadProperty, so assigning Code in Fetch does not mark the
            // object dirty.
            private set { LoadProperty(CodeProperty, value); }
        }

        public static readonly PropertyInfo<string> LookupProperty = RegisterProperty<string>(c => c.Lookup, string.Empty);
        public string Lookup => GetProperty(LookupProperty);

        /// <summary>The report's data as stored (compressed XML)</summary>
        public static readonly PropertyInfo<string> DataProperty = RegisterProperty<string>(c => c.Data, string.Empty);
        /// <summary>
        /// Kept as text exactly as stored. It is not unpacked here and is copied unchanged to the
        /// local store.
        /// </summary>
        public string Data => GetProperty(DataProperty);

        public override string ToString() => Code;

        [RunLocal]
        [Create]
        private void Create()
        { }

        public static Task<FREP> GetFREPAsync(string pCode)
        {
            var bo = DataPortal.Create<FREP>();
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                bo.Fetch(cn, Ctx.EntityInfo.GetMasterEntityCode(typeof(FREP)), pCode);
            }
            return Task.FromResult(bo);
        }

        private void Fetch(IDbConnection cn, string pDB, string pCode)
        {
            // The command is built from the database code, the FRP tag and the report code. Only
            // the first row read is used.
            using (var cm = cn.Get_RFMSCFetchCommand(pDB, PBS_TB, pCode))
            using (var dr = new SafeDataReader(cm.ExecuteReader()))
            {
                // Code is set before the read, so an object for a report that does not exist still
                // carries the code that was asked for.
                Code = pCode;
                if (dr.Read())
                {
                    LoadProperty(LookupProperty, dr.GetString("LOOKUP").TrimEnd());
                    // PSM_DATA is not trimmed, unlike LOOKUP, so the stored data stays exactly as
                    // it was.
                    LoadProperty(DataProperty, dr.GetString("PSM_DATA"));
                    // The object is marked old only when a row was found. Otherwise it stays new,
                    // the state DataPortal.Create gave it.
                    MarkOld();
                }
            }
        }

        Task ISupportLocalStorage.CopyToLocalStorageAsync()
        {
            using (var cn = SqliteProvider.GetConnection())
            using (var cm = cn.Get_pbs_RFMSC_InsertUpdateCommand())
            {
                // Local rows are keyed by the current BE code, the same key that
                // FetchFromLocalStorageAsync and DeleteInLocalStorageAsync use.
                cm.Parameters.AddWithValue("@PBS_DB", Ctx.EntityInfo.CurrentBECode);
                cm.Parameters.AddWithValue("@PBS_TB", PBS_TB);
                cm.Parameters.AddWithValue("@KEY_FIELDS", Code);
                cm.Parameters.AddWithValue("@LOOKUP", Lookup);
                // UPDATED holds today's date converted with ToSunDate.
                cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
                cm.Parameters.AddWithValue("@PSM_DATA", Data);
                cm.ExecuteNonQuery();
            }
            return Task.CompletedTask;
        }

        Task<ISupportLocalStorage> ISupportLocalStorage.FetchFromLocalStorageAsync(string pObjectId)
        {
            var bo = DataPortal.Create<FREP>();
            using (var cn = SqliteProvider.GetConnection())
            {
                // The same Fetch as the main database uses, run on the SQLite connection with the
                // local key.
                bo.Fetch(cn, Ctx.EntityInfo.CurrentBECode, pObjectId);
            }
            return Task.FromResult<ISupportLocalStorage>(bo);
        }

        Task ISupportLocalStorage.DeleteInLocalStorageAsync(string pObjectId)
        {
            using (var cn = SqliteProvider.GetConnection())
            using (var cm = cn.Get_RFMSC_DeleteCommand(Ctx.EntityInfo.CurrentBECode, PBS_TB, pObjectId))
            {
                cm.ExecuteNonQuery();
            }
            return Task.CompletedTask;
        }
    }

    /// <summary>The work-order types (WOT, kept in pbs_RFMSC as 'EWT'), cached until a WOT is saved or deleted.</summary>
    [Serializable]
    public class WOTInfoList : ReadOnlyListBase<WOTInfoList, RowInfo>
    {
        /// <summary>
        /// The cached list and the entity code it was loaded for. Both are static, so every caller
        /// shares them.
        /// </summary>
        [NonSerialized]
        private static WOTInfoList _list;
        private static string _DTB = string.Empty;

        public static WOTInfoList GetInfoList()
        {
            string dtb = Ctx.EntityInfo.GetMasterEntityCode(typeof(WOT));
            // The cached list is returned only while the master entity code is the same as when it
            // was loaded.
            if (_list != null && _DTB == dtb) return _list;
            // The list is writable only while it is filled and is closed again before it is
            // stored.
            var list = new WOTInfoList { IsReadOnly = false };
            using (var cn = ConnectionFactory.GetDBConnection(true))
            using (var cm = cn.Get_RFMSC_FetchAllCommand(dtb, WOT.PBS_TB))
            using (var dr = cm.ExecuteReader())
            {
                while (dr.Read()) list.Add(new RowInfo(dr));
            }
            list.IsReadOnly = true;
            // Cache state changes only after a successful read. If the fetch throws, the previous
            // _list and _DTB stay as they were.
            _DTB = dtb;
            return _list = list;
        }

        public static void InvalidateCache()
        {
            // The next GetInfoList call reads the table again.
            _list = null;
        }
    }
}
