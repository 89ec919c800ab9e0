/*
 * Adds to bxUsers a copy constructor that assigns all eleven bxUsers fields from a source, so the
 * result matches the source field for field; the strings are shared references.
 */
namespace EZCommon.Cash_Interface
{
    public class xUsers : bxUsers
    {
        public xUsers()
        {
        }

        public xUsers(bxUsers ToCopy)
        {
            iItemId = ToCopy.iItemId;
            iUserId = ToCopy.iUserId;
            sUserName = ToCopy.sUserName;
            sFullName = ToCopy.sFullName;
            bActive = ToCopy.bActive;
            bMidaliaNewsLetter = ToCopy.bMidaliaNewsLetter;
            iBranchItemId = ToCopy.iBranchItemId;
            iPermission = ToCopy.iPermission;
            sEMailAdd = ToCopy.sEMailAdd;
            sTel1 = ToCopy.sTel1;
            sUserPwd = ToCopy.sUserPwd;
        }
    }
}
