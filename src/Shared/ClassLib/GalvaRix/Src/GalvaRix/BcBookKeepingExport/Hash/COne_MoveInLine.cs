/*
 * Holds one ledger record of the export and turns it into a fixed-width text line. COne fills the
 * public fields, Dup copies them all for split card installments, and ToString(iInvIndex) joins
 * the padded fields using CStr.Format with a width n for each field. Quantity and VAT are written
 * only for income lines, and the foreign amount and currency code only for income lines in a
 * foreign currency.
 */
namespace GalvaRix.HashExport
{
    using System;
    using System.Data.SqlClient;


    internal class COne_MoveInLine : BCBookKeepingExport_MoveInLine
    {
        /// <summary>
        /// Chooses which optional columns ToString fills and whether the income marker is printed.
        /// </summary>
        public eOneLineType_t eLineType;

        public int iInvoiceId;

        /// <summary>
        /// Running record number across the whole export. The parameterless ToString prints it as
        /// the index field.
        /// </summary>
        public int iLineIndex;

        public string sRef1;

        public string sRef2;

        public DateTime dtCreated;

        public DateTime dtValue;

        public string sAcc;

        public string sAccOposit;

        /// <summary>
        /// A value of 0 means local currency. Any positive value enables the exchange-rate,
        /// foreign-amount and currency-code handling.
        /// </summary>
        public Int16 iCurrency;

        public decimal cAmount;

        public decimal cVat;

        public decimal cExchangeRate;

        public Int16 iCurrencyForiegn;

        public decimal cAmountForiegn;

        /// <summary>
        /// sAccOposit, eDeditCredit and sRemark are carried on the record but are not part of the
        /// formatted line.
        /// </summary>
        public eDeditCredit_t eDeditCredit;

        public string sRemark;

        public string sDetails;

        public Int16 iQty;

        public string sVatCode = "";

        public string sYaadTamhiri = "";

        public COne_MoveInLine(CBookKeepingExportParams a_Params)
        {
            this._Params = a_Params;
        }

        /// <summary>
        /// Copies every public field from Source, including iLineIndex, so split installments keep
        /// their source's record number.
        /// </summary>
        public void Dup(COne_MoveInLine Source)
        {
            this.eLineType = Source.eLineType;
            this.iInvoiceId = Source.iInvoiceId;

            this.iLineIndex = Source.iLineIndex;

            this.sRef1 = Source.sRef1;
            this.sRef2 = Source.sRef2;

            this.dtCreated = Source.dtCreated;
            this.dtValue = Source.dtValue;

            this.sAcc = Source.sAcc;
            this.sAccOposit = Source.sAccOposit;

            this.iCurrency = Source.iCurrency;
            this.cAmount = Source.cAmount;
            this.cVat = Source.cVat;
            this.cExchangeRate = Source.cExchangeRate;
            this.iCurrencyForiegn = Source.iCurrencyForiegn;
            this.cAmountForiegn = Source.cAmountForiegn;

            this.eDeditCredit = Source.eDeditCredit;

            this.sRemark = Source.sRemark;
            this.sDetails = Source.sDetails;

            this.iQty = Source.iQty;
            this.sVatCode = Source.sVatCode;
            this.sYaadTamhiri = Source.sYaadTamhiri;
        }

        public override string ToString()
        {
            return this.ToString(this.iLineIndex);
        }

        /// <summary>
        /// iInvIndex fills the 4-character index field. WriteToFile passes a per-invoice counter
        /// here. The company code defaults to "1" when the parameter is empty.
        /// </summary>
        public string ToString(int iInvIndex)
        {
            int n;
            string sRet = "";

            n = 3;
            sRet += EZCommon.CStr.Format("212", n, " ");
            n = 2;
            string sCompanyCode = string.IsNullOrEmpty(this._Params.sHash_sCompanyCode) ? "1" : this._Params.sHash_sCompanyCode;
            sRet += EZCommon.CStr.Format(sCompanyCode, n, " ", true);

            n = 4;
            sRet += EZCommon.CStr.Format(iInvIndex.ToString(), n, " ", true);

            n = 1;
            if (this.eLineType == eOneLineType_t.Income)
            {
                sRet += EZCommon.CStr.Format("ע", n, " ");
            }
            else
            {
                sRet += EZCommon.CStr.Format(" ", n, " ");
            }

            n = 8;
            sRet += EZCommon.CStr.Format(this.dtCreated.ToString("yyyyMMdd"), n, " ");

            n = 8;
            sRet += EZCommon.CStr.Format(this.dtValue.ToString("yyyyMMdd"), n, " ");

            n = 8;
            // The value date fills two consecutive 8-character date fields.
            sRet += EZCommon.CStr.Format(this.dtValue.ToString("yyyyMMdd"), n, " ");

            n = 9;
            sRet += EZCommon.CStr.Format(this.iInvoiceId.ToString(), n, " ", true);

            n = 9;
            sRet += EZCommon.CStr.Format("", n, " ");

            n = 9;
            sRet += EZCommon.CStr.Format(this.sAcc, n, " ");

            n = 9;
            sRet += EZCommon.CStr.Format("", n, " ");

            n = 1;
            sRet += EZCommon.CStr.Format("", n, " ");

            n = 9;
            sRet += EZCommon.CStr.Format("", n, " ");

            n = 9;
            sRet += EZCommon.CStr.Format("", n, " ");

            n = 9;
            sRet += EZCommon.CStr.Format(this._Params.bReverseHeb ? EZCommon.CStr.ReverseHeb("") : "", n, " ", true);
            n = 9;
            sRet += EZCommon.CStr.Format("", n, " ");

            if (this.eLineType == eOneLineType_t.Income)
            {
                n = 12;
                decimal dQty = Convert.ToDecimal(this.iQty);
                // Numbers are rounded to 2 decimals, formatted with N2, and then stripped of
                // commas. For example, under a culture that groups with commas, 1234.5 becomes
                // "1,234.50" and is written as "1234.50".
                sRet += EZCommon.CStr.Format(Math.Round(dQty, 2).ToString("N2").Replace(",", ""), n, " ", true);
            }
            else
            {
                n = 12;
                sRet += EZCommon.CStr.Format("", n, " ");
            }

            n = 12;
            sRet += EZCommon.CStr.Format(Math.Round(this.cAmount, 2).ToString("N2").Replace(",", ""), n, " ", true);

            if (this.eLineType == eOneLineType_t.Income)
            {
                n = 12;
                // Rounds the stored VAT in place, so the field keeps the rounded value after
                // formatting.
                this.cVat = Math.Round(this.cVat, 2);
                sRet += EZCommon.CStr.Format(this.cVat.ToString("N2").Replace(",", ""), n, " ", true);
            }
            else
            {
                n = 12;
                sRet += EZCommon.CStr.Format("", n, " ");
            }


            if (this.iCurrency > 0 && this.eLineType == eOneLineType_t.Income)
            {
                n = 12;
                this.cAmountForiegn = Math.Round(this.cAmountForiegn, 2);
                sRet += EZCommon.CStr.Format(this.cAmountForiegn.ToString("N2").Replace(",", ""), n, " ", true);
            }
            else
            {
                n = 12;
                sRet += EZCommon.CStr.Format("", n, " ");
            }

            n = 2;
            // The currency code is "2" for currency 1 and "90" for any higher currency, written in
            // a 2-character field.
            if (this.iCurrency > 0 && this.eLineType == eOneLineType_t.Income)
            {
                sCompanyCode = "";
                switch (this.iCurrency)
                {
                    case 0: sCompanyCode = "1"; break;
                    case 1: sCompanyCode = "2"; break;
                    default: sCompanyCode += "90"; break;
                }
                sRet += EZCommon.CStr.Format(sCompanyCode, n, " ", true);
            }
            else
            {
                sRet += EZCommon.CStr.Format("", n, " ");
            }

            n = 20;
            // Only the details text gets Hebrew reversal when the parameter asks for it. The
            // following 20-character field is always blank.
            sRet += EZCommon.CStr.Format(this._Params.bReverseHeb ? EZCommon.CStr.ReverseHeb(this.sDetails) : this.sDetails, n, " ", true);
            n = 20;
            sRet += EZCommon.CStr.Format(this._Params.bReverseHeb ? EZCommon.CStr.ReverseHeb("") : "", n, " ", true);
            n = 2;
            sRet += EZCommon.CStr.Format("", n, " ");

            return sRet;
        }
    }
}
