using System.Linq;

namespace JALRATO.BO.LA
{
    /// <summary>An analysis category (lookup of category LA_CATEGORY).</summary>
    public class CATEGORYInfo
    {
        public string Code { get; internal set; }
        public string Descriptn { get; internal set; }
    }

    /// <summary>The analysis categories, cached with the lookups.</summary>
    public class CATEGORYInfoList
    {
        internal const string Category = "LA_CATEGORY";

        public static bool ContainsCode(string pCode) => GetCATEGORYInfo(pCode) != null;

        public static CATEGORYInfo GetCATEGORYInfo(string pCode)
        {
            // Takes the first LA_CATEGORY lookup whose Code equals pCode by ordinal,
            // case-sensitive comparison; an unmatched code yields null, so ContainsCode is false.
            var info = LOOKUPInfoList.GetLOOKUPInfoList_ByCategory(Category).FirstOrDefault(i => i.Code == pCode);
            return info == null ? null : new CATEGORYInfo { Code = info.Code, Descriptn = info.Descriptn };
        }
    }

    /// <summary>A nominal dimension, e.g. A0 (lookup of category LA_ND).</summary>
    public class NDInfo
    {
        public string Code { get; internal set; }
        public string Description { get; internal set; }
    }

    /// <summary>The nominal dimensions, cached with the lookups.</summary>
    public class NDInfoList
    {
        internal const string Category = "LA_ND";

        public static bool ContainsCode(string pCode) => GetNDInfo(pCode) != null;

        public static NDInfo GetNDInfo(string pCode)
        {
            var info = LOOKUPInfoList.GetLOOKUPInfoList_ByCategory(Category).FirstOrDefault(i => i.Code == pCode);
            return info == null ? null : new NDInfo { Code = info.Code, Description = info.Descriptn };
        }
    }
}
