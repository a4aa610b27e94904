/*
 * Turns an object's data properties, as JsonSerialization.DataProperties lists them, into a
 * case-insensitive map of names to texts.
 */
using System;
using System.Collections.Generic;
using JALRATO.BO.Serializer;

namespace JALRATO.Helper.Transform
{
    public static class Convert
    {
        /// <summary>The data properties of the object as texts (template data).</summary>
        public static Dictionary<string, string> Obj2Dictionary(object pObj)
        {
            var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // A null property value becomes an empty string.
            foreach (var p in JsonSerialization.DataProperties(pObj.GetType()))
                d[p.Name] = p.GetValue(pObj)?.ToString() ?? "";
            return d;
        }
    }
}
