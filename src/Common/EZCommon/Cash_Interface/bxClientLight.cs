using System;

namespace EZCommon.Cash_Interface
{
    /// <summary>
    /// Reduced client record for the client cache, with name, address, ID, phone, sHashClientId,
    /// VAT and VIP flags, and language.
    /// </summary>
    public class bxClientLight
    {
        public Int16 iItemId;
        public Int32 iClientId;
        public string sFullName;
        public string sAddress;
        public string sID;
        public string sTel1;
        public string sHashClientId;
        public bool bClientNoVat;
        public bool bVIP;
        public eLang_t eLang;
    }
}
