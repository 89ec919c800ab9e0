/*
 * Turns a bxSubItems into an xSubItems by assigning twenty-two fields from a source instance:
 * names, sort and quantity values, occupancy limits and booking flags.
 */
namespace EZCommon.Cash_Interface
{
    public class xSubItems : bxSubItems
    {
        public xSubItems()
        {
        }

        /// <summary>
        /// A null source throws NullReferenceException.
        /// </summary>
        public xSubItems(bxSubItems ToCopy)
        {
            iItemId = ToCopy.iItemId;
            iSubItemId = ToCopy.iSubItemId;
            sName = ToCopy.sName;
            sName_1 = ToCopy.sName_1;
            sResFormName = ToCopy.sResFormName;
            sColor = ToCopy.sColor;
            iItemBranchId = ToCopy.iItemBranchId;
            iQty = ToCopy.iQty;
            iSort = ToCopy.iSort;
            // The occupancy limits are copied without cross-checking, so a source whose iMaxAdults
            // is above iMaxPersons keeps that combination.
            iStandardPersons = ToCopy.iStandardPersons;
            iMaxAdults = ToCopy.iMaxAdults;
            iMaxChilds = ToCopy.iMaxChilds;
            iMaxInfants = ToCopy.iMaxInfants;
            iMaxPersons = ToCopy.iMaxPersons;
            iResFormDefaultAdults = ToCopy.iResFormDefaultAdults;
            iSIPriceMirror = ToCopy.iSIPriceMirror;
            bAllowOverBooking = ToCopy.bAllowOverBooking;
            bDorm = ToCopy.bDorm;
            bExcStat = ToCopy.bExcStat;
            bHide = ToCopy.bHide;
            bMngByBed = ToCopy.bMngByBed;
            cPropertyOwnerPercent = ToCopy.cPropertyOwnerPercent;
        }
    }
}
