/*
 * Caches item records loaded through the database interface and hands out copies of them,
 * alongside row-to-object mappers for sub items, room names and item branches. CCash_Items keeps
 * three dictionaries keyed by item id: the cached entries, an index of child entries per parent
 * id, and one CCash_Locker per id that is created on demand under a lock on the locker dictionary.
 * Reads check an entry's bClean flag between Enter_Read and Exit_Read. A missing or dirty entry
 * triggers a reload from dsItems between Enter_Write and Exit_Write, and the entry is then read
 * again and returned as a new object. MarkDirty and Clear invalidate entries so that the next read
 * reloads them, while the other three classes supply dataset queries, field mapping and copying to
 * their base classes.
 */
using EZCommon.Cash_Interface;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace GalvaRix.Cash
{
    public class CCash_Items : BCCash_Items
    {
        /// <summary>
        /// Source of the DataSets read by Clean; it is set once in the constructor.
        /// </summary>
        EZCommon.BCDBInterface _DBInterface;
        /// <summary>
        /// Cached entries by item id. _Clean fills an existing entry object in place instead of
        /// replacing it, so references held in _Ix_Sons lists see the refreshed data.
        /// </summary>
        Dictionary<Int16, bxItemx> _Data = new Dictionary<Int16, bxItemx>();
        /// <summary>
        /// Child index mapping a parent item id to the list of cached entries placed under it. The
        /// lists hold the same objects as _Data.
        /// </summary>
        Dictionary<Int16, CCash_Index<bxItemx>> _Ix_Sons = new Dictionary<Int16, CCash_Index<bxItemx>>();
        /// <summary>
        /// One CCash_Locker per item id, added lazily by every public method while it holds a C#
        /// lock on this dictionary. This class never removes entries, so Clear leaves the locker in
        /// place.
        /// </summary>
        Dictionary<Int16, CCash_Locker> _Locker = new Dictionary<short, CCash_Locker>();

        public CCash_Items(EZCommon.BCDBInterface a_DBInterface)
            : base()
        {
            _DBInterface = a_DBInterface;
        }

        /// <summary>
        /// Drops the cached entry for iItemId and empties its child list without removing it, all
        /// inside that id's write phase. The next Get or GetSons finds no clean entry and reloads
        /// from the database. Exceptions are swallowed, and Exit_Write runs in finally.
        /// </summary>
        public override void Clear(Int16 iItemId)
        {
            try
            {
                // The locker must exist before the finally block looks up _Locker[iItemId].
                lock (_Locker)
                    if (!_Locker.ContainsKey(iItemId))
                        _Locker.Add(iItemId, new CCash_Locker());
                // The C# lock covers only the Enter_Write call; the cache edits below run after it
                // is released, between Enter_Write and Exit_Write.
                lock (_Locker[iItemId])
                {
                    _Locker[iItemId].Enter_Write();
                }
                //Data
                if (_Data.ContainsKey(iItemId))
                    _Data.Remove(iItemId);
                //Ix_Sons
                if (_Ix_Sons.ContainsKey(iItemId))
                    _Ix_Sons[iItemId].LinePoiters.Clear();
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

        #region internal - MarkDirty / Upd_Ix_Sons

        /// <summary>
        /// Flags a cached entry as dirty so the next Get reloads it, and moves the entry to another
        /// child list when iParentItemId differs from its cached parent. If iItemId is not cached,
        /// the method returns after Exit_Read and changes nothing. Each phase takes its own read or
        /// write entry on the child's locker, including the phase that edits the parent's index.
        /// Example: item 7 is cached under parent 3, and MarkDirty(7, 5) sets its bClean to false,
        /// removes it from _Ix_Sons[3] and adds it to _Ix_Sons[5].
        /// </summary>
        public override void MarkDirty(Int16 iItemId, Int16 iParentItemId)
        {
            bool bUpd = false;
            Int16 iPrevParent = 0;
            bool bClean = false;
            try
            {
                lock (_Locker)
                    if (!_Locker.ContainsKey(iItemId))
                        _Locker.Add(iItemId, new CCash_Locker());
                lock (_Locker[iItemId])
                {
                    _Locker[iItemId].Enter_Read();
                }
                // The return still runs the finally block, so Exit_Read stays paired, and the
                // write phases below are skipped.
                if (!_Data.ContainsKey(iItemId)) return;
                CCash_xItems x = (CCash_xItems)_Data[iItemId];
                bUpd = true;
                // The parent is read before any change, to decide below whether the entry must
                // move between child lists.
                iPrevParent = x.iParentItemId;
                //
                if (!bUpd && _Ix_Sons.ContainsKey(iParentItemId))
                    bClean = _Ix_Sons[iParentItemId].bClean;
            }
            catch { }
            finally
            {
                lock (_Locker[iItemId])
                {
                    _Locker[iItemId].Exit_Read();
                }
            }

            // Clearing bClean makes both Get and GetSons treat the entry as stale and reload it.
            if (bUpd)
            {
                try
                {
                    lock (_Locker[iItemId])
                    {
                        _Locker[iItemId].Enter_Write();
                    }
                    ((CCash_xItems)_Data[iItemId]).bClean = false;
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

            // An entry whose cached parent is 0 is not moved here; any other changed parent,
            // including a new parent of 0, moves the entry.
            if (bUpd && iPrevParent > 0 && iPrevParent != iParentItemId)
            {
                try
                {
                    lock (_Locker[iItemId])
                    {
                        _Locker[iItemId].Enter_Write();
                    }
                    CCash_xItems L = (CCash_xItems)_Data[iItemId];
                    Upd_Ix_Sons(L, iPrevParent, iParentItemId);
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

            if (!bUpd & bClean)
            {
                try
                {
                    lock (_Locker[iItemId])
                    {
                        _Locker[iItemId].Enter_Write();
                    }
                    //Dirty + Update Group Idx
                    CCash_xItems L = new CCash_xItems();
                    L.iItemId = iItemId;
                    L.bClean = false;//Mark Dirty
                    if (_Ix_Sons[iParentItemId].bClean)
                        _Ix_Sons[iParentItemId].LinePoiters.Add(L);//Update Group Idx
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
        }//MarkDirty

        /// <summary>
        /// Moves entry L from iPrevParent's child list to iParentItemId's, creating the new
        /// parent's index if it is missing. Membership uses List.Contains, so L is added at most
        /// once, and the removal does nothing when L was not listed. The callers hold a write
        /// phase; this method takes no lock itself.
        /// </summary>
        void Upd_Ix_Sons(bxItemx L, Int16 iPrevParent, Int16 iParentItemId)
        {
            //prev
            if (_Ix_Sons.ContainsKey(iPrevParent) && _Ix_Sons[iPrevParent].LinePoiters.Contains(L))
                _Ix_Sons[iPrevParent].LinePoiters.Remove(L);
            //newer
            if (!_Ix_Sons.ContainsKey(iParentItemId))
                _Ix_Sons.Add(iParentItemId, new CCash_Index<bxItemx>());
            if (!_Ix_Sons[iParentItemId].LinePoiters.Contains(L))
                _Ix_Sons[iParentItemId].LinePoiters.Add(L);
        }//Upd_Ix_Sons

        #endregion

        #region internal - Clean

        /// <summary>
        /// Returns a copy of the cached entry for iItemId, first reloading through Clean when the
        /// entry is missing or its bClean is false. A missing entry leaves bClean false, so the
        /// first call for an id queries the database. When the query returns no rows, Clean stores
        /// a placeholder that holds only iItemId and is marked clean, so later calls reuse it
        /// without querying. Any exception in the final read, such as the id still being absent
        /// from _Data after a failed reload, is swallowed and null is returned.
        /// </summary>
        public override bxItemx Get(Int16 iItemId)
        {
            bool bClean = false;
            try
            {
                lock (_Locker)
                    if (!_Locker.ContainsKey(iItemId))
                        _Locker.Add(iItemId, new CCash_Locker());
                lock (_Locker[iItemId])
                {
                    _Locker[iItemId].Enter_Read();
                }
                if (_Data.ContainsKey(iItemId))
                    bClean = ((CCash_xItems)_Data[iItemId]).bClean;
            }
            catch { }
            finally
            {
                lock (_Locker[iItemId])
                {
                    _Locker[iItemId].Exit_Read();
                }
            }

            if (!bClean)
            {
                try
                {
                    lock (_Locker[iItemId])
                    {
                        _Locker[iItemId].Enter_Write();
                    }
                    Clean(iItemId);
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
                    if (!_Locker.ContainsKey(iItemId))
                        _Locker.Add(iItemId, new CCash_Locker());
                lock (_Locker[iItemId])
                {
                    _Locker[iItemId].Enter_Read();
                }
                // Copy returns a new xItemx built from the cached entry, so the caller does not
                // receive the object held in _Data.
                return Copy(_Data[iItemId]);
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
        }//Get

        /// <summary>
        /// Reloads every row that dsItems returns for iItemId, reading the first table's default
        /// view sorted ascending by iParentItemId. Each row updates the entry named by its own
        /// iItemId column, so one call can refresh several cached entries. Example: rows (3, parent
        /// 0), (7, parent 3) and (9, parent 3) refresh entries 3, 7 and 9 in that order, and 7 and
        /// 9 are placed in _Ix_Sons[3].
        /// </summary>
        void Clean(Int16 iItemId)
        {
            DataView dv = _DBInterface.dsItems(iItemId).Tables[0].DefaultView;
            dv.Sort = "iParentItemId";
            // With no rows, _Clean gets a null row and stores or keeps an entry for iItemId that
            // is marked clean and has its other fields unchanged.
            if (dv.Count == 0)
            {
                _Clean(iItemId, null);
                return;
            }
            for (int i = 0; i < dv.Count; i++)
                _Clean(Convert.ToInt16(dv[i]["iItemId"]), dv[i]);
        }//Clean

        /// <summary>
        /// Refreshes or creates the cached entry for iItemId from row dr, then keeps the child
        /// index in step. A new entry is added to _Data before it is filled. It is indexed only
        /// when its parent is positive and is not the entry itself: item 7 with parent 3 joins
        /// _Ix_Sons[3], but item 3 with parent 3 is not indexed. An existing entry moves only when
        /// its old parent was positive and has changed, so an entry first cached with parent 0 is
        /// not indexed when it later gains a parent.
        /// </summary>
        void _Clean(Int16 iItemId, DataRowView dr)
        {
            CCash_xItems c = null;
            Int16 iParentItemId = 0;
            bool Prev = false;
            if (_Data.ContainsKey(iItemId))
            {
                c = (CCash_xItems)_Data[iItemId];
                iParentItemId = c.iParentItemId;
                Prev = true;
            }
            else
            {
                c = new CCash_xItems();
                c.iItemId = iItemId;
                _Data.Add(iItemId, c);
            }
            // Clean sets bClean to true even for a null row, which is how the no-row placeholder
            // is marked clean.
            Clean(ref c, dr);

            //Update Ix_Sons
            if (Prev && iParentItemId > 0 && iParentItemId != c.iParentItemId)
                Upd_Ix_Sons(c, iParentItemId, c.iParentItemId);
            else if (!Prev && c.iParentItemId > 0 && c.iItemId != c.iParentItemId)
                Upd_Ix_Sons(c, iParentItemId, c.iParentItemId);
        }

        #endregion

        #region internal - GetSons

        /// <summary>
        /// Returns copies of the cached children of iItemId, reloading through Clean unless the
        /// item and all of its listed children are clean. When an index exists, one dirty child or
        /// a dirty item forces the reload. An item absent from _Data makes the lookup throw, which
        /// is caught and leaves bClean false. Without an index, the item being cached and clean is
        /// enough to skip the reload. The result is an empty list when no index exists for the id,
        /// and null if the final read throws.
        /// </summary>
        public override List<bxItemx> GetSons(Int16 iItemId)
        {
            //Is Sons Clean
            bool bClean = false;
            try
            {
                lock (_Locker)
                    if (!_Locker.ContainsKey(iItemId))
                        _Locker.Add(iItemId, new CCash_Locker());
                lock (_Locker[iItemId])
                {
                    _Locker[iItemId].Enter_Read();
                }
                if (_Ix_Sons.ContainsKey(iItemId))
                {
                    if (!((CCash_xItems)_Data[iItemId]).bClean)
                        bClean = false;
                    else
                    {
                        bClean = true;
                        foreach (CCash_xItems c in _Ix_Sons[iItemId].LinePoiters)
                            if (!c.bClean) bClean = false;
                    }
                }
                else if (_Data.ContainsKey(iItemId) && ((CCash_xItems)_Data[iItemId]).bClean)
                    bClean = true;
            }
            catch { }
            finally
            {
                lock (_Locker[iItemId])
                {
                    _Locker[iItemId].Exit_Read();
                }
            }
            //Clean
            if (!bClean)
            {
                try
                {
                    lock (_Locker[iItemId])
                    {
                        _Locker[iItemId].Enter_Write();
                    }
                    Clean(iItemId);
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
            //Return
            try
            {
                lock (_Locker)
                    if (!_Locker.ContainsKey(iItemId))
                        _Locker.Add(iItemId, new CCash_Locker());
                lock (_Locker[iItemId])
                {
                    _Locker[iItemId].Enter_Read();
                }
                // Copy builds a new list with one new xItemx per indexed entry, in index order.
                if (_Ix_Sons.ContainsKey(iItemId))
                    return Copy(_Ix_Sons[iItemId].LinePoiters);
                else
                    return new List<bxItemx>();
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
        }//GetSons

        #endregion

        #region internal - GetMe_n_Sons

        /// <summary>
        /// Returns the item followed by its children, calling Get and then GetSons so that each
        /// applies its own reload rule. For item 3 with children 7 and 9 listed in that order, the
        /// result is 3, 7, 9. When Get returns null, the first element is null.
        /// </summary>
        public override List<bxItemx> GetMe_n_Sons(Int16 iItemId)
        {
            bxItemx Item = this.Get(iItemId);
            List<bxItemx> L = GetSons(iItemId);
            //Concat
            var LL = new List<bxItemx>();
            LL.Add(Item);
            foreach (var l in L) LL.Add(l);
            return LL;
        }

        #endregion
        #region auto generate - Clean

        /// <summary>
        /// Copies row dr into entry L and marks it clean. bClean is set before the row check, so a
        /// null row still yields a clean entry. Every column except iItemId has its own try, so a
        /// missing or unconvertible column keeps L's previous value; for example, a DBNull
        /// iParentItemId makes Convert.ToInt16 throw and the old parent stays. Text columns holding
        /// DBNull become empty strings through ToString. A failure on iItemId reaches the outer
        /// catch, which throws a new plain Exception in place of the original.
        /// </summary>
        protected void Clean(ref CCash_xItems L, DataRowView dr)
        {
            try
            {
                L.bClean = true;
                if (dr != null)
                {
                    L.iItemId = Convert.ToInt16(dr["iItemId"]);try { L.iParentItemId = Convert.ToInt16(dr["iParentItemId"]); } catch { }
                    try { L.iChainStatus = Convert.ToInt32(dr["iChainStatus"]); } catch { }
                    try { L.iFlag = Convert.ToInt32(dr["iFlag"]); } catch { }
                    try { L.iInvoiceItemId = Convert.ToInt16(dr["iInvoiceItemId"]); } catch { }
                    try { L.iItemType = Convert.ToInt16(dr["iItemType"]); } catch { }
                    try { L.iLicenseType = Convert.ToInt32(dr["iLicenseType"]); } catch { }
                    try { L.iRealParentItemId = Convert.ToInt16(dr["iRealParentItemId"]); } catch { }
                    try { L.sCityName = dr["sCityName"].ToString(); } catch { }
                    try { L.sEmailAdd = dr["sEmailAdd"].ToString(); } catch { }
                    try { L.sFax = dr["sFax"].ToString(); } catch { }
                    try { L.sName = dr["sName"].ToString(); } catch { }
                    try { L.sTel1 = dr["sTel1"].ToString(); } catch { }
                    try { L.sTel2 = dr["sTel2"].ToString(); } catch { }
                }
            }
            catch (Exception)
            {
                throw new Exception();
            }
        }
        #endregion   
        #region auto generate - Copy

        /// <summary>
        /// Returns a new xItemx built from ToCopy rather than ToCopy itself.
        /// </summary>
        protected bxItemx Copy(bxItemx ToCopy)
        {
            return new xItemx(ToCopy);
        }
        /// <summary>
        /// Builds a new list with one new xItemx per element, in the same order.
        /// </summary>
        protected List<bxItemx> Copy(List<bxItemx> lstToCopy)
        {
            List<bxItemx> l = new List<bxItemx>();
            foreach (bxItemx x in lstToCopy)
                l.Add(new xItemx(x));
            return l;
        }
        #endregion          
    }//CCash_Items

    /// <summary>
    /// Supplies its base class with dataset queries, row mapping and copying for sub items.
    /// </summary>
    public class CCash_SubItems : BCCash_SubItems
    {
        EZCommon.BCDBInterface _DBInterface;

        public CCash_SubItems(EZCommon.BCDBInterface a_DBInterface)
            : base()
        {
            _DBInterface = a_DBInterface;
        }

        /// <summary>
        /// Creates a blank xSubItems that carries only the owning item id and the sub-item key;
        /// nothing is read from the database.
        /// </summary>
        public override bxSubItems NewLine(Int16 iItemId, Int32 iPK)
        {
            bxSubItems x = new xSubItems();
            x.iItemId = iItemId;
            x.iSubItemId = iPK;
            return x;
        }

        #region auto generate - Private Methods(_ds,Clean,Copy)

        /// <summary>
        /// Overload without a key, which passes only iItemId to dsSubItems; the overload below also
        /// passes iPK.
        /// </summary>
        protected override System.Data.DataSet _ds(Int16 iItemId)
        {
            return _DBInterface.dsSubItems(iItemId);
        }

        protected override System.Data.DataSet _ds(Int16 iItemId, Int32 iPK)
        {
            return _DBInterface.dsSubItems(iItemId, iPK);
        }

        /// <summary>
        /// Maps a sub-item row onto L, and a null row leaves L unchanged. Null columns take fixed
        /// defaults: true for the flags, 0 for numbers and an empty string for text. iItemId has no
        /// null check, so DBNull there throws and surfaces as the plain Exception from the catch,
        /// which replaces the original exception.
        /// </summary>
        protected override void Clean(ref bxSubItems L, DataRow dr)
        {
            try
            {
                if (dr != null)
                {
                    L.bAllowOverBooking = dr.IsNull("bAllowOverBooking") ? true : Convert.ToBoolean(dr["bAllowOverBooking"]);
                    L.bDorm = dr.IsNull("bDorm") ? true : Convert.ToBoolean(dr["bDorm"]);
                    L.bExcStat = dr.IsNull("bExcStat") ? true : Convert.ToBoolean(dr["bExcStat"]);
                    L.bHide = dr.IsNull("bHide") ? true : Convert.ToBoolean(dr["bHide"]);
                    L.bMngByBed = dr.IsNull("bMngByBed") ? true : Convert.ToBoolean(dr["bMngByBed"]);
                    L.cPropertyOwnerPercent = dr.IsNull("cPropertyOwnerPercent") ? 0 : Convert.ToDecimal(dr["cPropertyOwnerPercent"]);
                    L.iItemId = Convert.ToInt16(dr["iItemId"]);
                    L.iItemBranchId = dr.IsNull("iItemBranchId") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iItemBranchId"]);
                    L.iMaxAdults = dr.IsNull("iMaxAdults") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iMaxAdults"]);
                    L.iMaxChilds = dr.IsNull("iMaxChilds") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iMaxChilds"]);
                    L.iQty = dr.IsNull("iQty") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iQty"]);
                    L.iMaxInfants = dr.IsNull("iMaxInfants") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iMaxInfants"]);
                    L.iMaxPersons = dr.IsNull("iMaxPersons") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iMaxPersons"]);
                    L.iResFormDefaultAdults = dr.IsNull("iResFormDefaultAdults") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iResFormDefaultAdults"]);
                    L.iSIPriceMirror = dr.IsNull("iSIPriceMirror") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iSIPriceMirror"]);
                    L.iSort = dr.IsNull("iSort") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iSort"]);
                    L.iStandardPersons = dr.IsNull("iStandardPersons") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iStandardPersons"]);
                    // Convert.ToInt16 limits this column to the range -32768 to 32767; a larger
                    // stored value throws OverflowException, which is reported as the plain
                    // Exception below.
                    L.iSubItemId = dr.IsNull("iSubItemId") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iSubItemId"]);
                    L.sColor = dr.IsNull("sColor") ? "" : dr["sColor"].ToString();
                    L.sName = dr.IsNull("sName") ? "" : dr["sName"].ToString();
                    L.sName_1 = dr.IsNull("sName_1") ? "" : dr["sName_1"].ToString();
                    L.sResFormName = dr.IsNull("sResFormName") ? "" : dr["sResFormName"].ToString();
                }
            }
            catch (Exception)
            {
                throw new Exception();
            }
        }

        /// <summary>
        /// Returns a new xSubItems built from ToCopy rather than ToCopy itself.
        /// </summary>
        protected override bxSubItems Copy(bxSubItems ToCopy)
        {
            return new xSubItems(ToCopy);
        }

        /// <summary>
        /// Builds a new list with one new xSubItems per element, in the same order.
        /// </summary>
        protected override List<bxSubItems> Copy(List<bxSubItems> lstToCopy)
        {
            List<bxSubItems> l = new List<bxSubItems>();
            foreach (bxSubItems x in lstToCopy)
                l.Add(new xSubItems(x));
            return l;
        }

        #endregion
    }//CCash_SubItems

    /// <summary>
    /// Supplies its base class with dataset queries, row mapping and copying for room-name lines.
    /// </summary>
    public class CCash_tblSIRoomsNames : BCCash_tblSIRoomsNames
    {
        EZCommon.BCDBInterface _DBInterface;

        public CCash_tblSIRoomsNames(EZCommon.BCDBInterface a_DBInterface)
            : base()
        {
            _DBInterface = a_DBInterface;
        }

        /// <summary>
        /// Creates a blank room-name line that holds only the item id and room id.
        /// </summary>
        public override bxtblSIRoomsNames NewLine(Int16 iItemId, Int16 iPK)
        {
            bxtblSIRoomsNames x = new xtblSIRoomsNames();
            x.iItemId = iItemId;
            x.iRoomId = iPK;
            return x;
        }

        #region auto generate - Private Methods(_ds,Clean,Copy)

        protected override System.Data.DataSet _ds(Int16 iItemId)
        {
            // Passes 0 as the room key to dstblSIRoomsNames; the overload below passes the given
            // room id.
            return _DBInterface.dstblSIRoomsNames(iItemId, 0);
        }

        protected override System.Data.DataSet _ds(Int16 iItemId, Int16 iPK)
        {
            return _DBInterface.dstblSIRoomsNames(iItemId, iPK);
        }

        /// <summary>
        /// Maps a room-name row onto L, and a null row leaves L unchanged. Null flags default to
        /// true, null dates to one fixed default date, null numbers to 0 and null text to an empty
        /// string. iItemId and iSubItemId are read without a null check, so DBNull in either throws
        /// and is replaced by the plain Exception in the catch.
        /// </summary>
        protected override void Clean(ref bxtblSIRoomsNames L, DataRow dr)
        {
            try
            {
                if (dr != null)
                {
                    L.bClean = dr.IsNull("bClean") ? true : Convert.ToBoolean(dr["bClean"]);
                    L.bOOO = dr.IsNull("bOOO") ? true : Convert.ToBoolean(dr["bOOO"]);
                    L.cManagementFee = dr.IsNull("cManagementFee") ? 0 : Convert.ToDecimal(dr["cManagementFee"]);
                    L.cPropertyOwnerPercent = dr.IsNull("cPropertyOwnerPercent") ? 0 : Convert.ToDecimal(dr["cPropertyOwnerPercent"]);
                    L.dtCleanDate = dr.IsNull("dtCleanDate") ? Convert.ToDateTime("2001-01-01") : Convert.ToDateTime(dr["dtCleanDate"]);
                    L.dtCreated = dr.IsNull("dtCreated") ? Convert.ToDateTime("2001-01-01") : Convert.ToDateTime(dr["dtCreated"]);
                    L.dtEnd = dr.IsNull("dtEnd") ? Convert.ToDateTime("2001-01-01") : Convert.ToDateTime(dr["dtEnd"]);

                    L.iItemId = Convert.ToInt16(dr["iItemId"]);

                    // This key is read as Int32, while the other id columns here are read as Int16
                    // and overflow above 32767.
                    L.iSubItemId = Convert.ToInt32(dr["iSubItemId"]);
                    L.iBlockSort = dr.IsNull("iBlockSort") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iBlockSort"]);
                    L.iCategories = dr.IsNull("iCategories") ? Convert.ToInt32(0) : Convert.ToInt32(dr["iCategories"]);
                    L.iCleanId = dr.IsNull("iCleanId") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iCleanId"]);
                    L.iLineId = dr.IsNull("iLineId") ? Convert.ToInt32(0) : Convert.ToInt32(dr["iLineId"]);
                    L.iRoomId = dr.IsNull("iRoomId") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iRoomId"]);
                    L.iSonRoomId = dr.IsNull("iSonRoomId") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iSonRoomId"]);
                    L.iSort = dr.IsNull("iSort") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iSort"]);
                    L.sRoomName = dr.IsNull("sRoomName") ? "" : dr["sRoomName"].ToString();
                }
            }
            catch (Exception)
            {
                throw new Exception();
            }
        }

        /// <summary>
        /// Returns a new xtblSIRoomsNames built from ToCopy rather than ToCopy itself.
        /// </summary>
        protected override bxtblSIRoomsNames Copy(bxtblSIRoomsNames ToCopy)
        {
            return new xtblSIRoomsNames(ToCopy);
        }

        /// <summary>
        /// Builds a new list with one new xtblSIRoomsNames per element, in the same order.
        /// </summary>
        protected override List<bxtblSIRoomsNames> Copy(List<bxtblSIRoomsNames> lstToCopy)
        {
            List<bxtblSIRoomsNames> l = new List<bxtblSIRoomsNames>();
            foreach (bxtblSIRoomsNames x in lstToCopy)
                l.Add(new xtblSIRoomsNames(x));
            return l;
        }

        #endregion
    }//CCash_tblSIRoomsNames

    /// <summary>
    /// Supplies its base class with dataset queries, row mapping and copying for item branches.
    /// </summary>
    public class CCash_ItemBranches : BCCash_ItemBranches
    {
        EZCommon.BCDBInterface _DBInterface;

        public CCash_ItemBranches(EZCommon.BCDBInterface a_DBInterface)
            : base()
        {
            _DBInterface = a_DBInterface;
        }

        /// <summary>
        /// Branch ids are held as byte. In the default unchecked context the cast keeps only the
        /// low 8 bits, so an iPK of 300 becomes 44.
        /// </summary>
        public override bxItemBranchx NewLine(Int16 iItemId, Int16 iPK)
        {
            bxItemBranchx x = new xItemBranchx();
            x.iItemId = iItemId;
            x.iItemBranchId = (byte)iPK;
            return x;
        }

        #region auto generate - Private Methods(_ds,Clean,Copy)

        protected override System.Data.DataSet _ds(Int16 iItemId)
        {
            // Passes 0 as the branch key to dsItemBranches; the overload below passes PK.
            return _DBInterface.dsItemBranches(iItemId, 0);
        }

        protected override System.Data.DataSet _ds(Int16 iItemId, Int16 PK)
        {
            return _DBInterface.dsItemBranches(iItemId, PK);
        }

        /// <summary>
        /// Maps a branch row onto L, and a null row leaves L unchanged. Only the city, phone and
        /// fax columns get empty-string defaults for null. iItemId, iItemBranchId and iFlag throw
        /// on DBNull, and Convert.ToByte throws OverflowException for a branch id above 255; each
        /// of these is rethrown as a plain Exception. sName goes straight through ToString, which
        /// turns DBNull into an empty string.
        /// </summary>
        protected override void Clean(ref bxItemBranchx L, DataRow dr)
        {
            try
            {
                if (dr != null)
                {
                    L.iItemId = Convert.ToInt16(dr["iItemId"]);
                    L.iItemBranchId = Convert.ToByte(dr["iItemBranchId"]);
                    L.sName = dr["sName"].ToString();

                    L.sCityName = dr.IsNull("sCityName") ? string.Empty : dr["sCityName"].ToString();
                    L.sTel1 = dr.IsNull("sTel1") ? string.Empty : dr["sTel1"].ToString();
                    L.sTel2 = dr.IsNull("sTel2") ? string.Empty : dr["sTel2"].ToString();
                    L.sFax = dr.IsNull("sFax") ? string.Empty : dr["sFax"].ToString();
                    L.iFlag = Convert.ToInt32(dr["iFlag"]);
                }
            }
            catch (Exception)
            {
                throw new Exception();
            }
        }

        /// <summary>
        /// Returns a new xItemBranchx built from ToCopy rather than ToCopy itself.
        /// </summary>
        protected override bxItemBranchx Copy(bxItemBranchx ToCopy)
        {
            return new xItemBranchx(ToCopy);
        }

        /// <summary>
        /// Builds a new list with one new xItemBranchx per element, in the same order.
        /// </summary>
        protected override List<bxItemBranchx> Copy(List<bxItemBranchx> lstToCopy)
        {
            List<bxItemBranchx> l = new List<bxItemBranchx>();
            foreach (bxItemBranchx x in lstToCopy)
                l.Add(new xItemBranchx(x));
            return l;
        }

        #endregion
    }//CCash_ItemBranches

}
