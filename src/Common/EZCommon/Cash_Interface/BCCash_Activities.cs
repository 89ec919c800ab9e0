/*
 * Abstract cache contract for an item's activity lines, read singly by adds line and index, as a
 * list by adds line, or by date. The MarkDirty overloads take a DataTable, a list of (adds line,
 * index, date) tuples, or one key, and return a Boolean.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace EZCommon.Cash_Interface
{
    public abstract class BCCash_Activities : BCCash_Table
    {
        public abstract void Clear(short iItemId);

        public abstract bxActivities Get(short iItemId, int iAddsLineId, short iIndex);

        public abstract List<bxActivities> Get(short iItemId, int iAddsLineId);

        public abstract List<bxActivities> Get(short iItemId, DateTime dtDate);

        public abstract Boolean MarkDirty(DataTable tbl);

        public abstract Boolean MarkDirty(short iItemId, List<Tuple<int, short, DateTime>> lst);

        public abstract Boolean MarkDirty(short iItemId, int iAddsLineId, Int16 iIndex, DateTime dtDate);
    }
}
