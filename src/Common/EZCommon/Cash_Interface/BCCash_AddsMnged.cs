/*
 * Abstract cache for managed adds lines, with all state held per item id: a locker, the lines by
 * line id, and two indexes over them. Separate MarkDirty entry points take the changed values of
 * an order, of a reservation line or of an adds line. Reads are by single date or by year and
 * month.
 */
using System;
using System.Collections.Generic;

namespace EZCommon.Cash_Interface
{
    public abstract class BCCash_AddsMnged : BCCash_Table
    {
        protected Dictionary<short, CCash_Locker> _Locker = new Dictionary<short, CCash_Locker>();
        protected Dictionary<short, Dictionary<int, bxAddsMnged>> _Data = new Dictionary<short, Dictionary<int, bxAddsMnged>>();
        /// <summary>
        /// Per item, maps a date to the index of the lines stored under it.
        /// </summary>
        protected Dictionary<short, Dictionary<DateTime, CCash_Index<bxAddsMnged>>> _Ix_dtValue = new Dictionary<short, Dictionary<DateTime, CCash_Index<bxAddsMnged>>>();
        /// <summary>
        /// Per item, maps a (short, int) pair to the index of its lines.
        /// </summary>
        protected Dictionary<short, Dictionary<Tuple<short, int>, CCash_Index<bxAddsMnged>>> _Ix_Order = new Dictionary<short, Dictionary<Tuple<short, int>, CCash_Index<bxAddsMnged>>>();
        protected Dictionary<short, Dictionary<DateTime, bool>> _FirstTime = new Dictionary<short, Dictionary<DateTime, bool>>();

        public abstract List<bxAddsMnged> Get(short iItemId, DateTime dtValue);

        public abstract List<bxAddsMnged> Get(short iItemId, int iYear, int iMonth);

        public abstract void MarkDirty_Orders(short iItemId, int iOrderId, short iLineType, DateTime dtValue, short iStatus, int iClientId, bool bPaid, short iRoomStatus, int iFlag, short iAgentId);

        public abstract void MarkDirty_ResLines(short iItemId, int iLineId, int iOrderId, short iLineType, DateTime dtValue, short iLineStatus, int iClientId, short iRoomStatus);

        public abstract void MarkDirty_Adds(short iItemId, int iLineId, int iOrderId, short iLineType, short iLineStatus, int iReservationLineId, short iExtraId, DateTime dtValue);

        public abstract void Clear(short iItemId);
    }
}
