using System.Threading.Tasks;

namespace JALRATO.Interfaces
{
    /// <summary>A business object the user edits and saves.</summary>
    public interface IEditable
    {
        /// <summary>Checks and saves the object; returns the saved object.</summary>
        Task<IEditable> SaveBOAsync();
    }
}
