using System;

namespace CyviVia.ManagementSuite.PatchBiz
{
    public static class Util
    {
        /// <summary>The n-th given weekday of the month (n = 2, Tuesday: the second Tuesday).</summary>
        public static DateTime NthWeekdayOfMonth(int year, int month, DayOfWeek dayOfWeek, int n)
        {
            DateTime first = new DateTime(year, month, 1);
            int offset = ((int)dayOfWeek - (int)first.DayOfWeek + 7) % 7;
            return first.AddDays(offset + 7 * (n - 1));
        }
    }
}
