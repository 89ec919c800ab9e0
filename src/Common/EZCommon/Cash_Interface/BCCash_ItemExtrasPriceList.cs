using System;
using System.Data;

namespace EZCommon.Cash_Interface
{
    /// <summary>
    /// Extras price-list cache over the generic key/value table, keyed by the row's iExtraId as
    /// int.
    /// </summary>
    public abstract class BCCash_ItemExtrasPriceList : BCCash_KeyValueTbl<int, bxItemExtrasPriceList>
    {
        protected override int PK(DataRow dr)
        {
            return Convert.ToInt32(dr["iExtraId"]);
        }
    }
}
