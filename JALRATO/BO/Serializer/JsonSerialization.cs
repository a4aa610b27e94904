using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace JALRATO.BO.Serializer
{
    /// <summary>Moves the data of a business object to and from a property dictionary (the JSON of the API).</summary>
    public static class JsonSerialization
    {
        /// <summary>Sets the properties of the object named by the keys of the dictionary (any case); other keys are left.</summary>
        public static void PopulateObjectData(object pObj, Dictionary<string, object> pDic)
        {
            var values = new Dictionary<string, object>(pDic, StringComparer.OrdinalIgnoreCase);
            foreach (PropertyInfo p in DataProperties(pObj.GetType()))
            {
                MethodInfo setter = p.GetSetMethod(true);
                if (setter != null && values.TryGetValue(p.Name, out object value))
                    setter.Invoke(pObj, new[] { ChangeType(value, p.PropertyType) });
            }
        }

        /// <summary>The data properties of the object as a dictionary.</summary>
        internal static Dictionary<string, object> GetObjectData(object pObj)
            => DataProperties(pObj.GetType()).ToDictionary(p => p.Name, p => p.GetValue(pObj));

        /// <summary>The readable public properties of a business-object type that hold data (text, numbers, dates, enums).</summary>
        internal static IEnumerable<PropertyInfo> DataProperties(Type pType)
        {
            Assembly csla = typeof(Csla.Core.BusinessBase).Assembly;
            return pType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && p.DeclaringType.Assembly != csla
                    && (p.PropertyType.IsPrimitive || p.PropertyType.IsEnum || p.PropertyType == typeof(string)
                        || p.PropertyType == typeof(decimal) || p.PropertyType == typeof(DateTime)));
        }

        private static object ChangeType(object pValue, Type pType)
        {
            if (pValue == null || pValue is DBNull)
                return pType == typeof(string) ? "" : pType.IsValueType ? Activator.CreateInstance(pType) : null;
            if (pType == typeof(string))
                return System.Convert.ToString(pValue, System.Globalization.CultureInfo.InvariantCulture);
            if (pType.IsEnum)
                return Enum.Parse(pType, pValue.ToString(), true);
            return System.Convert.ChangeType(pValue, pType, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
