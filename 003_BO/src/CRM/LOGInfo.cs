/*
 * A read-only CRM log entry. Each factory makes it with DataPortal.Create and then fills it.
 * EmptyLOGInfo sets only the line number, GetLOGInfo(SafeDataReader) reads every column of the
 * current row, and GetLOGInfo(dictionary) hands the values to
 * JsonSerialization.PopulateObjectData. The line number is held as an int but exposed as text.
 * Date and id columns are held as SmartDate and SmartInt32 and read back as strings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Csla;
using Csla.Data;
using JALRATO.BO.Serializer;
using JALRATO.Helper.Extension;
using JALRATO.SmartData;

namespace JALRATO.BO.CRM
{
    /// <summary>CRM log (read-only item of <see cref="LOGInfoList"/>).</summary>
    [Serializable]
    public class LOGInfo : ReadOnlyBase<LOGInfo>
    {
        public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
        /// <summary>
        /// Marks LineNo as the primary key and identity for data binding.
        /// </summary>
        [DataObjectField(true, true)]
        public string LineNo
        {
            get { return ReadProperty(LineNoProperty).ToString(); }
            // The private setter converts text with ToInteger, so "12" is stored as 12 and read
            // back as "12". PopulateObjectData reaches private setters, so a dictionary key
            // "lineno" in any case sets it.
            private set { LoadProperty(LineNoProperty, value.ToInteger()); }
        }

        public static readonly PropertyInfo<string> LogTypeProperty = RegisterProperty<string>(c => c.LogType);
        public string LogType => ReadProperty(LogTypeProperty);

        public static readonly PropertyInfo<SmartDate> LogDateProperty = RegisterProperty<SmartDate>(c => c.LogDate);
        /// <summary>
        /// Returns the SmartDate's Text, not the stored value.
        /// </summary>
        public string LogDate => GetProperty(LogDateProperty).Text;

        public static readonly PropertyInfo<string> LogMessageProperty = RegisterProperty<string>(c => c.LogMessage);
        public string LogMessage => ReadProperty(LogMessageProperty);

        public static readonly PropertyInfo<SmartInt32> LeadIdProperty = RegisterProperty<SmartInt32>(c => c.LeadId);
        /// <summary>
        /// ReadPropertyConvert turns the stored SmartInt32 into its string form, as ProspectId
        /// does.
        /// </summary>
        public string LeadId => ReadPropertyConvert<SmartInt32, string>(LeadIdProperty);

        public static readonly PropertyInfo<SmartInt32> ProspectIdProperty = RegisterProperty<SmartInt32>(c => c.ProspectId);
        public string ProspectId => ReadPropertyConvert<SmartInt32, string>(ProspectIdProperty);

        public static readonly PropertyInfo<string> CustomerCodeProperty = RegisterProperty<string>(c => c.CustomerCode);
        public string CustomerCode => ReadProperty(CustomerCodeProperty);

        public override string ToString()
        {
            return LineNo.TrimEnd();
        }

        /// <summary>
        /// RunLocal keeps DataPortal.Create in process, and each factory below relies on this empty
        /// Create.
        /// </summary>
        [RunLocal]
        [Create]
        private void Create() { }

        internal static LOGInfo EmptyLOGInfo(string pLineNo = "")
        {
            // The default "" goes through the same setter conversion as any other line number.
            var info = DataPortal.Create<LOGInfo>();
            info.LineNo = pLineNo;
            return info;
        }

        internal static LOGInfo GetLOGInfo(SafeDataReader dr)
        {
            var info = DataPortal.Create<LOGInfo>();
            // Text columns are trimmed at the end. The date and both id columns are read as Int32
            // and converted into their smart types.
            info.LoadProperty(LineNoProperty, dr.GetInt32("LINE_NO"));
            info.LoadProperty(LogTypeProperty, dr.GetString("LOG_TYPE").TrimEnd());
            info.LoadPropertyConvert<SmartDate, int>(LogDateProperty, dr.GetInt32("LOG_DATE"));
            info.LoadProperty(LogMessageProperty, dr.GetString("LOG_MESSAGE").TrimEnd());
            info.LoadPropertyConvert<SmartInt32, int>(LeadIdProperty, dr.GetInt32("LEAD_ID"));
            info.LoadPropertyConvert<SmartInt32, int>(ProspectIdProperty, dr.GetInt32("PROSPECT_ID"));
            info.LoadProperty(CustomerCodeProperty, dr.GetString("CUSTOMER_CODE").TrimEnd());
            return info;
        }

        internal static LOGInfo GetLOGInfo(Dictionary<string, object> pDic)
        {
            var info = DataPortal.Create<LOGInfo>();
            // Keys are matched to property names in any case, and keys with no matching property
            // are ignored.
            JsonSerialization.PopulateObjectData(info, pDic);
            return info;
        }
    }
}
