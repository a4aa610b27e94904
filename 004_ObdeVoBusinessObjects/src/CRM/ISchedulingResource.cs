using System.Threading.Tasks;

namespace JALRATO.BO.CRM
{
    /// <summary>
    /// A resource (hand-over person, room...) that has a time table per day.
    /// </summary>
    public interface ISchedulingResource
    {
        string ResourceCode { get; }
        // JALRATO.BO.CRM.TimeTable is the namespace of TimeSlot, so the class is named in full
        JALRATO.BO.RE.TimeTable GetTimeTableAt(string pDate);
        /// <summary>
        /// This takes the same date text as GetTimeTableAt.
        /// </summary>
        Task<JALRATO.BO.RE.TimeTable> GetTimeTableAtAsync(string pDate);
    }
}
