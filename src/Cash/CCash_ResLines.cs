/*
 * Caches reservation lines per item id in memory and reloads them from the database interface only
 * when the cached data is not flagged clean. Each item has three structures: line objects by line
 * id, an index by (line type, order id) and an index by calendar day, all holding the same line
 * instances. Each public Get follows the same steps. A read section checks the clean flags, then a
 * write section calls Clean to reload from the database and rebuild the indexes through _Clean and
 * Upd_Ix_dtDate. A second read section then returns new xReservations built from the cached lines.
 * MarkDirty clears clean flags so the next Get reloads, and Clear empties an item.
 */
using EZCommon;
using EZCommon.Cash_Interface;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
namespace GalvaRix.Cash
{
    /// <summary>
    /// Get, MarkDirty and Clear bracket cache access with the per-item CCash_Locker and swallow
    /// exceptions in empty catch blocks, so failures show up as null results or skipped updates
    /// rather than thrown exceptions.
    /// </summary>
    public class CCash_ResLines : BCCash_ResLines
    {
        /// <summary>
        /// Supplies the single-line, per-order and per-range reservation data sets; only the first
        /// table of each result is read.
        /// </summary>
        private BCDBInterface _DBInterface;
        /// <summary>
        /// Maps item id to line id to cached line; entries are CCash_xReservations stored as
        /// bxReservations, and the same instances are referenced from both indexes below.
        /// </summary>
        Dictionary<Int16, Dictionary<int, bxReservations>> _Data = new Dictionary<Int16, Dictionary<int, bxReservations>>(); //Config, ReserLine

        /// <summary>
        /// Maps item id to an OrderKey tuple (line type, order id) to an index whose LinePoiters
        /// list holds that order's cached lines; the index's bClean is set only after the order
        /// Clean has loaded the order from the database.
        /// </summary>
        Dictionary<Int16, Dictionary<Tuple<Int16, int>, CCash_Index<bxReservations>>> _Ix_OrderId = new Dictionary<Int16, Dictionary<Tuple<Int16, int>, CCash_Index<bxReservations>>>();      //Config, OrderId
        /// <summary>
        /// Maps item id to calendar day to the cached lines covering that day; a day's bClean is
        /// set only by the range Clean, and keys come from the dates passed in or from
        /// day-truncated line dates.
        /// </summary>
        Dictionary<Int16, Dictionary<DateTime, CCash_Index<bxReservations>>> _Ix_dtDate = new Dictionary<Int16, Dictionary<DateTime, CCash_Index<bxReservations>>>();           //Config, dtDate

        /// <summary>
        /// Holds one CCash_Locker per item, created on first use under a lock on this dictionary;
        /// every Enter and Exit call on it is itself wrapped in a lock on that locker object.
        /// </summary>
        Dictionary<Int16, CCash_Locker> _Locker = new Dictionary<Int16, CCash_Locker>();        //Cfg
        public CCash_ResLines(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }

        #region operator
        /// <summary>
        /// Empties the three structures for one item inside the write section but keeps the item's
        /// locker so later calls reuse it; the next Get for that item then reloads from the
        /// database.
        /// </summary>
        public override void Clear(Int16 iItemId)
        {
            try
            {
                lock (_Locker)
                {
                    // Creating the locker under a lock on the dictionary stops two threads from
                    // adding the same key at once, which Dictionary.Add would reject.
                    if (!_Locker.ContainsKey(iItemId)) _Locker.Add(iItemId, new CCash_Locker());
                }
                // The matching Exit_Write in finally runs even when clearing throws.
                lock (_Locker[iItemId])
                {
                    _Locker[iItemId].Enter_Write();
                }
                if (_Data.ContainsKey(iItemId)) _Data[iItemId].Clear();
                if (_Ix_dtDate.ContainsKey(iItemId)) _Ix_dtDate[iItemId].Clear();
                if (_Ix_OrderId.ContainsKey(iItemId)) _Ix_OrderId[iItemId].Clear();
            }
            catch { }
            finally
            {
                lock (_Locker[iItemId])
                {
                    _Locker[iItemId].Exit_Write();
                }
            }
        }
        /// <summary>
        /// Returns a new xReservations for one line, first reloading it through Clean(item, line)
        /// unless the cached instance is flagged clean. A line with no database row is still cached
        /// as a placeholder, so the final read finds an entry; null comes back only when an
        /// exception is swallowed.
        /// </summary>
        public override bxReservations Get(Int16 iItemId, int iLineId)
        {
            Boolean NeedToClean = false;

            try
            {
                lock (_Locker)
                {
                    if (!_Locker.ContainsKey(iItemId)) _Locker.Add(iItemId, new CCash_Locker());
                }
                lock (_Locker[iItemId])
                {
                    _Locker[iItemId].Enter_Read();
                }
                // NeedToClean ends true only when the line is cached and flagged clean, so the
                // branch below reloads exactly when it stays false.
                if (_Data.ContainsKey(iItemId) && _Data[iItemId].ContainsKey(iLineId) && ((CCash_xReservations)_Data[iItemId][iLineId]).bClean)
                    NeedToClean = true;
            }
            catch { }
            finally
            {
                lock (_Locker[iItemId])
                {
                    _Locker[iItemId].Exit_Read();
                }
            }
            if (NeedToClean == false)
            {
                try
                {
                    lock (_Locker[iItemId])
                    {
                        _Locker[iItemId].Enter_Write();
                    }
                    // Clean takes no lock of its own; it relies on the write section entered just
                    // above.
                    Clean(iItemId, iLineId);
                }
                catch { }
                finally
                {
                    lock (_Locker[iItemId])
                    {
                        _Locker[iItemId].Exit_Write();
                    }

                }
            }
            // The return value is read in a fresh read section, and finally releases that section
            // after the copy is built.
            try
            {
                lock (_Locker)
                {
                    if (!_Locker.ContainsKey(iItemId)) _Locker.Add(iItemId, new CCash_Locker());
                }
                lock (_Locker[iItemId])
                {
                    _Locker[iItemId].Enter_Read();
                }
                return Copy(_Data[iItemId][iLineId]);
            }
            catch { }
            finally
            {
                lock (_Locker[iItemId])
                {
                    _Locker[iItemId].Exit_Read();
                }
            }
            // Reached only when the try above throws, for example on a missing item or line key,
            // because the empty catch swallows the exception.
            return null;
        }
        /// <summary>
        /// Returns copies of every line in the order index for (iLineType, iOrderId), reloading the
        /// whole order from the database unless the order index and each of its lines are flagged
        /// clean.
        /// </summary>
        public override List<bxReservations> Get(Int16 iItemId, Int32 iOrderId, Int16 iLineType)
        {
            Boolean NeedToClean = false;

            try
            {
                lock (_Locker)
                {
                    if (!_Locker.ContainsKey(iItemId)) _Locker.Add(iItemId, new CCash_Locker());
                }
                lock (_Locker[iItemId])
                {
                    _Locker[iItemId].Enter_Read();
                }
                // The order index's own flag is needed as well as the lines' flags. An index
                // created by _Clean during a single-line or date reload is not flagged, so it may
                // hold only some of the order's lines.
                if (_Ix_OrderId.ContainsKey(iItemId) && _Ix_OrderId[iItemId].ContainsKey(OrderKey(iLineType, iOrderId)) && _Ix_OrderId[iItemId][OrderKey(iLineType, iOrderId)].bClean && _Ix_OrderId[iItemId][OrderKey(iLineType, iOrderId)].LinePoiters.TrueForAll(L => ((CCash_xReservations)L).bClean))
                    NeedToClean = true;
            }
            catch { }
            finally
            {
                lock (_Locker[iItemId])
                {
                    _Locker[iItemId].Exit_Read();
                }
            }
            if (NeedToClean == false)
            {
                try
                {
                    lock (_Locker[iItemId])
                    {
                        _Locker[iItemId].Enter_Write();
                    }
                    // Only rows with iLineStatus 1 are reloaded; other lines already in this
                    // order's index stay in it and are returned below as they stand.
                    Clean(iItemId, iOrderId, iLineType);
                }
                catch { }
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
                lock (_Locker)
                {
                    if (!_Locker.ContainsKey(iItemId)) _Locker.Add(iItemId, new CCash_Locker());
                }
                lock (_Locker[iItemId])
                {
                    _Locker[iItemId].Enter_Read();
                }
                return Copy(_Ix_OrderId[iItemId][OrderKey(iLineType, iOrderId)].LinePoiters);
            }
            catch { }
            finally
            {
                lock (_Locker[iItemId])
                {
                    _Locker[iItemId].Exit_Read();
                }
            }
            // Reached when the order key is still absent, for example after a swallowed database
            // failure.
            return null;
        }
        /// <summary>
        /// Returns the active lines (iStatus and iLineStatus both 1) covering any day from dtStart
        /// to dtEnd, each line once. Before reading, it trims clean days off both ends of the range
        /// and reloads only the remaining middle from the database.
        /// </summary>
        public override List<bxReservations> Get(Int16 iItemId, DateTime dtStart, DateTime dtEnd)
        {
            Boolean bNeedCheck = true;
            // A reversed range collapses to the single day dtStart.
            if (!(dtStart <= dtEnd)) dtEnd = dtStart;
            DateTime dtRangedStart = dtStart;
            DateTime dtRangedEnd = dtEnd;
            //First Condition 
            try
            {
                lock (_Locker)
                {
                    if (!_Locker.ContainsKey(iItemId)) _Locker.Add(iItemId, new CCash_Locker());
                }
                lock (_Locker[iItemId])
                {
                    _Locker[iItemId].Enter_Read();
                }
                // With no date index for the item, neither walk runs and the full range is
                // reloaded.
                if (_Ix_dtDate.ContainsKey(iItemId))
                {
                    // Walks forward from dtStart and moves dtRangedStart on one day for each day
                    // whose index exists, is flagged clean and holds only clean lines; the first
                    // other day stops the walk. Example: for the 1st to the 5th with days 1 and 2
                    // clean and day 3 not, dtRangedStart ends on the 3rd.
                    for (DateTime dt = dtStart; bNeedCheck && dt <= dtEnd; dt = dt.AddDays(1))
                    {
                        if (_Ix_dtDate[iItemId].ContainsKey(dt) && _Ix_dtDate[iItemId][dt].bClean == true)
                        {
                            foreach (bxReservations xLine in _Ix_dtDate[iItemId][dt].LinePoiters)
                                if (!((CCash_xReservations)xLine).bClean)
                                {
                                    bNeedCheck = false;
                                    break;
                                }
                            if (bNeedCheck)
                                dtRangedStart = dtRangedStart.AddDays(1);
                        }
                        else
                            bNeedCheck = false;
                    }
                    bNeedCheck = true;
                    // Walks back from dtEnd the same way, never passing dtRangedStart. Continuing
                    // the example with days 4 and 5 clean, dtRangedEnd falls to the 3rd, so only
                    // the 3rd is reloaded. When every day is clean, dtRangedStart ends one day
                    // past dtEnd, this loop does not run and the check below skips the reload.
                    for (DateTime dt = dtEnd; bNeedCheck && dt >= dtStart && dt > dtRangedStart; dt = dt.AddDays(-1))
                    {
                        if (_Ix_dtDate[iItemId].ContainsKey(dt) && _Ix_dtDate[iItemId][dt].bClean == true)
                        {
                            foreach (bxReservations xLine in _Ix_dtDate[iItemId][dt].LinePoiters)
                                if (!((CCash_xReservations)xLine).bClean)
                                {
                                    bNeedCheck = false;
                                    break;
                                }
                            if (bNeedCheck)
                                dtRangedEnd = dtRangedEnd.AddDays(-1);
                        }
                        else
                            bNeedCheck = false;
                    }
                }
            }
            catch { }
            finally
            {
                lock (_Locker[iItemId])
                {
                    _Locker[iItemId].Exit_Read();
                }
            }

            if (dtRangedStart <= dtRangedEnd)
            {
                try
                {
                    lock (_Locker[iItemId])
                    {
                        _Locker[iItemId].Enter_Write();
                    }
                    // Clean checks the trimmed range again and returns early if it is all clean,
                    // for example when another call reloaded it between the read and write
                    // sections.
                    Clean(iItemId, dtRangedStart, dtRangedEnd);
                }
                catch { }
                finally
                {
                    lock (_Locker[iItemId])
                    {
                        _Locker[iItemId].Exit_Write();
                    }
                }
            }
            //Second Execution
            try
            {
                lock (_Locker)
                {
                    if (!_Locker.ContainsKey(iItemId)) _Locker.Add(iItemId, new CCash_Locker());
                }
                lock (_Locker[iItemId])
                {
                    _Locker[iItemId].Enter_Read();
                }
                // A line spanning several days appears in each day's list, so lines are gathered
                // by iLineId to return each only once. A day missing from the date index throws
                // here, and the caller gets null.
                Dictionary<Int32, bxReservations> dictTmp = new Dictionary<Int32, bxReservations>();
                for (DateTime dt = dtStart; dt <= dtEnd; dt = dt.AddDays(1))
                    foreach (bxReservations xLine in _Ix_dtDate[iItemId][dt].LinePoiters)
                        if (!dictTmp.ContainsKey(xLine.iLineId))
                            dictTmp.Add(xLine.iLineId, xLine);
                // Lines that MarkDirty reset to iLineStatus 0 stay out of the results until a
                // reload sets that field from the database again.
                return dictTmp.Values.Where(V => V.iStatus == 1 && V.iLineStatus == 1).Select(V => Copy(V)).ToList();
            }
            catch { }
            finally
            {
                lock (_Locker[iItemId])
                {
                    _Locker[iItemId].Exit_Read();
                }
            }
            return null;
        }
        /// <summary>
        /// Flags every cached line of one order as not clean, so the next Get by order, or by any
        /// day holding those lines, reloads them; an order that is not cached is left alone.
        /// </summary>
        public override void MarkDirty(Int16 iItemId, Int32 iOrderId, Int16 iLineType)
        {
            Boolean bIsThere = false;
            try
            {
                lock (_Locker)
                {
                    if (!_Locker.ContainsKey(iItemId)) _Locker.Add(iItemId, new CCash_Locker());
                }
                lock (_Locker[iItemId])
                {
                    _Locker[iItemId].Enter_Read();
                }
                // The early return still passes through finally, which exits the read section.
                if (!_Ix_OrderId.ContainsKey(iItemId)) return;
                if (_Ix_OrderId[iItemId].ContainsKey(OrderKey(iLineType, iOrderId)))
                    bIsThere = true;
            }
            catch { }
            finally
            {
                lock (_Locker[iItemId])
                {
                    _Locker[iItemId].Exit_Read();
                }
            }
            if (bIsThere)
            {
                try
                {
                    lock (_Locker[iItemId])
                    {
                        _Locker[iItemId].Enter_Write();
                    }

                    // The order index's own bClean stays set; clearing the lines' flags is enough
                    // to fail the all-lines-clean check in the order Get.
                    foreach (bxReservations xLine in _Ix_OrderId[iItemId][OrderKey(iLineType, iOrderId)].LinePoiters)
                        ((CCash_xReservations)xLine).bClean = false;
                }
                catch { }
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
        /// Records that one line changed, with its new status and dates. A cached line is flagged
        /// dirty, gets iLineStatus 0 and is moved in the date index to match the new dates. An
        /// uncached line gets a dirty placeholder on the already clean days of the new range, so
        /// later date reads see it and reload.
        /// </summary>
        public override void MarkDirty(Int16 iItemId, Int32 iLineId, Int16 iLineStatus, DateTime dtStart, DateTime dtEnd)
        {
            Boolean bIsThere = false;
            Boolean bDateInRange = false;

            // New dates are cut to midnight through a short-date string round trip, so they match
            // the day keys of the date index.
            DateTime dtPrevStart = dtStart = Convert.ToDateTime(dtStart.ToShortDateString());
            DateTime dtPrevEnd = dtEnd = Convert.ToDateTime(dtEnd.ToShortDateString());
            try
            {
                lock (_Locker)
                {
                    if (!_Locker.ContainsKey(iItemId)) _Locker.Add(iItemId, new CCash_Locker());
                }
                lock (_Locker[iItemId])
                {
                    _Locker[iItemId].Enter_Read();
                }
                // Returns without changes when the item has no cached lines; finally still exits
                // the read section.
                if (!_Data.ContainsKey(iItemId)) return;
                if (_Data[iItemId].ContainsKey(iLineId))
                {
                    CCash_xReservations LTmp = (CCash_xReservations)_Data[iItemId][iLineId];
                    bIsThere = true;
                    dtPrevStart = Convert.ToDateTime(LTmp.dtStart.ToShortDateString());
                    dtPrevEnd = Convert.ToDateTime(LTmp.dtEnd.ToShortDateString());
                }
                // For an uncached line, bDateInRange becomes true at the first day of the new
                // range that the date index holds as clean. A missing date index for the item
                // throws into the empty catch and leaves it false.
                if (bIsThere == false)
                    for (DateTime dt = dtStart; bDateInRange == false && dt <= dtEnd; dt = dt.AddDays(1))
                    {
                        if (_Ix_dtDate[iItemId].ContainsKey(dt) && _Ix_dtDate[iItemId][dt].bClean == true)
                            bDateInRange = true;
                    }
            }
            catch { }
            finally
            {
                lock (_Locker[iItemId])
                {
                    _Locker[iItemId].Exit_Read();
                }
            }
            if (bIsThere)
            {
                try
                {
                    lock (_Locker[iItemId])
                    {
                        _Locker[iItemId].Enter_Write();
                    }
                    CCash_xReservations LTmp = (CCash_xReservations)_Data[iItemId][iLineId];
                    LTmp.bClean = false;
                    LTmp.iLineStatus = 0;
                    // When the dates moved, the line leaves the previous days outside the new
                    // range, and with new status 1 it joins new days already flagged clean.
                    // Example: previous 10th to 14th, new 12th to 16th: it leaves the 10th and
                    // 11th and joins each clean day from the 12th to the 16th.
                    if (dtPrevStart != dtStart || dtPrevEnd != dtEnd)
                    {
                        for (DateTime dt = dtPrevStart; dt <= dtPrevEnd; dt = dt.AddDays(1))
                            if (!(dtStart <= dt && dt <= dtEnd))
                                if (_Ix_dtDate[iItemId].ContainsKey(dt) && _Ix_dtDate[iItemId][dt].LinePoiters.Contains(LTmp))
                                    _Ix_dtDate[iItemId][dt].LinePoiters.Remove(LTmp);
                        if (iLineStatus == 1)
                            for (DateTime dt = dtStart; dt <= dtEnd; dt = dt.AddDays(1))
                                if (_Ix_dtDate[iItemId].ContainsKey(dt) && _Ix_dtDate[iItemId][dt].bClean == true && !_Ix_dtDate[iItemId][dt].LinePoiters.Contains(LTmp))
                                    _Ix_dtDate[iItemId][dt].LinePoiters.Add(LTmp);
                    }
                    // Status 0 removes the line from every day of its previous range, whether or
                    // not the dates changed.
                    if (iLineStatus == 0)
                    {
                        for (DateTime dt = dtPrevStart; dt <= dtPrevEnd; dt = dt.AddDays(1))
                            if (_Ix_dtDate[iItemId].ContainsKey(dt) && _Ix_dtDate[iItemId][dt].LinePoiters.Contains(LTmp))
                                _Ix_dtDate[iItemId][dt].LinePoiters.Remove(LTmp);
                    }
                }
                catch { }
                finally
                {
                    lock (_Locker[iItemId])
                    {
                        _Locker[iItemId].Exit_Write();
                    }
                }
            }
            // Only days already flagged clean need the placeholder, because days not flagged clean
            // are reloaded by the next date Get anyway.
            if (!bIsThere && bDateInRange)
                try
                {
                    lock (_Locker[iItemId])
                    {
                        _Locker[iItemId].Enter_Write();
                    }
                    CCash_xReservations LTmp = new CCash_xReservations();
                    LTmp.dtStart = dtStart;
                    LTmp.dtEnd = dtEnd;
                    LTmp.iLineId = iLineId;
                    LTmp.bClean = false;
                    // Add is guarded because another call may have cached the line between the
                    // read and write sections.
                    if (!_Data[iItemId].ContainsKey(iLineId)) _Data[iItemId].Add(iLineId, LTmp);
                    for (DateTime dt = dtStart; dt <= dtEnd; dt = dt.AddDays(1))
                        if (_Ix_dtDate[iItemId].ContainsKey(dt) && _Ix_dtDate[iItemId][dt].bClean == true)
                            _Ix_dtDate[iItemId][dt].LinePoiters.Add(LTmp);
                }
                catch { }
                finally
                {
                    lock (_Locker[iItemId])
                    {
                        _Locker[iItemId].Exit_Write();
                    }
                }
        }
        /// <summary>
        /// Reloads one line from the database and rebuilds its index entries through _Clean. A line
        /// with no row is still cached and flagged clean: an existing entry keeps its old fields,
        /// and a new one gets iStatus 0, today's dates and a place in today's date index.
        /// </summary>
        private void Clean(Int16 iItemId, Int32 iLineId)
        {
            DataSet dsData = _DBInterface.dsResLine(iItemId, iLineId);
            if (dsData.Tables[0].Rows.Count == 0) //Means it does not exist
            {
                _Clean(iItemId, iLineId, null);
                return;
            }

            DataRow drLine = dsData.Tables[0].Rows[0];
            _Clean(iItemId, iLineId, drLine);
        }
        /// <summary>
        /// Reloads an order. Each row with iLineStatus 1 goes through _Clean, then the order index
        /// is created if needed and flagged clean, so an order with no rows still ends up with an
        /// empty, clean index.
        /// </summary>
        private void Clean(Int16 iItemId, Int32 iOrderId, Int16 iLineType)
        {
            DataTable dtResLines = _DBInterface.dsResLines(iItemId, iOrderId, iLineType).Tables[0];
            foreach (DataRow drLine in dtResLines.Rows)//For Each Line we search the bigining and end
            {
                // Rows whose iLineStatus is not 1 are skipped, so their cached lines, if any, keep
                // their old fields and flags.
                if (Convert.ToInt32(drLine["iLineStatus"]) == 1)
                {
                    Int32 iLineId = Convert.ToInt32(drLine["iLineId"]);
                    _Clean(iItemId, iLineId, drLine);
                }
            }
            if (!_Ix_OrderId.ContainsKey(iItemId)) _Ix_OrderId.Add(iItemId, new Dictionary<Tuple<Int16, int>, CCash_Index<bxReservations>>());
            if (!_Ix_OrderId[iItemId].ContainsKey(OrderKey(iLineType, iOrderId)))
                _Ix_OrderId[iItemId].Add(OrderKey(iLineType, iOrderId), new CCash_Index<bxReservations>());
            _Ix_OrderId[iItemId][OrderKey(iLineType, iOrderId)].bClean = true;
        }
        /// <summary>
        /// Reloads every line overlapping the day range and flags each day in it clean. It takes no
        /// lock and has no catch of its own; the date Get calls it inside the write section.
        /// </summary>
        public override void Clean(Int16 iItemId, DateTime dtStart, DateTime dtEnd)
        {
            Boolean bAllClean = true;

            if (!_Data.ContainsKey(iItemId)) _Data.Add(iItemId, new Dictionary<int, bxReservations>());
            // The early return needs every day to exist, be flagged clean and hold only clean
            // lines; any gap forces a reload of the whole given range.
            if (!_Ix_dtDate.ContainsKey(iItemId)) bAllClean = false;
            for (DateTime dt = dtStart; bAllClean && dt <= dtEnd; dt = dt.AddDays(1))
            {
                if (!_Ix_dtDate[iItemId].ContainsKey(dt)) bAllClean = false;
                if (bAllClean) if (!_Ix_dtDate[iItemId][dt].bClean) bAllClean = false; else foreach (CCash_xReservations LTmp in _Ix_dtDate[iItemId][dt].LinePoiters) if (!LTmp.bClean) { bAllClean = false; break; }
            }
            if (bAllClean) return;

            // Each active row goes to _Clean with this range, so its line is indexed only on days
            // inside the range; its days outside the range wait for their own range reload.
            DataTable dtResLines = _DBInterface.dsResLines(iItemId, dtStart, dtEnd).Tables[0];
            foreach (DataRow drLine in dtResLines.Rows)//For Each Line we search the bigining and end
            {
                if (Convert.ToInt32(drLine["iLineStatus"]) == 1)
                {
                    Int32 iLineId = Convert.ToInt32(drLine["iLineId"]);
                    _Clean(iItemId, iLineId, drLine, dtStart, dtEnd);
                }
            }
            //Mark Days as Cleaned
            if (!_Ix_dtDate.ContainsKey(iItemId)) _Ix_dtDate.Add(iItemId, new Dictionary<DateTime, CCash_Index<bxReservations>>());
            // Days are flagged clean even when no line covers them, so an empty day is not fetched
            // again until MarkDirty adds a dirty line to it or Clear empties the item.
            for (DateTime dt = dtStart; dt <= dtEnd; dt = dt.AddDays(1))
            {
                if (!_Ix_dtDate[iItemId].ContainsKey(dt)) _Ix_dtDate[iItemId].Add(dt, new CCash_Index<bxReservations>());
                _Ix_dtDate[iItemId][dt].bClean = true;
            }
        }
        /// <summary>
        /// The 2001-01-01 value is the no-range marker that _Clean replaces with the line's own
        /// start and end days.
        /// </summary>
        private void _Clean(Int16 iItemId, Int32 iLineId, DataRow dr)
        {
            DateTime dtCleanRange_Start = Convert.ToDateTime("2001-01-01");
            DateTime dtCleanRange_End = Convert.ToDateTime("2001-01-01");
            _Clean(iItemId, iLineId, dr, dtCleanRange_Start, dtCleanRange_End);
        }
        /// <summary>
        /// Updates or creates the cached instance for one line from the row, then moves it in the
        /// date index, limited to the clean range, and in the order index. The same instance is
        /// kept, so references the indexes already hold stay valid.
        /// </summary>
        private void _Clean(Int16 iItemId, Int32 iLineId, DataRow dr, DateTime dtCleanRange_Start, DateTime dtCleanRange_End)
        {
            CCash_xReservations LTmp = null;
            DateTime dtPrevStart = Convert.ToDateTime("2001-01-01"), dtPrevEnd = Convert.ToDateTime("2001-01-01");
            Tuple<Int16, Int32> kPrev = null;
            if (!_Data.ContainsKey(iItemId)) _Data.Add(iItemId, new Dictionary<int, bxReservations>());

            // An existing line's previous day range and order key are captured before the row
            // overwrites them, so that stale index entries can be removed afterwards.
            if (_Data[iItemId].ContainsKey(iLineId))
            {
                LTmp = (CCash_xReservations)_Data[iItemId][iLineId];
                dtPrevStart = Convert.ToDateTime(LTmp.dtStart.ToShortDateString());
                dtPrevEnd = Convert.ToDateTime(LTmp.dtEnd.ToShortDateString());
                kPrev = OrderKey(LTmp.iLineType, LTmp.iOrderId);
            }
            else
            {
                // A new line leaves dtPrevStart at 2001-01-01, which Upd_Ix_dtDate reads as a
                // fresh line with nothing to remove.
                LTmp = new CCash_xReservations();
                LTmp.iItemId = iItemId;
                LTmp.iLineId = iLineId;
                LTmp.iStatus = 0;//We do not know
                LTmp.dtStart = LTmp.dtEnd = DateTime.Today;
                _Data[iItemId].Add(iLineId, LTmp);
            }
            Clean(ref LTmp, dr);//Update Cache Line

            // Truncating to the day keeps line dates with a time of day aligned with the midnight
            // day keys.
            DateTime dtStart = Convert.ToDateTime(LTmp.dtStart.ToShortDateString());
            DateTime dtEnd = Convert.ToDateTime(LTmp.dtEnd.ToShortDateString());

            if (dtCleanRange_Start == Convert.ToDateTime("2001-01-01"))
            {
                //No range given, so the line's own dates are used
                dtCleanRange_Start = dtStart;
                dtCleanRange_End = dtEnd;
            }

            if (!_Ix_dtDate.ContainsKey(iItemId)) _Ix_dtDate.Add(iItemId, new Dictionary<DateTime, CCash_Index<bxReservations>>());

            //Keep dtIndex in line with the line's dates within the cleaned range
            Upd_Ix_dtDate(LTmp, dtPrevStart, dtStart, dtPrevEnd, dtEnd, dtCleanRange_Start, dtCleanRange_End);



            #region LineIndexController
            if (!_Ix_OrderId.ContainsKey(iItemId)) _Ix_OrderId.Add(iItemId, new Dictionary<Tuple<Int16, int>, CCash_Index<bxReservations>>());
            // When the row moved the line to another order or line type, the line leaves the old
            // order list first; the Contains check below then keeps it in the new list only once.
            if (kPrev != null && !kPrev.Equals(OrderKey(LTmp.iLineType, LTmp.iOrderId)) && _Ix_OrderId[iItemId].ContainsKey(kPrev)) _Ix_OrderId[iItemId][kPrev].LinePoiters.Remove(LTmp);
            if (!_Ix_OrderId[iItemId].ContainsKey(OrderKey(LTmp.iLineType, LTmp.iOrderId)))
                _Ix_OrderId[iItemId].Add(OrderKey(LTmp.iLineType, LTmp.iOrderId), new CCash_Index<bxReservations>());
            if (!_Ix_OrderId[iItemId][OrderKey(LTmp.iLineType, LTmp.iOrderId)].LinePoiters.Contains(LTmp))
                _Ix_OrderId[iItemId][OrderKey(LTmp.iLineType, LTmp.iOrderId)].LinePoiters.Add(LTmp);
            #endregion

        }
        /// <summary>
        /// Copies the row's columns into the cached line and flags it clean; a null row only sets
        /// the flag. Null columns fall back to false, 0, an empty string or 2001-01-01.
        /// </summary>
        private void Clean(ref CCash_xReservations L, DataRow dr)
        {

            L.bClean = true;
            if (dr != null)
            {
                L.bBlock = dr.IsNull("bBlock") ? false : Convert.ToBoolean(dr["bBlock"]);
                L.bCoupon = dr.IsNull("bCoupon") ? false : Convert.ToBoolean(dr["bCoupon"]);
                L.bPaid = dr.IsNull("bPaid") ? false : Convert.ToBoolean(dr["bPaid"]);
                L.cDiscount = dr.IsNull("cDiscount") ? 0.0m : Convert.ToDecimal(dr["cDiscount"]);
                L.cMidaliaCommission = dr.IsNull("cMidaliaCommission") ? 0.0m : Convert.ToDecimal(dr["cMidaliaCommission"]);
                L.cPrice = dr.IsNull("cPrice") ? 0.0m : Convert.ToDecimal(dr["cPrice"]);
                L.cUnitPrice = dr.IsNull("cUnitPrice") ? 0.0m : Convert.ToDecimal(dr["cUnitPrice"]);
                L.dtCreated = dr.IsNull("dtCreated") ? Convert.ToDateTime("2001-01-01") : Convert.ToDateTime(dr["dtCreated"]);
                L.dtEnd = dr.IsNull("dtEnd") ? Convert.ToDateTime("2001-01-01") : Convert.ToDateTime(dr["dtEnd"]);
                L.dtStart = dr.IsNull("dtStart") ? Convert.ToDateTime("2001-01-01") : Convert.ToDateTime(dr["dtStart"]);
                L.iAdults = dr.IsNull("iAdults") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iAdults"]);
                L.iBoardBase = dr.IsNull("iBoardBase") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iBoardBase"]);
                L.iChilds = dr.IsNull("iChilds") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iChilds"]);
                L.iClientId = dr.IsNull("iClientId") ? 0 : Convert.ToInt32(dr["iClientId"]);
                L.iFlag = dr.IsNull("iFlag") ? 0 : Convert.ToInt32(dr["iFlag"]);
                L.iInfants = dr.IsNull("iInfants") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iInfants"]);
                // iLineId, iItemId, iOrderId and iLineType are read without an IsNull check, so
                // rows must carry them for Convert to succeed.
                L.iLineId = Convert.ToInt32(dr["iLineId"]);
                L.iLineStatus = dr.IsNull("iLineStatus") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iLineStatus"]);
                L.iPackageId = dr.IsNull("iPackageId") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iPackageId"]);
                L.iItemId = Convert.ToInt16(dr["iItemId"]);
                L.iOrderId = Convert.ToInt32(dr["iOrderId"]);
                L.iLineType = Convert.ToInt16(dr["iLineType"]);
                L.iResLineId = dr.IsNull("iResLineId") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iResLineId"]);
                L.iRoomId = dr.IsNull("iRoomId") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iRoomId"]);
                L.iRoomStatus = dr.IsNull("iRoomStatus") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iRoomStatus"]);
                L.iStatus = dr.IsNull("iStatus") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iStatus"]);
                L.iSubItemId = dr.IsNull("iSubItemId") ? 0 : Convert.ToInt32(dr["iSubItemId"]);
                L.iUpdateBy = dr.IsNull("iUpdateBy") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iUpdateBy"]);
                L.sCheckInTime = dr.IsNull("sCheckInTime") ? "" : dr["sCheckInTime"].ToString();
                L.sCheckOutTime = dr.IsNull("sCheckOutTime") ? "" : dr["sCheckOutTime"].ToString();
                L.sOperationRemark = dr.IsNull("sOperationRemark") ? "" : dr["sOperationRemark"].ToString();
                L.sRemark = dr.IsNull("sRemark") ? "" : dr["sRemark"].ToString();
            }
        }
        /// <summary>
        /// Removes the line from the previous days that fall outside its new range, then adds it to
        /// each day in both its new range and the clean range, creating day entries as needed.
        /// Example: previous 10th to 14th, new 12th to 16th, clean range 1st to 15th: the 10th and
        /// 11th drop it, the 12th to 15th hold it, and the 16th waits for a later reload.
        /// </summary>
        private void Upd_Ix_dtDate(CCash_xReservations L, DateTime dtPrevStart, DateTime dtStart, DateTime dtPrevEnd, DateTime dtEnd, DateTime dtCleanRange_Start, DateTime dtCleanRange_End)
        {
            // A previous start on or before 2001-01-01 marks a line with no earlier index entries,
            // which skips the removal pass.
            Boolean blnFreshLine = dtPrevStart <= Convert.ToDateTime("2001-01-01");



            for (DateTime dtCurrent = dtPrevStart; !blnFreshLine && dtCurrent <= dtPrevEnd; dtCurrent = dtCurrent.AddDays(1))
            {
                if (!(dtStart <= dtCurrent && dtCurrent <= dtEnd))//The day is not longer into range
                {
                    if (_Ix_dtDate[L.iItemId].ContainsKey(dtCurrent) && _Ix_dtDate[L.iItemId][dtCurrent].LinePoiters.Contains(L))
                        _Ix_dtDate[L.iItemId][dtCurrent].LinePoiters.Remove(L);
                }
            }
            //Add Back
            DateTime dtFrmBot = (dtStart < dtCleanRange_Start) ? dtCleanRange_Start : dtStart;
            // dtFrmBot and dtFrmTop clip the line's days to the clean range; when the two ranges
            // do not overlap, the loop adds nothing.
            DateTime dtFrmTop = (dtEnd > dtCleanRange_End) ? dtCleanRange_End : dtEnd;
            for (DateTime dtCurrent = dtFrmBot; dtCurrent <= dtFrmTop; dtCurrent = dtCurrent.AddDays(1))
                if (!_Ix_dtDate[L.iItemId].ContainsKey(dtCurrent) || !_Ix_dtDate[L.iItemId][dtCurrent].LinePoiters.Contains(L)) //the day does not hold the line yet
                {
                    // Entries created here keep whatever bClean a new CCash_Index starts with;
                    // only the range Clean sets it to true.
                    if (!_Ix_dtDate[L.iItemId].ContainsKey(dtCurrent)) _Ix_dtDate[L.iItemId].Add(dtCurrent, new CCash_Index<bxReservations>());
                    if (!_Ix_dtDate[L.iItemId][dtCurrent].LinePoiters.Contains(L))
                        _Ix_dtDate[L.iItemId][dtCurrent].LinePoiters.Add(L);
                }
        }
        #endregion
        /// <summary>
        /// Create a Tuple Key for _Ix_OrderId
        /// </summary>
        /// <param name="iLineType"></param>
        /// <param name="iOrderId"></param>
        /// <returns></returns>
        public Tuple<Int16, int> OrderKey(Int16 iLineType, Int32 iOrderId)
        {
            // Tuple compares by value, so keys built by separate calls find the same dictionary
            // entry.
            return new Tuple<short, int>(iLineType, iOrderId);
        }
        #region Copy
        /// <summary>
        /// Callers get a new xReservations built from the cached line, not the cached instance that
        /// the indexes hold.
        /// </summary>
        private bxReservations Copy(bxReservations ToCopy)
        {
            return new xReservations(ToCopy);
        }
        /// <summary>
        /// A new list is built, so adding to or removing from the returned list does not change
        /// LinePoiters.
        /// </summary>
        private List<bxReservations> Copy(List<bxReservations> lstToCopy)
        {
            List<bxReservations> lstCopy = new List<bxReservations>();
            foreach (var RLine in lstToCopy)
                lstCopy.Add(new xReservations(RLine));
            return lstCopy;
        }
        #endregion Copy
    }
}
