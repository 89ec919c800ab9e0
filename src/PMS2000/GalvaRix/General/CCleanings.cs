/*
 * Builds a per-room cleaning board for one item over a window that starts at a given date: Night
 * gives one day slot per room, while other periods give seven. Fill stores the date and calls Init
 * when the item, branch or period changes; Init loads sub-items, rooms, activity types, clean
 * times and lookup lists, then sizes each room's day slots. SetAllClean then resets every slot to
 * clean. When the item's bMarkCleanRooms parameter is on, Fill overlays several datasets in a
 * fixed order, and later passes overwrite earlier ones. All entries are found through the string
 * key built by dicKey. Each day slot's iCleanId setter reads its clean time back through
 * CRptCleanings.GetCleanTime.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EZCommon;

namespace GalvaRix
{
    /// <summary>
    /// Keeps one CRoomCleaningInfo per room and per activity type that has a default clean, plus
    /// lookup tables; Fill can be called repeatedly and reuses what Init loaded while the item and
    /// branch stay the same.
    /// </summary>
    public class CRptCleanings
    {
        private BCDBInterface _DBInterface;
        /// <summary>
        /// Together with _iItemBranchId and _ePeriod, compared in Fill to decide whether Init must
        /// run; all three start at their default values.
        /// </summary>
        private short _iItemId;
        private CWhoAmI _WhoAmI;
        private short _iItemBranchId;

        /// <summary>
        /// In Init, Night gives each entry one day slot and any other value gives seven, while
        /// _dtEnd uses a seven-day window only for Morning.
        /// </summary>
        private ePeriod_t _ePeriod;
        /// <summary>
        /// True only when the item parameter is on, the period is Night and the board date is
        /// today; exposed through bShowRoomCleanIcon.
        /// </summary>
        private bool _bMarkCleanRooms;
        /// <summary>
        /// Item parameter bMarkCleanRooms, read in Init; when false, Fill stops after SetAllClean,
        /// so every slot stays clean.
        /// </summary>
        private bool _bItemMarkCleanRooms;
        /// <summary>
        /// Clean id to description, loaded once per instance from the parent item's clean types.
        /// </summary>
        public Dictionary<int, string> _dicCleanings;
        Dictionary<int, string> _dicServiceWorkers;

        /// <summary>
        /// First day of the window; Fill sets it with the time of day removed.
        /// </summary>
        DateTime _dtDate = new DateTime(2001, 1, 1);
        private DateTime _dtStart { get { return _dtDate; } }
        /// <summary>
        /// Exclusive end of the window: for Morning starting on the 10th it is the 17th, so the
        /// 10th to the 16th are covered; for any other period it is the 11th.
        /// </summary>
        private DateTime _dtEnd { get { return _dtDate.AddDays((_ePeriod == ePeriod_t.Morning ? 7 : 1)); } }
        public bool bShowRoomCleanIcon { get { return _bMarkCleanRooms; } }

        /// <summary>
        /// Key is (item id, room id, entry type, clean id) and the value comes from the dTime
        /// column; GetCleanTime reads it, and it stays null until the first Init.
        /// </summary>
        Dictionary<Tuple<short, short, eCleanRoomType_t, int>, decimal> dicRoomsCleanTime;

        /// <summary>
        /// One entry per dicKey string; dorm sub-items share a single entry with room id 0.
        /// </summary>
        Dictionary<string, CRoomCleaningInfo> _dicRooms = new Dictionary<string, CRoomCleaningInfo>();
        public Dictionary<int, CSubItem> _dicSubItems = new Dictionary<int, CSubItem>();
        /// <summary>
        /// Room id to sub-item id from the rooms dataset, used for rows that carry a room but no
        /// sub-item; when a room id repeats, the first one is kept.
        /// </summary>
        Dictionary<short, int> _dicRoomId_iSubItemId = new Dictionary<short, int>();

        public CRptCleanings(BCDBInterface DBInterface)
        {
            _DBInterface = DBInterface;
        }

        /// <summary>
        /// A new list on each access, in the dictionary's enumeration order.
        /// </summary>
        public List<CRoomCleaningInfo> lstRooms { get { return _dicRooms.Values.ToList(); } }

        /// <summary>
        /// Copies the latest cleaning-line state into slot 0 of each regular room; Fill runs it
        /// before the reception-info pass, which compares against the dtCleanDate set here.
        /// </summary>
        private void MarkCleanRooms(short iItemId, short iItemBranchId)
        {
            DataView dv = _DBInterface.dsCleaningsLines(_iItemId).Tables[0].DefaultView;
            // Each matching row overwrites slot 0, so the row kept for a room is the last one in
            // this order: the one with the earliest dtDate and, among equal dates, the highest
            // iLineStatus.
            dv.Sort = "dtDate desc, iLineStatus";
            short tmp_iItemId, tmp_iRoomId, tmp_iLineStatus, iCleanId;
            DateTime dtDate;
            int tmp_iSubItemId;


            foreach (DataRowView r in dv)
            {
                tmp_iItemId = Convert.ToInt16(r["iItemId"]);
                tmp_iRoomId = Convert.ToInt16(r["iRoomId"]);
                tmp_iLineStatus = Convert.ToInt16(r["iLineStatus"]);
                dtDate = Convert.ToDateTime(r["dtDate"]);
                iCleanId = Convert.ToInt16(r["iCleanId"]);

                // A room id of 0 or one missing from _dicRoomId_iSubItemId leaves the sub-item at
                // 0, because the lookup exception is swallowed.
                tmp_iSubItemId = 0;
                if (tmp_iRoomId > 0)
                {
                    try { tmp_iSubItemId = _dicRoomId_iSubItemId[tmp_iRoomId]; } catch { }
                }

                // Only regular-room entries are looked up; a row whose key has no entry is
                // ignored.
                string sKey = dicKey(eCleanRoomType_t.Reg, tmp_iItemId, tmp_iSubItemId, tmp_iRoomId);
                if (_dicRooms.ContainsKey(sKey))
                {
                    CRoomCleaningInfo R = _dicRooms[sKey];
                    // Any status above zero counts as clean.
                    R.days[0].bClean = (tmp_iLineStatus > 0);
                    R.days[0].dtCleanDate = dtDate;
                    R.days[0].iCleanId = iCleanId;
                }
            }

        }

        /// <summary>
        /// Returns false if any step throws; slots filled before the failure keep their values.
        /// </summary>
        public bool Fill(short iItemId, short iItemBranchId, ePeriod_t ePeriod, DateTime dtDate)
        {
            bool bRes = true;
            try
            {
                // Formats the date and parses it back to drop the time, e.g. the 10th at 14:30
                // becomes the 10th at 00:00.
                _dtDate = Convert.ToDateTime(dtDate.ToShortDateString());
                // A change of date alone does not call Init; the existing entries and slots are
                // reused.
                if (_iItemId != iItemId || _iItemBranchId != iItemBranchId || _ePeriod != ePeriod)
                {
                    Init(iItemId, iItemBranchId, ePeriod, _dtDate);
                }
                // Recomputed here because Init, which also sets this flag, is skipped when only
                // the date changes.
                _bMarkCleanRooms = _bItemMarkCleanRooms && (_ePeriod == ePeriod_t.Night && _dtDate.ToShortDateString() == DateTime.Today.ToShortDateString());

                // Baseline for every pass below: all slots clean, with no reservation, clean type
                // or remark.
                SetAllClean();

                if (_bItemMarkCleanRooms)
                {
                    MarkCleanRooms(_iItemId, _iItemBranchId);
                    CRoomCleaningInfo R;
                    short tmp_iItemId, tmp_iRoomId;
                    int tmp_iSubItemId;
                    string sKey;

                    // The same view is filtered here for out-of-order rows and later reused for
                    // reservations.
                    DataView dvReservations = _DBInterface.dsReservations(_iItemId, _dtStart, _dtEnd).Tables[0].DefaultView;
                    // Rows with a negative iOrderId mark the days they cover as out of order
                    // (bOOO).
                    dvReservations.RowFilter = "iOrderId < 0";
                    foreach (DataRowView r in dvReservations)
                    {
                        tmp_iItemId = Convert.ToInt16(r["iItemId"]);
                        tmp_iRoomId = Convert.ToInt16(r["iRoomId"]);
                        tmp_iSubItemId = Convert.ToInt32(r["iSubItemId"]);
                        sKey = dicKey(eCleanRoomType_t.Reg, tmp_iItemId, tmp_iSubItemId, tmp_iRoomId);

                        if (_dicRooms.ContainsKey(sKey))
                        {
                            R = _dicRooms[sKey];

                            DateTime d1 = Convert.ToDateTime(r["dtStart"]);
                            // The added day makes dtEnd inclusive. Example: a window of the 10th
                            // to the 17th and a row from the 8th to the 11th clip to the 10th up
                            // to the 12th, which sets slots 0 and 1.
                            DateTime d2 = Convert.ToDateTime(r["dtEnd"]).AddDays(1);
                            if (d1 < _dtStart)
                            {
                                d1 = _dtStart;
                            }
                            if (d2 > _dtEnd)
                            {
                                d2 = _dtEnd;
                            }
                            for (DateTime tmp_d1 = d1; tmp_d1 < d2; tmp_d1 = tmp_d1.AddDays(1))
                            {
                                TimeSpan t = tmp_d1 - _dtDate;
                                int index = t.Days;
                                // Days outside the slot list are skipped; for a Night board only
                                // slot 0 exists.
                                if (index >= 0 && index < R.days.Count)
                                {
                                    R.days[index].bOOO = true;
                                }
                            }
                        }
                    }

                    // Reception state applies to slot 0 only and can override the cleaning-line
                    // result.
                    foreach (DataRow r in _DBInterface.dsRoomReceptionInfo(_iItemId).Tables[0].Rows)
                    {
                        tmp_iItemId = Convert.ToInt16(r["iItemId"]);
                        tmp_iRoomId = Convert.ToInt16(r["iRoomId"]);
                        tmp_iSubItemId = 0;
                        if (tmp_iRoomId > 0)
                        {
                            try { tmp_iSubItemId = _dicRoomId_iSubItemId[tmp_iRoomId]; } catch { }
                        }
                        sKey = dicKey(eCleanRoomType_t.Reg, tmp_iItemId, tmp_iSubItemId, tmp_iRoomId);
                        if (_dicRooms.ContainsKey(sKey))
                        {
                            R = _dicRooms[sKey];

                            // Missing or unconvertible values fall back to 0 or to 2001-01-01, so
                            // a real date always compares later than a missing one.
                            int iLastAction;
                            try { iLastAction = Convert.ToInt32(r["iLastAction"]); }
                            catch { iLastAction = 0; }

                            DateTime dtMarkClean;
                            try { dtMarkClean = Convert.ToDateTime(r["dtMarkClean"]); }
                            catch { dtMarkClean = new DateTime(2001, 1, 1); }

                            DateTime dtCheckIn;
                            try { dtCheckIn = Convert.ToDateTime(r["dtCheckIn"]); }
                            catch { dtCheckIn = new DateTime(2001, 1, 1); }

                            DateTime dtCheckOut;
                            try { dtCheckOut = Convert.ToDateTime(r["dtCheckOut"]); }
                            catch { dtCheckOut = new DateTime(2001, 1, 1); }

                            // A mark-clean action counts only if it is newer than the last
                            // cleaning line and newer than both check-in and check-out; the two
                            // blocking actions make the room dirty when their date is newer than
                            // the last cleaning line.
                            if (iLastAction == (int)eRoomReceptionState_t.MarkCleanRoom &&
                                dtMarkClean > R.days[0].dtCleanDate &&
                                dtMarkClean > dtCheckIn &&
                                dtMarkClean > dtCheckOut)
                            {
                                R.days[0].bClean = true;
                            }
                            else if (iLastAction == (int)eRoomReceptionState_t.BlockRoomNoCleaning &&
                                dtCheckOut > R.days[0].dtCleanDate)
                            {
                                R.days[0].bClean = false;
                            }
                            else if (iLastAction == (int)eRoomReceptionState_t.uBlockRoomNoCleaning &&
                                dtMarkClean > R.days[0].dtCleanDate)
                            {
                                R.days[0].bClean = false;
                            }

                            // Set whatever the last action was: the room counts as marked clean
                            // whenever the mark date is later than both check-in and check-out.
                            R.days[0].bIsMarkedClean = (dtMarkClean > dtCheckIn && dtMarkClean > dtCheckOut);
                        }
                    }

                    // Occupancy details are filled only on the one-day Night board.
                    if (_ePeriod == ePeriod_t.Night)
                    {
                        Dictionary<string, Tuple<short, short, short>> dicCount = new Dictionary<string, Tuple<short, short, short>>();
                        try
                        {
                            // Builds guest counts keyed as "item~line"; a duplicate key makes Add
                            // throw, which ends the loop with the counts read so far, because the
                            // whole step is caught.
                            DataSet dsPeopleCount = _DBInterface.dsNightPrice(_iItemId, _dtDate);
                            DataView dv = dsPeopleCount.Tables[0].DefaultView;
                            foreach (DataRow r in dsPeopleCount.Tables[0].Rows)
                            {
                                short iiItemId = Convert.ToInt16(r["iItemId"]);
                                int iReservationsLineId = Convert.ToInt32(r["iReservationsLineId"]);
                                short iiAdults = Convert.ToInt16(r["iAdults"]);
                                short iiChilds = Convert.ToInt16(r["iChilds"]);
                                short iiInfants = 0;
                                try { iiInfants = Convert.ToInt16(r["iInfants"]); }
                                catch { }

                                Tuple<short, short, short> tp = new Tuple<short, short, short>(iiAdults, iiChilds, iiInfants);
                                dicCount.Add(String.Format("{0}~{1}", iiItemId, iReservationsLineId), tp);
                            }
                        }
                        catch (Exception ex)
                        {
                        }

                        // Sorting room ids in descending order puts rows with an assigned room
                        // before room 0, so the rooms they claim already carry a line id when
                        // unassigned rows look for a free room.
                        dvReservations.RowFilter = "iOrderId > 0";
                        dvReservations.Sort = "iRoomId desc";
                        foreach (DataRowView r in dvReservations)
                        {
                            tmp_iItemId = Convert.ToInt16(r["iItemId"]);
                            tmp_iRoomId = Convert.ToInt16(r["iRoomId"]);
                            tmp_iSubItemId = Convert.ToInt32(r["iSubItemId"]);
                            R = null;
                            // An unknown sub-item id throws a KeyNotFoundException here, which
                            // ends Fill with false.
                            if (tmp_iRoomId > 0 || _dicSubItems[tmp_iSubItemId].bDorm)
                            { 
                                sKey = dicKey(eCleanRoomType_t.Reg, tmp_iItemId, tmp_iSubItemId, tmp_iRoomId);
                                if (_dicRooms.ContainsKey(sKey))
                                {
                                    R = _dicRooms[sKey];
                                }
                            }
                            else
                            {
                                // A reservation with no room in a regular sub-item takes the first
                                // entry, in dictionary order, of the same sub-item whose slot 0
                                // has no reservation line yet.
                                foreach(CRoomCleaningInfo RItem in _dicRooms.Values)
                                {
                                    if (R == null && RItem.days[0].iReservationsLineId == 0 && RItem.iSubItemId == tmp_iSubItemId)
                                    {
                                        R = RItem;
                                    }
                                }
                            }
                            if (R != null)
                            {
                                DateTime dStart = Convert.ToDateTime(r["dtStart"]);
                                DateTime dEnd = Convert.ToDateTime(r["dtEnd"]);
                                // Details are filled only for reservations covering the board
                                // date; the day after dEnd is flagged as a check-out instead.
                                if (dStart <= _dtDate && _dtDate <= dEnd)
                                {
                                    int iLineId = Convert.ToInt32(r["iLineId"]);
                                    R.days[0].bDayUse = (dEnd < dStart);

                                    if (!R.days[0].bDayUse)
                                    {
                                        short iAdults = Convert.ToInt16(r["iAdults"]);
                                        short iChilds = Convert.ToInt16(r["iChilds"]);
                                        short iInfants = 0;
                                        try
                                        {
                                            // Counts from the night-price dataset replace the
                                            // reservation's own; the key uses the iItemId argument
                                            // and the line id.
                                            if (dicCount.ContainsKey(String.Format("{0}~{1}", iItemId, iLineId)))
                                            {
                                                iAdults = dicCount[String.Format("{0}~{1}", iItemId, iLineId)].Item1;
                                                iChilds = dicCount[String.Format("{0}~{1}", iItemId, iLineId)].Item2;
                                                iInfants = dicCount[String.Format("{0}~{1}", iItemId, iLineId)].Item3;
                                            }
                                        }
                                        catch
                                        {
                                        }

                                        R.days[0].iReservationsLineId = iLineId;
                                        R.days[0].iAdults = iAdults;
                                        R.days[0].iCHilds = iChilds;
                                        R.days[0].iInfants = iInfants;
                                        // Check-in is flagged when the board date equals the start
                                        // date.
                                        R.days[0].bCheckIn = (dEnd >= dStart && _dtDate.ToShortDateString() == dStart.ToShortDateString());
                                        // dEnd counts as the last night: a stay from the 10th to
                                        // the 12th gives 3 total nights, and a board date of the
                                        // 11th gives current night 2.
                                        R.days[0].iTotalNights = (dEnd - dStart).Days + 1;
                                        R.days[0].iCurNight = (dtDate - dStart).Days + 1;
                                        R.days[0].sRemark = r["sRoomRemark"].ToString();
                                        string sOperationRemark = "";
                                        try
                                        {
                                            sOperationRemark = r["sOperationRemark"].ToString();
                                        }
                                        catch { }
                                        if (!string.IsNullOrEmpty(sOperationRemark))
                                        {
                                            // Appends the operation remark after a newline and a
                                            // space when the room remark is not empty.
                                            R.days[0].sRemark += (R.days[0].sRemark.Length > 0 ? "\n " : "") + sOperationRemark;
                                        }

                                    }
                                }
                                else if (dtDate.ToShortDateString() == dEnd.AddDays(1).ToShortDateString())
                                {
                                    R.days[0].bCheckOut = true;
                                }
                            }
                        }
                    }


                    tmp_iItemId = _iItemId;
                    // The window is passed as its first and last day, so the 10th to the 16th for
                    // Morning.
                    foreach (DataRow r in _DBInterface.dsRoomsAutoCleanings(tmp_iItemId, _dtStart, _dtEnd.AddDays(-1)).Tables[0].Rows)
                    {
                        tmp_iItemId = Convert.ToInt16(r["iItemId"]);
                        tmp_iRoomId = Convert.ToInt16(r["iRoomId"]);
                        tmp_iSubItemId = Convert.ToInt32(r["iSubItemId"]);

                        sKey = dicKey(eCleanRoomType_t.Reg, tmp_iItemId, tmp_iSubItemId, tmp_iRoomId);
                        if (_dicRooms.ContainsKey(sKey))
                        {
                            R = _dicRooms[sKey];
                            // The slot index is the day offset from the board date; rows outside
                            // the slots are ignored.
                            TimeSpan t = Convert.ToDateTime(r["dtDate"]) - _dtDate;
                            int index = t.Days;
                            if (index >= 0 && index < R.days.Count)
                            {
                                // Assigning iCleanId also loads dCleanTime through GetCleanTime.
                                R.days[index].iCleanId = Convert.ToInt16(r["iCleanId"]);
                                R.days[index].iReservationsLineId = Convert.ToInt32(r["iReservationsLineId"]);
                                R.days[index].iCleaningsLines_LineId = Convert.ToInt32(r["iCleaningsLines_LineId"]);
                                R.days[index].iServiceWorker = Convert.ToInt16(r["iServiceWorker"]);
                                R.days[index].bClean = Convert.ToBoolean(r["bIsClean"]);
                                R.days[index].sRemark = r["sCleaningRemark"].ToString();
                            }
                        }
                    }

                    // Activity cleanings use the Actv key with sub-item 0 and the activity id as
                    // the room id; each matching slot gets the clean type and is reset to not
                    // clean, with no worker or remark.
                    foreach (DataRow r in _DBInterface.dsActvAutoCleanings(iItemId, _dtDate, _dtDate.AddDays((_ePeriod == ePeriod_t.Morning ? 7 : 1))).Tables[0].Rows)
                    {
                        tmp_iItemId = Convert.ToInt16(r["iItemId"]);
                        tmp_iRoomId = Convert.ToInt16(r["iRoomId"]);
                        tmp_iSubItemId = 0;

                        sKey = dicKey(eCleanRoomType_t.Actv, tmp_iItemId, tmp_iSubItemId, tmp_iRoomId);
                        if (_dicRooms.ContainsKey(sKey))
                        {
                            R = _dicRooms[sKey];
                            TimeSpan t = Convert.ToDateTime(r["dtDate"]) - _dtDate;
                            int index = t.Days;
                            if (index >= 0 && index < R.days.Count)
                            {
                                R.days[index].iCleanId = Convert.ToInt16(r["iCleanId"]);
                                R.days[index].iReservationsLineId = 0;
                                R.days[index].iCleaningsLines_LineId = 0;
                                R.days[index].iServiceWorker = 0;
                                R.days[index].bClean = false;
                                R.days[index].sRemark = "";
                            }
                        }
                    }

                    // Manual cleanings run last, so they override the automatic ones; iRefType
                    // picks either a room entry or an activity entry.
                    foreach (DataRow r in _DBInterface.dsRoomsManualCleanings(iItemId, _dtDate, _dtDate.AddDays((_ePeriod == ePeriod_t.Morning ? 7 : 1)).AddDays(-1)).Tables[0].Rows)
                    {
                        tmp_iItemId = Convert.ToInt16(r["iItemId"]);
                        tmp_iRoomId = Convert.ToInt16(r["iRoomId"]);
                        tmp_iSubItemId = Convert.ToInt32(r["iSubItemId"]);
                        int iRefType = Convert.ToInt32(r["iRefType"]);

                        sKey = dicKey((eCleanRoomType_t)iRefType, tmp_iItemId, tmp_iSubItemId, tmp_iRoomId);
                        if (_dicRooms.ContainsKey(sKey))
                        {
                            R = _dicRooms[sKey];
                            TimeSpan t = Convert.ToDateTime(r["dtDate"]) - _dtDate;
                            int index = t.Days;
                            if (index >= 0 && index < R.days.Count)
                            {
                                R.days[index].iCleanId = Convert.ToInt16(r["iCleanId"]);
                                R.days[index].iReservationsLineId = 0;
                                R.days[index].iCleaningsLines_LineId = Convert.ToInt32(r["iCleaningsLines_LineId"]);
                                R.days[index].iServiceWorker = Convert.ToInt16(r["iServiceWorker"]);
                                R.days[index].bClean = Convert.ToBoolean(r["bIsClean"]);
                                R.days[index].sRemark = r["sCleaningRemark"].ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including a missing column or an unknown key, ends up here.
                bRes = false;
            }
            return bRes;
        }

        /// <summary>
        /// Example: item 3, sub-item 12 and room 105 give "t~3~12~105", where t is the enum's
        /// integer value.
        /// </summary>
        private string dicKey(eCleanRoomType_t eCleanRoomType, short iItemId, int iSubItemId, short iRoomId)
        {
            return String.Format("{0}~{1}~{2}~{3}", (int)eCleanRoomType, iItemId, iSubItemId, iRoomId);
        }

        /// <summary>
        /// Period-only changes just resize the slots; a change of item or branch also rebuilds
        /// every entry and lookup table.
        /// </summary>
        private void Init(short iItemId, short iItemBranchId, ePeriod_t ePeriod, DateTime dtDate)
        {
            _ePeriod = ePeriod;

            if (_iItemId != iItemId || _iItemBranchId != iItemBranchId)
            {
                _iItemId = iItemId;
                _WhoAmI = _DBInterface.WhoAmI(_iItemId);
                _iItemBranchId = iItemBranchId;

                // Entries are rebuilt from scratch, so slot lists start empty for the new item.
                _dicRooms.Clear();

                _dicSubItems.Clear();
                _dicRoomId_iSubItemId.Clear();
                DataSet dsSubItems = _DBInterface.dsSubItems(_iItemId, 0);
                foreach (DataRow r in dsSubItems.Tables[0].Rows)
                {
                    CSubItem srt = new CSubItem();
                    srt.iItemId = Convert.ToInt16(r["iItemId"]);
                    srt.iSubItemId = Convert.ToInt32(r["iSubItemId"]);
                    srt.bDorm = Convert.ToBoolean(r["bDorm"]);
                    srt.sName = r["sName"].ToString();
                    _dicSubItems.Add(srt.iSubItemId, srt);
                }

                DataSet dsRooms = _DBInterface.dsRooms(_iItemId, _iItemBranchId, 0, 0);
                foreach (DataRow r in dsRooms.Tables[0].Rows)
                {
                    CRoomCleaningInfo P = new CRoomCleaningInfo(this);
                    P.eCleanRoomType = eCleanRoomType_t.Reg;
                    P.iItemId = Convert.ToInt16(r["iItemId"]);
                    P.iSubItemId = Convert.ToInt32(r["iSubItemId"]);
                    bool bDorm = false;
                    try { bDorm = Convert.ToBoolean(r["bDorm"]); }
                    catch (Exception ex) { }
                    // All rooms of a dorm sub-item collapse into one entry with room id 0, and the
                    // ContainsKey check keeps only the first of them.
                    if (bDorm)
                    {
                        P.iRoomId = 0;
                    }
                    else
                    {
                        P.iRoomId = Convert.ToInt16(r["iRoomId"]);
                    }
                    P.sRoomName = r["sRoomName"].ToString();

                    if (!_dicRooms.ContainsKey(dicKey(P.eCleanRoomType, P.iItemId, P.iSubItemId, P.iRoomId)))
                    {
                        _dicRooms.Add(dicKey(P.eCleanRoomType, P.iItemId, P.iSubItemId, P.iRoomId), P);
                    }

                    // Still uses the row's real room id; a duplicate room id throws inside Add and
                    // is swallowed, so the first mapping stays.
                    try { _dicRoomId_iSubItemId.Add(Convert.ToInt16(r["iRoomId"]), Convert.ToInt32(r["iSubItemId"])); } catch { }
                }

                DataSet dsRoomsCleanTime = _DBInterface.dsRoomsCleanTime(_iItemId);
                // Created once and not cleared when the item changes; its keys carry the item id,
                // and a key that is already present keeps its first value.
                if (dicRoomsCleanTime == null)
                {
                    dicRoomsCleanTime = new Dictionary<Tuple<short, short, eCleanRoomType_t, int>, decimal>();
                }
                foreach (DataRow r in dsRoomsCleanTime.Tables[0].Rows)
                {
                    short tmp_iItemId = Convert.ToInt16(r["iItemId"]);
                    short tmp_iRoomId = Convert.ToInt16(r["iRoomId"]);
                    short tmp_iCleanId = Convert.ToInt16(r["iCleanId"]);
                    decimal dTime;
                    dTime = 0;
                    try{ dTime = Convert.ToDecimal(r["dTime"]); }
                    catch { }

                    // Only regular-room keys are stored, so GetCleanTime returns 0 for activity
                    // entries.
                    Tuple<short, short, eCleanRoomType_t, int> tp = new Tuple<short, short, eCleanRoomType_t, int>(
                        tmp_iItemId,
                        tmp_iRoomId,
                        eCleanRoomType_t.Reg,
                        tmp_iCleanId);
                    if (!dicRoomsCleanTime.ContainsKey(tp))
                    {
                        dicRoomsCleanTime.Add(tp, dTime);
                    }
                }

                DataSet dsActvTypes = _DBInterface.dsActivitiesTypes(iItemId);
                foreach (DataRow r in dsActvTypes.Tables[0].Rows)
                {
                    int iACleanId = 0;
                    try
                    {
                        iACleanId = Convert.ToInt32(r["iDefaultCleanId"]);
                    }
                    catch { }

                    // Only activity types with a positive default clean id get an entry; a
                    // duplicate key makes Add throw, which leaves Init and makes Fill return
                    // false.
                    if (iACleanId > 0)
                    {
                        CRoomCleaningInfo P = new CRoomCleaningInfo(this);
                        P.eCleanRoomType = eCleanRoomType_t.Actv;
                        P.iItemId = Convert.ToInt16(r["iItemId"]);
                        P.iSubItemId = 0;
                        P.iRoomId = Convert.ToInt16(r["iActivityId"]);
                        P.sRoomName = r["sDesc"].ToString();

                        _dicRooms.Add(dicKey(P.eCleanRoomType, P.iItemId, P.iSubItemId, P.iRoomId), P);
                    }
                }
                // True only when the stored parameter text equals true.ToString(), i.e. "True".
                _bItemMarkCleanRooms = (_DBInterface.GetParam(_iItemId, "bMarkCleanRooms") == true.ToString());
            }

            _bMarkCleanRooms = _bItemMarkCleanRooms && (_ePeriod == ePeriod_t.Night && dtDate.ToShortDateString() == DateTime.Today.ToShortDateString());

            // A list whose size differs from the period's is cleared, and then the period's slots
            // are appended.
            foreach (CRoomCleaningInfo R in _dicRooms.Values)
            {
                if (_ePeriod == ePeriod_t.Night)
                {
                    if (R.days.Count != 1)
                    {
                        R.days.Clear();
                    }
                    R.days.Add(new CRoomCleaningInfo_Day(R));

                }
                else
                {
                    if (R.days.Count != 7)
                    {
                        R.days.Clear();
                    }
                    for (int i = 0; i < 7; i++)
                    {
                        R.days.Add(new CRoomCleaningInfo_Day(R));
                    }
                }
            }

            // Loaded only on the first Init, from the parent item given by _WhoAmI; a later change
            // of item does not reload it.
            if (_dicCleanings == null)
            {
                _dicCleanings = new Dictionary<int, string>();
                DataSet dsCleanings = _DBInterface.dsCleanTypes(_WhoAmI.iParentItemId);
                foreach (DataRow r in dsCleanings.Tables[0].Rows)
                {
                    int iCleanId = Convert.ToInt32(r["iCleanId"]);
                    string sCleanDesc = r["sDesc"].ToString();
                    _dicCleanings.Add(iCleanId, sCleanDesc);
                }
            }
            if (_dicServiceWorkers == null)
            {
                _dicServiceWorkers = new Dictionary<int, string>();
                DataSet dsServiceWorkers = _DBInterface.dsServiceWorkers(_WhoAmI.iParentItemId, 2, 1);
                foreach (DataRow r in dsServiceWorkers.Tables[0].Rows)
                {
                    int iWorkerId = Convert.ToInt32(r["iWorkerId"]);
                    string sWorkerName = r["sName"].ToString();
                    _dicServiceWorkers.Add(iWorkerId, sWorkerName);
                }
            }

        }

        /// <summary>
        /// Setting iCleanId to 0 also resets dCleanTime through its setter; the 2001-01-01 clean
        /// date lets any real cleaning-line date compare later in Fill.
        /// </summary>
        private void SetAllClean()
        {
            foreach (CRoomCleaningInfo R in _dicRooms.Values)
            {
                foreach (CRoomCleaningInfo_Day D in R.days)
                {
                    D.bClean = true;
                    D.dtCleanDate = new DateTime(2001, 1, 1);
                    D.iReservationsLineId = 0;
                    D.iAdults = D.iCHilds = D.iInfants = 0;
                    D.iCleanId = D.iCleaningsLines_LineId = 0;
                    D.bOOO = D.bCheckIn = D.bCheckOut = D.bStay = D.bDayUse = D.bIsMarkedClean = false;
                    D.iCurNight = D.iTotalNights = D.iServiceWorker = 0;
                    D.sRemark = "";
                }
            }
        }

        /// <summary>
        /// Returns 0 when no entry matches; it needs Init to have created dicRoomsCleanTime first.
        /// </summary>
        public decimal GetCleanTime(short iItemId, short iRoomId, eCleanRoomType_t eCleanRoomType, int iCleanId)
        {
            decimal dRet;
            dRet = 0;

            Tuple<short, short, eCleanRoomType_t, int> tp = new Tuple<short, short, eCleanRoomType_t, int>(
                        iItemId,
                        iRoomId,
                        eCleanRoomType,
                        iCleanId);

            if (dicRoomsCleanTime.ContainsKey(tp))
            {
                dRet = dicRoomsCleanTime[tp];
            }

            return dRet;
        }
    }

    /// <summary>
    /// One board row: either a regular room, or an activity (Actv) whose iRoomId holds the activity
    /// id and whose sub-item is 0.
    /// </summary>
    public class CRoomCleaningInfo
    {
        public CRptCleanings Parent;

        public eCleanRoomType_t eCleanRoomType;
        public short iItemId;
        public int iSubItemId;
        public short iRoomId;
        public string sRoomName = "";

        /// <summary>
        /// Holds one slot for Night or seven otherwise; the index is the day offset from the board
        /// date.
        /// </summary>
        public List<CRoomCleaningInfo_Day> days = new List<CRoomCleaningInfo_Day>();

        public CRoomCleaningInfo(CRptCleanings P)
        {
            Parent = P;
        }
    }

    public class CRoomCleaningInfo_Day
    {
        private CRoomCleaningInfo ParentRoom;

        public int iReservationsLineId = 0;
        public int iCleaningsLines_LineId = 0;
        public bool bOOO = false;

        public bool bClean = false;
        public DateTime dtCleanDate;
        public bool bIsMarkedClean = false;

        public bool bCheckIn = false;
        public bool bCheckOut = false;
        public bool bStay = false;
        public bool bDayUse = false;

        public int iCurNight = 0;
        public int iTotalNights = 0;

        private int _iCleanId = 0;
        /// <summary>
        /// The setter always recomputes dCleanTime: it becomes 0 for ids of 0 or less, and
        /// otherwise the parent board's time for this room, entry type and clean id.
        /// </summary>
        public int iCleanId 
        {
            get
            {
                return _iCleanId;
            }
            set
            {
                _iCleanId = value;
                dCleanTime = 0;
                if (_iCleanId > 0)
                {
                    dCleanTime = ParentRoom.Parent.GetCleanTime(ParentRoom.iItemId, ParentRoom.iRoomId, ParentRoom.eCleanRoomType, _iCleanId);
                }
            }
        }
        public string sClean = "";

        public int iAdults = 0;
        public int iCHilds = 0;
        public int iInfants = 0;
        /// <summary>
        /// Infants are not counted.
        /// </summary>
        public int iPersons {
            get
            {
                return iAdults + iCHilds;
            }
        }
        
        public decimal dCleanTime = 0;
        public int iServiceWorker = 0;

        public string sRemark = "";

        public CRoomCleaningInfo_Day(CRoomCleaningInfo R)
        {
            ParentRoom = R;
        }
    }

}
