using System;

namespace EZCommon.Cash_Interface
{
    /// <summary>
    /// Data record for one branch of an item; its id is a byte, while the cache key is a short.
    /// </summary>
    public class bxItemBranchx
    {
        public Int16 iItemId;
        public byte iItemBranchId;
        public string sName;
        public string sCityName;
        public string sTel1;
        public string sTel2;
        public string sFax;
        public Int32 iFlag;
    }
}
