/*
 * Declares occupancy-statistics types: two enums with one member each and three structs. The
 * structs cover a sub-item (CSIOccInfo), a month or weekday entry (CSIOccResInfo) and a day of the
 * month (CSIOccDailyResInfo), and each carries counts under iOcc, iOOO and iOTH_OU.
 */
using System;
using System.Collections.Generic;

namespace EZCommon
{
    public enum TResStatus
    {
        rsKept = 1
    }

    public enum TOccType
    {
        otOth_Occup = 2
    }

    public struct CSIOccDailyResInfo
    {
        public short iDayOfMonth;
        public short iOcc;
        public short iOOO;
        public short iOTH_OU;
        public int iBedsOcc;
    }

    /// <summary>
    /// As a struct, an assigned copy has its own numeric fields but shares any array or dictionary
    /// it references. Those reference fields start null and must be allocated before use.
    /// </summary>
    public struct CSIOccResInfo
    {
        public int iNightsInRange;
        public string sDesc;
        public DateTime dtHeadOfMonth;
        public CSIOccDailyResInfo[] arrDayilyResInfo;
        public Dictionary<string, int> lstDistinctOrderId;
        public short iOcc;
        public short iOOO;
        public short iOTH_OU;
        public short iReservations;
        public short iCancellations;
        public int iOccPersons;
    }

    public struct CSIOccInfo
    {
        public short iItemId;
        public int iSubItemId;
        public string sName;
        public short iStandardPersons;
        public short iQty;
        public bool bExcStat;
        public bool bDeletedRoom;
        public CSIOccResInfo[] arrMonthResInfo;
        public CSIOccResInfo[] aWeekDaysResInfo;
        public Dictionary<string, int> lstDistinctOrderId;
        public short iOcc;
        public short iOOO;
        public short iOTH_OU;
        public short iReservations;
        public short iCancellations;
        public int iOccPersons;
    }
}
