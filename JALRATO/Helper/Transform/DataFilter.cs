using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace JALRATO.Helper.Transform
{
    /// <summary>Filters of the cached info lists; a filtered result keeps the type of its list, so CreateInfoListFrom can rebuild one.</summary>
    public static class DataFilter
    {
        private class FilteredItems : List<object>
        {
            public FilteredItems(Type pListType, IEnumerable pItems) : base(pItems.Cast<object>())
            {
                ListType = pListType;
            }

            public Type ListType { get; }
        }

        private static Type ListTypeOf(IEnumerable pList) => (pList as FilteredItems)?.ListType ?? pList.GetType();

        /// <summary>
        /// The items the user may see by their data access group (the named field). This application defines no data access
        /// groups, so every item passes.
        /// </summary>
        public static IEnumerable FilterByDAG(string pDagField, IEnumerable pList) => new FilteredItems(ListTypeOf(pList), pList);

        /// <summary>
        /// The items that meet every criterion: key = property name (keys starting with $ and keys that are no property are left out),
        /// value = the value, or a comparison (&lt;&gt;, &gt;=, &lt;=, &gt;, &lt;) followed by the value.
        /// </summary>
        public static IEnumerable FilterInfoList_BySearchingCriteria(IEnumerable pList, Dictionary<string, string> pFilters)
            => new FilteredItems(ListTypeOf(pList), pList.Cast<object>().Where(item => Matches(item, pFilters)));

        /// <summary>A new info list of the list's type holding the (filtered) items.</summary>
        public static IEnumerable CreateInfoListFrom(IEnumerable pList)
        {
            var list = (IList)Activator.CreateInstance(ListTypeOf(pList), true);
            PropertyInfo readOnly = list.GetType().GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .FirstOrDefault(p => p.Name == "IsReadOnly" && p.GetSetMethod(true) != null);
            readOnly?.SetValue(list, false);
            foreach (object item in pList)
                list.Add(item);
            readOnly?.SetValue(list, true);
            return list;
        }

        /// <summary>The list narrowed by data access group and the filter dictionary, as a list of its own type.</summary>
        public static T FilterInfoList<T>(T pList, string pDagField, Dictionary<string, string> pFilters) where T : IEnumerable
        {
            if (pFilters == null || pFilters.Count == 0)
                return (T)CreateInfoListFrom(FilterByDAG(pDagField, pList));
            return (T)CreateInfoListFrom(FilterInfoList_BySearchingCriteria(FilterByDAG(pDagField, pList), pFilters));
        }

        private static bool Matches(object pItem, Dictionary<string, string> pFilters)
        {
            foreach (var kv in pFilters)
            {
                PropertyInfo p = kv.Key.StartsWith("$") ? null : pItem.GetType().GetProperty(kv.Key, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (p == null)
                    continue;
                string op = new[] { "<>", ">=", "<=", ">", "<", "=" }.FirstOrDefault(o => (kv.Value ?? "").StartsWith(o)) ?? "=";
                string wanted = (kv.Value ?? "").StartsWith(op) ? kv.Value.Substring(op.Length).Trim() : (kv.Value ?? "");
                string actual = (p.GetValue(pItem)?.ToString() ?? "").Trim();
                int cmp = decimal.TryParse(actual, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal a)
                       && decimal.TryParse(wanted, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal w)
                    ? a.CompareTo(w) : string.Compare(actual, wanted, StringComparison.OrdinalIgnoreCase);
                bool ok = op switch { "<>" => cmp != 0, ">=" => cmp >= 0, "<=" => cmp <= 0, ">" => cmp > 0, "<" => cmp < 0, _ => cmp == 0 };
                if (!ok)
                    return false;
            }
            return true;
        }
    }
}
