using System;

namespace JALRATO.BO.RE
{
    /// <summary>Rows of BLK (QD BLK_QUERY), cached until BLK saves (deleting does not drop it).</summary>
    [Serializable]
    public class BLKInfoList : RowInfoList<BLKInfoList> { protected override string QueryCode => "BLK_QUERY"; }

    /// <summary>Rows of CPP (QD CPP_QUERY), cached until CPP saves (deleting does not drop it).</summary>
    [Serializable]
    public class CPPInfoList : RowInfoList<CPPInfoList> { protected override string QueryCode => "CPP_QUERY"; }

    /// <summary>Rows of CTR (QD CTR_QUERY), cached until CTR saves (deleting does not drop it).</summary>
    [Serializable]
    public class CTRInfoList : RowInfoList<CTRInfoList> { protected override string QueryCode => "CTR_QUERY"; }

    /// <summary>Rows of FBKD (QD FBKD_QUERY), cached until FBKD saves (deleting does not drop it).</summary>
    [Serializable]
    public class FBKDInfoList : RowInfoList<FBKDInfoList> { protected override string QueryCode => "FBKD_QUERY"; }

    /// <summary>Rows of FBK (QD FBK_QUERY), cached until FBK saves (deleting does not drop it).</summary>
    [Serializable]
    public class FBKInfoList : RowInfoList<FBKInfoList> { protected override string QueryCode => "FBK_QUERY"; }

    /// <summary>Rows of FLR (QD FLR_QUERY), cached until FLR saves (deleting does not drop it).</summary>
    [Serializable]
    public class FLRInfoList : RowInfoList<FLRInfoList> { protected override string QueryCode => "FLR_QUERY"; }

    /// <summary>Rows of HOCHI (QD HOCHI_QUERY), cached until HOCHI saves (deleting does not drop it).</summary>
    [Serializable]
    public class HOCHIInfoList : RowInfoList<HOCHIInfoList> { protected override string QueryCode => "HOCHI_QUERY"; }

    /// <summary>Rows of HOCHK (QD HOCHK_QUERY), cached until HOCHK saves (deleting does not drop it).</summary>
    [Serializable]
    public class HOCHKInfoList : RowInfoList<HOCHKInfoList> { protected override string QueryCode => "HOCHK_QUERY"; }

    /// <summary>Rows of PEV (QD PEV_QUERY), cached until PEV saves (deleting does not drop it).</summary>
    [Serializable]
    public class PEVInfoList : RowInfoList<PEVInfoList> { protected override string QueryCode => "PEV_QUERY"; }

    /// <summary>Rows of PRJ (QD PRJ_QUERY), cached until PRJ saves (deleting does not drop it).</summary>
    [Serializable]
    public class PRJInfoList : RowInfoList<PRJInfoList> { protected override string QueryCode => "PRJ_QUERY"; }

    /// <summary>Rows of RENTCTR (QD RENTCTR_QUERY), cached until RENTCTR saves (deleting does not drop it).</summary>
    [Serializable]
    public class RENTCTRInfoList : RowInfoList<RENTCTRInfoList> { protected override string QueryCode => "RENTCTR_QUERY"; }
}
