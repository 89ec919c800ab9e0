/*
 * Caches add-on lines (extras) for each item and serves them by day or by month. It keeps only
 * lines whose price-list entry is timed or a joint activity. Data is loaded from the database a
 * whole month at a time and held per item in a line dictionary, a day index, an index keyed by
 * (line type, order id), and a record of which months were loaded. The MarkDirty methods receive
 * changes to orders, reservation lines and add lines; they patch cached fields in place, move
 * lines between day buckets, or flag lines dirty. The next Get then fills any missing month and
 * re-reads dirty lines before returning copies of active lines. Each item has its own
 * CCash_Locker; readers hold Enter_Read, and changes to lines and indexes are made between
 * Enter_Write and Exit_Write.
 */
using EZCommon;
using EZCommon.Cash_Interface;
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;

namespace GalvaRix.Cash
{
    /// <summary>
    /// Implements the abstract cache contract. It combines add-line rows from the database
    /// interface with order, reservation-line and price-list data from sibling caches reached
    /// through the parent.
    /// </summary>
    public class CCash_AddsMnged : BCCash_AddsMnged
    {
        /// <summary>
        /// Source of the month board queries and of the per-line re-reads used when a cached line
        /// is dirty.
        /// </summary>
        BCDBInterface _DBInterface;
        /// <summary>
        /// Parent cache, cast to CCash to reach the price-list, orders and reservation-line caches.
        /// </summary>
        BCCash _ParentCash;

        public CCash_AddsMnged(BCCash a_ParentCash, BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
            _ParentCash = a_ParentCash;
        }

        /// <summary>
        /// Day lookup over the range [dtValue, dtValue + 1 day). _Get matches day index keys
        /// exactly, so a dtValue with a time part will not find a bucket stored at midnight.
        /// </summary>
        public override List<bxAddsMnged> Get(short iItemId, DateTime dtValue)
        {
            DateTime dtEnd=dtValue.AddDays(1);
            return _Get(iItemId, dtValue, dtEnd);
        }

        /// <summary>
        /// Month lookup from the 1st of the month up to, but not including, the 1st of the next
        /// month. AddMonths rolls December over into the next year.
        /// </summary>
        public override List<bxAddsMnged> Get(short iItemId, int iYear, int iMonth)
        {
            DateTime dtStart = new DateTime(iYear, iMonth, 1);
            DateTime dtEnd=dtStart.AddMonths(1);

            return _Get(iItemId, dtStart, dtEnd); ;

        }

        /// <summary>
        /// Runs in three phases under the per-item lock. A read pass decides whether the month of
        /// dtStart was never loaded or whether any line in the range is dirty. If so, a write pass
        /// fills the month or re-reads each dirty line, and a final read pass collects the result.
        /// Only the month of dtStart is checked for loading, so a range reaching into another month
        /// relies on that month already being loaded.
        /// </summary>
        public List<bxAddsMnged> _Get(short iItemId, DateTime dtStart, DateTime dtEnd)
        {
            // Both flags are decided under the read lock but acted on after it is released, so the
            // write pass works from what was seen at that moment.
            bool bFirstTime=false;
            bool bClean = true;

            try
            {
                //Space lock != Heb 
                lock (_Locker) { if (!_Locker.ContainsKey(iItemId)) _Locker.Add(iItemId, new CCash_Locker()); }
                // The monitor lock on the locker object guards only the Enter_Read call; the read
                // hold itself lasts until Exit_Read in the finally block.
                lock (_Locker[iItemId])
                {
                    _Locker[iItemId].Enter_Read();
                }

                // Months are keyed by their first day: dtStart is formatted as year-month-01 and
                // parsed back, so every day of a month maps to the same key.
                bFirstTime = (!_FirstTime.ContainsKey(iItemId)) || (!_FirstTime[iItemId].ContainsKey(Convert.ToDateTime(dtStart.ToString("yyyy-MM-01"))));
                // The dirty scan runs only for a loaded month. It walks each day in the range and
                // stops at the first line whose bClean is false.
                if (!bFirstTime)
                    for (DateTime dtCheck = dtStart; bClean && dtCheck < dtEnd; dtCheck = dtCheck.AddDays(1))
                    {
                        // A day with no bucket holds no lines and is skipped.
                        if (!_Ix_dtValue[iItemId].ContainsKey(dtCheck)) continue;
                        foreach (var pLine in _Ix_dtValue[iItemId][dtCheck].LinePoiters)
                        {
                            //dirty
                            if (!pLine.bClean)
                            {
                                bClean = false;
                            }
                            if (!bClean)
                                break;

                        }
                    }
            }
            catch
            {
                // ignored
            }
            finally
            {
                // Runs even when the scan throws, so the read hold taken above is released on
                // every path.
                lock (_Locker[iItemId])
                {
                    _Locker[iItemId].Exit_Read();
                }
            }


            // The write lock is taken only when there is work to do. Between the two locks another
            // caller may already have done the same fill or re-read.
            if (bFirstTime || !bClean)
            {
                try
                {
                    //Space lock != Heb 
                    lock (_Locker[iItemId])
                    {
                        _Locker[iItemId].Enter_Write();
                    }

                    if (bFirstTime)
                    {

                        // Loads the whole month containing dtStart, not just the requested range.
                        this.FillFirstTime(iItemId, dtStart);
                    }
                    else
                    {
                        // Each dirty line is re-read through Clean, which queries the database for
                        // that line and updates the cached object and its order index.
                        for (DateTime dtCheck = dtStart; dtCheck < dtEnd; dtCheck = dtCheck.AddDays(1))
                        {
                            if (!_Ix_dtValue[iItemId].ContainsKey(dtCheck)) continue;
                            foreach (var pLine in _Ix_dtValue[iItemId][dtCheck].LinePoiters)
                            {
                                //dirty
                                if (!pLine.bClean)
                                {
                                    this.Clean(iItemId, pLine.iLineId);
                                }
                            }
                        }
                    }

                }
                catch
                {
                    // ignored
                }
                finally
                {
                    lock (_Locker[iItemId])
                    {
                        _Locker[iItemId].Exit_Write();
                    }
                }
            }

            try
            {
                //Space lock != Heb 
                lock (_Locker) { if (!_Locker.ContainsKey(iItemId)) _Locker.Add(iItemId, new CCash_Locker()); }
                lock (_Locker[iItemId])
                {
                    _Locker[iItemId].Enter_Read();
                }

                List<bxAddsMnged> lstRet = new List<bxAddsMnged>();

                for (DateTime dtCheck = dtStart; dtCheck < dtEnd; dtCheck = dtCheck.AddDays(1))
                {
                    if (!_Ix_dtValue[iItemId].ContainsKey(dtCheck)) continue;
                    // Only lines whose own status is 1 and whose parent status is 1 are returned.
                    // ToList takes a snapshot of the matching lines before they are copied.
                    foreach (var pLine in _Ix_dtValue[iItemId][dtCheck].LinePoiters.Where(item => item.iLineStatus == 1 && item.iParentStatus==1).ToList())
                    {
                        // Each result is a new xAddsMnged built from the cached line, so callers
                        // receive separate objects rather than the cached instances.
                        lstRet.Add(Copy(pLine));
                    }
                }

                return lstRet;
            }
            catch
            {
                // ignored
            }
            finally
            {
                lock (_Locker[iItemId])
                {
                    _Locker[iItemId].Exit_Read();
                }
            }

            // Reached only when the final read pass throws; callers then get null instead of a
            // list.
            return null;
        }

        /// <summary>
        /// Refreshes one line from the database. dsAdds may return several rows; package header
        /// rows are skipped, and every other row updates or creates the cached line named by its
        /// own iLineId.
        /// </summary>
        private void Clean(short iItemId, int iLineId)
        {
            DataSet dsLines = _DBInterface.dsAdds(iItemId, iLineId);
            foreach (DataRow dr in dsLines.Tables[0].Rows)
            {
                if (Convert.ToBoolean(dr["bIsPackageHeader"]))
                    continue;
                _Clean(iItemId, Convert.ToInt32(dr["iLineId"]), dr);
            }
            // The requested line is marked clean after its rows are processed, even if its only
            // row was a package header and nothing was refreshed, so the next Get does not re-read
            // it.
            if (_Data[iItemId].ContainsKey(iLineId))
                _Data[iItemId][iLineId].bClean = true;
        }

        /// <summary>
        /// Applies one database row to the cache. Rows whose extra is neither timed nor a joint
        /// activity are ignored. New lines are created with placeholder values, and the order index
        /// is kept in step with the line's (line type, order id) key.
        /// </summary>
        private void _Clean(short iItemId, int iLineId, DataRow dr)
        {
            bxAddsMnged L = null;
            // Placeholder only; it is replaced from the refreshed line's date before use.
            DateTime dt =Convert.ToDateTime("2001-01-01");
            bool bExits = false;
            Tuple<short, int> kPrev = null;


            // The price-list flags decide whether the line belongs in this cache at all, and they
            // are also copied onto the line by the field-level Clean.
            bxItemExtrasPriceList obj = ((CCash)_ParentCash).ItemExtrasPriceList.Get(iItemId, Convert.ToInt32(dr["iExtraId"]));
            if (!(obj.bTiming || obj.bIsJoinActivity))
            {
                return;
            }

            if (!_Data.ContainsKey(iItemId))
                _Data.Add(iItemId, new Dictionary<int, bxAddsMnged>());

            if (_Data[iItemId].ContainsKey(iLineId))
            {
                L = _Data[iItemId][iLineId];
                dt = Convert.ToDateTime(L.dtValue.ToShortDateString());
                //Update
                bExits = true;
                // The order key from before the refresh is kept so the line can be moved if the
                // row changed its order or line type.
                kPrev = OrderKey(L.iLineType, L.iOrderId);

            }
            else
            {
                //New
                L = new xAddsMnged();
                // Defaults for a line first seen here. Clean overwrites them from the row, except
                // dtValue, which stays at today's date when the row's date has a year of 2000 or
                // earlier.
                L.iItemId = iItemId;
                L.iLineId = iLineId;
                L.iOrderId = 0;
                L.iLineStatus = 0;
                L.dtValue = DateTime.Today;
                _Data[iItemId].Add(iLineId, L);
            }

            Clean(false, ref L, dr, obj.bTiming, obj.bIsJoinActivity);
            // Date part of dtValue, obtained by a round trip through the short date string; this
            // is the day bucket key for a new line.
            dt = Convert.ToDateTime(L.dtValue.ToShortDateString());
            //Update indixes

            //dtValue index
            if (!_Ix_dtValue.ContainsKey(iItemId))
                _Ix_dtValue.Add(iItemId, new Dictionary<DateTime, CCash_Index<bxAddsMnged>>());
            // Buckets for the current keys are created even when the line is already indexed, so
            // the lookups below always find an entry.
            if (!_Ix_dtValue[iItemId].ContainsKey(dt))
                _Ix_dtValue[iItemId].Add(dt, new CCash_Index<bxAddsMnged>());
            //Order Index
            if (!_Ix_Order.ContainsKey(iItemId))
                _Ix_Order.Add(iItemId, new Dictionary<Tuple<short, int>, CCash_Index<bxAddsMnged>>());
            if (!_Ix_Order[iItemId].ContainsKey(OrderKey(L.iLineType, L.iOrderId)))
                _Ix_Order[iItemId].Add(OrderKey(L.iLineType, L.iOrderId), new CCash_Index<bxAddsMnged>());

            // A new line is added to both indexes. An existing line is moved in the order index
            // only when its key changed, and its day bucket is left unchanged.
            if (!bExits)
            {
                _Ix_dtValue[iItemId][dt].LinePoiters.Add(L);
                _Ix_Order[iItemId][OrderKey(L.iLineType, L.iOrderId)].LinePoiters.Add(L);
            }
            else if (!kPrev.Equals(OrderKey(L.iLineType, L.iOrderId)))
            {
                // Removal from the old bucket is guarded because that key may no longer exist in
                // the order index.
                if (_Ix_Order[iItemId].ContainsKey(kPrev)) _Ix_Order[iItemId][kPrev].LinePoiters.Remove(L);
                _Ix_Order[iItemId][OrderKey(L.iLineType, L.iOrderId)].LinePoiters.Add(L);
            }
        }


        /// <summary>
        /// Copies row fields onto a cached line. bIsFirstTime selects the board-query layout
        /// (iAddsLineId, A_dtValue, and parent columns read from the row) instead of the per-line
        /// dsAdds layout (iLineId, with parent data taken from the order and reservation caches).
        /// </summary>
        private void Clean(bool bIsFirstTime, ref bxAddsMnged L, DataRow dr, bool bTiming, bool bActivity)
        {
            // Marked clean up front; any conversion failure below sets it back to false. The line
            // then stays dirty and is retried on a later Get, keeping whatever fields were
            // assigned before the failure.
            L.bClean = true;

            try
            {
                if (dr != null)
                {
                    //Non nullable

                    L.bTiming = bTiming;
                    L.bActivity = bActivity;

                    //dtvalue
                    if (bIsFirstTime)
                    {
                        L.dtValue = Convert.ToDateTime(dr["dtValue"]);
                        // In board rows, the line follows its parent's date when A_dtValue holds
                        // the sentinel date compared here.
                        L.bParentdtValue = (Convert.ToDateTime(dr["A_dtValue"]) == Convert.ToDateTime("2000-01-01"));
                        L.iLineId = Convert.ToInt32(dr["iAddsLineId"]);
                    }
                    else
                    {
                        // In per-line rows, a year of 2000 or earlier marks a line that follows
                        // its parent; such a line keeps its current dtValue instead of taking the
                        // row's value.
                        L.bParentdtValue = (Convert.ToDateTime(dr["dtValue"]).Year <= 2000);
                        L.dtValue = (L.bParentdtValue) ? L.dtValue : Convert.ToDateTime(dr["dtValue"]);
                        L.iLineId = Convert.ToInt32(dr["iLineId"]);
                    }
                    L.iExtraId = Convert.ToInt16(dr["iExtraId"]);
                    L.iItemId = Convert.ToInt16(dr["iItemId"]);
                    L.iLineStatus = Convert.ToInt16(dr["iLineStatus"]);
                    L.iLineType = Convert.ToInt16(dr["iLineType"]);
                    L.iOrderId = Convert.ToInt32(dr["iOrderId"]);
                    L.iQty = Convert.ToInt16(dr["iQty"]);
                    L.iReservationLineId = Convert.ToInt32(dr["iReservationLineId"]);
                    // sTiming is kept only for timed extras and is empty when sAdds is null.
                    L.sTiming = (dr.IsNull("sAdds")) ? "" : (bTiming) ? dr["sAdds"].ToString() : "";
                    L.bCoupon = (!dr.IsNull("bCoupon")) ? Convert.ToBoolean(dr["bCoupon"]) : false;
                    L.iResLineId = Convert.ToInt16(dr["iResLineId"]);
                    L.bIsPackageHeader = (!dr.IsNull("bIsPackageHeader")) ? Convert.ToBoolean(dr["bIsPackageHeader"]) : false;
                    L.iPackageId = Convert.ToInt16(dr["iPackageId"]);


                    if (bIsFirstTime)
                    {
                        //Nullable
                        L.iParentClientId = Convert.ToInt32(dr["iClientId"]);
                        // These parent fields come straight from the board row; per-line rows do
                        // not read them.
                        L.bPaid = Convert.ToBoolean(dr["bPaid"]);
                        L.O_iFlag = Convert.ToInt32(dr["iFlag"]);
                        L.iAgentId = Convert.ToInt16(dr["iAgentId"]);
                        // Lines from the board query are treated as having an active parent.
                        // Status changes arrive later through MarkDirty_Orders and
                        // MarkDirty_ResLines.
                        L.iParentStatus = 1;


                        // Room status is taken from the row only for lines not tied to a
                        // reservation line.
                        if (L.iReservationLineId == 0)
                        {
                            L.iParentRoomStatus = Convert.ToInt16(dr["iRoomStatus"]);
                        }
                    }
                    else
                    {
                        // A parent client id of -1 is what MarkDirty_Adds gives a line it inserts.
                        // For such lines the parent fields are looked up once from the order and
                        // reservation-line caches; other lines keep their parent fields.
                        if (L.iParentClientId == -1)
                        {
                            //Free Cusomters
                            bxOrders ORD = ((CCash)_ParentCash).Orders.Get(L.iItemId, L.iOrderId, L.iLineType);

                            // The reservation line is fetched only when the line has one, meaning
                            // an id above zero.
                            bxReservations RES = null;
                            if (L.iReservationLineId > 0)
                                RES = ((CCash)_ParentCash).ResLines.Get(L.iItemId, L.iReservationLineId);

                            L.iParentClientId = ORD.iClientId;
                            L.bPaid = ORD.bPaid;
                            L.O_iFlag = ORD.iFlag;

                            //Check Orders.iStatus
                            L.iParentStatus = ORD.iStatus;
                            //Check Resv.iStatus
                            if (RES != null && RES.iLineStatus == 0) L.iParentStatus = 0;

                            // With a reservation line, room status comes from it, and an inactive
                            // reservation status of 0 overrides the order's status. Without one,
                            // both come from the order.
                            L.iParentRoomStatus = (RES == null) ? ORD.iRoomStatus : RES.iRoomStatus;
                            L.iAgentId = ORD.iAgentId;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Leaves the line dirty so Get retries it.
                L.bClean = false;
            }
        }

        /// <summary>
        /// Propagates a change in an order to each cached line under its (line type, order id) key.
        /// A value of -1 for iClientId or iRoomStatus means "leave unchanged". iFlag above -1 gates
        /// bPaid, O_iFlag and iAgentId together. The date is applied only when its year is after
        /// 2001.
        /// </summary>
        public override void MarkDirty_Orders(short iItemId, int iOrderId, short iLineType, DateTime dtValue, short iStatus, int iClientId, bool bPaid, short iRoomStatus, int iFlag, short iAgentId)
        {

            DateTime dtIndex = new DateTime(dtValue.Year, dtValue.Month, 1);

            bool bFound = false;
            try
            {
                //Space lock != Heb 
                lock (_Locker) { if (!_Locker.ContainsKey(iItemId)) _Locker.Add(iItemId, new CCash_Locker()); }
                lock (_Locker[iItemId])
                {
                    _Locker[iItemId].Enter_Read();
                }

                //Check if this Line Exits in _Data
                if (_Ix_Order.ContainsKey(iItemId) && _Ix_Order[iItemId].ContainsKey(OrderKey(iLineType, iOrderId)))
                {
                    // The loop only tests whether the bucket holds at least one line.
                    var The_List = _Ix_Order[iItemId][OrderKey(iLineType, iOrderId)].LinePoiters;
                    foreach (var p in The_List)
                    {
                        bFound = true;
                        break;
                    }
                }
            }
            catch
            {
                // ignored
            }
            finally
            {
                lock (_Locker[iItemId])
                {
                    _Locker[iItemId].Exit_Read();
                }
            }

            // Lines are updated in place under the write lock and nothing is marked dirty, so the
            // next Get returns the patched values without a database read.
            if (bFound)
            {
                try
                {
                    //Space lock != Heb 
                    lock (_Locker[iItemId])
                    {
                        _Locker[iItemId].Enter_Write();
                    }

                    if (bFound)
                    {
                        foreach (var p in _Ix_Order[iItemId][OrderKey(iLineType, iOrderId)].LinePoiters)
                        {
                            //Update Index 
                            //--dtValue
                            if (dtValue.Year > 2001 && p.bParentdtValue && p.iReservationLineId == 0 && p.dtValue.Date != (dtValue.Date))
                            {
                                // Re-dates lines that follow the parent's date and are not on a
                                // reservation line. The line is removed from the bucket keyed by
                                // its old dtValue and added to the bucket for the new one, which
                                // is created if needed. The new key is dtValue exactly as passed,
                                // including any time part.
                                if (_Ix_dtValue[iItemId][p.dtValue].LinePoiters.Contains(p))
                                    _Ix_dtValue[iItemId][p.dtValue].LinePoiters.Remove(p);
                                p.dtValue = dtValue;
                                if (!_Ix_dtValue[iItemId].ContainsKey(p.dtValue))
                                    _Ix_dtValue[iItemId].Add(p.dtValue, new CCash_Index<bxAddsMnged>());
                                if (!_Ix_dtValue[iItemId][p.dtValue].LinePoiters.Contains(p))
                                    _Ix_dtValue[iItemId][p.dtValue].LinePoiters.Add(p);
                            }
                            //--Status
                            if (iStatus == 0)
                            {
                                // Only a change to 0 is propagated; a nonzero iStatus never sets
                                // iParentStatus back to 1.
                                p.iParentStatus = 0;
                            }

                            //Other Info
                            p.iParentClientId = (iClientId > -1) ? iClientId : p.iParentClientId;
                            // Example: iClientId -1 with iFlag 3 keeps the client id but sets
                            // O_iFlag to 3 and takes bPaid and iAgentId from the arguments.
                            p.bPaid = (iFlag > -1) ? bPaid : p.bPaid;
                            p.O_iFlag = (iFlag > -1) ? iFlag : p.O_iFlag;
                            p.iAgentId = (iFlag > -1) ? iAgentId : p.iAgentId;

                            // Lines on a reservation line get their room status through
                            // MarkDirty_ResLines instead.
                            if (p.iReservationLineId == 0 && iRoomStatus > -1)
                            {
                                p.iParentRoomStatus = iRoomStatus;
                            }
                        }

                    }
                }
                catch
                {
                    // ignored
                }
                finally
                {
                    lock (_Locker[iItemId])
                    {
                        _Locker[iItemId].Exit_Write();
                    }
                }
            }
        }

        /// <summary>
        /// Propagates a change in a reservation line to cached lines under its order key. The read
        /// pass looks for a line on this reservation line. The write pass then re-dates matching
        /// lines that follow the parent's date, when the year is after 2000.
        /// </summary>
        public override void MarkDirty_ResLines(short iItemId, int iLineId, int iOrderId, short iLineType, DateTime dtValue, short iLineStatus, int iClientId, short iRoomStatus)
        {
            DateTime dtIndex = new DateTime(dtValue.Year, dtValue.Month, 1);

            bool bFound = false;
            try
            {
                //Space lock != Heb 
                lock (_Locker) { if (!_Locker.ContainsKey(iItemId)) _Locker.Add(iItemId, new CCash_Locker()); }
                lock (_Locker[iItemId])
                {
                    _Locker[iItemId].Enter_Read();
                }

                //Check if this Line Exits in _Data
                if (_Ix_Order.ContainsKey(iItemId) && _Ix_Order[iItemId].ContainsKey(OrderKey(iLineType, iOrderId)))
                {
                    foreach (var p in _Ix_Order[iItemId][OrderKey(iLineType, iOrderId)].LinePoiters)
                    {
                        // Found only if some line in the order bucket points at this reservation
                        // line.
                        if (p.iReservationLineId == iLineId)
                        {

                            bFound = true;
                            break;
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }
            finally
            {
                lock (_Locker[iItemId])
                {
                    _Locker[iItemId].Exit_Read();
                }
            }

            if (bFound)
            {
                try
                {
                    //Space lock != Heb 
                    lock (_Locker[iItemId])
                    {
                        _Locker[iItemId].Enter_Write();
                    }

                    foreach (var p in _Ix_Order[iItemId][OrderKey(iLineType, iOrderId)].LinePoiters)
                    {
                        //Update Index 
                        //--dtValue
                        if (dtValue.Year > 2000 && p.bParentdtValue && p.iReservationLineId == iLineId && p.dtValue.Date != (dtValue.Date))
                        {
                            if (_Ix_dtValue[iItemId][p.dtValue].LinePoiters.Contains(p))
                                _Ix_dtValue[iItemId][p.dtValue].LinePoiters.Remove(p);
                            p.dtValue = dtValue;
                            if (!_Ix_dtValue[iItemId].ContainsKey(p.dtValue))
                                _Ix_dtValue[iItemId].Add(p.dtValue, new CCash_Index<bxAddsMnged>());
                            if (!_Ix_dtValue[iItemId][p.dtValue].LinePoiters.Contains(p))
                                _Ix_dtValue[iItemId][p.dtValue].LinePoiters.Add(p);
                        }

                        // These two assignments sit outside the reservation-line check, so they
                        // apply to every line under the order key. iRoomStatus is copied as given,
                        // including -1.
                        if (iLineStatus == 0) p.iParentStatus = 0;
                        p.iParentRoomStatus = iRoomStatus;
                    }
                }
                catch
                {
                    // ignored
                }
                finally
                {
                    lock (_Locker[iItemId])
                    {
                        _Locker[iItemId].Exit_Write();
                    }
                }
            }
        }

        /// <summary>
        /// Reacts to a change in an add line. A cached line is flagged dirty with status 0 and, if
        /// its own date changed, moved to the new day bucket. An unknown active line is inserted as
        /// a dirty placeholder only when the month of its date is loaded and its extra qualifies;
        /// otherwise the next month fill picks it up. Inactive unknown lines are ignored.
        /// </summary>
        public override void MarkDirty_Adds(short iItemId, int iLineId, int iOrderId, short iLineType, short iLineStatus, int iReservationLineId, short iExtraId, DateTime dtValue)
        {
            bool bFound = false, bReChange = false, bFirstTime = false;
            bool IsDtValueNull = false;

            //Is this Line exits in _Data
            try
            {
                //Space lock != Heb 
                lock (_Locker) { if (!_Locker.ContainsKey(iItemId)) _Locker.Add(iItemId, new CCash_Locker()); }
                lock (_Locker[iItemId])
                {
                    _Locker[iItemId].Enter_Read();
                }

                //Check dt Change
                bFound= _Data.ContainsKey(iItemId) && _Data[iItemId].ContainsKey(iLineId);
                // A dtValue equal to the sentinel date means the line follows its parent's date.
                IsDtValueNull = (dtValue == Convert.ToDateTime("2000-01-01"));
                if (bFound)
                {
                    // Compares the line's own date, counted as the sentinel when it follows the
                    // parent, with the incoming one. Example: a parent-following line and an
                    // incoming sentinel give no change.
                    bReChange =((_Data[iItemId][iLineId].bParentdtValue)? Convert.ToDateTime("2000-01-01") : _Data[iItemId][iLineId].dtValue) != dtValue;
                }
                if (!bFound && iLineStatus == 1)
                {
                    //This may be a new Package, for the first time, and the Customers did add any Line
                    if (dtValue == Convert.ToDateTime("2000-01-01"))
                    {
                        // With no own date, the start date of the reservation line, or of the
                        // order when there is none, picks the month and the day bucket.
                        if (iReservationLineId > 0)
                        {
                            dtValue = ((CCash)_ParentCash).ResLines.Get(iItemId, iReservationLineId).dtStart.Date;
                        }
                        else
                        {
                            dtValue = ((CCash)_ParentCash).Orders.Get(iItemId, iOrderId, iLineType).dtStart.Date;
                        }
                    }

                    //Check If FirstTime
                    bFirstTime = _FirstTime.ContainsKey(iItemId) && (_FirstTime[iItemId].ContainsKey(Convert.ToDateTime(dtValue.ToString("yyyy-MM-01"))));
                    //Check iflag
                    if (bFirstTime)
                    {
                        // Here bFirstTime is true when the month is already loaded. The extra's
                        // flags must then also qualify, matching the month fill's filter.
                        bxItemExtrasPriceList objExtra1 = ((CCash)_ParentCash).ItemExtrasPriceList.Get(iItemId, iExtraId);
                        bFirstTime = (objExtra1.bTiming || objExtra1.bIsJoinActivity);
                    }


                }
            }
            catch
            {
                // ignored
            }
            finally
            {
                lock (_Locker[iItemId])
                {
                    _Locker[iItemId].Exit_Read();
                }
            }

            if (bFound)
            {
                try
                {
                    //Space lock != Heb 
                    lock (_Locker[iItemId])
                    {
                        _Locker[iItemId].Enter_Write();
                    }

                
                    bxAddsMnged L = _Data[iItemId][iLineId];
                    // Flagged dirty so the next Get re-reads the line from the database. Status 0
                    // keeps it out of results until that re-read sets the real status.
                    L.bClean = false;
                    //While add the line , it has been added with default iLineStatus=1.
                    L.iLineStatus = 0;

                    if (bReChange)
                    {
                        // Checked again under the write lock because the line may have changed
                        // since the read pass.
                        if (((L.bParentdtValue) ? Convert.ToDateTime("2000-01-01") : L.dtValue) != dtValue)
                        {
                            //Remove from index
                            if (_Ix_dtValue[iItemId][L.dtValue].LinePoiters.Contains(L))
                                _Ix_dtValue[iItemId][L.dtValue].LinePoiters.Remove(L);
                            //ReIndex
                            L.bParentdtValue = IsDtValueNull;
                            // A line that now follows its parent keeps its old dtValue and goes
                            // back into the same bucket; otherwise it moves to the bucket for the
                            // incoming date.
                            L.dtValue = (L.bParentdtValue) ? L.dtValue : dtValue;
                            if (!_Ix_dtValue[iItemId].ContainsKey(L.dtValue))
                                _Ix_dtValue[iItemId].Add(L.dtValue, new CCash_Index<bxAddsMnged>());
                            _Ix_dtValue[iItemId][L.dtValue].LinePoiters.Add(L);
                        }
                    }
                }
                catch
                {
                    // ignored
                }
                finally
                {
                    lock (_Locker[iItemId])
                    {
                        _Locker[iItemId].Exit_Write();
                    }
                }
            }
            else
            {

                //Insert 
                if (bFirstTime)
                {
                    // Placeholder line: a parent client id of -1 makes the re-read fetch parent
                    // data from the order caches, and bClean false makes the next Get do that
                    // re-read.
                    bxAddsMnged L = new xAddsMnged();
                    L.iItemId = iItemId;
                    L.iLineId = iLineId;
                    L.iOrderId = iOrderId;
                    L.iLineType = iLineType;
                    L.iLineStatus = 0;
                    L.dtValue = dtValue;
                    L.bTiming = true;
                    L.bActivity = true;
                    L.iParentClientId = -1;
                    L.bClean = false;

                    // This block has no catch, so a failure here, such as the line id already
                    // being in _Data, reaches the caller after the write lock is released.
                    try
                    {
                        lock (_Locker[iItemId])
                        {
                            _Locker[iItemId].Enter_Write();
                        }

                        // The item's _Data, _Ix_Order and _Ix_dtValue entries exist here because
                        // loading a month creates all three.
                        _Data[iItemId].Add(L.iLineId, L);
                        if (!_Ix_Order[iItemId].ContainsKey(OrderKey(iLineType, iOrderId)))
                            _Ix_Order[iItemId].Add(OrderKey(iLineType, iOrderId), new CCash_Index<bxAddsMnged>());
                        _Ix_Order[iItemId][OrderKey(iLineType, iOrderId)].LinePoiters.Add(L);

                        if(!_Ix_dtValue[iItemId].ContainsKey(dtValue))
                            _Ix_dtValue[iItemId].Add(dtValue, new CCash_Index<bxAddsMnged>());
                        _Ix_dtValue[iItemId][dtValue].LinePoiters.Add(L);
                    }
                    finally
                    {
                        lock (_Locker[iItemId])
                        {
                            _Locker[iItemId].Exit_Write();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tuple compares by value, so a key built here equals any earlier key with the same line
        /// type and order id and finds the same dictionary entry.
        /// </summary>
        public Tuple<short, int> OrderKey(short iLineType, int iOrderId)
        {
            return new Tuple<short, int>(iLineType, iOrderId);
        }

        /// <summary>
        /// Loads one month for an item from two board queries. Returns false if anything throws;
        /// the month is then not recorded as loaded, so a later Get tries again, while lines
        /// already added stay cached.
        /// </summary>
        private bool FillFirstTime(short iItemId, DateTime dtStart)
        {
            // Normalised to the 1st of the month, so the end is the 1st of the next month and the
            // loaded-month key matches the one _Get checks.
            dtStart = Convert.ToDateTime(dtStart.ToString("yyyy-MM-01"));
            DateTime dtEnd = dtStart.AddMonths(1).AddDays(0);

            bool bRet = true;
            try
            {
                if (!_Data.ContainsKey(iItemId))
                    _Data.Add(iItemId, new Dictionary<int, bxAddsMnged>());

                if (!_FirstTime.ContainsKey(iItemId))
                    _FirstTime.Add(iItemId, new Dictionary<DateTime, bool>());

                if (!_Ix_dtValue.ContainsKey(iItemId))
                    _Ix_dtValue.Add(iItemId, new Dictionary<DateTime, CCash_Index<bxAddsMnged>>());

                if (!_Ix_Order.ContainsKey(iItemId))
                    _Ix_Order.Add(iItemId, new Dictionary<Tuple<short, int>, CCash_Index<bxAddsMnged>>());

                DataSet dsERow = _DBInterface.dsAttractionsBoard_ResExtras(iItemId, dtStart, dtEnd);
                DataSet dsRRow = _DBInterface.dsAttractionsBoard_RoomExtras(iItemId, dtStart, dtEnd);

                for (int k = 0; k < 2; k++)
                {
                    // Room extras are processed first, then reservation extras. A line present in
                    // both sets is refreshed twice, and the reservation-extras row is applied
                    // last.
                    DataSet ds = (k == 0) ? dsRRow : dsERow;
                    for (int i = 0; ds != null && i < ds.Tables[0].Rows.Count; i++)
                    {
                        DataRow dr = ds.Tables[0].Rows[i];
                        // The item id is taken from each row and used for the lookups below.
                        iItemId = Convert.ToInt16(dr["iItemId"]);
                        short iExtraId = Convert.ToInt16(dr["iExtraId"]);
                        bxItemExtrasPriceList obj = ((CCash)_ParentCash).ItemExtrasPriceList.Get(iItemId, iExtraId);
                        // Same qualifying filter as _Clean, so other extras are never cached.
                        if (!(obj.bTiming || obj.bIsJoinActivity))
                        {
                            continue;
                        }
                        int iLineId = Convert.ToInt32(dr["iAddsLineId"]);
                        bool bNew = false;
                        // Existing lines are refreshed in place without re-indexing; only new
                        // lines are added to the indexes.
                        if (!_Data[iItemId].ContainsKey(iLineId))
                        {
                            _Data[iItemId].Add(iLineId, new xAddsMnged());
                            bNew = true;

                        }
                        bxAddsMnged L = _Data[iItemId][iLineId];
                        Clean(true, ref L, dr, obj.bTiming, obj.bIsJoinActivity);

                        //Index
                        if (bNew)
                        {
                            //dtValue Index
                            if (!_Ix_dtValue[iItemId].ContainsKey(L.dtValue))
                                _Ix_dtValue[iItemId].Add(L.dtValue, new CCash_Index<bxAddsMnged>());

                            //Order Index
                            if (!_Ix_Order[iItemId].ContainsKey(OrderKey(L.iLineType, L.iOrderId)))
                                _Ix_Order[iItemId].Add(OrderKey(L.iLineType, L.iOrderId), new CCash_Index<bxAddsMnged>());

                            // The day bucket key here is dtValue exactly as read from the row.
                            _Ix_dtValue[iItemId][L.dtValue].LinePoiters.Add(L);
                            _Ix_Order[iItemId][OrderKey(L.iLineType, L.iOrderId)].LinePoiters.Add(L);
                        }

                    }
                }

                // Recorded only after both datasets are processed, so a failed fill leaves the
                // month unmarked.
                _FirstTime[iItemId].Add(dtStart, true);
            }
            catch (Exception)
            {
                bRet = false;
            }

            return bRet;
        }


        /// <summary>
        /// Empties the cached lines, both indexes and the loaded-month record for one item, so the
        /// next Get reloads from the database. The item's locker is kept.
        /// </summary>
        public override void Clear(short iItemId)
        {
            try
            {
                //Space lock != Heb 
                lock (_Locker) { if (!_Locker.ContainsKey(iItemId)) _Locker.Add(iItemId, new CCash_Locker()); }
                lock (_Locker[iItemId])
                {
                    _Locker[iItemId].Enter_Write();
                }

                if (_Data.ContainsKey(iItemId))
                    _Data[iItemId].Clear();
                if (_Ix_dtValue.ContainsKey(iItemId))
                    _Ix_dtValue[iItemId].Clear();
                if (_Ix_Order.ContainsKey(iItemId))
                    _Ix_Order[iItemId].Clear();
                if (_FirstTime.ContainsKey(iItemId))
                    _FirstTime[iItemId].Clear();
            }
            catch
            {
                // ignored
            }
            finally
            {
                lock (_Locker[iItemId])
                {
                    _Locker[iItemId].Exit_Write();
                }
            }
        }

        /// <summary>
        /// Single-line copy used for Get's results.
        /// </summary>
        private bxAddsMnged Copy(bxAddsMnged ToCopy)
        {
            xAddsMnged L = new xAddsMnged(ToCopy);

            return L;
        }

        /// <summary>
        /// List form of the same copy, building a new object per line.
        /// </summary>
        private List<bxAddsMnged> Copy(List<bxAddsMnged> lstToCopy)
        {
            List<bxAddsMnged> lstReturn = new List<bxAddsMnged>();

            foreach (var s in lstToCopy)
            {
                lstReturn.Add(new xAddsMnged(s));
            }

            return lstReturn;
        }
    }
}
