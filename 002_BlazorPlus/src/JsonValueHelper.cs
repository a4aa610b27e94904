/*
 * Turns a JsonElement into plain objects recursively: null, bool, string, a number, List<object>
 * for arrays and Dictionary<string,object> for objects.
 */
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;
using BlazorPlus.Runtime;

static class JsonValueHelper
{
    public static object ToObject(JsonElement e)
    {
        switch (e.ValueKind)
        {
            case JsonValueKind.Null:
                return null;
            case JsonValueKind.False:
                return false;
            case JsonValueKind.True:
                return true;
            case JsonValueKind.String:
                return e.GetString();
            // Numbers become Int32 when integral and within Int32 range, Int64 when integral but
            // wider, and double otherwise: 3 gives Int32 3, 5000000000 gives Int64, and 2.5 makes
            // GetInt64 throw so the double is returned.
            case JsonValueKind.Number:
                double _double = e.GetDouble();
                try
                {
                    Int64 value = e.GetInt64();
                    if (_double != value)
                        return _double;
                    if (value >= Int32.MinValue && value <= Int32.MaxValue)
                        return (Int32)value;
                    return value;
                }
                catch (System.Exception)
                {
                    return _double;
                }
            case JsonValueKind.Array:
                var arr = new List<object>(e.GetArrayLength());
                for (int i = 0; i < e.GetArrayLength(); i++)
                {
                    arr.Add(ToObject(e[i]));
                }
                return arr;
            case JsonValueKind.Object:
                var dict = new Dictionary<string, object>();
                var en = e.EnumerateObject();
                while (en.MoveNext())
                {
                    // Repeated property names keep the last value.
                    dict[en.Current.Name] = ToObject(en.Current.Value);
                }
                return dict;

        }
        // JsonValueKind.Undefined ends up here and yields null.
        return null;
    }
}
