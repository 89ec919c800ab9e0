/*
 * Data record for one monthly payment: index, amount, amount paid by the client, invoice key and
 * date.
 */
using System;

namespace EZCommon
{
    public class CResMonthlyPaymentLine
    {
        public int iPaymentIndex;
        public decimal cAmount;
        public decimal cPaid_ByClient;
        public int iInvoiceInternalKey;
        public DateTime dtDate;
    }
}
