/*
 * Client cache over the generic key/value table, holding bxClientLight lines keyed by iClientId as
 * int.
 */
using System;
using System.Data;

namespace EZCommon.Cash_Interface
{
    public abstract class BCCash_Clients : BCCash_KeyValueTbl<int, bxClientLight>
    {
        protected override int PK(DataRow dr)
        {
            return Convert.ToInt32(dr["iClientId"]);
        }
    }
}
