using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace JALRATO.Interfaces
{
    /// <summary>A business object that returns its info list for a filter.</summary>
    public interface ISupportQueryInfoList
    {
        Task<IEnumerable> GetInfoListAsync(Dictionary<string, string> pFilters);
    }
}
