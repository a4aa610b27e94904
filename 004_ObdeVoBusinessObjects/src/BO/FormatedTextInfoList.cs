using System;
using System.Collections.Generic;
using System.Linq;
using JALRATO.Helper.Extension;

namespace JALRATO.BO
{
    /// <summary>A text template (lookup of category FMT_TEXT): subject (Descriptn) and body (Descriptn1) with {Field} place holders.</summary>
    public class FormatedTextInfo
    {
        public string Code { get; private set; }
        public string Subject { get; private set; }
        public string Body { get; private set; }

        /// <summary>The body with the place holders filled from the data (a dictionary, or an object's properties); the two options change nothing here.</summary>
        public string GetFormatedTextFromObj(object pData, bool pOption1, bool pOption2)
        {
            // A Dictionary<string, string> is used as it is. Any other object is turned into a
            // dictionary first.
            var dic = pData as Dictionary<string, string> ?? Helper.Transform.Convert.Obj2Dictionary(pData);
            return Body.DecorateWithDictionary(dic);
        }

        internal static FormatedTextInfo Get(LOOKUPInfo pInfo, bool pWithBody)
        {
            // The subject is always loaded. The body stays empty unless pWithBody is set.
            return new FormatedTextInfo { Code = pInfo.Code, Subject = pInfo.Descriptn, Body = pWithBody ? pInfo.Descriptn1 : string.Empty };
        }
    }

    /// <summary>The text templates of the company.</summary>
    public class FormatedTextInfoList
    {
        internal const string Category = "FMT_TEXT";

        /// <summary>The template, or null when there is none; pWithBody: also its body.</summary>
        public static FormatedTextInfo GetFormatedTextInfo(string pCode, bool pWithBody)
        {
            // The code is matched exactly and case-sensitively. With duplicates, the first match
            // wins.
            var info = LOOKUPInfoList.GetLOOKUPInfoList_ByCategory(Category).FirstOrDefault(i => i.Code == pCode);
            return info == null ? null : FormatedTextInfo.Get(info, pWithBody);
        }
    }
}
