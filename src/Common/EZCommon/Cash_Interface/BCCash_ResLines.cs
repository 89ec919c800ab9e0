using System;
using System.Collections.Generic;

namespace EZCommon.Cash_Interface
{
    /// <summary>
    /// Abstract cache contract for an item's reservation lines, read by line id, by order and line
    /// type, or by date range. MarkDirty works either by order or by one line with its status and
    /// dates, and Clean takes a date range.
    /// </summary>
    public abstract class BCCash_ResLines : BCCash_Table
    {
        public abstract void Clear(Int16 iItemId);

        public abstract bxReservations Get(Int16 iItemId, int iLineId);

        public abstract List<bxReservations> Get(Int16 iItemId, Int32 iOrderId, Int16 iLineType);

        public abstract List<bxReservations> Get(Int16 iItemId, DateTime dtStart, DateTime dtEnd);

        public abstract void MarkDirty(Int16 iItemId, Int32 iOrderId, Int16 iLineType);

        public abstract void MarkDirty(Int16 iItemId, Int32 iLineId, Int16 iLineStatus, DateTime dtStart, DateTime dtEnd);

        public abstract void Clean(Int16 iItemId, DateTime dtStart, DateTime dtEnd);
    }
}
