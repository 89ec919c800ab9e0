using System;
using System.Collections.Generic;

namespace EZCommon.Cash_Interface
{
    /// <summary>
    /// Abstract cache contract for item records that returns one item, its sons, or the item
    /// together with its sons; MarkDirty also takes the parent item id.
    /// </summary>
    public abstract class BCCash_Items : BCCash_Table
    {
        public abstract void Clear(Int16 iItemId);

        public abstract void MarkDirty(Int16 iItemId, Int16 iParentItemId);

        public abstract bxItemx Get(Int16 iItemId);

        public abstract List<bxItemx> GetSons(Int16 iItemId);

        public abstract List<bxItemx> GetMe_n_Sons(Int16 iItemId);
    }
}
