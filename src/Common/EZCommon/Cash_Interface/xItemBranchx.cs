/*
 * Gives bxItemBranchx a derived form whose second constructor copies eight fields from a source
 * instance; iFlag is copied whole, with its bits unchanged.
 */
namespace EZCommon.Cash_Interface
{
    public class xItemBranchx : bxItemBranchx
    {
        public xItemBranchx()
        {
        }

        public xItemBranchx(bxItemBranchx ToCopy)
        {
            iItemId = ToCopy.iItemId;
            iItemBranchId = ToCopy.iItemBranchId;
            sName = ToCopy.sName;
            sCityName = ToCopy.sCityName;
            sTel1 = ToCopy.sTel1;
            sTel2 = ToCopy.sTel2;
            sFax = ToCopy.sFax;
            iFlag = ToCopy.iFlag;
        }
    }
}
