using System.Data;
using System.Threading.Tasks;

namespace JALRATO.Interfaces
{
    /// <summary>A business object printed through the report engine.</summary>
    public interface ISupportDocumentDataSet
    {
        Task<DataSet> GetDataSetAsync();
        Task<string> GetTemplateCodeAsync();
    }
}
