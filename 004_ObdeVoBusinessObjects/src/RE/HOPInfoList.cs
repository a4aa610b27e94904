/*
 * Loads the hand-over profiles of the current company into a static, case-insensitive dictionary
 * keyed by trimmed code. The dictionary is reused until the master entity code of HOP changes or
 * InvalidateCache clears it. Each row's PSM_DATA is decompressed and parsed as XML; the XML is
 * applied to the HOPInfo, and its "ci" elements become check-item templates. A HOPInfo then gives
 * the person in charge, client code and notes for a unit, evaluating each as a formula when it
 * starts with "=".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Csla.Data;
using JALRATO.Database;
using JALRATO.Helper.Extension;
using JALRATO.Services;

namespace JALRATO.BO.RE
{
    /// <summary>A hand-over profile (HOP, kept in pbs_RFMSC as 'HOP'), read-only.</summary>
    public class HOPInfo
    {
        public string Code { get; private set; } = string.Empty;
        public string Description { get; private set; } = string.Empty;
        public string Sequence { get; private set; } = string.Empty;
        public string PersonInChargeFormula { get; private set; } = string.Empty;
        public string PurchaserFormula { get; private set; } = string.Empty;
        public string Notes { get; private set; } = string.Empty;

        /// <summary>The check-item templates by line number</summary>
        public Dictionary<string, HOP.CheckItem> CheckItems { get; } = new Dictionary<string, HOP.CheckItem>();

        /// <summary>
        /// Empty data gives a profile with only its code and no check items. Check items are keyed
        /// by their LineNo, so when two elements share a line number the later one is kept.
        /// </summary>
        internal static HOPInfo GetHOPInfo(string pCode, string pData)
        {
            var info = new HOPInfo { Code = pCode };
            if (string.IsNullOrEmpty(pData)) return info;
            var xml = XElement.Parse(Compressor.Decompress(pData));
            info.ApplyPresetFormXml(xml, true);
            foreach (var e in xml.Elements("ci"))
            {
                var item = HOP.CheckItem.GetCheckItem(e);
                info.CheckItems[item.LineNo] = item;
            }
            return info;
        }

        /// <summary>The number the profile's sequence will give next (preview, not taken).</summary>
        public string EstimateSeqNumber() => string.IsNullOrEmpty(Sequence) ? string.Empty : SEQ.PeekNumber(Sequence);

        public string GetPersonInCharge(UnitInfo pUnit) => Evaluate(PersonInChargeFormula, pUnit);

        public string GetClientCode(UnitInfo pUnit) => Evaluate(PurchaserFormula, pUnit);

        public string GetNotes(UnitInfo pUnit) => Evaluate(Notes, pUnit);

        /// <summary>A formula ("=..." on the unit's properties) or a plain text</summary>
        private static string Evaluate(string pFormula, UnitInfo pUnit)
        {
            // Only a leading "=" marks a formula; it is evaluated on the unit's PRO by
            // FormulaService and turned into text. Anything else, such as "Front desk", comes back
            // unchanged, and an empty string stays empty.
            return pFormula.StartsWith("=") ? FormulaService.Evaluate(pFormula, pUnit.Unit, "").ToString() : pFormula;
        }
    }

    /// <summary>The hand-over profiles of the company, cached until a HOP is saved.</summary>
    public class HOPInfoList
    {
        private static Dictionary<string, HOPInfo> _dic;
        private static string _DTB = string.Empty;

        /// <summary>The profile, or an empty one when there is none with that code.</summary>
        public static HOPInfo GetHOPInfo(string pCode)
        {
            // A null code is looked up as the empty string. A missing code gives a new empty
            // profile that carries the code as passed and is not cached.
            return GetDic().TryGetValue(pCode ?? string.Empty, out HOPInfo info) ? info : HOPInfo.GetHOPInfo(pCode, null);
        }

        public static void InvalidateCache()
        {
            _dic = null;
        }

        private static Dictionary<string, HOPInfo> GetDic()
        {
            string dtb = Ctx.EntityInfo.GetMasterEntityCode(typeof(HOP));
            if (_dic != null && _DTB == dtb) return _dic;
            // OrdinalIgnoreCase lets "hop1" find a profile stored as "HOP1". A code that repeats
            // after trimming keeps the later row.
            var dic = new Dictionary<string, HOPInfo>(StringComparer.OrdinalIgnoreCase);
            using (var cn = ConnectionFactory.GetDBConnection(true))
            using (var cm = cn.Get_RFMSC_FetchAllCommand(dtb, HOP.PBS_TB))
            using (var dr = new SafeDataReader(cm.ExecuteReader()))
            {
                while (dr.Read())
                {
                    string code = dr.GetString("KEY_FIELDS").TrimEnd();
                    dic[code] = HOPInfo.GetHOPInfo(code, dr.GetString("PSM_DATA").TrimEnd());
                }
            }
            // The company key is set together with the dictionary, so the check above reuses the
            // dictionary until the company changes.
            _DTB = dtb;
            return _dic = dic;
        }
    }
}
