/*
 * Represents one slot of a time table as an editable object that round-trips through a ts XML
 * element. ToXML writes the four properties as attributes. FromXML reads them back, using 0 or
 * empty text for any attribute that is missing, and marks the slot as old so it counts as already
 * stored. The typed create handler brings both times into H:mm form, and Minutes turns such text
 * into minutes since midnight.
 */
using System;
using System.Xml.Linq;
using Csla;

namespace JALRATO.BO.CRM.TimeTable
{
    /// <summary>
    /// One slot of a time table (from - to, H:mm), kept as &lt;ts no="1" type="T" from="8:00" to="9:30"/&gt;.
    /// </summary>
    [Serializable]
    public class TimeSlot : BusinessBase<TimeSlot>
    {
        public static readonly PropertyInfo<int> NoProperty = RegisterProperty<int>(c => c.No);
        public int No
        {
            get { return GetProperty(NoProperty); }
            set { SetProperty(NoProperty, value); }
        }

        public static readonly PropertyInfo<string> SlotTypeProperty = RegisterProperty<string>(c => c.SlotType, string.Empty);
        public string SlotType
        {
            get { return GetProperty(SlotTypeProperty); }
            set { SetProperty(SlotTypeProperty, value); }
        }

        public static readonly PropertyInfo<string> FromTimeProperty = RegisterProperty<string>(c => c.FromTime, string.Empty);
        public string FromTime
        {
            get { return GetProperty(FromTimeProperty); }
            set { SetProperty(FromTimeProperty, value); }
        }

        public static readonly PropertyInfo<string> ToTimeProperty = RegisterProperty<string>(c => c.ToTime, string.Empty);
        public string ToTime
        {
            get { return GetProperty(ToTimeProperty); }
            set { SetProperty(ToTimeProperty, value); }
        }

        /// <summary>Minutes since midnight of a H:mm text</summary>
        internal static int Minutes(string pTime)
        {
            // Example: "8:00" gives 480 and "9:30" gives 570. Empty or unparseable text gives 0,
            // the same value as midnight.
            return TimeSpan.TryParse(pTime, out TimeSpan t) ? (int)t.TotalMinutes : 0;
        }

        public override string ToString()
        {
            // Example: "8:00 - 9:30".
            return FromTime + " - " + ToTime;
        }

        [RunLocal]
        [Create]
        private void Create()
        { }

        [RunLocal]
        [Create]
        private void DataPortal_Create(string pType, DateTime pFrom, string pTo)
        {
            using (BypassPropertyChecks)
            {
                SlotType = pType;
                FromTime = pFrom.ToString("H:mm");
                ToTime = DateTime.Parse(pTo).ToString("H:mm");
            }
        }

        public XElement ToXML()
        {
            return new XElement("ts", new XAttribute("no", No), new XAttribute("type", SlotType),
                new XAttribute("from", FromTime), new XAttribute("to", ToTime));
        }

        public static TimeSlot FromXML(XElement pElement)
        {
            var slot = DataPortal.Create<TimeSlot>();
            // If the attribute is missing or not a number, TryParse leaves no at 0.
            int.TryParse((string)pElement.Attribute("no"), out int no);
            slot.LoadProperty(NoProperty, no);
            slot.LoadProperty(SlotTypeProperty, (string)pElement.Attribute("type") ?? string.Empty);
            slot.LoadProperty(FromTimeProperty, (string)pElement.Attribute("from") ?? string.Empty);
            slot.LoadProperty(ToTimeProperty, (string)pElement.Attribute("to") ?? string.Empty);
            // The values were set with LoadProperty and the slot is marked old. It therefore
            // counts as an existing, unchanged slot rather than a new one.
            slot.MarkOld();
            return slot;
        }
    }
}
