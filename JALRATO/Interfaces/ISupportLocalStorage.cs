using System.Threading.Tasks;

namespace JALRATO.Interfaces
{
    /// <summary>A business object kept in the local (offline) store too.</summary>
    public interface ISupportLocalStorage
    {
        Task CopyToLocalStorageAsync();
        Task DeleteInLocalStorageAsync(string pObjectId);
        Task<ISupportLocalStorage> FetchFromLocalStorageAsync(string pObjectId);
    }
}
