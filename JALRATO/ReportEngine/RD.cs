using System.Threading.Tasks;

namespace JALRATO.ReportEngine
{
    /// <summary>Report definitions.</summary>
    public static class RD
    {
        /// <summary>The layout (template) code of a report; with no layouts defined apart, it is the report id itself.</summary>
        public static Task<string> GetOneLayoutAsync(string pCode) => Task.FromResult(pCode);
    }
}
