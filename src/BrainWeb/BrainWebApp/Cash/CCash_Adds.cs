/*
 * Keeps an in-memory cache of adds lines per item id, loaded from the database through
 * BCDBInterface and looked up by line id, by order key or by calendar day. Each lookup first
 * checks, on the read side of the item's locker, whether the index entry and every line it points
 * to are flagged clean. If not, it takes the write side and reloads through a Clean overload, then
 * reads again and returns new xAdds objects built from the cached lines. MarkDirty flags cached
 * lines as stale, or inserts stale placeholders into loaded indexes, so the next Get reloads them.
 * The maps share the same line objects, so a reload through one path updates what the other
 * indexes see.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EZCommon;
using EZCommon.Cash_Interface;

namespace GalvaRix.Cash
{
    /// <summary>
    /// Implements the BCCash_Adds contract with one locker per item id, so work on different items
    /// does not share a locker.
    /// </summary>
    public class CCash_Adds : BCCash_Adds
    {
        /// <summary>
        /// Source of the rows for the three Clean overloads; set once in the constructor.
        /// </summary>
        BCDBInterface _DBInterface;
        /// <summary>
        /// Master store holding one CCash_xAdds object per line, which both indexes point into;
        /// entries are added by _Clean and by MarkDirty placeholders and removed only when Clear
        /// empties the item.
        /// </summary>
        Dictionary<Int16, Dictionary<Int32, bxAdds>> _Data = new Dictionary<short, Dictionary<int, bxAdds>>(); //iItemId, iLineId
        /// <summary>
        /// Each CCash_Index holds a bClean flag, set after a full load of that order key, and
        /// LinePoiters, the shared line objects with that key; keys are built by OrderKey.
        /// </summary>
        Dictionary<Int16, Dictionary<Tuple<Int16, Int32>, CCash_Index<bxAdds>>> _Ix_OrderId = new Dictionary<Int16, Dictionary<Tuple<short, int>, CCash_Index<bxAdds>>>(); //iItemId, iLineType, iOrderId
        /// <summary>
        /// Keys carry no time of day because callers strip it first, so 14:30 on a day and midnight
        /// of that day reach the same entry.
        /// </summary>
        Dictionary<Int16, Dictionary<DateTime, CCash_Index<bxAdds>>> _Ix_dtDate = new Dictionary<Int16, Dictionary<DateTime, CCash_Index<bxAdds>>>(); //iItemId, dtDate
        /// <summary>
        /// Lockers are created on first use under a lock on this dictionary and never removed, so
        /// Clear keeps them. The Monitor lock on each locker object is held only around the Enter
        /// or Exit call, not for the whole read or write.
        /// </summary>
        Dictionary<Int16, CCash_Locker> _Locker = new Dictionary<short, CCash_Locker>();

        public CCash_Adds(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }
        public override void Clear(short iItemId)
        {
            try
            {
                // The dictionary lock stops two threads from adding a locker for the same item at
                // once.
                lock (_Locker) { if (!_Locker.ContainsKey(iItemId)) { _Locker.Add(iItemId, new CCash_Locker()); } }
                lock (_Locker[iItemId]) { _Locker[iItemId].Enter_Write(); }

                // Only the item's inner collections are emptied; with the index entries gone, the
                // next Get for any key finds no clean entry and reloads from the database.
                if(_Data.ContainsKey(iItemId))
                {
                    _Data[iItemId].Clear();
                }

                if (_Ix_OrderId.ContainsKey(iItemId))
                {
                    _Ix_OrderId[iItemId].Clear();
                }

                if (_Ix_dtDate.ContainsKey(iItemId))
                {
                    _Ix_dtDate[iItemId].Clear();
                }
            }
            catch { }
            finally { lock (_Locker[iItemId]) { _Locker[iItemId].Exit_Write(); } }
        }
        /// <summary>
        /// Returns copies of the lines for one line type and order id pair. Returns null if
        /// anything throws, for example when the reload fails and the key is still absent.
        /// </summary>
        public override List<bxAdds> Get(Int16 iItemId, Int32 iOrderId, Int16 iLineType)
        {
            // IsDirty is set true only when the cached entry and all its lines are clean; while it
            // stays false the data is reloaded below.
            Boolean IsDirty = false;
            try
            {
                lock (_Locker) { if (!_Locker.ContainsKey(iItemId)) { _Locker.Add(iItemId, new CCash_Locker()); } }
                lock (_Locker[iItemId]) { _Locker[iItemId].Enter_Read(); }

                // A missing item, a missing key, an entry not yet loaded or any line with bClean
                // false all leave IsDirty false.
                if (_Ix_OrderId.ContainsKey(iItemId) && _Ix_OrderId[iItemId].ContainsKey(OrderKey(iLineType, iOrderId)) && _Ix_OrderId[iItemId][OrderKey(iLineType, iOrderId)].bClean && _Ix_OrderId[iItemId][OrderKey(iLineType, iOrderId)].LinePoiters.TrueForAll(L => ((CCash_xAdds)L).bClean))
                {
                    IsDirty = true;
                }
            }
            catch { }
            finally { lock (_Locker[iItemId]) { _Locker[iItemId].Exit_Read(); } }

            // The read side is released before the write side is taken, so another thread may
            // reload the same key in between; _Clean checks before adding, so a second run leaves
            // one listing of each line.
            if (!IsDirty)
            {
                try
                {
                    lock (_Locker[iItemId]) { _Locker[iItemId].Enter_Write(); }
                    Clean(iItemId, iOrderId, iLineType);
                }
                catch { }
                finally { lock (_Locker[iItemId]) { _Locker[iItemId].Exit_Write(); } }
            }

            try
            {
                // Reads again on the read side; if the reload threw before the key was added, the
                // lookup throws KeyNotFoundException, which is swallowed and null is returned.
                lock (_Locker) { if (!_Locker.ContainsKey(iItemId)) { _Locker.Add(iItemId, new CCash_Locker()); } }
                lock (_Locker[iItemId]) { _Locker[iItemId].Enter_Read(); }

                return Copy(_Ix_OrderId[iItemId][OrderKey(iLineType, iOrderId)].LinePoiters);
            }
            catch { }
            finally { lock (_Locker[iItemId]) { _Locker[iItemId].Exit_Read(); } }

            return null;
        }
        /// <summary>
        /// Returns a copy of one line by id, reloading it from the database unless it is cached
        /// with bClean true.
        /// </summary>
        public override bxAdds Get(Int16 iItemId, Int32 iLineId)
        {
            Boolean IsDirty = false;
            try
            {
                lock (_Locker) { if (!_Locker.ContainsKey(iItemId)) { _Locker.Add(iItemId, new CCash_Locker()); } }
                lock (_Locker[iItemId]) { _Locker[iItemId].Enter_Read(); }

                // The as cast relies on every _Data entry being a CCash_xAdds; the only places
                // that add entries, _Clean and MarkDirty, both add that type.
                if (_Data.ContainsKey(iItemId) && _Data[iItemId].ContainsKey(iLineId) && (_Data[iItemId][iLineId] as CCash_xAdds).bClean)
                {
                    IsDirty = true;
                }
            }
            catch { }
            finally { lock (_Locker[iItemId]) { _Locker[iItemId].Exit_Read(); } }

            if (!IsDirty)
            {
                try
                {
                    lock (_Locker[iItemId]) { _Locker[iItemId].Enter_Write(); }
                    // When the database has no row, the line is still cached and marked clean, so
                    // later calls return it without a query; a new placeholder has iOrderId 0,
                    // iLineStatus 0 and today's date.
                    Clean(iItemId, iLineId);
                }
                catch { }
                finally { lock (_Locker[iItemId]) { _Locker[iItemId].Exit_Write(); } }
            }

            try
            {
                lock (_Locker) { if (!_Locker.ContainsKey(iItemId)) { _Locker.Add(iItemId, new CCash_Locker()); } }
                lock (_Locker[iItemId]) { _Locker[iItemId].Enter_Read(); }

                return Copy(_Data[iItemId][iLineId]);
            }
            catch { }
            finally { lock (_Locker[iItemId]) { _Locker[iItemId].Exit_Read(); } }

            return null;
        }
        public override List<bxAdds> Get(Int16 iItemId, DateTime dtValue)
        {
            Boolean IsDirty = false;
            // The round trip through the short date string uses the current culture both ways and
            // drops the time, so 14:30 becomes midnight of the same day.
            dtValue = Convert.ToDateTime(dtValue.ToShortDateString());
            try
            {
                lock (_Locker) { if (!_Locker.ContainsKey(iItemId)) { _Locker.Add(iItemId, new CCash_Locker()); } }
                lock (_Locker[iItemId]) { _Locker[iItemId].Enter_Read(); }

                // Cache use needs the day entry loaded clean and every line in it clean; one dirty
                // line sends the call through Clean, which then reloads only the dirty lines.
                if (_Ix_dtDate.ContainsKey(iItemId) && _Ix_dtDate[iItemId].ContainsKey(dtValue))
                {
                    if (!_Ix_dtDate[iItemId][dtValue].bClean) { IsDirty = false; }
                    else
                    {
                        IsDirty = true;
                        foreach (CCash_xAdds L in _Ix_dtDate[iItemId][dtValue].LinePoiters) { if (!L.bClean) { IsDirty = false; } }
                    }
                }
            }
            catch { }
            finally { lock (_Locker[iItemId]) { _Locker[iItemId].Exit_Read(); } }

            if (!IsDirty)
            {
                try
                {
                    lock (_Locker[iItemId]) { _Locker[iItemId].Enter_Write(); }
                    Clean(iItemId, dtValue);
                }
                catch { }
                finally { lock (_Locker[iItemId]) { _Locker[iItemId].Exit_Write(); } }
            }

            try
            {
                lock (_Locker) { if (!_Locker.ContainsKey(iItemId)) { _Locker.Add(iItemId, new CCash_Locker()); } }
                lock (_Locker[iItemId]) { _Locker[iItemId].Enter_Read(); }

                return Copy(_Ix_dtDate[iItemId][dtValue].LinePoiters);
            }
            catch { }
            finally { lock (_Locker[iItemId]) { _Locker[iItemId].Exit_Read(); } }

            return null;
        }
        /// <summary>
        /// Flags a line as needing reload so the next Get through any index fetches it again.
        /// iOrderId, iLineType and dtValue describe the line when it is not cached yet.
        /// </summary>
        public override void MarkDirty(Int16 iItemId, Int32 iLineId, Int32 iOrderId, Int16 iLineType, DateTime dtValue)
        {
            Boolean bLine = false;
            Boolean bDtValue = false;
            Boolean bOrderId = false;
            dtValue = Convert.ToDateTime(dtValue.ToShortDateString());
            DateTime dtPrev = dtValue;

            try
            {
                lock (_Locker) { if (!_Locker.ContainsKey(iItemId)) { _Locker.Add(iItemId, new CCash_Locker()); } }
                lock (_Locker[iItemId]) { _Locker[iItemId].Enter_Read(); }

                // Nothing is cached for the item, so nothing is flagged; the return still runs the
                // finally and leaves the read side.
                if (!_Data.ContainsKey(iItemId)) { return; }

                if (_Data[iItemId].ContainsKey(iLineId))
                {
                    CCash_xAdds L = _Data[iItemId][iLineId] as CCash_xAdds;
                    bLine = true;
                    // The cached day is kept in dtPrev so a move to another day can be detected
                    // below.
                    dtPrev = Convert.ToDateTime(L.dtValue.ToShortDateString());
                    
                }

                // For an uncached line, bDtValue records whether the day entry has been loaded
                // clean; a day not yet loaded is fetched whole anyway.
                if (!bLine && _Ix_dtDate[iItemId].ContainsKey(dtValue))
                {
                    bDtValue = _Ix_dtDate[iItemId][dtValue].bClean;
                }

                // bOrderId becomes true whenever the order key exists, clean or not.
                if (!bLine && _Ix_OrderId.ContainsKey(iItemId) && _Ix_OrderId[iItemId].ContainsKey(OrderKey(iLineType, iOrderId)))
                {
                    bOrderId = _Ix_OrderId[iItemId].ContainsKey(OrderKey(iLineType, iOrderId));
                }
            }
            catch { }
            finally { lock (_Locker[iItemId]) { _Locker[iItemId].Exit_Read(); } }
             
            // The flag is set on the shared object, so Get by line, order or day each see it and
            // reload.
            if (bLine)
            {
                try
                {
                    lock (_Locker[iItemId]) { _Locker[iItemId].Enter_Write(); }
                    CCash_xAdds L = _Data[iItemId][iLineId] as CCash_xAdds;
                    L.bClean = false;
                    L.iLineStatus = 0;
                }
                catch { }
                finally { lock (_Locker[iItemId]) { _Locker[iItemId].Exit_Write(); } }
            }

            // A changed day moves the object between day lists now, so Get for the new day finds
            // it before any reload. Example: cached on day A, marked for day B: removed from A's
            // list, added to B's, creating B's entry if needed.
            if (bLine && dtPrev.ToShortDateString() != dtValue.ToShortDateString())
            {
                try
                {
                    lock (_Locker[iItemId]) { _Locker[iItemId].Enter_Write(); }
                    CCash_xAdds L = _Data[iItemId][iLineId] as CCash_xAdds;
                    Upd_Ix_dtDate(L, dtPrev, dtValue);
                }
                catch { }
                finally { lock (_Locker[iItemId]) { _Locker[iItemId].Exit_Write(); } }
            }

            // An uncached line is known only through the arguments; a dirty placeholder built from
            // them is inserted so that a clean index which should include it triggers a reload.
            if (!bLine && (bDtValue || bOrderId))
            {
                CCash_xAdds L = new CCash_xAdds();
                L.iItemId = iItemId;
                L.iLineId = iLineId;
                L.dtValue = dtValue;
                L.iOrderId = iOrderId;
                L.iLineType = iLineType;
                L.bClean = false;

                if (_Ix_dtDate.ContainsKey(iItemId))
                {
                    try
                    {
                        lock (_Locker[iItemId]) { _Locker[iItemId].Enter_Write(); }
                        // Rechecked on the write side because the day entry may have changed after
                        // the read side was released; the line enters _Data at most once even if
                        // the order list also gets it.
                        if (_Ix_dtDate[iItemId].ContainsKey(dtValue) && _Ix_dtDate[iItemId][dtValue].bClean )
                        {
                            if (!_Data[iItemId].ContainsKey(iLineId)) { _Data[iItemId].Add(iLineId, L); }
                            _Ix_dtDate[iItemId][dtValue].LinePoiters.Add(L);
                        }
                    }
                    catch { }
                    finally { lock (_Locker[iItemId]) { _Locker[iItemId].Exit_Write(); } }
                }

                // The order entry receives the same placeholder object, so reloading it through
                // either index updates both.
                if (!bLine && bOrderId)
                {
                    try
                    {
                        lock (_Locker[iItemId]) { _Locker[iItemId].Enter_Write(); }
                        if (!_Data[iItemId].ContainsKey(iLineId)) { _Data[iItemId].Add(iLineId, L); }
                        _Ix_OrderId[iItemId][OrderKey(iLineType, iOrderId)].LinePoiters.Add(L);
                    }
                    catch { }
                    finally { lock (_Locker[iItemId]) { _Locker[iItemId].Exit_Write(); } }
                }
            }
        }

        /// <summary>
        /// Loads one line by id. With no row, _Clean gets null and keeps the line, new or existing,
        /// with unchanged field values but marked clean.
        /// </summary>
        private void Clean(Int16 iItemId, Int32 iLineId)
        {
            var ds = _DBInterface.dsAdds(iItemId, iLineId);
            if (ds.Tables[0].Rows.Count == 0)
            {
                _Clean(iItemId, iLineId, null);
                return;
            }
            DataRow dr = ds.Tables[0].Rows[0];
            _Clean(iItemId, iLineId, dr);
            
        }
        /// <summary>
        /// When the day entry is already clean, only its dirty lines are reloaded one by one and
        /// the day flag is left as is; otherwise every row for the day is loaded and the entry
        /// marked clean.
        /// </summary>
        private void Clean(Int16 iItemId, DateTime dtDate)
        {
            if (!_Data.ContainsKey(iItemId)) { _Data.Add(iItemId, new Dictionary<Int32, bxAdds>()); }
            // ToArray takes a snapshot because Clean(iItemId, iLineId) can move a line to another
            // day and change this list during the loop.
            if (_Ix_dtDate.ContainsKey(iItemId) && _Ix_dtDate[iItemId].ContainsKey(dtDate) && _Ix_dtDate[iItemId][dtDate].bClean) { foreach (CCash_xAdds L in _Ix_dtDate[iItemId][dtDate].LinePoiters.ToArray()) { if (!L.bClean) { Clean(iItemId, L.iLineId); } } return; }

            var ds = _DBInterface.dsAdds(iItemId, dtDate);
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                _Clean(iItemId, Convert.ToInt32(dr["iLineId"]), dr);
            }
            // The entry is created here too, so a day with no rows still ends clean and later Gets
            // return an empty list without a query.
            if (!_Ix_dtDate.ContainsKey(iItemId)) { _Ix_dtDate.Add(iItemId, new Dictionary<DateTime, CCash_Index<bxAdds>>()); }
            if (!_Ix_dtDate[iItemId].ContainsKey(dtDate)) { _Ix_dtDate[iItemId].Add(dtDate, new CCash_Index<bxAdds>()); }
            _Ix_dtDate[iItemId][dtDate].bClean = true;
        }
        /// <summary>
        /// The entry is created before loading, so an empty result still leaves a clean, empty
        /// entry.
        /// </summary>
        private void Clean(Int16 iItemId, Int32 iOrderId, Int16 iLineType)
        {
            var ds = _DBInterface.dsAdds(iItemId, iOrderId, iLineType);
            if (!_Ix_OrderId.ContainsKey(iItemId)) { _Ix_OrderId.Add(iItemId, new Dictionary<Tuple<short, int>, CCash_Index<bxAdds>>()); }
            if (!_Ix_OrderId[iItemId].ContainsKey(OrderKey(iLineType, iOrderId))) { _Ix_OrderId[iItemId].Add(OrderKey(iLineType, iOrderId), new CCash_Index<bxAdds>()); }

            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                _Clean(iItemId, Convert.ToInt32(dr["iLineId"]), dr);
            }
            _Ix_OrderId[iItemId][OrderKey(iLineType, iOrderId)].bClean = true;
        }

        /// <summary>
        /// Merges one database row into the cache and keeps both indexes in step. A cached line is
        /// updated in place, so references in index lists stay valid; its old day and order key are
        /// saved before the row overwrites them.
        /// </summary>
        private void _Clean(Int16 iItemId, Int32 iLineId, DataRow dr)
        {
            CCash_xAdds L = null;
            DateTime dtValue;
            // dtPrev and kPrev are read only when bPrevExist is true.
            DateTime dtPrev = Convert.ToDateTime("2001-01-01");
            Boolean bPrevExist = false;
            Tuple<Int16, Int32> kPrev = null;

            if (!_Data.ContainsKey(iItemId)) { _Data.Add(iItemId, new Dictionary<Int32, bxAdds>()); }
            
            if (_Data[iItemId].ContainsKey(iLineId))
            {
                L = _Data[iItemId][iLineId] as CCash_xAdds;
                dtPrev = Convert.ToDateTime(L.dtValue.ToShortDateString());
                bPrevExist = true;
                kPrev = OrderKey(L.iLineType, L.iOrderId);
            }
            else
            {
                // With a null row these defaults are what remains, indexing the line under today's
                // date and order id 0.
                L = new CCash_xAdds();
                L.iItemId = iItemId;
                L.iLineId = iLineId;
                L.iOrderId = 0;
                L.iLineStatus = 0;
                L.dtValue = DateTime.Today;
                _Data[iItemId].Add(iLineId, L);
            }

            // Fills fields from the row and sets bClean; a conversion failure leaves bClean false.
            Clean(ref L, dr);
            dtValue = Convert.ToDateTime(L.dtValue.ToShortDateString());           

            // Index entries for the line's day and order key are created on demand; this method
            // never sets their bClean flag.
            if (!_Ix_dtDate.ContainsKey(iItemId)) { _Ix_dtDate.Add(iItemId, new Dictionary<DateTime, CCash_Index<bxAdds>>()); }
            if (!_Ix_dtDate[iItemId].ContainsKey(dtValue)) { _Ix_dtDate[iItemId].Add(dtValue, new CCash_Index<bxAdds>()); }

            if (!_Ix_OrderId.ContainsKey(iItemId)) { _Ix_OrderId.Add(iItemId, new Dictionary<Tuple<short, int>, CCash_Index<bxAdds>>()); }

            if (!_Ix_OrderId[iItemId].ContainsKey(OrderKey(L.iLineType, L.iOrderId))) { _Ix_OrderId[iItemId].Add(OrderKey(L.iLineType, L.iOrderId), new CCash_Index<bxAdds>()); }


            // If the old day has no entry, the line is simply added to the new day.
            if (bPrevExist && dtPrev != dtValue && _Ix_dtDate[iItemId].ContainsKey(dtPrev))
            {
                Upd_Ix_dtDate(L, dtPrev, dtValue);
            }
            else if (!_Ix_dtDate[iItemId][dtValue].LinePoiters.Contains(L))
            {
                _Ix_dtDate[iItemId][dtValue].LinePoiters.Add(L);
            }

            // A new line cannot be in any order list yet, so it is added without a check.
            if (!bPrevExist)
            {
                _Ix_OrderId[iItemId][OrderKey(L.iLineType, L.iOrderId)].LinePoiters.Add(L);
            }
            else
            {
                // Example: order key (1, 100) changing to (1, 200) drops the line from the first
                // list by iLineId and appends it once to the second.
                if (!kPrev.Equals(OrderKey(L.iLineType, L.iOrderId)) && _Ix_OrderId[iItemId].ContainsKey(kPrev)) { _Ix_OrderId[iItemId][kPrev].LinePoiters.RemoveAll(P => (P as CCash_xAdds).iLineId == L.iLineId); }
                if (!_Ix_OrderId[iItemId][OrderKey(L.iLineType, L.iOrderId)].LinePoiters.Contains(L)) { _Ix_OrderId[iItemId][OrderKey(L.iLineType, L.iOrderId)].LinePoiters.Add(L); }
            }
        }
        /// <summary>
        /// bClean is set before reading, so a null row just marks the line clean. Convert throws on
        /// DBNull or out-of-range values, such as an iQty above 32767 for Convert.ToInt16; the
        /// catch then sets bClean false, and columns assigned before the failing one keep their new
        /// values.
        /// </summary>
        private void Clean(ref CCash_xAdds L, DataRow dr)
        {
            L.bClean = true;

            try
            {
                if (dr != null)
                {
                    L.bCoupon = Convert.ToBoolean(dr["bCoupon"]);
                    L.bCouponRecieved = Convert.ToBoolean(dr["bCouponRecieved"]);
                    L.bPaid = Convert.ToBoolean(dr["bPaid"]);
                    L.cAdds = Convert.ToDecimal(dr["cAdds"]);
                    L.cDiscount = Convert.ToDecimal(dr["cDiscount"]);
                    L.cMidaliaCommission = Convert.ToDecimal(dr["cMidaliaCommission"]);
                    L.cUnitPrice = Convert.ToDecimal(dr["cUnitPrice"]);
                    L.cUnitPrice_Adult = Convert.ToDecimal(dr["cUnitPrice_Adult"]);
                    L.cUnitPrice_Child = Convert.ToDecimal(dr["cUnitPrice_Child"]);
                    L.dtCreated = Convert.ToDateTime(dr["dtCreated"]);
                    L.dtUpdate = Convert.ToDateTime(dr["dtUpdate"]);
                    L.dtValue = Convert.ToDateTime(dr["dtValue"]);
                    L.iCouponId = Convert.ToInt16(dr["iCouponId"]);
                    L.iCouponInvoiceId = Convert.ToInt16(dr["iCouponInvoiceId"]);
                    L.iCouponItemId = Convert.ToInt16(dr["iCouponItemId"]);
                    L.iCouponRecievedBy = Convert.ToInt16(dr["iCouponRecievedBy"]);
                    L.iCreatedBy = Convert.ToInt16(dr["iCreatedBy"]);
                    L.iCurrency = Convert.ToInt16(dr["iCurrency"]);
                    L.iDebitType = Convert.ToInt16(dr["iDebitType"]);
                    L.iExtraId = Convert.ToInt16(dr["iExtraId"]);
                    L.iItemId = Convert.ToInt16(dr["iItemId"]);
                    L.iLineId = Convert.ToInt32(dr["iLineId"]);
                    L.iLineStatus = Convert.ToInt16(dr["iLineStatus"]);
                    L.iLineType = Convert.ToInt16(dr["iLineType"]);
                    L.iOrderId = Convert.ToInt32(dr["iOrderId"]);
                    L.iPackageId = Convert.ToInt16(dr["iPackageId"]);
                    L.iPackageParentLineId = Convert.ToInt32(dr["iPackageParentLineId"]);
                    L.iPrevLineId = Convert.ToInt32(dr["iPrevLineId"]);
                    L.iPriceCategory = Convert.ToInt16(dr["iPriceCategory"]);
                    L.iQty = Convert.ToInt16(dr["iQty"]);
                    L.iQty_Adult = Convert.ToInt16(dr["iQty_Adult"]);
                    L.iQty_Child = Convert.ToInt16(dr["iQty_Child"]);
                    L.iReservationLineId = Convert.ToInt32(dr["iReservationLineId"]);
                    L.iResLineId = Convert.ToInt16(dr["iResLineId"]);
                    L.iRoomId = Convert.ToInt16(dr["iRoomId"]);
                    L.iSubItemId = Convert.ToInt32(dr["iSubItemId"]);
                    L.iUpdateBy = Convert.ToInt16(dr["iUpdateBy"]);
                    L.sAdds = dr["sAdds"].ToString();
                    L.sCouponNo = dr["sCouponNo"].ToString();
                    L.sRemark = dr["sRemark"].ToString();
                }
            }
            catch (Exception) { L.bClean = false; }
        }

        /// <summary>
        /// The caller receives a new xAdds object built from the cached one, never the cached
        /// instance.
        /// </summary>
        private bxAdds Copy(bxAdds ToCopy) { return new xAdds(ToCopy); }
        private List<bxAdds> Copy(List<bxAdds> lstToCopy)
        {
            List<bxAdds> Res = new List<bxAdds>();
            // Builds one new xAdds per cached line, keeping the list order.
            foreach (bxAdds L in lstToCopy) { Res.Add(new xAdds(L)); }
            return Res;
        }

        /// <summary>
        /// Moves a line from one day list to another within the line's own item. The old day entry
        /// must exist or the indexer throws; callers either check ContainsKey first or catch the
        /// exception.
        /// </summary>
        private void Upd_Ix_dtDate(CCash_xAdds L, DateTime dtPrev, DateTime dtDate)
        {
            //Needs to find it first, since the array could move a line after deletion
            Int32 iIndex = -1;
            // The iIndex == -1 condition stops the loop at the first match, so only one entry with
            // that iLineId is removed.
            for (int i = 0; i < _Ix_dtDate[L.iItemId][dtPrev].LinePoiters.Count && iIndex == -1; i++)
            {
                if ((_Ix_dtDate[L.iItemId][dtPrev].LinePoiters[i] as CCash_xAdds).iLineId == L.iLineId) { iIndex = i; }
            }
            if (iIndex != -1) _Ix_dtDate[L.iItemId][dtPrev].LinePoiters.RemoveAt(iIndex);

            if (!_Ix_dtDate[L.iItemId].ContainsKey(dtDate)) { _Ix_dtDate[L.iItemId].Add(dtDate, new CCash_Index<bxAdds>()); }
            // The Contains check keeps the line from being listed twice on the new day.
            if (!_Ix_dtDate[L.iItemId][dtDate].LinePoiters.Contains(L)) _Ix_dtDate[L.iItemId][dtDate].LinePoiters.Add(L);
        }
        /// <summary>
        /// Tuple compares by value, so OrderKey(1, 100) built twice gives equal keys that find the
        /// same dictionary entry.
        /// </summary>
        public Tuple<Int16, Int32> OrderKey(Int16 iLineType, int iOrderId)
        {
            return new Tuple<short, int>(iLineType, iOrderId);
        }
    }
}
