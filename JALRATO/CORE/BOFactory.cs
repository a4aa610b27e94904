using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace JALRATO.CORE
{
    /// <summary>
    /// Finds business objects and lists by class name, through the static factory methods each business object has:
    /// ExistsAsync, Get{Class}Async and New{Class}Async for an object, GetInfoListAsync / GetInfoList for a list.
    /// </summary>
    public static class BOFactory
    {
        /// <summary>
        /// The business object of that class (full name, e.g. "JALRATO.BO.LOOKUP") the criteria name, fetched when it exists, else made new.
        /// The criteria dictionary gives the factory methods' arguments: by parameter name (pCode &lt;- "Code", or a key ending in
        /// the name, "LookupCategory" -> pCategory), else by position.
        /// </summary>
        public static async Task<object> CreateBOIfNotExistsAsync(string pClassName, object pCriteria)
        {
            Type type = FindType(pClassName);
            var criteria = pCriteria as IDictionary<string, string> ?? new Dictionary<string, string>();
            MethodInfo exists = FactoryMethod(type, "ExistsAsync");
            if (exists == null || (bool)await InvokeAsync(exists, criteria))
            {
                object bo = await InvokeAsync(FactoryMethod(type, $"Get{type.Name}Async"), criteria);
                if (bo != null)
                    return bo;
            }
            return await InvokeAsync(FactoryMethod(type, $"New{type.Name}Async"), criteria);
        }

        /// <summary>The info list a command URL names: "Full.Class.Name?Key=Value&amp;..." (the query is the filter).</summary>
        public static async Task<object> GetInfoListAsync(string pUrl)
        {
            string[] parts = pUrl.Split('?', 2);
            var filters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (parts.Length > 1)
                foreach (var kv in Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(parts[1]))
                    filters[kv.Key] = kv.Value.ToString();
            Type type = FindType(parts[0]);
            MethodInfo m = FactoryMethod(type, "GetInfoListAsync") ?? FactoryMethod(type, "GetInfoList");
            return await InvokeAsync(m, filters);
        }

        private static Type FindType(string pClassName)
        {
            Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(pClassName)).FirstOrDefault(t => t != null);
            return type ?? throw new ArgumentException($"There is no business object {pClassName}.");
        }

        private static MethodInfo FactoryMethod(Type pType, string pName)
            => pType.GetMethods(BindingFlags.Public | BindingFlags.Static).Where(m => m.Name == pName).OrderByDescending(m => m.GetParameters().Length).FirstOrDefault();

        private static async Task<object> InvokeAsync(MethodInfo pMethod, IDictionary<string, string> pCriteria)
        {
            ParameterInfo[] ps = pMethod.GetParameters();
            var values = pCriteria.ToList();
            object[] args = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
            {
                if (typeof(IDictionary).IsAssignableFrom(ps[i].ParameterType) || ps[i].ParameterType.IsAssignableFrom(typeof(Dictionary<string, string>)))
                {
                    args[i] = new Dictionary<string, string>(pCriteria, StringComparer.OrdinalIgnoreCase);
                    continue;
                }
                string name = ps[i].Name.StartsWith("p") && ps[i].Name.Length > 1 && char.IsUpper(ps[i].Name[1]) ? ps[i].Name.Substring(1) : ps[i].Name;
                var match = values.FirstOrDefault(kv => kv.Key.EndsWith(name, StringComparison.OrdinalIgnoreCase));
                args[i] = match.Key != null ? match.Value : i < values.Count ? values[i].Value : ps[i].HasDefaultValue ? ps[i].DefaultValue : null;
            }
            object result = pMethod.Invoke(null, args);
            if (result is Task task)
            {
                await task;
                return task.GetType().GetProperty("Result")?.GetValue(task);
            }
            return result;
        }
    }
}
