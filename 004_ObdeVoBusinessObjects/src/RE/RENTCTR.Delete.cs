/*
 * Deletes a contract locally. One command removes the contract row and its RENT_PRICE lookup rows,
 * both in tables named with the criteria's database code.
 */
using System.Runtime.CompilerServices;

using System.Data;
using Csla;
using Microsoft.Data.Sqlite;

using JALRATO.CORE;
using JALRATO.Interfaces;
using JALRATO.Helper;
using JALRATO.Database;
using JALRATO.Helper.Extension;

namespace JALRATO.BO.RE
{
    public partial class RENTCTR : EBO<RENTCTR>
    {
        #region Factory Methods

        private void DataPortal_Delete(Criteria criteria)
        {
            using (IDbConnection cn = ConnectionFactory.GetDBConnection())
            {
                using (IDbCommand Cm = cn.CreateSQLCommand(CommandType.Text))
                {
                    Cm.CommandText = @"DELETE FROM pbs_RE_RENTCTR_" + criteria.DB + @" WHERE CONTRACT_ID = @CONTRACT_ID;";
					// Both statements run in one ExecuteNonQuery call and share the single
					// @CONTRACT_ID parameter. A null key is sent as an empty string.
					Cm.CommandText += @"DELETE FROM pbs_LKU_DV_" + criteria.DB + @" WHERE CODE = @CONTRACT_ID AND CATEGORY ='RENT_PRICE'";
                    Cm.Parameters.AddWithValue("@CONTRACT_ID", criteria.ContractId ?? string.Empty);

                    Cm.ExecuteNonQuery();
                }
            }
        }
        #endregion
    }
}
