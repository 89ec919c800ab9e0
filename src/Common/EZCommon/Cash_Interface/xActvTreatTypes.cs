/*
 * Turns a bxActvTreatTypes into an xActvTreatTypes by assigning six fields from it; the
 * parameterless constructor sets nothing.
 */
namespace EZCommon.Cash_Interface
{
    public class xActvTreatTypes : bxActvTreatTypes
    {
        public xActvTreatTypes()
        {
        }

        public xActvTreatTypes(bxActvTreatTypes ToCopy)
        {
            iItemId = ToCopy.iItemId;
            iTreatId = ToCopy.iTreatId;
            sDesc = ToCopy.sDesc;
            sColor = ToCopy.sColor;
            bActive = ToCopy.bActive;
            iDeptId = ToCopy.iDeptId;
        }
    }
}
