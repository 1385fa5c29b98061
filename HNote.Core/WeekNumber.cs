using System;
using System.Globalization;

namespace HNote.Core
{
    /// <summary>
    /// A Notices to Mariners week. NM weeks are ISO 8601 weeks: Monday first, week 1 holds the
    /// year's first Thursday, so a year has 52 or 53 weeks and Year is the week's own year
    /// (1 January 2027 is week 53 of 2026).
    /// </summary>
    public class WeekNumber
    {
        public int Week { get; private set; }

        public int Year { get; private set; }

        public static WeekNumber GetBELRITIAWeekFromDate(DateTime date)
        {
            return new WeekNumber
            {
                Week = ISOWeek.GetWeekOfYear(date),
                Year = ISOWeek.GetYear(date)
            };
        }
    }
}
