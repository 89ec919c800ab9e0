using System;
using System.Data;

namespace EZCommon.Cash_Interface
{
    /// <summary>
    /// Sub-item cache over the generic key/value table, keyed by iSubItemId converted to int.
    /// </summary>
    public abstract class BCCash_SubItems : BCCash_KeyValueTbl<int, bxSubItems>
    {
        protected override int PK(DataRow dr)
        {
            return Convert.ToInt32(dr["iSubItemId"]);
        }
    }
}
