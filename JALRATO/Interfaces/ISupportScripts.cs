using System.Collections.Generic;
using JALRATO.UI;

namespace JALRATO.Interfaces
{
    /// <summary>A business object with script buttons.</summary>
    public interface ISupportScripts
    {
        Dictionary<string, UITasks> GetScriptDictionary();
    }
}
