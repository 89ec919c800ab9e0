/*
 * Turns a bxServiceWorkers into an xServiceWorkers by copying nine fields, including iTreats and
 * sColor, in the second constructor; the other constructor sets nothing.
 */
namespace EZCommon.Cash_Interface
{
    public class xServiceWorkers : bxServiceWorkers
    {
        public xServiceWorkers()
        {
        }

        public xServiceWorkers(bxServiceWorkers ToCopy)
        {
            iItemId = ToCopy.iItemId;
            iWorkerId = ToCopy.iWorkerId;
            sName = ToCopy.sName;
            bActive = ToCopy.bActive;
            iWorkerType = ToCopy.iWorkerType;
            iTreats = ToCopy.iTreats;
            sColor = ToCopy.sColor;
            sEMailAdd = ToCopy.sEMailAdd;
            sTel1 = ToCopy.sTel1;
        }
    }
}
