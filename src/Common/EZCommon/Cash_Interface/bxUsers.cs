/*
 * Plain data record for a user account made of public fields and no logic; xUsers copies every one
 * of these fields in its copy constructor.
 */
using System;

namespace EZCommon.Cash_Interface
{
    public class bxUsers
    {
        public Int16 iItemId;
        public Int32 iUserId;
        public string sUserName;
        public string sFullName;
        public bool bActive;
        public bool bMidaliaNewsLetter;
        public Int16 iBranchItemId;
        public Int16 iPermission;
        public string sEMailAdd;
        public string sTel1;
        public string sUserPwd;
    }
}
