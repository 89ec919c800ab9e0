using System;
using System.Data;

namespace EZCommon.Cash_Interface
{
    /// <summary>
    /// Treatment-type cache over the generic key/value table, keyed by the row's iTreatId as int.
    /// </summary>
    public abstract class BCCash_ActvTreatTypes : BCCash_KeyValueTbl<int, bxActvTreatTypes>
    {
        protected override int PK(DataRow dr)
        {
            return Convert.ToInt32(dr["iTreatId"]);
        }
    }
}
