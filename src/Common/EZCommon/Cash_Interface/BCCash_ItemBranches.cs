using System;
using System.Data;

namespace EZCommon.Cash_Interface
{
    /// <summary>
    /// Item-branch cache over the generic key/value table, keyed by iItemBranchId converted to
    /// short.
    /// </summary>
    public abstract class BCCash_ItemBranches : BCCash_KeyValueTbl<short, bxItemBranchx>
    {
        protected override short PK(DataRow dr)
        {
            return Convert.ToInt16(dr["iItemBranchId"]);
        }
    }
}
