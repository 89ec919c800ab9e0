/*
 * Builds bookkeeping-export move lines for a batch of invoices and receipts and writes them out as
 * text lines. Fill prepares the barcode repository and the kupa-account lookup, loads parameters
 * through InitParams, and then runs FillLines. FillLines walks each header row in _dvHeader and
 * filters the shared _dvLines and _dvTender views down to that invoice. For each invoice it
 * appends CBosaNova_MoveInLine objects to lstBosaNovaLines in this order: income lines, one client
 * debit line, tender lines, then one client credit line. FileLines and WriteToFile only read that
 * list, turning each line into text with its ToString, so Fill must run first; lines build up
 * across Fill calls because nothing here clears the list.
 */
using System;
using System.Collections.Generic;
using System.Text;
using EzModel.Data;
using System.IO;
using EzApi;
using System.Collections;
using System.Data;

namespace GalvaRix.HashExport
{
    /// <summary>
    /// Export target whose output records are CBosaNova_MoveInLine objects: FillLines builds them
    /// from the base class's header, line and tender views, and the two output methods turn them
    /// into text.
    /// </summary>
    public class CBosaNova : BCBookKeepingExport
    {
        /// <summary>
        /// Output buffer shared by FillLines, which appends to it, and by FileLines and
        /// WriteToFile, which read it in insertion order.
        /// </summary>
        List<CBosaNova_MoveInLine> lstBosaNovaLines = new List<CBosaNova_MoveInLine>();

      /// <summary>
      /// Default user and factory values stamped onto every line; InitParams replaces them with
      /// stored parameters and falls back to these same literals when a parameter is null or empty.
      /// </summary>
      string sUsr = "315";
      string sFactory = "03";
      /// <summary>
      /// sHash_sVatCode1 goes on income lines with non-zero VAT and sHash_sVatCode0 on lines with
      /// zero VAT; InitParams can override both from parameters of the same name.
      /// </summary>
      string sHash_sVatCode1 = "ב1";
      string sHash_sVatCode0 = "נ0";

      /// <summary>
      /// Returns false on any exception, and the exception is swallowed, so sErrMsg is filled only
      /// by FillLines when a tender account lookup comes back empty. The repository is rebuilt on
      /// each call, while _AccKupa is created only when it is still null.
      /// </summary>
      public override bool Fill(ref string sErrMsg)
        {
            bool bSuccess = true;
            try
            {
                // Built before FillLines because every income line looks up its account through
                // it; it is bound to the current _iInvoiceItemId and the Hebrew language setting.
                _BarcodesRepo = new CBarcodesRepo(_DBInterface, _Items, EZCommon.eLang_t.Hebrew, _iInvoiceItemId);

                if (_AccKupa == null)
                {
                    _AccKupa = new CAccKupa(_DBInterface);
                }
                // Parameters must be loaded first, since FillLines stamps sUsr, sFactory and the
                // VAT codes onto each line.
                bSuccess = InitParams();
                if (bSuccess)
                {
                    bSuccess = FillLines(ref sErrMsg);
                }
            }
            catch (Exception)
            {
                bSuccess = false;
            }
            return bSuccess;
        }

        /// <summary>
        /// Gives the same text as WriteToFile but in memory: one string per buffered line, in the
        /// order FillLines added them; an empty buffer gives an empty array.
        /// </summary>
        public override string[] FileLines()
        {
            CBosaNova_MoveInLine oMoveIn;
            ArrayList lstLines = new ArrayList();
            string sLine;
            for (int i = 0; i < lstBosaNovaLines.Count; i++)
            {
                oMoveIn = lstBosaNovaLines[i];
                sLine = oMoveIn.ToString();
                lstLines.Add(sLine);
            }
            // The untyped ArrayList is copied into a typed string array for the caller.
            return (string[])lstLines.ToArray(typeof(string));
        }

        /// <summary>
        /// Tries the requested directory first, creating it if needed, and falls back to a Hash
        /// folder at the root of the current directory's drive. Creation failures are ignored and
        /// only show up as an exception when the file is opened, which makes the method return
        /// false.
        /// </summary>
        public override bool WriteToFile(string sDirPath)
        {
            bool bSuccess = true;

            CBosaNova_MoveInLine oMoveIn = null;

            if (!Directory.Exists(sDirPath))
            {
                try
                {
                    Directory.CreateDirectory(sDirPath);
                }
                catch
                {
                }
            }
            if (!Directory.Exists(sDirPath))
            {
                // For a current directory of C:\App\Bin this gives C:\Hash.
                sDirPath = Path.Combine(Path.GetPathRoot(Environment.CurrentDirectory), "Hash");
            }
            if (!Directory.Exists(sDirPath))
            {
                try
                {
                    Directory.CreateDirectory(sDirPath);
                }
                catch
                {
                }
            }

            // Fixed file name; the writer opens it in append mode, so repeated exports add to an
            // existing file instead of replacing it.
            string sPath = Path.Combine(sDirPath, "LRec256.txt");
            try
            {
                // The encoding name comes from parameters; an unknown name throws inside the try,
                // and the method returns false without writing anything.
                Encoding enc = Encoding.GetEncoding(_Params.sEncoding);
                using (StreamWriter sw = new StreamWriter(sPath, true, enc))
                {
                    for (int i = 0; bSuccess && i < lstBosaNovaLines.Count; i++)
                    {
                        oMoveIn = lstBosaNovaLines[i];
                        sw.WriteLine(oMoveIn.ToString());
                    }
                    sw.Flush();
                    sw.Close();
                }
            }
            catch (Exception)
            {
                bSuccess = false;
            }
            return bSuccess;
        }



      /// <summary>
      /// Generates the journal lines for every header row. For each invoice it resets the
      /// per-invoice accumulators and selects the invoice's lines and tenders by
      /// iInvoiceInternalKey. It then works out the invoice currency and whether currencies are
      /// mixed, and appends lines to lstBosaNovaLines. iLine keeps counting across all invoices, so
      /// iLineIndex is a running number for the whole export. Any exception stops processing and
      /// returns false, and lines already appended stay in the buffer.
      /// </summary>
      protected override bool FillLines(ref string sErrMsg)
        {
            bool bSuccess = true;
            bool bIn = false;
            bool bOut = false;
            DataRowView drv;
            DataRowView drvReciept;
            int iCount_ILines;
            int iCount_ITender;
            CBosaNova_MoveInLine oMoveIn;
            int iLine = 0;
            decimal cVatSum = 0;
            string sAccClient = "";
            string sAccIncome = "";
            string sAccIncome_CashKupa = "";

            // Per-invoice lists of the income and tender lines, used only to sum amounts when
            // balancing the client lines; they are cleared at the top of each header iteration.
            ArrayList lstLines_Income = new ArrayList();
            ArrayList lstLines_Tender = new ArrayList();

            CBosaNova_MoveInLine oMoveIn_1stIncome = null;

            // bForieginCurrency means the invoice mixes currencies and its foreign rows are booked
            // in local currency (currency 0); the two other flags record whether the income rows
            // or the tender rows on their own contain more than one currency.
            bool bForieginCurrency = false;
            bool bCurrency_IsForiegn_Income = false;
            bool bCurrency_IsForiegn_Tender = false;

            decimal cExchangeRate = 0;
            string sCashAcc = "";
            decimal cCashAmount = 0;

            int i = 0;
            int j = 0;

            string sLastFuncTrace = "";
            try
            {
                // The loop ends early once bSuccess turns false, which in this method happens only
                // when a tender account is missing.
                for (i = 0; bSuccess && i < _dvHeader.Count; i++)
                {
                    sLastFuncTrace = "LoopHeader";
                    sCashAcc = "";
                    cCashAmount = 0;
                    bForieginCurrency = false;
                    cExchangeRate = 0;
                    cVatSum = 0;
                    lstLines_Income.Clear();
                    lstLines_Tender.Clear();

                    drv = _dvHeader[i];

                    // Type 3 negates the amounts booked for the invoice. Type 1 takes the client's
                    // VAT exemption from bClientNoVat, while every other type treats the client as
                    // exempt when the header VAT is zero.
                    short iInvoiceType = Convert.ToInt16(drv["iInvoiceType"]);
                    bOut = iInvoiceType == 3;
                    bIn = iInvoiceType == 1;

                    try
                    {
                        // A count that cannot be converted, such as a DBNull value, is taken as
                        // zero, which suppresses the matching client summary line below.
                        iCount_ILines = Convert.ToInt32(drv["iCount_ILines"]);
                    }
                    catch
                    {
                        iCount_ILines = 0;
                    }
                    try
                    {
                        iCount_ITender = Convert.ToInt32(drv["iCount_ITender"]);
                    }
                    catch
                    {
                        iCount_ITender = 0;
                    }


                    sAccClient = drv["sHashClientId"].ToString();
                    bool bclientNotVat;
                    if (bIn)
                    {
                        bclientNotVat = Convert.ToBoolean(drv["bClientNoVat"]);
                    }
                    else
                    {
                        bclientNotVat =Convert.ToDecimal(drv["cVat"])==0;
                    }
                    bool bPriceWithVat = !Convert.ToBoolean(drv["bPriceWithNoVat"]);

                    // A blank client account falls back to one of two parameter accounts, chosen
                    // by VAT exemption.
                    if (sAccClient.Length == 0)
                    {
                        sAccClient = bclientNotVat ? _Params.sAccClient_NoNeedVat : _Params.sAccClient_MustVat;
                    }

                    int iInvoiceId = Convert.ToInt32(drv["iInvoiceId"]);

                    // Income rows for this invoice: types below 6 except type 1, a non-zero
                    // amount, and the configured HP index.
                    string sFilter = "iInvoiceType < 6 and IH_cAmount <> 0 and iHPIndex = " + _Params.iHPIndex.ToString();
                    sFilter += " and iInvoiceType <> 1";


                    sFilter += " and iInvoiceInternalKey = " + drv["iInvoiceInternalKey"].ToString();
                    
                    // The RowFilter is set on the base class's view object itself, so the filter
                    // stays in effect for anything that later reads _dvLines, until the next
                    // invoice overwrites it.
                    DataView _dvLines = base._dvLines; _dvLines.RowFilter = sFilter;

                    // Tender rows use the same type and HP index limits but no amount test, and
                    // type 1 rows are excluded only when bIgnoreReciepts is set.
                    sFilter = "iInvoiceType < 6 and iHPIndex = " + _Params.iHPIndex.ToString();
                    if (_Params.bIgnoreReciepts)
                    {
                        sFilter += " and iInvoiceType <> 1";
                    }


                    sFilter += " and iInvoiceInternalKey = " + drv["iInvoiceInternalKey"].ToString();
                    // Same shared-view behaviour as _dvLines: the base view keeps this filter.
                    DataView _dvTender = base._dvTender; _dvTender.RowFilter = sFilter;

                    // The invoice currency is the first non-zero currency found among the income
                    // rows, then among the tender rows, together with that row's rate; if none is
                    // found it stays 0 with a rate of 1. Example: income rows in currencies 0 and
                    // 2, the second at rate 3.6, give currency 2 and rate 3.6.
                    short iCurrencyInvoice = 0;
                    decimal cExchangeRateInvoice = 1;
                    
                    for (j = 0; iCurrencyInvoice == 0 && j < _dvLines.Count; j++)
                    {
                        drvReciept = _dvLines[j];
                        iCurrencyInvoice = Convert.ToInt16(drvReciept["iCurrency"]);
                        if (iCurrencyInvoice > 0)
                        {
                            cExchangeRateInvoice = Convert.ToDecimal(drvReciept["cExchangeRate"]);
                        }
                    }
                    if (iCurrencyInvoice == 0)
                    {
                        for (j = 0; iCurrencyInvoice == 0 && j < _dvTender.Count; j++)
                        {
                            drvReciept = _dvTender[j];
                            iCurrencyInvoice = Convert.ToInt16(drvReciept["iCurrency"]);
                            if (iCurrencyInvoice > 0)
                            {
                                cExchangeRateInvoice = Convert.ToDecimal(drvReciept["cExchangeRate"]);
                            }

                        }
                    }

                    bCurrency_IsForiegn_Income = false;
                    bCurrency_IsForiegn_Tender = false;
                    bForieginCurrency = false;
                    // -1 marks an empty view; iCurrency_Tender is used again for the receipt
                    // credit line when all tenders share one currency.
                    short iCurrency_Income = -1;
                    short iCurrency_Tender = -1;
                    if (_dvLines.Count > 0)
                    {
                        drvReciept = _dvLines[0];
                        iCurrency_Income = Convert.ToInt16(drvReciept["iCurrency"]);
                        for (j = 0; !bCurrency_IsForiegn_Income && j < _dvLines.Count; j++)
                        {
                            drvReciept = _dvLines[j];
                            if (iCurrency_Income != Convert.ToInt16(drvReciept["iCurrency"]))
                            {
                                bCurrency_IsForiegn_Income = true;
                            }
                        }
                    }
                    if (_dvTender.Count > 0)
                    {
                        drvReciept = _dvTender[0];
                        iCurrency_Tender = Convert.ToInt16(drvReciept["iCurrency"]);
                        for (j = 0; !bCurrency_IsForiegn_Tender && j < _dvTender.Count; j++)
                        {
                            drvReciept = _dvTender[j];
                            if (iCurrency_Tender != Convert.ToInt16(drvReciept["iCurrency"]))
                            {
                                bCurrency_IsForiegn_Tender = true;
                            }
                        }
                    }
                    if (_dvLines.Count > 0 && _dvTender.Count > 0)
                    {
                        // Either view holding two currencies, or incomes and tenders disagreeing,
                        // marks the invoice as mixed; with tenders only, the invoice is never
                        // mixed. Example: incomes all in currency 1 and tenders all in 0 give
                        // true.
                        bForieginCurrency = bCurrency_IsForiegn_Income || bCurrency_IsForiegn_Tender || iCurrency_Income != iCurrency_Tender;
                    }
                    else if (_dvLines.Count > 0)
                    {
                        bForieginCurrency = bCurrency_IsForiegn_Income;
                    }

                    int iItemInternalKey;
                    short iRefType;
                    short iRefRoomId;
                    // One credit line per income row, recorded both in the output and in
                    // lstLines_Income for the client-line balance.
                    for (j = 0; bSuccess && j < _dvLines.Count; j++)
                    {
                        sLastFuncTrace = "חן הכנסות";
                        drvReciept = _dvLines[j];
                        oMoveIn = new CBosaNova_MoveInLine(_Params);

                        oMoveIn.sUsr = sUsr;
                        oMoveIn.sFactory = sFactory;
                        lstLines_Income.Add(oMoveIn);

                        // Invoice id and type come from the header; sRef1 is the invoice id and
                        // sRef2 the order id.
                        oMoveIn.iInvoiceId = Convert.ToInt32(drv["iInvoiceId"]);
                        oMoveIn.iInvoiceType = Convert.ToInt16(drv["iInvoiceType"]);
                        oMoveIn.iLineIndex = ++iLine;
                        
                        oMoveIn.sRef1 = oMoveIn.iInvoiceId.ToString();
                        oMoveIn.sRef2 = Convert.ToInt32(drv["iOrderId"]).ToString();
                        oMoveIn.dtCreated = Convert.ToDateTime(drv["dtCreated"]);

                        oMoveIn.dtValue = Convert.ToDateTime(drv["dtValue"]);
                        iItemInternalKey = Convert.ToInt32(drvReciept["iItemInternalKey"]);
                        iRefType = Convert.ToInt16(drvReciept["iRefType"]);
                        iRefRoomId = Convert.ToInt16(drvReciept["iRefRoomId"]);
                        // The income account comes from the barcode repository by item, sales
                        // segment, room, reference type and VAT exemption; an empty result falls
                        // back to the two parameter accounts.
                        oMoveIn.sAcc = _BarcodesRepo.GetIncomeAcc(_iInvoiceItemId, Convert.ToInt16(drvReciept["iResItemId"]), Convert.ToInt16(drv["iSalesSegment"]), iRefRoomId, iRefType, iItemInternalKey, bclientNotVat);
                        if (oMoveIn.sAcc.Length == 0)
                        {
                            oMoveIn.sAcc = bclientNotVat ? _Params.sAccIncome_NoNeedVat : _Params.sAccIncome_MustVat;
                        }
                        oMoveIn.sAccOposit = sAccClient;
                        oMoveIn.iCurrency = Convert.ToInt16(drvReciept["iCurrency"]);
                        // The amount is net of VAT and the VAT is gross minus net, both still in
                        // the row's currency at this point.
                        oMoveIn.cAmount = Convert.ToDecimal(drvReciept["cLineAmount_NoVat"]);
                        decimal cLineVat = Convert.ToDecimal(drvReciept["cLineAmount"]) - Convert.ToDecimal(drvReciept["cLineAmount_NoVat"]);

                        // Mixed invoice: a foreign row is converted to local currency and booked
                        // as currency 0 with no foreign amount. Example: net 100 and VAT 17 at
                        // rate 3.5 become amount 350 and VAT 59.5.
                        if (bForieginCurrency)
                        {
                            if (oMoveIn.iCurrency != 0)
                            {
                                oMoveIn.iCurrency = 0;
                                oMoveIn.cAmount = Convert.ToDecimal(drvReciept["cLineAmount_NoVat"]) * Convert.ToDecimal(drvReciept["cExchangeRate"]);
                                oMoveIn.cAmount = Math.Round(oMoveIn.cAmount, 4);
                                cLineVat = cLineVat * Convert.ToDecimal(drvReciept["cExchangeRate"]);
                                cLineVat = Math.Round(cLineVat, 4);
                            }
                        }
                        else
                        {
                            // Single-currency invoice with a foreign row: the row amount becomes
                            // the foreign amount, and the local amount is the foreign amount times
                            // the rate, rounded to 4 places.
                            if (oMoveIn.iCurrency > 0)
                            {
                                oMoveIn.iCurrencyForiegn = oMoveIn.iCurrency;
                                oMoveIn.cAmountForiegn = oMoveIn.cAmount;
                                oMoveIn.cExchangeRate = Convert.ToDecimal(drvReciept["cExchangeRate"]);
                                oMoveIn.cAmount = oMoveIn.cAmountForiegn * oMoveIn.cExchangeRate;
                                oMoveIn.cAmount = Math.Round(oMoveIn.cAmount, 4);
                            }
                            else if (iCurrencyInvoice > 0)
                            {
                                // A local row on an invoice that has a foreign currency elsewhere
                                // gets a derived foreign amount: 350 at invoice rate 3.5 gives
                                // 100.
                                oMoveIn.iCurrencyForiegn = iCurrencyInvoice;
                                oMoveIn.cAmountForiegn = oMoveIn.cAmount / cExchangeRateInvoice;
                                oMoveIn.cAmountForiegn = Math.Round(oMoveIn.cAmountForiegn, 4);
                                oMoveIn.cExchangeRate = cExchangeRateInvoice;
                            }
                            // VAT is converted only for foreign rows; for local rows it stays as
                            // computed.
                            if (oMoveIn.iCurrency > 0)
                            {
                                cLineVat = cLineVat * oMoveIn.cExchangeRate;
                                cLineVat = Math.Round(cLineVat, 4);
                            }
                        }

                        // Income is a credit; for type 3 invoices the amount, VAT and foreign
                        // amount are all negated.
                        oMoveIn.cVat = cLineVat;
                        oMoveIn.eDeditCredit = eDeditCredit_t.Credit;
                        if (bOut)
                        {
                            oMoveIn.cAmount = -oMoveIn.cAmount;
                            oMoveIn.cVat = -oMoveIn.cVat;
                            oMoveIn.cAmountForiegn = -oMoveIn.cAmountForiegn;
                        }

                        cVatSum += oMoveIn.cVat;
                        // The VAT code is chosen from the line VAT before negation, so a negated
                        // type 3 line that carried VAT still gets the non-zero code.
                        if (cLineVat == 0)
                        {
                            oMoveIn.sVatCode = sHash_sVatCode0;
                        }
                        else
                        {
                            oMoveIn.sVatCode = sHash_sVatCode1;
                        }

                        // Fixed literal written on every income line; InitParams does not change
                        // it.
                        oMoveIn.sYaadTamhiri = "87406";
                        oMoveIn.sRemark = oMoveIn.sDetails = drv["sClientName"].ToString();
                        // Quantity is narrowed to a 16-bit value; a row quantity outside that
                        // range throws and ends the export with false.
                        oMoveIn.iQty = Convert.ToInt16(drvReciept["iQty"]);

                        lstBosaNovaLines.Add(oMoveIn);
                    }
                    // One client debit line per invoice, added after its income lines when the
                    // header reports income lines; its amount is the header total, not a sum of
                    // the rows.
                    if (bSuccess && iCount_ILines > 0)
                    {

                        oMoveIn = new CBosaNova_MoveInLine(_Params);

                        oMoveIn.sUsr = sUsr;
                        oMoveIn.sFactory = sFactory;
                        oMoveIn.iInvoiceId = Convert.ToInt32(drv["iInvoiceId"]);
                        oMoveIn.iInvoiceType = Convert.ToInt16(drv["iInvoiceType"]);
                        oMoveIn.iLineIndex = ++iLine;
                        oMoveIn.sRef1 = oMoveIn.iInvoiceId.ToString();
                        oMoveIn.sRef2 = Convert.ToInt32(drv["iOrderId"]).ToString();
                        oMoveIn.dtCreated = Convert.ToDateTime(drv["dtCreated"]);

                        oMoveIn.dtValue = Convert.ToDateTime(drv["dtValue"]);
                        oMoveIn.sAcc = sAccClient;
                        // In a mixed invoice the header amount is kept as is and only marked
                        // local. Otherwise a local header on a foreign invoice gets its foreign
                        // amount from the invoice rate, and a foreign header uses its own rate.
                        oMoveIn.iCurrency = Convert.ToInt16(drv["iCurrency"]);
                        oMoveIn.cAmount = Convert.ToDecimal(drv["cAmount"]);
                        if (bForieginCurrency)
                        {
                            oMoveIn.iCurrency = 0;
                        }
                        else
                        {
                            if (oMoveIn.iCurrency == 0 && iCurrencyInvoice > 0)
                            {
                                oMoveIn.iCurrency = iCurrencyInvoice;
                                oMoveIn.cExchangeRate = cExchangeRateInvoice;
                                oMoveIn.cAmountForiegn = oMoveIn.cAmount / oMoveIn.cExchangeRate;
                                oMoveIn.cAmountForiegn = Math.Round(oMoveIn.cAmountForiegn, 4);
                            }
                            else if (oMoveIn.iCurrency > 0)
                            {
                                oMoveIn.cExchangeRate = Convert.ToDecimal(drv["cExchangeRate"]);
                                oMoveIn.cAmountForiegn = oMoveIn.cAmount / oMoveIn.cExchangeRate;
                                oMoveIn.cAmountForiegn = Math.Round(oMoveIn.cAmountForiegn, 4);
                            }
                        }
                        // The opposite side is the income account: sAccIncome when set, otherwise
                        // the parameter account matching the VAT exemption.
                        oMoveIn.sAccOposit = sAccIncome.Length > 0 ? sAccIncome : (bclientNotVat ? _Params.sAccIncome_NoNeedVat : _Params.sAccIncome_MustVat);
                        oMoveIn.eDeditCredit = eDeditCredit_t.Debit;
                        if (bOut)
                        {
                            oMoveIn.cAmount = -oMoveIn.cAmount;
                            oMoveIn.cVat = -oMoveIn.cVat;
                            oMoveIn.cAmountForiegn = -oMoveIn.cAmountForiegn;
                        }


                        oMoveIn.sRemark = oMoveIn.sDetails = drv["sClientName"].ToString();

                        lstBosaNovaLines.Add(oMoveIn);

                        // Balancing: the foreign amounts of this invoice's income lines are summed
                        // and compared with the client line; a difference under 1 in absolute
                        // value is absorbed by overwriting the client line's value, and larger
                        // differences are left alone. The first-income terms add that line's
                        // amount on whichever side matches its debit/credit side, and count as 0
                        // when it is null. Example: income amounts 28.5714 and 28.5714 against a
                        // client line of 57.1429 set the client line to 57.1428.
                        decimal cAmountForiegn = 0;
                        for (int i1 = 0; i1 < lstLines_Income.Count; i1++)
                        {
                            cAmountForiegn += ((CBosaNova_MoveInLine)lstLines_Income[i1]).cAmountForiegn;

                        }
                        decimal cLineVat1 = oMoveIn_1stIncome == null ? 0 : oMoveIn.eDeditCredit == oMoveIn_1stIncome.eDeditCredit ? oMoveIn_1stIncome.cAmountForiegn : 0;
                        decimal cLineVat2 = oMoveIn_1stIncome == null ? 0 : oMoveIn.eDeditCredit != oMoveIn_1stIncome.eDeditCredit ? oMoveIn_1stIncome.cAmountForiegn : 0;
                        if (oMoveIn.cAmountForiegn + cLineVat1 != cAmountForiegn + cLineVat2)
                        {
                            if (Math.Abs(oMoveIn.cAmountForiegn + cLineVat1 - (cAmountForiegn + cLineVat2)) < 1)
                            {
                                oMoveIn.cAmountForiegn = cAmountForiegn + cLineVat2 - cLineVat1;
                            }
                        }

                        // Same correction for local amounts; the variable named for foreign
                        // amounts now holds the local sum.
                        cAmountForiegn = 0;
                        for (int i1 = 0; i1 < lstLines_Income.Count; i1++)
                        {
                            cAmountForiegn += ((CBosaNova_MoveInLine)lstLines_Income[i1]).cAmount;

                        }
                        cLineVat1 = oMoveIn_1stIncome == null ? 0 : oMoveIn.eDeditCredit == oMoveIn_1stIncome.eDeditCredit ? oMoveIn_1stIncome.cAmount : 0;
                        cLineVat2 = oMoveIn_1stIncome == null ? 0 : oMoveIn.eDeditCredit != oMoveIn_1stIncome.eDeditCredit ? oMoveIn_1stIncome.cAmount : 0;
                        if (oMoveIn.cAmount + cLineVat1 != cAmountForiegn + cLineVat2)
                        {
                            if (Math.Abs(oMoveIn.cAmount + cLineVat1 - (cAmountForiegn + cLineVat2)) < 1)
                            {
                                oMoveIn.cAmount = cAmountForiegn + cLineVat2 - cLineVat1;
                            }
                        }
                    }

                    // Tracks the cash account with the largest payment in this invoice; it becomes
                    // the opposite account of the receipt credit line.
                    sAccIncome_CashKupa = "";
                    decimal cPayKupa = 0;

                    // One debit line per tender row; j mirrors j1.
                    for (int j1 = 0; bSuccess && j1 < _dvTender.Count; j1++)
                    {
                        sLastFuncTrace = "חן קופה";
                        j = j1;
                        drvReciept = _dvTender[j1];
                        oMoveIn = new CBosaNova_MoveInLine(_Params);

                        oMoveIn.sUsr = sUsr;
                        oMoveIn.sFactory = sFactory;
                        lstLines_Tender.Add(oMoveIn);


                        oMoveIn.iInvoiceId = Convert.ToInt32(drv["iInvoiceId"]);
                        oMoveIn.iInvoiceType = Convert.ToInt16(drv["iInvoiceType"]);
                        oMoveIn.iLineIndex = ++iLine;
                        oMoveIn.sRef1 = oMoveIn.iInvoiceId.ToString();
                        // Tender lines start with an empty sRef2, filled from sDetails below when
                        // enabled.
                        oMoveIn.sRef2 = "";
                        oMoveIn.iTenderId = Convert.ToInt16(drvReciept["iTenderId"]);
                        // Reference and check details are taken from sDetails, a
                        // semicolon-separated field, only when bRef2_sCheckNo is set; each value
                        // keeps just its trailing characters.
                        if (_Params.bRef2_sCheckNo)
                        {
                            string sDetails = "";
                            string sData = "";
                            try
                            {
                                sDetails = drvReciept["sDetails"].ToString();
                            }
                            catch
                            {

                            }
                            short oiTenderId = Convert.ToInt16(drvReciept["iTenderId"]);
                            // Tender 2: field 0 gives sRef2 (last 5 chars) and sCheckNo (last 6),
                            // field 1 the bank (last 2), field 2 the branch (last 3) and field 3
                            // the account (last 9). Example: field 0 of 12345678 gives 45678 and
                            // 345678. A missing field throws and is caught, leaving it and every
                            // later field unset.
                            if (oiTenderId == 2)
                            {
                                try
                                {
                                    string[] arr = sDetails.Split(Convert.ToChar(";"));
                                    sData = arr[0];
                                    if (sData.Length > 5)
                                    {
                                        sData = sData.Substring(sData.Length - 5);
                                    }
                                    oMoveIn.sRef2 = sData;

                                    sData = arr[0];
                                    if (sData.Length > 6)
                                    {
                                        sData = sData.Substring(sData.Length - 6);
                                    }
                                    oMoveIn.sCheckNo = sData;

                                    sData = arr[1];
                                    if (sData.Length > 2)
                                    {
                                        sData = sData.Substring(sData.Length - 2);
                                    }
                                    oMoveIn.sCheckBank = sData;

                                    sData = arr[2];
                                    if (sData.Length > 3)
                                    {
                                        sData = sData.Substring(sData.Length - 3);
                                    }
                                    oMoveIn.sCheckBranch = sData;

                                    sData = arr[3];
                                    if (sData.Length > 9)
                                    {
                                        sData = sData.Substring(sData.Length - 9);
                                    }
                                    oMoveIn.sCheckAcc = sData;
                                }
                                catch
                                {
                                }
                            }
                            else if (oiTenderId == 3)
                            {
                                // Tender 3: field 5 gives sRef2 (last 4 chars, empty when absent),
                                // and field 0 gives the card type, which is left unset if it is
                                // not a number.
                                try
                                {
                                    string[] arr = sDetails.Split(Convert.ToChar(";"));
                                    try
                                    {
                                        sData = arr[5];
                                    }
                                    catch
                                    {
                                        sData = "";
                                    }
                                    if (sData.Length > 4)
                                    {
                                        sData = sData.Substring(sData.Length - 4);
                                    }
                                    oMoveIn.sRef2 = sData;
                                    try
                                    {
                                        oMoveIn.iCCType = Convert.ToInt16(arr[0]);
                                    }
                                    catch
                                    {
                                    }
                                }
                                catch
                                {
                                }
                            }
                            else if (oiTenderId == 4)
                            {
                                // Tender 4: field 1 is stored whole as sBankTrans, and its last 5
                                // characters become sRef2.
                                try
                                {
                                    string[] arr = sDetails.Split(Convert.ToChar(";"));
                                    try
                                    {
                                        sData = oMoveIn.sBankTrans = arr[1];
                                    }
                                    catch
                                    {
                                        sData = "";
                                    }
                                    if (sData.Length > 5)
                                    {
                                        sData = sData.Substring(sData.Length - 5);
                                    }
                                    oMoveIn.sRef2 = sData;
                                }
                                catch
                                {
                                }
                            }
                        }
                        // Dates come from the header; the split branch below overrides dtValue for
                        // each payment.
                        oMoveIn.dtCreated = Convert.ToDateTime(drv["dtCreated"]);
                        oMoveIn.dtValue = Convert.ToDateTime(drv["dtValue"]);

                        short iTenderId;
                        iTenderId = Convert.ToInt16(drvReciept["iTenderId"]);
                        // Defaults for non-card tenders: one payment and no split.
                        short iPaymentsCC = 0;
                        short iCCSplitPayments = 1;
                        string[] arrDetails = null;
                        if (iTenderId == 3)
                        {
                            string sDetails = drvReciept["sDetails"].ToString();
                            try
                            {
                                // The installment count is the first character of sDetails, so
                                // only a single digit is read; an empty or non-numeric value gives
                                // 1.
                                iPaymentsCC = Convert.ToInt16(sDetails.Substring(0, 1));
                            }
                            catch
                            {
                                iPaymentsCC = 1;
                            }
                            arrDetails = sDetails.Split(Convert.ToChar(";"));
                            try
                            {
                                // The split count comes from field 2 and stays 1 when that field
                                // is missing or not numeric.
                                iCCSplitPayments = Convert.ToInt16(arrDetails[2]);
                            }
                            catch
                            {
                            }
                        }
                        oMoveIn.iCurrency = Convert.ToInt16(drvReciept["iCurrency"]);
                        short icoinTypeKasa = 0;
                        // The cash account is looked up by invoice item, coin type 0, tender,
                        // currency and installment count.
                        oMoveIn.sAcc = _AccKupa.GetAccKupa(_iInvoiceItemId, icoinTypeKasa, iTenderId, oMoveIn.iCurrency, iPaymentsCC);
                        // An empty account sets bSuccess to false and builds sErrMsg from the
                        // invoice id, a tender-type label and a local-or-foreign label. The
                        // current line is still completed and appended, but no further tenders,
                        // receipt line or invoices are processed.
                        if (oMoveIn.sAcc.Length == 0)
                        {
                            bSuccess = false;
                            string sMsg = "";
                            switch (iTenderId)
                            {
                                case 1:
                                    sMsg += "מזומן"; break;
                                case 2:
                                    sMsg += "שיקים"; break;
                                case 3:
                                    sMsg += "כ. אשראי"; break;
                                case 4:
                                    sMsg += "העבר בנקאית"; break;
                                default:
                                    sMsg += "סוג תשלום לא ידוע"; break;
                            }
                            if (oMoveIn.iCurrency == 0)
                            {
                                sMsg += " שקלי";
                            }
                            else
                            {
                                sMsg += " מטבע חוץ";
                            }
                            sErrMsg = oMoveIn.iInvoiceId.ToString() + ": חשבון קופה אינו מוגדר\n" + sMsg;

                        }
                        oMoveIn.sAccOposit = sAccClient;

                        // A single line is booked unless this is a card tender with more than one
                        // split and bSapareateValueDate_OnCCPayments is set.
                        if (iTenderId != 3 || iCCSplitPayments <= 1 || !_Params.bSapareateValueDate_OnCCPayments)
                        {
                            oMoveIn.cAmount = Convert.ToDecimal(drvReciept["cAmount"]);

                            if (oMoveIn.iCurrency > 0)
                            {
                                oMoveIn.cExchangeRate = Convert.ToDecimal(drvReciept["cExchangeRate"]);
                                oMoveIn.cAmountForiegn = oMoveIn.cAmount / oMoveIn.cExchangeRate;
                                oMoveIn.cAmountForiegn = Math.Round(oMoveIn.cAmountForiegn, 4);
                            }

                            // The first tender, or one whose raw amount exceeds cPayKupa, takes
                            // over as the cash account; cPayKupa stores that amount multiplied by
                            // the rate when the rate exceeds 1.
                            if (sAccIncome_CashKupa.Length == 0 || oMoveIn.cAmount > cPayKupa)
                            {
                                sAccIncome_CashKupa = oMoveIn.sAcc;
                                cPayKupa = oMoveIn.cAmount * (oMoveIn.cExchangeRate > 1 ? oMoveIn.cExchangeRate : 1);
                            }

                            oMoveIn.eDeditCredit = eDeditCredit_t.Debit;
                            oMoveIn.sRemark = oMoveIn.sDetails = drv["sClientName"].ToString();
                            lstBosaNovaLines.Add(oMoveIn);
                        }
                        else
                        {


                            // Split card payment: field 3 is the first payment and field 4 each
                            // later one, both given the sign of the row total. Value dates start
                            // at the header creation date and advance one month per split.
                            // Example: 3 splits with fields 100 and 50 and a total of -200 give
                            // -100, -50 and -50, dated at creation, +1 month and +2 months.
                            decimal cAmount = Convert.ToDecimal(arrDetails[3]);
                            decimal cPayment = Convert.ToDecimal(arrDetails[4]);
                            decimal cAmountTotal = Convert.ToDecimal(drvReciept["cAmount"]);
                            DateTime dtValue = Convert.ToDateTime(drv["dtCreated"]);

                            // oMoveIn1 is filled through Dup from the tender line before the loop,
                            // and each later split is a new object filled through Dup from it; the
                            // first split reuses the object already held in lstLines_Tender.
                            CBosaNova_MoveInLine oMoveIn1 = new CBosaNova_MoveInLine(_Params);
                            oMoveIn1.Dup(oMoveIn);
                            for (int iSplits = 0; iSplits < iCCSplitPayments; iSplits++)
                            {
                                if (iSplits > 0)
                                {
                                    oMoveIn = new CBosaNova_MoveInLine(_Params);
                                    oMoveIn.Dup(oMoveIn1);
                                }
                                decimal cPayment_ = (iSplits == 0 ? cAmount : cPayment) * (cAmountTotal < 0 ? -1 : 1);
                                oMoveIn.cAmount = cPayment_;

                                oMoveIn.dtValue = dtValue.AddMonths(iSplits);

                                if (oMoveIn.iCurrency > 0)
                                {
                                    oMoveIn.cExchangeRate = Convert.ToDecimal(drvReciept["cExchangeRate"]);
                                    oMoveIn.cAmountForiegn = cPayment_ / oMoveIn.cExchangeRate;
                                    oMoveIn.cAmountForiegn = Math.Round(oMoveIn.cAmountForiegn, 4);
                                }

                                // Same cash-account choice as the single-payment case, but
                                // comparing absolute values.
                                if (sAccIncome_CashKupa.Length == 0 || Math.Abs(cPayment_) > Math.Abs(cPayKupa))
                                {
                                    sAccIncome_CashKupa = oMoveIn.sAcc;
                                    cPayKupa = cPayment_ * (oMoveIn.cExchangeRate > 1 ? oMoveIn.cExchangeRate : 1);
                                }


                                oMoveIn.eDeditCredit = eDeditCredit_t.Debit;
                                oMoveIn.sRemark = oMoveIn.sDetails = drv["sClientName"].ToString();
                                lstBosaNovaLines.Add(oMoveIn);
                            }


                        }
                    }

                    // One client credit line per invoice when the header reports tenders; its
                    // opposite account is the cash account picked above, or empty if no tender row
                    // was processed.
                    if (bSuccess && iCount_ITender > 0)
                    {

                        sLastFuncTrace = "לקוח עבור קבלה";
                        oMoveIn = new CBosaNova_MoveInLine(_Params);

                        oMoveIn.sUsr = sUsr;
                        oMoveIn.sFactory = sFactory;
                        oMoveIn.iInvoiceId = Convert.ToInt32(drv["iInvoiceId"]);
                        oMoveIn.iInvoiceType = Convert.ToInt16(drv["iInvoiceType"]);
                        oMoveIn.iLineIndex = ++iLine;
                        oMoveIn.sRef1 = oMoveIn.iInvoiceId.ToString();
                        oMoveIn.sRef2 = "";

                        oMoveIn.dtCreated = Convert.ToDateTime(drv["dtCreated"]);
                        oMoveIn.dtValue = Convert.ToDateTime(drv["dtValue"]);
                        oMoveIn.sAcc = sAccClient;
                        // Uses the tenders' shared currency when they have one (-1 when there were
                        // no tender rows), otherwise the header currency.
                        if (!bCurrency_IsForiegn_Tender)
                        {
                            oMoveIn.iCurrency = iCurrency_Tender;
                        }
                        else
                        {
                            oMoveIn.iCurrency = Convert.ToInt16(drv["iCurrency"]);
                        }
                        // The header total in its own currency; a foreign currency gets its
                        // foreign amount from the header rate, rounded to 4 places.
                        oMoveIn.cAmount = Convert.ToDecimal(drv["cAmount"]);
                        if (oMoveIn.iCurrency > 0)
                        {
                            oMoveIn.cExchangeRate = Convert.ToDecimal(drv["cExchangeRate"]);
                            oMoveIn.cAmountForiegn = oMoveIn.cAmount / oMoveIn.cExchangeRate;
                            oMoveIn.cAmountForiegn = Math.Round(oMoveIn.cAmountForiegn, 4);
                        }
                        oMoveIn.sAccOposit = sAccIncome_CashKupa;

                        oMoveIn.eDeditCredit = eDeditCredit_t.Credit;
                        if (bOut)
                        {
                            oMoveIn.cAmount = -oMoveIn.cAmount;
                            oMoveIn.cVat = -oMoveIn.cVat;
                            oMoveIn.cAmountForiegn = -oMoveIn.cAmountForiegn;
                        }
                        oMoveIn.sRemark = oMoveIn.sDetails = drv["sClientName"].ToString();
                        lstBosaNovaLines.Add(oMoveIn);

                        // Balances against the summed tender lines the same way as the client
                        // debit line: a difference under 1 replaces the line's value with the sum,
                        // for foreign and then for local amounts. Example: tenders of 28.5714 and
                        // 28.5714 against 57.1429 give 57.1428.
                        decimal cAmountForiegn = 0;
                        for (int k = 0; k < lstLines_Tender.Count; k++)
                        {
                            cAmountForiegn += ((CBosaNova_MoveInLine)lstLines_Tender[k]).cAmountForiegn;
                        }
                        if (oMoveIn.cAmountForiegn != Math.Abs(cAmountForiegn))
                        {
                            if (Math.Abs(oMoveIn.cAmountForiegn - cAmountForiegn) < 1)
                            {
                                oMoveIn.cAmountForiegn = cAmountForiegn;
                            }
                        }
                        cAmountForiegn = 0;
                        for (int k = 0; k < lstLines_Tender.Count; k++)
                        {
                            cAmountForiegn += ((CBosaNova_MoveInLine)lstLines_Tender[k]).cAmount;
                        }
                        if (oMoveIn.cAmount != Math.Abs(cAmountForiegn))
                        {
                            if (Math.Abs(oMoveIn.cAmount - cAmountForiegn) < 1)
                            {
                                oMoveIn.cAmount = cAmountForiegn;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                bSuccess = false;
            }
            return bSuccess;
        }
        /// <summary>
        /// Runs the base initialisation first, then reads four values stored for _iInvoiceItemId,
        /// each falling back to the field's default literal when null or empty. It always returns
        /// true, so Fill goes on to FillLines whenever no exception occurs here.
        /// </summary>
        protected bool InitParams()
        {
            const string sKeyName = "sHash_sUsrName";
            const string sKeyFactory = "sHash_sFactory";

            base.InitParams();
            sUsr = _DBInterface.GetParam(_iInvoiceItemId, sKeyName);
            if (string.IsNullOrEmpty(sUsr))
            {
                sUsr = "315";
            }
            sFactory = _DBInterface.GetParam(_iInvoiceItemId, sKeyFactory);
            if (string.IsNullOrEmpty(sFactory))
            {
                sFactory = "03";
            }
            sHash_sVatCode1 = _DBInterface.GetParam(_iInvoiceItemId, "sHash_sVatCode1");
            if (string.IsNullOrEmpty(sHash_sVatCode1))
            {
                sHash_sVatCode1 = "ב1";
            }
            sHash_sVatCode0 = _DBInterface.GetParam(_iInvoiceItemId, "sHash_sVatCode0");
            if (string.IsNullOrEmpty(sHash_sVatCode0))
            {
                sHash_sVatCode0 = "נ0";
            }

            return true;
        }

    }
}
