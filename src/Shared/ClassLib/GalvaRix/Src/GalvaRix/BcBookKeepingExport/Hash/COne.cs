/*
 * Builds a bookkeeping export for a run of invoices and writes it as a fixed-width text file. Fill
 * must run first. It loads parameters and then LoadDataSets groups the header, line and tender
 * views into one CInvoiceHeader per invoice. FillLines then turns each invoice into
 * COne_MoveInLine records in the shared lstMoveInLines list and sets the header and footer totals.
 * WriteToFile (or FileLines) then serialises that list. Any exception inside these stages is
 * swallowed and reported only as a false return. sErrMsg is appended to only when a tender account
 * cannot be resolved.
 */
namespace GalvaRix.HashExport
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Text;

    using EzModel.Data;

    using EZCommon;

    public class COne : BCBookKeepingExport
    {
        /// <summary>
        /// Invoices keyed by the header's sKey. Line and tender rows are attached by rebuilding an
        /// "iItemId~iInvoiceType~iInvoiceInternalKey" key. Any row whose key matches no entry here
        /// is silently dropped.
        /// </summary>
        private readonly Dictionary<string, CInvoiceHeader> lstHeaders = new Dictionary<string, CInvoiceHeader>();

        private COne_HeaderLine HeaderLine;

        private COne_FooterLine FooterLine = new COne_FooterLine();

        /// <summary>
        /// Runs the stages in order and stops at the first one that returns false. The header and
        /// footer are created with the company code even when InitParams fails, so WriteToFile
        /// always has them to print.
        /// </summary>
        public override bool Fill(ref string sErrMsg)
        {
            var bOk = true;
            try
            {
                if (this._BarcodesRepo == null)
                {
                    this._BarcodesRepo = new CBarcodesRepo(this._DBInterface, this._Items, EZCommon.eLang_t.HE, this._iInvoiceItemId);
                }

                if (this._AccKupa == null)
                {
                    this._AccKupa = new CAccKupa(this._DBInterface);
                }

                this._AccKupa = new CAccKupa(this._DBInterface);

                // Parameters must be loaded before the header line is built, because the company
                // code comes from _Params.
                bOk = this.InitParams();
                this.HeaderLine = new COne_HeaderLine(this._Params.sHash_sCompanyCode);
                this.FooterLine.sCompanyCode = this.HeaderLine.sCompanyCode;

                if (bOk)
                {
                    bOk = this.LoadDataSets();
                }

                if (bOk)
                {
                    bOk = this.FillLines(ref sErrMsg);
                }
            }
            catch (Exception)
            {
                bOk = false;
            }

            return bOk;
        }

        /// <summary>
        /// Each line's parameterless ToString uses its own iLineIndex as the index field, so this
        /// output numbers every record separately. WriteToFile instead numbers records per invoice.
        /// </summary>
        public override string[] FileLines()
        {
            COne_MoveInLine x;
            ArrayList arrRet = new ArrayList();

            for (int s = 0; s < this.lstMoveInLines.Count; s++)
            {
                x = (COne_MoveInLine)this.lstMoveInLines[s];
                arrRet.Add(x.ToString());
            }

            return (string[])arrRet.ToArray(typeof(string));
        }

        /// <summary>
        /// Appends to KALTA212.txt: one header line, every move-in line, then one footer line. If
        /// the requested directory cannot be created, it falls back to a "Hash" folder at the root
        /// of the current directory's drive. Returns false if the encoding name or the file write
        /// fails.
        /// </summary>
        public override bool WriteToFile(string sDirPath)
        {
            var bOk = true;
            COne_MoveInLine CurrLine = null;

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

            string sFileName = Path.Combine(sDirPath, "KALTA212.txt");

            int iInv_l = 0;
            int iCurrInv = 0;
            try
            {
                // The second argument true opens the file in append mode, so each call adds a
                // complete header/lines/footer block after any earlier content.
                using (StreamWriter SW = new StreamWriter(sFileName, true, Encoding.GetEncoding(this._Params.sEncoding)))
                {
                    SW.WriteLine(this.HeaderLine.ToString());
                    for (var l = 0; bOk && l < this.lstMoveInLines.Count; l++)
                    {
                        CurrLine = (COne_MoveInLine)this.lstMoveInLines[l];
                        // The index rises only when the invoice id differs from the previous
                        // line's id. For example, ids 17, 17, 18, 17 are printed with indexes 1,
                        // 1, 2, 3, so lines must stay grouped by invoice to share a number.
                        if (CurrLine.iInvoiceId != iCurrInv)
                        {
                            iInv_l++;
                            iCurrInv = CurrLine.iInvoiceId;
                        }

                        SW.WriteLine(CurrLine.ToString(iInv_l));
                    }

                    SW.WriteLine(this.FooterLine.ToString());

                    SW.Flush();
                    SW.Close();
                }
            }
            catch (Exception)
            {
                bOk = false;
            }

            return bOk;
        }

        /// <summary>
        /// Walks the invoices in dictionary order and adds records to lstMoveInLines in this order:
        /// a client debit line, one income credit line per invoice line, then receipt debit lines
        /// per tender. Once every invoice is processed without error, it sets the header month and
        /// the footer totals. iLineIndex runs across the whole export, not per invoice.
        /// </summary>
        protected override bool FillLines(ref string sErrMsg)
        {
            bool bPayedFromKupa = false;
            bool bFirstTimeinKupa = true;
            bool bOk = true;

            COne_MoveInLine ln;

            int iLineIndex = 0;
            decimal cInvTotal = 0;
            string sKupaAccount = string.Empty;
            string sClientAcc = string.Empty;
            decimal cKupa = 0;

            COne_MoveInLine hLine = null;
            ArrayList arrLines = new ArrayList();
            ArrayList arrTenderLine = new ArrayList();

            int l = 0;

            try
            {

                foreach (KeyValuePair<string, CInvoiceHeader> iHeader in this.lstHeaders)
                {
                    CInvoiceHeader CurrHeader = iHeader.Value;

                    sKupaAccount = string.Empty;
                    cKupa = 0;
                    cInvTotal = 0;

                    // An invoice type of 3 marks a credit invoice, and an invoice with zero header
                    // VAT is treated as VAT-exempt. That flag chooses which fallback client and
                    // income accounts are used.
                    var CreditInvoice = CurrHeader.iInvoiceType == 3;
                    sClientAcc = CurrHeader.sHashClientId;
                    var bWithNoVat = CurrHeader.cVat == 0;
                    var bPriceWithNoVat = CurrHeader.bPriceWithNoVat;
                    // The client's own account is used when the client has one. LoadDataSets
                    // leaves it empty for invoices with no client, which leads here to the
                    // parameter accounts.
                    if (sClientAcc.Length == 0)
                    {
                        sClientAcc = bWithNoVat ? this._Params.sAccClient_NoNeedVat : this._Params.sAccClient_MustVat;
                    }

                    COne_MoveInLine CurrLine = null;

                    if (bOk)
                    {
                        // The client line is created under the same condition that the income loop
                        // below runs on. Each income line needs CurrLine set in order to add its
                        // amount to it.
                        if ((bFirstTimeinKupa && CurrHeader.iInvoiceType != 1) || (bPayedFromKupa && CurrHeader.iInvoiceType == 1))
                        {
                            ln = new COne_MoveInLine(this._Params);
                            CurrLine = ln;
                            ln.eLineType = eOneLineType_t.ClientInv;
                            ln.iInvoiceId = CurrHeader.iInvoiceId;
                            ln.iLineIndex = ++iLineIndex;


                            ln.sRef1 = ln.iInvoiceId.ToString();
                            ln.sRef2 = CurrHeader.iOrderId.ToString();

                            ln.dtCreated = CurrHeader.dtCreated;
                            ln.dtValue = CurrHeader.dtValue;

                            ln.sAcc = sClientAcc;

                            // When this option is set, the client account is replaced by the
                            // cash-register account for the first tender line. For card tenders,
                            // the card type is the first digit of sDetails, or 1 if that character
                            // is not numeric. Any failure keeps the client account.
                            if (this._Params.bHash_KupaAccAsClientAcc)
                            {
                                try
                                {
                                    Int16 iCardType = 0;
                                    if (CurrHeader.lstTenderLines != null
                                        && CurrHeader.lstTenderLines.Count > 0)
                                    {
                                        CTenderLine tl = CurrHeader.lstTenderLines[0];
                                        if (tl.iTenderId == 3)
                                        {
                                            string ccard_details_str = (tl.sDetails);
                                            try
                                            {
                                                iCardType =
                                                    Convert.ToInt16(
                                                        ccard_details_str.Substring(0, 1));
                                            }
                                            catch
                                            {
                                                iCardType = 1;
                                            }
                                        }

                                        ln.iCurrency = tl.iCurrency;


                                        string sKupaAccHe_notneeded = this._AccKupa.GetAccKupa(CurrHeader.iItemId, CurrHeader.iResItemId,
                                            tl.iTenderId, ln.iCurrency, iCardType);
                                        if (!string.IsNullOrEmpty(sKupaAccHe_notneeded))
                                            ln.sAcc = sKupaAccHe_notneeded;
                                    }
                                }
                                catch { }
                            }

                            // The client line is always written in local currency, whatever
                            // currency the first tender used.
                            ln.iCurrency = 0;

                            // This initial gross total is overwritten by the income loop, which
                            // rebuilds it from the invoice lines.
                            ln.cAmount = CurrHeader.cAmount_NoVat + CurrHeader.cVat;
                            ln.cVat = CurrHeader.cVat;

                            // sKupaAccount was reset to empty at the start of this invoice, so the
                            // client line carries no opposite account here.
                            ln.sAccOposit = sKupaAccount;

                            ln.eDeditCredit = eDeditCredit_t.Debit;

                            ln.sRemark = ln.sDetails = CurrHeader.sClientName;

                            this.lstMoveInLines.Add(ln);
                        }
                    }
                 

                    // One income credit line per invoice line, posted against the client account.
                    // Its account comes from the barcode repository, or from the VAT-dependent
                    // income parameter if the repository returns an empty string.
                    for (int l2 = 0; bFirstTimeinKupa && CurrHeader.iInvoiceType != 1 && l2 < CurrHeader.lstLines.Count; l2++)
                    {
                        l = l2;

                        CInvoiceLine CurrInvLine = CurrHeader.lstLines[l2];
                        ln = new COne_MoveInLine(this._Params);
                        arrLines.Add(ln);
                        ln.eLineType = eOneLineType_t.Income;

                        ln.iInvoiceId = CurrHeader.iInvoiceId;
                        ln.iLineIndex = ++iLineIndex;

                        ln.sRef1 = ln.iInvoiceId.ToString();
                        ln.sRef2 = CurrHeader.iOrderId.ToString();

                        ln.dtCreated = CurrHeader.dtCreated;
                        ln.dtValue = CurrHeader.dtValue;


                        int iLink = CurrInvLine.iItemInternalKey;
                        Int16 iRefType = CurrInvLine.iRefType;
                        Int16 iCardType = 0;

                        ln.sAcc = this._BarcodesRepo.GetIncomeAcc(CurrHeader.iItemId, CurrHeader.iResItemId, CurrHeader.iSalesSegment, iCardType, iRefType, iLink, bWithNoVat);
                        if (ln.sAcc.Length == 0)
                        {
                            ln.sAcc = bWithNoVat ? this._Params.sAccIncome_NoNeedVat : this._Params.sAccIncome_MustVat;
                        }

                        ln.sAccOposit = sClientAcc;

                        ln.iCurrency = CurrInvLine.iCurrency;
                        ln.cAmount = CurrInvLine.cAmount_NoVat + CurrInvLine.cVat;
                        // Makes the client line's amount the sum of the gross line amounts. For
                        // example, lines of 100 + 17 and 50 + 8.5 set it to 117 and then to 175.5.
                        CurrLine.cAmount = (l == 0 ? ln.cAmount : (CurrLine.cAmount + ln.cAmount));
                        if (ln.iCurrency > 0)
                        {
                            ln.cExchangeRate = CurrInvLine.cExchangeRate;
                            // The foreign amount is the local gross amount divided by the line's
                            // exchange rate, rounded to 2 decimals. For example, 370 at a rate of
                            // 3.7 gives 100.00.
                            ln.cAmountForiegn = Math.Round(ln.cAmount / ln.cExchangeRate, 2);
                        }

                        ln.cVat = CurrInvLine.cVat;

                        ln.eDeditCredit = eDeditCredit_t.Credit;

                        cInvTotal += ln.cVat;

                        ln.sVatCode = CurrInvLine.cVat == 0 ? "E" : "E";
                        ln.sYaadTamhiri = "";

                        ln.sRemark = ln.sDetails = CurrHeader.sClientName;
                        ln.iQty = CurrInvLine.iQty;

                        this.lstMoveInLines.Add(ln);
                        if (hLine == null)
                        {
                            if (ln.iCurrency > 0)
                            {
                                hLine = ln;
                            }
                        }
                    }

                    sKupaAccount = string.Empty;
                    cKupa = 0;
                    // One receipt debit line per tender, posted against the client account. The
                    // loop stops after the first tender whose cash-register account is missing,
                    // but that tender's line is still processed.
                    for (int l2 = 0; bPayedFromKupa && bOk == true && l2 < CurrHeader.lstTenderLines.Count; l2++)
                    {
                        CTenderLine CurrTenderLine = CurrHeader.lstTenderLines[l2];

                        ln = new COne_MoveInLine(this._Params);
                        arrTenderLine.Add(ln);
                        ln.eLineType = eOneLineType_t.Reciept;
                        ln.iInvoiceId = CurrHeader.iInvoiceId;
                        ln.iLineIndex = ++iLineIndex;

                        ln.sRef1 = ln.iInvoiceId.ToString();
                        ln.sRef2 = "";

                        ln.dtCreated = CurrHeader.dtCreated;
                        ln.dtValue = CurrHeader.dtValue;

                        Int16 iTenderId = CurrTenderLine.iTenderId;
                        Int16 iCardType = 0;
                        Int16 installments = 1;
                        string[] ccard_details_as_string_array = null;
                        // Card tender details are read as ";"-separated fields. The first
                        // character gives the card type (default 1), field 2 gives the installment
                        // count (default 1 if missing or not numeric), and fields 3 and 4 are used
                        // for split payments below.
                        if (iTenderId == 3)
                        {
                            string ccard_details_str = (CurrTenderLine.sDetails);
                            try
                            {
                                iCardType =
                                    Convert.ToInt16(
                                        ccard_details_str.Substring(0, 1));
                            }
                            catch
                            {
                                iCardType = 1;
                            }

                            ccard_details_as_string_array = ccard_details_str.Split(Convert.ToChar(";"));
                            try
                            {
                                installments =
                                    Convert.ToInt16(
                                        ccard_details_as_string_array[2]);
                            }
                            catch
                            { }
                        }
                        ln.iCurrency = CurrTenderLine.iCurrency;


                        ln.sAcc = this._AccKupa.GetAccKupa(CurrHeader.iItemId, CurrHeader.iResItemId, iTenderId, ln.iCurrency, iCardType);
                        // An empty account fails the whole export. The message gives the invoice
                        // id, the tender kind and whether the tender is in local or foreign
                        // currency, and it is appended so several invoices can report at once.
                        if (ln.sAcc.Length == 0)
                        {
                            bOk = false;
                            string sKupaAccErr = string.Empty;
                            switch (iTenderId)
                            {
                                case 1: sKupaAccErr += "מזומן"; break;
                                case 2: sKupaAccErr += "שיקים"; break;
                                case 3: sKupaAccErr += "כ. אשראי"; break;
                                case 4: sKupaAccErr += "העבר בנקאית"; break;
                                default: sKupaAccErr += "סוג תשלום לא ידוע"; break;
                            }

                            if (ln.iCurrency == 0)
                                sKupaAccErr += " שקלי";
                            else
                                sKupaAccErr += " מטבע חוץ";
                            sErrMsg += ((ln.iInvoiceId.ToString()) + ": חשבון קופה אינו מוגדר" + "\n" + sKupaAccErr);
                        }
                        ln.sAccOposit = sClientAcc;
                        // A single receipt line is used unless this is a card tender with more
                        // than one installment and the split-value-date option is on.
                        if (iTenderId != 3 || installments <= 1 || !this._Params.bSapareateValueDate_OnCCPayments)
                        {
                            ln.cAmount = CurrTenderLine.cAmount;
                            if (ln.iCurrency > 0)
                            {
                                ln.cExchangeRate = CurrTenderLine.cExchangeRate;
                                ln.cAmountForiegn = (ln.cAmount / ln.cExchangeRate);
                                ln.cAmountForiegn = Math.Round(ln.cAmountForiegn, 4);
                            }

                            // Tracks the account of the largest receipt seen so far for this
                            // invoice. cKupa holds that amount scaled by the exchange rate when
                            // the rate is above 1.
                            if (sKupaAccount.Length == 0 || ln.cAmount > cKupa)
                            {
                                sKupaAccount = ln.sAcc;
                                cKupa = (ln.cAmount * (ln.cExchangeRate > 1 ? ln.cExchangeRate : 1));
                            }

                            ln.eDeditCredit = eDeditCredit_t.Debit;

                            ln.sRemark = ln.sDetails = CurrHeader.sClientName;

                            this.lstMoveInLines.Add(ln);
                        }
                        else
                        {
                            // Fields 3 and 4 must convert to decimals. A failure here throws into
                            // the outer catch and fails the export.
                            decimal platonCCPayments = Convert.ToDecimal(ccard_details_as_string_array[3]);
                            decimal firstPayment = Convert.ToDecimal(ccard_details_as_string_array[4]);

                            decimal CurrAmountLeft = CurrTenderLine.cAmount;
                            DateTime dtInvoiceValue = CurrHeader.dtCreated;

                            // A snapshot taken before the loop, so every later installment starts
                            // from the same fields as the first. All installments share the same
                            // iLineIndex.
                            var ln_copy = new COne_MoveInLine(this._Params);
                            ln_copy.Dup(ln);

                            for (int inst = 0; inst < installments; inst++)
                            {
                                if (inst > 0)
                                {
                                    ln = new COne_MoveInLine(this._Params);
                                    ln.Dup(ln_copy);
                                }

                                // The first installment uses the first-payment amount and the
                                // others use the regular amount, each taking the sign of the
                                // tender total. For example, 3 installments with first 40, regular
                                // 30 and total -100 give -40, -30 and -30.
                                decimal CurrAmountToDebit = (inst == 0 ? firstPayment : platonCCPayments) * (decimal)(CurrAmountLeft < 0 ? -1 : 1);
                                ln.cAmount = CurrAmountToDebit;
                                // Installment value dates are spaced one calendar month apart,
                                // starting from the invoice creation date, not its value date.
                                ln.dtValue = dtInvoiceValue.AddMonths(inst);

                                if (ln.iCurrency > 0)
                                {
                                    ln.cExchangeRate = CurrTenderLine.cExchangeRate;
                                    ln.cAmountForiegn = (CurrAmountToDebit / ln.cExchangeRate);
                                    ln.cAmountForiegn = Math.Round(ln.cAmountForiegn, 4);
                                }

                                if (sKupaAccount.Length == 0 || Math.Abs(CurrAmountToDebit) > Math.Abs(cKupa))
                                {
                                    sKupaAccount = ln.sAcc;
                                    cKupa = (CurrAmountToDebit * (ln.cExchangeRate > 1 ? ln.cExchangeRate : 1));
                                }

                                ln.eDeditCredit = eDeditCredit_t.Debit;

                                ln.sRemark = ln.sDetails = CurrHeader.sClientName;

                                this.lstMoveInLines.Add(ln);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                bOk = false;
            }

            // Footer totals count only invoices whose type is not 1, matching the invoices that
            // received client and income lines. Debits are set equal to credits, so the file
            // always balances.
            if (bOk)
            {
                this.HeaderLine.dtMonth = this._dtStart;
                this.FooterLine.iTotal_InvoiceLines = this.FooterLine.iTotal_Invoices = 0;
                this.FooterLine.cTotal_Credits = 0;
                this.FooterLine.cTotal_Debits = 0;
                this.FooterLine.iTotal_Invoices = 0;
                foreach (KeyValuePair<string, CInvoiceHeader> iHeader in this.lstHeaders)
                {
                    CInvoiceHeader CurrHeader = iHeader.Value;
                    if (CurrHeader.iInvoiceType != 1)
                    {
                        this.FooterLine.cTotal_Credits += CurrHeader.cAmount_NoVat + CurrHeader.cVat;
                        this.FooterLine.iTotal_InvoiceLines += CurrHeader.lstLines.Count;
                        this.FooterLine.iTotal_Invoices++;
                    }
                }
                this.FooterLine.cTotal_Debits = this.FooterLine.cTotal_Credits;
            }

            return bOk;
        }

        /// <summary>
        /// Rebuilds lstHeaders from the three data views. Headers are loaded first because each
        /// invoice line is filled using its header's price-without-VAT flag, invoice type and
        /// document discount. A duplicate header key or a failed conversion returns false and
        /// leaves the dictionary partly filled.
        /// </summary>
        private bool LoadDataSets()
        {
            var bRet = true;
            CLstClients lstClient = new CLstClients(this._DBInterface);


            // Cleared so that a repeated Fill does not duplicate invoices or throw on keys that
            // already exist.
            this.lstHeaders.Clear();
            try
            {
                DataView hView = this._dvHeader;
                DataView lView = this._dvLines;
                DataView tView = this._dvTender;

                DataRowView dr;

                for (var l = 0; l < hView.Count; l++)
                {
                    dr = hView[l];
                    CInvoiceHeader h = new CInvoiceHeader();
                    h.Fill(dr);

                    // Client name and accounting id are read only for invoices that have a client.
                    // Otherwise they stay empty, which makes FillLines fall back to the parameter
                    // accounts.
                    h.sClientName = (h.iClientId > 0 ? dr["sClientName"].ToString() : "");
                    h.sHashClientId = (h.iClientId > 0 ? dr["sHashClientId"].ToString() : "");

                    this.lstHeaders.Add(h.sKey, h);
                }

                for (var l = 0; l < lView.Count; l++)
                {
                    dr = lView[l];
                    Int16 iItemId;
                    Int16 iInvTypeKey;
                    iItemId = Convert.ToInt16(dr["iItemId"]);

                    int iInvoiceKey = Convert.ToInt32(dr["iInvoiceInternalKey"]);
                    iInvTypeKey = Convert.ToInt16(dr["iInvoiceType"]);
                    string sKey = iItemId.ToString() + "~" + iInvTypeKey.ToString() + "~" + iInvoiceKey.ToString();
                    if (this.lstHeaders.ContainsKey(sKey))
                    {
                        CInvoiceHeader h = this.lstHeaders[sKey];
                        CInvoiceLine l1 = new CInvoiceLine();
                        l1.Fill(dr, h.bPriceWithNoVat, h.iInvoiceType, h.cDocDiscountPercent);
                        h.lstLines.Add(l1);
                    }
                }
                for (var l = 0; l < tView.Count; l++)
                {
                    dr = tView[l];
                    Int16 iItemId;
                    Int16 iInvType;
                    iItemId = Convert.ToInt16(dr["iItemId"]);

                    int iInvoiceKey = Convert.ToInt32(dr["iInvoiceInternalKey"]);
                    iInvType = Convert.ToInt16(dr["iInvoiceType"]);
                    string sKey = iItemId.ToString() + "~" + iInvType.ToString() + "~" + iInvoiceKey.ToString();
                    if (this.lstHeaders.ContainsKey(sKey))
                    {
                        CInvoiceHeader h = this.lstHeaders[sKey];
                        CTenderLine tl = new CTenderLine();
                        tl.Fill(dr);
                        h.lstTenderLines.Add(tl);
                    }
                }
            }
            catch
            {
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// Delegates entirely to the base class's parameter loading.
        /// </summary>
        protected bool InitParams()
        {
            return base.InitParams();
        }

    }
}
