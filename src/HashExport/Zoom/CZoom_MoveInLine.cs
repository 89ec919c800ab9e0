/*
 * Formats one bookkeeping movement as a single fixed-width text record. Callers set the public
 * fields, and ToString writes them in a fixed order, each through CStr.Format with a field width
 * and fill character, with blank filler fields in between. The export parameters given to the
 * constructor supply the country currency and the currency list. These are used to name any
 * currency other than codes 0, 1 and 2.
 */
using System;
using EZCommon;


namespace GalvaRix.HashExport
{
    public class CZoom_MoveInLine : BCBookKeepingExport_MoveInLine
    {
        public int iInvoiceId = 0;
        public int iLineIndex = 0;
        public string sRef1;
        public string sRef2;
        public DateTime dtCreated;
        public DateTime dtValue;
        public string sAcc;
        public string sAccOposit;
        public string sProfitCenter;
        public Int16 iCurrency = 0;
        public decimal cAmount = 0;
        public decimal cExchangeRate = 0;
        public Int16 iCurrencyForiegn = 0;
        public decimal cAmountForiegn = 0;
        public eDeditCredit_t eDeditCredit;
        public string sRemark;
        public string sDetails;
        public Int16 iQty = 0;


        /// <summary>
        /// _Params is read only when a currency code other than 0, 1 or 2 reaches ToString.
        /// </summary>
        public CZoom_MoveInLine(CBookKeepingExportParams a_Params)
        {
            _Params = a_Params;
        }

        public override string ToString()
        {
            string sMsg = "";


            sMsg += CStr.Format(iInvoiceId,      8,  " ");
            sMsg += CStr.Format(iLineIndex,      3,  "0");
            sMsg += CStr.Format(" ", 3, " ");
            sMsg += CStr.Format(sRef1,           8,  " ");
            sMsg += CStr.Format(sRef1,           8,  " ");
            // The "/" in the format is the current culture's date separator, so the output depends
            // on culture; day, month and year each take two digits.
            sMsg += CStr.Format(dtCreated.ToString("dd/MM/yy"),   8,  " ");
            sMsg += CStr.Format(" ", 8, " ");
            sMsg += CStr.Format(dtValue.ToString("dd/MM/yy"),     8,  " ");
            sMsg += CStr.Format(sAcc,            16,  " ");
            sMsg += CStr.Format(sAccOposit,      16,  " ");
            sMsg += CStr.Format(" ", 16, " ");
            sMsg += CStr.Format(sProfitCenter == null ? "" : sProfitCenter, 16, " ");

            sMsg += CStr.Format(cAmount.ToString(), 13,  " ");
            // The foreign amount and rate go here only when either currency code is 1, and "0"
            // otherwise. The next two fields repeat them unconditionally.
            sMsg += CStr.Format(iCurrency == 1 || iCurrencyForiegn == 1 ? cAmountForiegn.ToString() : "0", 13, " ");

            sMsg += CStr.Format(iCurrency == 1 || iCurrencyForiegn == 1 ?  cExchangeRate.ToString()    : "0", 10, " ");

			sMsg += CStr.Format(cAmountForiegn.ToString(), 13, " ");
            sMsg += CStr.Format(cExchangeRate.ToString(), 10, " ");


            // Currency mark: blank when both codes are 0, "$" when either is 1 and "EUR" when
            // either is 2. Otherwise it is the short description of whichever code differs from
            // the country currency, with iCurrency checked first; if both match it, the mark stays
            // empty.
            string sCurrency = "";
            if (iCurrency == 0 && iCurrencyForiegn == 0)
            {
                sCurrency = " ";
			}
            else if (iCurrency > 0 || iCurrencyForiegn > 0 ) 
            {
                if (iCurrency == 1 || iCurrencyForiegn == 1)
                {
                    sCurrency = "$";
				}
                else if (iCurrency == 2 || iCurrencyForiegn == 2) 
                {
                    sCurrency = "EUR";
				}
				else if (iCurrency != _Params.iCountryCurrency) 
                {
                    sCurrency = _Params.CurrencyList[iCurrency].sShortDesc;
				}
                else if (iCurrencyForiegn != _Params.iCountryCurrency)
                {
                    sCurrency = _Params.CurrencyList[iCurrencyForiegn].sShortDesc;
				}
			}

            sMsg += CStr.Format(sCurrency, 3, " ");
            // Any value other than Debit is written as "C".
            sMsg += CStr.Format(eDeditCredit == eDeditCredit_t.Debit ? "D" : "C", 1, " ");
            sMsg += CStr.Format("EZGO", 8, " ");
            sMsg += CStr.Format(CStr.ReverseHeb(sRemark), 32, " ");

            sMsg += CStr.Format(" ",8, " ");
            sMsg += CStr.Format(" ", 8, " ");
            sMsg += CStr.Format(" ", 8, " ");
            sMsg += CStr.Format(" ", 8, " ");



			sMsg += CStr.Format(CStr.ReverseHeb(sDetails == null ? "" : sDetails), 24, " ");
            sMsg += CStr.Format(" ", 16, " ");
            sMsg += CStr.Format(" ", 16, " ");
            sMsg += CStr.Format(" ", 16, " ");
            sMsg += CStr.Format(" ", 16, " ");
            // A quantity of 0 is written as 1.
            sMsg += CStr.Format(iQty == 0 ? "1" : iQty.ToString(), 13, " ");
            sMsg += CStr.Format(" ", 13, " ");
            sMsg += CStr.Format(" ", 13, " ");
            sMsg += CStr.Format(" ", 10, " ");
            sMsg += CStr.Format(" ", 3, " ");
            sMsg += CStr.Format(" ", 20, " ");
            sMsg += CStr.Format(" ", 24, " ");
            sMsg += CStr.Format(" ", 16, " ");
            sMsg += CStr.Format(" ", 6, " ");
            sMsg += CStr.Format(" ", 1, " ");
            sMsg += CStr.Format("0", 5, "0");
            return sMsg;
        }
    }
}
