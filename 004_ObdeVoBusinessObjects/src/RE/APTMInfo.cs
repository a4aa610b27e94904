/*
 * Holds one appointment row as a read-only object and shows most values as display text.
 * GetAPTMInfo reads the reader's current row: line number, date and times are kept as typed values
 * and turned into text when read, and the string columns are trimmed. The raw integers of both
 * time columns are also kept in FromHHmm and ToHHmm for code in this assembly. APTMInfoList calls
 * it once for each row.
 */
using System;
using Csla;
using Csla.Data;
using JALRATO.SmartData;

namespace JALRATO.BO.RE
{
    /// <summary>
    /// Read-only appointment (a row of pbs_CRM_APPOINTMENT_XXX), named after its columns as the booking page reads it.
    /// </summary>
    [Serializable]
    public class APTMInfo : ReadOnlyBase<APTMInfo>
    {
        /// <summary>
        /// Stored as an int and shown as six-digit, zero-padded text: 42 gives "000042". Numbers
        /// above 999999 keep all their digits. ReadProperty reads the value without the
        /// authorization check that GetProperty makes.
        /// </summary>
        public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
        public string LineNo => string.Format("{0:000000}", ReadProperty(LineNoProperty));

        public static readonly PropertyInfo<SmartDate> ApDateProperty = RegisterProperty<SmartDate>(c => c.ApDate);
        /// <summary>
        /// Shows the date as the Text of the SmartDate stored in ApDateProperty.
        /// </summary>
        public string ApDate => GetProperty(ApDateProperty).Text;

        public static readonly PropertyInfo<SmartTime> FromTimeProperty = RegisterProperty<SmartTime>(c => c.FromTime);
        public string FromTime => GetProperty(FromTimeProperty).Text;

        public static readonly PropertyInfo<SmartTime> ToTimeProperty = RegisterProperty<SmartTime>(c => c.ToTime);
        public string ToTime => GetProperty(ToTimeProperty).Text;

        public static readonly PropertyInfo<string> LocationIdProperty = RegisterProperty<string>(c => c.LocationId);
        public string LocationId => GetProperty(LocationIdProperty);

        public static readonly PropertyInfo<string> ResourceIdProperty = RegisterProperty<string>(c => c.ResourceId);
        public string ResourceId => GetProperty(ResourceIdProperty);

        public static readonly PropertyInfo<string> VisitorIdProperty = RegisterProperty<string>(c => c.VisitorId);
        public string VisitorId => GetProperty(VisitorIdProperty);

        public static readonly PropertyInfo<string> StatusProperty = RegisterProperty<string>(c => c.Status);
        public string Status => GetProperty(StatusProperty);

        public static readonly PropertyInfo<string> AssistantProperty = RegisterProperty<string>(c => c.Assistant);
        public string Assistant => GetProperty(AssistantProperty);

        /// <summary>
        /// The integers of FROM_TIME and TO_TIME exactly as read, kept beside their SmartTime forms
        /// and set only in GetAPTMInfo.
        /// </summary>
        internal int FromHHmm { get; private set; }
        internal int ToHHmm { get; private set; }

        public override string ToString()
        {
            // Shows the padded line number, e.g. "000042".
            return LineNo;
        }

        [RunLocal]
        [Create]
        private void Create()
        { }

        internal static APTMInfo GetAPTMInfo(SafeDataReader dr)
        {
            // The reader must already be on a row.
            var info = DataPortal.Create<APTMInfo>();
            info.LoadProperty(LineNoProperty, dr.GetInt32("LINE_NO"));
            // LoadPropertyConvert turns the stored integer into the property's SmartDate type.
            info.LoadPropertyConvert<SmartDate, int>(ApDateProperty, dr.GetInt32("AP_DATE"));
            // The raw times are taken first, so the integers and the SmartTime values come from
            // the same read of each column.
            info.FromHHmm = dr.GetInt32("FROM_TIME");
            info.ToHHmm = dr.GetInt32("TO_TIME");
            info.LoadPropertyConvert<SmartTime, int>(FromTimeProperty, info.FromHHmm);
            info.LoadPropertyConvert<SmartTime, int>(ToTimeProperty, info.ToHHmm);
            // SafeDataReader.GetString returns an empty string for NULL, so TrimEnd always has a
            // string to work on.
            info.LoadProperty(LocationIdProperty, dr.GetString("LOCATION_ID").TrimEnd());
            info.LoadProperty(ResourceIdProperty, dr.GetString("RESOURCE_ID").TrimEnd());
            info.LoadProperty(VisitorIdProperty, dr.GetString("VISITOR_ID").TrimEnd());
            info.LoadProperty(StatusProperty, dr.GetString("STATUS").TrimEnd());
            info.LoadProperty(AssistantProperty, dr.GetString("ASSISTANT").TrimEnd());
            return info;
        }
    }
}
