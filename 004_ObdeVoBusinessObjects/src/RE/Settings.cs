using System;
using System.Linq;
using JALRATO.Helper.Extension;

namespace JALRATO.BO.RE
{
    /// <summary>The real-estate settings, kept as lookups of category RE_SETTINGS (code = setting, Descriptn = value).</summary>
    public class Settings
    {
        internal const string Category = "RE_SETTINGS";

        /// <summary>Send the customer an e-mail when a new appointment is saved (Y/N)</summary>
        public bool SendAppointmentNotification { get; private set; }

        public static Settings GetSettings()
        {
            var values = LOOKUPInfoList.GetLOOKUPInfoList_ByCategory(Category);
            return new Settings
            {
                SendAppointmentNotification = (values.FirstOrDefault(v => v.Code == nameof(SendAppointmentNotification))?.Descriptn ?? "").ToBoolean()
            };
        }
    }

    /// <summary>The real-estate defaults, kept as lookups of category RED (code = default, Descriptn = value), cached until InvalidateCache.</summary>
    public class RED
    {
        internal const string Category = "RED";

        /// <summary>URL template of the page that creates a new event</summary>
        public string CreateNewEventUrl { get; private set; } = string.Empty;

        public static RED GetRED()
        {
            var values = LOOKUPInfoList.GetLOOKUPInfoList_ByCategory(Category);
            // A missing lookup or description gives an empty URL, never null.
            return new RED { CreateNewEventUrl = values.FirstOrDefault(v => v.Code == nameof(CreateNewEventUrl))?.Descriptn ?? string.Empty };
        }

        public static void InvalidateCache()
        {
            // Drops the category cache of the RED lookups, so the next GetRED reads them anew.
            LOOKUPInfoList.InvalidateCategoryCache(Category);
        }
    }
}
