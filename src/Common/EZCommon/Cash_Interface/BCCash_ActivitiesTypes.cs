using System;
using System.Data;

namespace EZCommon.Cash_Interface
{
    /// <summary>
    /// Activity-type cache over the generic key/value table, keyed by the row's iActivityId
    /// converted to short.
    /// </summary>
    public abstract class BCCash_ActivitiesTypes : BCCash_KeyValueTbl<short, bxActivitiesTypes>
    {
        protected override short PK(DataRow dr)
        {
            return Convert.ToInt16(dr["iActivityId"]);
        }
    }
}
