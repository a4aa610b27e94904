/*
 * Turns objects into a DataTable: the first item fixes the columns from
 * JsonSerialization.DataProperties of its type, and each item adds one row of those properties'
 * values.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Reflection;
using JALRATO.BO.Serializer;

namespace JALRATO.Helper.Transform
{
    /// <summary>Business objects as DataTables (for reports): one column per data property.</summary>
    public static class List2Table
    {
        public static DataTable CreateTableFromSingleObject(object pObj, string pTableName) => Obj2Table(new[] { pObj }, pTableName);

        public static DataTable Obj2Table(IEnumerable pList, string pTableName)
        {
            var table = new DataTable(pTableName);
            PropertyInfo[] props = null;
            foreach (object item in pList)
            {
                if (props == null)
                {
                    props = JsonSerialization.DataProperties(item.GetType()).ToArray();
                    // Enum properties get string columns and Nullable<T> properties get T, since a
                    // DataColumn cannot take a Nullable type.
                    foreach (PropertyInfo p in props)
                        table.Columns.Add(p.Name, p.PropertyType.IsEnum ? typeof(string) : Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType);
                }
                // Enum values are stored by name through ToString, matching their string column.
                table.Rows.Add(props.Select(p => p.PropertyType.IsEnum ? p.GetValue(item).ToString() : p.GetValue(item)).ToArray());
            }
            // An empty list gives a named table with no columns and no rows.
            return table;
        }
    }
}
