/*
 * Builds, once per business-object type, a case-insensitive map from property name to Field.
 * Properties without a [Rule], [CellInfo] or [DataObjectField] attribute are left out. EBO reads
 * this map through its _fieldList.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using JALRATO.CORE.Annotation;

namespace JALRATO.Helper
{
    /// <summary>A property of a business object as its attributes describe it.</summary>
    public class Field
    {
        public string PropertyName { get; internal set; }
        public bool Required { get; internal set; }
        public string RegexPattern { get; internal set; } = "";
    }

    /// <summary>The fields of a type, read once from the [Rule], [CellInfo] and [DataObjectField] attributes of its properties.</summary>
    public static class ClassSchema<T>
    {
        /// <summary>
        /// A static member of a generic class is initialised separately for each T, on first use,
        /// so reflection runs once per type.
        /// </summary>
        public static Dictionary<string, Field> _fieldList { get; } = ClassSchema.GetDBFields(typeof(T));
    }

    public static class ClassSchema
    {
        public static Dictionary<string, Field> GetDBFields(Type pType)
        {
            var fields = new Dictionary<string, Field>(StringComparer.OrdinalIgnoreCase);
            foreach (PropertyInfo p in pType.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                RuleAttribute rule = p.GetCustomAttribute<RuleAttribute>();
                if (rule == null && p.GetCustomAttribute<CellInfoAttribute>() == null && p.GetCustomAttribute<DataObjectFieldAttribute>() == null)
                    continue;
                // Assigning by key means that names differing only by case keep the last property
                // seen. A property without [Rule] gets Required false and an empty pattern.
                fields[p.Name] = new Field
                {
                    PropertyName = p.Name,
                    Required = rule != null && rule.Required,
                    RegexPattern = rule?.RegexRule ?? ""
                };
            }
            return fields;
        }
    }
}
