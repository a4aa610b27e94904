using System.Collections;
using System.Threading.Tasks;

namespace JALRATO.Interfaces
{
    /// <summary>A business object that supplies the lookup lists of its properties.</summary>
    public interface ILookupProvider
    {
        Task<IEnumerable> GetLookupListForPropertyAsync(string pName);
        string GetLookupURL(string pName);
    }
}
