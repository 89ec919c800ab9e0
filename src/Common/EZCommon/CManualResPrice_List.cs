/*
 * Parses a '~'-separated string into five remark fields followed by price lines of the form
 * desc^price.
 */
using System;
using System.Collections;
using System.Globalization;

namespace EZCommon
{
    public class CManualResPrice_List
    {
        public ArrayList lst = new ArrayList();
        public string sGroupName = "";
        public string sBoardRemark = "";
        public string sLinaRemark = "";
        public string sRoomsCountRemark = "";
        public string sGuestCountRemark = "";

        /// <summary>
        /// Parts after the fifth with fewer than two '^' pieces are skipped, and a non-numeric
        /// piece makes Convert throw. Lines are appended without clearing lst, so a second call
        /// adds to the first. Example: "G~B~L~R~Q~3^120.50" gives one line, 3 and 120.50.
        /// </summary>
        public void FromString(string sValue)
        {
            string[] aParts = sValue.Split('~');
            sGroupName = aParts.Length > 0 ? aParts[0] : "";
            sBoardRemark = aParts.Length > 1 ? aParts[1] : "";
            sLinaRemark = aParts.Length > 2 ? aParts[2] : "";
            sRoomsCountRemark = aParts.Length > 3 ? aParts[3] : "";
            sGuestCountRemark = aParts.Length > 4 ? aParts[4] : "";
            for (int i = 5; i < aParts.Length; i++)
            {
                string[] aLine = aParts[i].Split('^');
                if (aLine.Length < 2)
                {
                    continue;
                }
                CManualResPrice_Line Line = new CManualResPrice_Line();
                Line.iDesc = Convert.ToInt32(aLine[0]);
                Line.cPrice = Convert.ToDecimal(aLine[1], CultureInfo.InvariantCulture);
                lst.Add(Line);
            }
        }
    }
}
