using System;

namespace EZCommon.Cash_Interface
{
    /// <summary>
    /// Data record for one service worker of an item, cached by BCCash_ServiceWorkers under
    /// iWorkerId, with type, treatments value and contact fields.
    /// </summary>
    public class bxServiceWorkers
    {
        public Int16 iItemId;
        public Int16 iWorkerId;
        public string sName;
        public bool bActive;
        public Int16 iWorkerType;
        public Int32 iTreats;
        public string sColor;
        public string sEMailAdd;
        public string sTel1;
    }
}
