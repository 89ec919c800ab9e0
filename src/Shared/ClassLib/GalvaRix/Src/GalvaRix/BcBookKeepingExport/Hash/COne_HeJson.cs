/*
 * Formats the first and last records of the 212 export file: a header carrying the record type,
 * company code, remark and folder name, and a footer carrying invoice, line and amount totals.
 * Each field goes to CStr.Format with a width and a pad character, and in both records the widths
 * add up to 200.
 */
namespace GalvaRix.HashExport
{
    using System;

    public class COne_HeaderLine
    {
        public string sFileLinesType = "212";

        public string sCompanyCode = "01";

        public string sRemark = "";

        public DateTime dtMonth = Convert.ToDateTime("2001-01-01");

        public string sFolderName = "";

        /// <summary>
        /// A null or empty code keeps the default "01".
        /// </summary>
        public COne_HeaderLine(string a_sCompanyCode)
        {
            if (!string.IsNullOrEmpty(a_sCompanyCode) && a_sCompanyCode.Length > 0)
            {
                this.sCompanyCode = a_sCompanyCode;
            }
        }

        public override string ToString()
        {
            string sRet = "";
            var n = 3;

            sRet += EZCommon.CStr.Format(this.sFileLinesType, n, " ");
            n = 2;
            sRet += EZCommon.CStr.Format(this.sCompanyCode, n, " ");
            n = 60;
            sRet += EZCommon.CStr.Format(this.sRemark, n, " ");
            n = 6;
            sRet += EZCommon.CStr.Format("", n, " ");
            n = 20;
            sRet += EZCommon.CStr.Format(this.sFolderName, n, " ");

            n = 109;
            sRet += EZCommon.CStr.Format("", n, " ");

            return sRet;
        }
    }

    public class COne_FooterLine
    {
        public string sFileLinesType = "999";

        public string sCompanyCode = "01";

        public int iTotal_Invoices = 0;

        public int iTotal_InvoiceLines = 0;

        public decimal cTotal_Debits = 0;

        public decimal cTotal_Credits = 0;

        public override string ToString()
        {
            string sRet = "";
            var n = 3;

            sRet += EZCommon.CStr.Format(this.sFileLinesType, n, " ");
            n = 2;
            sRet += EZCommon.CStr.Format(this.sCompanyCode, n, " ");
            n = 9;
            // Counts are padded with "0" rather than spaces.
            sRet += EZCommon.CStr.Format(this.iTotal_Invoices, n, "0");
            n = 9;
            sRet += EZCommon.CStr.Format(this.iTotal_InvoiceLines, n, "0");
            // Amounts use two decimals with group separators removed, e.g. 1234.5 becomes
            // "1234.50" where the culture groups with commas.
            sRet += EZCommon.CStr.Format(this.cTotal_Debits.ToString("N2").Replace(",", ""), 12, " ", true);
            sRet += EZCommon.CStr.Format(this.cTotal_Credits.ToString("N2").Replace(",", ""), 12, " ", true);

            n = 153;
            sRet += EZCommon.CStr.Format("", n, " ");

            return sRet;
        }
    }
}
