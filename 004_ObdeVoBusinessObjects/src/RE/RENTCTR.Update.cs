/*
 * Updates run the insert path, which calls the stored procedure named for insert-or-update, so
 * both kinds of save work alike.
 */
using System.Runtime.CompilerServices;


using Csla;
using Microsoft.Data.Sqlite;

using JALRATO.CORE;
using JALRATO.Interfaces;
using JALRATO.Helper;

namespace JALRATO.BO.RE
{
    public partial class RENTCTR : EBO<RENTCTR>
    {
        #region Factory Methods

        protected override void DataPortal_Update()
        {
            DataPortal_Insert();
        }

        #endregion
    }
}
