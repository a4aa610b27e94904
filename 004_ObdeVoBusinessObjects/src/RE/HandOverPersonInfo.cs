/*
 * Read-only view of one hand-over person and a scheduling resource built on it. Instances are
 * created through the local Create and then filled either from a lookup record or as a placeholder
 * for a code that was not found. IInfo exposes the code, status and name under generic names. Time
 * tables are cached on each instance by normalized date. The first request for a date loads the
 * stored time table and merges that day's booked appointments into it.
 */
using System;
using Csla;
using JALRATO.Helper;
using JALRATO.BO.CRM;
using JALRATO.Interfaces;
using JALRATO.Helper.Extension;
using JALRATO.SmartData;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;

namespace JALRATO.BO.RE
{

    [Serializable]
    public class HandOverPersonInfo : ReadOnlyBase<HandOverPersonInfo>, IDocLink, IInfo, ISchedulingResource
    {

        #region Business Methods

        /// <summary>
        /// EmplCode uses ReadProperty, which skips CSLA's authorization check; the other properties
        /// use GetProperty.
        /// </summary>
        public static readonly PropertyInfo<string> EmplCodeProperty = RegisterProperty<string>(c => c.EmplCode);
        public string EmplCode
        {
            get { return ReadProperty(EmplCodeProperty); }
            private set { LoadProperty(EmplCodeProperty, value); }
        }

        public static readonly PropertyInfo<string> NameProperty = RegisterProperty<string>(c => c.Name);
        public string Name
        {
            get { return GetProperty(NameProperty); }
            private set { LoadProperty(NameProperty, value); }
        }

        public static readonly PropertyInfo<string> ExtDescriptionProperty = RegisterProperty<string>(c => c.ExtDescription);
        public string ExtDescription
        {
            get { return GetProperty(ExtDescriptionProperty); }
            private set { LoadProperty(ExtDescriptionProperty, value); }
        }

        public static readonly PropertyInfo<string> SuspendProperty = RegisterProperty<string>(c => c.Suspend);
        public string Suspend
        {
            get { return GetProperty(SuspendProperty); }
            private set { LoadProperty(SuspendProperty, value); }
        }

        /// <summary>
        /// Used by foreign type
        /// </summary>
        protected override object GetIdValue()
        {
            return EmplCode;
        }



        #endregion

        #region IInfo Members
        /// <summary>
        /// Code maps to EmplCode, Status to Suspend and Description to Name; Lookup is always
        /// empty.
        /// </summary>
        string IInfo.Code
        {
            get { return this.EmplCode; }
        }

        string IInfo.Lookup
        {
            get { return string.Empty; }
        }

        string IInfo.Status
        {
            get { return this.Suspend; }
        }

        string IInfo.Description
        {
            get { return this.Name; }
        }
        #endregion

        /// <summary>
        /// Clears the shared static list cache, not anything held by this instance.
        /// </summary>
        public void InvalidateCache()
        {
            // use static to trigger a new read
            HandOverPersonInfoList.InvalidateCache();
        }

        // encapsulate the copy from an instance of "LOOK_UP".
        internal static HandOverPersonInfo GetHandOverPersonInfo(LOOKUPInfo info)
        {

            // Copies the same lookup columns that HandOverPerson uses: Code, Descriptn, Descriptn1
            // and Status.
            HandOverPersonInfo obj = DataPortal.Create<HandOverPersonInfo>();

            obj.EmplCode = info.Code;
            obj.Name = info.Descriptn;
            obj.ExtDescription = info.Descriptn1;
            obj.Suspend = info.Status; // Status in CRM mapping to LookupAlt on column
            return obj;
        }

        /// <summary>
        /// Placeholder for a code with no record: it keeps the asked-for code and, by default, the
        /// literal name "Description", and leaves ExtDescription and Suspend unset.
        /// </summary>
        internal static HandOverPersonInfo EmptyHandOverPersonInfo(string pHandOverPerson = "", string pName = "Description")
        {
            HandOverPersonInfo obj = DataPortal.Create<HandOverPersonInfo>();

            obj.EmplCode = pHandOverPerson;
            obj.Name = pName;
            return obj;
        }

        #region Data Access

        [RunLocal]
        [Create]
        private void Create()
        { }

        #endregion

        #region IDocLink

        string IDocLink.GetDocLinkRef()
        {
            return string.Format("{0}#{1}", ((IDocLink)this).GetDocType(), EmplCode);
        }

        string IDocLink.GetDocType()
        {
            return this.GetType().ToClassSchemaName().Leaf();
        }

        #endregion

        #region ISchedulingResource

        /// <summary>
        /// Per-instance cache of time tables keyed by normalized date string, created on first use.
        /// </summary>
        private Dictionary<string, TimeTable> _timeTableDic;

        string ISchedulingResource.ResourceCode
        {
            get
            {
                return this.EmplCode;
            }
        }

        TimeTable ISchedulingResource.GetTimeTableAt(string pDate)
        {
            return GetTimeTableAt(pDate);
        }
        Task<TimeTable> ISchedulingResource.GetTimeTableAtAsync(string pDate)
        {
            return GetTimeTableAtAsync(pDate);
        }

        /// <summary>
        /// The date is normalized through SmartDate's integer database value, so differently
        /// written strings for the same day share one cache entry. Only a cache miss loads from the
        /// database.
        /// </summary>
        private TimeTable GetTimeTableAt(string pDate)
        {
            if (_timeTableDic == null)
            {
                _timeTableDic = new Dictionary<string, TimeTable>(StringComparer.OrdinalIgnoreCase);
            }

            string theDate = new SmartDate(pDate).DBValueInt.ToString();
            if (_timeTableDic.ContainsKey(theDate))
            {
                return _timeTableDic[theDate];
            }
            else
            {
                TimeTable pp = CreateNewTimeTableAtDate(theDate);
                _timeTableDic.Add(theDate, pp);
                return pp;
            }
        }
        /// <summary>
        /// Async twin of GetTimeTableAt with the same normalization and caching.
        /// </summary>
        private async Task<TimeTable> GetTimeTableAtAsync(string pDate)
        {
            if (_timeTableDic == null)
            {
                _timeTableDic = new Dictionary<string, TimeTable>(StringComparer.OrdinalIgnoreCase);
            }

            string theDate = new SmartDate(pDate).DBValueInt.ToString();
            if (_timeTableDic.ContainsKey(theDate))
            {
                return _timeTableDic[theDate];
            }

            var pp = await CreateNewTimeTableAtDateAsync(theDate);
            _timeTableDic.Add(theDate, pp);
            return pp;
        }

        /// <summary>
        /// Starts from the stored time table for this resource and date, then adds the booked
        /// appointments so they are part of the returned table.
        /// </summary>
        private TimeTable CreateNewTimeTableAtDate(string pDate)
        {
            // base on DB
            TimeTable pp = TIMETBLInfoList.GetTimeTable(this.EmplCode, pDate);

            // merge APTM
            pp.AddAppointments(APTMInfoList.GetBookedAppointmentsByResource(pDate, this.EmplCode));

            return pp;
        }
        private async Task<TimeTable> CreateNewTimeTableAtDateAsync(string pDate)
        {
            // base on DB
            TimeTable pp = await TIMETBLInfoList.GetTimeTableAsync(this.EmplCode, pDate);

            // merge APTM
            var apms = await APTMInfoList.GetBookedAppointmentsByResourceAsync(pDate, this.EmplCode);
            pp.AddAppointments(apms);
            return pp;
        }

        #endregion
    }
}
