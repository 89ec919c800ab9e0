/*
 * Builds room-occupancy figures for one item and branch over a date range whose end date is
 * excluded, and returns them as XML strings or a DataTable. Fill does all the gathering.
 * FillSubItems loads the sub-items into m_htSIRes and adds a Total entry under key -99.
 * InsertDeletedRooms then adds entries for sub-item ids that appear only in reservations, and
 * FillResLines sends each entry through FillResLines_2, which adds nights, persons, reservations
 * and cancellations to that entry and to Total, either per calendar-month window or for the whole
 * range. Ranges of ten days or fewer also fill per-date counters in GBDay for OccByDay. The output
 * methods only read this state, so Fill must run first, with month grouping for the month and
 * daily outputs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml;
using EZCommon;

namespace GalvaRix
{
    /// <summary>
    /// Each instance holds one report range and its results; every Fill clears m_htSIRes through
    /// ClearData and rebuilds it from the database.
    /// </summary>
    public class COccRpts
    {

        #region fields
        private string m_sName;

        private short _iItemId;
        private short _iItemBranchId;
        /// <summary>
        /// _dtRptStart is included in the range and _dtRptEnd is not: day loops run while the date
        /// is below _dtRptEnd, and reservation ends are clamped to _dtRptEnd minus one day.
        /// </summary>
        private DateTime _dtRptStart;
        private DateTime _dtRptEnd;
        private bool _bHeadOffice;
        /// <summary>
        /// m_iExcStat counts sub-items flagged bExcStat; m_iSubItems counts entries added by
        /// FillSubItems and InsertDeletedRooms, not the Total entry.
        /// </summary>
        private int m_iExcStat;
        private int m_iSubItems;
        /// <summary>
        /// Maps an int sub-item id to its CSIOccInfo; the Total entry that sums all sub-items lives
        /// under _TotalSiKey.
        /// </summary>
        private Hashtable m_htSIRes;
        /// <summary>
        /// A negative key: InsertDeletedRooms skips ids of zero or less, so it never adds an entry
        /// under this key.
        /// </summary>
        private const int _TotalSiKey = -99;
        private EZCommon.BCDBInterface _DBInterface;
        private EZCommon.eLang_t m_eLang;
        #endregion

        /// <summary>
        /// One entry per date in the range, holding counts across all sub-items; FillResLines
        /// builds it only when the range is ten days or shorter.
        /// </summary>
        private Dictionary<DateTime, CSIOccResInfo> GBDay;

        #region Constructor

        /// <summary>
        /// Start and end both become today, so the range holds zero days.
        /// </summary>
        public COccRpts(BCDBInterface DBInterface, EZCommon.eLang_t eLang, string sReportName)
            : this(DBInterface, eLang, sReportName, 0, 0, DateTime.Today, DateTime.Today)
        {

        }

        /// <summary>
        /// Same as above but with item and branch set; the range is still zero days long.
        /// </summary>
        public COccRpts(BCDBInterface DBInterface, EZCommon.eLang_t eLang, string sReportName, short iItemId, short iItemBranchId)
            : this(DBInterface, eLang, sReportName, iItemId, iItemBranchId, DateTime.Today, DateTime.Today)
        {

        }
        /// <summary>
        /// The end becomes today; if the start is later than today, the full constructor moves the
        /// end to December 31 of the start year.
        /// </summary>
        public COccRpts(BCDBInterface DBInterface, EZCommon.eLang_t eLang, string sReportName,
        short iItemId, short iItemBranchId, DateTime dtReportStartDate)
            : this(DBInterface, eLang, sReportName, iItemId, iItemBranchId, dtReportStartDate, DateTime.Today)
        {

        }

        /// <summary>
        /// Covers one whole calendar month: the end is the first day of the next month and is not
        /// included, so a 30-day month gives _iTotalDays of 30.
        /// </summary>
        public COccRpts(BCDBInterface DBInterface, EZCommon.eLang_t eLang, string sReportName,
           short iItemId, short iItemBranchId, int iYear, int iMonth)
        {
            _DBInterface = DBInterface;
            m_eLang = eLang;
            this.Name = sReportName;
            _iItemId = iItemId;
            _iItemBranchId = iItemBranchId;
            _dtRptStart = new DateTime(iYear, iMonth, 1);
            _dtRptEnd = _dtRptStart.AddMonths(1);
            _bHeadOffice = false;
            m_htSIRes = new Hashtable();
            ClearData();
        }

        public COccRpts(BCDBInterface DBInterface, EZCommon.eLang_t eLang, string sReportName,
            short iItemId, short iItemBranchId, DateTime dtReportStartDate, DateTime dtReportEndDate)
        {
            // When the start is after the end, the end becomes December 31 of the start year;
            // because the end is excluded, December 31 itself is not counted.
            if (dtReportStartDate > dtReportEndDate)
            {
                dtReportEndDate = new DateTime(dtReportStartDate.Year, 12,
                    DateTime.DaysInMonth(dtReportStartDate.Year, 12));
            }
            _DBInterface = DBInterface;
            m_eLang = eLang;
            this.Name = sReportName;
            _iItemId = iItemId;
            _iItemBranchId = iItemBranchId;
            _dtRptStart = dtReportStartDate;
            _dtRptEnd = dtReportEndDate;
            _bHeadOffice = false;
            m_htSIRes = new Hashtable();
            ClearData();
        }
        #endregion

        /// <summary>
        /// Resets only the sub-item table and its counters; GBDay is left as it is.
        /// </summary>
        public void ClearData()
        {
            m_htSIRes.Clear();
            m_iExcStat = 0;
            m_iSubItems = 0;
        }

        public string Name
        {
            get { return m_sName; }
            set { m_sName = value; }
        }

        public bool HeadOffice
        {
            get { return _bHeadOffice; }
            set { _bHeadOffice = value; }
        }

        /// <summary>
        /// Counts nights in the range. Since the end is excluded, the 1st of a 31-day month to the
        /// 1st of the next gives 31.
        /// </summary>
        protected int _iTotalDays
        {
            get { return (_dtRptEnd - _dtRptStart).Days; }
        }

        public CSIOccInfo TotalInfo { get { return (CSIOccInfo)m_htSIRes[_TotalSiKey]; } }

        /// <summary>
        /// Builds a new list on each call, in Hashtable enumeration order, and includes the Total
        /// entry and any deleted-room entries.
        /// </summary>
        public List<CSIOccInfo> lstSIOccInfo
        {
            get
            {
                List<CSIOccInfo> lstSIOccInfo = new List<CSIOccInfo>();
                foreach (DictionaryEntry de in m_htSIRes)
                {
                    CSIOccInfo SIOccInfo = (CSIOccInfo)de.Value;
                    lstSIOccInfo.Add(SIOccInfo);
                }
                return lstSIOccInfo;
            }
        }


        public eLang_t Language
        {
            get { return m_eLang; }
            set { m_eLang = value; }
        }

        /// <summary>
        /// Gets the difference (number) of months between report start date and end date
        /// </summary>
        public int GetMonthDifference()
        {
            // Passes the day before the end because the end is excluded; a range of exactly one
            // calendar month then gives 0, and callers add 1 to get the number of month slots.
            return GetMonthDifference(_dtRptStart, _dtRptEnd.AddDays(-1));
        }

        /// <summary>
        /// Gets the difference (number) of months between start date and end date
        /// </summary>
        public static int GetMonthDifference(DateTime startDate, DateTime endDate)
        {
            // Counts calendar-month boundaries and ignores days. Example: November of one year to
            // February of the next gives 12*1 + 2 - 11 = 3. Reversed dates give the same positive
            // count.
            int monthsApart = Math.Abs(12 * (endDate.Year - startDate.Year) + endDate.Month - startDate.Month);
            return Math.Abs(monthsApart);
        }

        public Dictionary<DateTime, double> OccByDay // Only available if <=10 days selected
        {
            get
            {
                // Stays empty when GBDay was never built, which happens whenever the range is
                // longer than ten days.
                Dictionary<DateTime, double> dctRes = new Dictionary<DateTime, double>();
                if (this.GBDay != null)
                {
                    int iTotalRooms = 0;

                    // Total's iQty is the sum of iQty over the sub-items loaded by FillSubItems,
                    // including excluded ones; deleted-room entries are not part of it.
                    iTotalRooms = ((CSIOccInfo)m_htSIRes[_TotalSiKey]).iQty;
                    double dOccPrcnt;
                    foreach (KeyValuePair<DateTime, CSIOccResInfo> kvp in this.GBDay)
                    {
                        try
                        {
                            // Occupied units as a percentage of units left after out-of-order and
                            // other-use blocks. Example: 20 rooms, 2 out of order, none in other
                            // use and 9 occupied give 900 / 18 = 50.
                            dOccPrcnt = Convert.ToDouble(100 * kvp.Value.iOcc) /
                            Convert.ToDouble(iTotalRooms - kvp.Value.iOOO - kvp.Value.iOTH_OU);
                        }
                        catch
                        {
                            // Any exception while computing the percentage stores 0 for that date.
                            dOccPrcnt = 0;
                        }
                        dctRes.Add(kvp.Key, dOccPrcnt);
                    }

                }
                return dctRes;
            }
        }

        /// <summary>
        /// Loads the sub-items of the item and branch into m_htSIRes and then adds the Total entry;
        /// month arrays are allocated only when grouping by month.
        /// </summary>
        private void FillSubItems(bool bGroupByMonth)
        {
            ClearData();
            CSIOccInfo SIOccInfo;
            // Sorting by iSort then iSubItemId fixes the load order; the filter drops rows whose
            // iQty is zero or less.
            System.Data.DataView dvSubItems = _DBInterface.dsSubItems((Int16)_iItemId, (Int16)_iItemBranchId, 0).Tables[0].DefaultView;
            dvSubItems.Sort = "iSort, iSubItemId";
            dvSubItems.RowFilter = "iQty > 0";
            int iTotalRooms = 0;
            // One month slot per calendar month the range touches, counting the first month.
            int iMonthDif = this.GetMonthDifference() + 1;
            for (int i = 0; i < dvSubItems.Count; i++)
            {
                SIOccInfo = new CSIOccInfo();
                SIOccInfo.iItemId = _iItemId;
                SIOccInfo.iSubItemId = Convert.ToInt32(dvSubItems[i]["iSubItemId"]);
                SIOccInfo.sName = dvSubItems[i]["sName"].ToString();

                bool bDorm = false;
                try
                {
                    // A missing or unconvertible bDorm value leaves the sub-item treated as
                    // non-dorm.
                    bDorm = Convert.ToBoolean(dvSubItems[i]["bDorm"]);
                }
                catch
                { }
                // Dorm sub-items count one standard person per unit; others use iStandardPersons,
                // or 2 when that value cannot be converted.
                if (bDorm)
                {
                    SIOccInfo.iStandardPersons = 1;
                }
                else
                {
                    try
                    {
                        SIOccInfo.iStandardPersons = Convert.ToInt16(dvSubItems[i]["iStandardPersons"]);
                    }
                    catch
                    {
                        SIOccInfo.iStandardPersons = 2;
                    }
                }
                // Convert.ToInt16 throws for quantities outside the short range, and Fill then
                // returns false.
                SIOccInfo.iQty = Convert.ToInt16(dvSubItems[i]["iQty"]);
                // Excluded sub-items still add their quantity here, so Total's iQty includes them.
                iTotalRooms += SIOccInfo.iQty;
                try
                {
                    // A missing or unconvertible bExcStat value means the sub-item is not
                    // excluded.
                    SIOccInfo.bExcStat = Convert.ToBoolean(dvSubItems[i]["bExcStat"]);
                }
                catch
                {
                    SIOccInfo.bExcStat = false;
                }
                SIOccInfo.bDeletedRoom = false;
                if (SIOccInfo.bExcStat) { m_iExcStat++; }
                m_iSubItems++;
                if (bGroupByMonth)
                {
                    SIOccInfo.arrMonthResInfo = new CSIOccResInfo[iMonthDif];
                }
                // Seven weekday slots are always allocated, indexed like DayOfWeek with Sunday at
                // 0.
                SIOccInfo.aWeekDaysResInfo = new CSIOccResInfo[7];
                // Hashtable.Add throws on a repeated sub-item id, which makes Fill return false.
                m_htSIRes.Add(SIOccInfo.iSubItemId, SIOccInfo);
            }
            // The Total entry aggregates all other entries; its iQty is the summed quantity and it
            // has no standard persons.
            SIOccInfo = new CSIOccInfo();
            SIOccInfo.iItemId = _iItemId;
            SIOccInfo.iSubItemId = _TotalSiKey;
            SIOccInfo.sName = "Total";
            SIOccInfo.iStandardPersons = 0;
            // The summed room count must fit in a short, otherwise the conversion throws.
            SIOccInfo.iQty = Convert.ToInt16(iTotalRooms);
            SIOccInfo.bExcStat = false;
            SIOccInfo.bDeletedRoom = false;
            if (bGroupByMonth)
            {
                SIOccInfo.arrMonthResInfo = new CSIOccResInfo[iMonthDif];
            }
            SIOccInfo.aWeekDaysResInfo = new CSIOccResInfo[7];
            m_htSIRes.Add(SIOccInfo.iSubItemId, SIOccInfo);
        }

        /// <summary>
        /// Runs the whole load and returns false if any step throws; entries filled before the
        /// failure stay in m_htSIRes.
        /// </summary>
        public bool Fill(bool bGroupByMonth)
        {
            bool fRes = true;

            try
            {
                this.FillSubItems(bGroupByMonth);

                // get the reservations for these subitems
                DataSet ds = _DBInterface.dsReservations_2((Int16)_iItemId, (Int16)_iItemBranchId, _dtRptStart, _dtRptEnd);
                // Deleted rooms must be inserted before FillResLines, because FillResLines only
                // processes sub-items already in m_htSIRes.
                this.InsertDeletedRooms(ds, bGroupByMonth);
                this.FillResLines(ds, bGroupByMonth);
            }
            catch (Exception)
            {
                fRes = false;
            }
            return fRes;
        }

        /// <summary>
        /// Fills with month grouping and returns the Total entry's months as rows, or null when
        /// Fill failed.
        /// </summary>
        public DataTable dtbl_FillReservationsByMonth()
        {
            bool bGroupByMonth = true;
            if (!Fill(bGroupByMonth)) return null;
            return this.GetDataTableByMonth();
        }

        /// <summary>
        /// Fills the "GBDay" dictionary
        /// </summary>
        /// <param name="tbl"></param>
        private bool Fill_GBDay(DataTable tbl)
        {
            // Adds each kept reservation's daily counts to GBDay across all non-excluded
            // sub-items. Exceptions are caught, and the method returns true in every case.
            bool fRes = true;

            try
            {
                DateTime dtStart, dtEnd;
                Int16 iOTH_HU;
                int iStandardPersons, iOccQty;
                int iSubItemId, iOrderId;
                CSIOccInfo SIOccInfo;
                // GBDay is created with one zeroed entry per date only on first use; later calls
                // add to the existing entries.
                if (this.GBDay == null)
                {

                    this.GBDay = new Dictionary<DateTime, CSIOccResInfo>();
                    for (DateTime dtDate = _dtRptStart; dtDate < _dtRptEnd; dtDate = dtDate.AddDays(1))
                    {
                        CSIOccResInfo SIOccResInfo = new CSIOccResInfo();
                        // Each date entry counts as a single night of range.
                        SIOccResInfo.iNightsInRange = 1;
                        this.GBDay.Add(dtDate, SIOccResInfo);
                    }

                }
                foreach (DataRow dr in tbl.Rows)
                {
                    // Only rows whose iStatus is 1 are counted here.
                    if (Convert.ToInt32(dr["iStatus"]) == 1)
                    {
                        iSubItemId = Convert.ToInt32(dr["iSubItemId"]);
                        iOrderId = Convert.ToInt32(dr["iOrderId"]);
                        // The entry is found by sub-item id, so FillSubItems and
                        // InsertDeletedRooms must already have added it.
                        SIOccInfo = (CSIOccInfo)m_htSIRes[iSubItemId];
                        if (!SIOccInfo.bExcStat && !SIOccInfo.bDeletedRoom)
                        {
                            dtStart = Convert.ToDateTime(dr["dtStart"]);
                            dtEnd = Convert.ToDateTime(dr["dtEnd"]);
                            // Clamping keeps every visited date inside the range so that the GBDay
                            // lookup finds a key: start no earlier than the range start, end no
                            // later than its last day.
                            if (dtStart < _dtRptStart) dtStart = _dtRptStart;
                            if (dtEnd >= _dtRptEnd) dtEnd = _dtRptEnd.AddDays(-1);
                            iOTH_HU = Convert.ToInt16(dr["iOTH_HU"]);
                            try
                            {
                                // Falls back to 2 beds and 1 unit when iBeds or iQty cannot be
                                // converted.
                                iStandardPersons = Convert.ToInt32(dr["iBeds"]);
                            }
                            catch
                            {
                                iStandardPersons = 2;
                            }
                            try
                            {
                                iOccQty = Convert.ToInt32(dr["iQty"]);
                            }
                            catch
                            {
                                iOccQty = 1;
                            }
                            // dtEnd is inclusive here, so a row from the 3rd to the 5th touches
                            // three dates.
                            for (DateTime dt = dtStart; dt <= dtEnd; dt = dt.AddDays(1))
                            {
                                CSIOccResInfo SIOccResInfo = GBDay[dt];
                                // An iOTH_HU value of 2 takes precedence; otherwise a negative
                                // order id marks an out-of-order block, and any other row adds
                                // occupied units and persons.
                                if (iOTH_HU == 2)
                                {
                                    SIOccResInfo.iOTH_OU = Convert.ToInt16(SIOccResInfo.iOTH_OU + 1);
                                }
                                else
                                {
                                    if (iOrderId < 0)
                                    {
                                        SIOccResInfo.iOOO = Convert.ToInt16(SIOccResInfo.iOOO + 1);
                                    }
                                    else
                                    {
                                        SIOccResInfo.iOcc = Convert.ToInt16(SIOccResInfo.iOcc + iOccQty);
                                        SIOccResInfo.iOccPersons = Convert.ToInt16(SIOccResInfo.iOccPersons + iStandardPersons);
                                    }
                                }
                                // Writing the entry back keeps the update when CSIOccResInfo is a
                                // value type.
                                GBDay[dt] = SIOccResInfo;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            return fRes;
        }

        /// <summary>
        /// Adds one sub-item's reservations within one window to the sub-item and to Total. iIndex
        /// is the month slot, or -1 for the whole range without month arrays. Returns false only
        /// when the row loop throws; the Total entry is stored back either way.
        /// </summary>
        private bool FillResLines_2(ref DataTable table, ref CSIOccInfo SubItem, DateTime a_dtStart, DateTime a_dtEnd, short iIndex)
        {
            bool fresult = true;
            // Excluded sub-items contribute nothing and report success.
            if (SubItem.bExcStat)
            {	//no occ!
                return fresult;
            }

            bool bDeletedRoom = SubItem.bDeletedRoom;
            DateTime dtStart, dtEnd;
            int iSubItemId, iOrderId, iStandardPersons, iOccQty;
            Int16 iOTH_HU;
            CSIOccInfo TotalSIOccInfo = (CSIOccInfo)m_htSIRes[_TotalSiKey];
            string sFilter;
            if (iIndex >= 0)
            {
                ref var tmpsi = ref SubItem.arrMonthResInfo[iIndex];
                // Nights in the window, the window end being excluded; a window from the 15th to
                // the 1st of a 30-day month's successor gives 16.
                tmpsi.iNightsInRange = Convert.ToInt32((a_dtEnd - a_dtStart).Days);
                SubItem.arrMonthResInfo[iIndex].sDesc = a_dtStart.ToString("MM/yy");
                SubItem.arrMonthResInfo[iIndex].dtHeadOfMonth = a_dtStart;
                // One daily slot per night of the window; slot n holds day-of-month a_dtStart.Day
                // + n.
                SubItem.arrMonthResInfo[iIndex].arrDayilyResInfo = new CSIOccDailyResInfo[SubItem.arrMonthResInfo[iIndex].iNightsInRange];
                for (int n = 0; n < SubItem.arrMonthResInfo[iIndex].arrDayilyResInfo.Length; n++)
                {
                    SubItem.arrMonthResInfo[iIndex].arrDayilyResInfo[n].iDayOfMonth = Convert.ToInt16(a_dtStart.Day + n);
                }

                if (!bDeletedRoom)
                {
                    // Total's capacity for the month grows by nights times units. Example: a
                    // 31-day window and 4 units add 124. Deleted rooms add reserved nights further
                    // below instead.
                    TotalSIOccInfo.arrMonthResInfo[iIndex].iNightsInRange += SubItem.arrMonthResInfo[iIndex].iNightsInRange * SubItem.iQty;
                }
                // Total's label and head date come from the first sub-item that reaches this month
                // slot.
                if (TotalSIOccInfo.arrMonthResInfo[iIndex].sDesc == null)
                {
                    TotalSIOccInfo.arrMonthResInfo[iIndex].sDesc = a_dtStart.ToString("MM/yy");
                    TotalSIOccInfo.arrMonthResInfo[iIndex].dtHeadOfMonth = a_dtStart;
                }
            }
            if (iIndex == -1)
            {
                // Whole-range mode takes every row of the sub-item, because the reservation query
                // is already bounded by the report range.
                sFilter = string.Format("iSubItemId = {0}", SubItem.iSubItemId);
            }
            else
            {
                // Keeps rows that overlap the window from a_dtStart to its last day, comparing
                // against yyyy-MM-dd literals in any of four ways: window start inside the stay,
                // window end inside the stay, stay start inside the window, or stay end on or
                // after the window start.
                sFilter = string.Format("iSubItemId = {0} AND (" +
                                "('{1}' >= dtStart and  '{1}' <= dtEnd) or" +
                                "('{2}' >= dtStart and '{2}' <= dtEnd) or" +
                                "(dtStart >= '{1}' and dtStart <= '{2}') or" +
                                "(dtEnd >= '{1}' and dtStart <= '{2}'))",
                    SubItem.iSubItemId,
                    a_dtStart.ToString("yyyy-MM-dd"),
                    a_dtEnd.AddDays(-1).ToString("yyyy-MM-dd"));
            }

            try
            {
                foreach (DataRow dr in table.Select(sFilter))
                {
                    iOrderId = Convert.ToInt32(dr["iOrderId"]);
                    // Rows not in kept status count only as cancellations, and only when they have
                    // a positive order id.
                    if (Convert.ToInt16(dr["iStatus"]) != (short)TResStatus.rsKept)
                    {
                        if (iOrderId > 0)
                        {
                            dtStart = Convert.ToDateTime(dr["dtStart"]);
                            // A cancellation belongs to the window in which the reservation
                            // starts, so an overlapping stay is not counted again in later months.
                            if (dtStart >= a_dtStart && dtStart < a_dtEnd)
                            {
                                // Orders are deduplicated by item id and order id, so several rows
                                // of one order count once. The same dictionaries serve
                                // reservations, so a key already seen in one branch is not counted
                                // again in the other.
                                string sDistKey = SubItem.iItemId.ToString() + "~" + iOrderId.ToString();

                                if (SubItem.lstDistinctOrderId == null) { SubItem.lstDistinctOrderId = new Dictionary<string, int>(); }
                                // Total keeps its own dictionary, so an order spanning several
                                // sub-items counts once in Total but once in each sub-item.
                                if (TotalSIOccInfo.lstDistinctOrderId == null) { TotalSIOccInfo.lstDistinctOrderId = new Dictionary<string, int>(); }

                                if (!SubItem.lstDistinctOrderId.ContainsKey(sDistKey))
                                {
                                    SubItem.lstDistinctOrderId.Add(sDistKey, iOrderId);
                                    SubItem.iCancellations++;
                                }
                                if (!TotalSIOccInfo.lstDistinctOrderId.ContainsKey(sDistKey))
                                {
                                    TotalSIOccInfo.lstDistinctOrderId.Add(sDistKey, iOrderId);
                                    TotalSIOccInfo.iCancellations++;
                                }


                                if (iIndex >= 0)
                                {
                                    if (SubItem.arrMonthResInfo[iIndex].lstDistinctOrderId == null) { SubItem.arrMonthResInfo[iIndex].lstDistinctOrderId = new Dictionary<string, int>(); }
                                    if (TotalSIOccInfo.arrMonthResInfo[iIndex].lstDistinctOrderId == null) { TotalSIOccInfo.arrMonthResInfo[iIndex].lstDistinctOrderId = new Dictionary<string, int>(); }


                                    if (!SubItem.arrMonthResInfo[iIndex].lstDistinctOrderId.ContainsKey(sDistKey))
                                    {
                                        SubItem.arrMonthResInfo[iIndex].lstDistinctOrderId.Add(sDistKey, iOrderId);
                                        SubItem.arrMonthResInfo[iIndex].iCancellations++;
                                    }

                                    if (!TotalSIOccInfo.arrMonthResInfo[iIndex].lstDistinctOrderId.ContainsKey(sDistKey))
                                    {
                                        TotalSIOccInfo.arrMonthResInfo[iIndex].lstDistinctOrderId.Add(sDistKey, iOrderId);
                                        TotalSIOccInfo.arrMonthResInfo[iIndex].iCancellations++;
                                    }
                                }
                            }
                        }
                        // Skips the occupancy counting below for every non-kept row, including
                        // those with order id zero or less.
                        continue;
                    }
                    dtStart = Convert.ToDateTime(dr["dtStart"]);
                    dtEnd = Convert.ToDateTime(dr["dtEnd"]);
                    // Clamps the stay to the window; the end becomes inclusive, at most the
                    // window's last night.
                    if (dtStart < a_dtStart) dtStart = a_dtStart;
                    if (dtEnd >= a_dtEnd) dtEnd = a_dtEnd.AddDays(-1);
                    // Offset of the first night into the window's daily array. Example: a window
                    // starting on the 15th and a stay clamped to start on the 18th give slot 3.
                    Int16 iRowIndex = Convert.ToInt16(dtStart.Day - a_dtStart.Day);
                    iOTH_HU = Convert.ToInt16(dr["iOTH_HU"]);
                    try
                    {
                        iStandardPersons = Convert.ToInt32(dr["iBeds"]);
                    }
                    catch
                    {
                        iStandardPersons = 2;
                    }
                    try
                    {
                        iOccQty = Convert.ToInt32(dr["iQty"]);
                    }
                    catch
                    {
                        iOccQty = 1;
                    }
                    // The clamped end is inclusive, hence the +1: nights from the 18th to the 20th
                    // give 3.
                    Int16 iNights = Convert.ToInt16((dtEnd - dtStart).Days + 1);
                    // Deleted rooms added no base capacity above, so their reserved nights become
                    // Total's capacity for the month.
                    if (bDeletedRoom && iIndex >= 0)
                    {
                        TotalSIOccInfo.arrMonthResInfo[iIndex].iNightsInRange += iNights;
                    }
                    // A negative order id is an out-of-order block; an otOth_Occup row is other
                    // use. A row can be both and then adds to both counters.
                    if ((iOrderId < 0) || iOTH_HU == (Int16)TOccType.otOth_Occup)
                    {
                        if (iOrderId < 0)
                        {
                            SubItem.iOOO += Convert.ToInt16(iNights * iOccQty);
                            TotalSIOccInfo.iOOO += Convert.ToInt16(iNights * iOccQty);
                            if (iIndex >= 0)
                            {
                                SubItem.arrMonthResInfo[iIndex].iOOO += Convert.ToInt16(iNights * iOccQty);
                                for (int r = 0; r < iNights; r++)
                                {
                                    SubItem.arrMonthResInfo[iIndex].arrDayilyResInfo[iRowIndex + r].iOOO += Convert.ToInt16(iOccQty);
                                }
                                TotalSIOccInfo.arrMonthResInfo[iIndex].iOOO += Convert.ToInt16(iNights * iOccQty);

                            }
                        }
                        if (iOTH_HU == (Int16)TOccType.otOth_Occup)
                        {
                            SubItem.iOTH_OU += Convert.ToInt16(iNights * iOccQty);
                            TotalSIOccInfo.iOTH_OU += Convert.ToInt16(iNights * iOccQty);

                            if (iIndex >= 0)
                            {
                                SubItem.arrMonthResInfo[iIndex].iOTH_OU += Convert.ToInt16(iNights * iOccQty);
                                for (int r = 0; r < iNights; r++)
                                {
                                    SubItem.arrMonthResInfo[iIndex].arrDayilyResInfo[iRowIndex + r].iOTH_OU += Convert.ToInt16(iOccQty);
                                }
                                TotalSIOccInfo.arrMonthResInfo[iIndex].iOTH_OU += Convert.ToInt16(iNights * iOccQty);

                            }
                        }
                    }
                    else
                    {
                        // All other kept rows are real reservations, counted once per order key
                        // and adding units times nights and persons times nights.
                        string sDistKey = SubItem.iItemId.ToString() + "~" + iOrderId.ToString();

                        if (SubItem.lstDistinctOrderId == null) { SubItem.lstDistinctOrderId = new Dictionary<string, int>(); }
                        if (TotalSIOccInfo.lstDistinctOrderId == null) { TotalSIOccInfo.lstDistinctOrderId = new Dictionary<string, int>(); }

                        if (!SubItem.lstDistinctOrderId.ContainsKey(sDistKey))
                        {
                            SubItem.lstDistinctOrderId.Add(sDistKey, iOrderId);
                            SubItem.iReservations++;
                        }
                        if (!TotalSIOccInfo.lstDistinctOrderId.ContainsKey(sDistKey))
                        {
                            TotalSIOccInfo.lstDistinctOrderId.Add(sDistKey, iOrderId);
                            TotalSIOccInfo.iReservations++;
                        }


                        // Example: 3 nights with iQty 2 and 2 beds add 6 to iOcc and 6 to
                        // iOccPersons.
                        SubItem.iOcc += Convert.ToInt16(iNights * iOccQty);
                        SubItem.iOccPersons += iNights * iStandardPersons;

                        TotalSIOccInfo.iOcc += Convert.ToInt16(iNights * iOccQty);
                        TotalSIOccInfo.iOccPersons += iNights * iStandardPersons;

                        if (iIndex >= 0)
                        {
                            if (SubItem.arrMonthResInfo[iIndex].lstDistinctOrderId == null) { SubItem.arrMonthResInfo[iIndex].lstDistinctOrderId = new Dictionary<string, int>(); }
                            if (!SubItem.arrMonthResInfo[iIndex].lstDistinctOrderId.ContainsKey(sDistKey))
                            {
                                SubItem.arrMonthResInfo[iIndex].lstDistinctOrderId.Add(sDistKey, iOrderId);
                                SubItem.arrMonthResInfo[iIndex].iReservations++;

                            }

                            SubItem.arrMonthResInfo[iIndex].iOcc += Convert.ToInt16(iNights * iOccQty);
                            SubItem.arrMonthResInfo[iIndex].iOccPersons += iNights * iStandardPersons;

                            TotalSIOccInfo.arrMonthResInfo[iIndex].iOcc += Convert.ToInt16(iNights * iOccQty);
                            TotalSIOccInfo.arrMonthResInfo[iIndex].iOccPersons += iNights * iStandardPersons;

                            if (TotalSIOccInfo.arrMonthResInfo[iIndex].lstDistinctOrderId == null) { TotalSIOccInfo.arrMonthResInfo[iIndex].lstDistinctOrderId = new Dictionary<string, int>(); }
                            if (!TotalSIOccInfo.arrMonthResInfo[iIndex].lstDistinctOrderId.ContainsKey(sDistKey))
                            {
                                TotalSIOccInfo.arrMonthResInfo[iIndex].lstDistinctOrderId.Add(sDistKey, iOrderId);
                                TotalSIOccInfo.arrMonthResInfo[iIndex].iReservations++;
                            }

                            // The daily slots get units and beds per night for the sub-item only;
                            // Total has no daily array.
                            for (int r = 0; r < iNights; r++)
                            {
                                SubItem.arrMonthResInfo[iIndex].arrDayilyResInfo[iRowIndex + r].iBedsOcc += iStandardPersons;
                                SubItem.arrMonthResInfo[iIndex].arrDayilyResInfo[iRowIndex + r].iOcc += Convert.ToInt16(iOccQty);
                            }
                        }
                        // Weekday counts are kept only on Total, one increment per night on that
                        // night's DayOfWeek slot.
                        for (DateTime dtD = dtStart; dtD <= dtEnd; dtD = dtD.AddDays(1))
                        {
                            int iDayOfWeek = Convert.ToInt32(dtD.DayOfWeek);
                            TotalSIOccInfo.aWeekDaysResInfo[iDayOfWeek].iOccPersons += iStandardPersons;
                            TotalSIOccInfo.aWeekDaysResInfo[iDayOfWeek].iOcc += Convert.ToInt16(iOccQty);
                        }

                    }
                }
            }
            catch (Exception)
            {
                fresult = false;
            }
            // Stores Total back in the table, which keeps the changes when CSIOccInfo is a value
            // type.
            m_htSIRes[_TotalSiKey] = TotalSIOccInfo;
            return fresult;
        }




        /// <summary>
        /// Runs FillResLines_2 for every non-excluded entry other than Total, over successive month
        /// windows or once for the whole range. It then builds GBDay for ranges of ten days or
        /// fewer.
        /// </summary>
        private void FillResLines(DataSet ds, bool bByMonth)
        {
            bool fresult = true;
            DateTime dtStart, dtEnd;
            DataTable dt = ds.Tables[0];
            // Copies the keys first so that writing entries back into m_htSIRes during the loop
            // does not disturb an enumerator.
            ArrayList al = new ArrayList(m_htSIRes.Keys);
            int iSubItemId = 0;
            int iMonthDif = this.GetMonthDifference() + 1;
            for (int i = 0; fresult && i < al.Count; i++)
            {
                iSubItemId = (int)al[i];
                if (iSubItemId != _TotalSiKey)
                {
                    CSIOccInfo SubItem = (CSIOccInfo)m_htSIRes[iSubItemId];
                    if (!SubItem.bExcStat)
                    {
                        dtStart = _dtRptStart;
                        // The first window ends on the 1st of the month after the start, or at the
                        // range end if that is earlier. Example: a range from the 15th to the 15th
                        // two months later gives windows 15th to 1st, 1st to 1st, and 1st to 15th.
                        dtEnd = new DateTime(dtStart.Year, dtStart.Month, DateTime.DaysInMonth(dtStart.Year, dtStart.Month)).AddDays(1);
                        if (dtEnd > _dtRptEnd) dtEnd = _dtRptEnd;
                        if (bByMonth)
                        {
                            // In month mode the result of FillResLines_2 is not checked; in
                            // whole-range mode a false result stops the loop over sub-items.
                            for (short iIndex = 0; iIndex < iMonthDif; iIndex++)
                            {
                                FillResLines_2(ref dt, ref SubItem, dtStart, dtEnd, iIndex);
                                // After the first window each window starts on a 1st, and the last
                                // window is cut at the range end.
                                dtStart = dtEnd;
                                dtEnd = dtStart.AddMonths(1);
                                if (dtEnd > _dtRptEnd) dtEnd = _dtRptEnd;
                            }
                        }
                        else
                        {
                            fresult = FillResLines_2(ref dt, ref SubItem, _dtRptStart, _dtRptEnd, -1);
                        }
                        // Writes the entry back, because FillResLines_2 changed the local copy
                        // passed by ref.
                        m_htSIRes[SubItem.iSubItemId] = SubItem;
                    }
                }

            }
            if (this._iTotalDays <= 10) { this.Fill_GBDay(dt); }
            if (!fresult) ds = null;
        }

        /// <summary>
        /// Adds an entry for each sub-item id found in the reservations but not loaded by
        /// FillSubItems. Ids of zero or less are skipped.
        /// </summary>
        private void InsertDeletedRooms(DataSet ds, bool bByMonth)
        {
            // ToTable(true, ...) gives the distinct iSubItemId values of the reservation rows.
            DataTable dt = ds.Tables[0].DefaultView.ToTable(true, new string[] { "iSubItemId" });
            foreach (DataRow dr in dt.Rows)
            {
                if (Convert.ToInt32(dr["iSubItemId"]) <= 0)
                {
                }
                else
                {
                    if (!m_htSIRes.ContainsKey(Convert.ToInt32(dr["iSubItemId"])))
                    {
                        CSIOccInfo SIOccInfo = new CSIOccInfo();
                        SIOccInfo.iItemId = _iItemId;
                        SIOccInfo.iSubItemId = Convert.ToInt32(dr["iSubItemId"]);
                        // Such entries end with bExcStat false, so their reservations are counted.
                        // They assume 1 unit and 2 standard persons and get no weekday array.
                        SIOccInfo.bDeletedRoom = true;
                        SIOccInfo.bExcStat = true;
                        SIOccInfo.iStandardPersons = 2;
                        SIOccInfo.iQty = 1;
                        SIOccInfo.bExcStat = false;
                        // The label is the translation of "DeletedRoom" in the report language.
                        SIOccInfo.sName = _DBInterface.Translate("DeletedRoom", m_eLang);
                        if (bByMonth)
                        {
                            // Uses the same slot count as FillSubItems, so index iIndex lines up
                            // with Total's months.
                            SIOccInfo.arrMonthResInfo = new CSIOccResInfo[this.GetMonthDifference() + 1];
                        }
                        m_htSIRes.Add(SIOccInfo.iSubItemId, SIOccInfo);
                        m_iSubItems++;
                    }
                }
            }
        }

        /// <summary>
        /// Turns Total's month slots into rows, one per month that has data.
        /// </summary>
        private DataTable GetDataTableByMonth()
        {
            DataTable retTable = new DataTable("dtblOccMonth");
            retTable.Columns.Add("dtStartDate", typeof(System.DateTime));
            retTable.Columns.Add("iOcc", typeof(System.Int16));
            retTable.Columns.Add("iOccPersons", typeof(System.Int32));
            retTable.Columns.Add("iOOO", typeof(System.Int16));
            retTable.Columns.Add("iOTH_OU", typeof(System.Int16));
            retTable.Columns.Add("iNightsInRange", typeof(System.Int32));
            retTable.Columns.Add("sMonthName", typeof(System.String));
            retTable.Columns.Add("iReservations", typeof(System.Int16));
            retTable.Columns.Add("iCancellations", typeof(System.Int16));

            CSIOccInfo tmpSI = (CSIOccInfo)m_htSIRes[_TotalSiKey];
            for (int i = 0; i < tmpSI.arrMonthResInfo.Length; i++)
            {
                // Only slots whose head date was set pass, because an unset DateTime lies below
                // the cutoff.
                if (Convert.ToDateTime(tmpSI.arrMonthResInfo[i].dtHeadOfMonth) > Convert.ToDateTime("2001-01-01"))
                {
                    DataRow tmpRow = retTable.NewRow();
                    tmpRow["dtStartDate"] = tmpSI.arrMonthResInfo[i].dtHeadOfMonth;

                    tmpRow["iOcc"] = tmpSI.arrMonthResInfo[i].iOcc;
                    tmpRow["iOccPersons"] = tmpSI.arrMonthResInfo[i].iOccPersons;
                    tmpRow["iOOO"] = tmpSI.arrMonthResInfo[i].iOOO;
                    tmpRow["iOTH_OU"] = tmpSI.arrMonthResInfo[i].iOTH_OU;
                    // The nights column is capacity minus out-of-order and other-use nights, the
                    // same denominator used for occupancy percentages elsewhere.
                    tmpRow["iNightsInRange"] = tmpSI.arrMonthResInfo[i].iNightsInRange - (tmpSI.arrMonthResInfo[i].iOOO + tmpSI.arrMonthResInfo[i].iOTH_OU);
                    tmpRow["sMonthName"] = tmpSI.arrMonthResInfo[i].sDesc;
                    tmpRow["iReservations"] = tmpSI.arrMonthResInfo[i].iReservations;
                    tmpRow["iCancellations"] = tmpSI.arrMonthResInfo[i].iCancellations;
                    retTable.Rows.Add(tmpRow);
                }
            }
            return retTable;
        }

        /// <summary>
        /// Writes one SubItem element per non-excluded entry with counts and percentages, then
        /// either overall totals or per-month totals. Month grouping needs a prior Fill with
        /// grouping so that the month arrays exist.
        /// </summary>
        public string GetXml_ByRoomType(bool bGroupByMonth)
        {
            StringBuilder sb = new StringBuilder();
            XmlWriter w = XmlWriter.Create(sb);
            int iDays = this._iTotalDays;
            // A zero-day range counts as one day to avoid a zero capacity.
            if (iDays == 0) iDays = 1;
            int iMonthDif = this.GetMonthDifference() + 1;
            int iTotalOcc = 0, iTotalOccBeds = 0;
            double iTotalRooms = 0, iTotalRoomsBeds = 0;
            int iTotalNights = 0;
            w.WriteStartDocument();
            w.WriteStartElement("NewDataSet");
            w.WriteElementString("sRptName", this.m_sName);

            if (bGroupByMonth)
            {
                // Time range
                DateTime dtMonth = _dtRptStart;
                w.WriteStartElement("Range");
                w.WriteElementString("Start", _dtRptStart.ToString());
                w.WriteElementString("End", _dtRptEnd.ToString());
                w.WriteStartElement("Months");
                // Month names come straight from the range start, one per month slot, in the same
                // MM/yy form as the slots' own labels.
                for (Int16 iIndex = 0; iIndex < iMonthDif; iIndex++)
                {
                    w.WriteStartElement("Month");
                    w.WriteElementString("Name", dtMonth.ToString("MM/yy"));
                    dtMonth = dtMonth.AddMonths(1);
                    w.WriteEndElement();
                }
                w.WriteEndElement();
                w.WriteEndElement(); // </Range>
            }


            w.WriteStartElement("SubItems");
            // Elements follow Hashtable enumeration order, not the sort order applied in
            // FillSubItems.
            foreach (System.Collections.DictionaryEntry de in m_htSIRes)
            {
                CSIOccInfo SubItem = (CSIOccInfo)de.Value;
                if (SubItem.iSubItemId == _TotalSiKey) continue;
                if (SubItem.bExcStat) continue;
                // Capacity is days times units minus blocked nights. Example: 30 days times 4
                // units minus 6 out of order gives 114, and 57 occupied then gives 50.
                double iSubItemDays = iDays * SubItem.iQty;
                iSubItemDays = iSubItemDays - (SubItem.iOOO + SubItem.iOTH_OU);
                double dOccPrcnt = SubItem.iOcc / iSubItemDays;
                dOccPrcnt = Math.Round((dOccPrcnt * 100), 2, MidpointRounding.AwayFromZero);
                // Bed occupancy divides occupied persons by capacity times standard persons.
                // Example: 114 times 2 gives 228 beds, and 114 persons give 50.
                double dOccBedsPrcnt = SubItem.iOccPersons / (iSubItemDays * SubItem.iStandardPersons);
                dOccBedsPrcnt = Math.Round((dOccBedsPrcnt * 100), 2, MidpointRounding.AwayFromZero);
                iTotalOcc += SubItem.iOcc;
                iTotalOccBeds += SubItem.iOccPersons;
                // Running sums over the written sub-items feed the SubItemTotal element used
                // without month grouping.
                iTotalRooms += iSubItemDays;
                iTotalRoomsBeds += iSubItemDays * SubItem.iStandardPersons;
                iTotalNights += Convert.ToInt32(iSubItemDays);

                w.WriteStartElement("SubItem");
                w.WriteElementString("SubItemId", SubItem.iSubItemId.ToString());
                w.WriteElementString("Name", SubItem.sName);
                w.WriteElementString("Qty", SubItem.iQty.ToString());
                w.WriteElementString("StandardPersons", SubItem.iStandardPersons.ToString());
                w.WriteElementString("Occ", SubItem.iOcc.ToString("N0"));
                w.WriteElementString("OccPersons", SubItem.iOccPersons.ToString("N0"));
                w.WriteElementString("OOO", SubItem.iOOO.ToString());
                w.WriteElementString("iOTH_OU", SubItem.iOTH_OU.ToString());
                w.WriteElementString("OccPercent", dOccPrcnt.ToString());
                w.WriteElementString("OccPresonsPercent", dOccBedsPrcnt.ToString());
                w.WriteElementString("iNightsInRange", Convert.ToInt32(iSubItemDays).ToString("N0"));
                if (bGroupByMonth)
                {
                    w.WriteStartElement("Months");
                    for (Int16 iIndex2 = 0; iIndex2 < iMonthDif; iIndex2++)
                    {
                        w.WriteStartElement("Month");
                        w.WriteElementString("Name", SubItem.arrMonthResInfo[iIndex2].sDesc);
                        w.WriteElementString("iOcc", SubItem.arrMonthResInfo[iIndex2].iOcc.ToString("N0"));
                        w.WriteElementString("iOccPersons", SubItem.arrMonthResInfo[iIndex2].iOccPersons.ToString("N0"));
                        w.WriteElementString("iOOO", SubItem.arrMonthResInfo[iIndex2].iOOO.ToString());
                        w.WriteElementString("iOTH_OU", SubItem.arrMonthResInfo[iIndex2].iOTH_OU.ToString());
                        w.WriteElementString("iNightsInMonth", SubItem.arrMonthResInfo[iIndex2].iNightsInRange.ToString("N0"));
                        w.WriteElementString("iCancellations", SubItem.arrMonthResInfo[iIndex2].iCancellations.ToString("N0"));
                        // Month capacity per sub-item is nights in the window times units, minus
                        // that month's blocked nights.
                        double iNightsInMonth = SubItem.arrMonthResInfo[iIndex2].iNightsInRange * SubItem.iQty;
                        iNightsInMonth = iNightsInMonth - (SubItem.arrMonthResInfo[iIndex2].iOOO + SubItem.arrMonthResInfo[iIndex2].iOTH_OU);
                        w.WriteElementString("dSINightsInMonth", iNightsInMonth.ToString("N0"));
                        dOccPrcnt = SubItem.arrMonthResInfo[iIndex2].iOcc / iNightsInMonth;
                        dOccPrcnt = Math.Round((dOccPrcnt * 100), 2, MidpointRounding.AwayFromZero);
                        dOccBedsPrcnt = SubItem.arrMonthResInfo[iIndex2].iOccPersons / (iNightsInMonth * SubItem.iStandardPersons);
                        dOccBedsPrcnt = Math.Round((dOccBedsPrcnt * 100), 2, MidpointRounding.AwayFromZero);
                        w.WriteElementString("OccPercent", dOccPrcnt.ToString());
                        w.WriteElementString("OccPresonsPercent", dOccBedsPrcnt.ToString());
                        w.WriteEndElement();
                    }
                    w.WriteEndElement();
                }
                w.WriteEndElement();
            }
            w.WriteEndElement();


            if (!bGroupByMonth)
            {
                w.WriteStartElement("SubItemTotal");
                w.WriteElementString("Occ", iTotalOcc.ToString("N0"));
                // Overall percentages divide the summed occupancy by the summed capacities,
                // weighting each sub-item by its size.
                w.WriteElementString("OccPercent", Math.Round(((iTotalOcc / iTotalRooms) * 100), 2, MidpointRounding.AwayFromZero).ToString());
                w.WriteElementString("OccPersons", iTotalOccBeds.ToString("N0"));
                w.WriteElementString("OccPresonsPercent", Math.Round(((iTotalOccBeds / iTotalRoomsBeds) * 100), 2, MidpointRounding.AwayFromZero).ToString());
                w.WriteElementString("iNightsInRange", iTotalNights.ToString("N0"));
                w.WriteEndElement(); // </SubItemTotal>
            }
            else
            {
                // Totals for all SubItems
                CSIOccInfo TotalSubItem = (CSIOccInfo)m_htSIRes[_TotalSiKey];
                w.WriteStartElement("TotalMonths");
                double iNightsInMonth = 0;
                double dTotalOccPrcnt = 0;
                double dTotalSINightsInMonth = 0;
                for (Int16 iIndex2 = 0; iIndex2 < iMonthDif; iIndex2++)
                {
                    // Total's month capacity already holds nights times units plus deleted-room
                    // nights; blocked nights are subtracted here.
                    iNightsInMonth = TotalSubItem.arrMonthResInfo[iIndex2].iNightsInRange - (TotalSubItem.arrMonthResInfo[iIndex2].iOOO + TotalSubItem.arrMonthResInfo[iIndex2].iOTH_OU);
                    dTotalSINightsInMonth += iNightsInMonth;
                    double dOccPrcnt = TotalSubItem.arrMonthResInfo[iIndex2].iOcc / iNightsInMonth;
                    dOccPrcnt = Math.Round((dOccPrcnt * 100), 2, MidpointRounding.AwayFromZero);
                    w.WriteStartElement("Month");
                    w.WriteElementString("OccPercent", dOccPrcnt.ToString());
                    w.WriteEndElement();
                }
                // Add the total percentage
                w.WriteStartElement("Month");
                // The final Month element divides Total's occupied units by the sum of all month
                // capacities.
                dTotalOccPrcnt = TotalSubItem.iOcc / dTotalSINightsInMonth;
                dTotalOccPrcnt = Math.Round((dTotalOccPrcnt * 100), 2, MidpointRounding.AwayFromZero);
                w.WriteElementString("OccPercent", dTotalOccPrcnt.ToString());
                w.WriteEndElement(); // </Month>
                w.WriteEndElement(); // </TotalMonths>
            }

            w.WriteEndElement(); // </NewDataSet>
            w.WriteEndDocument();


            // Flushing and closing completes the document in the StringBuilder before it is read.
            w.Flush();
            w.Close();

            return sb.ToString();
        }

        /// <summary>
        /// Writes Total's month slots with reservations, cancellations, free capacity and
        /// occupancy, then a Total element for the whole range. Needs a prior Fill with month
        /// grouping so that the month array exists.
        /// </summary>
        public string GetXml_ByMonth()
        {
            StringBuilder sb = new StringBuilder();
            XmlWriter w = XmlWriter.Create(sb);
            int iDays = this._iTotalDays;
            int iMonthDif = this.GetMonthDifference() + 1;

            w.WriteStartDocument();
            w.WriteStartElement("NewDataSet");
            w.WriteElementString("sRptName", this.m_sName);

            CSIOccInfo TotalSubItem = (CSIOccInfo)m_htSIRes[_TotalSiKey];
            // Totals for all SubItems
            int iTotalSINightsInMonth = 0;
            foreach (CSIOccResInfo SIOccResInfo in TotalSubItem.arrMonthResInfo)
            {
                w.WriteStartElement("Month");
                w.WriteElementString("sDesc", SIOccResInfo.sDesc);
                w.WriteElementString("iReservations", SIOccResInfo.iReservations.ToString("N0"));
                w.WriteElementString("iCancellations", SIOccResInfo.iCancellations.ToString("N0"));
                // Capacity for the month after subtracting out-of-order and other-use nights.
                int iNightsInMonth = SIOccResInfo.iNightsInRange - SIOccResInfo.iOOO - SIOccResInfo.iOTH_OU;
                iTotalSINightsInMonth += iNightsInMonth;
                w.WriteElementString("iNightsInRange", iNightsInMonth.ToString("N0"));
                w.WriteElementString("iOcc", SIOccResInfo.iOcc.ToString("N0"));
                double dNightsInMonth = Convert.ToDouble(iNightsInMonth);
                double dOccPrcnt = SIOccResInfo.iOcc / dNightsInMonth;
                dOccPrcnt = Math.Round((dOccPrcnt * 100), 2, MidpointRounding.AwayFromZero);
                w.WriteElementString("dOccPercent", dOccPrcnt.ToString());
                w.WriteElementString("iOccBeds", SIOccResInfo.iOccPersons.ToString());
                w.WriteEndElement();
            }

            {
                CSIOccInfo SIOccInfo = TotalSubItem;
                w.WriteStartElement("Total");
                // The total label is the translation of "total" in the report language.
                w.WriteElementString("sDesc", _DBInterface.Translate("total", m_eLang));
                w.WriteElementString("iReservations", SIOccInfo.iReservations.ToString("N0"));
                w.WriteElementString("iCancellations", SIOccInfo.iCancellations.ToString("N0"));
                // The total's capacity is the sum of the monthly capacities computed in the loop.
                int iNightsInMonth = iTotalSINightsInMonth;
                w.WriteElementString("iNightsInRange", iNightsInMonth.ToString("N0"));
                w.WriteElementString("iOcc", SIOccInfo.iOcc.ToString("N0"));
                double dNightsInMonth = Convert.ToDouble(iNightsInMonth);
                double dOccPrcnt = SIOccInfo.iOcc / dNightsInMonth;
                dOccPrcnt = Math.Round((dOccPrcnt * 100), 2, MidpointRounding.AwayFromZero);
                w.WriteElementString("dOccPercent", dOccPrcnt.ToString());
                w.WriteElementString("iOccBeds", SIOccInfo.iOccPersons.ToString());
                w.WriteEndElement();
            }

            w.WriteEndElement(); // </NewDataSet>
            w.WriteEndDocument();

            w.Flush();
            w.Close();

            return sb.ToString();
        }

        /// <summary>
        /// Writes per-date occupied units and available units summed over sub-items, from month
        /// slot 0 only, then a Total element. iYear and iMonth only fill the Range Month element.
        /// </summary>
        public string GetXmlDaily(int iYear, int iMonth)
        {
            StringBuilder sb = new StringBuilder();
            XmlWriter w = XmlWriter.Create(sb);
            int iDays = this._iTotalDays;
            // Row j is the j-th date of the range.
            short[,] aTotalDailyOcc = new short[iDays, 2]; //0 = total guests per day, 1 = total (real) rooms available that day

            w.WriteStartDocument();
            w.WriteStartElement("NewDataSet");
            w.WriteElementString("sRptName", this.m_sName);


            // Time range
            DateTime dtMonth = _dtRptStart;
            w.WriteStartElement("Range");
            w.WriteElementString("Start", _dtRptStart.ToString());
            w.WriteElementString("End", _dtRptEnd.ToString());
            w.WriteElementString("Month", string.Format("{0}/{1}", iYear, iMonth));
            w.WriteEndElement(); // </Range>

            foreach (System.Collections.DictionaryEntry de in m_htSIRes)
            {
                CSIOccInfo SubItem = (CSIOccInfo)de.Value;
                if (SubItem.iSubItemId == _TotalSiKey) continue;
                if (SubItem.bExcStat) continue;
                // Sub-items whose first window holds a different number of nights than the range
                // are left out, so the range must fit in a single month window.
                if (SubItem.arrMonthResInfo[0].arrDayilyResInfo.Length != iDays) continue;
                for (int j = 0; j < iDays; j++)
                {
                    // A deleted room adds one available unit per day; other sub-items add their
                    // iQty.
                    if (SubItem.bDeletedRoom)
                    {
                        aTotalDailyOcc[j, 0] += SubItem.arrMonthResInfo[0].arrDayilyResInfo[j].iOcc;
                        aTotalDailyOcc[j, 1] += 1;
                    }
                    else
                    {
                        aTotalDailyOcc[j, 0] += SubItem.arrMonthResInfo[0].arrDayilyResInfo[j].iOcc;
                        aTotalDailyOcc[j, 1] += SubItem.iQty;
                    }
                    // Blocked units are subtracted each day, and the running total is floored at
                    // zero after each sub-item.
                    aTotalDailyOcc[j, 1] -= Convert.ToInt16(SubItem.arrMonthResInfo[0].arrDayilyResInfo[j].iOOO + SubItem.arrMonthResInfo[0].arrDayilyResInfo[j].iOTH_OU);
                    if (aTotalDailyOcc[j, 1] < 0) aTotalDailyOcc[j, 1] = 0;
                }

            }

            double dOccPrcnt = 0;
            for (int j = 0; j < iDays; j++)
            {
                Int16 iGuests = aTotalDailyOcc[j, 0];
                Int16 iQty = aTotalDailyOcc[j, 1];

                w.WriteStartElement("Day");
                // Date j is found by adding j days to the range start.
                w.WriteElementString("Date", _dtRptStart.AddDays(j).ToShortDateString());
                w.WriteElementString("DayInMonth", _dtRptStart.AddDays(j).Day.ToString());
                w.WriteElementString("SIOcc", iGuests.ToString());
                w.WriteElementString("SIQty", iQty.ToString());
                // Occupied units over available units for the day, as a percentage rounded to two
                // places.
                dOccPrcnt = (double)iGuests / (double)iQty;
                dOccPrcnt = Math.Round((dOccPrcnt * 100), 2, MidpointRounding.AwayFromZero);
                w.WriteElementString("SIOccPrcnt", dOccPrcnt.ToString());
                w.WriteEndElement();
            }

            CSIOccInfo TotalSubItem = (CSIOccInfo)m_htSIRes[_TotalSiKey];
            // Totals for all SubItems
            w.WriteStartElement("Total");
            w.WriteElementString("Occ", TotalSubItem.arrMonthResInfo[0].iOcc.ToString());
            // Total's capacity for month slot 0 minus its blocked nights, matching the monthly
            // figures in the other outputs.
            int iNightsInMonth = TotalSubItem.arrMonthResInfo[0].iNightsInRange - (TotalSubItem.arrMonthResInfo[0].iOOO + TotalSubItem.arrMonthResInfo[0].iOTH_OU);
            w.WriteElementString("Qty", iNightsInMonth.ToString());
            dOccPrcnt = (double)TotalSubItem.arrMonthResInfo[0].iOcc / (double)iNightsInMonth;
            dOccPrcnt = Math.Round((dOccPrcnt * 100), 2, MidpointRounding.AwayFromZero);
            w.WriteElementString("OccPrcnt", dOccPrcnt.ToString());
            w.WriteEndElement(); // </Total>

            w.WriteEndElement(); // </NewDataSet>
            w.WriteEndDocument();

            w.Flush();
            w.Close();

            return sb.ToString();
        }

        /// <summary>
        /// Writes the weekday counts that FillResLines_2 kept on the Total entry: overall sums
        /// first, then one Day element per weekday.
        /// </summary>
        public string GetXml_WeekDays()
        {
            StringBuilder sb = new StringBuilder();
            XmlWriter w = XmlWriter.Create(sb);
            int iDays = this._iTotalDays;
            short[,] aTotalDailyOcc = new short[iDays, 2]; //0 = total guests per day, 1 = total (real) rooms available that day

            w.WriteStartDocument();
            w.WriteStartElement("NewDataSet");
            w.WriteElementString("sRptName", this.m_sName);

            int iTotalDays = 0;
            int iTotalBeds = 0;
            CSIOccInfo SIOccInfo = (CSIOccInfo)m_htSIRes[_TotalSiKey];
            // Sums occupied units and persons over all seven weekday slots.
            for (int i = 0; i < 7; i++)
            {
                CSIOccResInfo SIOccResInfo = SIOccInfo.aWeekDaysResInfo[i];
                iTotalDays += SIOccResInfo.iOcc;
                iTotalBeds += SIOccResInfo.iOccPersons;
            }
            w.WriteElementString("iTotalNights", iTotalDays.ToString());
            w.WriteElementString("iTotalBeds", iTotalBeds.ToString());

            for (int i = 0; i < 7; i++)
            {
                CSIOccResInfo SIOccResInfo = SIOccInfo.aWeekDaysResInfo[i];
                w.WriteStartElement("Day");
                // Slot i follows DayOfWeek numbering with Sunday at 0, so the translation key is
                // "DayName_" followed by i + 1, and Sunday reads DayName_1.
                w.WriteElementString("sDay", _DBInterface.Translate("DayName_" + Convert.ToString(i + 1), m_eLang));
                w.WriteElementString("iRooms", SIOccResInfo.iOcc.ToString());
                w.WriteElementString("iBeds", SIOccResInfo.iOccPersons.ToString());
                w.WriteEndElement();
            }
            w.WriteEndElement();
            w.WriteEndDocument();

            w.Flush();
            w.Close();

            return sb.ToString();
        }

    }
}
