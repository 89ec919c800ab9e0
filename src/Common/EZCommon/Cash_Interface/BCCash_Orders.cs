using System;
using System.Collections.Generic;

namespace EZCommon.Cash_Interface
{
    /// <summary>
    /// Abstract cache contract for an item's orders, keyed by order id and line type, with lookups
    /// for one date or a date range; MarkDirty also receives the order's date.
    /// </summary>
    public abstract class BCCash_Orders : BCCash_Table
    {
        public abstract void Clear(short iItemId);

        public abstract bxOrders Get(short iItemId, int iOrderId, short iLineType);

        public abstract List<bxOrders> Get(short iItemId, DateTime dtStart, DateTime dtEnd);

        public abstract List<bxOrders> Get(short iItemId, DateTime dtValue);

        public abstract void MarkDirty(short iItemId, int iOrderId, short iLineType, DateTime dtValue);
    }
}
