using System;

namespace EZCommon.Cash_Interface
{
    /// <summary>
    /// Data record for one item, with its parent, real parent and invoice item ids, type, chain
    /// status, flags, license type and contact details.
    /// </summary>
    public class bxItemx
    {
        public Int16 iItemId;
        public Int16 iParentItemId;
        public Int16 iRealParentItemId;
        public Int16 iInvoiceItemId;
        public Int16 iItemType;
        public Int32 iChainStatus;
        public Int32 iFlag;
        public Int32 iLicenseType;
        public string sName;
        public string sCityName;
        public string sEmailAdd;
        public string sFax;
        public string sTel1;
        public string sTel2;
    }
}
