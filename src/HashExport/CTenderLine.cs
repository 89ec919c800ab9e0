/*
 * Holds one payment row of an invoice; CInvoiceHeader sums its cAmount for tax and direct
 * invoices.
 */
using System;
using System.Data;

namespace GalvaRix.HashExport
{
    class CTenderLine
    {
        public Int16 iItemId = 0;
        public Int16 iTenderId = 0;
        public decimal cAmount = 0;
        public string sDetails;
        public Int32 iInvoiceInternalKey = 0;
        public Int16 iCurrency = 0;
        public decimal cExchangeRate = 0;
        public Int16 iStatus = (Int16)eStatus.enNew;

        public CTenderLine()
        {

        }
        /// <summary>
        /// Every column is required, so a missing column or a DBNull value throws. Unlike
        /// CInvoiceLine.Fill, there are no fallback defaults.
        /// </summary>
        public void Fill(DataRowView dr)
        {
            iItemId = Convert.ToInt16(dr["iItemId"]);
            iInvoiceInternalKey = Convert.ToInt32(dr["iInvoiceInternalKey"]);
            iTenderId = Convert.ToInt16(dr["iTenderId"]);
            cAmount = Convert.ToDecimal(dr["cAmount"]);
            sDetails = Convert.ToString(dr["sDetails"]);
            iCurrency = Convert.ToInt16(dr["iCurrency"]);
            cExchangeRate = Convert.ToDecimal(dr["cExchangeRate"]);
        }
    }
}
