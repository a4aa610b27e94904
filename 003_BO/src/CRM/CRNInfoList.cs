using System;
using System.Threading.Tasks;
using Csla;

namespace JALRATO.BO.CRM
{
    /// <summary>Customer concerns chosen by a filter; with no filter all of them, cached until a <see cref="CRN"/> is saved.</summary>
    [Serializable]
    public class CRNInfoList : QueryInfoList<CRNInfoList, CRN>
    {
        [RunLocal]
        [Create]
        private void Create() { }

        protected override Task<CRN> GetItemAsync(string pLineNo) => CRN.GetCRNAsync(pLineNo);
    }
}
