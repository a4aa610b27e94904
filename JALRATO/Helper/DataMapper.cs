using System;
using System.Reflection;

namespace JALRATO.Helper
{
    public static class DataMapper
    {
        /// <summary>The value of the named property of the object, or the default when it has no such property.</summary>
        public static object GetPropertyValue(object pObject, string pPropertyName, object pDefault)
        {
            PropertyInfo p = pObject?.GetType().GetProperty(pPropertyName ?? "", BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            return p == null ? pDefault : p.GetValue(pObject);
        }
    }
}
