using System.Threading.Tasks;

namespace JALRATO.Interfaces
{
    /// <summary>A business object whose data type is chosen before it is edited.</summary>
    public interface IRequireDataType
    {
        Task<string> AskForDataTypeAsync(string pType);
        string DataTypeFieldName();
        string GetSubform();
    }
}
