using System;
using System.Reflection;
using JALRATO.Helper.JALRATOAttributes;

namespace JALRATO.Helper
{
    /// <summary>What the attributes of a business-object type say about it.</summary>
    public static class Reflect
    {
        /// <summary>Description of the [PhoebusCommand] of the type, else its name.</summary>
        public static string PhoebusCommandDesc(this Type pType)
        {
            string desc = pType.GetCustomAttribute<PhoebusCommandAttribute>()?.Desc;
            return string.IsNullOrEmpty(desc) ? pType.Name : desc;
        }

        /// <summary>Description of the [LanletecCommand] of the type, else its name.</summary>
        public static string LanletecCommandDesc(this Type pType)
        {
            string desc = pType.GetCustomAttribute<LanletecCommandAttribute>()?.Desc;
            return string.IsNullOrEmpty(desc) ? pType.Name : desc;
        }

        /// <summary>The command (class schema) name of a business-object type: the full name of its editable class.</summary>
        public static string ToClassSchemaName(this Type t) => t.ToEditableClassName();
    }
}
