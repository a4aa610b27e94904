using System.Threading.Tasks;

namespace JALRATO.Interfaces
{
    /// <summary>A business object that takes its reference from a sequence.</summary>
    public interface ISupportAutoReference
    {
        Task TakeNextReferenceAsync();
    }
}
