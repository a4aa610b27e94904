/*
 * Reads a dotted member path by reflection, e.g. "A.B" gets public instance field or property A,
 * then B of that; empty segments are skipped and a null midway returns null.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace BlazorPlus
{
    internal static class ReflectionExtensions
    {
        internal static object InvokeMember(object target, string memberName)
        {
            foreach (var v in memberName.Split('.'))
            {
                if (!string.IsNullOrEmpty(v))
                {
                    if (target == null)
                        return null;
                    target = target.GetType().InvokeMember(v, BindingFlags.GetField | BindingFlags.Public | BindingFlags.GetProperty | BindingFlags.Instance, null, target, null);
                }
            }
            return target;
        }
    }
}
