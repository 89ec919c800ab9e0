/*
 * Caches join rows per item id under a (join type, left id, right id) key and loads them from the
 * database interface on demand. Besides the inherited primary store, three secondary indexes hold
 * the same line objects grouped by join type, by left id and by right id. Get(iItemId, eJoinType)
 * checks under a read lock whether that join type and all its lines are marked clean. If not, it
 * refills through the private Clean overloads under a write lock, then returns copies under a
 * fresh read lock. A per-item locker in the inherited _Locker map guards every index access and is
 * created on first use.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EZCommon.Cash_Interface;
using Cash_Interface = EZCommon.Cash_Interface;
using EZCommon;




namespace GalvaRix.Cash
{
    /// <summary>
    /// The inherited _Data, _IsClean and _Locker maps, each keyed first by item id, are used
    /// directly here alongside the base Clean and _Clean calls.
    /// </summary>
    class CCash_tblJoins000 : EZCommon.Cash_Interface.BCCash_KeyValueTbl<System.Tuple<short,int,int>, bxtblJoins>
    {
        private EZCommon.BCDBInterface _DBInterface;

        /// <summary>
        /// Maps item id to join type to an index. The index's LinePoiters hold the cached lines of
        /// that type, and its bClean flag marks that the whole type has been loaded from the
        /// database.
        /// </summary>
        Dictionary<short, Dictionary<EZCommon.eJoinType_t, Cash_Interface.CCash_Index<bxtblJoins>>> _Ix_JoinType = new Dictionary<short, Dictionary<EZCommon.eJoinType_t, CCash_Index<bxtblJoins>>>();
        /// <summary>
        /// Same shape, grouped by left id (PK.Item2); filled in step with the join-type index.
        /// </summary>
        Dictionary<short, Dictionary<int, Cash_Interface.CCash_Index<bxtblJoins>>> _Ix_LeftId = new Dictionary<short, Dictionary<int, CCash_Index<bxtblJoins>>>();
        /// <summary>
        /// Same shape, grouped by right id (PK.Item3); filled in step with the join-type index.
        /// </summary>
        Dictionary<short, Dictionary<int, Cash_Interface.CCash_Index<bxtblJoins>>> _Ix_RightId = new Dictionary<short, Dictionary<int, CCash_Index<bxtblJoins>>>();

        /// <summary>
        /// The database interface is the only source of rows; it is kept for the _ds lookups and
        /// the Clean loaders.
        /// </summary>
        public CCash_tblJoins000(EZCommon.BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }

        #region Overrides

        /// <summary>
        /// Builds an empty line from the key alone: PK (2, 10, 20) gives iJoinType 2, iLeftId 10
        /// and iRightId 20, with the given item id.
        /// </summary>
        public override bxtblJoins NewLine(short iItemId, Tuple<short, int, int> PK)
        {
            bxtblJoins ret = new xtblJoins();

            ret.iItemId = iItemId;
            ret.iJoinType = PK.Item1;
            ret.iLeftId= PK.Item2;
            ret.iRightId = PK.Item3;

            return ret;
        }

        protected override DataSet _ds(short iItemId)
        {
            return null;
        }

        /// <summary>
        /// Fetches the row for one key: PK.Item1 is cast back to eJoinType_t, Item2 is the left id
        /// and Item3 the right id.
        /// </summary>
        protected override DataSet _ds(short iItemId, Tuple<short, int, int> PK)
        {
            return _DBInterface.dsTblJoin_ByLeftId_n_RightId(iItemId,(eJoinType_t)PK.Item1, PK.Item2, PK.Item3);
        }

        /// <summary>
        /// Public lookup of the rows of one join type with a given left id; it queries the database
        /// directly and does not read or fill the cache.
        /// </summary>
        public DataSet _ds(short iItemId, EZCommon.eJoinType_t eJoinType, int iLeftId)
        {
            return _DBInterface.dsTblJoin_ByLeftId(iItemId, eJoinType, iLeftId);
        }

        /// <summary>
        /// Copies one database row into an existing line; a null row leaves the line unchanged.
        /// </summary>
        protected override void Clean(ref bxtblJoins L, DataRow dr)
        {
            try
            {
                if (dr != null)
                {
                    // bActive is true only when the column is non-null and converts to true; null
                    // and false both give false.
                    L.bActive = ((dr.IsNull("bActive")) || (System.Convert.ToBoolean(dr["bActive"]) == false)) ? false : true;
                    // iItemId has no null default, unlike the columns below, so a null value here
                    // makes the conversion throw.
                    L.iItemId = System.Convert.ToInt16(dr["iItemId"]);
                    // The remaining columns fall back to 0 or an empty string when null.
                    L.iJoinType = (dr.IsNull("iJoinType")) ? System.Convert.ToInt16(0) : System.Convert.ToInt16(dr["iJoinType"]);
                    L.iLeftId = (dr.IsNull("iLeftId")) ? System.Convert.ToInt32(0) : System.Convert.ToInt32(dr["iLeftId"]);
                    L.iRightId = (dr.IsNull("iRightId")) ? System.Convert.ToInt32(0) : System.Convert.ToInt32(dr["iRightId"]);
                    L.sText = (dr.IsNull("sText")) ? "" : dr["sText"].ToString();                    
                }
            }
            catch(Exception)
            {
                // Any conversion or missing-column failure reaches the caller as a plain Exception
                // without the original message.
                throw new Exception();
            }
        }

        protected override bxtblJoins Copy(bxtblJoins ToCopy)
        {
            // Wraps the cached line in a new xtblJoins through its copy constructor.
            return new xtblJoins(ToCopy);
        }

        /// <summary>
        /// Used by Get to hand out a new list of new xtblJoins objects instead of the index's own
        /// LinePoiters.
        /// </summary>
        protected override List<bxtblJoins> Copy(List<bxtblJoins> lstToCopy)
        {
            List<bxtblJoins> ret = new List<bxtblJoins>();
            foreach (bxtblJoins L in lstToCopy)
                 ret.Add(new xtblJoins( L ));

            return ret;
        }

        /// <summary>
        /// Hides the base Clear. After the base call, the item's join-type index is emptied under
        /// its write lock. The next Get then finds no entry for the type, sees bClean false and
        /// reloads that type from the database.
        /// </summary>
        public new void Clear(short iItemId)
        {
            base.Clear(iItemId);
            try
            {
                // Creating the per-item locker is serialized on the _Locker map itself, so two
                // threads cannot both add the same item id.
                lock (_Locker)
                if (!_Locker.ContainsKey(iItemId))
                    _Locker.Add(iItemId, new Cash_Interface.CCash_Locker());

                lock (_Locker[iItemId])
                    _Locker[iItemId].Enter_Write();

                if (_Ix_JoinType.ContainsKey(iItemId))
                    _Ix_JoinType[iItemId].Clear();                
            }
            catch { }
            finally
            {
                // The write lock is released in finally, so an exception inside the try does not
                // leave it held.
                lock (_Locker[iItemId])
                    _Locker[iItemId].Exit_Write();
            }
        }

        #endregion

        /// <summary>
        /// Loads one key through base.Clean, then makes sure that line is registered in the
        /// secondary indexes. Membership is tested only in the join-type index, under a read lock.
        /// If the line is absent, it is added to the join-type, left-id and right-id indexes
        /// together under the write lock.
        /// </summary>
        protected void Clean(short iItemId, Tuple<short, int, int> PK)
        {
            bool bFound = false;
            bxtblJoins L = base.Clean(iItemId, PK);
            // PK.Item1 holds the join type as a short; it is widened and cast to the enum used as
            // the index key.
            eJoinType_t eJoinType = (eJoinType_t)Convert.ToInt32(PK.Item1);

            try
            {
                    lock (_Locker)
                    if (!_Locker.ContainsKey(iItemId))
                        _Locker.Add(iItemId, new Cash_Interface.CCash_Locker());

                lock (_Locker[iItemId])
                    _Locker[iItemId].Enter_Read();

                // Tests whether the line returned by base.Clean is already listed for its join
                // type; a missing item or type entry leaves bFound false.
                if (_Ix_JoinType.ContainsKey(iItemId) && _Ix_JoinType[iItemId].ContainsKey(eJoinType))
                    bFound = _Ix_JoinType[iItemId][eJoinType].LinePoiters.Contains(L);
            }
            catch { }
            finally
            {
                lock (_Locker[iItemId])
                    _Locker[iItemId].Exit_Read();
            }

            // Adding to all three indexes in one block keeps them in step for this line.
            if (!bFound)
            {
                try
                {
                    lock (_Locker[iItemId])
                        _Locker[iItemId].Enter_Write();

                    
                    // JoinType_t                    
                    if (!_Ix_JoinType.ContainsKey(iItemId))
                        _Ix_JoinType.Add(iItemId, new Dictionary<eJoinType_t, Cash_Interface.CCash_Index<bxtblJoins>>());
                    
                    // Index entries are created on demand at each level before the line is
                    // appended.
                    if (!_Ix_JoinType[iItemId].ContainsKey(eJoinType))
                        _Ix_JoinType[iItemId].Add(eJoinType,new Cash_Interface.CCash_Index<bxtblJoins>());
                    
                    _Ix_JoinType[iItemId][eJoinType].LinePoiters.Add(L);

                    // LetfId
                    if (!_Ix_LeftId.ContainsKey(iItemId))
                        _Ix_LeftId.Add(iItemId, new Dictionary<int, Cash_Interface.CCash_Index<bxtblJoins>>());

                    if (!_Ix_LeftId[iItemId].ContainsKey(PK.Item2))
                        _Ix_LeftId[iItemId].Add(PK.Item2, new Cash_Interface.CCash_Index<bxtblJoins>());

                    _Ix_LeftId[iItemId][PK.Item2].LinePoiters.Add(L);

                    // RightId
                    if (!_Ix_RightId.ContainsKey(iItemId))
                        _Ix_RightId.Add(iItemId, new Dictionary<int, Cash_Interface.CCash_Index<bxtblJoins>>());

                    if (!_Ix_RightId[iItemId].ContainsKey(PK.Item3))
                        _Ix_RightId[iItemId].Add(PK.Item3, new Cash_Interface.CCash_Index<bxtblJoins>());

                    _Ix_RightId[iItemId][PK.Item3].LinePoiters.Add(L);
                }
                catch { }
                finally
                {
                    lock (_Locker[iItemId])
                        _Locker[iItemId].Exit_Write();
                }
            }
        }

        public List<bxtblJoins> Get(short iItemId)
        {
            return null;
        }

        /// <summary>
        /// Returns copies of all cached lines of one join type, loading or re-cleaning them first
        /// when needed; returns null if anything throws before the copy is made.
        /// </summary>
        public List<bxtblJoins> Get(short iItemId, EZCommon.eJoinType_t eJoinType) //TblJoin table
        {
            // Starts false, so a missing index entry, or an exception while checking, leads to a
            // refill.
            bool bClean = false;

            try
            {
                lock (_Locker)
                if (!_Locker.ContainsKey(iItemId))
                    _Locker.Add(iItemId, new Cash_Interface.CCash_Locker());

                lock (_Locker[iItemId])
                    _Locker[iItemId].Enter_Read();

                if (_Ix_JoinType.ContainsKey(iItemId) && _Ix_JoinType[iItemId].ContainsKey(eJoinType))
                {
                    // The type counts as clean only if its index is clean and every listed line
                    // is. For example, a clean index holding line A clean and line B dirty ends
                    // with bClean false and triggers a refill.
                    if (_Ix_JoinType[iItemId][eJoinType].bClean == false)
                        bClean = false;
                    else
                    {
                        bClean = true;
                        foreach (bxtblJoins L in _Ix_JoinType[iItemId][eJoinType].LinePoiters)
                        {
                            // The cast through object relies on the cached lines being
                            // CCash_xtblJoins instances that carry their own bClean flag.
                            if (((CCash_xtblJoins)(object)L).bClean == false)
                                bClean = false;
                        }
                    }
                }

            }
            catch { }
            finally
            {
                lock (_Locker[iItemId])
                    _Locker[iItemId].Exit_Read();
            }

            // The refill runs under the write lock; Clean(iItemId, eJoinType) either re-cleans
            // dirty lines or loads the whole type.
            if (bClean == false)
            { 
                try
                {
                    lock (_Locker[iItemId])
                        _Locker[iItemId].Enter_Write();

                    Clean(iItemId, eJoinType);
                }
                catch { }
                finally
                {
                    lock (_Locker[iItemId])
                        _Locker[iItemId].Exit_Write();
                }
            }

            // A fresh read lock is taken for the copy, with the locker ensured again in the same
            // way as above.
            try
            {
                lock (_Locker)
                if (!_Locker.ContainsKey(iItemId))
                    _Locker.Add(iItemId, new Cash_Interface.CCash_Locker());

                lock (_Locker[iItemId])
                    _Locker[iItemId].Enter_Read();

                // If the type's index entry is still missing after the refill, the indexer throws,
                // the catch absorbs it and the method falls through to return null.
                return Copy( _Ix_JoinType[iItemId][eJoinType].LinePoiters);
            }
            catch { }
            finally
            {
                lock (_Locker[iItemId])
                    _Locker[iItemId].Exit_Read();
            }

            return null;
        }

        /// <summary>
        /// Called from Get while the item's write lock is held. It fills or refreshes one join type
        /// for one item, using the index's bClean flag to choose between re-cleaning known lines
        /// and a full load.
        /// </summary>
        private void Clean(short iItemId, EZCommon.eJoinType_t eJoinType)
        {
            // Ensures the item's data map and the join-type index entry exist before either is
            // read below.
            if (!_Data.ContainsKey(iItemId))
                _Data.Add(iItemId, new Dictionary<Tuple<short, int, int>, bxtblJoins>());

            if (!_Ix_JoinType.ContainsKey(iItemId))
                _Ix_JoinType.Add(iItemId, new Dictionary<eJoinType_t, Cash_Interface.CCash_Index<bxtblJoins>>());

            if (!_Ix_JoinType[iItemId].ContainsKey(eJoinType))
                _Ix_JoinType[iItemId].Add(eJoinType, new Cash_Interface.CCash_Index<bxtblJoins>());

            // Primary ref
            if (_Ix_JoinType[iItemId][eJoinType].bClean == true)
            {
                // The type is already loaded, so only lines flagged dirty in _IsClean are
                // reloaded, one by one through Clean(iItemId, PK), with the key rebuilt from the
                // line's own fields.
                foreach (bxtblJoins L in _Ix_JoinType[iItemId][eJoinType].LinePoiters)
                {
                    Tuple<short, int, int> PK = new Tuple<short, int, int>( Convert.ToInt16(L.iJoinType), L.iLeftId ,L.iRightId);

                    if (_IsClean[iItemId][PK] == false)
                        Clean(iItemId, PK);
                }
            }
            else
            {
                // Full load: each row of the type is stored through base._Clean and its line
                // appended to all three indexes. For example, a row with iLeftId 10 and iRightId
                // 20 under join type 3 gets key (3, 10, 20) and lands under _Ix_LeftId[item][10]
                // and _Ix_RightId[item][20].
                foreach (DataRow dr in _DBInterface.dsTblJoin(iItemId, eJoinType).Tables[0].Rows)
                {                    
                    // The join type in the key comes from the argument, not from the row's
                    // iJoinType column.
                    Tuple<short, int, int> PK = new Tuple<short, int, int>( Convert.ToInt16( eJoinType), System.Convert.ToInt32(dr["iLeftId"]), System.Convert.ToInt32(dr["iRightId"]));
                    bxtblJoins L = base._Clean(iItemId, PK, dr);

                    // Secondary refs
                    // JoinType_t
                    if (!_Ix_JoinType.ContainsKey(iItemId))
                        _Ix_JoinType.Add(iItemId, new Dictionary<eJoinType_t, Cash_Interface.CCash_Index<bxtblJoins>>());

                    if (!_Ix_JoinType[iItemId].ContainsKey(eJoinType))
                        _Ix_JoinType[iItemId].Add(eJoinType, new Cash_Interface.CCash_Index<bxtblJoins>());

                    _Ix_JoinType[iItemId][eJoinType].LinePoiters.Add(L);

                    // LetfId
                    if (!_Ix_LeftId.ContainsKey(iItemId))
                        _Ix_LeftId.Add(iItemId, new Dictionary<int, Cash_Interface.CCash_Index<bxtblJoins>>());

                    if (!_Ix_LeftId[iItemId].ContainsKey(PK.Item2))
                        _Ix_LeftId[iItemId].Add(PK.Item2, new Cash_Interface.CCash_Index<bxtblJoins>());

                    _Ix_LeftId[iItemId][PK.Item2].LinePoiters.Add(L);

                    // RightId
                    if (!_Ix_RightId.ContainsKey(iItemId))
                        _Ix_RightId.Add(iItemId, new Dictionary<int, Cash_Interface.CCash_Index<bxtblJoins>>());

                    if (!_Ix_RightId[iItemId].ContainsKey(PK.Item3))
                        _Ix_RightId[iItemId].Add(PK.Item3, new Cash_Interface.CCash_Index<bxtblJoins>());

                    _Ix_RightId[iItemId][PK.Item3].LinePoiters.Add(L);
                }

                // Marked clean only after every row is indexed; an exception in the loop leaves
                // the flag false, so the next Get loads again.
                _Ix_JoinType[iItemId][eJoinType].bClean = true;
            }
        }

        /// <summary>
        /// Builds the same cache state as Clean(iItemId, eJoinType). Dirty lines of an
        /// already-loaded type are re-cleaned; otherwise every row of the type is read through
        /// dsTblJoin(iItemId, eJoinType) and indexed.
        /// </summary>
        private void Clean(short iItemId, EZCommon.eJoinType_t eJoinType, int iLeftId)
        {
            if (!_Data.ContainsKey(iItemId))
                _Data.Add(iItemId, new Dictionary<Tuple<short, int, int>, bxtblJoins>());

            if (!_Ix_JoinType.ContainsKey(iItemId))
                _Ix_JoinType.Add(iItemId, new Dictionary<eJoinType_t, Cash_Interface.CCash_Index<bxtblJoins>>());

            if (!_Ix_JoinType[iItemId].ContainsKey(eJoinType))
                _Ix_JoinType[iItemId].Add(eJoinType, new Cash_Interface.CCash_Index<bxtblJoins>());

            // Primary ref
            if (_Ix_JoinType[iItemId][eJoinType].bClean == true)
            {
                foreach (bxtblJoins L in _Ix_JoinType[iItemId][eJoinType].LinePoiters)
                {
                    Tuple<short, int, int> PK = new Tuple<short, int, int>(Convert.ToInt16(L.iJoinType), L.iLeftId, L.iRightId);

                    // As in the other overload, the key is rebuilt from the line's fields and only
                    // lines not marked clean are reloaded.
                    if (_IsClean[iItemId][PK] == false)
                        Clean(iItemId, PK);
                }
            }
            else
            {
                // Keys and index placement follow the same scheme as the overload above, with the
                // join type taken from the argument.
                foreach (DataRow dr in _DBInterface.dsTblJoin(iItemId, eJoinType).Tables[0].Rows)
                {
                    Tuple<short, int, int> PK = new Tuple<short, int, int>(Convert.ToInt16(eJoinType), System.Convert.ToInt32(dr["iLeftId"]), System.Convert.ToInt32(dr["iRightId"]));
                    bxtblJoins L = base._Clean(iItemId, PK, dr);

                    // Secondary refs
                    // JoinType_t
                    if (!_Ix_JoinType.ContainsKey(iItemId))
                        _Ix_JoinType.Add(iItemId, new Dictionary<eJoinType_t, Cash_Interface.CCash_Index<bxtblJoins>>());

                    if (!_Ix_JoinType[iItemId].ContainsKey(eJoinType))
                        _Ix_JoinType[iItemId].Add(eJoinType, new Cash_Interface.CCash_Index<bxtblJoins>());

                    _Ix_JoinType[iItemId][eJoinType].LinePoiters.Add(L);

                    // LetfId
                    if (!_Ix_LeftId.ContainsKey(iItemId))
                        _Ix_LeftId.Add(iItemId, new Dictionary<int, Cash_Interface.CCash_Index<bxtblJoins>>());

                    if (!_Ix_LeftId[iItemId].ContainsKey(PK.Item2))
                        _Ix_LeftId[iItemId].Add(PK.Item2, new Cash_Interface.CCash_Index<bxtblJoins>());

                    _Ix_LeftId[iItemId][PK.Item2].LinePoiters.Add(L);

                    // RightId
                    if (!_Ix_RightId.ContainsKey(iItemId))
                        _Ix_RightId.Add(iItemId, new Dictionary<int, Cash_Interface.CCash_Index<bxtblJoins>>());

                    if (!_Ix_RightId[iItemId].ContainsKey(PK.Item3))
                        _Ix_RightId[iItemId].Add(PK.Item3, new Cash_Interface.CCash_Index<bxtblJoins>());

                    _Ix_RightId[iItemId][PK.Item3].LinePoiters.Add(L);
                }

                // Set only after the loop, as in the other overload, so a failed load is retried
                // on the next Get.
                _Ix_JoinType[iItemId][eJoinType].bClean = true;
            }
        }        
    }
}
