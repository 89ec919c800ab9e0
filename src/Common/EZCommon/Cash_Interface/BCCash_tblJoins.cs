/*
 * Abstract cache for join rows, each linking a left id to a right id under an eJoinType_t, stored
 * per item and join type. Rows sit in a CCash_Node keyed by (type, left, right). The same rows are
 * also indexed by left id and by right id, each index holding its own clean flag. Lookups cover
 * one exact join, all joins for a left id, or a whole join type.
 */
using System;
using System.Collections.Generic;

namespace EZCommon.Cash_Interface
{
    public abstract class BCCash_tblJoins : BCCash_Table
    {
        protected bool _bTrustCash = true;
        protected Dictionary<short, CCash_Locker> _Locker = new Dictionary<short, CCash_Locker>();
        /// <summary>
        /// There is one node per item and join type, so its single bClean flag covers every row of
        /// that type.
        /// </summary>
        protected Dictionary<short, Dictionary<eJoinType_t, CCash_Node<Tuple<eJoinType_t, int, int>, bxtblJoins>>> _Data = new Dictionary<short, Dictionary<eJoinType_t, CCash_Node<Tuple<eJoinType_t, int, int>, bxtblJoins>>>();
        protected Dictionary<short, Dictionary<eJoinType_t, Dictionary<int, CCash_Index<bxtblJoins>>>> _Ix_LeftId = new Dictionary<short, Dictionary<eJoinType_t, Dictionary<int, CCash_Index<bxtblJoins>>>>();
        protected Dictionary<short, Dictionary<eJoinType_t, Dictionary<int, CCash_Index<bxtblJoins>>>> _Ix_RightId = new Dictionary<short, Dictionary<eJoinType_t, Dictionary<int, CCash_Index<bxtblJoins>>>>();

        public abstract bool MarkDirty(Int16 iItemId, eJoinType_t eJoinType, int iLeftId, int iRightId);

        public abstract void Clear(Int16 iItemId);

        public abstract bxtblJoins Get(Int16 iItemId, eJoinType_t eJoinType, int iLeftId, int iRightId);

        public abstract List<bxtblJoins> Get(Int16 iItemId, eJoinType_t eJoinType, int iLeftId);

        public abstract List<bxtblJoins> Get(Int16 iItemId, eJoinType_t eJoinType);
    }
}
