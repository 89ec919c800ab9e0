using System.Globalization;

namespace EZCommon
{
    public static class CMisc
    {
        private static readonly string[] _aHebrewDays = { "ראשון", "שני", "שלישי", "רביעי", "חמישי", "שישי", "שבת" };

        public static string sDayOfWeek(int iDayOfWeek, eLang_t eLang)
        {
            if (eLang == eLang_t.Hebrew)
            {
                return _aHebrewDays[iDayOfWeek];
            }
            return CultureInfo.InvariantCulture.DateTimeFormat.DayNames[iDayOfWeek];
        }
    }
}
