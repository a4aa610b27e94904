using System;
using System.Threading.Tasks;
using Csla;

namespace JALRATO.BO.CRM
{
    /// <summary>News posts chosen by a filter; with no filter all of them, cached until a <see cref="NEWS"/> is saved.</summary>
    [Serializable]
    public class NEWSInfoList : QueryInfoList<NEWSInfoList, NEWS>
    {
        [RunLocal]
        [Create]
        private void Create() { }

        protected override Task<NEWS> GetItemAsync(string pLineNo) => NEWS.GetNEWSAsync(pLineNo);
    }
}
