/*
 * Generic per-item cache of database rows keyed by TKey, where each item id has its own
 * CCash_Locker. Get(iItemId, PK) tests the row's clean flag under a read lock. If the row is
 * missing or dirty, it reloads that row under a write lock, then returns the subclass's Copy of
 * the stored line. Get(iItemId) does the same for the item's whole list, which is kept in _All.
 * MarkDirty clears one flag and drops the list, and Clear empties every store of the item.
 * Subclasses supply the queries, NewLine, the row-to-line Clean and Copy.
 */
using System.Collections.Generic;
using System.Data;

namespace EZCommon.Cash_Interface
{
    public abstract class BCCash_KeyValueTbl<TKey, TLine> : BCCash_Table
    {
        protected Dictionary<short, CCash_Locker> _Locker = new Dictionary<short, CCash_Locker>();
        protected Dictionary<short, Dictionary<TKey, TLine>> _Data = new Dictionary<short, Dictionary<TKey, TLine>>();
        protected Dictionary<short, Dictionary<TKey, bool>> _IsClean = new Dictionary<short, Dictionary<TKey, bool>>();
        private Dictionary<short, List<TLine>> _All = new Dictionary<short, List<TLine>>();

        public abstract TLine NewLine(short iItemId, TKey PK);

        /// <summary>
        /// The base returns null, so unless a subclass overrides this, Get(iItemId) throws inside
        /// its try and returns null.
        /// </summary>
        protected virtual DataSet _ds(short iItemId)
        {
            return null;
        }

        protected abstract DataSet _ds(short iItemId, TKey PK);

        protected virtual TKey PK(DataRow dr)
        {
            return default(TKey);
        }

        protected abstract void Clean(ref TLine L, DataRow dr);

        protected abstract TLine Copy(TLine ToCopy);

        protected abstract List<TLine> Copy(List<TLine> lstToCopy);

        public virtual void Clear(short iItemId)
        {
            CCash_Locker Locker = GetLocker(iItemId);
            try
            {
                // Enter_Write locks this same object, so this lock is only re-entered briefly;
                // what keeps the body exclusive is the writer flag.
                lock (Locker) { Locker.Enter_Write(); }
                if (_Data.ContainsKey(iItemId)) { _Data[iItemId].Clear(); }
                if (_IsClean.ContainsKey(iItemId)) { _IsClean[iItemId].Clear(); }
                _All.Remove(iItemId);
            }
            finally { lock (Locker) { Locker.Exit_Write(); } }
        }

        public TLine Get(short iItemId, TKey PK)
        {
            bool bClean = false;
            CCash_Locker Locker = GetLocker(iItemId);
            try
            {
                lock (Locker) { Locker.Enter_Read(); }
                bClean = _IsClean.ContainsKey(iItemId) && _IsClean[iItemId].ContainsKey(PK) && _IsClean[iItemId][PK];
            }
            finally { lock (Locker) { Locker.Exit_Read(); } }
            // The read lock must be released first, because Enter_Write waits for the reader count
            // to reach zero. As a result, two threads can both reload the same row.
            if (!bClean)
            {
                // Failures in the query or in Clean are swallowed. If nothing was stored, the
                // lookup below throws, the exception is caught, and default(TLine) is returned.
                try { lock (Locker) { Locker.Enter_Write(); } Clean(iItemId, PK); }
                catch { }
                finally { lock (Locker) { Locker.Exit_Write(); } }
            }
            try
            {
                lock (Locker) { Locker.Enter_Read(); }
                return Copy(_Data[iItemId][PK]);
            }
            catch { }
            finally { lock (Locker) { Locker.Exit_Read(); } }
            return default(TLine);
        }

        public List<TLine> Get(short iItemId)
        {
            bool bClean = false;
            CCash_Locker Locker = GetLocker(iItemId);
            try
            {
                lock (Locker) { Locker.Enter_Read(); }
                bClean = _All.ContainsKey(iItemId);
            }
            finally { lock (Locker) { Locker.Exit_Read(); } }
            if (!bClean)
            {
                try
                {
                    lock (Locker) { Locker.Enter_Write(); }
                    List<TLine> lst = new List<TLine>();
                    foreach (DataRow dr in _ds(iItemId).Tables[0].Rows)
                    {
                        // Each row also refreshes the per-key store and its clean flag. For
                        // example, rows with keys 5, 7 and 9 leave those three lines both in
                        // _Data, marked clean, and in _All.
                        lst.Add(_Clean(iItemId, PK(dr), dr));
                    }
                    // Set only after every row succeeds, so a failed load leaves no list and the
                    // method returns null.
                    _All[iItemId] = lst;
                }
                catch { }
                finally { lock (Locker) { Locker.Exit_Write(); } }
            }
            try
            {
                lock (Locker) { Locker.Enter_Read(); }
                return Copy(_All[iItemId]);
            }
            catch { }
            finally { lock (Locker) { Locker.Exit_Read(); } }
            return null;
        }

        public void MarkDirty(short iItemId, TKey PK)
        {
            CCash_Locker Locker = GetLocker(iItemId);
            try
            {
                lock (Locker) { Locker.Enter_Write(); }
                if (_IsClean.ContainsKey(iItemId) && _IsClean[iItemId].ContainsKey(PK)) { _IsClean[iItemId][PK] = false; }
                // The whole list is dropped as well, since it may hold the changed row.
                _All.Remove(iItemId);
            }
            finally { lock (Locker) { Locker.Exit_Write(); } }
        }

        protected TLine Clean(short iItemId, TKey PK)
        {
            DataTable dtbl = _ds(iItemId, PK).Tables[0];
            return _Clean(iItemId, PK, dtbl.Rows.Count == 0 ? null : dtbl.Rows[0]);
        }

        protected TLine _Clean(short iItemId, TKey PK, DataRow dr)
        {
            if (!_Data.ContainsKey(iItemId)) { _Data.Add(iItemId, new Dictionary<TKey, TLine>()); }
            if (!_IsClean.ContainsKey(iItemId)) { _IsClean.Add(iItemId, new Dictionary<TKey, bool>()); }
            // A found row refills the cached line object in place; when no row is found, NewLine
            // builds a fresh one that replaces any old line.
            TLine L = (dr != null && _Data[iItemId].ContainsKey(PK)) ? _Data[iItemId][PK] : NewLine(iItemId, PK);
            Clean(ref L, dr);
            _Data[iItemId][PK] = L;
            // A key with no row is still marked clean, so it is not queried again until it is
            // marked dirty.
            _IsClean[iItemId][PK] = true;
            return L;
        }

        private CCash_Locker GetLocker(short iItemId)
        {
            // Creation happens under lock(_Locker), and Clear never removes lockers, so each item
            // id keeps a single locker.
            lock (_Locker)
            {
                if (!_Locker.ContainsKey(iItemId)) { _Locker.Add(iItemId, new CCash_Locker()); }
                return _Locker[iItemId];
            }
        }
    }
}
