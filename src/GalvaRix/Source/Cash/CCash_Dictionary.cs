/*
 * Caches word translations, keyed by the (language, word) pair, and guards the cache with a
 * CCash_Locker taken from a per-item table. Get looks a word up under a read lock. If the entry is
 * missing or null, Get has the database translate the word under a write lock and then reads it
 * back under a read lock. MarkDirty nulls an entry so the next Get translates it again, and Clear
 * empties the whole cache. Errors inside each step are swallowed, and Get falls back to returning
 * the word itself.
 */
using System;
using System.Collections.Generic;

using EZCommon;
using EZCommon.Cash_Interface;

namespace GalvaRix.Cash
{
    public class CCash_Dictionary : BCCash_Dictionary
    {
        #region::Members
        #region::DB Interface
        private BCDBInterface _DBInterface;
        #endregion

        #region::Items
        /// <summary>
        /// Picks which entry of _Locker guards the cache; every method here uses this one value.
        /// </summary>
        private short iItemId;
        #endregion

        #region::_Locker
        /// <summary>
        /// מנע דריסת נתונים
        /// </summary>
        private Dictionary<short, CCash_Locker> _Locker = new Dictionary<short, CCash_Locker>();
        #endregion
        #endregion

        #region::CTR&DTR
        public CCash_Dictionary(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }
        #endregion

        public override void Clear()
        {
            try
            {
                // The outer lock on the table makes the check-and-add of the item's locker atomic,
                // so two threads cannot both add it.
                lock (_Locker)
                if (_Locker.ContainsKey(iItemId) == false)
                    _Locker.Add(iItemId, new CCash_Locker());
                lock (_Locker[iItemId])
                    _Locker[iItemId].Enter_Write();

                // _Data comes from the base class; clearing it drops every cached translation in
                // all languages.
                _Data.Clear();
            }
            catch
            {
            }
            finally
            {
                lock (_Locker[iItemId])
                    _Locker[iItemId].Exit_Write();
            }
        }

        public override string Get(eLang_t eLang, string sWord)
        {
            bool bP = false;

            try
            {
                lock (_Locker)
                if (_Locker.ContainsKey(iItemId) == false)
                    _Locker.Add(iItemId, new CCash_Locker());
                lock (_Locker[iItemId])
                    _Locker[iItemId].Enter_Read();

                // A key that is present but holds null counts as missing; MarkDirty relies on this
                // to force a reload.
                bP = _Data.ContainsKey(GetKey(eLang, sWord)) && _Data[GetKey(eLang, sWord)] != null;
                if (bP) return _Data[GetKey(eLang, sWord)];
            }
            catch
            {
            }
            finally
            {
                lock (_Locker[iItemId])
                    _Locker[iItemId].Exit_Read();
            }


            // The read lock is released before the write lock is taken, so another thread may fill
            // the same entry in between; Clean then just overwrites it.
            if (bP == false)
            {
                try
                {
                    lock (_Locker[iItemId])
                        _Locker[iItemId].Enter_Write();

                    Clean(eLang, sWord);
                }
                catch
                {
                }
                finally
                {
                    lock (_Locker[iItemId])
                        _Locker[iItemId].Exit_Write();
                }
            }


            try
            {
                lock (_Locker)
                if (_Locker.ContainsKey(iItemId) == false)
                    _Locker.Add(iItemId, new CCash_Locker());
                lock (_Locker[iItemId])
                    _Locker[iItemId].Enter_Read();

                // If the entry is still absent, for example because Clean threw, the indexer
                // throws, the catch swallows it and the method returns sWord unchanged.
                return _Data[GetKey(eLang, sWord)];
            }
            catch
            {
            }
            finally
            {
                lock (_Locker[iItemId])
                    _Locker[iItemId].Exit_Read();
            }

            return sWord;
        }

        public override void MarkDirty(eLang_t eLang, string sWord)
        {
            bool bEx = false;

            try
            {
                lock (_Locker)
                if (_Locker.ContainsKey(iItemId) == false)
                    _Locker.Add(iItemId, new CCash_Locker());
                lock (_Locker[iItemId])
                    _Locker[iItemId].Enter_Read();

                bEx = _Data.ContainsKey(GetKey(eLang, sWord));
            }
            catch
            {
            }
            finally
            {
                lock (_Locker[iItemId])
                    _Locker[iItemId].Exit_Read();
            }

            if (bEx)
            {
                try
                {
                    lock (_Locker[iItemId])
                        _Locker[iItemId].Enter_Write();

                    // The entry is nulled rather than removed, so the key stays and the null check
                    // in Get triggers a fresh translation.
                    _Data[GetKey(eLang, sWord)] = null;
                }
                catch
                {
                }
                finally
                {
                    lock (_Locker[iItemId])
                        _Locker[iItemId].Exit_Write();
                }
            }
        }
        #region::Cleaners & Copiers
        /// <summary>
        /// Translates sWord into eLang. If the result equals the input and eLang is not Hebrew, it
        /// asks for the Hebrew translation instead. Example: if (English, "Table") comes back as
        /// "Table", the Hebrew translation is stored under the English key. The entry is added or
        /// replaced.
        /// </summary>
        private void Clean(eLang_t eLang, string sWord)
        {
            string sWordInLang = _DBInterface.Translate(sWord, eLang);
            if (sWordInLang == sWord && eLang != eLang_t.langHebrew) sWordInLang = _DBInterface.Translate(sWord, eLang_t.langHebrew);
            if (_Data.ContainsKey(GetKey(eLang, sWord)) == false) _Data.Add(GetKey(eLang, sWord), sWordInLang);
            else _Data[GetKey(eLang, sWord)] = sWordInLang;
        }

        /// <summary>
        /// Tuple compares by value, so a fresh key built from the same language and word finds the
        /// existing entry.
        /// </summary>
        private Tuple<eLang_t, string> GetKey(eLang_t eLang, string sWord)
        {
            Tuple<eLang_t, string> key = new Tuple<eLang_t, string>(eLang, sWord);
            return key;
        }
        #endregion
    }
}
