/*
 * Turns a bxItemx into an xItemx by copying fourteen fields in the second constructor; the ids,
 * type, status and flag codes and the contact text are kept exactly as they are.
 */
namespace EZCommon.Cash_Interface
{
    public class xItemx : bxItemx
    {
        public xItemx()
        {
        }

        /// <summary>
        /// A null source throws NullReferenceException on its first field read.
        /// </summary>
        public xItemx(bxItemx ToCopy)
        {
            iItemId = ToCopy.iItemId;
            iParentItemId = ToCopy.iParentItemId;
            iRealParentItemId = ToCopy.iRealParentItemId;
            iInvoiceItemId = ToCopy.iInvoiceItemId;
            iItemType = ToCopy.iItemType;
            iChainStatus = ToCopy.iChainStatus;
            iFlag = ToCopy.iFlag;
            iLicenseType = ToCopy.iLicenseType;
            sName = ToCopy.sName;
            sCityName = ToCopy.sCityName;
            sEmailAdd = ToCopy.sEmailAdd;
            sFax = ToCopy.sFax;
            sTel1 = ToCopy.sTel1;
            sTel2 = ToCopy.sTel2;
        }
    }
}
