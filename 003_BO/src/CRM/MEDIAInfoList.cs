using System;
using System.Data;
using Csla;
using Csla.Data;
using JALRATO.CORE;
using JALRATO.Database;
using JALRATO.Helper.Extension;

namespace JALRATO.BO.CRM
{
    /// <summary>The media links of the current company (cached until a <see cref="MEDIA"/> is saved).</summary>
    [Serializable]
    public class MEDIAInfoList : ReadOnlyListBase<MEDIAInfoList, MEDIAInfo>
    {
        [NonSerialized] private static MEDIAInfoList _list;
        private static string _DTB = string.Empty;

        [RunLocal]
        [Create]
        private void Create() { }

        public static MEDIAInfoList GetInfoList()
        {
            var dtb = Ctx.EntityInfo.GetMasterEntityCode(typeof(MEDIA));
            if (_list == null || _DTB != dtb)
            {
                _DTB = dtb;
                _list = DataPortal.Fetch<MEDIAInfoList>(new Criteria { DB = dtb });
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
                cm.SetDBCommand(CommandType.Text, "SELECT * FROM pbs_CRM_MEDIA_" + criteria.DB);
                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                    while (dr.Read()) Add(MEDIAInfo.GetMEDIAInfo(dr));
            }
            IsReadOnly = true;
            RaiseListChangedEvents = true;
        }

        [Serializable]
        private class Criteria : CRB<Criteria> { }
    }
}
