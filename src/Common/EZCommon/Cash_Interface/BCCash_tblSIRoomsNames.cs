/*
 * Keys each cached rooms-names row by its iRoomId column, converted to short.
 */
using System;
using System.Data;

namespace EZCommon.Cash_Interface
{
    public abstract class BCCash_tblSIRoomsNames : BCCash_KeyValueTbl<short, bxtblSIRoomsNames>
    {
        protected override short PK(DataRow dr)
        {
            return Convert.ToInt16(dr["iRoomId"]);
        }
    }
}
