/*
 * Builds the standard user-facing message texts from a type name and an object's ToString().
 */
using System;

namespace JALRATO.Helper
{
    /// <summary>The standard messages.</summary>
    public static class ResStrConst
    {
        public static string AlreadyExists(string pType, string pCode) => $"{pType.Leaf()} {pCode} already exists.";

        /// <summary>
        /// Type.ToString() gives the full name, which Leaf cuts to the part after the last dot. The
        /// object's own ToString() is used as the code.
        /// </summary>
        public static string AlreadyExists(object pBO) => AlreadyExists(pBO.GetType().ToString(), pBO.ToString());

        public static string HaveNoAccess(string pType, string pCode) => $"You have no access to {pType.Leaf()} {pCode}.";

        public static string NotDirty(object pBO) => $"{pBO.GetType().Name} {pBO} has not been changed.";

        public static string NotSavable(object pBO) => $"{pBO.GetType().Name} {pBO} cannot be saved: some of its data is missing or wrong.";

        public static string SelectItemText(string pItem) => $"Select {pItem}";
    }
}
