/*
 * Holds one bookkeeping move line and turns it into a single fixed-width text record, where each
 * field is padded by CStr.Format to its own width and placed in a set order. The constructor keeps
 * the export parameters, and ToString reads their bReverseHeb flag to decide whether Hebrew text
 * is reversed. Dup copies every field declared here from another line, so a caller can build a
 * variant of an existing line. Dup does not touch _Params, which stays the one this instance got
 * from its constructor.
 */
using System;
using EZCommon;

#pragma warning disable CS8600
#pragma warning disable CS8602
#pragma warning disable CS8619
#pragma warning disable CS8625
namespace GalvaRix.HashExport
{
    internal class CBosaNova_MoveInLine : BCBookKeepingExport_MoveInLine
    {
        #region Data member objects

        public eBosaNovaLineType_t eLineType;//asis
        public int iInvoiceId = 0;//asis
        public Int16 iInvoiceType = 0;//asis
        public int iLineIndex = 0;
        public string sRef1;//asis
        public string sRef2;//asis
        public string sVatCode = "";
        public string sYaadTamhiri = "";
        public string sUsr = "";
        public string sFactory = "";// BranchCode//asis
        public DateTime dtCreated = default(DateTime);//asis
        public DateTime dtValue = default(DateTime);//asis
        public string sAcc;//asis
        public string sAccOposit;//asis
        /// <summary>
        /// Chooses the two-digit currency code that ToString writes, and together with
        /// iCurrencyForiegn decides whether the foreign amount is written.
        /// </summary>
        public Int16 iCurrency = 0;//asis

        public decimal cAmount = 0;//asis
        public decimal cVat = 0;
        public decimal cExchangeRate = 0;//asis

        public Int16 iCurrencyForiegn = 0;//asis
        public decimal cAmountForiegn = 0;//asis

        /// <summary>
        /// Only Credit is checked by ToString; any other value is written as the non-credit marker.
        /// </summary>
        public eDeditCredit_t eDeditCredit;//asis
        public string sRemark;//asis

        public string sDetails;//asis
        public Int16 iQty = 0;
        public Int16 iTenderId = 0;
        public Int16 iCCType = 0;
        public string sCheckBank = "";
        public string sCheckBranch = "";
        public string sCheckAcc = "";
        public string sCheckNo = "";
        public string sBankTrans = "";

        #endregion Data member objects

        #region method implemantaion

        /// <summary>
        /// ToString reads _Params.bReverseHeb, so a null argument leads to a NullReferenceException
        /// once the line is formatted.
        /// </summary>
        public CBosaNova_MoveInLine(CBookKeepingExportParams a_Params)
        { _Params = a_Params; }

        /// <summary>
        /// Assigns the fields one by one; a field added to the class must also be added here, or
        /// copies keep its default value.
        /// </summary>
        public void Dup(CBosaNova_MoveInLine Source)
        {
            eLineType = Source.eLineType;
            iInvoiceId = Source.iInvoiceId;
            iInvoiceType = Source.iInvoiceType;
            iLineIndex = Source.iLineIndex;
            sRef1 = Source.sRef1;
            sRef2 = Source.sRef2;
            dtCreated = Source.dtCreated;
            dtValue = Source.dtValue;
            sAcc = Source.sAcc;
            sAccOposit = Source.sAccOposit;
            iCurrency = Source.iCurrency;
            cAmount = Source.cAmount;
            cVat = Source.cVat;
            cExchangeRate = Source.cExchangeRate;
            iCurrencyForiegn = Source.iCurrencyForiegn;
            cAmountForiegn = Source.cAmountForiegn;
            eDeditCredit = Source.eDeditCredit;
            sRemark = Source.sRemark;
            sDetails = Source.sDetails;
            iQty = Source.iQty;
            sVatCode = Source.sVatCode;
            sYaadTamhiri = Source.sYaadTamhiri;
            sUsr = Source.sUsr;
            sFactory = Source.sFactory;
            iTenderId = Source.iTenderId;
            iCCType = Source.iCCType;
            sCheckBank = Source.sCheckBank;
            sCheckBranch = Source.sCheckBranch;
            sCheckAcc = Source.sCheckAcc;
            sCheckNo = Source.sCheckNo;
            sBankTrans = Source.sBankTrans;
        }

       
        /// <summary>
        /// The output is positional: changing any width or the order of any step shifts every later
        /// column in the record.
        /// </summary>
        public override string ToString()
        {
            string sOut = "";
            sOut += CStr.Format("", 1, " ");
            sOut += CStr.Format(sUsr, 3, " ");
            sOut += CStr.Format(sFactory, 2, "0");
            sOut += CStr.Format("99", 2, " ");//Dept

            // The month and two-digit year of the creation date fill the period columns, and the
            // full ddMMyy date follows later.
            sOut += CStr.Format(dtCreated.ToString("MM"), 2, " ");
            sOut += CStr.Format(dtCreated.ToString("yy"), 2, " ");

            sOut += CStr.Format("1", 4, "0");//Book
            sOut += CStr.Format(iLineIndex, 3, "0");
            sOut += CStr.Format(sAcc, 10, "0");
            sOut += CStr.Format(sAccOposit, 10, "0");
            sOut += CStr.Format("", 3, " ");//AccCatalog
            sOut += CStr.Format(iInvoiceId.ToString(), 6, "0", true);
            sOut += CStr.Format("", 2, " ");
            sOut += CStr.Format(dtCreated.ToString("ddMMyy"), 6, " ");
            // The details are reversed before padding when the parameters ask for it, then fitted
            // to 20 characters.
            sOut += CStr.Format(_Params.bReverseHeb  ? CStr.ReverseHeb(sDetails) : sDetails, 20, " ", true);
            sOut += CStr.Format(eDeditCredit == eDeditCredit_t.Credit ? "ז" : "ח", 1, " ");
            sOut += CStr.Format(_Params.bReverseHeb ? CStr.ReverseHeb(sVatCode) : sVatCode, 2, " ");

            // A non-negative amount gets an explicit "+" and a width of 9, while a negative one
            // gets a width of 10 and no "+". This keeps the column at ten characters, e.g. +12.50
            // as "+" plus 9 characters, or -12.50 in 10.
            int iLenOfAmount = cAmount < 0 ? 10 : 9;
            sOut += (cAmount >= 0 ? "+" : "");
            CStr.Format(cAmount, iLenOfAmount, 2);
            sOut += CStr.Format(cAmount, iLenOfAmount, 2);//AmountForiegn
            sOut += CStr.Format(sYaadTamhiri, 5, " ");

            // Uses the same sign rule for quantity, with a total of eight characters.
            int iLenOfQty = iQty < 0 ? 8 : 7;
            sOut += (iQty >= 0 ? "+" : "") + CStr.Format(Convert.ToDecimal(iQty), iLenOfQty, 2);

            int iLenOfRate = cAmount < 0 ? 8 : 7;
            sOut += (cAmount >= 0 ? "+" : "") + CStr.Format(Convert.ToDecimal(0), iLenOfRate, 2);

            string sDubg = "";
            // The foreign amount is written only when either currency code is positive. With both
            // at 0, the column gets "+" and a zero padded to 9.
            decimal dc = iCurrency > 0 || iCurrencyForiegn > 0 ? cAmountForiegn : Convert.ToDecimal(0);
            iLenOfAmount = dc < 0 ? 10 : 9;
            sOut += (dc >= 0 ? "+" : "");
            sDubg = CStr.Format(dc, iLenOfAmount, 2);
            sOut += sDubg;

            // VAT follows the same sign and width rule as the amount.
            iLenOfAmount = cVat < 0 ? 10 : 9;
            sOut += (cVat >= 0 ? "+" : "") + CStr.Format(cVat, iLenOfAmount, 2);

            sOut += CStr.Format(" ", 6, " ");//CaseType
            sOut += CStr.Format(" ", 1, " ");//AccEntity

            sOut += CStr.Format(dtValue.ToString("ddMMyy"), 6, " ");
            sOut += CStr.Format("0", 5, "0");
            sOut += CStr.Format(" ", 1, " ");
            sOut += CStr.Format(" ", 13 , " ");// Details
            sOut += CStr.Format(" ", 1, " ");// PMandatoryReport
            sOut += CStr.Format(" ", 3, " ");// EntityInfo
            sOut += CStr.Format("0", 10, "0");
            // This fixed two-letter code is reversed under the same flag as the details, so all
            // Hebrew text in the record is oriented the same way.
            sOut += CStr.Format(_Params.bReverseHeb ? CStr.ReverseHeb("אר") : "אר" , 2, " ");
            // Currency 0 maps to "40" and 1 maps to "50"; any other value, negatives included,
            // maps to "65".
            sOut += CStr.Format(iCurrency == 0 ? "40" : iCurrency == 1 ? "50" : "65", 2, "0");
            sOut += CStr.Format(iInvoiceType.ToString(), 5, "0");
            // The second reference fills the slot marked as the invoice number.
            sOut += CStr.Format(sRef2, 5, " ");//InvoiceNO
            sOut += CStr.Format("", 1, " ");// IsShipment
            sOut += CStr.Format("", 1, " ");// WorkerCode
            sOut += CStr.Format("", 1, " ");// State
            sOut += CStr.Format("", 15, " ");// Comment

            sOut += CStr.Format(sCheckBank, 2, " ");// CheckBank
            sOut += CStr.Format(sCheckBranch, 3, " ");// CheckBranch
            sOut += CStr.Format(sCheckAcc, 9, " ");// CheckAccount
            // For tender id 4, the bank transfer reference takes this six-character slot; for any
            // other tender, the check number does.
            sOut += CStr.Format(iTenderId == 4 ? sBankTrans : sCheckNo, 6, " ");

            sOut += CStr.Format((int)iTenderId, 1, " ");
            sOut += CStr.Format((int)iCCType, 1, " ");
            sOut += CStr.Format("", 10, " ");
            return sOut;
        }
        #endregion method implemantaion

    }
}
#pragma warning restore CS8600
#pragma warning restore CS8602
#pragma warning restore CS8619
#pragma warning restore CS8625
