using System;
using System.Data;

namespace EZCommon.Cash_Interface
{
    /// <summary>
    /// User cache over the generic key/value table, keyed by iUserId as int.
    /// </summary>
    public abstract class BCCash_Users : BCCash_KeyValueTbl<int, bxUsers>
    {
        protected override int PK(DataRow dr)
        {
            return Convert.ToInt32(dr["iUserId"]);
        }
    }
}
