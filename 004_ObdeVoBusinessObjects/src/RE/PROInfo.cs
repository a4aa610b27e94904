/*
 * Builds read-only property-unit snapshots either from a database row or from the dictionary of an
 * API item. Both paths end in Get, which trims the values and splits a combined status field into
 * Status and Dag. EmptyPROInfo creates the instance through the data portal and sets only the id.
 * The other values are then loaded onto it with LoadProperty, which runs no business rules.
 */
using System;
using System.Collections.Generic;
using Csla;
using Csla.Data;

namespace JALRATO.BO.RE
{
    /// <summary>A property unit (a pbs_REM_PROPERTY row), read-only.</summary>
    [Serializable]
    public class PROInfo : ReadOnlyBase<PROInfo>
    {
        public static readonly PropertyInfo<string> PropertyIdProperty = RegisterProperty<string>(c => c.PropertyId);
        public string PropertyId => GetProperty(PropertyIdProperty);

        public static readonly PropertyInfo<string> CaptionProperty = RegisterProperty<string>(c => c.Caption);
        public string Caption => GetProperty(CaptionProperty);

        public static readonly PropertyInfo<string> PropTypeProperty = RegisterProperty<string>(c => c.PropType);
        public string PropType => GetProperty(PropTypeProperty);

        public static readonly PropertyInfo<string> StatusProperty = RegisterProperty<string>(c => c.Status);
        public string Status => GetProperty(StatusProperty);

        public static readonly PropertyInfo<string> DagProperty = RegisterProperty<string>(c => c.Dag);
        public string Dag => GetProperty(DagProperty);

        public override string ToString() => PropertyId;

        /// <summary>
        /// Runs locally and does nothing, so DataPortal.Create only yields a blank instance.
        /// </summary>
        [RunLocal]
        [Create]
        private void Create()
        { }

        public static PROInfo EmptyPROInfo(string pPropertyId)
        {
            var info = DataPortal.Create<PROInfo>();
            info.LoadProperty(PropertyIdProperty, pPropertyId);
            return info;
        }

        internal static PROInfo GetPROInfo(SafeDataReader dr)
        {
            return Get(dr.GetString("PROPERTY_ID"), dr.GetString("CAPTION"), dr.GetString("PROP_TYPE"), dr.GetString("STATUS"));
        }

        /// <summary>From the API's JSON item (property names)</summary>
        internal static PROInfo GetPROInfo(Dictionary<string, object> pItem)
        {
            // A missing key and a null value both become an empty string.
            string Value(string pKey) => pItem.TryGetValue(pKey, out object v) ? v?.ToString() ?? "" : "";
            // The status is padded to ten characters before the access group is appended, giving
            // the same layout as the database column. For example, Status "SOLD" and Dag "D01"
            // give "SOLD", six spaces, then "D01".
            return Get(Value("PropertyId"), Value("Caption"), Value("PropType"), Value("Status").PadRight(10) + Value("Dag"));
        }

        /// <summary>STATUS holds the status (10 characters) and the data access group (5), as PRO stores them.</summary>
        private static PROInfo Get(string pId, string pCaption, string pType, string pStatus)
        {
            var info = EmptyPROInfo(pId.TrimEnd());
            info.LoadProperty(CaptionProperty, pCaption.TrimEnd());
            info.LoadProperty(PropTypeProperty, pType.TrimEnd());
            // The first ten characters are the status and the rest is the access group, each
            // trimmed. A value of ten characters or fewer yields an empty Dag. In the example
            // above, "SOLD      D01" splits into "SOLD" and "D01".
            info.LoadProperty(StatusProperty, (pStatus.Length > 10 ? pStatus.Substring(0, 10) : pStatus).Trim());
            info.LoadProperty(DagProperty, (pStatus.Length > 10 ? pStatus.Substring(10) : "").Trim());
            return info;
        }
    }
}
