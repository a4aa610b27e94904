using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Csla;
using Csla.Data;
using JALRATO.Database;
using JALRATO.Helper.Extension;

namespace JALRATO.BO.CRM
{
    /// <summary>News posts chosen by a filter (property name -> value, with an optional &lt;&gt;, &gt;=, &lt;=, &gt; or &lt; in front, as QD reads it).</summary>
    [Serializable]
    public class NEWSInfoList : ReadOnlyListBase<NEWSInfoList, NEWS>
    {
        [NonSerialized] private static NEWSInfoList _list;
        private static string _DTB = string.Empty;

        [RunLocal]
        [Create]
        private void Create() { }

        /// <summary>The posts matching the filters; with no filter all of them, cached until a <see cref="NEWS"/> is saved.</summary>
        public static async Task<NEWSInfoList> GetInfoListAsync(Dictionary<string, string> pFilters)
        {
            if (pFilters != null && pFilters.Count > 0) return await FetchInfoListAsync(pFilters);
            var dtb = Ctx.EntityInfo.GetMasterEntityCode(typeof(NEWS));
            if (_list == null || _DTB != dtb)
            {
                _DTB = dtb;
                _list = await FetchInfoListAsync(null);
            }
            return _list;
        }

        internal static void InvalidateCache()
        {
            _list = null;
        }

        private static async Task<NEWSInfoList> FetchInfoListAsync(Dictionary<string, string> pFilters)
        {
            var qd = JALRATO.QD.QD.GetSystemQD("NEWS_QUERY");
            qd.AnalQ0 = "NEWS";
            if (pFilters != null) qd.InsertUpdateFilterDictionary(pFilters);
            qd.XL_DTB = Ctx.EntityInfo.GetMasterEntityCode(typeof(NEWS));
            qd.AddSelectedField("LINE_NO");
            var lineNos = new List<string>();
            using (var cn = ConnectionFactory.GetDBConnection(true))
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                cm.SetDBCommand(CommandType.Text, qd.BuildSQL());
                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                    while (dr.Read()) lineNos.Add(dr.GetInt32("LINE_NO").ToString());
            }
            var list = DataPortal.Create<NEWSInfoList>();
            list.RaiseListChangedEvents = false;
            list.IsReadOnly = false;
            foreach (var lineNo in lineNos) list.Add(await NEWS.GetNEWSAsync(lineNo));
            list.IsReadOnly = true;
            list.RaiseListChangedEvents = true;
            return list;
        }
    }
}
