using System;
using System.Data;

namespace EZCommon.Cash_Interface
{
    /// <summary>
    /// Parameter cache over the generic key/value table, keyed by the row's sParam string, with
    /// string and date readers.
    /// </summary>
    public abstract class BCCash_Params : BCCash_KeyValueTbl<string, bxParams>
    {
        public abstract string GetParam(short iItemId, string PK);

        public abstract DateTime GetdtParam(short iItemId, string PK);

        protected override DataSet _ds(short iItemId)
        {
            // Loading all params reuses the single-key query, passing an empty key.
            return _ds(iItemId, "");
        }

        protected override string PK(DataRow dr)
        {
            return dr["sParam"].ToString();
        }
    }
}
