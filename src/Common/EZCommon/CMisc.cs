/*
 * Static helpers for weekday names, meal classification, splitting a stay into months plus days,
 * and turning a weekday mask over a date range into runs of consecutive active days.
 */
using System;
using System.Collections;
using System.Globalization;

namespace EZCommon
{
    public static class CMisc
    {
        /// <summary>
        /// Indexed like DateTimeFormat.DayNames, with 0 for Sunday through 6 for Saturday, so both
        /// branches below take the same DayOfWeek number.
        /// </summary>
        private static readonly string[] _aHebrewDays = { "ראשון", "שני", "שלישי", "רביעי", "חמישי", "שישי", "שבת" };

        public static string sDayOfWeek(int iDayOfWeek, eLang_t eLang)
        {
            if (eLang == eLang_t.Hebrew)
            {
                return _aHebrewDays[iDayOfWeek];
            }
            // Any language other than Hebrew gets English names. An index outside 0 to 6 throws in
            // either branch.
            return CultureInfo.InvariantCulture.DateTimeFormat.DayNames[iDayOfWeek];
        }

        public static bool IsMeal(eExtraType_t eExtraType)
        {
            // Relies on the enum's numeric order: every value numerically between Breakfast and
            // Caravan counts as a meal.
            return eExtraType >= eExtraType_t.Breakfast && eExtraType <= eExtraType_t.Caravan;
        }

        public static void SetiMonthiDays(DateTime dtStart, short iNights, ref int iMonths, ref int iDays)
        {
            DateTime dtEnd = dtStart.AddDays(iNights);
            iMonths = 0;
            // Counts whole months with AddMonths from the start, so month lengths are honoured.
            // For example, starting on the 10th of a 31-day month with 40 nights ends on the 19th
            // of the next month, giving 1 month and 9 days. Zero nights gives 0 and 0.
            while (dtStart.AddMonths(iMonths + 1) <= dtEnd)
            {
                iMonths++;
            }
            iDays = (dtEnd - dtStart.AddMonths(iMonths)).Days;
        }

        // iActiveDays: a bit per day of the week (bit 0 = Sunday); a period is a run of active days.
        public static void FillActiveDaysPeriods(DateTime dtStart, DateTime dtEnd, int iActiveDays, ref ArrayList arrPeriod, ref ArrayList arrIsCompact)
        {
            arrPeriod = new ArrayList();
            arrIsCompact = new ArrayList();
            DateTime dtFrom = DateTime.MinValue;
            // Runs one day past dtEnd; that extra day is forced inactive, so a run still open at
            // dtEnd is closed as well.
            for (DateTime dtDay = dtStart.Date; dtDay <= dtEnd.Date.AddDays(1); dtDay = dtDay.AddDays(1))
            {
                // Tests the bit for the day's DayOfWeek. For example, mask 62 (bits 1 to 5) marks
                // Monday to Friday.
                bool bActive = dtDay <= dtEnd.Date && (iActiveDays & (1 << (int)dtDay.DayOfWeek)) > 0;
                if (bActive && dtFrom == DateTime.MinValue)
                {
                    dtFrom = dtDay;
                }
                else if (!bActive && dtFrom != DateTime.MinValue)
                {
                    arrPeriod.Add(new DateTime[] { dtFrom, dtDay.AddDays(-1) });
                    // True when the run spans more than one day; a single-day run gets false.
                    arrIsCompact.Add(dtDay.AddDays(-1) > dtFrom);
                    dtFrom = DateTime.MinValue;
                }
            }
        }
    }
}
