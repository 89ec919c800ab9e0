/*
 * Turns a bxActivitiesTypes into an xActivitiesTypes by copying nine fields across in the second
 * constructor; the parameterless constructor leaves every field at its default.
 */
namespace EZCommon.Cash_Interface
{
    public class xActivitiesTypes : bxActivitiesTypes
    {
        public xActivitiesTypes()
        {
        }

        public xActivitiesTypes(bxActivitiesTypes ToCopy)
        {
            iItemId = ToCopy.iItemId;
            iActivityId = ToCopy.iActivityId;
            sDesc = ToCopy.sDesc;
            bActive = ToCopy.bActive;
            iDefaultCleanId = ToCopy.iDefaultCleanId;
            iDeptId = ToCopy.iDeptId;
            iQty = ToCopy.iQty;
            iSort = ToCopy.iSort;
            iType = ToCopy.iType;
        }
    }
}
