/*
 * Carries one kitchen remark for a date, order and client, with the client's full name. The full
 * constructor sets all five fields; the empty one leaves them at their defaults.
 */
using System;

namespace GalvaRix
{
    public class CKitchenRemark
    {
        public DateTime dtDate;
        public Int32 iOrderId;
        public Int32 iClientId;
        public String sFullName;
        public string sRemark;

        public CKitchenRemark()
        {
        }

        public CKitchenRemark(DateTime a_dtDate, Int32 a_iOrderId, Int32 a_iClientId, String a_sFullName, string a_sRemark)
        {
            dtDate = a_dtDate;
            iOrderId = a_iOrderId;
            iClientId = a_iClientId;
            sFullName = a_sFullName;
            sRemark = a_sRemark;
        }
    }
}
