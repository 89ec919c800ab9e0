/*
 * Turns invoice data already loaded into header, line and tender views into double-entry journal
 * lines and writes them to a text file. Fill builds the helpers, loads parameters and runs
 * FillLines. For each invoice header, FillLines appends lines to the shared lstMoveInLines list in
 * this order: one income line per invoice line, then a VAT line, then a client line that balances
 * the invoice side, then one or more lines per tender, then a client line that balances the
 * tenders. FileLines and WriteToFile only format that list, so they need a successful Fill first.
 * Amounts are converted between local and foreign currency as they are built, and small rounding
 * differences are folded into the two balancing client lines.
 */
using EZCommon;
using System;
using System.Collections;
using System.Data;

namespace GalvaRix.HashExport
{
    /// <summary>
    /// Export format class: it fills lstMoveInLines with CZoom_MoveInLine entries and renders each
    /// entry through its ToString.
    /// </summary>
    public class CZoom : BCBookKeepingExport
    {
        /// <summary>
        /// Copied from _Params on every Fill. When set, a credit-card tender is split into one line
        /// per instalment, and each instalment gets its own amount and value date.
        /// </summary>
        private bool bSapareateValueDate_OnCCPayments = false;

        /// <summary>
        /// Returns false if InitParams or FillLines fails, or if either throws. An exception leaves
        /// sErrMsg unchanged, so a caller can get false with an empty message.
        /// </summary>
        public override bool Fill(ref string sErrMsg)
        {
            bool bRes = true;

            try
            {
                // The helpers are created only when they are null, so an instance can be refilled
                // without building them again.
                if (_BarcodesRepo == null) _BarcodesRepo = new GalvaRix.CBarcodesRepo(_DBInterface, _Items, eLang_t.Hebrew, _iInvoiceItemId);
                if (_AccKupa == null) _AccKupa = new GalvaRix.CAccKupa(_DBInterface);

                // The instalment flag is copied even if InitParams returns false; FillLines then
                // does not run.
                bRes = InitParams();
                bSapareateValueDate_OnCCPayments = _Params.bSapareateValueDate_OnCCPayments;

                if (bRes) bRes = FillLines(ref sErrMsg);
            }
            catch (Exception Excp)
            {
                bRes = false;
            }

            return bRes;
        }


   

        /// <summary>
        /// Gives the same text WriteToFile writes, one string per journal line, in the order
        /// FillLines appended them.
        /// </summary>
        public override string[] FileLines()
        {
            CZoom_MoveInLine MoveIn = null;
            ArrayList AList = new ArrayList();
            for (int i = 0; i < lstMoveInLines.Count; i++)
            {
                MoveIn = (CZoom_MoveInLine)lstMoveInLines[i];
                AList.Add(MoveIn.ToString());
            }

            return (string[])AList.ToArray(typeof(string));
        }


        /// <summary>
        /// Writes the journal lines to a file named LOADFNC and returns false if opening or writing
        /// it throws. Directory creation errors are swallowed; failing those, it falls back to a
        /// second directory.
        /// </summary>
        public override bool WriteToFile(string sDirPath)
        {
            bool bRes = true;
            CZoom_MoveInLine MoveIn = null;

            if (!System.IO.Directory.Exists(sDirPath))
            {
                try
                {
                    System.IO.Directory.CreateDirectory(sDirPath);
                }
                catch { };
            }
            // Fallback directory: the folder Hash at the root of the drive that holds the current
            // working directory.
            if (!System.IO.Directory.Exists(sDirPath)) sDirPath = System.IO.Path.Combine(System.IO.Path.GetPathRoot(Environment.CurrentDirectory), "Hash");
            if (!System.IO.Directory.Exists(sDirPath))
            {
                try
                {
                    System.IO.Directory.CreateDirectory(sDirPath);
                }
                catch { }
            }

            string sPath = System.IO.Path.Combine(sDirPath, "LOADFNC");

            try
            {
                // The second argument true opens the file in append mode, so repeated exports add
                // to an existing LOADFNC instead of replacing it. The ISO-8859-8-I code page is
                // used so the Hebrew client names and descriptions can be written.
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(sPath, true, System.Text.Encoding.GetEncoding("ISO-8859-8-I")))
                {
                    for (int i = 0; bRes && i < lstMoveInLines.Count; i++)
                    {
                        MoveIn = (CZoom_MoveInLine)lstMoveInLines[i];
                        sw.WriteLine(MoveIn.ToString());
                    }

                    sw.Flush();
                    sw.Close();
                }
            }
            catch (Exception Excp)
            {
                bRes = false;
            }

            return bRes;
        }

        /// <summary>
        /// Builds the journal lines for every header row in _dvHeader. On the first invoice line
        /// with no profit center, it writes a message to sErrMsg and returns false at once, and
        /// lines already appended stay in lstMoveInLines. A missing cash account also sets the
        /// result to false, but the loops stop only after the current tender. Any exception ends
        /// the whole run with false.
        /// </summary>
        protected override bool FillLines(ref string sErrMsg)
        {
            bool bRes = true;
            int i = 0;
            DataRowView dv = null;
            Int16 iInvoiceType = 0;
            // Declared outside the header loop. If no income line of an invoice has a positive
            // amount, the client line's opposite account keeps the value from an earlier invoice,
            // or stays empty.
            string sIncomeAccNo = "";

            try
            {
                for (int iHeaderIndex = 0; bRes && iHeaderIndex < _dvHeader.Count; iHeaderIndex++)
                {
                    string sClientAccNo = "";
                    decimal cMustCreditIncomeOrRentLine = decimal.Zero;
                    ArrayList lstInvoiceLines = new ArrayList();  //Income lines
                    ArrayList lstCCLines = new ArrayList();  //CC lines
                    CZoom_MoveInLine BiggestIncomeLine = null;
                    CZoom_MoveInLine VatLine = null;
                    CZoom_MoveInLine MoveIn = null;
                    int iLineIndex = 0;

                    DataRowView DVheaderLine = _dvHeader[iHeaderIndex];
                    iInvoiceType = Convert.ToInt16(DVheaderLine["iInvoiceType"]);

                    // bInvoice_IsCredit decides the debit and credit sides of every line of this
                    // invoice and the sign of tender amounts. bInvoice_IsPayment only chooses
                    // where the no-VAT flag is read from.
                    bool bInvoice_IsCredit = (iInvoiceType == (Int16)eRecieptType_t.Credit);
                    bool bInvoice_IsPayment = (iInvoiceType == (Int16)eRecieptType_t.Invoice);

                    int iCountILines = Convert.ToInt32(DVheaderLine["iCount_ILines"]);
                    int iCount_ITender = Convert.ToInt32(DVheaderLine["iCount_ITender"]);
                    string sHashClientId = DVheaderLine["sHashClientId"].ToString();
                    bool bNoVat = false;
                    if (!bInvoice_IsPayment) bNoVat = Convert.ToDecimal(DVheaderLine["cVat"]) == decimal.Zero;
                    else bNoVat = Convert.ToBoolean(DVheaderLine["bClientNoVat"]);

                    // With no client account on the header, it falls back to one of two parameter
                    // accounts, chosen by the no-VAT flag.
                    if (sHashClientId.Length == 0) sHashClientId = (bNoVat ? _Params.sAccClient_NoNeedVat : _Params.sAccClient_MustVat);
                    DataView dvLines = _dvLines;
                    // The same filter, restricted to this invoice's internal key, is applied to
                    // both the lines view and the tender view. Because dvLines and dvTender refer
                    // to the shared views themselves, each header replaces the previous filter.
                    string sRowFilter = "iInvoiceType < 6 and iHPIndex = " + _Params.iHPIndex.ToString();
                    if (_Params.bIgnoreReciepts) sRowFilter += " and iInvoiceType <> 1";
                    sRowFilter += " and iInvoiceInternalKey = " + DVheaderLine["iInvoiceInternalKey"].ToString();
                    dvLines.RowFilter = sRowFilter;
                    decimal cSumIncome = decimal.Zero;
                    Int16 iCurrency = 0;
                    decimal cExRate = decimal.One;
                    // Finds the invoice's currency: the first line with a nonzero currency wins,
                    // and its exchange rate goes into cExRate. Only if all lines are local are the
                    // tenders searched the same way. With none found, iCurrency stays 0 and
                    // cExRate stays 1.
                    for (int c = 0; iCurrency == 0 && c < dvLines.Count; c++)
                    {
                        dv = dvLines[c];
                        iCurrency = Convert.ToInt16(dv["iCurrency"]);
                        if (iCurrency > 0) cExRate = Convert.ToDecimal(dv["cExchangeRate"]);
                    }
                    DataView dvTender = _dvTender;
                    dvTender.RowFilter = sRowFilter;
                    if (iCurrency == 0)
                    {
                        for (int c = 0; iCurrency == 0 && c < dvTender.Count; c++)
                        {
                            dv = dvTender[c];
                            iCurrency = Convert.ToInt16(dv["iCurrency"]);
                            if (iCurrency > 0) cExRate = Convert.ToDecimal(dv["cExchangeRate"]);
                        }
                    }

                    // bIsSumCurrency means everything is booked in local currency. Example: lines
                    // all in currency 2 and tenders all in currency 0 gives true. Lines all in
                    // currency 2 and tenders all in currency 2 gives false. With no lines at all,
                    // it stays false.
                    bool bIsSumCurrency = false;
                    bool bLinesCurrency = false;
                    bool bTenderCurrency = false;
                    // -1 marks "no rows". It is later copied into a line's currency when there are
                    // no tender rows.
                    Int16 iFirstLineCurr = -1;
                    Int16 iFirstTenderCurr = -1;

                    if (dvLines.Count > 0)
                    {
                        dv = dvLines[0];
                        iFirstLineCurr = Convert.ToInt16(dv["iCurrency"]);

                        for (int l = 0; !bLinesCurrency && l < dvLines.Count; l++)
                        {
                            dv = dvLines[l];
                            if (iFirstLineCurr != Convert.ToInt16(dv["iCurrency"])) bLinesCurrency = true;
                        }
                    }

                    if (dvTender.Count > 0)
                    {
                        dv = dvTender[0];
                        iFirstTenderCurr = Convert.ToInt16(dv["iCurrency"]);

                        for (int l = 0; !bTenderCurrency && l < dvTender.Count; l++)
                        {
                            dv = dvTender[l];
                            if (iFirstTenderCurr != Convert.ToInt16(dv["iCurrency"])) bTenderCurrency = true;
                        }
                    }

                    if (dvLines.Count > 0 && dvTender.Count > 0)
                    {
                        if (bLinesCurrency || bTenderCurrency) bIsSumCurrency = true;
                        else bIsSumCurrency = (iFirstLineCurr != iFirstTenderCurr);
                    }
                    else if (dvLines.Count > 0) bIsSumCurrency = bLinesCurrency;

                    // Income lines: one per filtered invoice line, credited to the income account,
                    // with the client as the opposite account.
                    for (int i1 = 0; i1 < dvLines.Count; i1++)
                    {
                        dv = dvLines[i1];
                        MoveIn = new CZoom_MoveInLine(_Params);
                        lstInvoiceLines.Add(MoveIn);

                        MoveIn.iInvoiceId = Convert.ToInt32(DVheaderLine["iInvoiceId"]);
                        MoveIn.iLineIndex = ++iLineIndex;
                        MoveIn.sRef1 = MoveIn.iInvoiceId.ToString();
                        MoveIn.sRef2 = Convert.ToInt32(DVheaderLine["iOrderId"]).ToString();
                        MoveIn.dtCreated = Convert.ToDateTime(DVheaderLine["dtCreated"]);
                        MoveIn.dtValue = Convert.ToDateTime(DVheaderLine["dtCreated"]);


                        int iItemInternalKey = Convert.ToInt32(dv["iItemInternalKey"]);
                        Int16 iRefType = Convert.ToInt16(dv["iRefType"]);
                        Int16 iRefRoomId = Convert.ToInt16(dv["iRefRoomId"]);

                        // The income account comes from the item setup. When that is empty, one of
                        // two parameter income accounts is used, chosen by the no-VAT flag.
                        MoveIn.sAcc = _BarcodesRepo.GetIncomeAcc(Convert.ToInt16(dv["iItemId"]), Convert.ToInt16(dv["iResItemId"]), Convert.ToInt16(DVheaderLine["iSalesSegment"]), iRefRoomId, iRefType, iItemInternalKey, bNoVat);
                        if (MoveIn.sAcc.Length == 0) MoveIn.sAcc = (bNoVat ? _Params.sAccIncome_NoNeedVat : _Params.sAccIncome_MustVat);
                        MoveIn.sAccOposit = sHashClientId;
                        MoveIn.iCurrency = Convert.ToInt16(dv["iCurrency"]);
                        // cAmount is the line's net amount. The difference between gross and net
                        // is kept in cLineAmountIncludeVat and summed into cSumIncome, which
                        // becomes the VAT line amount. Example: gross 117, net 100 adds 17.
                        MoveIn.cAmount = Math.Round(Convert.ToDecimal(dv["cLineAmount_NoVat"]), 4);
                        decimal cLineAmountIncludeVat = Math.Round(Convert.ToDecimal(dv["cLineAmount"]), 4) - MoveIn.cAmount;
                        // In the local-only case, a foreign line's net and VAT difference are
                        // multiplied by its own rate and the line becomes currency 0. Example: net
                        // 100 at rate 3.5 gives 350.
                        if (bIsSumCurrency)
                        {
                            if (MoveIn.iCurrency != 0)
                            {
                                MoveIn.iCurrency = 0;
                                MoveIn.cAmount = Convert.ToDecimal(dv["cLineAmount_NoVat"]) * Convert.ToDecimal(dv["cExchangeRate"]);
                                MoveIn.cAmount = Math.Round(MoveIn.cAmount, 4);
                                cLineAmountIncludeVat = cLineAmountIncludeVat * Convert.ToDecimal(dv["cExchangeRate"]);
                                cLineAmountIncludeVat = Math.Round(cLineAmountIncludeVat, 4);
                            }
                        }
                        else
                        {
                            // A foreign line keeps its foreign amount and gets a local amount of
                            // foreign times rate, with a zero rate treated as 1. A local line on
                            // an invoice whose currency is foreign gets a foreign amount of local
                            // divided by cExRate.
                            if (MoveIn.iCurrency > 0)
                            {
                                MoveIn.iCurrencyForiegn = MoveIn.iCurrency;
                                MoveIn.cAmountForiegn = MoveIn.cAmount;
                                MoveIn.cExchangeRate = Convert.ToDecimal(dv["cExchangeRate"]);
                                if (MoveIn.cExchangeRate == decimal.Zero) MoveIn.cExchangeRate = decimal.One;
                                MoveIn.cAmount = MoveIn.cAmountForiegn * MoveIn.cExchangeRate;
                                MoveIn.cAmount = Math.Round(MoveIn.cAmount, 4);
                            }
                            else if (iCurrency > 0)
                            {
                                MoveIn.iCurrencyForiegn = iCurrency;
                                MoveIn.cAmountForiegn = MoveIn.cAmount / cExRate;
                                MoveIn.cAmountForiegn = Math.Round(MoveIn.cAmountForiegn, 4);
                                MoveIn.cExchangeRate = cExRate;
                                if (MoveIn.cExchangeRate == decimal.Zero) MoveIn.cExchangeRate = decimal.One;
                            }

                            if (MoveIn.iCurrency > 0)
                            {
                                cLineAmountIncludeVat = cLineAmountIncludeVat * MoveIn.cExchangeRate;
                                cLineAmountIncludeVat = Math.Round(cLineAmountIncludeVat, 4);
                            }
                        }

                        // Only foreign lines have their VAT difference converted, so cSumIncome is
                        // always a local-currency total.
                        cSumIncome += cLineAmountIncludeVat;

                        // Tracks the account of the income line with the largest local amount.
                        // Only amounts above zero qualify, because the tracker starts at zero.
                        if (MoveIn.cAmount > cMustCreditIncomeOrRentLine)
                        {
                            sIncomeAccNo = MoveIn.sAcc;
                            cMustCreditIncomeOrRentLine = MoveIn.cAmount;
                        }

                        MoveIn.eDeditCredit = (bInvoice_IsCredit ? eDeditCredit_t.Debit : eDeditCredit_t.Credit);
                        MoveIn.sRemark = DVheaderLine["sClientName"].ToString();
                        MoveIn.sDetails = dv["sLineDesc"].ToString();
                        MoveIn.iQty = Convert.ToInt16(dv["iQty"]);


                        // Tsamir lines are looked up as Mehir, and XML lines as Main, for profit
                        // center purposes only; the income account above used the raw type.
                        iRefType = Convert.ToInt16(dv["iRefType"]);
                        if (iRefType == (Int16)eLineTypes_t.Tsamir)
                            iRefType = (Int16)eLineTypes_t.Mehir;
                        if (iRefType == (Int16)eLineTypes_t.XML)
                            iRefType = (Int16)eLineTypes_t.Main;

                        // A Main line attached to a parent room sub-item takes its profit center
                        // from that parent's sub-item and room instead of its own.
                        if (iRefType == (Int16)eLineTypes_t.Main && Convert.ToInt32(dv["iParentRoom_SubItemId"]) > 0)
                        {
                            iItemInternalKey = Convert.ToInt32(dv["iParentRoom_SubItemId"]);
                            iRefRoomId = Convert.ToInt16(dv["iParentRoom_RoomId"]);
                            MoveIn.sProfitCenter = _BarcodesRepo.GetProfitCenter(_iInvoiceItemId, Convert.ToInt16(dv["iResItemId"]), Convert.ToInt16(DVheaderLine["iSalesSegment"]), iRefRoomId, iRefType, iItemInternalKey);
                        }
                        else
                        {
                            iItemInternalKey = Convert.ToInt32(dv["iItemInternalKey"]);
                            iRefRoomId = Convert.ToInt16(dv["iRefRoomId"]);
                            MoveIn.sProfitCenter = _BarcodesRepo.GetProfitCenter(_iInvoiceItemId, Convert.ToInt16(dv["iResItemId"]), Convert.ToInt16(DVheaderLine["iSalesSegment"]), iRefRoomId, iRefType, iItemInternalKey);
                        }

                        // First fallback: read the order behind the invoice and its reservation
                        // lines. The lookup is retried with the line's own sales segment only if
                        // every reservation line shares one nonzero sub-item and one room. An
                        // unreadable order id counts as 0 and skips the retry.
                        if (_Params.bMustUseProfitCenter && MoveIn.sProfitCenter.Length == 0)
                        {
                            DataSet dsOrderHeader = _DBInterface.dsInvoiceHeader(_iInvoiceItemId, Convert.ToInt32(DVheaderLine["iInvoiceInternalKey"]), Convert.ToInt32(DVheaderLine["iInvoiceInternalKey"]), (Int16)0);
                            int iOrderId = 0;
                            try { iOrderId = Convert.ToInt32(dsOrderHeader.Tables[0].Rows[0]["iOrderId"]); }
                            catch { iOrderId = 0; }
                            if (iOrderId > 0)
                            {
                                DataSet dsMainResLines = _DBInterface.dsResLines(Convert.ToInt16(dv["iResItemId"]), iOrderId, (Int16)0);
                                int MaxSubItem = 0;
                                int MinSubItem = 0;
                                Int16 MaxRoomId = 0;
                                Int16 MinRoomId = 0;
                                // Zero serves as "not set yet" in these min and max trackers, so a
                                // row with id 0 resets the comparison instead of taking part in
                                // it.
                                foreach (DataRow dr in dsMainResLines.Tables[0].Rows)
                                {
                                    if (MaxSubItem == 0 || MaxSubItem < Convert.ToInt32(dr["iSubItemId"])) MaxSubItem = Convert.ToInt32(dr["iSubItemId"]);
                                    if (MinSubItem == 0 || MinSubItem > Convert.ToInt32(dr["iSubItemId"])) MinSubItem = Convert.ToInt32(dr["iSubItemId"]);

                                    if (MaxRoomId == 0 || MaxRoomId < Convert.ToInt16(dr["iRoomId"])) MaxRoomId = Convert.ToInt16(dr["iRoomId"]);
                                    if (MinRoomId == 0 || MinRoomId > Convert.ToInt16(dr["iRoomId"])) MinRoomId = Convert.ToInt16(dr["iRoomId"]);
                                }
                                if (MaxSubItem > 0 && MaxSubItem == MinSubItem && MaxRoomId == MinRoomId)
                                {
                                    MoveIn.sProfitCenter = _BarcodesRepo.GetProfitCenter(_iInvoiceItemId, Convert.ToInt16(dv["iResItemId"]), Convert.ToInt16(dv["iSalesSegment"]), iRefRoomId, iRefType, iItemInternalKey);
                                }
                            }

                        }

                        // Second fallback: the item key goes back to the line's own key, or 0 if
                        // unreadable, while the room id keeps whichever value was chosen above,
                        // and the lookup is retried with the line's sales segment.
                        if (_Params.bMustUseProfitCenter && MoveIn.sProfitCenter.Length == 0)
                        {
                            try { iItemInternalKey = Convert.ToInt32(dv["iItemInternalKey"]); }
                            catch { iItemInternalKey = 0; }
                            MoveIn.sProfitCenter = _BarcodesRepo.GetProfitCenter(_iInvoiceItemId, Convert.ToInt16(dv["iResItemId"]), Convert.ToInt16(dv["iSalesSegment"]), iRefRoomId, iRefType, iItemInternalKey);
                            if (_Params.bMustUseProfitCenter && MoveIn.sProfitCenter.Length == 0)
                            {
                                bRes = false;

                                // Builds a Hebrew message with the invoice number and, when found,
                                // the extra's description for Main lines, or the sub-item
                                // description plus the room name for Mehir lines.
                                string sMsg = "מרכז רווח -  אינו מוגדר";
                                sMsg += "\nמספר חשבונית: " + DVheaderLine["iInvoiceId"].ToString();
                                string sDetails = "";
                                if (iRefType == (Int16)eLineTypes_t.Main)
                                {
                                    try { sDetails = _Items[Convert.ToInt16(dv["iResItemId"])].Extras.GetExtraBy_iExtraId(iItemInternalKey).sDesc; }
                                    catch { };
                                    if (sDetails.Length > 0)
                                        sMsg += "\n" + sDetails;
                                }
                                else if (iRefType == (Int16)eLineTypes_t.Mehir)
                                {
                                    sDetails = _Items[Convert.ToInt16(dv["iResItemId"])].SubItems.GetSI(iItemInternalKey).sDesc;
                                    if (sDetails == null) sDetails = "";
                                    if (sDetails.Length > 0)
                                        sMsg += "\n" + sDetails;
                                    if (iRefRoomId > 0)
                                    {
                                        try { sDetails = _Items[Convert.ToInt16(dv["iResItemId"])].Rooms[iRefRoomId].sRoomName; }
                                        catch { };
                                        if (sDetails.Length > 0)
                                            sMsg += " - " + sDetails;
                                    }
                                }

                                sErrMsg += sMsg;

                                return bRes;
                            }
                        }

                        lstMoveInLines.Add(MoveIn);
                        // Keeps the first income line that stays in a foreign currency. The VAT
                        // line takes its currency and rate from it.
                        if (BiggestIncomeLine == null && MoveIn.iCurrency > 0) BiggestIncomeLine = MoveIn;
                    }

                    // The VAT line is written only when the summed VAT difference is positive and
                    // the header reports item lines. A credit note with positive line amounts
                    // still qualifies, because the side is flipped instead of the sign.
                    if (bRes && cSumIncome > decimal.Zero && iCountILines > 0)
                    {
                        MoveIn = new CZoom_MoveInLine(_Params);
                        MoveIn.iInvoiceId = Convert.ToInt32(DVheaderLine["iInvoiceId"]);
                        MoveIn.iLineIndex = ++iLineIndex;
                        MoveIn.sRef1 = MoveIn.iInvoiceId.ToString();
                        MoveIn.sRef2 = Convert.ToInt32(DVheaderLine["iOrderId"]).ToString();
                        MoveIn.dtCreated = Convert.ToDateTime(DVheaderLine["dtCreated"]);
                        MoveIn.dtValue = Convert.ToDateTime(DVheaderLine["dtCreated"]);

                        MoveIn.sAcc = _Params.sAccVat;
                        MoveIn.sAccOposit = sHashClientId;
                        MoveIn.iCurrency = Convert.ToInt16(DVheaderLine["iCurrency"]);
                        MoveIn.cAmount = cSumIncome;
                        // Currency choice for the VAT line: local when bIsSumCurrency is set;
                        // otherwise the first foreign income line's currency when the header is
                        // local; otherwise the header's own currency and rate. The foreign amount
                        // is the local amount divided by the rate.
                        if (bIsSumCurrency) MoveIn.iCurrency = 0;
                        else if (MoveIn.iCurrency == 0 && BiggestIncomeLine != null && BiggestIncomeLine.iCurrency > 0)
                        {
                            MoveIn.iCurrency = BiggestIncomeLine.iCurrency;
                            MoveIn.cExchangeRate = BiggestIncomeLine.cExchangeRate;
                            if (MoveIn.cExchangeRate == decimal.Zero) MoveIn.cExchangeRate = decimal.One;
                            MoveIn.cAmountForiegn = MoveIn.cAmount / MoveIn.cExchangeRate;
                            MoveIn.cAmountForiegn = Math.Round(MoveIn.cAmountForiegn, 4);

                        }
                        else if (MoveIn.iCurrency > 0)
                        {
                            MoveIn.cExchangeRate = Convert.ToDecimal(DVheaderLine["cExchangeRate"]);
                            if (MoveIn.cExchangeRate == decimal.Zero) MoveIn.cExchangeRate = decimal.One;
                            MoveIn.cAmountForiegn = MoveIn.cAmount / MoveIn.cExchangeRate;
                            MoveIn.cAmountForiegn = Math.Round(MoveIn.cAmountForiegn, 4);
                        }

                        MoveIn.eDeditCredit = (bInvoice_IsCredit ? eDeditCredit_t.Debit : eDeditCredit_t.Credit);
                        MoveIn.sRemark = DVheaderLine["sClientName"].ToString();
                        lstMoveInLines.Add(MoveIn);
                        // Kept so the client line below can be balanced against the VAT amount.
                        VatLine = MoveIn;
                    }


                    // Ends up holding the balanced local amount of the client line. The tender
                    // section uses it to fix a one-cent gap.
                    decimal cLastVatAmount = decimal.Zero;
                    // Client line for the invoice side: the full header amount, on the side
                    // opposite the income and VAT lines, with the largest income account as its
                    // opposite account.
                    if (bRes && iCountILines > 0)
                    {
                        MoveIn = new CZoom_MoveInLine(_Params);
                        MoveIn.iInvoiceId = Convert.ToInt32(DVheaderLine["iInvoiceId"]);
                        MoveIn.iLineIndex = ++iLineIndex;
                        MoveIn.sRef1 = MoveIn.iInvoiceId.ToString();
                        MoveIn.sRef2 = Convert.ToInt32(DVheaderLine["iOrderId"]).ToString();
                        MoveIn.dtCreated = Convert.ToDateTime(DVheaderLine["dtCreated"]);
                        MoveIn.dtValue = Convert.ToDateTime(DVheaderLine["dtCreated"]);

                        MoveIn.sAcc = sHashClientId;
                        MoveIn.iCurrency = Convert.ToInt16(DVheaderLine["iCurrency"]);
                        MoveIn.cAmount = Convert.ToDecimal(DVheaderLine["cAmount"]);
                        // Unlike the VAT line, a local header here takes the invoice currency and
                        // rate found from lines or tenders at the start.
                        if (bIsSumCurrency) MoveIn.iCurrency = 0;
                        else if (MoveIn.iCurrency == 0 && iCurrency > 0)
                        {
                            MoveIn.iCurrency = iCurrency;
                            MoveIn.cExchangeRate = cExRate;
                            if (MoveIn.cExchangeRate == decimal.Zero) MoveIn.cExchangeRate = decimal.One;
                            MoveIn.cAmountForiegn = MoveIn.cAmount / MoveIn.cExchangeRate;
                            MoveIn.cAmountForiegn = Math.Round(MoveIn.cAmountForiegn, 4);
                        }
                        else if (MoveIn.iCurrency > 0)
                        {
                            MoveIn.cExchangeRate = Convert.ToDecimal(DVheaderLine["cExchangeRate"]);
                            if (MoveIn.cExchangeRate == decimal.Zero) MoveIn.cExchangeRate = decimal.One;
                            MoveIn.cAmountForiegn = MoveIn.cAmount / MoveIn.cExchangeRate;
                            MoveIn.cAmountForiegn = Math.Round(MoveIn.cAmountForiegn, 4);
                        }

                        MoveIn.sAccOposit = sIncomeAccNo;
                        MoveIn.eDeditCredit = (bInvoice_IsCredit ? eDeditCredit_t.Credit : eDeditCredit_t.Debit);
                        MoveIn.sRemark = MoveIn.sDetails = DVheaderLine["sClientName"].ToString();
                        lstMoveInLines.Add(MoveIn);

                        // Income lines are rounded to 2 decimals only now, after their 4-decimal
                        // values were compared and summed for VAT.
                        for (i = 0; i < lstInvoiceLines.Count; i++)
                        {
                            ((CZoom_MoveInLine)lstInvoiceLines[i]).cAmountForiegn = Math.Round(((CZoom_MoveInLine)lstInvoiceLines[i]).cAmountForiegn, 2);
                            ((CZoom_MoveInLine)lstInvoiceLines[i]).cAmount = Math.Round(((CZoom_MoveInLine)lstInvoiceLines[i]).cAmount, 2);
                        }
                        decimal cSumAmountForiegn = decimal.Zero;
                        for (i = 0; i < lstInvoiceLines.Count; i++)
                        {
                            cSumAmountForiegn += ((CZoom_MoveInLine)lstInvoiceLines[i]).cAmountForiegn;
                        }
                        // The sides are always set opposite each other above, so when a VAT line
                        // exists its amount lands in cVatLineOpos and cVatLineSum stays zero.
                        decimal cVatLineSum = (VatLine == null ? decimal.Zero : (MoveIn.eDeditCredit == VatLine.eDeditCredit ? VatLine.cAmountForiegn : decimal.Zero));
                        decimal cVatLineOpos = (VatLine == null ? decimal.Zero : (MoveIn.eDeditCredit != VatLine.eDeditCredit ? VatLine.cAmountForiegn : decimal.Zero));
                        // If client plus same-side VAT differs from income plus opposite-side VAT
                        // by less than 1, the client amount is set to close the gap. Larger gaps
                        // are left as they are. Example: income 150.01, VAT 25.50 and client
                        // 175.50 makes the client 175.51.
                        if (MoveIn.cAmountForiegn + cVatLineSum != cSumAmountForiegn + cVatLineOpos)
                        {
                            if (Math.Abs(MoveIn.cAmountForiegn + cVatLineSum - (cSumAmountForiegn + cVatLineOpos)) < decimal.One)
                            {
                                MoveIn.cAmountForiegn = cSumAmountForiegn + cVatLineOpos - cVatLineSum;
                            }
                        }

                        // The same balancing is repeated for local amounts, reusing
                        // cSumAmountForiegn as the sum of local cAmount values.
                        cSumAmountForiegn = decimal.Zero;
                        for (i = 0; i < lstInvoiceLines.Count; i++)
                        {
                            cSumAmountForiegn += ((CZoom_MoveInLine)lstInvoiceLines[i]).cAmount;
                        }
                        cVatLineSum = (VatLine == null ? decimal.Zero : (MoveIn.eDeditCredit == VatLine.eDeditCredit ? VatLine.cAmount : decimal.Zero));
                        cVatLineOpos = (VatLine == null ? decimal.Zero : (MoveIn.eDeditCredit != VatLine.eDeditCredit ? VatLine.cAmount : decimal.Zero));
                        if (MoveIn.cAmount + cVatLineSum != cSumAmountForiegn + cVatLineOpos)
                        {
                            if (Math.Abs(MoveIn.cAmount + cVatLineSum - (cSumAmountForiegn + cVatLineOpos)) < decimal.One)
                            {
                                MoveIn.cAmount = cSumAmountForiegn + cVatLineOpos - cVatLineSum;
                            }
                        }

                        cLastVatAmount = MoveIn.cAmount;
                    }

                    // From here on, sClientAccNo and cMustCreditIncomeOrRentLine track the tender
                    // with the largest amount instead of the income line.
                    sClientAccNo = "";
                    cMustCreditIncomeOrRentLine = decimal.Zero;
                    for (int i2 = 0; bRes && i2 < dvTender.Count; i2++)
                    {
                        dv = dvTender[i2];
                        Int16 iTenderType = Convert.ToInt16(dv["iTenderId"]);
                        Int16 iTenerIssuer = 0;

                        decimal cInstalment_FirstPaymentAmount = decimal.Zero;
                        decimal cInstalment_PaymentAmount = decimal.Zero;
                        int iInstalmentPaymentCount = 1;
                        string sInstalments = "";

                        // For a credit-card tender, sDetails is the source of everything below.
                        // Its first character is parsed as the issuer, and 1 is used if it is not
                        // a number.
                        if (iTenderType == (Int16)eTenderTypes_t.CC)
                        {
                            sInstalments = dv["sDetails"].ToString();
                            try { iTenerIssuer = Convert.ToInt16(sInstalments.Substring(0, 1)); }
                            catch { iTenerIssuer = 1; }
                            // With splitting on, the ';' fields are read as: field 2 the number of
                            // payments, field 3 the first payment, field 4 each later payment. A
                            // parse failure keeps 1 payment and amounts of 0. Example: fields 3,
                            // 40 and 30 give three lines of 40, 30 and 30.
                            if (bSapareateValueDate_OnCCPayments)
                            {
                                string[] sInstalmentsLines = sInstalments.Split(Convert.ToChar(";"));
                                try { iInstalmentPaymentCount = Convert.ToInt16(sInstalmentsLines[2]); }
                                catch { }
                                try
                                {
                                    cInstalment_FirstPaymentAmount = Convert.ToDecimal(sInstalmentsLines[3]);
                                    cInstalment_PaymentAmount = Convert.ToDecimal(sInstalmentsLines[4]);
                                }
                                catch { }
                            }
                        }

                        // One journal line per instalment; a tender that is not split runs once. A
                        // parsed count of 0 or less writes no line for that tender.
                        for (int instalmentIndex = 0; instalmentIndex >= 0 && instalmentIndex < iInstalmentPaymentCount; instalmentIndex++)
                        {
                            MoveIn = new CZoom_MoveInLine(_Params);
                            lstCCLines.Add(MoveIn);

                            MoveIn.iInvoiceId = Convert.ToInt32(DVheaderLine["iInvoiceId"]);
                            MoveIn.iLineIndex = ++iLineIndex;
                            MoveIn.sRef1 = MoveIn.iInvoiceId.ToString();
                            MoveIn.sRef2 = "";
                            // Keeps at most the last five characters of the first ';' field of
                            // sInstalments, which is filled only in the credit-card branch above.
                            if (iTenderType == (Int16)eTenderTypes_t.Cheque)
                            {
                                try
                                {
                                    string sRef2 = sInstalments.Split(Convert.ToChar(";"))[0];
                                    if (sRef2.Length > 5) sRef2 = sRef2.Substring(sRef2.Length - 5);
                                    MoveIn.sRef2 = sRef2;
                                }
                                catch
                                {
                                }
                            }
                            else if (iTenderType == (Int16)eTenderTypes_t.CC)
                            {
                                try
                                {
                                    string sRef2 = "";
                                    string[] iCCInstalmentsLines = sInstalments.Split(Convert.ToChar(";"));
                                    // Uses field 5 of the details, trimmed to its last four
                                    // characters, so "123456789" becomes "6789". A missing field
                                    // gives an empty reference.
                                    try { sRef2 = iCCInstalmentsLines[5]; }
                                    catch { sRef2 = ""; }

                                    if (sRef2.Length > 4) sRef2 = sRef2.Substring(sRef2.Length - 4);
                                    MoveIn.sRef2 = sRef2;
                                }
                                catch { };
                            }

                            MoveIn.dtCreated = Convert.ToDateTime(DVheaderLine["dtCreated"]);
                            // Split instalments get value dates one month apart, starting on the
                            // invoice date. Example: three payments get the created date, plus one
                            // month and plus two months.
                            if (bSapareateValueDate_OnCCPayments && iInstalmentPaymentCount > 1)
                            {
                                MoveIn.dtValue = Convert.ToDateTime(DVheaderLine["dtCreated"]).AddMonths(instalmentIndex);
                            }
                            else
                            {
                                MoveIn.dtValue = Convert.ToDateTime(DVheaderLine["dtCreated"]);
                            }


                            MoveIn.iCurrency = Convert.ToInt16(dv["iCurrency"]);
                            // The cash account depends on tender type, currency and, for cards,
                            // the issuer. If none is found, a Hebrew message naming the tender
                            // type and local or foreign currency is appended. The remaining
                            // instalments of this tender are still added, and then the tender loop
                            // and the balancing below stop.
                            MoveIn.sAcc = _AccKupa.GetAccKupa(_iInvoiceItemId, _iInvoiceItemId, iTenderType, MoveIn.iCurrency, iTenerIssuer);
                            if (MoveIn.sAcc.Length == 0)
                            {
                                bRes = false;
                                string sLine = "";

                                switch (iTenderType)
                                {
                                    case (int)eTenderTypes_t.Cash:
                                        {
                                            sLine += "מזומן";
                                            break;
                                        }
                                    case (int)eTenderTypes_t.Cheque:
                                        {
                                            sLine += "שיקים";
                                            break;
                                        }
                                    case (int)eTenderTypes_t.CC:
                                        {
                                            sLine += "כ. אשראי";
                                            break;
                                        }
                                    case (int)eTenderTypes_t.BankTransfer:
                                        {
                                            sLine += "העבר בנקאית";
                                            break;
                                        }
                                    default:
                                        {
                                            sLine += "סוג תשלום לא ידוע";
                                            break;
                                        }
                                }
                                if (MoveIn.iCurrency == 0) sLine += " שקלי"; else sLine += " מטבע חוץ";

                                sErrMsg += DVheaderLine["iInvoiceId"].ToString() + ": חשבון קופה אינו מוגדר\n" + sLine;

                            }
                            MoveIn.sAccOposit = sHashClientId;

                            // Split instalments use the parsed payment amounts instead of the
                            // tender total, so their sum need not match the tender's cAmount.
                            if (bSapareateValueDate_OnCCPayments && iInstalmentPaymentCount > 1)
                            {
                                MoveIn.cAmount = (instalmentIndex == 0 ? cInstalment_FirstPaymentAmount : cInstalment_PaymentAmount);
                            }
                            else
                            {
                                MoveIn.cAmount = Convert.ToDecimal(dv["cAmount"]);
                            }
                            // Credit notes negate the tender amount while also swapping the side,
                            // unlike the invoice-side lines, which only swap the side.
                            if (iInvoiceType == (Int16)eRecieptType_t.Credit) MoveIn.cAmount = MoveIn.cAmount * decimal.MinusOne;
                            if (MoveIn.iCurrency > 0)
                            {
                                MoveIn.cExchangeRate = Convert.ToDecimal(dv["cExchangeRate"]);
                                if (MoveIn.cExchangeRate == decimal.Zero) MoveIn.cExchangeRate = decimal.One;
                                MoveIn.cAmountForiegn = MoveIn.cAmount / MoveIn.cExchangeRate;
                                MoveIn.cAmountForiegn = Math.Round(MoveIn.cAmountForiegn, 4);
                            }
                            // The first tender's account is always taken. A later tender replaces
                            // it when its cAmount exceeds the stored value, and the stored value
                            // is scaled by the rate when the rate is above 1.
                            if (sClientAccNo.Length == 0 || MoveIn.cAmount > cMustCreditIncomeOrRentLine)
                            {
                                sClientAccNo = MoveIn.sAcc;
                                cMustCreditIncomeOrRentLine = MoveIn.cAmount * (MoveIn.cExchangeRate > decimal.One ? MoveIn.cExchangeRate : decimal.One);
                            }
                            MoveIn.eDeditCredit = (bInvoice_IsCredit ? eDeditCredit_t.Credit : eDeditCredit_t.Debit);
                            MoveIn.sRemark = MoveIn.sDetails = DVheaderLine["sClientName"].ToString();
                            lstMoveInLines.Add(MoveIn);
                        }
                    }


                    // Client counter line for the tenders: the header's full amount, unsigned,
                    // with the largest tender's account as its opposite account. It uses the
                    // single tender currency, or the header currency when tenders mix currencies,
                    // and -1 when there are no tender rows.
                    if (bRes && iCount_ITender > 0)
                    {
                        MoveIn = new CZoom_MoveInLine(_Params);
                        MoveIn.iInvoiceId = Convert.ToInt32(DVheaderLine["iInvoiceId"]);
                        MoveIn.iLineIndex = ++iLineIndex;
                        MoveIn.sRef1 = MoveIn.iInvoiceId.ToString();
                        MoveIn.sRef2 = "";
                        MoveIn.dtCreated = Convert.ToDateTime(DVheaderLine["dtCreated"]);
                        MoveIn.dtValue = Convert.ToDateTime(DVheaderLine["dtCreated"]);

                        MoveIn.sAcc = sHashClientId;
                        if (!bTenderCurrency) MoveIn.iCurrency = iFirstTenderCurr;
                        else MoveIn.iCurrency = Convert.ToInt16(DVheaderLine["iCurrency"]);
                        MoveIn.cAmount = Convert.ToDecimal(DVheaderLine["cAmount"]);
                        if (MoveIn.iCurrency > 0)
                        {
                            MoveIn.cExchangeRate = Convert.ToDecimal(DVheaderLine["cExchangeRate"]);
                            if (MoveIn.cExchangeRate == decimal.Zero) MoveIn.cExchangeRate = decimal.One;
                            MoveIn.cAmountForiegn = MoveIn.cAmount / MoveIn.cExchangeRate;
                            MoveIn.cAmountForiegn = Math.Round(MoveIn.cAmountForiegn, 4);
                            MoveIn.cAmountForiegn = Math.Round(MoveIn.cAmountForiegn, 2);
                        }
                        MoveIn.sAccOposit = sClientAccNo;
                        MoveIn.eDeditCredit = (bInvoice_IsCredit ? eDeditCredit_t.Debit : eDeditCredit_t.Credit);
                        MoveIn.sRemark = MoveIn.sDetails = DVheaderLine["sClientName"].ToString();
                        lstMoveInLines.Add(MoveIn);


                        decimal cSumCC = decimal.Zero;
                        // lstCCLines holds every tender line, not only card ones. They are rounded
                        // to 2 decimals before summing.
                        for (i = 0; i < lstCCLines.Count; i++)
                        {
                            ((CZoom_MoveInLine)lstCCLines[i]).cAmountForiegn = Math.Round(((CZoom_MoveInLine)lstCCLines[i]).cAmountForiegn, 2);
                            ((CZoom_MoveInLine)lstCCLines[i]).cAmount = Math.Round(((CZoom_MoveInLine)lstCCLines[i]).cAmount, 2);
                        }
                        for (i = 0; i < lstCCLines.Count; i++)
                        {
                            cSumCC += ((CZoom_MoveInLine)lstCCLines[i]).cAmountForiegn;
                        }

                        // A gap under 1 between the client line and the signed sum of tender lines
                        // replaces the client amount with that sum. On credit notes the sum is
                        // negative, so the gap is usually too big to qualify. Example: three
                        // tenders of 33.33 against 100.00 make the client 99.99.
                        if (MoveIn.cAmountForiegn != Math.Abs(cSumCC))
                        {
                            if (Math.Abs(MoveIn.cAmountForiegn - cSumCC) < decimal.One)
                            {
                                MoveIn.cAmountForiegn = cSumCC;
                            }
                        }

                        cSumCC = decimal.Zero;
                        for (i = 0; i < lstCCLines.Count; i++)
                        {
                            cSumCC += ((CZoom_MoveInLine)lstCCLines[i]).cAmount;
                        }

                        if (MoveIn.cAmount != Math.Abs(cSumCC))
                        {
                            if (Math.Abs(MoveIn.cAmount - cSumCC) < decimal.One)
                            {
                                MoveIn.cAmount = cSumCC;
                            }
                        }
                        try
                        {
                            // An exact one-cent gap between the invoice-side client amount and the
                            // tender-side client amount is moved onto both the tender client line
                            // and the first tender line. Example: 100.00 against 99.99 adds 0.01
                            // to each. With no tender lines, the index throws and the empty catch
                            // skips this.
                            if (cLastVatAmount > decimal.Zero && Math.Abs(cLastVatAmount - MoveIn.cAmount) == Convert.ToDecimal(0.01))
                            {
                                decimal cAdjust = cLastVatAmount - MoveIn.cAmount;
                                MoveIn.cAmount += cAdjust;
                                ((CZoom_MoveInLine)lstCCLines[0]).cAmount += cAdjust;
                            }
                        }
                        catch { };
                    }
                }
            }
            catch (Exception Excp)
            {
                // Any exception, such as a missing column or a failed conversion, gives false with
                // no message added to sErrMsg.
                bRes = false;
            }

            return bRes;
        }
    }
}
