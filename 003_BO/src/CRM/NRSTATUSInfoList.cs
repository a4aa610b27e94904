using System;
using System.Data;
using Csla;
using Csla.Data;
using JALRATO.CORE;
using JALRATO.Database;
using JALRATO.Helper.Extension;

namespace JALRATO.BO.CRM
{
    /// <summary>The notification read statuses of the current company (cached until a <see cref="NRSTATUS"/> is saved).</summary>
    [Serializable]
    public class NRSTATUSInfoList : ReadOnlyListBase<NRSTATUSInfoList, NRSTATUSInfo>
    {
        [NonSerialized] private static NRSTATUSInfoList _list;
        private static string _DTB = string.Empty;

        [RunLocal]
        [Create]
        private void Create() { }

        public static NRSTATUSInfoList GetInfoList()
        {
            var dtb = Ctx.EntityInfo.GetMasterEntityCode(typeof(NRSTATUS));
            if (_list == null || _DTB != dtb)
            {
                _DTB = dtb;
                _list = DataPortal.Fetch<NRSTATUSInfoList>(new Criteria { DB = dtb });
            }
            return _list;
        }

        internal static void InvalidateCache()
        {
            _list = null;
        }

        private void DataPortal_Fetch(Criteria criteria)
        {
            RaiseListChangedEvents = false;
            IsReadOnly = false;
            using (var cn = ConnectionFactory.GetDBConnection(true))
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                cm.SetDBCommand(CommandType.Text, "SELECT * FROM pbs_CRM_NREADSTATUS_" + criteria.DB);
                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                    while (dr.Read()) Add(NRSTATUSInfo.GetNRSTATUSInfo(dr));
            }
            IsReadOnly = true;
            RaiseListChangedEvents = true;
        }

        [Serializable]
        private class Criteria : CRB<Criteria> { }
    }
}
