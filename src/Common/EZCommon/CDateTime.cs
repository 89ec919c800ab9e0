/*
 * Holds a date-only value and converts it to and from text in the fixed MM/dd/yyyy invariant
 * format. DateTime.MaxValue.Date marks "no date", both at the start and after a failed parse.
 */
using System;
using System.Globalization;

namespace EZCommon
{
    public class CDateTime
    {
        public DateTime dtDate = DateTime.MaxValue.Date;

        public string sDate
        {
            get
            {
                return dtDate.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
            }
        }

        public void SetDate(DateTime a_dtDate)
        {
            // Drops the time of day so that sDate and comparisons see only the date.
            dtDate = a_dtDate.Date;
        }

        public void SetDate(string a_sDate)
        {
            if (!DateTime.TryParseExact(a_sDate, "MM/dd/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out dtDate))
            {
                // On failure TryParseExact leaves MinValue here; this replaces it with the same
                // no-date value the field starts with.
                dtDate = DateTime.MaxValue.Date;
            }
        }
    }
}
