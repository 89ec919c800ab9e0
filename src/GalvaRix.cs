/*
 * Keeps an in-memory, per-item cache of database tables behind one CCash object, which builds one
 * cache per table, registers each in lstCashTables and clears them all for an item on request. The
 * activities cache keeps its entries by item, adds line and index, with a second index by calendar
 * day. Each entry, line node and day carries a clean flag. Get methods check the flag, reload
 * stale data through BCDBInterface, then hand back copies, while MarkDirty turns flags off so the
 * next Get goes back to the database. Every access to an item's data is bracketed by that item's
 * CCash_Locker.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EZCommon;
using EZCommon.Cash_Interface;

namespace GalvaRix.Cash
{
    /// <summary>
    /// Root cache that owns each table cache and shares one database interface with all of them.
    /// </summary>
    public class CCash : BCCash
    {
        /// <summary>
        /// Passed to every table cache built in the constructor; each one queries through it when
        /// it reloads.
        /// </summary>
        private BCDBInterface _DBInterface = null;

        public CCash(BCDBInterface a_DBInterface) : base()
        {
            _DBInterface = a_DBInterface;

            // Each of the twenty table caches is assigned to its property and also appended to
            // lstCashTables, so code that walks the list reaches the same objects as code that
            // uses the properties.
            lstCashTables = new List<BCCash_Table>();
            Activities = new CCash_Activities(_DBInterface); lstCashTables.Add(Activities);
            ActivitiesTypes = new CCash_ActivitiesTypes(_DBInterface); lstCashTables.Add(ActivitiesTypes);
            ActvTreatTypes = new CCash_ActvTreatTypes(_DBInterface); lstCashTables.Add(ActvTreatTypes);
            Adds = new CCash_Adds(_DBInterface); lstCashTables.Add(Adds);
            // AddsMnged gets this parent so it can reach sibling caches; the properties assigned
            // below it are still null while its constructor runs, so that constructor cannot use
            // them.
            AddsMnged = new CCash_AddsMnged(this, _DBInterface); lstCashTables.Add(AddsMnged);
            Clients = new CCash_Clients(_DBInterface); lstCashTables.Add(Clients);
            Dictionary = new CCash_Dictionary(_DBInterface); lstCashTables.Add(Dictionary);
            Items = new CCash_Items(_DBInterface); lstCashTables.Add(Items);
            ItemBranches = new CCash_ItemBranches(_DBInterface); lstCashTables.Add(ItemBranches);
            ItemExtrasPriceList = new CCash_ItemExtrasPriceList(_DBInterface); lstCashTables.Add(ItemExtrasPriceList);
            Orders = new CCash_Orders(_DBInterface); lstCashTables.Add(Orders);
            Params = new CCash_Params(_DBInterface); lstCashTables.Add(Params);
            ResLines = new CCash_ResLines(_DBInterface); lstCashTables.Add(ResLines);
            ServiceWorkers = new CCash_ServiceWorkers(_DBInterface); lstCashTables.Add(ServiceWorkers);
            SubItems = new CCash_SubItems(_DBInterface); lstCashTables.Add(SubItems);
            tblJoins = new CCash_tblJoins(_DBInterface); lstCashTables.Add(tblJoins);
            tblSIRoomsNames = new CCash_tblSIRoomsNames(_DBInterface); lstCashTables.Add(tblSIRoomsNames);
            Users = new CCash_Users(_DBInterface); lstCashTables.Add(Users);
            WorkersScheduler = new CCash_WorkersScheduler(_DBInterface); lstCashTables.Add(WorkersScheduler);
            ResLinesLines = new CCash_ResLinesLines(_DBInterface); lstCashTables.Add(ResLinesLines);
        }


        /// <summary>
        /// Drops one item's cached data in every table; Dictionary.Clear takes no item id, so
        /// clearing any item empties the dictionary cache for all items.
        /// </summary>
        public override void Clear(short iItemId)
        {
            Orders.Clear(iItemId);
            ResLines.Clear(iItemId);
            Clients.Clear(iItemId);
            Activities.Clear(iItemId);
            Adds.Clear(iItemId);
            ServiceWorkers.Clear(iItemId);
            ActivitiesTypes.Clear(iItemId);
            ActvTreatTypes.Clear(iItemId);
            Users.Clear(iItemId);
            ItemExtrasPriceList.Clear(iItemId);
            SubItems.Clear(iItemId);
            tblSIRoomsNames.Clear(iItemId);
            WorkersScheduler.Clear(iItemId);
            tblJoins.Clear(iItemId);
            AddsMnged.Clear(iItemId);
            Items.Clear(iItemId);
            ItemBranches.Clear(iItemId);
            Dictionary.Clear();
            Params.Clear(iItemId);
            ResLinesLines.Clear(iItemId);
        }
    }
    /// <summary>
    /// Activity row as held in the cache; bClean false means the fields may be stale and the next
    /// Get reloads the row from the database.
    /// </summary>
    public class CCash_xActivities : bxActivities
    {
        public bool bClean;
        public CCash_xActivities() : base() { }
    }

    public class CCash_Activities : BCCash_Activities
    {
        protected BCDBInterface _DBInterface = null;
        /// <summary>
        /// Primary store: item id, then iAddsLineId, then a node whose lst maps iIndex to the
        /// entry; the node's own bClean says whether the whole adds line has been loaded.
        /// </summary>
        Dictionary<short, Dictionary<int, CCash_Node<short, bxActivities>>> _Data = new Dictionary<short, Dictionary<int, CCash_Node<short, bxActivities>>>();
        /// <summary>
        /// Day index: item id, then a date without time, then the entries filed on that day; the
        /// index's bClean says the full day has been fetched once.
        /// </summary>
        Dictionary<short, Dictionary<DateTime, CCash_Index<bxActivities>>> _Ix_dtDate = new Dictionary<short, Dictionary<DateTime, CCash_Index<bxActivities>>>();
        /// <summary>
        /// One CCash_Locker per item, created on first use; the outer dictionary is locked while
        /// adding so two threads cannot both add the same key.
        /// </summary>
        Dictionary<short, CCash_Locker> _Locker = new Dictionary<short, CCash_Locker>();

        public CCash_Activities(BCDBInterface a_DBInterface) : base() { _DBInterface = a_DBInterface; }

        /// <summary>
        /// Empties both maps for the item under its write lock but keeps the inner dictionaries and
        /// the locker, so later reloads refill the same containers; exceptions are swallowed and
        /// the finally block still releases the lock.
        /// </summary>
        public override void Clear(short iItemId)
        {
            try
            {
                lock (_Locker) { if (!_Locker.ContainsKey(iItemId)) { _Locker.Add(iItemId, new CCash_Locker()); } }
                lock (_Locker[iItemId]) { _Locker[iItemId].Enter_Write(); }
                if (_Data.ContainsKey(iItemId))
                {
                    _Data[iItemId].Clear();
                }
                if (_Ix_dtDate.ContainsKey(iItemId))
                {
                    _Ix_dtDate[iItemId].Clear();
                }
            }
            catch
            {
            }
            finally
            {
                lock (_Locker[iItemId]) { _Locker[iItemId].Exit_Write(); }
            }
        }

        /// <summary>
        /// Returns a copy of one activity, reloading it first unless the cached entry exists and is
        /// clean. The read section ends before the write section starts, so another thread may
        /// reload in between, and Clean queries again without rechecking, which only repeats the
        /// work. When the database has no row, Clean stores a placeholder, so the caller gets a
        /// copy of that placeholder; null comes back only when an exception is swallowed.
        /// </summary>
        public override bxActivities Get(short iItemId, int iAddsLineId, short iIndex)
        {
            Boolean bRead = false;
            try
            {
                lock (_Locker) { if (!_Locker.ContainsKey(iItemId)) { _Locker.Add(iItemId, new CCash_Locker()); } }
                lock (_Locker[iItemId]) { _Locker[iItemId].Enter_Read(); }
                if (_Data.ContainsKey(iItemId))
                    if (_Data[iItemId].ContainsKey(iAddsLineId))
                        if (_Data[iItemId][iAddsLineId].lst.ContainsKey(iIndex))
                            if (((CCash_xActivities)_Data[iItemId][iAddsLineId].lst[iIndex]).bClean)
                                bRead = true;
            }
            catch
            {
            }
            finally { lock (_Locker[iItemId]) { _Locker[iItemId].Exit_Read(); } }
            if (!bRead)
            {
                try { lock (_Locker[iItemId]) { _Locker[iItemId].Enter_Write(); }; Clean(iItemId, iAddsLineId, iIndex); }
                catch { }
                finally { lock (_Locker[iItemId]) { _Locker[iItemId].Exit_Write(); } }
            }
            try
            {
                lock (_Locker[iItemId]) { _Locker[iItemId].Enter_Read(); }
                return Copy(_Data[iItemId][iAddsLineId].lst[iIndex]);
            }
            catch { }
            finally { lock (_Locker[iItemId]) { _Locker[iItemId].Exit_Read(); } }
            return null;
        }

        /// <summary>
        /// Same check, reload and copy pattern at adds-line level, judged by the line node's flag;
        /// returns copies of every index on the line, and a line with no rows gives an empty list
        /// because Clean creates an empty node for it.
        /// </summary>
        public override List<bxActivities> Get(short iItemId, int iAddsLineId)
        {
            bool bRead = false;
            try
            {
                lock (_Locker) { if (!_Locker.ContainsKey(iItemId)) { _Locker.Add(iItemId, new CCash_Locker()); } }
                lock (_Locker[iItemId]) { _Locker[iItemId].Enter_Read(); }
                if (_Data.ContainsKey(iItemId) && _Data[iItemId].ContainsKey(iAddsLineId) && _Data[iItemId][iAddsLineId].bClean) { bRead = true; }
            }
            catch { }
            finally { lock (_Locker[iItemId]) { _Locker[iItemId].Exit_Read(); } }

            if (!bRead)
            {
                try { lock (_Locker[iItemId]) { _Locker[iItemId].Enter_Write(); } Clean(iItemId, iAddsLineId); }
                catch { }
                finally { lock (_Locker[iItemId]) { _Locker[iItemId].Exit_Write(); } }
            }
            try
            {
                lock (_Locker[iItemId]) { _Locker[iItemId].Enter_Read(); }
                return Copy(_Data[iItemId][iAddsLineId].lst.Values.ToList());
            }
            catch { }
            finally { lock (_Locker[iItemId]) { _Locker[iItemId].Exit_Read(); } }
            return null;
        }


        public override List<bxActivities> Get(short iItemId, DateTime dtDate)
        {
            Boolean bRead = false;
            // Round-trips through the short date string to drop the time part, so the key matches
            // those built in _Clean from dtStart.
            dtDate = Convert.ToDateTime(dtDate.ToShortDateString());
            try
            {
                lock (_Locker) { if (!_Locker.ContainsKey(iItemId)) { _Locker.Add(iItemId, new CCash_Locker()); } }
                lock (_Locker[iItemId]) { _Locker[iItemId].Enter_Read(); }

                // The day counts as readable only if it was loaded in full and no dirty entry lies
                // inside it; for example an entry that MarkDirty moved to this day has dtStart =
                // dtEnd = the day and bClean false, so it forces Clean for the day.
                if (_Ix_dtDate.ContainsKey(iItemId))
                    if (_Ix_dtDate[iItemId].ContainsKey(dtDate))
                        if (!_Ix_dtDate[iItemId][dtDate].bClean)
                            bRead = false;
                        else
                        {
                            bRead = true;
                            foreach (CCash_xActivities L in _Ix_dtDate[iItemId][dtDate].LinePoiters)
                                if (!L.bClean
                                    && dtDate <= L.dtStart && L.dtEnd < dtDate.AddDays(1)
                                    )
                                    bRead = false;
                        }
            }
            catch { }
            finally { lock (_Locker[iItemId]) { _Locker[iItemId].Exit_Read(); } }
            if (!bRead)
            {
                try { lock (_Locker[iItemId]) { _Locker[iItemId].Enter_Write(); } Clean(iItemId, dtDate); }
                catch { }
                finally { lock (_Locker[iItemId]) { _Locker[iItemId].Exit_Write(); } }
            }
            try
            {
                lock (_Locker) { if (!_Locker.ContainsKey(iItemId)) { _Locker.Add(iItemId, new CCash_Locker()); } }
                lock (_Locker[iItemId]) { _Locker[iItemId].Enter_Read(); }
                // Keeps only entries lying wholly in [dtDate, dtDate + 1 day). An entry whose
                // reloaded dtStart moved to another day stays in this day's list but is left out
                // here, and an entry ending exactly at the next midnight is also excluded.
                return Copy(_Ix_dtDate[iItemId][dtDate].LinePoiters.Where(item => dtDate <= item.dtStart && item.dtEnd < dtDate.AddDays(1)).ToList());
            }
            catch { }
            finally { lock (_Locker[iItemId]) { _Locker[iItemId].Exit_Read(); } }

            return null;
        }


        //> Maintenance
        public override Boolean MarkDirty(DataTable tbl)
        {
            Boolean bRes = true;
            tbl.DefaultView.Sort = "iItemId";

            short iItemId;
            // Groups rows by iItemId into (iAddsLineId, iIndex, dtStart) tuples and marks each
            // item in turn; grouping goes through the dictionary, so row order does not matter.
            // Once an item fails, the remaining items are skipped and false is returned.
            Dictionary<Int16, List<Tuple<int, short, DateTime>>> lstOfLsts = new Dictionary<Int16, List<Tuple<int, short, DateTime>>>();
            foreach (DataRow dr in tbl.Rows)
            {
                iItemId = Convert.ToInt16(dr["iItemId"]);
                if (!lstOfLsts.ContainsKey(iItemId)) { lstOfLsts.Add(iItemId, new List<Tuple<int, short, DateTime>>()); }
                lstOfLsts[iItemId].Add(new Tuple<int, short, DateTime>(Convert.ToInt32(dr["iAddsLineId"]), Convert.ToInt16(dr["iIndex"]), Convert.ToDateTime(dr["dtStart"])));
            }
            foreach (Int16 _iItemId in lstOfLsts.Keys)
                if (bRes)
                    bRes = MarkDirty(_iItemId, lstOfLsts[_iItemId]);
            return bRes;
        }

        public override Boolean MarkDirty(short iItemId, List<Tuple<int, short, DateTime>> lst)
        {
            Boolean bRes = true;
            // An item with nothing cached has nothing to invalidate, so success is returned
            // without locking; otherwise its locker already exists, because _Data only gains an
            // item inside a Clean that a Get ran after creating the locker.
            if (!_Data.ContainsKey(iItemId)) { return bRes; }
            try
            {
                lock (_Locker[iItemId]) { _Locker[iItemId].Enter_Write(); }
                // Tuples are applied in order under one write lock, and the loop stops applying
                // them after the first failure.
                foreach (Tuple<int, short, DateTime> T in lst)
                    if (bRes)
                        bRes = _MarkDirty(iItemId, T.Item1, T.Item2, T.Item3);
            }
            catch (Exception) { bRes = false; }
            finally { lock (_Locker[iItemId]) { _Locker[iItemId].Exit_Write(); } }
            return bRes;
        }

        public override Boolean MarkDirty(short iItemId, int iAddsLineId, Int16 iIndex, DateTime dtDate)
        {
            // Wraps one entry as a one-element list so it takes the same locked path.
            List<Tuple<int, short, DateTime>> lst = new List<Tuple<int, short, DateTime>>();
            lst.Add(new Tuple<int, short, DateTime>(iAddsLineId, iIndex, dtDate));
            return MarkDirty(iItemId, lst);
        }

        /// <summary>
        /// Marks the adds-line node and the entry dirty and moves the entry onto the given day, so
        /// that whichever Get comes next reloads it from the database.
        /// </summary>
        Boolean _MarkDirty(short iItemId, int iAddsLineId, Int16 iIndex, DateTime dtDate)
        {
            Boolean bRes = true;
            dtDate = dtDate.Date;
            try
            {
                CCash_xActivities L = null;
                // The line node goes dirty even when the index is not cached, so the next Get by
                // adds line reloads the whole line.
                if (_Data[iItemId].ContainsKey(iAddsLineId)) { _Data[iItemId][iAddsLineId].bClean = false; }
                if (_Data[iItemId].ContainsKey(iAddsLineId) && _Data[iItemId][iAddsLineId].lst.ContainsKey(iIndex))
                {
                    L = ((CCash_xActivities)_Data[iItemId][iAddsLineId].lst[iIndex]);
                    L.bClean = false;
                    // A date before the hard-coded cutoff is replaced by the entry's current start
                    // day, so the entry keeps its place.
                    if (dtDate < Convert.ToDateTime("2000-01-01")) { dtDate = L.dtStart.Date; }
                    // Collapsing start and end onto the day puts the entry inside that day's range
                    // test in Get by date, where its false flag triggers a reload.
                    L.dtStart = L.dtEnd = dtDate;
                }

                // Only a day that was already loaded needs a pointer; a day never loaded is
                // fetched in full on its next Get anyway.
                if (_Ix_dtDate[iItemId].ContainsKey(dtDate) && _Ix_dtDate[iItemId][dtDate].bClean)
                {
                    if (L == null)
                    {
                        // An uncached entry gets a dirty placeholder in both maps, so the day's
                        // next Get sees a dirty pointer and reloads it by index.
                        CCash_xActivities Act = new CCash_xActivities();
                        Act.iAddsLineId = iAddsLineId;
                        Act.iIndex = iIndex;
                        Act.bClean = false;
                        Act.dtStart = Act.dtEnd = dtDate;
                        if (!_Data[iItemId].ContainsKey(iAddsLineId)) { _Data[iItemId].Add(iAddsLineId, new CCash_Node<Int16, bxActivities>()); }
                        _Data[iItemId][iAddsLineId].lst.Add(iIndex, Act);

                        _Ix_dtDate[iItemId][dtDate].LinePoiters.Add(Act);
                    }
                    else
                    {
                        // Avoids a second pointer to the same entry in this day's list.
                        if (!_bIsExistsOn_Date_Index(iItemId, iAddsLineId, iIndex, dtDate))
                        {
                            _Ix_dtDate[iItemId][dtDate].LinePoiters.Add(L);
                        }
                    }
                }
            }
            catch (Exception) { bRes = false; }
            return bRes;
        }

        /// <summary>
        /// Linear scan of the day's pointers, stopping at the first match on adds line and index;
        /// callers make sure the item and day keys exist first.
        /// </summary>
        Boolean _bIsExistsOn_Date_Index(short iItemId, int iAddsLineId, Int16 iIndex, DateTime dtDate)
        {
            Boolean bRes = false;
            for (Int32 iI = 0; !bRes && (iI < _Ix_dtDate[iItemId][dtDate].LinePoiters.Count); iI++)
            {
                bxActivities _Act = _Ix_dtDate[iItemId][dtDate].LinePoiters[iI];
                if (_Act.iAddsLineId == iAddsLineId && _Act.iIndex == iIndex) { bRes = true; }
            }
            return bRes;
        }

        void Clean(short iItemId, int iAddsLineId, Int16 iIndex)
        {
            // Only the first returned row is used. With no row, _Clean still runs with null, so a
            // clean placeholder exists and Get does not query again until the entry is marked
            // dirty.
            DataSet ds = _DBInterface.dsActivities(iItemId, iAddsLineId, iIndex);
            if (ds.Tables[0].Rows.Count == 0) { _Clean(iItemId, iAddsLineId, iIndex, null); return; }
            DataRow dr = ds.Tables[0].Rows[0];
            _Clean(iItemId, iAddsLineId, iIndex, dr);
        }
        void Clean(short iItemId, DateTime dtDate)
        {
            // Creates the item's maps and the day slot so the lookups below cannot fail on missing
            // keys.
            if (!_Data.ContainsKey(iItemId)) { _Data.Add(iItemId, new Dictionary<int, CCash_Node<short, bxActivities>>()); }
            if (!_Ix_dtDate.ContainsKey(iItemId)) { _Ix_dtDate.Add(iItemId, new Dictionary<DateTime, CCash_Index<bxActivities>>()); }
            if (!_Ix_dtDate[iItemId].ContainsKey(dtDate)) { _Ix_dtDate[iItemId].Add(dtDate, new CCash_Index<bxActivities>()); }
            // A day never loaded is fetched in one query and every row is merged; a loaded day
            // only reloads its dirty entries, with one query each.
            if (!_Ix_dtDate[iItemId][dtDate].bClean)
            {
                foreach (DataRow dr in _DBInterface.dsActivities(iItemId, dtDate).Tables[0].Rows)
                {
                    _Clean(iItemId, Convert.ToInt32(dr["iAddsLineId"]), Convert.ToInt16(dr["iIndex"]), dr);
                }
                _Ix_dtDate[iItemId][dtDate].bClean = true;
            }
            else
            {
                foreach (bxActivities _L in _Ix_dtDate[iItemId][dtDate].LinePoiters)
                {
                    if (!((CCash_xActivities)_L).bClean)
                    {
                        Clean(iItemId, _L.iAddsLineId, _L.iIndex);
                    }
                }
            }
        }

        void Clean(short iItemId, int iAddsLineId)
        {
            DataSet ds = _DBInterface.dsActivities_ByAddsLine(iItemId, iAddsLineId);
            // With no rows, the empty node is created here so that setting its flag below does not
            // fail; when rows exist, _Clean creates the containers. Cached indexes that the
            // database no longer returns stay in the node.
            if (ds.Tables[0].Rows.Count == 0) { if (!_Data.ContainsKey(iItemId)) { _Data.Add(iItemId, new Dictionary<int, CCash_Node<short, bxActivities>>()); } if (!_Data[iItemId].ContainsKey(iAddsLineId)) { _Data[iItemId].Add(iAddsLineId, new CCash_Node<Int16, bxActivities>()); } }
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                _Clean(iItemId, iAddsLineId, Convert.ToInt16(dr["iIndex"]), dr);
            }
            _Data[iItemId][iAddsLineId].bClean = true;
        }


        /// <summary>
        /// Gets or creates the entry, fills it from dr, then files it under the day of its new
        /// dtStart. A new entry starts with status 0 and today's date, which a null dr leaves
        /// unchanged, and with dr null it is not put in any day list. An entry whose start day
        /// changed stays in its old day's list too, where Get by date filters it out.
        /// </summary>
        void _Clean(short iItemId, int iAddsLineId, Int16 iIndex, DataRow dr)
        {
            CCash_xActivities L = null;
            if (!_Data.ContainsKey(iItemId)) { _Data.Add(iItemId, new Dictionary<int, CCash_Node<short, bxActivities>>()); }
            if (!_Data[iItemId].ContainsKey(iAddsLineId)) { _Data[iItemId].Add(iAddsLineId, new CCash_Node<Int16, bxActivities>()); }
            if (_Data[iItemId][iAddsLineId].lst.ContainsKey(iIndex))
            {
                L = ((CCash_xActivities)_Data[iItemId][iAddsLineId].lst[iIndex]);
            }
            else
            {
                L = new CCash_xActivities();
                L.iItemId = iItemId;
                L.iAddsLineId = iAddsLineId;
                L.iIndex = iIndex;
                L.iStatus = 0;
                L.dtStart = L.dtEnd = DateTime.Today;
                _Data[iItemId][iAddsLineId].lst.Add(iIndex, L);
            }
            Clean(ref L, dr);
            DateTime dtDate = Convert.ToDateTime(L.dtStart.ToShortDateString());

            if (!_Ix_dtDate.ContainsKey(iItemId)) { _Ix_dtDate.Add(iItemId, new Dictionary<DateTime, CCash_Index<bxActivities>>()); }
            if (!_Ix_dtDate[iItemId].ContainsKey(dtDate)) { _Ix_dtDate[iItemId].Add(dtDate, new CCash_Index<bxActivities>()); }
            if (dr != null && !_bIsExistsOn_Date_Index(iItemId, iAddsLineId, iIndex, dtDate))
            {
                _Ix_dtDate[iItemId][dtDate].LinePoiters.Add(L);
            }
        }

        void Clean(ref CCash_xActivities L, DataRow dr)
        {
            // The flag is set first so that any failed conversion, such as a DBNull value, turns
            // it back to false and the next Get retries. Fields assigned before the failure keep
            // their new values, and the rest keep the old ones; a null row leaves every field as
            // it was and the flag true.
            L.bClean = true;
            try
            {
                if (dr != null)
                {
                    L.dtEnd = Convert.ToDateTime(dr["dtEnd"]);
                    L.dtStart = Convert.ToDateTime(dr["dtStart"]);
                    L.iActivityId = Convert.ToInt16(dr["iActivityId"]);
                    L.iActivityItemId = Convert.ToInt16(dr["iActivityItemId"]);
                    L.iAddsLineId = Convert.ToInt32(dr["iAddsLineId"]);
                    L.iIndex = Convert.ToInt16(dr["iIndex"]);
                    L.iItemId = Convert.ToInt16(dr["iItemId"]);
                    L.iQty = Convert.ToInt16(dr["iQty"]);
                    L.iRoomStatus = Convert.ToInt16(dr["iRoomStatus"]);
                    L.iStatus = Convert.ToInt16(dr["iStatus"]);
                    L.iTreatId = Convert.ToInt32(dr["iTreatId"]);
                    L.iWorkerId = Convert.ToInt16(dr["iWorkerId"]);

                    L.sGuestName = dr["sGuestName"].ToString();
                    L.sRemark = dr["sRemark"].ToString();
                }
            }
            catch (Exception) { L.bClean = false; }
        }

        /// <summary>
        /// Builds new xActivities objects from the cached entries, so callers never hold the
        /// CCash_xActivities instances shared by the maps and day lists.
        /// </summary>
        bxActivities Copy(bxActivities ToCopy) { return new xActivities(ToCopy); }
        List<bxActivities> Copy(List<bxActivities> lstToCopy)
        {
            List<bxActivities> lstCopy = new List<bxActivities>();
            foreach (bxActivities _L in lstToCopy) { lstCopy.Add(new xActivities(_L)); }
            return lstCopy;
        }

    }

    /// <summary>
    /// Adds row as held in the cache, with the same clean flag that CCash_xActivities uses.
    /// </summary>
    public class CCash_xAdds : bxAdds
    {
        public bool bClean;
        public CCash_xAdds() : base() { }
    }
}
