/*
 * Holds a read-only view of one read-status record for lists and lookups, with every value exposed
 * as a string. It is filled either from the current row of a SafeDataReader, using the same
 * columns as NRSTATUS, or from a dictionary through JsonSerialization. IInfo maps code,
 * description, lookup and status onto these values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;

using Csla;
using Csla.Data;

using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Helper.Exceptions;
using JALRATO.CORE;
using JALRATO.CORE.Annotation;
using static JALRATO.Ctx;
using JALRATO.Interfaces;
using JALRATO.BO.Serializer;
using JALRATO.SmartData;
using JALRATO.BO.Rules;

namespace JALRATO.BO.CRM
{
    [Serializable]
    public class NRSTATUSInfo : ReadOnlyBase<NRSTATUSInfo>, IInfo
    {
        #region properties

        /// <summary>
        /// Gets the internal No.
        /// </summary>
        public static readonly PropertyInfo<Int32> LineNoProperty = RegisterProperty<Int32>((NRSTATUSInfo c) => c.LineNo);
        [DataObjectField(true, true)]
        public string LineNo
        {
            get { return ReadProperty(LineNoProperty).ToString(); }
            private set { LoadProperty(LineNoProperty, value.ToInteger()); }
        }

        public static readonly PropertyInfo<SmartInt32> NotificationIdProperty = RegisterProperty<SmartInt32>((NRSTATUSInfo c) => c.NotificationId);
        public string NotificationId
        {
            get { return ReadPropertyConvert<SmartInt32, string>(NotificationIdProperty); }
            private set { LoadPropertyConvert(NotificationIdProperty, value); }
        }

        public static readonly PropertyInfo<string> ReadByMuIdProperty = RegisterProperty<string>((NRSTATUSInfo c) => c.ReadByMuId);
        public string ReadByMuId
        {
            get { return ReadProperty(ReadByMuIdProperty); }
            private set { LoadProperty(ReadByMuIdProperty, value); }
        }

        public static readonly PropertyInfo<string> DeviceNoProperty = RegisterProperty<string>((NRSTATUSInfo c) => c.DeviceNo);
        public string DeviceNo
        {
            get { return ReadProperty(DeviceNoProperty); }
            private set { LoadProperty(DeviceNoProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> ReadDateProperty = RegisterProperty<SmartDate>((NRSTATUSInfo c) => c.ReadDate);
        public string ReadDate
        {
            // Formatted with DateViewFormat for display, which differs from the SmartDate Text
            // that NRSTATUS exposes.
            get { return GetProperty(ReadDateProperty).DateViewFormat() ; }
            private set { LoadPropertyConvert(ReadDateProperty, value); }
        }

        #endregion // properties


        #region Override

        public override string ToString()
        {
            return this.LineNo.TrimEnd();
        }
        #endregion
        #region IInfo

        string IInfo.Code => this.LineNo;

        /// <summary>
        /// Joins notification id and device number, so "12" and "D1" give "12. D1".
        /// </summary>
        string IInfo.Description => this.NotificationId  + ". " + this.DeviceNo;

        /// <summary>
        /// The lookup value is the reading user's GUID string.
        /// </summary>
        string IInfo.Lookup => this.ReadByMuId;

        string IInfo.Status => this.ReadDate;

        #endregion

        #region Constructors
        public NRSTATUSInfo() { }

        [RunLocal]
        [Create]
        private void Create() { }
        #endregion // Constructors

        #region Methods

        /// <summary>
        /// Builds a placeholder carrying only a line number; every other property stays at its
        /// default.
        /// </summary>
        internal static NRSTATUSInfo EmptyNRSTATUSInfo(string pLineNo = "")
        {
            NRSTATUSInfo obj  = DataPortal.Create<NRSTATUSInfo>();
            obj.LineNo = pLineNo; 
            return obj;
        }

        /// <summary>
        /// Reads whatever row the reader is positioned on, so the caller must already have called
        /// Read.
        /// </summary>
        internal static NRSTATUSInfo GetNRSTATUSInfo(SafeDataReader dr)
        {
           NRSTATUSInfo obj  = DataPortal.Create<NRSTATUSInfo>();
           obj.FetchObject(dr);
           return obj;
        }

        internal static NRSTATUSInfo GetNRSTATUSInfo(Dictionary<string, object> pDic)
        {
            NRSTATUSInfo obj = DataPortal.Create<NRSTATUSInfo>();
            JsonSerialization.PopulateObjectData(obj, pDic);
            return obj;
        }

        /// <summary>
        /// Uses the same column mapping as NRSTATUS.FetchObject: the GUID becomes a string and
        /// trailing spaces are trimmed from the device number.
        /// </summary>
        private void FetchObject(SafeDataReader dr)
        {
            this.LoadProperty(LineNoProperty, dr.GetInt32("LINE_NO"));
            this.LoadPropertyConvert(NotificationIdProperty, dr.GetInt32("NOTIFICATION_ID"));
            this.LoadProperty(ReadByMuIdProperty, dr.GetGuid("READ_BY_MU_ID").ToString());
            this.LoadProperty(DeviceNoProperty, dr.GetString("DEVICE_NO").TrimEnd());
            this.LoadPropertyConvert(ReadDateProperty, dr.GetDateTime("READ_DATE"));
        }

        #endregion // Methods

    }
}
