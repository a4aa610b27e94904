/*
 * Backs the factory methods with a REST service instead of the database. Each call sends
 * APICommand and the criteria's filter dictionary. A reply's Data dictionary is copied onto a
 * fresh object by Fetch. The New or Old state is then set by hand, because that object was not
 * loaded through a local data portal operation.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using Csla;
using Csla.Serialization;
using Csla.Data;


using Microsoft.Data.Sqlite;

using JALRATO.CORE;
using JALRATO.Interfaces;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.SmartData;
using JALRATO.Database;
using JALRATO.API;

namespace JALRATO.BO.RE
{
    public partial class RENTCTR : EBO<RENTCTR>
    {
        #region Factory Methods

        /// <summary>
        /// A default object is made first, so an empty reply still yields one. Either way the
        /// result is marked new, so its first save takes the insert path.
        /// </summary>
        private static async Task<RENTCTR> APIDataPortalCreateAsync(Criteria criteria)
        {
            var ret = DataPortal.Create<RENTCTR>();

            var rd = await RESTDataPortal.CreateAsync(APICommand, criteria.GetFilter());
            if (rd != null && rd.Data != null)
                ret = Fetch(rd.Data);

            ret.MarkNew();
            return ret;
        }

        private static async Task<RENTCTR> APIDataPortalFetchAsync(Criteria criteria)
        {
            var rd = await RESTDataPortal.FetchAsync<APIBOReader>(APICommand, criteria.GetFilter());
            if (rd != null && rd.Data != null)
            {
                var obj = Fetch(rd.Data);
                obj.MarkOld();
                return obj;
            }

            return null;
        }

        /// <summary>
        /// Copies each dictionary entry onto the property whose name matches its key.
        /// </summary>
        private static RENTCTR Fetch(Dictionary<string, object> pDic)
        {
            var obj = DataPortal.Create<RENTCTR>();
            Csla.Data.DataMapper.Map(pDic, obj);
            return obj;
        }

        private static async Task<RENTCTR> APIDataPortalPostAsync(Csla.Core.BusinessBase pBO)
        {
            var rd = await RESTDataPortal.SaveAsync(APICommand, pBO);
            if (rd != null && rd.Data != null)
            {
                var obj = Fetch(rd.Data);
                obj.MarkOld();
                Services.UI.AlertService.Alert(rd.Message);
                return obj;
            }

            // Without returned data, the caller's own object comes back as it was and no message
            // is shown.
            return pBO as RENTCTR;
        }

        private static async Task<string> APIDataPortalDeleteAsync(Criteria criteria)
        {
            var rd = await RESTDataPortal.DeleteAsync(APICommand, criteria.GetFilter());
            if (rd != null)
            {
                Services.UI.AlertService.Alert(rd.Message);
                // Any reply counts as done, and the deleted key is echoed back as a parameter
                // string. No reply at all yields an empty string.
                return criteria.GetFilter().ToParametersString();
            }

            return string.Empty;
        }
        #endregion
    }
}
