using System;
using Csla;
using Csla.Data;

namespace JALRATO.BO.CRM
{
    /// <summary>The media links of the current company (cached until a <see cref="MEDIA"/> is saved).</summary>
    [Serializable]
    public class MEDIAInfoList : TableInfoList<MEDIAInfoList, MEDIAInfo>
    {
        [RunLocal]
        [Create]
        private void Create() { }

        protected override string Table => "pbs_CRM_MEDIA_";

        protected override MEDIAInfo Read(SafeDataReader dr) => MEDIAInfo.GetMEDIAInfo(dr);
    }
}
