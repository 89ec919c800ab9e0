/*
 * Turns a bxClientLight into an xClientLight by copying ten fields, from the ids and name through
 * contact text, flags and eLang; the empty constructor leaves all of them at their defaults.
 */
namespace EZCommon.Cash_Interface
{
    public class xClientLight : bxClientLight
    {
        public xClientLight()
        {
        }

        public xClientLight(bxClientLight ToCopy)
        {
            iItemId = ToCopy.iItemId;
            iClientId = ToCopy.iClientId;
            sFullName = ToCopy.sFullName;
            sAddress = ToCopy.sAddress;
            sID = ToCopy.sID;
            sTel1 = ToCopy.sTel1;
            sHashClientId = ToCopy.sHashClientId;
            bClientNoVat = ToCopy.bClientNoVat;
            bVIP = ToCopy.bVIP;
            eLang = ToCopy.eLang;
        }
    }
}
