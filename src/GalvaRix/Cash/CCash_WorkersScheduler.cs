/*
 * Caches worker-schedule rows from the database per item id. Each item has a map by line id and an
 * index that groups the same objects by the calendar date of their start. Get reloads what is out
 * of date and returns copies of the lines for a date. MarkDirty flags lines so that the next Get
 * reloads them, and moves them between date buckets when their date changed. Each item id has its
 * own CCash_Locker, created on demand while the _Locker dictionary itself is locked. Enter/Exit
 * pairs bracket every access to the maps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using EZCommon;
using EZCommon.Cash_Interface;

namespace GalvaRix.Cash
{
    public class CCash_WorkersScheduler : BCCash_WorkersScheduler
    {
        /// <summary>
        /// Source of the dsWorkersScheduler queries, both by single line id and by date.
        /// </summary>
        protected BCDBInterface _DBInterface;
        //[ItemId,[iLineId,xWorkersScheduler]]
        private Dictionary<short, Dictionary<int, bxWorkersScheduler>> _Data = new Dictionary<short, Dictionary<int, bxWorkersScheduler>>();
        //[ItemId,[dtDate, Index]
        private Dictionary<short, Dictionary<DateTime, CCash_Index<bxWorkersScheduler>>> _Ix_dtDate = new Dictionary<short, Dictionary<DateTime, CCash_Index<bxWorkersScheduler>>>();

        /// <summary>
        /// One locker per item id. Clear, Get and MarkDirty each add the locker if it is missing
        /// before locking it, so the finally blocks can index _Locker[iItemId] without a missing
        /// key.
        /// </summary>
        private Dictionary<short, CCash_Locker> _Locker = new Dictionary<short, CCash_Locker>();

        public CCash_WorkersScheduler(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }
        /// <summary>
        /// Empties both maps for the item but keeps their keys and the locker. With no date bucket
        /// left, the next Get for any date takes the Clean path and queries the database.
        /// Exceptions are swallowed.
        /// </summary>
        public override void Clear(short iItemId)
        {
            try
            {
                lock (_Locker) { if (!_Locker.ContainsKey(iItemId)) _Locker.Add(iItemId, new CCash_Locker()); }
                lock (_Locker[iItemId]) { _Locker[iItemId].Enter_Write(); }
                if (_Data.ContainsKey(iItemId))
                    _Data[iItemId].Clear();
                if (_Ix_dtDate.ContainsKey(iItemId))
                    _Ix_dtDate[iItemId].Clear();
            }
            catch { }
            finally { lock (_Locker[iItemId]) { _Locker[iItemId].Exit_Write(); } }

        }

        public override List<bxWorkersScheduler> Get(short iItemId, DateTime dtDate)
        {
            Boolean bValuesClean = false;
            // Round-tripping through ToShortDateString drops the time of day, so every index key
            // is midnight. For example, 14:30 on a day becomes 00:00 of that day.
            dtDate = Convert.ToDateTime(dtDate.ToShortDateString());
            try
            {
                lock (_Locker) { if (!_Locker.ContainsKey(iItemId)) _Locker.Add(iItemId, new CCash_Locker()); }

              lock (_Locker[iItemId]) { _Locker[iItemId].Enter_Read(); }

                if (_Ix_dtDate.ContainsKey(iItemId))
                    if (_Ix_dtDate[iItemId].ContainsKey(dtDate))
                    {
                        // A date counts as clean only if its bucket flag and every line in it are
                        // clean. One dirty line sends the whole call down the Clean path.
                        if (!_Ix_dtDate[iItemId][dtDate].bClean)
                            bValuesClean = false;
                        else
                        {
                            bValuesClean = true;
                            foreach (CCash_xWorkersScheduler L in _Ix_dtDate[iItemId][dtDate].LinePoiters)
                                if (!L.bClean) { bValuesClean = false; }
                        }
                    }


            }
            catch
            {
            }
            finally { lock (_Locker[iItemId]) { _Locker[iItemId].Exit_Read(); } }

            // Also reached when no bucket exists for the date. The read section is left before the
            // write section is entered.
            if (!bValuesClean)
                try
                {
                  lock (_Locker[iItemId]) { _Locker[iItemId].Enter_Write(); }

                    Clean(iItemId, dtDate);
                }
                catch
                {
                }
                finally { lock (_Locker[iItemId]) { _Locker[iItemId].Exit_Write(); } }

            try
            {
                lock (_Locker) { if (!_Locker.ContainsKey(iItemId)) _Locker.Add(iItemId, new CCash_Locker()); }

              lock (_Locker[iItemId]) { _Locker[iItemId].Enter_Read(); }

                // Copies are returned so callers cannot change cached objects. If the bucket is
                // still missing, the lookup throws, the exception is caught, and null is returned
                // below.
                return this.Copy(_Ix_dtDate[iItemId][dtDate].LinePoiters);

            }
            catch
            {
            }
            finally { lock (_Locker[iItemId]) { _Locker[iItemId].Exit_Read(); } }
            return null;
        }


        /// <summary>
        /// Works in a read phase that only gathers facts, followed by up to three write phases
        /// chosen from those facts.
        /// </summary>
        public override void MarkDirty(short iItemId, int iLineId, DateTime dtDate)
        {
            Boolean bInCash = false;
            DateTime dtPrev = Convert.ToDateTime(dtDate.ToShortDateString()); Boolean bIxClean = false; dtDate = Convert.ToDateTime(dtDate.ToShortDateString());
            try
            {
                lock (_Locker) { if (!_Locker.ContainsKey(iItemId)) _Locker.Add(iItemId, new CCash_Locker()); }

              lock (_Locker[iItemId]) { _Locker[iItemId].Enter_Read(); }

                // An item never loaded has nothing to mark. The return still runs the finally
                // block, so the read section is exited.
                if (!_Data.ContainsKey(iItemId)) return;
                if (_Data[iItemId].ContainsKey(iLineId))
                {
                    CCash_xWorkersScheduler L = (CCash_xWorkersScheduler)_Data[iItemId][iLineId];
                    // The cached start date is kept to detect that the line has moved to another
                    // date.
                    bInCash = true; dtPrev = Convert.ToDateTime(L.dtStart.ToShortDateString());
                }

                // An uncached line matters only when the target date's bucket is clean. A dirty
                // bucket is reloaded in full by the next Get anyway.
                if (!bInCash && _Ix_dtDate[iItemId].ContainsKey(dtDate))
                    bIxClean = _Ix_dtDate[iItemId][dtDate].bClean;
            }
            catch
            {
            }
            finally { lock (_Locker[iItemId]) { _Locker[iItemId].Exit_Read(); } }



            if (bInCash)
                try
                {
                  lock (_Locker[iItemId]) { _Locker[iItemId].Enter_Write(); }

                    ((CCash_xWorkersScheduler)_Data[iItemId][iLineId]).bClean = false;
                }
                catch
                {
                }
                finally { lock (_Locker[iItemId]) { _Locker[iItemId].Exit_Write(); } }



            if (bInCash && (dtPrev.ToShortDateString() != dtDate.ToShortDateString()))
                try
                {
                  lock (_Locker[iItemId]) { _Locker[iItemId].Enter_Write(); }

                    CCash_xWorkersScheduler L = (CCash_xWorkersScheduler)_Data[iItemId][iLineId];
                    Upd_Ix_dtDate(L, dtPrev, dtDate);
                }
                catch
                {
                }
                finally { lock (_Locker[iItemId]) { _Locker[iItemId].Exit_Write(); } }


            // Adds a placeholder marked dirty to the clean bucket. Get then sees a dirty line and
            // reloads just that line through Clean(iItemId, iLineId).
            if (!bInCash & bIxClean)
                try
                {
                  lock (_Locker[iItemId]) { _Locker[iItemId].Enter_Write(); }

                    CCash_xWorkersScheduler L = new CCash_xWorkersScheduler();
                    // The placeholder's dates are set to dtDate so it sits in that date's bucket
                    // until it is loaded.
                    L.iLineId = iLineId; L.bClean = false; L.dtStart = L.dtEnd = dtDate;
                    _Data[iItemId].Add(iLineId, L);
                    _Ix_dtDate[iItemId][dtDate].LinePoiters.Add(L);
                }
                catch
                {

                }
                finally { lock (_Locker[iItemId]) { _Locker[iItemId].Exit_Write(); } }

        }



        /// <summary>
        /// Queries one line. With no row, _Clean runs with null, which marks the line clean and
        /// leaves its previous field values unchanged.
        /// </summary>
        private void Clean(short iItemId, int iLineId)
        {
            System.Data.DataSet dtLine;
            dtLine = _DBInterface.dsWorkersScheduler(iItemId,iLineId);

            if (dtLine.Tables[0].Rows.Count == 0)
                _Clean(iItemId, iLineId, null);
            else
            {
                System.Data.DataRow dr;
                dr = dtLine.Tables[0].Rows[0];
                _Clean(iItemId, iLineId, dr);
            }
        }


        /// <summary>
        /// The caller holds the write section, as Get does. The bucket is created if missing and is
        /// always marked clean at the end.
        /// </summary>
        public void Clean(short iItemId, DateTime dtDate)
        {
            if (!_Ix_dtDate.ContainsKey(iItemId)) { _Ix_dtDate.Add(iItemId, new Dictionary<DateTime, CCash_Index<bxWorkersScheduler>>()); }

            if (!_Ix_dtDate[iItemId].ContainsKey(dtDate)) _Ix_dtDate[iItemId].Add(dtDate, new CCash_Index<bxWorkersScheduler>());
            if (_Ix_dtDate[iItemId][dtDate].bClean)
            {
                // ToList takes a snapshot because reloading a line can move it out of this same
                // list through Upd_Ix_dtDate.
                foreach (CCash_xWorkersScheduler L in _Ix_dtDate[iItemId][dtDate].LinePoiters.ToList())
                {
                    if (!L.bClean)
                        Clean(iItemId, L.iLineId);
                }


            }
            else //Re-Sync with Database
            {
                // Every row the database returns for the date is merged in. Lines already in the
                // bucket but not returned stay as they are.
                foreach (System.Data.DataRow dr in _DBInterface.dsWorkersScheduler(iItemId,dtDate).Tables[0].Rows)
                {
                  _Clean(iItemId, Convert.ToInt32(dr["iLineId"]), dr);
                }
            }
            _Ix_dtDate[iItemId][dtDate].bClean = true;

        }
        /// <summary>
        /// Merges one row into _Data, creating the entry if needed, then keeps the date index
        /// consistent with the line's new start date.
        /// </summary>
        private void _Clean(short iItemId, int iLineId, System.Data.DataRow dr)
        {
            CCash_xWorkersScheduler L = null;
            // 2001-01-01 is the date used wherever a date column is null.
            DateTime dtCurrDate; DateTime dtPrevDate = Convert.ToDateTime("2001-01-01"); Boolean bExists = false;

            if (!_Data.ContainsKey(iItemId)) { _Data.Add(iItemId, new Dictionary<int, bxWorkersScheduler>()); }

            if (_Data[iItemId].ContainsKey(iLineId))
            {
                L = (CCash_xWorkersScheduler)_Data[iItemId][iLineId];
                dtPrevDate = Convert.ToDateTime(L.dtStart.ToShortDateString());
                bExists = true;
            }
            else
            {
                L = new CCash_xWorkersScheduler();
                L.iItemId = iItemId;
                L.iLineId = iLineId;
                // New entries start inactive and dated today until the row overwrites them. With a
                // null row they keep these values.
                L.bActive = false; L.dtStart = L.dtEnd = System.DateTime.Today;
                _Data[iItemId].Add(iLineId, L);
            }

            Clean(ref L, dr);
            dtCurrDate = Convert.ToDateTime(L.dtStart.ToShortDateString());
            if (!_Ix_dtDate.ContainsKey(iItemId)) { _Ix_dtDate.Add(iItemId, new Dictionary<DateTime, CCash_Index<bxWorkersScheduler>>()); }

            if (!_Ix_dtDate[iItemId].ContainsKey(dtCurrDate)) _Ix_dtDate[iItemId].Add(dtCurrDate, new CCash_Index<bxWorkersScheduler>());
            // An existing line whose start date changed moves buckets. A new line is appended to
            // its bucket. An existing line with the same date stays where it is.
            if (bExists && dtPrevDate != dtCurrDate)
            {
                Upd_Ix_dtDate(L, dtPrevDate, dtCurrDate);
            }
            else
            {
                if (!bExists) _Ix_dtDate[iItemId][dtCurrDate].LinePoiters.Add(L);
            }


        }

        /// <summary>
        /// bClean is set first. If a conversion throws, it is reset to false, so fields already
        /// assigned stay and the line is reloaded on the next Get. Null columns map to bActive
        /// true, dates 2001-01-01 and ids 0.
        /// </summary>
        private void Clean(ref CCash_xWorkersScheduler L, System.Data.DataRow dr)
        {
            L.bClean = true;

            try
            {
                if (dr != null)
                {
                    {
                        L.bActive = dr.IsNull("bActive") ? true : Convert.ToBoolean(dr["bActive"]);
                        L.iItemId = Convert.ToInt16(dr["iItemId"]);
                        L.dtEnd = dr.IsNull("dtEnd") ? Convert.ToDateTime("2001-01-01") : Convert.ToDateTime(dr["dtEnd"]);
                        L.dtStart = dr.IsNull("dtStart") ? Convert.ToDateTime("2001-01-01") : Convert.ToDateTime(dr["dtStart"]);
                        L.iLineId = dr.IsNull("iLineId") ? Convert.ToInt32(0) : Convert.ToInt32(dr["iLineId"]);
                        L.iWorkerId = dr.IsNull("iWorkerId") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iWorkerId"]);


                    }
                }
            }
            catch (Exception) { L.bClean = false; }

        }

        private bxWorkersScheduler Copy(bxWorkersScheduler ToCopy)
        {
            return new xWorkersScheduler(ToCopy);
        }

        /// <summary>
        /// Builds a new list with one xWorkersScheduler constructed from each cached entry.
        /// </summary>
        private List<bxWorkersScheduler> Copy(List<bxWorkersScheduler> lstToCopy)
        {
            List<bxWorkersScheduler> lst = new List<bxWorkersScheduler>();
            foreach (bxWorkersScheduler ds in lstToCopy)
            { lst.Add(new xWorkersScheduler(ds)); }
            return lst;
        }


        #region Index Update
        /// <summary>
        /// Searches the old bucket linearly by iLineId and removes only the first match. It then
        /// adds L to the new bucket, creating that bucket if needed, unless the list already
        /// contains L.
        /// </summary>
        private void Upd_Ix_dtDate(CCash_xWorkersScheduler L, DateTime dtPrev, DateTime dtDate)
        {
            int iIx = -1;
            for (int i = 0; (i < _Ix_dtDate[L.iItemId][dtPrev].LinePoiters.Count) && (iIx == -1); i++)
            {
                if (((CCash_xWorkersScheduler)_Ix_dtDate[L.iItemId][dtPrev].LinePoiters[i]).iLineId == L.iLineId)
                    iIx = i;
            }
            if (iIx != -1) _Ix_dtDate[L.iItemId][dtPrev].LinePoiters.RemoveAt(iIx);
            if (!_Ix_dtDate[L.iItemId].ContainsKey(dtDate)) _Ix_dtDate[L.iItemId].Add(dtDate, new CCash_Index<bxWorkersScheduler>());
            if (!_Ix_dtDate[L.iItemId][dtDate].LinePoiters.Contains(L)) _Ix_dtDate[L.iItemId][dtDate].LinePoiters.Add(L);
        }
        #endregion


    }

}
