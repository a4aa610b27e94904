/*
 * Reads the event types of the current company through the RFMSC fetch-all command for EVT.PBS_TB
 * and keeps them in a static list, cached per master entity code of EVT. Each row's trimmed
 * KEY_FIELDS becomes the event code. Its PSM_DATA, when present, is decompressed, parsed as XML
 * and applied to an EVTInfo. GetInfoList loads or reuses the cache and can filter it by property
 * values. GetEVTInfo looks one code up in the unfiltered list, and InvalidateCache drops the list
 * so that the next call reads it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Csla;
using Csla.Data;
using JALRATO.Database;
using JALRATO.Helper.Extension;
using JALRATO.Services;

namespace JALRATO.BO.RE
{
    /// <summary>An event type (EVT, kept in pbs_RFMSC as 'PEV'), read-only: the captions and analysis codes PEV shows.</summary>
    [Serializable]
    public class EVTInfo
    {
        public string EventType { get; private set; } = string.Empty;
        public string Descriptn { get; private set; } = string.Empty;
        public string NameEvValue0 { get; private set; } = string.Empty;
        public string NameEvValue1 { get; private set; } = string.Empty;
        public string NameEvValue2 { get; private set; } = string.Empty;
        public string NameEvValue3 { get; private set; } = string.Empty;
        public string NameEvValue4 { get; private set; } = string.Empty;
        public string NameEvValue5 { get; private set; } = string.Empty;
        public string NameEvValue6 { get; private set; } = string.Empty;
        public string NameEvValue7 { get; private set; } = string.Empty;
        public string NameEvValue8 { get; private set; } = string.Empty;
        public string NameEvValue9 { get; private set; } = string.Empty;
        public string NameEvDate1 { get; private set; } = string.Empty;
        public string NameEvDate2 { get; private set; } = string.Empty;
        public string NameEvDate3 { get; private set; } = string.Empty;
        public string NameEvDate4 { get; private set; } = string.Empty;
        public string NameEvDate5 { get; private set; } = string.Empty;
        public string NameEvDesc1 { get; private set; } = string.Empty;
        public string NameEvDesc2 { get; private set; } = string.Empty;
        public string NameEvDesc3 { get; private set; } = string.Empty;
        public string NameEvDesc4 { get; private set; } = string.Empty;
        public string NameEvDesc5 { get; private set; } = string.Empty;
        public string EvAnalysis0 { get; private set; } = string.Empty;
        public string EvAnalysis1 { get; private set; } = string.Empty;
        public string EvAnalysis2 { get; private set; } = string.Empty;
        public string EvAnalysis3 { get; private set; } = string.Empty;
        public string EvAnalysis4 { get; private set; } = string.Empty;
        public string EvAnalysis5 { get; private set; } = string.Empty;
        public string EvAnalysis6 { get; private set; } = string.Empty;
        public string EvAnalysis7 { get; private set; } = string.Empty;
        public string EvAnalysis8 { get; private set; } = string.Empty;
        public string EvAnalysis9 { get; private set; } = string.Empty;
        public string SubFormFormula { get; private set; } = string.Empty;

        /// <summary>The sub-form of the event type</summary>
        public string GetSubForm() => SubFormFormula;

        public override string ToString() => EventType;

        /// <summary>
        /// Without data, every caption, analysis code and the sub-form formula stay empty strings.
        /// EventType is set after the XML is applied, so the code passed in is the one kept,
        /// whatever the XML holds.
        /// </summary>
        internal static EVTInfo GetEVTInfo(string pCode, string pData)
        {
            var info = new EVTInfo();
            if (!string.IsNullOrEmpty(pData)) info.ApplyPresetFormXml(XElement.Parse(Compressor.Decompress(pData)), true);
            info.EventType = pCode;
            return info;
        }
    }

    /// <summary>The event types of the company, cached until an EVT is saved.</summary>
    [Serializable]
    public class EVTInfoList : ReadOnlyListBase<EVTInfoList, EVTInfo>
    {
        [NonSerialized]
        private static EVTInfoList _list;
        /// <summary>
        /// Company the cached list was loaded for. A different master entity code on a later call
        /// forces a reload.
        /// </summary>
        private static string _DTB = string.Empty;

        /// <summary>The event types (null filters = all; else property name -> value).</summary>
        public static EVTInfoList GetInfoList(Dictionary<string, string> pFilters)
        {
            string dtb = Ctx.EntityInfo.GetMasterEntityCode(typeof(EVT));
            // Reload when nothing is cached or the current company differs from the one loaded.
            // The list is writable only while rows are added and is locked read-only before it is
            // published to the static field.
            if (_list == null || _DTB != dtb)
            {
                var list = new EVTInfoList { IsReadOnly = false };
                // KEY_FIELDS is trimmed at the end, so a code stored with trailing padding matches
                // the plain code that GetEVTInfo compares with.
                using (var cn = ConnectionFactory.GetDBConnection(true))
                using (var cm = cn.Get_RFMSC_FetchAllCommand(dtb, EVT.PBS_TB))
                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    while (dr.Read()) list.Add(EVTInfo.GetEVTInfo(dr.GetString("KEY_FIELDS").TrimEnd(), dr.GetString("PSM_DATA")));
                }
                list.IsReadOnly = true;
                _list = list;
                _DTB = dtb;
            }
            // With no filters, the shared cached instance itself is returned rather than a copy.
            if (pFilters == null || pFilters.Count == 0) return _list;
            var filtered = new EVTInfoList { IsReadOnly = false };
            // An item is kept only if every filter matches: the value GetPropertyValue gives for
            // the key is read, null becomes an empty string, and its text must equal the filter
            // value exactly, case-sensitive. For example, {EvAnalysis0: "A"} keeps only items
            // whose EvAnalysis0 reads "A".
            foreach (var info in _list.Where(i => pFilters.All(f => (JALRATO.Helper.DataMapper.GetPropertyValue(i, f.Key, f.Value) ?? "").ToString() == f.Value))) filtered.Add(info);
            filtered.IsReadOnly = true;
            return filtered;
        }

        /// <summary>The event type, or (pEmptyIfNotExists) an empty one / null when there is none with that code.</summary>
        public static EVTInfo GetEVTInfo(string pCode, bool pEmptyIfNotExists)
        {
            // The lookup is an exact, case-sensitive match on the trimmed code. With
            // pEmptyIfNotExists, an unknown code yields a fresh EVTInfo holding only that code,
            // which is not added to the cache; otherwise the result is null.
            return GetInfoList(null).FirstOrDefault(i => i.EventType == pCode) ?? (pEmptyIfNotExists ? EVTInfo.GetEVTInfo(pCode, null) : null);
        }

        public static void InvalidateCache()
        {
            // Only the list is cleared. GetInfoList reloads whenever the list is null, so leaving
            // the company key as it is still forces a fresh read.
            _list = null;
        }
    }
}
