using System.Linq;
using System.Text;
using JALRATO.Helper;

namespace JALRATO.Services
{
    public static class FormulaService
    {
        /// <summary>
        /// Evaluates a formula on an object: "=" followed by terms joined with &amp; or +, each a "quoted text"
        /// or the name of a property of the object. Gives the default when the result is empty.
        /// </summary>
        public static object Evaluate(string pFormula, object pContext, string pDefault)
        {
            var sb = new StringBuilder();
            foreach (string term in (pFormula ?? "").TrimStart('=').Split('&', '+').Select(t => t.Trim()))
            {
                if (term.Length >= 2 && term[0] == '"' && term[term.Length - 1] == '"')
                    sb.Append(term, 1, term.Length - 2);
                else if (term.Length > 0)
                    sb.Append(DataMapper.GetPropertyValue(pContext, term, "").DNz(""));
            }
            return sb.Length == 0 ? pDefault : sb.ToString();
        }
    }
}
