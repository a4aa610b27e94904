/*
 * Report tag that tells whether a date falls on a Saturday or Sunday.
 */
using System;
using System.Globalization;

namespace JALRATO.Report.Tags
{
    /// <summary>Report tag IsWeekEnd(date): true on Saturday and Sunday.</summary>
    public class IsWeekEnd_Imp
    {
        public object Evaluate(object[] args)
        {
            // A non-DateTime argument is parsed as invariant-culture text, and unreadable text
            // throws FormatException.
            DateTime d = args[0] is DateTime dt ? dt : DateTime.Parse(args[0].ToString(), CultureInfo.InvariantCulture);
            return d.DayOfWeek == DayOfWeek.Saturday || d.DayOfWeek == DayOfWeek.Sunday;
        }
    }
}
