/*
 * Reads invoice headers, invoice lines, tender lines and deposit lines for one invoicing item,
 * each either by an inclusive range of internal keys or ids or by an inclusive range of value
 * dates. Several queries share a prefix to which a condition starting with AND and an ordering are
 * appended, so each prefix must end inside its WHERE clause followed by a space. Date ranges
 * compare only the date part, so time-of-day on either bound has no effect, and an iResItemId of 0
 * keeps every reservation item.
 */
using System;
using System.Data;

namespace EZCommon
{
    public partial class BCDBInterface
    {
        /// <summary>
        /// Tender lines joined to their header for its invoice type and iHPIndex; the trailing
        /// space lets callers append AND conditions directly.
        /// </summary>
        private const string sExportTenderSelect = @"SELECT T.*, H.""iInvoiceType"", H.""iHPIndex""
                FROM ""tblInvoiceTender"" T
                JOIN ""tblInvoiceHeader"" H ON H.""iItemId"" = T.""iItemId"" AND H.""iInvoiceInternalKey"" = T.""iInvoiceInternalKey""
                WHERE T.""iItemId"" = @iItemId ";

        /// <summary>
        /// Headers with internal keys from iFrom to iTo inclusive, in key order.
        /// </summary>
        public DataSet dsInvoiceHeader(short iInvoiceItemId, int iFromInvoiceInternalKey, int iToInvoiceInternalKey, short iResItemId)
        {
            return dsFill(@"SELECT * FROM ""tblInvoiceHeader""
                WHERE ""iItemId"" = @iInvoiceItemId AND ""iInvoiceInternalKey"" BETWEEN @iFrom AND @iTo
                  AND (@iResItemId = 0 OR ""iResItemId"" = @iResItemId)
                ORDER BY ""iInvoiceInternalKey""",
                "@iInvoiceItemId", iInvoiceItemId, "@iFrom", iFromInvoiceInternalKey, "@iTo", iToInvoiceInternalKey, "@iResItemId", iResItemId);
        }

        public DataSet dsInvoiceHeader_BydtValue(short iInvoiceItemId, DateTime dtStart, DateTime dtEnd, short iResItemId)
        {
            return dsFill(@"SELECT * FROM ""tblInvoiceHeader""
                WHERE ""iItemId"" = @iInvoiceItemId AND ""dtValue""::date BETWEEN @dtStart::date AND @dtEnd::date
                  AND (@iResItemId = 0 OR ""iResItemId"" = @iResItemId)
                ORDER BY ""iInvoiceInternalKey""",
                "@iInvoiceItemId", iInvoiceItemId, "@dtStart", dtStart, "@dtEnd", dtEnd, "@iResItemId", iResItemId);
        }

        /// <summary>
        /// Appends the key range and ordering to sInvoiceHeaderLinesSelect, supplying the invoice
        /// item, reservation item and extra id alongside the range bounds.
        /// </summary>
        public DataSet dsInvoiceHeaderLines(short iInvoiceItemId, int iFromInvoiceInternalKey, int iToInvoiceInternalKey, short iResItemId, int iExtraId)
        {
            return dsFill(sInvoiceHeaderLinesSelect + @"AND H.""iInvoiceInternalKey"" BETWEEN @iFrom AND @iTo ORDER BY H.""iInvoiceInternalKey"", L.""iLineId""",
                "@iInvoiceItemId", iInvoiceItemId, "@iFrom", iFromInvoiceInternalKey, "@iTo", iToInvoiceInternalKey, "@iResItemId", iResItemId, "@iExtraId", iExtraId);
        }

        public DataSet dsInvoiceHeaderLines_BydtValue(short iInvoiceItemId, DateTime dtStart, DateTime dtEnd, short iResItemId, int iExtraId)
        {
            return dsFill(sInvoiceHeaderLinesSelect + @"AND H.""dtValue""::date BETWEEN @dtStart::date AND @dtEnd::date ORDER BY H.""iInvoiceInternalKey"", L.""iLineId""",
                "@iInvoiceItemId", iInvoiceItemId, "@dtStart", dtStart, "@dtEnd", dtEnd, "@iResItemId", iResItemId, "@iExtraId", iExtraId);
        }

        /// <summary>
        /// Tender lines by the header's internal key range, ordered by key and then tender line.
        /// </summary>
        public DataSet dsInvoiceHeaderTender(short iInvoiceItemId, int iFromInvoiceInternalKey, int iToInvoiceInternalKey)
        {
            return dsFill(sExportTenderSelect + @"AND T.""iInvoiceInternalKey"" BETWEEN @iFrom AND @iTo ORDER BY T.""iInvoiceInternalKey"", T.""iLineId""",
                "@iItemId", iInvoiceItemId, "@iFrom", iFromInvoiceInternalKey, "@iTo", iToInvoiceInternalKey);
        }

        /// <summary>
        /// Filters on the header's value date, since tender lines are selected through their
        /// header.
        /// </summary>
        public DataSet dsInvoiceHeaderTender_BydtValue(short iInvoiceItemId, DateTime dtStart, DateTime dtEnd)
        {
            return dsFill(sExportTenderSelect + @"AND H.""dtValue""::date BETWEEN @dtStart::date AND @dtEnd::date ORDER BY T.""iInvoiceInternalKey"", T.""iLineId""",
                "@iItemId", iInvoiceItemId, "@dtStart", dtStart, "@dtEnd", dtEnd);
        }

        /// <summary>
        /// Fetches the tender line with one line id together with its header's invoice type; unlike
        /// the range overloads it sets no ordering.
        /// </summary>
        public DataSet dsInvoiceHeaderTender(short iItemId, int iInvoiceTenderLineId)
        {
            return dsFill(sExportTenderSelect + @"AND T.""iLineId"" = @iLineId",
                "@iItemId", iItemId, "@iLineId", iInvoiceTenderLineId);
        }

        /// <summary>
        /// Highest deposit id for the item, or 0 when it has no deposits yet.
        /// </summary>
        public int dsDeposits_MaxDepositId(short iInvoiceItemId)
        {
            return Convert.ToInt32(oScalar(@"SELECT COALESCE(MAX(""iDepositId""), 0) FROM ""tblDeposits"" WHERE ""iItemId"" = @iItemId",
                "@iItemId", iInvoiceItemId));
        }

        /// <summary>
        /// Deposit lines with their deposit date; iResItemId comes from the header of the linked
        /// tender line and is 0 when the deposit line has no tender or the tender has no header.
        /// </summary>
        public DataSet dsDepositsLines(short iInvoiceItemId, int iFromDepositId, int iToDepositId)
        {
            return dsFill(@"SELECT L.*, D.""dtDate"", COALESCE(H.""iResItemId"", 0) AS ""iResItemId""
                FROM ""tblDepositsLines"" L
                JOIN ""tblDeposits"" D ON D.""iItemId"" = L.""iItemId"" AND D.""iDepositId"" = L.""iDepositId""
                LEFT JOIN ""tblInvoiceTender"" T ON T.""iItemId"" = L.""iItemId"" AND T.""iLineId"" = L.""iInvoiceTenderLineId""
                LEFT JOIN ""tblInvoiceHeader"" H ON H.""iItemId"" = T.""iItemId"" AND H.""iInvoiceInternalKey"" = T.""iInvoiceInternalKey""
                WHERE L.""iItemId"" = @iItemId AND L.""iDepositId"" BETWEEN @iFrom AND @iTo
                ORDER BY L.""iDepositId"", L.""iLineId""",
                "@iItemId", iInvoiceItemId, "@iFrom", iFromDepositId, "@iTo", iToDepositId);
        }
    }
}
