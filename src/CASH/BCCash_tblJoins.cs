/*
 * Caches join rows in memory per item id and join type, and reloads them from the database
 * interface when they are not known to be clean. Each cached row is stored in _Data under the key
 * (join type, left id, right id). The same row object is also linked into the _Ix_LeftId and
 * _Ix_RightId lists, so the main store and both indexes share it. Clean flags sit at three levels:
 * the row, the left or right index entry, and the whole join-type node. The Get overloads serve
 * from RAM only when _bTrustCash is set and the flags they check are clean; otherwise they reload
 * under a write lock, then copy the result out under a read lock.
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
    /// The stores _Data, _Ix_LeftId and _Ix_RightId, the per-item _Locker map and the _bTrustCash
    /// flag are not declared here, so they are base-class members. Most access to them happens
    /// between the Enter_ and Exit_ calls on the item's CCash_Locker.
    /// </summary>
    public class CCash_tblJoins : EZCommon.Cash_Interface.BCCash_tblJoins
    {
        /// <summary>
        /// Database source used only by the three Clean overloads; each query's first table holds
        /// the join rows.
        /// </summary>
        private BCDBInterface _DBInterface;

        public CCash_tblJoins(BCDBInterface a_DBInterface)
        {
            this._DBInterface = a_DBInterface;
        }

        /// <summary>
        /// Returns true when nothing needed changing or the change was made, and false when a
        /// lookup inside the write section threw.
        /// </summary>
        public override bool MarkDirty(Int16 iItemId, eJoinType_t eJoinType, int iLeftId, int iRightId)
        {
            return _MarkDirty(iItemId, eJoinType, iLeftId, iRightId);
        }

        #region CASH within RAM
        /// <summary>
        /// An item with no cached data returns true at once, because any later Get loads it from
        /// the database anyway. A cached row is flagged dirty in place. An uncached row is planted
        /// as a placeholder only when its join-type node, left index or right index is flagged
        /// clean, since those set-level checks would otherwise keep trusting a set that lacks it.
        /// Example: after Get(5, t) loads type t, MarkDirty(5, t, 3, 9) adds (t,3,9) with bClean
        /// false, so the next Get(5, t) finds a dirty row and reloads.
        /// </summary>
        private bool _MarkDirty(Int16 iItemId, eJoinType_t eJoinType, int iLeftId, int iRightId)
        {
            Tuple<eJoinType_t, int, int> tTuple = new Tuple<eJoinType_t, int, int>(eJoinType, iLeftId, iRightId);
            bool ReturnValue = true;

            if (!_Data.ContainsKey(iItemId))
            {
                return true;
            }


            CCash_Locker OBJ;
            try
            {
                OBJ = _Locker[iItemId];
                lock (OBJ)
                {
                    // Enter_Write is paired with Exit_Write in the finally block, so the write
                    // section is left even when a lookup below throws; the lock on OBJ only
                    // serializes the call into the locker.
                    _Locker[iItemId].Enter_Write();
                }
                CCash_xtblJoins L = null;

                if (_Data[iItemId].ContainsKey(eJoinType) == true && _Data[iItemId][eJoinType].lst.ContainsKey(tTuple) == true)
                {
                    L = (CCash_xtblJoins)_Data[iItemId][eJoinType].lst[tTuple];
                    L.bClean = false;
                }

                if (L == null)
                {
                    // A missing level in _Data, or in an index this condition reaches, throws
                    // here, and the catch turns that into a false result.
                    if (_Data[iItemId][eJoinType].bClean == true ||
                        (_Ix_LeftId[iItemId][eJoinType].ContainsKey(iLeftId) && _Ix_LeftId[iItemId][eJoinType][iLeftId].bClean == true) ||
                        (_Ix_RightId[iItemId][eJoinType].ContainsKey(iRightId) && _Ix_RightId[iItemId][eJoinType][iRightId].bClean == true))
                    {
                        L = new CCash_xtblJoins();
                        L.iItemId = (Int16)iItemId;
                        L.iJoinType = Convert.ToInt16(eJoinType);
                        L.iLeftId = iLeftId;
                        L.iRightId = iRightId;
                        // Inactive so the list Gets filter it out, dirty so the trust checks fail
                        // until Clean reloads it.
                        L.bActive = false;
                        L.bClean = false;

                        AddToStruct(iItemId, eJoinType, iLeftId, iRightId, L);
                    }
                }
            }
            catch (Exception)
            {
                ReturnValue = false;
            }
            finally
            {
                OBJ = _Locker[iItemId];
                lock (OBJ)
                {
                    _Locker[iItemId].Exit_Write();
                }
            }
            return ReturnValue;
        }

        /// <summary>
        /// Links one row object into the join-type node and into both id indexes, creating any
        /// missing dictionary level below the item. The item's entry in _Data must already exist,
        /// as it is indexed directly. Each step checks for an existing key or reference first, so
        /// repeating the call changes nothing, and an existing node entry for the tuple is kept
        /// rather than replaced by L.
        /// </summary>
        private void AddToStruct(Int16 iItemId, eJoinType_t eJoinType, int iLeftId, int iRightId, CCash_xtblJoins L)
        {
            Tuple<eJoinType_t, int, int> tTuple = new Tuple<eJoinType_t, int, int>(eJoinType, iLeftId, iRightId);

            if (!_Data[iItemId].ContainsKey(eJoinType)) { _Data[iItemId].Add(eJoinType, new CCash_Node<Tuple<eJoinType_t, int, int>, bxtblJoins>()); }

            if (!_Data[iItemId][eJoinType].lst.ContainsKey(tTuple)) { _Data[iItemId][eJoinType].lst.Add(tTuple, L); }

            #region LeftId
            if (!_Ix_LeftId.ContainsKey(iItemId)) { _Ix_LeftId.Add(iItemId, new Dictionary<eJoinType_t, Dictionary<int, CCash_Index<bxtblJoins>>>()); }

            if (!_Ix_LeftId[iItemId].ContainsKey(eJoinType)) { _Ix_LeftId[iItemId].Add(eJoinType, new Dictionary<int, CCash_Index<bxtblJoins>>()); }

            if (!_Ix_LeftId[iItemId][eJoinType].ContainsKey(iLeftId)) { _Ix_LeftId[iItemId][eJoinType].Add(iLeftId, new CCash_Index<bxtblJoins>()); }

            if (!_Ix_LeftId[iItemId][eJoinType][iLeftId].LinePoiters.Contains(L)) { _Ix_LeftId[iItemId][eJoinType][iLeftId].LinePoiters.Add(L); }
            #endregion

            #region RightId
            if (!_Ix_RightId.ContainsKey(iItemId)) { _Ix_RightId.Add(iItemId, new Dictionary<eJoinType_t, Dictionary<int, CCash_Index<bxtblJoins>>>()); }

            if (!_Ix_RightId[iItemId].ContainsKey(eJoinType)) { _Ix_RightId[iItemId].Add(eJoinType, new Dictionary<int, CCash_Index<bxtblJoins>>()); }

            if (!_Ix_RightId[iItemId][eJoinType].ContainsKey(iRightId)) { _Ix_RightId[iItemId][eJoinType].Add(iRightId, new CCash_Index<bxtblJoins>()); }

            if (!_Ix_RightId[iItemId][eJoinType][iRightId].LinePoiters.Contains(L)) { _Ix_RightId[iItemId][eJoinType][iRightId].LinePoiters.Add(L); }
            #endregion
        }

        /// <summary>
        /// Creates the item's locker if needed, then empties the item's join-type maps in the store
        /// and both indexes under the write lock. The item keys themselves remain. All clean flags
        /// disappear with the nodes, so the next Get of any kind reloads. Exceptions inside are
        /// swallowed.
        /// </summary>
        public override void Clear(Int16 iItemId)
        {
            CCash_Locker OBJ;
            try
            {
                // The lock on the dictionary covers only the check-and-add of the item's locker,
                // so two threads cannot both add one; the reads of _Locker[iItemId] that follow
                // run outside it.
                lock (_Locker)
                if (_Locker.ContainsKey(iItemId) == false)
                {
                    _Locker.Add(iItemId, new CCash_Locker());
                }
                OBJ = _Locker[iItemId];
                lock (OBJ)
                {
                    _Locker[iItemId].Enter_Write();
                }

                if (_Data.ContainsKey(iItemId) == true)
                {
                    _Data[iItemId].Clear();
                }

                if (_Ix_LeftId.ContainsKey(iItemId) == true)
                {
                    _Ix_LeftId[iItemId].Clear();
                }


                if (_Ix_RightId.ContainsKey(iItemId) == true)
                {
                    _Ix_RightId[iItemId].Clear();
                }
            }
            catch { }
            finally
            {
                OBJ = _Locker[iItemId];
                lock (OBJ)
                {
                    _Locker[iItemId].Exit_Write();
                }
            }

        }

        /// <summary>
        /// A cached row flagged clean is served without a database call when _bTrustCash is set;
        /// otherwise Clean reloads it under the write lock. The check, the reload and the final
        /// read are separate lock sections, so the copy reflects whatever is cached by then. This
        /// overload does not filter on bActive, so a row absent from the database comes back as an
        /// inactive entry. The result is null only when the final lookup or copy throws.
        /// </summary>
        public override bxtblJoins Get(Int16 iItemId, eJoinType_t eJoinType, int iLeftId, int iRightId)
        {
            bool OK = false;
            CCash_Locker OBJ;

            Tuple<eJoinType_t, int, int> tTuple = new Tuple<eJoinType_t, int, int>(eJoinType, iLeftId, iRightId);

            // With _bTrustCash false the check is skipped, OK stays false and every call queries
            // the database.
            if (_bTrustCash == true)
            {
                try
                {
                    lock (_Locker)
                    if (_Locker.ContainsKey(iItemId) == false)
                    {
                        _Locker.Add(iItemId, new CCash_Locker());
                    }
                    OBJ = _Locker[iItemId];
                    lock (OBJ)
                    {
                        _Locker[iItemId].Enter_Read();
                    }
                    if (_Data.ContainsKey(iItemId) == true && _Data[iItemId].ContainsKey(eJoinType) == true && _Data[iItemId][eJoinType].lst.ContainsKey(tTuple) && ((CCash_xtblJoins)_Data[iItemId][eJoinType].lst[tTuple]).bClean == true)
                    {
                        OK = true;
                    }
                }
                catch
                { }
                finally
                {
                    OBJ = _Locker[iItemId];
                    lock (OBJ)
                    {
                        _Locker[iItemId].Exit_Read();
                    }
                }
            }

            if (OK == false)
            {
                try
                {
                    lock (_Locker)
                    if (_Locker.ContainsKey(iItemId) == false)
                    {
                        _Locker.Add(iItemId, new CCash_Locker());
                    }
                    OBJ = _Locker[iItemId];
                    lock (OBJ)
                    {
                        _Locker[iItemId].Enter_Write();
                    }
                    Clean(iItemId, eJoinType, iLeftId, iRightId);
                }
                catch { }
                finally
                {
                    OBJ = _Locker[iItemId];
                    lock (OBJ)
                    {
                        _Locker[iItemId].Exit_Write();
                    }
                }
            }

            try
            {
                OBJ = _Locker[iItemId];
                lock (OBJ)
                {
                    _Locker[iItemId].Enter_Read();
                }
                return Copy(_Data[iItemId][eJoinType].lst[tTuple]);
            }
            catch
            {

            }
            finally
            {
                OBJ = _Locker[iItemId];
                lock (OBJ)
                {
                    _Locker[iItemId].Exit_Read();
                }
            }

            return null;
        }


        /// <summary>
        /// The left-id set is trusted when its index entry exists, either that entry or the whole
        /// join-type node is clean, and every linked row is clean. One dirty row, such as a
        /// MarkDirty placeholder, forces a reload of the whole left id. Only rows that are active
        /// and have iRightId above zero are copied out. Example: right ids 0, 4 (inactive) and 7
        /// (active) yield just the row for 7.
        /// </summary>
        public override List<bxtblJoins> Get(Int16 iItemId, eJoinType_t eJoinType, int iLeftId)
        {
            bool OK = false;
            CCash_Locker OBJ;

            if (_bTrustCash == true)
            {
                try
                {
                    lock (_Locker)
                    if (_Locker.ContainsKey(iItemId) == false)
                    {
                        _Locker.Add(iItemId, new CCash_Locker());
                    }
                    OBJ = _Locker[iItemId];
                    lock (OBJ)
                    {
                        _Locker[iItemId].Enter_Read();
                    }
                    if (_Ix_LeftId.ContainsKey(iItemId) == true && _Ix_LeftId[iItemId].ContainsKey(eJoinType) == true && _Ix_LeftId[iItemId][eJoinType].ContainsKey(iLeftId) == true)
                    {
                        // A clean node counts because Clean(item, type) loads every row of the
                        // type and links each one into this index through AddToStruct.
                        if (_Ix_LeftId[iItemId][eJoinType][iLeftId].bClean == true || _Data[iItemId][eJoinType].bClean == true)
                        {
                            OK = true;
                            foreach (bxtblJoins item in _Ix_LeftId[iItemId][eJoinType][iLeftId].LinePoiters)
                            {
                                if (((CCash_xtblJoins)item).bClean == false)
                                {
                                    OK = false;
                                }
                            }
                        }
                    }
                }
                catch
                { }
                finally
                {
                    OBJ = _Locker[iItemId];
                    lock (OBJ)
                    {
                        _Locker[iItemId].Exit_Read();
                    }
                }
            }

            if (OK == false)
            {
                try
                {
                    lock (_Locker)
                    if (_Locker.ContainsKey(iItemId) == false)
                    {
                        _Locker.Add(iItemId, new CCash_Locker());
                    }
                    OBJ = _Locker[iItemId];
                    lock (OBJ)
                    {
                        _Locker[iItemId].Enter_Write();
                    }
                    // This Clean creates and flags the index entry even when the database returns
                    // no rows, so the read below yields an empty list instead of null.
                    Clean(iItemId, eJoinType, iLeftId);
                }
                catch { }
                finally
                {
                    OBJ = _Locker[iItemId];
                    lock (OBJ)
                    {
                        _Locker[iItemId].Exit_Write();
                    }
                }
            }

            try
            {
                OBJ = _Locker[iItemId];
                lock (OBJ)
                {
                    _Locker[iItemId].Enter_Read();
                }
                return Copy(_Ix_LeftId[iItemId][eJoinType][iLeftId].LinePoiters.Where(item => item.bActive && item.iRightId > 0).ToList());
            }
            catch
            {

            }
            finally
            {
                OBJ = _Locker[iItemId];
                lock (OBJ)
                {
                    _Locker[iItemId].Exit_Read();
                }
            }

            return null;
        }

        /// <summary>
        /// The cache is trusted only when the join-type node is clean and every row in it is clean;
        /// otherwise all rows of the type are reloaded. As in the left-id overload, only active
        /// rows with iRightId above zero are copied out.
        /// </summary>
        public override List<bxtblJoins> Get(Int16 iItemId, eJoinType_t eJoinType)
        {
            bool OK = false;
            CCash_Locker OBJ;

            if (_bTrustCash == true)
            {
                try
                {
                    lock (_Locker)
                    if (_Locker.ContainsKey(iItemId) == false)
                    {
                        _Locker.Add(iItemId, new CCash_Locker());
                    }
                    OBJ = _Locker[iItemId];
                    lock (OBJ)
                    {
                        _Locker[iItemId].Enter_Read();
                    }
                    if (_Data.ContainsKey(iItemId) == true && _Data[iItemId].ContainsKey(eJoinType) == true && _Data[iItemId][eJoinType].bClean == true)
                    {
                        OK = true;
                        foreach (bxtblJoins item in _Data[iItemId][eJoinType].lst.Values)
                        {
                            if (((CCash_xtblJoins)item).bClean == false)
                            {
                                OK = false;
                            }
                        }
                    }
                }
                catch
                { }
                finally
                {
                    OBJ = _Locker[iItemId];
                    lock (OBJ)
                    {
                        _Locker[iItemId].Exit_Read();
                    }
                }
            }

            if (OK == false)
            {
                try
                {
                    lock (_Locker)
                    if (_Locker.ContainsKey(iItemId) == false)
                    {
                        _Locker.Add(iItemId, new CCash_Locker());
                    }
                    OBJ = _Locker[iItemId];
                    lock (OBJ)
                    {
                        _Locker[iItemId].Enter_Write();
                    }
                    // The node is created even for zero rows, so the read below can index it and
                    // return an empty list.
                    Clean(iItemId, eJoinType);
                }
                catch { }
                finally
                {
                    OBJ = _Locker[iItemId];
                    lock (OBJ)
                    {
                        _Locker[iItemId].Exit_Write();
                    }
                }
            }

            try
            {
                OBJ = _Locker[iItemId];
                lock (OBJ)
                {
                    _Locker[iItemId].Enter_Read();
                }
                return Copy(_Data[iItemId][eJoinType].lst.Values.ToList().Where(item => item.bActive && item.iRightId > 0).ToList());
            }
            catch
            {

            }
            finally
            {
                OBJ = _Locker[iItemId];
                lock (OBJ)
                {
                    _Locker[iItemId].Exit_Read();
                }
            }

            return null;
        }
        #endregion

        #region actual data interchange
        /// <summary>
        /// Queries one row by both ids and uses only the first result row. When there is no result
        /// it still caches an entry through _Clean with a null row; that entry stays inactive but
        /// is flagged clean, so the absence is remembered and later trusted reads skip the
        /// database.
        /// </summary>
        private void Clean(Int16 iItemId, eJoinType_t eJoinType, int iLeftId, int iRightId)
        {
            DataSet ds = this._DBInterface.dsTblJoin_ByLeftId_n_RightId(iItemId, eJoinType, iLeftId, iRightId);
            if (ds.Tables[0].Rows.Count == 0)
            {
                _Clean(iItemId, eJoinType, iLeftId, iRightId, null);
                return;
            }
            DataRow dr = ds.Tables[0].Rows[0];

            _Clean(iItemId, eJoinType, iLeftId, iRightId, dr);
        }

        /// <summary>
        /// Reloads every database row for the left id, then ensures the store and the left index
        /// exist and flags the index clean. The entry is created and flagged even when the query
        /// returns no rows, which lets an empty set be trusted later.
        /// </summary>
        private void Clean(Int16 iItemId, eJoinType_t eJoinType, int iLeftId)
        {
            DataSet ds = this._DBInterface.dsTblJoin_ByLeftId(iItemId, eJoinType, iLeftId);
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                _Clean(iItemId, eJoinType, iLeftId, Convert.ToInt32(dr["iRightId"]), dr);
            }
            if (!_Data.ContainsKey(iItemId)) { _Data.Add(iItemId, new Dictionary<eJoinType_t, CCash_Node<Tuple<eJoinType_t, int, int>, bxtblJoins>>()); }
            if (!_Data[iItemId].ContainsKey(eJoinType)) { _Data[iItemId].Add(eJoinType, new CCash_Node<Tuple<eJoinType_t, int, int>, bxtblJoins>()); }
            if (!_Ix_LeftId.ContainsKey(iItemId)) { _Ix_LeftId.Add(iItemId, new Dictionary<eJoinType_t, Dictionary<int, CCash_Index<bxtblJoins>>>()); }
            if (!_Ix_LeftId[iItemId].ContainsKey(eJoinType)) { _Ix_LeftId[iItemId].Add(eJoinType, new Dictionary<int, CCash_Index<bxtblJoins>>()); }
            if (!_Ix_LeftId[iItemId][eJoinType].ContainsKey(iLeftId)) { _Ix_LeftId[iItemId][eJoinType].Add(iLeftId, new CCash_Index<bxtblJoins>()); }
            _Ix_LeftId[iItemId][eJoinType][iLeftId].bClean = true;

        }

        /// <summary>
        /// Reloads every row of the join type and then flags the whole node clean. Each row has
        /// also been linked into both indexes by _Clean, which the left-id Get relies on when it
        /// accepts a clean node.
        /// </summary>
        private void Clean(Int16 iItemId, eJoinType_t eJoinType)
        {
            DataSet ds = this._DBInterface.dsTblJoin(iItemId, eJoinType);
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                _Clean(iItemId, eJoinType, Convert.ToInt32(dr["iLeftId"]), Convert.ToInt32(dr["iRightId"]), dr);
            }
            if (!_Data.ContainsKey(iItemId)) { _Data.Add(iItemId, new Dictionary<eJoinType_t, CCash_Node<Tuple<eJoinType_t, int, int>, bxtblJoins>>()); }
            if (!_Data[iItemId].ContainsKey(eJoinType)) { _Data[iItemId].Add(eJoinType, new CCash_Node<Tuple<eJoinType_t, int, int>, bxtblJoins>()); }
            _Data[iItemId][eJoinType].bClean = true;
        }


        /// <summary>
        /// Finds or creates the cached entry for the tuple, fills it from the row, then links it
        /// into the indexes. An existing entry is refreshed in place, so the index lists already
        /// pointing to it see the new values. A new entry starts inactive and dirty until Clean(ref
        /// L, dr) runs.
        /// </summary>
        private void _Clean(Int16 iItemId, eJoinType_t eJoinType, int iLeftId, int iRightId, DataRow dr)
        {

            Tuple<eJoinType_t, int, int> tTuple = new Tuple<eJoinType_t, int, int>(eJoinType, iLeftId, iRightId);
            CCash_xtblJoins L = null;

            if (!_Data.ContainsKey(iItemId))
            {
                _Data.Add(iItemId, new Dictionary<eJoinType_t, CCash_Node<Tuple<eJoinType_t, int, int>, bxtblJoins>>());
            }

            if (!_Data[iItemId].ContainsKey(eJoinType)) { _Data[iItemId].Add(eJoinType, new CCash_Node<Tuple<eJoinType_t, int, int>, bxtblJoins>()); }

            if (_Data[iItemId][eJoinType].lst.ContainsKey(tTuple))
            { //! Do again to ensure clean
                L = (CCash_xtblJoins)_Data[iItemId][eJoinType].lst[tTuple];
            }
            else
            {
                L = new CCash_xtblJoins();
                L.iItemId = iItemId;
                L.iJoinType = Convert.ToInt16(eJoinType);
                L.iLeftId = iLeftId;
                L.iRightId = iRightId;
                L.bActive = false;
                L.bClean = false;

                _Data[iItemId][eJoinType].lst.Add(tTuple, L);
            }

            Clean(ref L, dr);

            AddToStruct(iItemId, eJoinType, iLeftId, iRightId, L);
        }

        /// <summary>
        /// Flags the entry clean before reading the row, so a null row, or a conversion that throws
        /// part-way, still leaves it clean with whatever fields were already set. A null bActive
        /// counts as active and a null sText becomes an empty string. Example: bActive DBNull gives
        /// true, and bActive 0 gives false.
        /// </summary>
        private void Clean(ref CCash_xtblJoins L, DataRow dr)
        {
            L.bClean = true;
            try
            {
                if (dr != null)
                {
                    L.iItemId = Convert.ToInt16(dr["iItemId"]);
                    L.iJoinType = Convert.ToInt16(dr["iJoinType"]);
                    L.iLeftId = Convert.ToInt32(dr["iLeftId"]);
                    L.iRightId = Convert.ToInt32(dr["iRightId"]);
                    L.bActive = dr.IsNull("bActive") || Convert.ToBoolean(dr["bActive"]);
                    L.sText = dr.IsNull("sText") ? "" : dr["sText"].ToString();
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion



        #region CLONE TO AVOID OUTSIDE REFFERENCE TO CASH (Multy Threading Issues)
        /// <summary>
        /// Callers get a new xtblJoins built from the cached entry, not the cached object itself.
        /// </summary>
        private bxtblJoins Copy(bxtblJoins ToCopy)
        {
            return new xtblJoins(ToCopy);
        }

        /// <summary>
        /// Builds a new list holding a new xtblJoins per entry, so neither the list nor its objects
        /// are those held in the cache; an empty input gives an empty list.
        /// </summary>
        private List<bxtblJoins> Copy(List<bxtblJoins> lstToCopy)
        {
            List<bxtblJoins> lst = new List<bxtblJoins>();
            foreach (bxtblJoins item in lstToCopy)
            {
                lst.Add(new xtblJoins(item));
            }
            return lst;
        }
        #endregion
    }
}
