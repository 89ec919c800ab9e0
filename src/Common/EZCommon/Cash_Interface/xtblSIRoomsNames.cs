/*
 * Turns a bxtblSIRoomsNames into an xtblSIRoomsNames; the second constructor copies all seventeen
 * base fields, so both objects hold equal values until one of them is changed.
 */
namespace EZCommon.Cash_Interface
{
    public class xtblSIRoomsNames : bxtblSIRoomsNames
    {
        public xtblSIRoomsNames()
        {
        }

        /// <summary>
        /// A null ToCopy throws NullReferenceException; the decimal fee and percent values and the
        /// three dates pass through unchanged.
        /// </summary>
        public xtblSIRoomsNames(bxtblSIRoomsNames ToCopy)
        {
            iItemId = ToCopy.iItemId;
            iRoomId = ToCopy.iRoomId;
            sRoomName = ToCopy.sRoomName;
            iSubItemId = ToCopy.iSubItemId;
            iLineId = ToCopy.iLineId;
            iCategories = ToCopy.iCategories;
            iSonRoomId = ToCopy.iSonRoomId;
            iSort = ToCopy.iSort;
            iBlockSort = ToCopy.iBlockSort;
            iCleanId = ToCopy.iCleanId;
            bClean = ToCopy.bClean;
            bOOO = ToCopy.bOOO;
            cManagementFee = ToCopy.cManagementFee;
            cPropertyOwnerPercent = ToCopy.cPropertyOwnerPercent;
            dtCleanDate = ToCopy.dtCleanDate;
            dtCreated = ToCopy.dtCreated;
            dtEnd = ToCopy.dtEnd;
        }
    }
}
