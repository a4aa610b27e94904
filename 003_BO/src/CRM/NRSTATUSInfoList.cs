using System;
using Csla;
using Csla.Data;

namespace JALRATO.BO.CRM
{
    /// <summary>The notification read statuses of the current company (cached until a <see cref="NRSTATUS"/> is saved).</summary>
    [Serializable]
    public class NRSTATUSInfoList : TableInfoList<NRSTATUSInfoList, NRSTATUSInfo>
    {
        [RunLocal]
        [Create]
        private void Create() { }

        protected override string Table => "pbs_CRM_NREADSTATUS_";

        protected override NRSTATUSInfo Read(SafeDataReader dr) => NRSTATUSInfo.GetNRSTATUSInfo(dr);
    }
}
