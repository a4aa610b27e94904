/*
 * Holds one lookup row as a read-only object. GetLOOKUPInfo makes an empty instance through the
 * data portal and then copies five columns from the reader's current row, with trailing blanks cut
 * off each. The caller moves the reader forward; this code reads only the row the reader is
 * already on.
 */
using System;
using Csla;
using Csla.Data;

namespace JALRATO.BO
{
    /// <summary>
    /// Read-only lookup value (a pbs_LOOKUP row).
    /// </summary>
    [Serializable]
    public class LOOKUPInfo : ReadOnlyBase<LOOKUPInfo>
    {
        public static readonly PropertyInfo<string> CodeProperty = RegisterProperty<string>(c => c.Code);
        public string Code => GetProperty(CodeProperty);

        public static readonly PropertyInfo<string> DescriptnProperty = RegisterProperty<string>(c => c.Descriptn);
        public string Descriptn => GetProperty(DescriptnProperty);

        public static readonly PropertyInfo<string> Descriptn1Property = RegisterProperty<string>(c => c.Descriptn1);
        public string Descriptn1 => GetProperty(Descriptn1Property);

        public static readonly PropertyInfo<string> StatusProperty = RegisterProperty<string>(c => c.Status);
        public string Status => GetProperty(StatusProperty);

        public static readonly PropertyInfo<string> LookupAltProperty = RegisterProperty<string>(c => c.LookupAlt);
        public string LookupAlt => GetProperty(LookupAltProperty);

        /// <summary>
        /// Returns only Code, so a bound list shows the code rather than the description.
        /// </summary>
        public override string ToString()
        {
            return Code;
        }

        [RunLocal]
        [Create]
        private void Create()
        { }

        /// <summary>
        /// The reader must already be on a row. DataPortal.Create runs the empty local Create
        /// handler, and LoadProperty sets each value without the checks that SetProperty would run.
        /// </summary>
        internal static LOOKUPInfo GetLOOKUPInfo(SafeDataReader dr)
        {
            var info = DataPortal.Create<LOOKUPInfo>();
            // TrimEnd cuts trailing blanks, so "HO   " is kept as "HO" and compares equal to a
            // caller's code.
            info.LoadProperty(CodeProperty, dr.GetString("CODE").TrimEnd());
            info.LoadProperty(DescriptnProperty, dr.GetString("DESCRIPTN").TrimEnd());
            info.LoadProperty(Descriptn1Property, dr.GetString("DESCRIPTN1").TrimEnd());
            info.LoadProperty(StatusProperty, dr.GetString("STATUS").TrimEnd());
            info.LoadProperty(LookupAltProperty, dr.GetString("LOOKUP_ALT").TrimEnd());
            return info;
        }
    }
}
