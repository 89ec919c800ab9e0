using System;
using System.Data;

namespace EZCommon.Cash_Interface
{
    /// <summary>
    /// Service-worker cache over the generic key/value table, keyed by the row's iWorkerId as
    /// short.
    /// </summary>
    public abstract class BCCash_ServiceWorkers : BCCash_KeyValueTbl<short, bxServiceWorkers>
    {
        protected override short PK(DataRow dr)
        {
            return Convert.ToInt16(dr["iWorkerId"]);
        }
    }
}
