/*
 * Keeps an in-memory cache of order header lines for each item, loaded through a database
 * interface. Each line is stored under its line type and order id, and is also listed under its
 * start day in a per-item date index. Every lookup runs three steps: under the item's read lock it
 * checks whether the requested order or days are marked clean; if they are not, it takes the write
 * lock and reloads them from the database; then, under the read lock again, it returns new xOrders
 * objects built from the cached ones. MarkDirty clears a cached line's clean flag, or plants a
 * dirty placeholder in an already loaded day, so the next lookup reloads it. Exceptions inside
 * each step are swallowed, and a lookup whose final step fails returns null.
 */
using System;
using System.Data;
using System.Collections.Generic;
using EZCommon.Cash_Interface;
using EZCommon;

namespace GalvaRix.Cash
{
    #region "Clases for shared Cash"
    /// <summary>
    /// Adds a clean flag to the shared reservation type, matching the bClean flag that the order
    /// cache below checks on its entries before deciding to reload.
    /// </summary>
    public class CCash_xReservations : bxReservations
    {
        public bool bClean;
    }

    #endregion
    /// <summary>
    /// Order cache. Every public member takes the item id first, and each item keeps its own data,
    /// date index and locker apart from the others.
    /// </summary>
    public class CCash_Orders : BCCash_Orders
    {
        /// <summary>
        /// Source of order rows; it is queried only from the Clean overloads, which callers run
        /// under the item's write lock.
        /// </summary>
        private BCDBInterface _DBInterface;

        /// <summary>
        /// For each item id, the cached order lines keyed by OrderKey(line type, order id). Every
        /// reader casts entries to CCash_xOrders, so anything stored here must be of that type.
        /// </summary>
        private Dictionary<short, Dictionary<Tuple<short, int>, bxOrders>> _Data = new Dictionary<short, Dictionary<Tuple<short, int>, bxOrders>>();

        //Index By DateTime
        private Dictionary<short, Dictionary<DateTime, CCash_Index<bxOrders>>> _Ix_dtDate = new Dictionary<short, Dictionary<DateTime, CCash_Index<bxOrders>>>();

        //Lockers
        private Dictionary<short, CCash_Locker> _Locker = new Dictionary<short, CCash_Locker>();

        public CCash_Orders(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }

        /// <summary>
        /// Empties one item's orders and date index under its write lock but keeps its dictionaries
        /// and locker, so later lookups find nothing clean and reload from the database.
        /// </summary>
        public override void Clear(short iItemId)
        {
            try
            {
                #region Error Routing

                // Lockers are created on first use for any item id; locking the dictionary stops
                // two threads from adding the same key.
                lock (_Locker)
                {
                    if (!_Locker.ContainsKey(iItemId))
                        _Locker.Add(iItemId, new CCash_Locker());
                }

                // The monitor is released right after Enter_Write returns, while the write phase
                // itself stays held until Exit_Write in the finally block.
                lock(_Locker[iItemId])
                {
                    _Locker[iItemId].Enter_Write();
                }

                if(_Data.ContainsKey(iItemId))
                    _Data[iItemId].Clear();

                if(_Ix_dtDate.ContainsKey(iItemId))
                    _Ix_dtDate[iItemId].Clear();

                #endregion
            }
            catch
            {

            }
            finally
            {
                // Runs even when clearing throws, so the write phase taken above is released.
                lock(_Locker[iItemId])
                {
                    _Locker[iItemId].Exit_Write();
                }
            }
        }
        /// <summary>
        /// Returns a fresh copy of one order line, reloading it from the database first when it is
        /// missing or marked dirty; returns null if the final read step fails.
        /// </summary>
        public override bxOrders Get(short iItemId, int iOrderId, short iLineType)
        {
            bool bClean = false;
            try
            {
                #region Error Routing

                lock (_Locker)
                {
                    if (!_Locker.ContainsKey(iItemId))
                        _Locker.Add(iItemId, new CCash_Locker());
                }

                lock( _Locker[iItemId])
                {
                    _Locker[iItemId].Enter_Read();
                }

                // An order counts as clean only when it is already cached and its flag is set; a
                // missing item or order leaves bClean false and forces the reload below.
                if (_Data.ContainsKey(iItemId) && _Data[iItemId].ContainsKey(OrderKey(iLineType, iOrderId)))
                    bClean = ((CCash_xOrders)_Data[iItemId][OrderKey(iLineType, iOrderId)]).bClean;

                #endregion
            }
            catch
            {
            }
            finally
            {

                lock(_Locker[iItemId])
                {
                    _Locker[iItemId].Exit_Read();
                }
            }

            // The read phase has already been released here, so the reload takes the write phase
            // as a separate step.
            if (!bClean)
            {
                #region Reload
                try
                {

                    lock(_Locker[iItemId])
                    {
                        _Locker[iItemId].Enter_Write();
                    }

                    // With no database row, Clean still caches a clean entry: a new one dated
                    // today with only its key fields, or the existing one left unchanged. The
                    // lookup below then succeeds, and repeated lookups do not query again until
                    // MarkDirty is called.
                    Clean(iItemId, iOrderId, iLineType);

                }
                catch
                {
                }
                finally
                {
                    lock(_Locker[iItemId])
                    {
                        _Locker[iItemId].Exit_Write();
                    }
                }
                #endregion
            }

            #region Return
            try
            {
                #region Error Routing

                lock (_Locker)
                {
                    if (!_Locker.ContainsKey(iItemId))
                        _Locker.Add(iItemId, new CCash_Locker());
                }
                lock(_Locker[iItemId])
                {
                    _Locker[iItemId].Enter_Read();
                }

                // Throws when the reload failed and left no entry; the empty catch turns that into
                // the null return at the end.
                return Copy(_Data[iItemId][OrderKey(iLineType, iOrderId)]);

                #endregion
            }
            catch
            {
            }
            finally
            {
                lock (_Locker[iItemId])
                {
                    _Locker[iItemId].Exit_Read();
                }
            }

            #endregion

            return null;
        }


        /// <summary>
        /// Returns copies of the cached lines indexed under each day from dtStart to dtEnd, one day
        /// at a time. Before that, it reloads a narrowed part of the range when the read step does
        /// not find the range clean.
        /// </summary>
        public override List<bxOrders> Get(short iItemId, DateTime dtStart, DateTime dtEnd)
        {
            bool bClean = false;
            // dtA and dtB start as the whole range, and the scans below narrow them to the span
            // that gets reloaded.
            DateTime dtA = dtStart;
            DateTime dtB = dtEnd;

            try
            {
                #region Error Routing

                lock (_Locker)
                {
                    if (!_Locker.ContainsKey(iItemId))
                        _Locker.Add(iItemId, new CCash_Locker());
                }
                lock(_Locker[iItemId])
                {
                    _Locker[iItemId].Enter_Read();
                }

                if (_Ix_dtDate.ContainsKey(iItemId))
                {
                    bClean = true;
                    // Forward scan: a day is clean when it has an index entry with its flag set
                    // and every line under it is clean. dtA ends on the last day of the leading
                    // clean run, or stays dtStart if the first day is not clean.
                    for (DateTime dt = dtStart; bClean && dt <= dtEnd; dt = dt.AddDays(1))
                    {
                        if (!_Ix_dtDate[iItemId].ContainsKey(dt) || !_Ix_dtDate[iItemId][dt].bClean)
                            bClean = false;

                        if (bClean)
                            foreach (CCash_xOrders L in _Ix_dtDate[iItemId][dt].LinePoiters)
                            {
                                if (bClean)
                                    bClean = L.bClean;
                            }
                        if (bClean)
                            dtA = dt;
                    }
                    bClean = true;
                    // Backward scan from dtEnd, stopping above dtA; dtB ends on the earliest day
                    // of the trailing clean run. Example: for days 1 to 10 with days 1-3 and 8-10
                    // clean and days 4 and 7 dirty, dtA becomes 3 and dtB becomes 8, so days 3 to
                    // 8 are reloaded. bClean after this loop decides whether any reload happens.
                    for (DateTime dt = dtEnd; bClean && dt > dtA; dt = dt.AddDays(-1))
                    {
                        if (!_Ix_dtDate[iItemId].ContainsKey(dt) || !_Ix_dtDate[iItemId][dt].bClean)
                            bClean = false;

                        if (bClean)
                        {
                            if (bClean)
                                foreach (CCash_xOrders L in _Ix_dtDate[iItemId][dt].LinePoiters)
                                {
                                    if (bClean)
                                        bClean = L.bClean;

                                }

                            if (bClean)
                                dtB = dt;
                        }
                    }
                }

                #endregion
            }
            catch
            {
            }
            finally
            {
                lock(_Locker[iItemId])
                {
                    _Locker[iItemId].Exit_Read();
                }
            }

            // If the item had no date index, bClean is still false and dtA and dtB still span the
            // whole request, so the whole range is reloaded.
            if (!bClean)
            {
                #region Reload
                try
                {

                    lock(_Locker[iItemId])
                    {
                        _Locker[iItemId].Enter_Write();
                    }

                    // Clean marks every day from dtA to dtB clean in the index, including days
                    // that returned no rows, so empty days are not fetched again.
                    Clean(iItemId, dtA, dtB);

                }
                catch
                {
                }
                finally
                {
                    lock(_Locker[iItemId])
                    {
                        _Locker[iItemId].Exit_Write();
                    }
                }
                #endregion
            }

            #region Return
            try
            {
                #region Error Routing

                lock (_Locker)
                {
                    if (!_Locker.ContainsKey(iItemId))
                        _Locker.Add(iItemId, new CCash_Locker());
                }

                lock( _Locker[iItemId])
                {
                    _Locker[iItemId].Enter_Read();
                }

                List<bxOrders> lstResult = new List<bxOrders>();
                // Days are looked up by exact DateTime key and dtStart is used as given, so a key
                // matches only if it has dtStart's time of day; the single-day overload strips the
                // time first. Days with no index entry are skipped, and an item with no index
                // throws, which yields null.
                for (DateTime dt = dtStart; dt <= dtEnd; dt = dt.AddDays(1))
                {
                    if (_Ix_dtDate[iItemId].ContainsKey(dt))
                        lstResult.AddRange(Copy(_Ix_dtDate[iItemId][dt].LinePoiters));
                }
                return lstResult;

                #endregion
            }
            catch
            {
            }
            finally
            {
                lock (_Locker[iItemId])
                {
                    _Locker[iItemId].Exit_Read();
                }
            }

            #endregion

            return null;
        }

        /// <summary>
        /// Same three-step pattern as the range overload, for one day, returning copies of the
        /// lines indexed under it.
        /// </summary>
        public override List<bxOrders> Get(short iItemId, DateTime dtValue)
        {
            bool bClean = false;

            // Strips the time of day by formatting and reparsing the short date string in the
            // current culture, so the value matches the midnight day keys that _Clean writes.
            dtValue = Convert.ToDateTime(dtValue.ToShortDateString());
            try
            {
                #region Error Routing

                lock (_Locker)
                {
                    if (!_Locker.ContainsKey(iItemId))
                        _Locker.Add(iItemId, new CCash_Locker());
                }

                lock (_Locker[iItemId])
                {
                    _Locker[iItemId].Enter_Read();
                }

                // The day is clean only if its index entry exists, its own flag is set and every
                // line under it is clean; any other case leaves bClean false.
                if (_Ix_dtDate.ContainsKey(iItemId) && _Ix_dtDate[iItemId].ContainsKey(dtValue))
                {
                    if (!_Ix_dtDate[iItemId][dtValue].bClean) bClean = false;
                    else
                    {
                        bClean = true;
                        foreach (CCash_xOrders L in _Ix_dtDate[iItemId][dtValue].LinePoiters)
                        {
                            if (!L.bClean) bClean = false;

                        }
                    }
                }

                #endregion
            }
            catch
            {

            }
            finally
            {
                lock(_Locker[iItemId])
                {
                    _Locker[iItemId].Exit_Read();
                }
            }

            if (!bClean)
            {
                #region Reload
                try
                {

                    lock (_Locker[iItemId])
                    {
                        _Locker[iItemId].Enter_Write();
                    }

                    // Single-day reload: queries only that date and marks the day clean in the
                    // index.
                    Clean(iItemId, dtValue);

                }
                catch
                {
                }
                finally
                {
                    lock(_Locker[iItemId])
                    {
                        _Locker[iItemId].Exit_Write();
                    }
                }
                #endregion
            }

            #region Return
            try
            {
                #region Error Routing

                lock (_Locker)
                {
                    if (!_Locker.ContainsKey(iItemId))
                        _Locker.Add(iItemId, new CCash_Locker());
                }

                lock( _Locker[iItemId])
                {
                    _Locker[iItemId].Enter_Read();
                }

                // A successful reload adds the day's index entry, possibly with an empty list, so
                // a day with no orders returns an empty list rather than null.
                return Copy(_Ix_dtDate[iItemId][dtValue].LinePoiters);

                #endregion
            }
            catch
            {
            }
            finally
            {
                lock (_Locker[iItemId])
                {
                    _Locker[iItemId].Exit_Read();
                }
            }

            #endregion

            return null;
        }
  




        /// <summary>
        /// Flags one order line for reload after it changed. If its cached start day differs from
        /// dtValue, the line is moved to dtValue's day. If it is not cached but dtValue's day is
        /// already loaded, a dirty placeholder is added so the next date lookup for that day
        /// reloads. An item with no cached orders is left untouched.
        /// </summary>
        public override void MarkDirty(short iItemId, int iOrderId,short iLineType ,DateTime dtValue)
        {
            bool bFind = false;
            DateTime dtPrev;
            bool bHasOldData = false;

            // Both dates start as dtValue's calendar day; dtPrev is replaced by the cached line's
            // start day when the order is found.
            dtValue = dtPrev = Convert.ToDateTime(dtValue.ToShortDateString());

            try
            {
                #region Error Routing

                lock (_Locker)
                {
                    if (!_Locker.ContainsKey(iItemId))
                        _Locker.Add(iItemId, new CCash_Locker());
                }

                lock( _Locker[iItemId])
                {
                    _Locker[iItemId].Enter_Read();
                }


                // Returning here still runs the finally block, so the read phase is released.
                if (!_Data.ContainsKey(iItemId))
                    return;

                if (_Data[iItemId].ContainsKey(OrderKey(iLineType,iOrderId)))
                {
                    CCash_xOrders P = (CCash_xOrders)_Data[iItemId][OrderKey(iLineType, iOrderId)];
                    bFind = true;
                    dtPrev = Convert.ToDateTime(P.dtStart.ToShortDateString());
                }

                // For an order that is not cached, only a day already marked clean needs a
                // placeholder, because an unloaded day is fetched in full anyway. If the item has
                // no date index, this lookup throws and the empty catch leaves bHasOldData false.
                if (!bFind && _Ix_dtDate[iItemId].ContainsKey(dtValue))
                {
                    bHasOldData = _Ix_dtDate[iItemId][dtValue].bClean;
                }

                #endregion
            }
            catch
            {
            }
            finally
            {
                lock (_Locker[iItemId])
                {
                    _Locker[iItemId].Exit_Read();
                }
            }

            #region Found
            if (bFind)
            {
                try
                {

                    lock (_Locker[iItemId])
                    {
                        _Locker[iItemId].Enter_Write();
                    }

                    CCash_xOrders L = (CCash_xOrders)_Data[iItemId][OrderKey(iLineType,iOrderId)];
                    // Clearing bClean makes both Get overloads treat this line, and any day
                    // listing it, as dirty; iStatus stays 0 until a reload supplies the stored
                    // value.
                    L.bClean = false;
                    L.iStatus = 0;

                }
                catch
                {

                }
                finally
                {
                    lock(_Locker[iItemId])
                    {
                        _Locker[iItemId].Exit_Write();
                    }
                }
            }
            #endregion

            // The dates are compared by calendar day. A changed day moves the line's index entry
            // so that a lookup of the new day sees the dirty line.
            if (bFind && dtPrev.ToShortDateString() != dtValue.ToShortDateString())
            {

                try
                {

                    lock (_Locker[iItemId])
                    {
                        _Locker[iItemId].Enter_Write();
                    }

                    CCash_xOrders L = (CCash_xOrders)_Data[iItemId][OrderKey(iLineType,iOrderId)];
                    Upd_Ix_dtDate(L, dtPrev, dtValue);


                }
                catch
                {

                }
                finally
                {
                    lock(_Locker[iItemId])
                    {
                        _Locker[iItemId].Exit_Write();
                    }
                }
            }
            #region Mark Old Data As Dirty
            if (!bFind && bHasOldData)
            {

                try
                {

                    lock (_Locker[iItemId]) 
                    {
                        _Locker[iItemId].Enter_Write();
                    }
                    // The placeholder carries only its key fields and start day; when a later
                    // reload returns its row, _Clean finds it by key and fills it in place.
                    CCash_xOrders L = new CCash_xOrders();
                    L.dtStart = dtValue;

                    L.iOrderId = iOrderId;
                    L.iLineType = iLineType;
                    L.bClean = false;
                    _Data[iItemId].Add(OrderKey(iLineType, iOrderId), L);

                    if (_Ix_dtDate[iItemId][dtValue].bClean)
                        _Ix_dtDate[iItemId][dtValue].LinePoiters.Add(L);

                }
                catch
                {

                }
                finally
                {
                    lock(_Locker[iItemId])
                    {
                        _Locker[iItemId].Exit_Write();
                    }
                }
            }
            #endregion
        }

        #region Carriers
        /// <summary>
        /// Reloads one order by key; when the query returns no row it passes null, and _Clean then
        /// only marks the entry clean.
        /// </summary>
        private void Clean(short iItemId, int iOrderId, short iLineType)
        {
            DataSet Ds = _DBInterface.dsResHeader(iItemId, iOrderId,iLineType);
            if (Ds.Tables[0].Rows.Count == 0)
            {
                _Clean(iItemId, iOrderId,iLineType, null);
                return;
            }
            DataRow dr = Ds.Tables[0].Rows[0];
            _Clean(iItemId, iOrderId,iLineType, dr);
        }
        /// <summary>
        /// One day is a range whose start and end are equal, which selects the one-date query in
        /// the range overload.
        /// </summary>
        private void Clean(short iItemId, DateTime dtDate)
        {
            Clean(iItemId, dtDate, dtDate);
        }
        /// <summary>
        /// Merges every returned row into the cache, then marks each day from dtStart to dtEnd
        /// clean, creating empty index entries for days without rows. Lines already cached under
        /// these days whose rows do not come back keep their current flags.
        /// </summary>
        private void Clean(short iItemId, DateTime dtStart, DateTime dtEnd)
        {
            if (!_Data.ContainsKey(iItemId))
                _Data.Add(iItemId, new Dictionary<Tuple<short, int>, bxOrders>());

            if (!_Ix_dtDate.ContainsKey(iItemId))
                _Ix_dtDate.Add(iItemId, new Dictionary<DateTime, CCash_Index<bxOrders>>());

            // Equal dates use the one-date dsResHeader overload, otherwise the range overload;
            // only Tables[0] is read.
            DataTable dt = dtStart == dtEnd ? _DBInterface.dsResHeader(iItemId, dtStart).Tables[0] : _DBInterface.dsResHeader(iItemId, dtStart, dtEnd).Tables[0];
            foreach (DataRow dr in dt.Rows)
            {
                // Key columns are converted without null checks; a null throws and stops the
                // reload before any day is marked clean.
                short iLineType = Convert.ToInt16(dr["iLineType"]);
                int iOrderId = Convert.ToInt32(dr["iOrderId"]);

                _Clean(iItemId, iOrderId,iLineType,dr);
            }

            // Days are marked clean only after all rows are merged, so a failure while merging
            // leaves them dirty for the next lookup.
            for (DateTime dt2 = dtStart; dt2 <= dtEnd; dt2 = dt2.AddDays(1))
            {
                if (!_Ix_dtDate[iItemId].ContainsKey(dt2))
                    _Ix_dtDate[iItemId].Add(dt2, new CCash_Index<bxOrders>());


                _Ix_dtDate[iItemId][dt2].bClean = true;
            }

        }
        /// <summary>
        /// Merges one row into the cache: it reuses the cached entry for the key or creates one,
        /// refreshes it from dr, and keeps the date index in step with its start day. dtDate holds
        /// the start day before the refresh and dtPrev the day after it.
        /// </summary>
        private void _Clean(short iItemId, int iOrderId,short iLineType ,DataRow dr)
        {
            CCash_xOrders L = null;
            DateTime dtPrev;

            // dtDate is read only when bFind is true, and in that case it is first replaced by the
            // cached start day.
            DateTime dtDate = Convert.ToDateTime("2001-01-01");

            bool bFind = false;

            if (!_Data.ContainsKey(iItemId))
                _Data.Add(iItemId, new Dictionary<Tuple<short, int>, bxOrders>());

            if (_Data[iItemId].ContainsKey(OrderKey(iLineType,iOrderId)))
            {
                L = (CCash_xOrders)_Data[iItemId][OrderKey(iLineType,iOrderId)];
                dtDate = Convert.ToDateTime(L.dtStart.ToShortDateString());
                bFind = true;
            }
            else
            {
                L = new CCash_xOrders();
                L.iItemId = iItemId;
                L.iOrderId = iOrderId;
                L.iLineType = iLineType;

                L.iStatus = 0;
                // A new entry starts on today's date, and that is where it gets indexed when dr is
                // null and Clean leaves dtStart unchanged.
                L.dtStart = DateTime.Today;

                _Data[iItemId].Add(OrderKey(iLineType,iOrderId), L);
            }

            Clean(ref L, dr);

            dtPrev = Convert.ToDateTime(L.dtStart.ToShortDateString());

            #region Validate Index.
            if (!_Ix_dtDate.ContainsKey(iItemId))
                _Ix_dtDate.Add(iItemId, new Dictionary<DateTime, CCash_Index<bxOrders>>());

            if (!_Ix_dtDate[iItemId].ContainsKey(dtPrev))
                _Ix_dtDate[iItemId].Add(dtPrev, new CCash_Index<bxOrders>());

            #endregion

            // A cached line whose start day changed is moved between day lists and a new line is
            // appended to its day's list; a cached line on the same day is already listed, so it
            // is left alone.
            if (bFind && dtDate != dtPrev)
            {
                Upd_Ix_dtDate(L, dtDate, dtPrev);
            }
            else
            {
                if (!bFind)
                {
                    _Ix_dtDate[iItemId][dtPrev].LinePoiters.Add(L);
                }

            }
        }
        /// <summary>
        /// Sets the clean flag first, then, when a row is given, copies each column with a default
        /// for nulls: false for flags, 0 for amounts and ids, 1 for cExchangeRate, empty strings,
        /// and a fixed placeholder date for the three dates. A null row changes only the flag.
        /// </summary>
        private void Clean(ref CCash_xOrders L, DataRow dr)
        {
            L.bClean = true;
            if (dr != null)
            {
                L.bMonthly = (!dr.IsNull("bMonthly") && Convert.ToBoolean(dr["bMonthly"]));
                L.bPriceWithNoVat = (!dr.IsNull("bPriceWithNoVat") && Convert.ToBoolean(dr["bPriceWithNoVat"]));
                L.bPaid = (!dr.IsNull("bPaid") && Convert.ToBoolean(dr["bPaid"]));
                L.cAdds = dr.IsNull("cAdds") ? 0 : Convert.ToDecimal(dr["cAdds"]);
                L.cAgent = dr.IsNull("cAgent") ? 0 : Convert.ToDecimal(dr["cAgent"]);
                L.cAgentFixed = dr.IsNull("cAgentFixed") ? 0 : Convert.ToDecimal(dr["cAgentFixed"]);
                L.cCommission = dr.IsNull("cCommission") ? 0 : Convert.ToDecimal(dr["cCommission"]);
                L.cCPI = dr.IsNull("cCPI") ? 0 : Convert.ToDecimal(dr["cCPI"]);
                L.cDiscount = dr.IsNull("cDiscount") ? 0 : Convert.ToDecimal(dr["cDiscount"]);
                L.cExchangeRate = dr.IsNull("cExchangeRate") ? 1 : Convert.ToDecimal(dr["cExchangeRate"]);
                L.cPrice = dr.IsNull("cPrice") ? 0 : Convert.ToDecimal(dr["cPrice"]);
                L.cPropertyOwnerFixed = dr.IsNull("cPropertyOwnerFixed") ? 0 : Convert.ToInt32(dr["cPropertyOwnerFixed"]);


                L.cTax_0 = dr.IsNull("cTax_0") ? 0 : Convert.ToDecimal(dr["cTax_0"]);
                L.cTax_1 = dr.IsNull("cTax_1") ? 0 : Convert.ToDecimal(dr["cTax_1"]);
                L.cTax_2 = dr.IsNull("cTax_2") ? 0 : Convert.ToDecimal(dr["cTax_2"]);

                L.cVat = dr.IsNull("cVat") ? 0 : Convert.ToDecimal(dr["cVat"]);


                L.dtCreated = dr.IsNull("dtCreated") ? Convert.ToDateTime("2001-01-01") : Convert.ToDateTime(dr["dtCreated"]);
                L.dtUpdate = dr.IsNull("dtUpdate") ? Convert.ToDateTime("2001-01-01") : Convert.ToDateTime(dr["dtUpdate"]);
                // dtStart decides which day list the entry is indexed under, so a null start date
                // puts it on the fixed placeholder day.
                L.dtStart = dr.IsNull("dtStart") ? Convert.ToDateTime("2001-01-01") : Convert.ToDateTime(dr["dtStart"]);


                L.iActiveDays = dr.IsNull("iActiveDays") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iActiveDays"]);
                L.iAdvertiserId = dr.IsNull("iAdvertiserId") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iAdvertiserId"]);


                L.iAgentContact = dr.IsNull("iAgentContact") ? 0 : Convert.ToInt32(dr["iAgentContact"]);
                L.iAgentId = dr.IsNull("iAgentId") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iAgentId"]);
                L.iBoardBase = dr.IsNull("iBoardBase") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iBoardBase"]);
                L.iClerkId = dr.IsNull("iClerkId") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iClerkId"]);
                L.iClientId = dr.IsNull("iClientId") ? Convert.ToInt16(0) : Convert.ToInt32(dr["iClientId"]);
                L.iCompanyId = dr.IsNull("iCompanyId") ? 0 : Convert.ToInt32(dr["iCompanyId"]);
                L.iContactId = dr.IsNull("iContactId") ? 0 : Convert.ToInt32(dr["iContactId"]);
                L.iCurrency = dr.IsNull("iCurrency") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iCurrency"]);



                L.iFlag = dr.IsNull("iFlag") ? Convert.ToInt16(0) : Convert.ToInt32(dr["iFlag"]);

                // The three key columns have no null fallback, so a null in any of them throws
                // here.
                L.iItemId = Convert.ToInt16(dr["iItemId"]);
                L.iOrderId = Convert.ToInt32(dr["iOrderId"]);
                L.iLineType = Convert.ToInt16(dr["iLineType"]);
                
                L.iMarketingLineId = dr.IsNull("iMarketingLineId") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iMarketingLineId"]);
                L.iNights = dr.IsNull("iNights") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iNights"]);
                L.iOTH_HU = dr.IsNull("iOTH_HU") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iOTH_HU"]);
                L.iPayClientId = dr.IsNull("iPayClientId") ? 0 : Convert.ToInt32(dr["iPayClientId"]);
                L.iPriceLevel = dr.IsNull("iPriceLevel") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iPriceLevel"]);
                L.iResMode = dr.IsNull("iResMode") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iResMode"]);
                L.iRooms = dr.IsNull("iRooms") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iRooms"]);
                L.iRoomStatus = dr.IsNull("iRoomStatus") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iRoomStatus"]);
                L.iSalesSegment = dr.IsNull("iSalesSegment") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iSalesSegment"]);

                L.iSelfCustFld_0 = dr.IsNull("iSelfCustFld_0") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iSelfCustFld_0"]);
                L.iSelfCustFld_1 = dr.IsNull("iSelfCustFld_1") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iSelfCustFld_1"]);
                L.iSelfCustFld_2 = dr.IsNull("iSelfCustFld_2") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iSelfCustFld_2"]);


                L.iStatus = dr.IsNull("iStatus") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iStatus"]);
                L.iTariffType = dr.IsNull("iTariffType") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iTariffType"]);
                L.iUpdateBy = dr.IsNull("iUpdateBy") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iUpdateBy"]);



                L.sAdds = dr.IsNull("sAdds") ? "" : dr["sAdds"].ToString();
                L.sAgentOrderId = dr.IsNull("sAgentOrderId") ? "" : dr["sAgentOrderId"].ToString();
                L.sCCard = dr.IsNull("sCCard") ? "" : dr["sCCard"].ToString();
                L.sCheckInTime = dr.IsNull("sCheckInTime") ? "" : dr["sCheckInTime"].ToString();
                L.sChnlInfoExt = dr.IsNull("sChnlInfoExt") ? "" : dr["sChnlInfoExt"].ToString();
                L.sChnlRemark = dr.IsNull("sChnlRemark") ? "" : dr["sChnlRemark"].ToString();
                L.sPrivateRemark = dr.IsNull("sPrivateRemark") ? "" : dr["sPrivateRemark"].ToString();
                L.sRemark = dr.IsNull("sRemark") ? "" : dr["sRemark"].ToString();
                L.sRemark2 = dr.IsNull("sRemark2") ? "" : dr["sRemark2"].ToString();
            }
        }
        /// <summary>
        /// Moves a line from dtPrev's day list to dtDate's. It removes the first entry there with
        /// the same order id and line type, creates the target day if needed, and appends L unless
        /// the list already contains it. The item comes from L.iItemId, and the source day must
        /// already be in the index or the lookup throws.
        /// </summary>
        private void Upd_Ix_dtDate(CCash_xOrders L, DateTime dtPrev, DateTime dtDate)
        {
            int iOldIdx = -1;
            for (int i = 0; i < _Ix_dtDate[L.iItemId][dtPrev].LinePoiters.Count && iOldIdx == -1; i++)
            {
                CCash_xOrders Tst = (CCash_xOrders)_Ix_dtDate[L.iItemId][dtPrev].LinePoiters[i];
                // Matching by ids rather than by reference also removes a different object that
                // has the same key.
                if (Tst.iOrderId == L.iOrderId & Tst.iLineType == L.iLineType)
                    iOldIdx = i;
            }
            if (iOldIdx != -1) _Ix_dtDate[L.iItemId][dtPrev].LinePoiters.RemoveAt(iOldIdx);

            if (!_Ix_dtDate[L.iItemId].ContainsKey(dtDate))
                _Ix_dtDate[L.iItemId].Add(dtDate, new CCash_Index<bxOrders>());

            if (!_Ix_dtDate[L.iItemId][dtDate].LinePoiters.Contains(L)) _Ix_dtDate[L.iItemId][dtDate].LinePoiters.Add(L);
        }
        #endregion
        #region Private
        /// <summary>
        /// Tuple compares by value, so two keys built from the same line type and order id find the
        /// same dictionary entry; line type comes first.
        /// </summary>
        public Tuple<short, int> OrderKey(short iLineType, int iOrderId)
        {
            return new Tuple<short, int>(iLineType, iOrderId);
        }
        #endregion
        #region "Clones"
        /// <summary>
        /// Returns a new xOrders constructed from the cached entry, so callers receive a different
        /// object from the one held in the cache.
        /// </summary>
        private bxOrders Copy(bxOrders ToCopy)
        {
            return new xOrders(ToCopy);
        }
        /// <summary>
        /// Builds a new list with one new xOrders per cached line, in list order; an empty input
        /// gives an empty result.
        /// </summary>
        private List<bxOrders> Copy(List<bxOrders> lstToCopy)
        {
            List<bxOrders> lstResult = new List<bxOrders>();
            
            foreach (bxOrders L in lstToCopy)
            {
                lstResult.Add(new xOrders(L));
            }
            return lstResult;
        }
        #endregion
    }
}
