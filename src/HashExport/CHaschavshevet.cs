/*
 * Turns invoice lines, tender (payment) rows and bank deposits from the base export's data views
 * into double-entry journal lines (CHash_MoveInLine), then writes them out as fixed-layout and CSV
 * export files plus a client file. Fill must run first. It prepares the barcode and cash-box
 * lookups, calls InitParams and then FillLines. FillLines asks FormatLine_InvoiceLine for one line
 * per source row and collects the results in lstMoveInLines, optionally merging them with
 * ReductionByAccs. WriteToFile, FileLines and the ToList_ methods only read lstMoveInLines, so
 * they reflect whatever the last Fill produced. Account numbers come from _Params, from
 * _BarcodesRepo, from GetAccKupa and from the cached GetAccClient fallback chain.
 */
using EZCommon;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.IO;
using System.Collections;

namespace GalvaRix.HashExport
{
    /// <summary>
    /// Keeps two pieces of state across calls. lstInvoiceIds grows in step with lstMoveInLines
    /// while all VAT goes on one line, and _CashAccClient remembers every client-account lookup.
    /// Neither is cleared anywhere in this class, so reusing one instance for a second run carries
    /// both over.
    /// </summary>
    public class CHashavshevet : BCBookKeepingExport
    {
        /// <summary>
        /// Entry point of the export. Returns false when InitParams fails, when FillLines fails
        /// (sErrMsg then holds the message FillLines left) or when anything throws; the text of a
        /// caught exception is not copied into sErrMsg.
        /// </summary>
        public override bool Fill(ref string sErrMsg)
        {
            bool bRet = true;
            try
            {
                // Each lookup is created only once per instance and then reused. FillLines repeats
                // the same guard, so it also works when called on its own.
                if (_BarcodesRepo == null) { _BarcodesRepo = new CBarcodesRepo(_DBInterface, _Items, eLang_t.Heb, _iInvoiceItemId); }
                if (_AccKupa == null) { _AccKupa = new CAccKupa(_DBInterface); }
                // InitParams runs before any line is built because FormatLine_InvoiceLine reads
                // _Params throughout.
                bRet = InitParams();
                if (bRet)
                {
                    bRet = FillLines(ref sErrMsg);
                    // Merging runs only after every line is built, because it compares whole lines
                    // of the same invoice. Its own result does not change bRet.
                    if (bRet && _Params.bHashReductionByAccs) { ReductionByAccs(); }
                }
            }
            catch (Exception err)
            {
                bRet = false;
            }
            return bRet;
        }
        /// <summary>
        /// הפחתת שורות זהות
        /// </summary>
        private bool ReductionByAccs()
        {
            // Collapses lines that share invoice type, first reference (the invoice id) and all
            // four account numbers into the first such line. Amounts and quantities are added to
            // that first line, and each later duplicate is zeroed and removed. Dates, second
            // reference and profit center are not part of the key, so lines that differ only there
            // are merged. Example: two lines of invoice 501 with credit1 100 and 40 on the same
            // accounts become one line with credit1 140.
            bool bRet = true;
            try
            {
                string sKey;
                Dictionary<string, CHash_MoveInLine> dicRows = new Dictionary<string, CHash_MoveInLine>();
                List<CHash_MoveInLine> lstDeleted = new List<CHash_MoveInLine>();
                CHash_MoveInLine driM;
                foreach (CHash_MoveInLine dr in lstMoveInLines)
                {
                    // The "~" separators keep the parts apart, so ref "12" with account "3" never
                    // meets ref "1" with account "23".
                    sKey = dr.iInvoiceType.ToString() + "~" + dr.sRef1 + "~" + dr.sAccDebit1 + "~" + dr.sAccDebit2 + "~" + dr.sAccCredit1 + "~" + dr.sAccCredit2;
                    if (!dicRows.ContainsKey(sKey))
                    {
                        dicRows.Add(sKey, dr);
                    }
                    else // פקודות הכפושת המקור יכולות לכלול מספר מונחת שונים של מרכז רווח
                    {
                        // driM is the same object that sits in lstMoveInLines, so adding to it
                        // changes the kept line in place. Storing it back in the dictionary only
                        // re-stores that reference.
                        driM = dicRows[sKey];
                        driM.cAccDebit1 += dr.cAccDebit1;
                        driM.cAccDebit2 += dr.cAccDebit2;
                        driM.cAccCredit1 += dr.cAccCredit1;
                        driM.cAccCredit2 += dr.cAccCredit2;
                        driM.dQty += dr.dQty;
                        dicRows[sKey] = driM;
                        dr.cAccDebit1 = dr.cAccDebit2 = dr.cAccCredit1 = dr.cAccCredit2 = 0;
                        // Removal waits for the second loop, because removing from lstMoveInLines
                        // while the foreach above enumerates it would throw an
                        // InvalidOperationException.
                        lstDeleted.Add(dr);
                    }
                }
                // מחיקת שורות
                foreach (CHash_MoveInLine dr in lstDeleted)
                {
                    lstMoveInLines.Remove(dr);
                }
            }
            catch (Exception err)
            {
                // If the first loop throws, the lines merged so far keep their added amounts and
                // their duplicates are not removed.
                bRet = false;
            }
            return bRet;
        }
        public override bool WriteToFile(string sDirPath)
        {
            // WriteToFile writes the collected lines to sDirPath in up to five files, and each
            // step runs only while bRet is still true. MOVEIN.DAT or MOVEIN.DOC is written on
            // every call. MOVEIN.CSV, MOVEINY.CSV and MOVEINX.CSV follow when their flags are set,
            // then HESHIN.DAT for client accounts. Every StreamWriter opens in append mode, so
            // writing twice into the same folder adds the lines again after the old ones.
            bool bRet = true;
            try
            {
                string s;
                List<BCBookKeepingExport_MoveInLine> lstLines = null;
                // lstLines is another reference to lstMoveInLines. Every element is cast to
                // CHash_MoveInLine below, so the list must hold only that type.
                lstLines = lstMoveInLines;
                CHash_MoveInLine drH;
                List<int> lstInvoiceIds5 = new List<int>();
                if (bRet)
                {
                    try
                    {
                        // The extension follows bHashDos: "DAT" for the DOS layout and "DOC"
                        // otherwise. The file is encoded with _Params.MOVEIN_Encoding.
                        using (StreamWriter swrt = new StreamWriter(Path.Combine(sDirPath, "MOVEIN." + (_Params.bHashDos ? "DAT" : "DOC")), true, _Params.MOVEIN_Encoding))
                        {
                            // bRet is set back to true on every line, so the loop runs over all
                            // lines unless something throws. An exception lands in the catch
                            // below, and the file keeps the lines already written.
                            for (int i = 0; bRet && i < lstLines.Count; i++)
                            {
                                drH = (CHash_MoveInLine)lstLines[i];
                                s = drH.ToString();
                                bRet = true;

                                // The round trip through code page 862 replaces each character
                                // that page cannot hold with the encoding's fallback character.
                                // The result is then written with the writer's own encoding, so
                                // this step filters characters and does not change the file's
                                // encoding.
                                if (_Params.bHashDos || _Params.bMOVEIN_DOsEncoding)
                                {
                                    Encoding dosEncoding = Encoding.GetEncoding("DOS-862");
                                    byte[] encBytes = dosEncoding.GetBytes(s);
                                    string s2 = dosEncoding.GetString(encBytes);
                                    swrt.WriteLine(s2);
                                }
                                else
                                {
                                    swrt.WriteLine(s);
                                }
                            }


                            swrt.Flush();
                            swrt.Close();
                        }
                    }
                    catch (Exception err)
                    {
                        bRet = false;
                    }
                }

                // The CSV copy holds the same lines as MOVEIN, each rendered by To_CSV_String and
                // encoded as ISO-8859-8-I (Hebrew in logical order).
                if (bRet && _Params.bCSV)
                {
                    try
                    {
                        using (StreamWriter swrt = new StreamWriter(Path.Combine(sDirPath, "MOVEIN." + (_Params.bHashDos ? "CSV" : "CSV")), true, Encoding.GetEncoding("ISO-8859-8-I")))
                        {
                            try
                            {
                                for (int i = 0; bRet && i < lstLines.Count; i++)
                                {
                                    drH = (CHash_MoveInLine)lstLines[i];

                                    s = drH.To_CSV_String();
                                    bRet = true;

                                    if (_Params.bHashDos || _Params.bMOVEIN_DOsEncoding)
                                    {
                                        Encoding dosEncoding = Encoding.GetEncoding("DOS-862");
                                        byte[] encBytes = dosEncoding.GetBytes(s);
                                        string s2 = dosEncoding.GetString(encBytes);
                                        swrt.WriteLine(s2);
                                    }
                                    else
                                    {
                                        swrt.WriteLine(s);
                                    }
                                }
                            }
                            catch (Exception err)
                            {
                                bRet = false;
                            }
                            finally
                            {
                                // The finally block flushes and closes even when a line throws, so
                                // partial output stays on disk.
                                swrt.Flush();
                                swrt.Close();
                            }
                        }
                    }
                    catch (Exception err)
                    {
                        bRet = false;
                    }
                }

                // MOVEINY receives only lines with iInvoiceType 1. FormatLine_InvoiceLine gives
                // that code to receipt and bank-deposit lines, so invoice lines are skipped.
                if (bRet && _Params.bMoveInY_CSV)
                {
                    try
                    {
                        using (StreamWriter swrt = new StreamWriter(Path.Combine(sDirPath, "MOVEINY." + (_Params.bHashDos ? "CSV" : "CSV")), true, Encoding.GetEncoding("ISO-8859-8-I")))
                        {
                            try
                            {
                                for (int i = 0; bRet && i < lstLines.Count; i++)
                                {
                                    drH = (CHash_MoveInLine)lstLines[i];
                                    if (drH.iInvoiceType == 1)
                                    {
                                        s = drH.To_CSV_String(true);
                                        bRet = true;

                                        if (_Params.bHashDos || _Params.bMOVEIN_DOsEncoding)
                                        {
                                            Encoding dosEncoding = Encoding.GetEncoding("DOS-862");
                                            byte[] encBytes = dosEncoding.GetBytes(s);
                                            string s2 = dosEncoding.GetString(encBytes);
                                            swrt.WriteLine(s2);
                                        }
                                        else
                                        {
                                            swrt.WriteLine(s);
                                        }
                                    }
                                }
                            }
                            catch (Exception err)
                            {
                                bRet = false;
                            }
                            finally
                            {
                                swrt.Flush();
                                swrt.Close();
                            }
                        }
                    }
                    catch (Exception err)
                    {
                        bRet = false;
                    }
                }


                // MOVEINX holds a summary rather than single lines. Lines whose invoice type is
                // not 1 are grouped by first reference, first debit and credit accounts, currency,
                // value date, reference date, sales segment, event segment and profit center. A
                // group's debit column sums both debit amounts of its members and its credit
                // column sums both credit amounts. dQty counts member lines, not item quantities.
                // ToList_wsMoveInXLine builds the same groups.
                if (bRet && _Params.bMoveinX_CSV)
                {
                    CHash_MoveInLine drA;
                    Dictionary<string, CHash_MoveInLine> dicRows = new Dictionary<string, CHash_MoveInLine>();
                    for (int i = 0; bRet && i < lstLines.Count; i++)
                    {
                        drH = (CHash_MoveInLine)lstLines[i];
                        if (drH.iInvoiceType != 1)
                        {
                            // Dates enter the key through ToShortDateString, so lines of the same
                            // day with different times fall into one group. Example: two lines of
                            // invoice 88 posted to accounts 2000/4000 in currency 0 on the same
                            // day give one row with dQty 2.
                            s = drH.sRef1 + "~" + drH.sAccDebit1 + "~" + drH.sAccCredit1 + "~" + drH.iCurrency.ToString()
                                + "~" + drH.dtValue.ToShortDateString() + "~" + drH.dtRef1.ToShortDateString() + "~" + drH.iSalesSegment.ToString() + "~" + drH.iEventSegment.ToString() + "~" + drH.sProfitCenter;
                            if (dicRows.ContainsKey(s))
                            {
                                drA = dicRows[s];
                                // The second columns are folded into the first, so a member with
                                // credit1 100 and credit2 17 adds 117 to the group's credit1.
                                drA.cAccCredit1 += drH.cAccCredit1 + drH.cAccCredit2;
                                drA.cAccDebit1 += drH.cAccDebit1 + drH.cAccDebit2;
                                drA.dQty += 1;
                            }
                            else
                            {
                                drA = new CHash_MoveInLine(_Params);
                                // sRef1 is blanked here and overwritten on the next line; only
                                // sMoveType and sRef2 stay empty on the summary row.
                                drA.sMoveType = drA.sRef1 = drA.sRef2 = "";
                                drA.sRef1 = drH.sRef1;
                                drA.sAccDebit1 = drH.sAccDebit1;
                                drA.sAccCredit1 = drH.sAccCredit1;
                                // Parsing the short date text back drops the time of day, so the
                                // summary row carries midnight of the source date. This relies on
                                // formatting and parsing under the same culture.
                                drA.dtValue = Convert.ToDateTime(drH.dtValue.ToShortDateString());
                                drA.dtRef1 = Convert.ToDateTime(drH.dtRef1.ToShortDateString());
                                drA.iCurrency = drH.iCurrency;
                                drA.iSalesSegment = drH.iSalesSegment;
                                drA.sAccSalesSegment = "0000";
                                drA.iEventSegment = drH.iEventSegment;
                                drA.sProfitCenter = drH.sProfitCenter;
                                drA.cAccCredit1 = drH.cAccCredit1 + drH.cAccCredit2;
                                drA.cAccDebit1 = drH.cAccDebit1 + drH.cAccDebit2;
                                drA.dQty = 1;
                                dicRows.Add(s, drA);
                            }
                        }
                    }

                    try
                    {
                        // Unlike the other CSV files, this one uses MOVEIN_Encoding. Each group is
                        // rendered with To_MoveInX_CSV_String for the current invoice item id.
                        using (StreamWriter swrt = new StreamWriter(Path.Combine(sDirPath, "MOVEINX." + (_Params.bHashDos ? "CSV" : "CSV")), true, _Params.MOVEIN_Encoding))
                        {
                            try
                            {
                                foreach (KeyValuePair<string, CHash_MoveInLine> kvp in dicRows)
                                {
                                    drH = kvp.Value;
                                    s = drH.To_MoveInX_CSV_String(_iInvoiceItemId);
                                    bRet = true;

                                    if (_Params.bHashDos || _Params.bMOVEIN_DOsEncoding)
                                    {
                                        Encoding dosEncoding = Encoding.GetEncoding("DOS-862");
                                        byte[] encBytes = dosEncoding.GetBytes(s);
                                        string s2 = dosEncoding.GetString(encBytes);
                                        swrt.WriteLine(s2);
                                    }
                                    else
                                    {
                                        swrt.WriteLine(s);
                                    }
                                }
                            }
                            catch (Exception err)
                            {
                                bRet = false;
                            }
                            finally
                            {
                                swrt.Flush();
                                swrt.Close();
                            }
                        }
                    }
                    catch (Exception err)
                    {
                        bRet = false;
                    }
                }

                if (bRet)
                {
                    /////////////////////////////////////
                    // Client File
                    /////////////////////////////////////

                    if (_Params.eClientAcc_Mode == eClientAcc_Mode_t.EachClientGetsAccount || _Params.eClientAcc_Mode == eClientAcc_Mode_t.Mix_OnlyMarkedGetsAccount)
                    {
                        string sSortCode1;
                        string sSortCode2;
                        // Each sort code falls back to "130" when its parameter is missing or
                        // empty. sHashSortCode_1 serves no-VAT clients and sHashSortCode_0 all
                        // others, as the choice inside the loop shows.
                        sSortCode1 = _DBInterface.GetParam(_iInvoiceItemId, "sHashSortCode_0");
                        if (sSortCode1 == null) sSortCode1 = "";
                        if (sSortCode1.Length == 0) sSortCode1 = "130";
                        sSortCode2 = _DBInterface.GetParam(_iInvoiceItemId, "sHashSortCode_1");
                        if (sSortCode2 == null) sSortCode2 = "";
                        if (sSortCode2.Length == 0) sSortCode2 = "130";
                        // _Params.sFileName is shared state; after this block it points at the
                        // HESHIN.DAT path.
                        _Params.sFileName = Path.Combine(sDirPath, "HESHIN.DAT");
                        string sSortCode;
                        DataView dv = dvClients;

                        // In Mix mode the filter keeps only rows with a non-empty sHashClientId.
                        // These are the clients that FormatLine_InvoiceLine posts to an account of
                        // their own.
                        if (_Params.eClientAcc_Mode == eClientAcc_Mode_t.Mix_OnlyMarkedGetsAccount) dv.RowFilter = "len(sHashClientId) > 0";

                        // Nothing is written, and bRet stays true, when no client rows remain.
                        if (dv != null && dv.Count > 0)
                        {
                            try
                            {
                                using (StreamWriter swrt = new StreamWriter(_Params.sFileName, true, _Params.HESHIN_Encoding))
                                {
                                    for (int i = 0; bRet && i < dv.Count; i++)
                                    {
                                        DataRowView drv = dv[i];

                                        s = "";

                                        // bNoVat is compared as text with true.ToString(), which
                                        // is "True". A missing column or any other exception falls
                                        // back to "130". Example: a row with bNoVat true takes
                                        // sSortCode2.
                                        try { sSortCode = drv["bNoVat"].ToString() == true.ToString() ? sSortCode2 : sSortCode1; } catch { sSortCode = "130"; }

                                        // FormatLine_ClientLine appends to s, which is reset to ""
                                        // above for each row. On failure it empties s and returns
                                        // false, and the loop condition then stops before the next
                                        // row.
                                        bRet = FormatLine_ClientLine(drv, ref s, _Params.iAddNumberToClientId, _Params.eClientAcc_Mode, _Params.bReverseHeb, sSortCode);

                                        // HESHIN uses its own flag, bHESHIN_DOsEncoding, and its
                                        // own HESHIN_Encoding, independent of the MOVEIN settings.
                                        if (_Params.bHESHIN_DOsEncoding)
                                        {
                                            Encoding dosEncoding = Encoding.GetEncoding("DOS-862");
                                            byte[] encBytes = dosEncoding.GetBytes(s);
                                            string s2 = dosEncoding.GetString(encBytes);
                                            swrt.WriteLine(s2);
                                        }
                                        else
                                        {
                                            swrt.WriteLine(s);
                                        }
                                    }

                                    swrt.Flush();
                                    swrt.Close();
                                }
                            }
                            catch (Exception err)
                            {
                                bRet = false;
                            }
                        }
                        // End - Client File
                    }
                }
            }
            catch
            {
                bRet = false;
            }
            return bRet;
        }
        private bool FormatLine_ClientLine(DataRowView dr, ref string sLine, int iAddNumberToClientId, eClientAcc_Mode_t eClientAcc_Mode, bool bReverseHeb, string sSortCode)
        {
            // FormatLine_ClientLine appends one client record as five fields, each passed to
            // CStr.Format with widths 8, 30, 3, 20 and 12. The fields are the account number, the
            // full name (reversed by CStr.ReverseHeb when bReverseHeb is set), the sort code, the
            // first phone number and the ID number. In EachClientGetsAccount mode the account is
            // iAddNumberToClientId + iClientId; otherwise it is sHashClientId. This matches how
            // FormatLine_InvoiceLine numbers client accounts.
            bool bRet = true;
            try
            {
                if (eClientAcc_Mode == eClientAcc_Mode_t.EachClientGetsAccount)
                {
                    // Example: an offset of 100000 and iClientId 57 give account "100057". A
                    // missing or non-numeric iClientId throws and ends up in the catch below.
                    sLine += CStr.Format((iAddNumberToClientId + Convert.ToInt32(dr["iClientId"])).ToString(), 8, " ");
                }
                else
                {
                    sLine += CStr.Format(dr["sHashClientId"].ToString(), 8, " ");
                }
                sLine += CStr.Format(bReverseHeb ? CStr.ReverseHeb(dr["sFullName"].ToString()) : dr["sFullName"].ToString(), 30, " ");// string sFullName
                sLine += CStr.Format(sSortCode, 3, " ");// קוד מיון
                sLine += CStr.Format(dr["sTel1"].ToString(), 20, " ");// string sPhone


                // The ID is kept only if every character is an ASCII digit, so "12345678-9"
                // becomes an empty field. An empty ID passes unchanged because the loop never
                // runs.
                string sID = dr["sID"].ToString();
                char ch;
                bool bIsNumeric = true;
                for (int i = 0; bIsNumeric && i < sID.Length; i++)
                {
                    ch = Convert.ToChar(sID.Substring(i, 1));
                    if (ch < Convert.ToChar("0") || ch > Convert.ToChar("9")) bIsNumeric = false;
                }
                if (!bIsNumeric) sID = "";
                sLine += CStr.Format(sID, 12, " ");// תעודת זהות או ח. פ.
            }
            catch (Exception err)
            {
                // On any exception the whole record is dropped, not just the failing field, and
                // false is returned.
                sLine = "";
                bRet = false;
            }
            return bRet;
        }
        public override string[] FileLines()
        {
            // FileLines returns the ToString text of every collected line in list order. This is
            // the same text WriteToFile puts into MOVEIN before any encoding filter, and an empty
            // list gives an empty array.
            CHash_MoveInLine dr;
            ArrayList al = new ArrayList();
            for (int i = 0; i < lstMoveInLines.Count; i++)
            {
                dr = (CHash_MoveInLine)lstMoveInLines[i];
                al.Add(dr.ToString());
            }
            return (string[])al.ToArray(typeof(string));
        }
        /// <summary>
        /// FillLines adds an invoice line's id right after adding the line itself, so during the
        /// invoice loop both lists grow together. FillLines then uses IndexOf on an id as the
        /// position of that invoice's first line in lstMoveInLines.
        /// </summary>
        List<int> lstInvoiceIds = new List<int>();
        protected override bool FillLines(ref string sErrMsg)
        {
            // FillLines builds lstMoveInLines in three passes. It adds one line per invoice row of
            // _dvLines and one or more lines per tender row of _dvTender. When bExportBankDeposits
            // is set, it also adds one line per row of _dvDepositsLines. Each line comes from
            // FormatLine_InvoiceLine, and a null result stops the current pass, leaving sErrMsg as
            // that call set it. Lines are only appended here, so the order is invoices, then
            // receipts, then deposits.
            bool bRet = true;
            try
            {
                DataView dvH = _dvHeader;
                if (_BarcodesRepo == null) { _BarcodesRepo = new CBarcodesRepo(_DBInterface, _Items, eLang_t.Heb, _iInvoiceItemId); }
                if (_AccKupa == null) { _AccKupa = new CAccKupa(_DBInterface); }

                //////////////////////////////
                // INVOICES
                //////////////////////////////
                foreach (DataRowView dr in _dvLines)
                {
                    CHash_MoveInLine lnH = null;
                    if (bRet)
                    {
                        lnH = FormatLine_InvoiceLine(dr, eMoveIn_LineType_t.Invoice, ref sErrMsg);
                    }
                    // A null line ends the invoice pass at once; the early return below then skips
                    // receipts and deposits.
                    bRet = lnH != null;
                    if (!bRet) break;
                    // Without bAllVatInOneLine each line keeps its own VAT amount.
                    if (!_Params.bAllVatInOneLine) { lstMoveInLines.Add(lnH); }
                    else
                    {
                        CHash_MoveInLine rcdH = null;
                        // With bAllVatInOneLine the VAT of every later line of an invoice moves
                        // onto the first line of that invoice. i1 is negative for that first line,
                        // which is simply added and has its id recorded.
                        int i1 = lstInvoiceIds.IndexOf(Convert.ToInt32(lnH.sRef1));
                        if (i1 >= 0)
                        {
                            rcdH = (CHash_MoveInLine)lstMoveInLines[i1];
                            bool bStorno = true;
                            // The flag ends up true for a positive normal or voucher line, or for
                            // a negative correction line. In those cases FormatLine_InvoiceLine
                            // posts the VAT to credit2; otherwise the VAT sits in debit2.
                            if (lnH.iInvoiceType == 3) { if (!lnH.bStorno) { bStorno = false; } }
                            else { if (lnH.bStorno) { bStorno = false; } }

                            if (bStorno)
                            {
                                if (lnH.cAccCredit2 != 0)
                                {
                                    // Example: the first line holds credit2 17 on the VAT account
                                    // and this line holds credit2 8.50. Afterwards the first line
                                    // holds 25.50, and this line's credit2 is 0 with an empty
                                    // account. The later line's account replaces the first line's
                                    // second-credit account.
                                    rcdH.cAccCredit2 += (lnH.cAccCredit2);
                                    rcdH.sAccCredit2 = lnH.sAccCredit2;
                                    lnH.cAccCredit2 = 0;
                                    lnH.sAccCredit2 = "";
                                }
                            }
                            else
                            {
                                if (lnH.cAccDebit2 != 0)
                                {
                                    rcdH.cAccDebit2 += (lnH.cAccDebit2);
                                    rcdH.sAccDebit2 = lnH.sAccDebit2;
                                    lnH.cAccDebit2 = 0;
                                    lnH.sAccDebit2 = "";
                                }
                            }
                            // When the first line carries amounts on both second columns with the
                            // same account, the smaller side is netted into the larger. Example:
                            // credit2 25.50 and debit2 5 become credit2 20.50 and debit2 0. Equal
                            // amounts leave both at 0, with only the debit account kept.
                            if (rcdH.cAccCredit2 > 0 && rcdH.cAccDebit2 > 0
                                & rcdH.sAccDebit2 == rcdH.sAccCredit2)
                            {
                                if (rcdH.cAccCredit2 > rcdH.cAccDebit2)
                                {
                                    rcdH.cAccCredit2 -= rcdH.cAccDebit2;
                                    rcdH.cAccDebit2 = 0;
                                    rcdH.sAccDebit2 = "";
                                }
                                else
                                {
                                    rcdH.cAccDebit2 -= rcdH.cAccCredit2;
                                    rcdH.cAccCredit2 = 0;
                                    rcdH.sAccCredit2 = "";
                                }
                            }
                        }
                        lstMoveInLines.Add(lnH);
                        // Convert.ToInt32 works on sRef1 because FormatLine_InvoiceLine fills it
                        // with the digits of the invoice id.
                        lstInvoiceIds.Add(Convert.ToInt32(lnH.sRef1));
                    }
                }
                if (!bRet) { return false; }

                //////////////////////////////
                // INVOICE RECIEPTS
                //////////////////////////////
                short iNumPayments;
                eTenderType_t iTenderType;
                string[] sDet;
                // These hold the installment split of one credit-card tender and are reassigned
                // for each split row.
                decimal cFirstPayment = 0, cOtherPayments = 0, cSumLine;
                DateTime dtFirstPaymentDate;

                foreach (DataRowView dr in _dvTender)
                {

                    // The payment count defaults to 1. When the third ';'-separated field of
                    // sDetails is present and numeric, it replaces the default, so a third field
                    // of "3" gives three payments.
                    iNumPayments = 1;
                    iTenderType = (eTenderType_t)Convert.ToInt32(dr["iTenderId"]);

                    sDet = dr["sDetails"].ToString().Split(';');
                    try { iNumPayments = Convert.ToInt16(sDet[2]); } catch { }



                    // Only a credit-card tender with more than one payment, and only while
                    // bSapareateValueDate_OnCCPayments is set, is split. Every other tender
                    // becomes a single receipt line.
                    if (!(iTenderType == eTenderType_t.CreditCard && iNumPayments > 1 && _Params.bSapareateValueDate_OnCCPayments)) // אשראי ללא ריבוי פקודות
                    {
                        CHash_MoveInLine lnH2 = FormatLine_InvoiceLine(dr, eMoveIn_LineType_t.Reciept, ref sErrMsg);
                        bRet = lnH2 != null;
                        if (!bRet) break;
                        lstMoveInLines.Add(lnH2);
                        bRet = lnH2 != null;
                    }
                    else // אשראי - הפקת מספר פקודות עבור תשלומים עם תאריך ערך שונה
                    {
                        // The fourth field holds the first payment and the fifth field the amount
                        // of each later payment. The row's own total supplies only the sign.
                        cFirstPayment = Convert.ToDecimal(sDet[3]);
                        cOtherPayments = Convert.ToDecimal(sDet[4]);
                        cSumLine = Convert.ToDecimal(dr["cLineAmount"]);
                        dtFirstPaymentDate = Convert.ToDateTime(dr["dtValue"]);
                        for (int i = 0; bRet && i < iNumPayments; i++)
                        {
                            // Each installment overwrites cLineAmount and dtValue on the source
                            // row before FormatLine_InvoiceLine reads them, so after the loop the
                            // row keeps the last installment's values. Example: 3 payments, first
                            // 400, others 300, total -1000, value date d. The lines are -400, -300
                            // and -300, dated d, d plus one month and d plus two months. The
                            // installments are not checked against the total.
                            dr["cLineAmount"] = (i == 0 ? cFirstPayment : cOtherPayments) * (cSumLine < 0 ? -1 : 1);
                            dr["dtValue"] = dtFirstPaymentDate.AddMonths(i).ToShortDateString();
                            CHash_MoveInLine lnH2 = FormatLine_InvoiceLine(dr, eMoveIn_LineType_t.Reciept, ref sErrMsg);
                            bRet = lnH2 != null;
                            if (bRet) lstMoveInLines.Add(lnH2);
                        }
                        // A failed installment stops the tender pass; lines already added for
                        // earlier installments stay in the list.
                        if (!bRet) break;
                    }
                }
                //////////////////////////////
                // BANK DEPOITS
                //////////////////////////////
                if (bRet && _Params.bExportBankDeposits)
                {
                    DataView dvDepositsLines = _dvDepositsLines;
                    // A null deposit view would throw here, which the outer catch turns into
                    // false.
                    if (dvDepositsLines.Count > 0)
                    {
                        // An exception in this loop is handled here and does not change bRet.
                        try
                        {
                            for (int i = 0; bRet && i < dvDepositsLines.Count; i++)
                            {
                                DataRowView dr = dvDepositsLines[i];

                                CHash_MoveInLine lnH2;

                                // FormatLine_InvoiceLine reads several values from deposit rows
                                // instead of the header: iInvoiceType, iDepositId, dtDate,
                                // iOrderId and bClientNoVat.
                                lnH2 = FormatLine_InvoiceLine(dr, eMoveIn_LineType_t.BantDeposit, ref sErrMsg);

                                lstMoveInLines.Add(lnH2);
                                bRet = lnH2 != null;
                            }
                        }
                        catch (Exception err)
                        {
                        }
                    }
                }
            }
            catch (Exception err)
            {
                bRet = false;
            }
            return bRet;
        }
        private CHash_MoveInLine FormatLine_InvoiceLine(DataRowView dr, eMoveIn_LineType_t eMoveIn_LineType, ref string sErrMsg)
        {
            // FormatLine_InvoiceLine builds one journal line from a row of invoice lines, tenders
            // or bank deposits. It chooses accounts by line type, invoice type, VAT status, sign
            // and client-account mode, and adjusts rounding so the debit and credit sides match.
            // The row's iInvoiceInternalKey indexes _drHeader for the invoice header, except where
            // deposit rows supply values themselves. It returns null when an exception occurs, a
            // required profit center is missing, or a needed account resolves to empty. sErrMsg
            // then names the invoice; some messages replace it, others append.
            short iParentItemId = _InvoiceItem.iParentItemId;
            bool bOK = true;
            // iParentItemId is the item passed to GetAccClient for each client-account lookup
            // below, while iBranchId comes from the row's reservation item.
            CHash_MoveInLine ln = new CHash_MoveInLine(_Params);
            eInvoiceType_t eInvoiceType = eInvoiceType_t.Reciept;
            decimal cDebit1 = 0, cDebit2 = 0, cCredit1 = 0, cCredit2 = 0,
                cDebit1_Frn = 0, cDebit2_Frn = 0, cCredit1_Frn = 0, cCredit2_Frn = 0,
                cVat2 = 0, cVat = 0, cAcc = 0, cDiscount = 0;
            short iCurrency = 0;

            string sRef2 = "", sDetails = "", sAccIncome = "", sAccKupa = "", sAccDebit1 = "", sAccDebit2 = "", sAccCredit1 = "", sAccCredit2 = "",
                sAccIncome_MustVat = _Params.sAccIncome_MustVat == null ? "" : _Params.sAccIncome_MustVat,
                sAccIncome_NoNeedVat = _Params.sAccIncome_NoNeedVat == null ? "" : _Params.sAccIncome_NoNeedVat,
                sAccVat = _Params.sAccVat;
            bool bClientNoVat;
            bool bAccMain_NoVat = _Params.bAccMain_NoVat;
            eClientAcc_Mode_t eClientAcc_Mode = _Params.eClientAcc_Mode;

            int iInvoiceId = 0;
            int iClientAcc;
            bool bArdani = _Params.bArdani;
            bool bHashOneInvLine = _Params.bHashOneInvLine;

            short iSalesSegment = 0;
            short iBranchId, iRoomOrPark;
            int iParkOrderId = 0, iParkItemId = 0, iOrderId = 0;
            short iParkRoomId = 0;
            short iResItemId = 0;
            string sProfitCenter = "";
            ///////////////
            try
            {
                // index must be a valid key into _drHeader even for deposit rows, because several
                // fallbacks below read the header whatever the line type.
                int index = Convert.ToInt32(dr["iInvoiceInternalKey"]);
                iInvoiceId = eMoveIn_LineType == eMoveIn_LineType_t.BantDeposit ? Convert.ToInt32(dr["iDepositId"]) : Convert.ToInt32(_drHeader[index]["iInvoiceId"]);
                // Deposits have no exchange rate. A zero rate becomes 1, so the later divisions by
                // the rate leave amounts unchanged.
                decimal cExchangeRate = eMoveIn_LineType == eMoveIn_LineType_t.BantDeposit ? 0 : Convert.ToDecimal(dr["cExchangeRate"]);
                if (cExchangeRate == 0) cExchangeRate = 1;
                iCurrency = Convert.ToInt16(dr["iCurrency"]);
                // Receipts take the reservation item from the header and other rows from
                // themselves; a missing or non-numeric value becomes 0.
                try { iResItemId = Convert.ToInt16((eMoveIn_LineType == eMoveIn_LineType_t.Reciept ? _drHeader[index]["iResItemId"] : dr["iResItemId"])); } catch { iResItemId = 0; }

                switch (eMoveIn_LineType)
                {
                    case eMoveIn_LineType_t.Invoice:
                        // Invoice type codes 0, 2 and 3 map to Normal, Coucher and Correction. Any
                        // other code keeps the default Reciept, which sends the row through the
                        // receipt accounting below.
                        switch (Convert.ToInt32(dr["iInvoiceType"]))
                        {
                            case 0:
                                eInvoiceType = eInvoiceType_t.Normal;
                                break;
                            case 2:
                                eInvoiceType = eInvoiceType_t.Coucher;
                                break;
                            case 3:
                                eInvoiceType = eInvoiceType_t.Correction;
                                break;
                        }
                        break;
                    case eMoveIn_LineType_t.Reciept:
                        eInvoiceType = eInvoiceType_t.Reciept;
                        break;
                    case eMoveIn_LineType_t.BantDeposit:
                        // Deposit rows store the enum value itself in iInvoiceType.
                        eInvoiceType = (eInvoiceType_t)Convert.ToInt32(dr["iInvoiceType"]);
                        break;
                }

                // A client flagged as no-VAT in the header, or in the deposit row, stays no-VAT.
                // Otherwise an invoice-type line whose cVat is 0 is treated as no-VAT too, and a
                // deposit of such a type always is.
                bClientNoVat = eMoveIn_LineType == eMoveIn_LineType_t.BantDeposit ? Convert.ToBoolean(dr["bClientNoVat"]) : Convert.ToBoolean(_drHeader[index]["bClientNoVat"]);
                if (!bClientNoVat && (eInvoiceType == eInvoiceType_t.Normal || eInvoiceType == eInvoiceType_t.Coucher || eInvoiceType == eInvoiceType_t.Correction))
                {
                    bClientNoVat = eMoveIn_LineType == eMoveIn_LineType_t.BantDeposit ? true : (Convert.ToDecimal(dr["cVat"]) == 0);
                }

                // Normal and voucher lines take sHashMoveType_0 (with VAT) or _1 (without);
                // corrections take _2 or _3. Receipts and deposits get type code 1 and an empty
                // move type. The type code 0, 3 or 1 set here is what MOVEINY, MOVEINX and the VAT
                // merge use to tell invoices from receipts.
                switch (eMoveIn_LineType)
                {
                    case eMoveIn_LineType_t.Invoice:
                        switch (eInvoiceType)
                        {
                            case eInvoiceType_t.Normal:
                            case eInvoiceType_t.Coucher:
                                ln.iInvoiceType = 0;
                                if (!bClientNoVat) { ln.sMoveType = _Params.sHashMoveType_0; }
                                else { ln.sMoveType = _Params.sHashMoveType_1; }
                                break;
                            case eInvoiceType_t.Correction:
                                ln.iInvoiceType = 3;
                                if (!bClientNoVat) { ln.sMoveType = _Params.sHashMoveType_2; }
                                else { ln.sMoveType = _Params.sHashMoveType_3; }
                                break;
                        }
                        break;
                    case eMoveIn_LineType_t.Reciept:
                        ln.iInvoiceType = 1;
                        ln.sMoveType = "";
                        break;
                    case eMoveIn_LineType_t.BantDeposit:
                        ln.iInvoiceType = 1;
                        ln.sMoveType = "";
                        break;
                }

                // sRef1 holds the invoice id, or the deposit id for deposits. FillLines parses it
                // back as a number when all VAT goes on one line.
                ln.sRef1 = iInvoiceId.ToString();

                // With bDosYomanZar the reference date is set here, otherwise in the matching
                // block further down; both compute the same value.
                if (_Params.bDosYomanZar)
                {
                    // The reference date is dtDate for deposits. Other rows use the header's
                    // dtValue when bTreatdtValueAsdtDoc is set and its dtCreated otherwise.
                    if (eMoveIn_LineType == eMoveIn_LineType_t.BantDeposit) { ln.dtRef1 = Convert.ToDateTime(dr["dtDate"]); }
                    else { ln.dtRef1 = _Params.bTreatdtValueAsdtDoc ? Convert.ToDateTime(_drHeader[index]["dtValue"]) : Convert.ToDateTime(_drHeader[index]["dtCreated"]); }
                }

                // The reservation item doubles as the branch for cash-box and client-account
                // lookups.
                try { iBranchId = Convert.ToInt16(iResItemId); } catch { iBranchId = 0; }
                // The order id comes from the row for invoices and deposits and from the header
                // for receipts; failures leave 0.
                try { iOrderId = Convert.ToInt32(eMoveIn_LineType == eMoveIn_LineType_t.Invoice ? dr["iOrderId"] : (eMoveIn_LineType == eMoveIn_LineType_t.BantDeposit ? dr["iOrderId"] : _drHeader[index]["iOrderId"])); } catch { }

                iRoomOrPark = 0;

                iParkOrderId = 0;
                iParkItemId = 0;
                iParkRoomId = 0;
                sProfitCenter = "";

                try
                {
                    // Deposits keep sales segment 0.
                    if (eMoveIn_LineType != eMoveIn_LineType_t.BantDeposit) { iSalesSegment = Convert.ToInt16(_drHeader[index]["iSalesSegment"]); }
                }
                catch
                {
                    iSalesSegment = 0;
                }
                // This step runs when neither an order nor a sales segment is known. An invoice
                // line whose base document type is 100 then takes its base document id as the
                // order id. It reads the sales segment from that order's header through
                // dsResHeader. The order id found here also feeds sRef2 when bRef2_iOrderId is
                // set, and every failure is ignored, keeping the zeros.
                if (iOrderId == 0 && iSalesSegment == 0)
                {
                    try
                    {
                        if (eMoveIn_LineType != eMoveIn_LineType_t.BantDeposit && eMoveIn_LineType != eMoveIn_LineType_t.Reciept && Convert.ToInt32(dr["iBaseDocType"]) == 100) // מסמך בסיס הינה הזמנה -> נקבל את הOrderId מהמסמך
                        {
                            try { iOrderId = Convert.ToInt32(dr["iBaseDocId"].ToString()); }
                            catch { }
                            if (iOrderId > 0)
                            {
                                DataSet ds = _DBInterface.dsResHeader(iBranchId, iOrderId, 0);
                                try { iSalesSegment = Convert.ToInt16(ds.Tables[0].Rows[0]["iSalesSegment"]); }
                                catch { }
                            }
                        }
                    }
                    catch
                    {

                    }
                }
                ln.iSalesSegment = iSalesSegment;
                // Profit centers are looked up here only for invoice lines, and only when each
                // invoice line is exported on its own (bHashOneInvLine off).
                if (eMoveIn_LineType == eMoveIn_LineType_t.Invoice)
                {
                    if (!bHashOneInvLine)
                    {
                        iRoomOrPark = Convert.ToInt16(dr["iRefType"]);

                        int iParkRoomOrderId = 0;
                        try { iParkRoomOrderId = Convert.ToInt32(dr["iParentRoom_SubItemId"]); }
                        catch { }
                        // A line with iRefType 2 and a positive iParentRoom_SubItemId uses the
                        // parent's sub-item id and room. All other lines use their own item key
                        // and room.
                        if (eMoveIn_LineType == eMoveIn_LineType_t.Invoice && iRoomOrPark == 2 && iParkRoomOrderId > 0)
                        {
                            iParkOrderId = Convert.ToInt32(dr["iParentRoom_SubItemId"]);
                            iParkRoomId = Convert.ToInt16(dr["iParentRoom_RoomId"]);
                            sProfitCenter = _BarcodesRepo.GetProfitCenter(_iInvoiceItemId, Convert.ToInt16(iResItemId), iSalesSegment, iParkRoomId, iRoomOrPark, iParkOrderId);
                        }
                        else
                        {
                            iParkOrderId = Convert.ToInt32(dr["iItemInternalKey"]);
                            iParkRoomId = Convert.ToInt16(dr["iRefRoomId"]);
                            sProfitCenter = _BarcodesRepo.GetProfitCenter(_iInvoiceItemId, Convert.ToInt16(iResItemId), iSalesSegment, iParkRoomId, iRoomOrPark, iParkOrderId);
                        }
                        // With bMustUseProfitCenter an empty profit center aborts the line: null
                        // is returned at once, and sErrMsg is replaced by a message naming the
                        // invoice.
                        if (_Params.bMustUseProfitCenter && sProfitCenter.Length == 0)
                        {
                            try { iParkOrderId = Convert.ToInt32(dr["iItemInternalKey"]); } catch { iParkOrderId = 0; }
                            bOK = false;
                            string sErr = "מרכז רווח -  אינו מוגדר";
                            sErr += "\nמספר חשבונית: " + iInvoiceId.ToString();
                            sErrMsg = sErr;
                            return null;
                        }
                    }
                    else
                    {
                        iParkOrderId = 0;
                    }
                }
                // sRef2 follows this precedence. Lines of invoice type Reciept take a payment
                // reference when bRef2_sCheckNo is set. Otherwise bRef2_iOrderId gives the order
                // id, and failing that a found profit center is used. When nothing applies, sRef2
                // stays empty.
                if (eInvoiceType == eInvoiceType_t.Reciept && _Params.bRef2_sCheckNo)
                {
                    short iPaymentMethod;
                    string s1 = "";
                    string sTmp = "";
                    try { s1 = dr["sDetails"].ToString(); } catch { }
                    iPaymentMethod = Convert.ToInt16(dr["iTenderId"]);
                    // Tender 2 uses the last five characters of the first ';' field. Tender 3 uses
                    // the last four characters of the sixth field, or an empty string when there
                    // is no sixth field. Other tenders take sProfitCenter, which is empty for
                    // receipt and deposit rows because it is only looked up for invoice rows.
                    if (iPaymentMethod == 2)// check
                    {
                        try
                        {
                            // Example: a first field of "0012345678" gives "45678"; fields of five
                            // characters or fewer are kept whole.
                            sTmp = s1.Split(Convert.ToChar(";"))[0];
                            if (sTmp.Length > 5) { sTmp = sTmp.Substring(sTmp.Length - 5); }
                            sRef2 = sTmp;
                        }
                        catch { }
                    }
                    else if (iPaymentMethod == 3)// כרדיט
                    {
                        try
                        {
                            string[] s2 = s1.Split(Convert.ToChar(";"));
                            try { sTmp = s2[5]; } catch { sTmp = ""; }
                            if (sTmp.Length > 4) { sTmp = sTmp.Substring(sTmp.Length - 4); }
                            sRef2 = sTmp;
                        }
                        catch { }
                    }
                    else
                    {
                        sRef2 = sProfitCenter;
                    }
                }
                else if (_Params.bRef2_iOrderId)
                {
                    // Example: order 1234567 becomes "34567"; shorter ids are kept whole, and
                    // order 0 gives "0".
                    string sTmp = iOrderId.ToString();
                    if (sTmp.Length > 5) { sTmp = sTmp.Substring(sTmp.Length - 5); }
                    sRef2 = sTmp;
                }
                else if (sProfitCenter.Length > 0)
                {
                    sRef2 = sProfitCenter;
                }

                if (_Params.bMoveinX_CSV)
                {
                    // The summary file groups by this profit center, so it is looked up for every
                    // line type. For rows that skipped the lookup above, the room, type and order
                    // arguments are all 0.
                    ln.sProfitCenter = _BarcodesRepo.GetProfitCenter(_iInvoiceItemId, Convert.ToInt16(iResItemId), iSalesSegment, iParkRoomId, iRoomOrPark, iParkOrderId);
                }
                // Ref2 - חובה להיות ריק למעט כאשר מוגדר 
                ln.sRef2 = sRef2;

                if (!_Params.bDosYomanZar)
                {
                    if (eMoveIn_LineType == eMoveIn_LineType_t.BantDeposit) { ln.dtRef1 = Convert.ToDateTime(dr["dtDate"]); }
                    else { ln.dtRef1 = _Params.bTreatdtValueAsdtDoc ? Convert.ToDateTime(_drHeader[index]["dtValue"]) : Convert.ToDateTime(_drHeader[index]["dtCreated"]); }
                }
                // The value date is dtDate for deposits, the row's dtValue for receipts and the
                // header's dtValue for invoices. Any failure falls back to the header's creation
                // date.
                try { ln.dtValue = Convert.ToDateTime(eMoveIn_LineType == eMoveIn_LineType_t.BantDeposit ? dr["dtDate"] : (eMoveIn_LineType == eMoveIn_LineType_t.Reciept ? dr["dtValue"] : _drHeader[index]["dtValue"])); }
                catch { ln.dtValue = Convert.ToDateTime(_drHeader[index]["dtCreated"]); }
                ln.iCurrency = Convert.ToInt16(dr["iCurrency"]);

                sDetails = "";
                // The journal text is the client name, a dash and the tail end of the line
                // description. It is cut to 22 characters under bHashDos and 50 otherwise, with
                // the name first cut to 9 or 20 characters and trimmed. Receipts contribute no
                // description and deposits no name.
                if (!bHashOneInvLine)// שורת דף יומן
                {
                    string sClientName = eMoveIn_LineType == eMoveIn_LineType_t.BantDeposit ? "" : _drHeader[index]["sClientName"].ToString();
                    string sLineDesc = eMoveIn_LineType == eMoveIn_LineType_t.Invoice ? dr["sLineDesc"].ToString() : "";
                    // sDetails - חובה - עד 50 תווים
                    if (_Params.bHashDos)
                    {
                        if (sClientName.Length > 9) sDetails += sClientName.Substring(0, 9); else sDetails += sClientName;
                        sDetails = _Params.bReverseHeb ? CStr.ReverseHeb(sDetails.Trim()) : sDetails.Trim();
                        sDetails += "-";
                        if (sLineDesc.Length > (22 - sDetails.Length))// ארוך מדי
                        {
                            sDetails += _Params.bReverseHeb ? CStr.ReverseHeb(sLineDesc.Substring(sLineDesc.Length - (22 - sDetails.Length), (22 - sDetails.Length))) : sLineDesc.Substring(sLineDesc.Length - (22 - sDetails.Length), (22 - sDetails.Length));
                        }
                        else // קצר מדי
                        {
                            sDetails += _Params.bReverseHeb ? CStr.ReverseHeb(sLineDesc) : sLineDesc;
                        }
                    }
                    else
                    {
                        if (sClientName.Length > 20) sDetails += sClientName.Substring(0, 20); else sDetails += sClientName;
                        sDetails = _Params.bReverseHeb ? CStr.ReverseHeb(sDetails.Trim()) : sDetails.Trim();
                        sDetails += "-";
                        // Example (non-DOS): a 25-character name gives 20 characters plus "-",
                        // which is 21, leaving 29. A 40-character description then contributes its
                        // last 29 characters, not its first.
                        if (sLineDesc.Length > (50 - sDetails.Length))// ארוך מדי
                        {
                            sDetails += _Params.bReverseHeb ? CStr.ReverseHeb(sLineDesc.Substring(sLineDesc.Length - (50 - sDetails.Length), (50 - sDetails.Length))) : sLineDesc.Substring(sLineDesc.Length - (50 - sDetails.Length), (50 - sDetails.Length));
                        }
                        else // קצר מדי
                        {
                            sDetails += _Params.bReverseHeb ? CStr.ReverseHeb(sLineDesc) : sLineDesc;
                        }
                    }
                }
                else// שורת קבלה (כמו חשבונית)
                {
                    // In the one-line layout, receipts are labelled by payment kind. Tender 3 uses
                    // a card-type word chosen by the first character of sDetails, followed by the
                    // header's creation date. An unparsable first character counts as 1, and
                    // unlisted codes print the digit. Tenders 1, 2 and 4 get a fixed Hebrew word,
                    // and any other tender leaves the text empty.
                    if (eMoveIn_LineType == eMoveIn_LineType_t.Reciept)//קבלה
                    {
                        short iPaymentMethod2 = 0;
                        string sTmp2 = "", sTmp3 = "";
                        sTmp2 = dr["sDetails"].ToString();
                        iPaymentMethod2 = Convert.ToInt16(dr["iTenderId"]);
                        switch (iPaymentMethod2)
                        {
                            case 3:
                                try { iPaymentMethod2 = Convert.ToInt16(sTmp2.Substring(0, 1)); } catch { iPaymentMethod2 = 1; }
                                switch (iPaymentMethod2)
                                {
                                    case 1:
                                        sTmp3 = "מסטר כארד";
                                        sDetails = _Params.bReverseHeb ? CStr.ReverseHeb(sTmp3) : sTmp3;
                                        break;
                                    case 2:
                                        sDetails = "visa";
                                        sTmp3 = "ויזה";
                                        sDetails = _Params.bReverseHeb ? CStr.ReverseHeb(sTmp3) : sTmp3;
                                        break;
                                    case 3:
                                        sDetails = "diners";
                                        sTmp3 = "דיינרס";
                                        sDetails = _Params.bReverseHeb ? CStr.ReverseHeb(sTmp3) : sTmp3;
                                        break;
                                    case 4:
                                        sDetails = "amex";
                                        sTmp3 = "אמקס";
                                        sDetails = _Params.bReverseHeb ? CStr.ReverseHeb(sTmp3) : sTmp3;
                                        break;
                                    case 5:
                                        sDetails = "5";
                                        break;
                                    case 6:
                                        sDetails = "leumi";
                                        sTmp3 = "לאומי כארד";
                                        sDetails = _Params.bReverseHeb ? CStr.ReverseHeb(sTmp3) : sTmp3;
                                        break;
                                    default:
                                        sDetails = iPaymentMethod2.ToString();
                                        break;
                                }
                                sDetails += " - " + Convert.ToDateTime(_drHeader[index]["dtCreated"]).ToShortDateString();
                                break;
                            case 1: // מזומן
                                sDetails = "Cash";
                                sTmp3 = "מזומן";
                                sDetails = _Params.bReverseHeb ? CStr.ReverseHeb(sTmp3) : sTmp3;
                                break;
                            case 2://שיק
                                sDetails = "Check";
                                sTmp3 = "שיק";
                                sDetails = _Params.bReverseHeb ? CStr.ReverseHeb(sTmp3) : sTmp3;
                                break;
                            case 4:
                                sDetails = "Bank Trans";
                                sTmp3 = "ה. בנקאית";
                                sDetails = _Params.bReverseHeb ? CStr.ReverseHeb(sTmp3) : sTmp3;
                                break;
                        }
                    }
                    else
                    {
                        // Non-receipt rows get a Hebrew income label. Invoice rows also get the
                        // client name (when not empty) and the header's creation date, while
                        // deposits keep only the label.
                        sDetails = "Income";
                        string sTmp3 = "הכנסה";
                        sDetails = _Params.bReverseHeb ? CStr.ReverseHeb(sTmp3) : sTmp3;
                        string sTmp2 = "";
                        if (eMoveIn_LineType != eMoveIn_LineType_t.BantDeposit)
                        {
                            sTmp2 = _drHeader[index]["sClientName"].ToString();
                            if (sTmp2 == null) { sTmp2 = ""; }
                            if (_Params.bReverseHeb) { sTmp2 = CStr.ReverseHeb(sTmp2); }
                            if (sTmp2.Length > 0) { sDetails = sDetails + " - " + sTmp2; }
                            sDetails += " - " + Convert.ToDateTime(_drHeader[index]["dtCreated"]).ToShortDateString();
                        }
                    }
                }
                ln.sDetails = sDetails;

                sAccIncome = "";
                short iTenderId = 0;
                short iCCTypeId = 0;
                string sTenderDetails = "";

                switch (eMoveIn_LineType)
                {
                    // These ids feed the income-account and cash-box lookups below. For card
                    // payments the card type again comes from the first character of sDetails,
                    // defaulting to 1.
                    case eMoveIn_LineType_t.Invoice:
                        iRoomOrPark = Convert.ToInt16(dr["iRefType"]);
                        iParkItemId = Convert.ToInt32(dr["iItemInternalKey"]);
                        iParkRoomId = Convert.ToInt16(dr["iRefRoomId"]);
                        break;
                    case eMoveIn_LineType_t.Reciept:
                        iTenderId = Convert.ToInt16(dr["iTenderId"]);
                        if (iTenderId == 3)
                        {
                            sTenderDetails = dr["sDetails"].ToString();
                            try { iCCTypeId = Convert.ToInt16(sTenderDetails.Substring(0, 1)); } catch { iCCTypeId = 1; }
                        }
                        break;
                    case eMoveIn_LineType_t.BantDeposit:
                        iTenderId = Convert.ToInt16(dr["iTenderId"]);
                        break;
                }
                if (eMoveIn_LineType != eMoveIn_LineType_t.Invoice)
                {
                    // Receipts and deposits post their full amount with no VAT split, so the net
                    // equals the gross.
                    cVat = 0;
                    cAcc = Convert.ToDecimal(dr["cLineAmount"]);
                    cVat2 = cAcc;
                }
                else
                {
                    cVat = Convert.ToDecimal(dr["cVat"]);
                    cAcc = Convert.ToDecimal(dr["cLineAmount"]);
                    cDiscount = Convert.ToDecimal(dr["cDiscount"]);
                    // The discount is a percentage applied only to positive amounts, so 200 with
                    // 10 becomes 180. Foreign-currency lines are then converted with the row's
                    // exchange rate.
                    if (cAcc > 0 && cDiscount > 0) cAcc -= ((cAcc * cDiscount) / 100);

                    if (iCurrency > 0)
                    {
                        cAcc *= cExchangeRate;
                    }
                    // cVat is a percentage. The net is the gross divided by 1 + rate/100, and the
                    // VAT is the remainder. Example: a gross of 117 at 17 gives net 100 and VAT
                    // 17; after a 10% discount, 105.30 gives net 90 and VAT 15.30.
                    if (cVat > 0) cVat2 = cAcc / (1 + (cVat / Convert.ToDecimal(100)));
                    else cVat2 = cAcc;

                    cAcc = Convert.ToDecimal(cAcc.ToString(""));
                    cVat2 = Convert.ToDecimal(cVat2.ToString(""));

                    cVat = cAcc - cVat2;
                }

                if (cAcc < 0)
                {
                    // Negative amounts are marked here. FillLines and the move-type switch at the
                    // end read this mark.
                    ln.bStorno = true;
                }

                if (eMoveIn_LineType == eMoveIn_LineType_t.Invoice || eMoveIn_LineType == eMoveIn_LineType_t.Reciept)
                {
                    // Postings follow one pattern. On a positive normal or voucher line the client
                    // is debited with the gross, income is credited with the net and the VAT
                    // account with the VAT. A negative line mirrors the sides using absolute
                    // values. Corrections swap the sides again, and no-VAT lines leave the VAT
                    // column out.
                    switch (eInvoiceType)
                    {
                        case eInvoiceType_t.Normal:
                        case eInvoiceType_t.Coucher:
                            if (!bClientNoVat)
                            {
                                // The income account comes from _BarcodesRepo by item, room and
                                // sales segment, falling back to the configured must-VAT or no-VAT
                                // income account. If both are empty, the line fails.
                                sAccIncome = _BarcodesRepo.GetIncomeAcc(_iInvoiceItemId, Convert.ToInt16(iResItemId), iSalesSegment, iParkRoomId, iRoomOrPark, iParkItemId, bClientNoVat);
                                if (sAccIncome.Length == 0)
                                {
                                    sAccIncome = bClientNoVat ? sAccIncome_NoNeedVat : sAccIncome_MustVat;
                                    if (sAccIncome.Length == 0)
                                    {
                                        bOK = false;
                                        // This message replaces sErrMsg, while most account
                                        // messages further down append to it.
                                        sErrMsg = iInvoiceId.ToString() + ": חשבון הכנסות -  אינו מוגדר";
                                    }
                                }
                                if (cAcc > 0) // חשבונית
                                {
                                    // bAccMain_NoVat moves the client posting from the first debit
                                    // column to the second, leaving the first empty. The bArdani
                                    // step near the end can move it back.
                                    if (!bAccMain_NoVat)
                                    {
                                        // The client account is resolved the same way in every
                                        // branch below. When there are no per-client accounts or
                                        // the header has client 0, the general client account
                                        // comes from GetAccClient. In EachClientGetsAccount mode
                                        // it is iAddNumberToClientId + iClientId. Otherwise it is
                                        // sHashClientId when that is not blank, else GetAccClient
                                        // again. Example: offset 100000 and client 57 post to
                                        // account "100057".
                                        if (eClientAcc_Mode == eClientAcc_Mode_t.NoClientAcc || Convert.ToInt32(_drHeader[index]["iClientId"]) == 0)
                                        {
                                            sAccDebit1 = GetAccClient(iParentItemId, bClientNoVat, iSalesSegment, _Params.sAccClient_NoNeedVat, _Params.sAccClient_MustVat, iBranchId);
                                        }
                                        else if (eClientAcc_Mode == eClientAcc_Mode_t.EachClientGetsAccount)
                                        {
                                            iClientAcc = _Params.iAddNumberToClientId + Convert.ToInt32(_drHeader[index]["iClientId"].ToString());
                                            sAccDebit1 = iClientAcc.ToString();
                                        }
                                        else// eClientAcc_Mode == eClientAcc_Mode_t.Mix_OnlyMarkedGetsAccount)
                                        {
                                            if (_drHeader[index]["sHashClientId"].ToString().Trim().Length == 0)
                                                sAccDebit1 = GetAccClient(iParentItemId, bClientNoVat, iSalesSegment, _Params.sAccClient_NoNeedVat, _Params.sAccClient_MustVat, iBranchId);
                                            else
                                            {
                                                try { iClientAcc = Convert.ToInt32(_drHeader[index]["sHashClientId"].ToString().Trim()); sAccDebit1 = iClientAcc.ToString(); }
                                                catch { sErrMsg = "Invoice:" + iInvoiceId.ToString() + ", HashClientId is too long: " + _drHeader[index]["sHashClientId"].ToString().Trim(); bOK = false; break; }
                                            }
                                        }
                                        cDebit1 = cAcc;
                                    }
                                    else
                                    {
                                        if (eClientAcc_Mode == eClientAcc_Mode_t.NoClientAcc || Convert.ToInt32(_drHeader[index]["iClientId"]) == 0)
                                        {
                                            sAccDebit2 = GetAccClient(iParentItemId, bClientNoVat, iSalesSegment, _Params.sAccClient_NoNeedVat, _Params.sAccClient_MustVat, iBranchId);
                                        }
                                        else if (eClientAcc_Mode == eClientAcc_Mode_t.EachClientGetsAccount)
                                        {
                                            iClientAcc = _Params.iAddNumberToClientId + Convert.ToInt32(_drHeader[index]["iClientId"].ToString());
                                            sAccDebit2 = iClientAcc.ToString();
                                        }
                                        else// eClientAcc_Mode == eClientAcc_Mode_t.Mix_OnlyMarkedGetsAccount)
                                        {
                                            if (_drHeader[index]["sHashClientId"].ToString().Trim().Length == 0)
                                                sAccDebit2 = GetAccClient(iParentItemId, bClientNoVat, iSalesSegment, _Params.sAccClient_NoNeedVat, _Params.sAccClient_MustVat, iBranchId);
                                            else
                                            {
                                                try { iClientAcc = Convert.ToInt32(_drHeader[index]["sHashClientId"].ToString().Trim()); sAccDebit2 = iClientAcc.ToString(); }
                                                catch { sErrMsg = "Invoice:" + iInvoiceId.ToString() + ", HashClientId is too long: " + _drHeader[index]["sHashClientId"].ToString().Trim(); bOK = false; break; }
                                            }
                                        }
                                        cDebit2 = cAcc;
                                    }
                                    // The sides balance: the gross debit equals net plus VAT on
                                    // the credit side, for example 117 = 100 + 17.
                                    sAccCredit1 = sAccIncome;
                                    cCredit1 = cVat2;
                                    sAccCredit2 = sAccVat;
                                    cCredit2 = cVat;
                                }
                                else
                                {
                                    // A negative line posts every amount as its absolute value on
                                    // the opposite side. A gross of -117 credits the client 117
                                    // and debits income 100 and VAT 17.
                                    if (!bAccMain_NoVat)
                                    {
                                        if (eClientAcc_Mode == eClientAcc_Mode_t.NoClientAcc || Convert.ToInt32(_drHeader[index]["iClientId"]) == 0)
                                        {
                                            sAccCredit1 = GetAccClient(iParentItemId, bClientNoVat, iSalesSegment, _Params.sAccClient_NoNeedVat, _Params.sAccClient_MustVat, iBranchId);
                                        }
                                        else if (eClientAcc_Mode == eClientAcc_Mode_t.EachClientGetsAccount)
                                        {
                                            iClientAcc = _Params.iAddNumberToClientId + Convert.ToInt32(_drHeader[index]["iClientId"].ToString());
                                            sAccCredit1 = iClientAcc.ToString();
                                        }
                                        else// eClientAcc_Mode == eClientAcc_Mode_t.Mix_OnlyMarkedGetsAccount)
                                        {
                                            if (_drHeader[index]["sHashClientId"].ToString().Trim().Length == 0)
                                                sAccCredit1 = GetAccClient(iParentItemId, bClientNoVat, iSalesSegment, _Params.sAccClient_NoNeedVat, _Params.sAccClient_MustVat, iBranchId);
                                            else
                                            {
                                                iClientAcc = Convert.ToInt32(_drHeader[index]["sHashClientId"].ToString().Trim());
                                                sAccCredit1 = iClientAcc.ToString();
                                            }
                                        }
                                        cCredit1 = Math.Abs(cAcc);
                                    }
                                    else
                                    {
                                        if (eClientAcc_Mode == eClientAcc_Mode_t.NoClientAcc || Convert.ToInt32(_drHeader[index]["iClientId"]) == 0)
                                        {
                                            sAccCredit2 = GetAccClient(iParentItemId, bClientNoVat, iSalesSegment, _Params.sAccClient_NoNeedVat, _Params.sAccClient_MustVat, iBranchId);
                                        }
                                        else if (eClientAcc_Mode == eClientAcc_Mode_t.EachClientGetsAccount)
                                        {
                                            iClientAcc = _Params.iAddNumberToClientId + Convert.ToInt32(_drHeader[index]["iClientId"].ToString());
                                            sAccCredit2 = iClientAcc.ToString();
                                        }
                                        else// eClientAcc_Mode == eClientAcc_Mode_t.Mix_OnlyMarkedGetsAccount)
                                        {
                                            if (_drHeader[index]["sHashClientId"].ToString().Trim().Length == 0)
                                                sAccCredit2 = GetAccClient(iParentItemId, bClientNoVat, iSalesSegment, _Params.sAccClient_NoNeedVat, _Params.sAccClient_MustVat, iBranchId);
                                            else
                                            {
                                                iClientAcc = Convert.ToInt32(_drHeader[index]["sHashClientId"].ToString().Trim());
                                                sAccCredit2 = iClientAcc.ToString();
                                            }
                                        }
                                        cCredit2 = Math.Abs(cAcc);
                                    }
                                    sAccDebit1 = sAccIncome;
                                    cDebit1 = Math.Abs(cVat2);
                                    sAccDebit2 = sAccVat;
                                    cDebit2 = Math.Abs(cVat);
                                }
                            }
                            else // bClientNoVat
                            {
                                // No-VAT lines use the no-VAT income account and post only two
                                // columns, the client and income, with no VAT column filled.
                                sAccIncome = _BarcodesRepo.GetIncomeAcc(_iInvoiceItemId, Convert.ToInt16(iResItemId), iSalesSegment, iParkRoomId, iRoomOrPark, iParkItemId, bClientNoVat);
                                if (sAccIncome.Length == 0)
                                {
                                    sAccIncome = bClientNoVat ? sAccIncome_NoNeedVat : sAccIncome_MustVat;
                                    if (sAccIncome.Length == 0)
                                    {
                                        bOK = false;
                                        sErrMsg = sErrMsg + iInvoiceId.ToString() + ": חשבון הכנסות -  אינו מוגדר";
                                    }
                                }

                                if (cAcc > 0) // חשבונית
                                {
                                    // Here the client goes to the second debit column only when
                                    // bAccMain_NoVat is off and there are no per-client accounts;
                                    // in every other case it goes to the first.
                                    if (!bAccMain_NoVat && eClientAcc_Mode == eClientAcc_Mode_t.NoClientAcc)
                                    {
                                        if (eClientAcc_Mode == eClientAcc_Mode_t.NoClientAcc || Convert.ToInt32(_drHeader[index]["iClientId"]) == 0)
                                        {
                                            sAccDebit2 = GetAccClient(iParentItemId, bClientNoVat, iSalesSegment, _Params.sAccClient_NoNeedVat, _Params.sAccClient_MustVat, iBranchId);
                                        }
                                        else if (eClientAcc_Mode == eClientAcc_Mode_t.EachClientGetsAccount)
                                        {
                                            iClientAcc = _Params.iAddNumberToClientId + Convert.ToInt32(_drHeader[index]["iClientId"].ToString());
                                            sAccDebit2 = iClientAcc.ToString();
                                        }
                                        else// eClientAcc_Mode == eClientAcc_Mode_t.Mix_OnlyMarkedGetsAccount)
                                        {
                                            if (_drHeader[index]["sHashClientId"].ToString().Trim().Length == 0)
                                                sAccDebit2 = GetAccClient(iParentItemId, bClientNoVat, iSalesSegment, _Params.sAccClient_NoNeedVat, _Params.sAccClient_MustVat, iBranchId);
                                            else
                                            {
                                                iClientAcc = Convert.ToInt32(_drHeader[index]["sHashClientId"].ToString().Trim());
                                                sAccDebit2 = iClientAcc.ToString();
                                            }
                                        }
                                        cDebit2 = cAcc;
                                    }
                                    else
                                    {
                                        if (eClientAcc_Mode == eClientAcc_Mode_t.NoClientAcc || Convert.ToInt32(_drHeader[index]["iClientId"]) == 0)
                                        {
                                            sAccDebit1 = GetAccClient(iParentItemId, bClientNoVat, iSalesSegment, _Params.sAccClient_NoNeedVat, _Params.sAccClient_MustVat, iBranchId);
                                        }
                                        else if (eClientAcc_Mode == eClientAcc_Mode_t.EachClientGetsAccount)
                                        {
                                            iClientAcc = _Params.iAddNumberToClientId + Convert.ToInt32(_drHeader[index]["iClientId"].ToString());
                                            sAccDebit1 = iClientAcc.ToString();
                                        }
                                        else// eClientAcc_Mode == eClientAcc_Mode_t.Mix_OnlyMarkedGetsAccount)
                                        {
                                            if (_drHeader[index]["sHashClientId"].ToString().Trim().Length == 0)
                                                sAccDebit1 = GetAccClient(iParentItemId, bClientNoVat, iSalesSegment, _Params.sAccClient_NoNeedVat, _Params.sAccClient_MustVat, iBranchId);
                                            else
                                            {
                                                iClientAcc = Convert.ToInt32(_drHeader[index]["sHashClientId"].ToString().Trim());
                                                sAccDebit1 = iClientAcc.ToString();
                                            }
                                        }
                                        cDebit1 = cAcc;
                                    }
                                    sAccCredit1 = sAccIncome;
                                    cCredit1 = cVat2;
                                }
                                else
                                {
                                    if (!bAccMain_NoVat && eClientAcc_Mode == eClientAcc_Mode_t.NoClientAcc)
                                    {
                                        if (eClientAcc_Mode == eClientAcc_Mode_t.NoClientAcc || Convert.ToInt32(_drHeader[index]["iClientId"]) == 0)
                                        {
                                            sAccCredit2 = GetAccClient(iParentItemId, bClientNoVat, iSalesSegment, _Params.sAccClient_NoNeedVat, _Params.sAccClient_MustVat, iBranchId);
                                        }
                                        else if (eClientAcc_Mode == eClientAcc_Mode_t.EachClientGetsAccount)
                                        {
                                            iClientAcc = _Params.iAddNumberToClientId + Convert.ToInt32(_drHeader[index]["iClientId"].ToString());
                                            sAccCredit2 = iClientAcc.ToString();
                                        }
                                        else// eClientAcc_Mode == eClientAcc_Mode_t.Mix_OnlyMarkedGetsAccount)
                                        {
                                            if (_drHeader[index]["sHashClientId"].ToString().Trim().Length == 0)
                                                sAccCredit2 = GetAccClient(iParentItemId, bClientNoVat, iSalesSegment, _Params.sAccClient_NoNeedVat, _Params.sAccClient_MustVat, iBranchId);
                                            else
                                            {
                                                iClientAcc = Convert.ToInt32(_drHeader[index]["sHashClientId"].ToString().Trim());
                                                sAccCredit2 = iClientAcc.ToString();
                                            }
                                        }
                                        cCredit2 = Math.Abs(cAcc);
                                    }
                                    else
                                    {
                                        if (eClientAcc_Mode == eClientAcc_Mode_t.NoClientAcc || Convert.ToInt32(_drHeader[index]["iClientId"]) == 0)
                                        {
                                            sAccCredit1 = GetAccClient(iParentItemId, bClientNoVat, iSalesSegment, _Params.sAccClient_NoNeedVat, _Params.sAccClient_MustVat, iBranchId);
                                        }
                                        else if (eClientAcc_Mode == eClientAcc_Mode_t.EachClientGetsAccount)
                                        {
                                            iClientAcc = _Params.iAddNumberToClientId + Convert.ToInt32(_drHeader[index]["iClientId"].ToString());
                                            sAccCredit1 = iClientAcc.ToString();
                                        }
                                        else// eClientAcc_Mode == eClientAcc_Mode_t.Mix_OnlyMarkedGetsAccount)
                                        {
                                            if (_drHeader[index]["sHashClientId"].ToString().Trim().Length == 0)
                                                sAccCredit1 = GetAccClient(iParentItemId, bClientNoVat, iSalesSegment, _Params.sAccClient_NoNeedVat, _Params.sAccClient_MustVat, iBranchId);
                                            else
                                            {
                                                iClientAcc = Convert.ToInt32(_drHeader[index]["sHashClientId"].ToString().Trim());
                                                sAccCredit1 = iClientAcc.ToString();
                                            }
                                        }
                                        cCredit1 = Math.Abs(cAcc);
                                    }
                                    sAccDebit1 = sAccIncome;
                                    cDebit1 = Math.Abs(cVat2);
                                }
                            }
                            break;
                        case eInvoiceType_t.Correction:
                            if (!bClientNoVat)
                            {
                                // A positive correction credits the client with the gross and
                                // debits income with the net and the VAT account with the VAT. A
                                // negative one posts the mirror image with absolute values.
                                if (cAcc > 0)
                                {
                                    if (eClientAcc_Mode == eClientAcc_Mode_t.NoClientAcc || Convert.ToInt32(_drHeader[index]["iClientId"]) == 0)
                                    {
                                        sAccCredit1 = GetAccClient(iParentItemId, bClientNoVat, iSalesSegment, _Params.sAccClient_NoNeedVat, _Params.sAccClient_MustVat, iBranchId);
                                    }
                                    else if (eClientAcc_Mode == eClientAcc_Mode_t.EachClientGetsAccount)
                                    {
                                        iClientAcc = _Params.iAddNumberToClientId + Convert.ToInt32(_drHeader[index]["iClientId"].ToString());
                                        sAccCredit1 = iClientAcc.ToString();
                                    }
                                    else// eClientAcc_Mode == eClientAcc_Mode_t.Mix_OnlyMarkedGetsAccount)
                                    {
                                        if (_drHeader[index]["sHashClientId"].ToString().Trim().Length == 0)
                                            sAccCredit1 = GetAccClient(iParentItemId, bClientNoVat, iSalesSegment, _Params.sAccClient_NoNeedVat, _Params.sAccClient_MustVat, iBranchId);
                                        else
                                        {
                                            iClientAcc = Convert.ToInt32(_drHeader[index]["sHashClientId"].ToString().Trim());
                                            sAccCredit1 = iClientAcc.ToString();
                                        }
                                    }
                                    cCredit1 = cAcc;
                                    sAccIncome = _BarcodesRepo.GetIncomeAcc(_iInvoiceItemId, Convert.ToInt16(iResItemId), iSalesSegment, iParkRoomId, iRoomOrPark, iParkItemId, bClientNoVat);
                                    if (sAccIncome.Length == 0)
                                    {
                                        sAccIncome = bClientNoVat ? sAccIncome_NoNeedVat : sAccIncome_MustVat;
                                        if (sAccIncome.Length == 0)
                                        {
                                            bOK = false;
                                            sErrMsg = sErrMsg + iInvoiceId.ToString() + ": חשבון הכנסות -  אינו מוגדר";
                                        }
                                    }
                                    sAccDebit1 = sAccIncome;
                                    cDebit1 = cVat2;
                                    sAccDebit2 = sAccVat;
                                    cDebit2 = cVat;
                                }
                                else
                                {
                                    if (eClientAcc_Mode == eClientAcc_Mode_t.NoClientAcc || Convert.ToInt32(_drHeader[index]["iClientId"]) == 0)
                                    {
                                        sAccDebit1 = GetAccClient(iParentItemId, bClientNoVat, iSalesSegment, _Params.sAccClient_NoNeedVat, _Params.sAccClient_MustVat, iBranchId);
                                    }
                                    else if (eClientAcc_Mode == eClientAcc_Mode_t.EachClientGetsAccount)
                                    {
                                        iClientAcc = _Params.iAddNumberToClientId + Convert.ToInt32(_drHeader[index]["iClientId"].ToString());
                                        sAccDebit1 = iClientAcc.ToString();
                                    }
                                    else// eClientAcc_Mode == eClientAcc_Mode_t.Mix_OnlyMarkedGetsAccount)
                                    {
                                        if (_drHeader[index]["sHashClientId"].ToString().Trim().Length == 0)
                                            sAccDebit1 = GetAccClient(iParentItemId, bClientNoVat, iSalesSegment, _Params.sAccClient_NoNeedVat, _Params.sAccClient_MustVat, iBranchId);
                                        else
                                        {
                                            iClientAcc = Convert.ToInt32(_drHeader[index]["sHashClientId"].ToString().Trim());
                                            sAccDebit1 = iClientAcc.ToString();
                                        }
                                    }
                                    cDebit1 = Math.Abs(cAcc);
                                    sAccIncome = _BarcodesRepo.GetIncomeAcc(_iInvoiceItemId, Convert.ToInt16(iResItemId), iSalesSegment, iParkRoomId, iRoomOrPark, iParkItemId, bClientNoVat);
                                    if (sAccIncome.Length == 0)
                                    {
                                        sAccIncome = bClientNoVat ? sAccIncome_NoNeedVat : sAccIncome_MustVat;
                                        if (sAccIncome.Length == 0)
                                        {
                                            bOK = false;
                                            sErrMsg = sErrMsg + iInvoiceId.ToString() + ": חשבון הכנסות -  אינו מוגדר";
                                        }
                                    }
                                    sAccCredit1 = sAccIncome;
                                    cCredit1 = Math.Abs(cVat2);
                                    sAccCredit2 = sAccVat;
                                    cCredit2 = Math.Abs(cVat);
                                }
                            }
                            else // bClientNoVat
                            {
                                // Without VAT, a correction posts only the client and income
                                // columns, on the same sides as above.
                                if (cAcc > 0)
                                {
                                    if (eClientAcc_Mode == eClientAcc_Mode_t.NoClientAcc || Convert.ToInt32(_drHeader[index]["iClientId"]) == 0)
                                    {
                                        sAccCredit1 = GetAccClient(iParentItemId, bClientNoVat, iSalesSegment, _Params.sAccClient_NoNeedVat, _Params.sAccClient_MustVat, iBranchId);
                                    }
                                    else if (eClientAcc_Mode == eClientAcc_Mode_t.EachClientGetsAccount)
                                    {
                                        iClientAcc = _Params.iAddNumberToClientId + Convert.ToInt32(_drHeader[index]["iClientId"].ToString());
                                        sAccCredit1 = iClientAcc.ToString();
                                    }
                                    else// eClientAcc_Mode == eClientAcc_Mode_t.Mix_OnlyMarkedGetsAccount)
                                    {
                                        if (_drHeader[index]["sHashClientId"].ToString().Trim().Length == 0)
                                            sAccCredit1 = GetAccClient(iParentItemId, bClientNoVat, iSalesSegment, _Params.sAccClient_NoNeedVat, _Params.sAccClient_MustVat, iBranchId);
                                        else
                                        {
                                            iClientAcc = Convert.ToInt32(_drHeader[index]["sHashClientId"].ToString().Trim());
                                            sAccCredit1 = iClientAcc.ToString();
                                        }
                                    }
                                    cCredit1 = cAcc;
                                    sAccIncome = _BarcodesRepo.GetIncomeAcc(_iInvoiceItemId, Convert.ToInt16(iResItemId), iSalesSegment, iParkRoomId, iRoomOrPark, iParkItemId, bClientNoVat);
                                    if (sAccIncome.Length == 0)
                                    {
                                        sAccIncome = bClientNoVat ? sAccIncome_NoNeedVat : sAccIncome_MustVat;
                                        if (sAccIncome.Length == 0)
                                        {
                                            bOK = false;
                                            sErrMsg = sErrMsg + iInvoiceId.ToString() + ": חשבון הכנסות -  אינו מוגדר";
                                        }
                                    }
                                    sAccDebit1 = sAccIncome;
                                    cDebit1 = cVat2;
                                }
                                else
                                {
                                    if (eClientAcc_Mode == eClientAcc_Mode_t.NoClientAcc || Convert.ToInt32(_drHeader[index]["iClientId"]) == 0)
                                    {
                                        sAccDebit1 = GetAccClient(iParentItemId, bClientNoVat, iSalesSegment, _Params.sAccClient_NoNeedVat, _Params.sAccClient_MustVat, iBranchId);
                                    }
                                    else if (eClientAcc_Mode == eClientAcc_Mode_t.EachClientGetsAccount)
                                    {
                                        iClientAcc = _Params.iAddNumberToClientId + Convert.ToInt32(_drHeader[index]["iClientId"].ToString());
                                        sAccDebit1 = iClientAcc.ToString();
                                    }
                                    else// eClientAcc_Mode == eClientAcc_Mode_t.Mix_OnlyMarkedGetsAccount)
                                    {
                                        if (_drHeader[index]["sHashClientId"].ToString().Trim().Length == 0)
                                            sAccDebit1 = GetAccClient(iParentItemId, bClientNoVat, iSalesSegment, _Params.sAccClient_NoNeedVat, _Params.sAccClient_MustVat, iBranchId);
                                        else
                                        {
                                            iClientAcc = Convert.ToInt32(_drHeader[index]["sHashClientId"].ToString().Trim());
                                            sAccDebit1 = iClientAcc.ToString();
                                        }
                                    }
                                    cDebit1 = Math.Abs(cAcc);
                                    sAccIncome = _BarcodesRepo.GetIncomeAcc(_iInvoiceItemId, Convert.ToInt16(iResItemId), iSalesSegment, iParkRoomId, iRoomOrPark, iParkItemId, bClientNoVat);
                                    if (sAccIncome.Length == 0)
                                    {
                                        sAccIncome = bClientNoVat ? sAccIncome_NoNeedVat : sAccIncome_MustVat;
                                        if (sAccIncome.Length == 0)
                                        {
                                            bOK = false;
                                            sErrMsg = sErrMsg + iInvoiceId.ToString() + ": חשבון הכנסות -  אינו מוגדר";
                                        }
                                    }
                                    sAccCredit1 = sAccIncome;
                                    cCredit1 = Math.Abs(cVat2);
                                }
                            }
                            break;
                        case eInvoiceType_t.Reciept:
                            // The cash-box account depends on branch, tender, currency and card
                            // type. If it is missing, the error text names the tender kind and
                            // whether currency 0 or a foreign currency was used.
                            sAccKupa = GetAccKupa(_iInvoiceItemId, iBranchId, iTenderId, Convert.ToInt16(dr["iCurrency"]), iCCTypeId);
                            if (sAccKupa.Length == 0)
                            {
                                bOK = false;
                                string sTender = "";
                                switch (iTenderId)
                                {
                                    case 1:
                                        sTender += "מזומן";
                                        break;
                                    case 2:
                                        sTender += "שיקים";
                                        break;
                                    case 3:
                                        sTender += "כ. אשראי";
                                        break;
                                    case 4:
                                        sTender += "העבר בנקאית";
                                        break;
                                    default:
                                        sTender += "סוג תשלום לא ידוע";
                                        break;
                                }
                                if (Convert.ToInt16(dr["iCurrency"]) == 0) { sTender += " שקלי"; }
                                else { sTender += " מטבע חוץ"; }
                                sErrMsg = sErrMsg + iInvoiceId.ToString() + ": חשבון קופה אינו מוגדר\n" + sTender;
                            }
                            // A non-negative payment debits the cash box and credits the client
                            // with the same amount.
                            if (cAcc >= 0)
                            {
                                sAccDebit1 = sAccKupa;
                                cDebit1 = cAcc;
                                if (eClientAcc_Mode == eClientAcc_Mode_t.NoClientAcc || Convert.ToInt32(_drHeader[index]["iClientId"]) == 0)
                                {
                                    sAccCredit1 = GetAccClient(iParentItemId, bClientNoVat, iSalesSegment, _Params.sAccClient_NoNeedVat, _Params.sAccClient_MustVat, iBranchId);
                                }
                                else if (eClientAcc_Mode == eClientAcc_Mode_t.EachClientGetsAccount)
                                {
                                    iClientAcc = _Params.iAddNumberToClientId + Convert.ToInt32(_drHeader[index]["iClientId"].ToString());
                                    sAccCredit1 = iClientAcc.ToString();
                                }
                                else// eClientAcc_Mode == eClientAcc_Mode_t.Mix_OnlyMarkedGetsAccount)
                                {
                                    if (_drHeader[index]["sHashClientId"].ToString().Trim().Length == 0)
                                        sAccCredit1 = GetAccClient(iParentItemId, bClientNoVat, iSalesSegment, _Params.sAccClient_NoNeedVat, _Params.sAccClient_MustVat, iBranchId);
                                    else
                                    {
                                        iClientAcc = Convert.ToInt32(_drHeader[index]["sHashClientId"].ToString().Trim());
                                        sAccCredit1 = iClientAcc.ToString();
                                    }
                                }
                                cCredit1 = cAcc;

                                decimal cNikuyPercent = 0;
                                try { cNikuyPercent = Convert.ToDecimal(dr["cNikuyMasBamakorPercent"]); } catch { }
                                // Tax withheld at source is a percentage on the tender row. It
                                // grosses up the client credit and posts the difference to
                                // sAcc_NikuyMasBamakor. Example: 950 received at 5% credits the
                                // client 1000.00 and debits the withholding account 50.00.
                                if (cNikuyPercent > 0) // ניכוי מס במקור
                                {
                                    cCredit1 = Math.Round(cAcc / (1 - cNikuyPercent / 100), 2);
                                    cDebit2 = cCredit1 - cDebit1;
                                    sAccDebit2 = _Params.sAcc_NikuyMasBamakor;
                                    if (_Params.sAcc_NikuyMasBamakor.Length == 0)
                                    {
                                        bOK = false;
                                        sErrMsg = sErrMsg + iInvoiceId.ToString() + ": חשבון ניכוי מס במקור -  אינו מוגדר";
                                    }
                                }
                            }
                            else
                            {
                                // A refund is turned positive and posted the other way round: the
                                // client is debited and the cash box credited. Here the
                                // withholding percentage is read from the header row, not the
                                // tender row.
                                cAcc *= -1;
                                sAccCredit1 = sAccKupa;
                                cCredit1 = cAcc;
                                if (eClientAcc_Mode == eClientAcc_Mode_t.NoClientAcc || Convert.ToInt32(_drHeader[index]["iClientId"]) == 0)
                                {
                                    sAccDebit1 = GetAccClient(iParentItemId, bClientNoVat, iSalesSegment, _Params.sAccClient_NoNeedVat, _Params.sAccClient_MustVat, iBranchId);
                                }
                                else if (eClientAcc_Mode == eClientAcc_Mode_t.EachClientGetsAccount)
                                {
                                    iClientAcc = _Params.iAddNumberToClientId + Convert.ToInt32(_drHeader[index]["iClientId"].ToString());
                                    sAccDebit1 = iClientAcc.ToString();
                                }
                                else// eClientAcc_Mode == eClientAcc_Mode_t.Mix_OnlyMarkedGetsAccount)
                                {
                                    if (_drHeader[index]["sHashClientId"].ToString().Trim().Length == 0)
                                        sAccDebit1 = GetAccClient(iParentItemId, bClientNoVat, iSalesSegment, _Params.sAccClient_NoNeedVat, _Params.sAccClient_MustVat, iBranchId);
                                    else
                                    {
                                        iClientAcc = Convert.ToInt32(_drHeader[index]["sHashClientId"].ToString().Trim());
                                        sAccDebit1 = iClientAcc.ToString();
                                    }
                                }
                                cDebit1 = cAcc;

                                decimal cNikuyPercent = 0;
                                try { cNikuyPercent = Convert.ToDecimal(_drHeader[index]["cNikuyMasBamakorPercent"]); } catch { }
                                if (cNikuyPercent > 0) // ניכוי מס במקור
                                {
                                    // Example: a refund of 950 at 5% debits the client 1000.00 and
                                    // credits the withholding account 50.00.
                                    cDebit1 = Math.Round(cAcc / (1 - cNikuyPercent / 100), 2);
                                    cCredit2 = cDebit1 - cCredit1;
                                    sAccCredit2 = _Params.sAcc_NikuyMasBamakor;
                                    if (_Params.sAcc_NikuyMasBamakor.Length == 0)
                                    {
                                        bOK = false;
                                        sErrMsg = sErrMsg + iInvoiceId.ToString() + ": חשבון ניכוי מס במקור -  אינו מוגדר";
                                    }
                                }
                            }
                            break;
                    }
                    // The "N2" round trip rounds each amount to two decimals. Parsing back under
                    // the current culture accepts the group separators that "N2" inserts.
                    cDebit1 = Convert.ToDecimal(cDebit1.ToString("N2"));
                    cDebit2 = Convert.ToDecimal(cDebit2.ToString("N2"));
                    cCredit1 = Convert.ToDecimal(cCredit1.ToString("N2"));
                    cCredit2 = Convert.ToDecimal(cCredit2.ToString("N2"));

                    // A difference below 1 left by rounding is absorbed into the second credit
                    // column if that column has an amount, otherwise into the second debit column.
                    // Larger differences stay as they are. Example: a debit of 117.00 against
                    // 100.00 + 16.99 makes credit2 17.00.
                    if ((cDebit1 + cDebit2) != (cCredit1 + cCredit2))
                    {
                        if (System.Math.Abs(cDebit1 + cDebit2 - (cCredit1 + cCredit2)) < 1) // הפרש עד שקל
                        {
                            if (cCredit2 > 0)
                            {
                                cCredit2 = cDebit1 + cDebit2 - cCredit1;
                            }
                            else if (cDebit2 > 0)
                            {
                                cDebit2 = cCredit1 + cCredit2 - cDebit1;
                            }
                        }
                    }
                }
                else if (eMoveIn_LineType == eMoveIn_LineType_t.BantDeposit)
                {
                    // Deposits need sBankKupa; without it the line fails, but the accounts below
                    // are still filled before the null return.
                    string sBankKupa = _Params.sBankKupa; if (sBankKupa == null) { sBankKupa = ""; } if (sBankKupa.Length == 0) { bOK = false; sErrMsg = sErrMsg + iInvoiceId.ToString() + ": חשבון קופת בנק -  אינו מוגדר"; }
                    // Correction deposits are negated, then credit the bank account and debit the
                    // tender's cash box. All other deposits debit the bank account and credit the
                    // cash box. Both sides get the same amount, and deposit amounts skip the
                    // two-decimal rounding above.
                    switch (eInvoiceType)
                    {
                        case eInvoiceType_t.Correction:
                        case eInvoiceType_t.CorrectionReciept:
                            cAcc *= -1;
                            sAccCredit1 = sBankKupa.Trim();
                            sAccKupa = GetAccKupa(_iInvoiceItemId, iBranchId, iTenderId, Convert.ToInt16(dr["iCurrency"]), iCCTypeId);
                            sAccDebit1 = sAccKupa.Trim();
                            break;
                        default:
                            sAccDebit1 = sBankKupa.Trim();
                            sAccKupa = GetAccKupa(_iInvoiceItemId, iBranchId, iTenderId, Convert.ToInt16(dr["iCurrency"]), iCCTypeId);
                            sAccCredit1 = sAccKupa.Trim();
                            break;
                    }

                    cCredit1 = cDebit1 = cAcc;
                }

                bool bSwitchDebitCredit = false;
                // With bArdani, a posting that landed only in the second debit column moves to the
                // first. Its amounts follow after the foreign-currency step, so the balancing
                // above still sees the original columns.
                if (bArdani && sAccDebit2.Length > 0 && sAccDebit1.Length == 0)
                {
                    sAccDebit1 = sAccDebit2;
                    sAccDebit2 = "";
                    bSwitchDebitCredit = true;
                }


                sAccCredit1 = sAccCredit1.Trim();
                sAccCredit2 = sAccCredit2.Trim();
                sAccDebit1 = sAccDebit1.Trim();
                sAccDebit2 = sAccDebit2.Trim();

                // Accounts are trimmed and then cut to their first eight characters.
                if (sAccCredit1.Length > 8) sAccCredit1 = sAccCredit1.Substring(0, 8);
                if (sAccCredit2.Length > 8) sAccCredit2 = sAccCredit2.Substring(0, 8);
                if (sAccDebit1.Length > 8) sAccDebit1 = sAccDebit1.Substring(0, 8);
                if (sAccDebit2.Length > 8) sAccDebit2 = sAccDebit2.Substring(0, 8);

                // For currencies other than 0, foreign amounts are the local ones divided by the
                // exchange rate, so 370 at rate 3.7 gives 100. Currency 0 copies the local
                // amounts. The foreign amounts are rounded and balanced the same way as the local
                // ones.
                cDebit1_Frn = cDebit1 / ((iCurrency > 0) ? cExchangeRate == 0 ? 1 : cExchangeRate : 1);
                cDebit2_Frn = cDebit2 / ((iCurrency > 0) ? cExchangeRate == 0 ? 1 : cExchangeRate : 1);
                cCredit1_Frn = cCredit1 / ((iCurrency > 0) ? cExchangeRate == 0 ? 1 : cExchangeRate : 1);
                cCredit2_Frn = cCredit2 / ((iCurrency > 0) ? cExchangeRate == 0 ? 1 : cExchangeRate : 1);

                cDebit1_Frn = Convert.ToDecimal(cDebit1_Frn.ToString("N2"));
                cDebit2_Frn = Convert.ToDecimal(cDebit2_Frn.ToString("N2"));
                cCredit1_Frn = Convert.ToDecimal(cCredit1_Frn.ToString("N2"));
                cCredit2_Frn = Convert.ToDecimal(cCredit2_Frn.ToString("N2"));

                if ((cDebit1_Frn + cDebit2_Frn) != (cCredit1_Frn + cCredit2_Frn))
                {
                    if (System.Math.Abs((cDebit1_Frn + cDebit2_Frn) - (cCredit1_Frn + cCredit2_Frn)) < 1) // הפרש עד שקל
                    {
                        if (cCredit2_Frn > 0)
                        {
                            cCredit2_Frn = (cDebit1_Frn + cDebit2_Frn) - cCredit1_Frn;
                        }
                        else if (cDebit2_Frn > 0)
                        {
                            cDebit2_Frn = (cCredit1_Frn + cCredit2_Frn) - cDebit1_Frn;
                        }
                    }
                }

                if (bSwitchDebitCredit)
                {
                    // The swap finishes here, carrying both the local and the foreign
                    // second-column amounts into the first column.
                    cDebit1 = cDebit2;
                    cDebit2 = 0;
                    cDebit1_Frn = cDebit2_Frn;
                    cDebit2_Frn = 0;
                }

                ln.sAccDebit1 = sAccDebit1;
                ln.sAccDebit2 = sAccDebit2;
                ln.sAccCredit1 = sAccCredit1;
                ln.sAccCredit2 = sAccCredit2;

                ln.cAccDebit1 = cDebit1;
                ln.cAccDebit2 = cDebit2;
                ln.cAccCredit1 = cCredit1;
                ln.cAccCredit2 = cCredit2;

                ln.cAccDebit1_Forign = cDebit1_Frn;
                ln.cAccDebit2_Forign = cDebit2_Frn;
                ln.cAccCredit1_Forign = cCredit1_Frn;
                ln.cAccCredit2_Forign = cCredit2_Frn;

                // Enforce valuedate
                if (!_Params.bHashDos)
                {
                    // The third value date, third reference and quantity are filled only outside
                    // the DOS layout. Deposits use their own date and other rows the header's
                    // order creation date, falling back to the header's creation date.
                    try
                    {
                        if (eMoveIn_LineType == eMoveIn_LineType_t.BantDeposit) { ln.dtValue3 = Convert.ToDateTime(dr["dtDate"]); }
                        else { ln.dtValue3 = Convert.ToDateTime(_drHeader[index]["dtOrderCreated"]); }
                    }
                    catch { ln.dtValue3 = Convert.ToDateTime(_drHeader[index]["dtCreated"]); }

                    // Ref3
                    if (_Params.bRef3_iRoomId)
                    {
                        // With bRef3_iRoomId the third reference holds the room name, or an empty
                        // string when the room is unknown. Otherwise it holds the order id of the
                        // row for invoices and of the header for other rows.
                        short iRoomId = 0;
                        try
                        {
                            iRoomId = Convert.ToInt16(dr["iRefRoomId"]);
                            iResItemId = Convert.ToInt16(iResItemId);
                        }
                        catch { }
                        string sRoomName = "";
                        if (iRoomId > 0)
                        {
                            // The room-name table is built on first use from dsRooms for every
                            // item in _Items.lst. It is stored in _Params.lstRoomsNames under
                            // "itemId~roomId", so later lines and later calls reuse it. A repeated
                            // key would make Add throw, and the line would return null.
                            if (_Params.lstRoomsNames == null)
                            {
                                _Params.lstRoomsNames = new Dictionary<string, string>();
                                foreach (CItemStruct item in _Items.lst)
                                {
                                    DataSet dsR = _DBInterface.dsRooms(item.Item.iItemId);
                                    for (int i = 0; i < dsR.Tables[0].Rows.Count; i++)
                                    {
                                        _Params.lstRoomsNames.Add(dsR.Tables[0].Rows[i]["iItemId"].ToString() + "~" + dsR.Tables[0].Rows[i]["iRoomId"].ToString(), dsR.Tables[0].Rows[i]["sRoomName"].ToString());
                                    }
                                }
                            }
                            if (_Params.lstRoomsNames.ContainsKey(iResItemId.ToString() + "~" + iRoomId.ToString()))
                            {
                                sRoomName = _Params.lstRoomsNames[iResItemId.ToString() + "~" + iRoomId.ToString()];
                            }
                        }
                        ln.sRef3 = sRoomName;
                    }
                    else
                    {
                        try { ln.sRef3 = (eMoveIn_LineType == eMoveIn_LineType_t.Invoice ? Convert.ToInt32(dr["iOrderId"]).ToString() : Convert.ToInt32(_drHeader[index]["iOrderId"]).ToString()); }
                        catch { }
                    }
                    // Only invoice lines carry a quantity; receipts and deposits get 0.
                    ln.dQty = (eMoveIn_LineType == eMoveIn_LineType_t.Invoice ? Convert.ToDecimal(dr["iQty"]) : 0);
                }

                #region עשקל

                // With bEshkol_MoveType_ForeachLine, a negative invoice line takes the opposite
                // move types. A negative normal or voucher line gets the correction types (_2/_3),
                // and a negative correction gets the normal types (_0/_1).
                if (_Params.bEshkol_MoveType_ForeachLine && eMoveIn_LineType == eMoveIn_LineType_t.Invoice)
                {
                    if (ln.iInvoiceType == 0 && ln.bStorno)
                    {
                        if (!bClientNoVat)
                        {
                            ln.sMoveType = _Params.sHashMoveType_2;
                        }
                        else { ln.sMoveType = _Params.sHashMoveType_3; }
                    }
                    else if (ln.iInvoiceType == 3 && ln.bStorno)
                    {
                        if (!bClientNoVat) { ln.sMoveType = _Params.sHashMoveType_0; }
                        else { ln.sMoveType = _Params.sHashMoveType_1; }
                    }
                }

                #endregion
            }
            catch (Exception err)
            {
                // Any exception discards the line and puts its message in sErrMsg, replacing
                // earlier text.
                ln = null;
                bOK = false;
                sErrMsg = err.Message;
            }
            // bOK can be false while ln is fully built; such a line is still discarded.
            if (!bOK) return null;
            return ln;
        }
        public string GetAccKupa(short iItemId, short iBranchId, short iTenderId, short iCurrency, short iCCType)
        {
            // GetAccKupa creates the cash-box lookup on first use, so it also works before Fill,
            // and then delegates to it. Callers treat an empty result as a missing account.
            if (_AccKupa == null) { _AccKupa = new CAccKupa(_DBInterface); }
            return _AccKupa.GetAccKupa(iItemId, iBranchId, iTenderId, iCurrency, iCCType);
        }
        public string GetAccClient(short iItemId, bool bClientNoVat, short iSalesSegment, string sAccClient_NoNeedVat, string sAccClient_MustVat, short iBranchId)
        {
            // GetAccClient resolves the general client account by precedence and caches the result
            // per item, branch, sales segment and VAT flag. When the branch is a different,
            // positive item, three branch-level parameters are tried in order. They are the
            // branch's sales-segment parameter, its HashAcc_0 (no VAT) or HashAcc_1 parameter, and
            // the item's per-branch parameter. Next comes the item's sales-segment parameter, and
            // last the passed default.
            string sRet = "";
            // Example key: item 5, branch 7, segment 2 with VAT required gives "5~7~2~False".
            // Empty results are cached too, so a parameter added later is not seen by this
            // instance.
            string sKey = string.Format("{0}~{1}~{2}~{3}", iItemId, iBranchId, iSalesSegment, bClientNoVat);
            if (_CashAccClient.ContainsKey(sKey))
            {
                return _CashAccClient[sKey];
            }
            if (iItemId != iBranchId && iBranchId > 0)
            {
                if (iSalesSegment > 0)
                {
                    sRet = _DBInterface.GetParam(iBranchId, "HashAccClient_SaleSeg_" + (bClientNoVat ? "NoNeedVat" : "MustVat") + "_" + iSalesSegment.ToString());
                    if (sRet == null) { sRet = ""; }
                }
                if (sRet.Length == 0)
                {
                    sRet = _DBInterface.GetParam(iBranchId, "HashAcc_" + (bClientNoVat ? "0" : "1"));
                    // A null or empty branch account falls through to the per-branch parameter
                    // stored on the item.
                    if (sRet == null || sRet.Length == 0)
                    {
                        sRet = _DBInterface.GetParam(iItemId, "HashAccClient_Branch_" + (bClientNoVat ? "NoNeedVat" : "MustVat") + "_" + iBranchId.ToString());
                    }
                    if (sRet == null) { sRet = ""; }
                }
            }
            // A sales segment of 0 skips the segment parameters and goes straight to the default.
            if (sRet.Length == 0)
            {
                if (iSalesSegment > 0)
                {
                    sRet = _DBInterface.GetParam(iItemId, "HashAccClient_SaleSeg_" + (bClientNoVat ? "NoNeedVat" : "MustVat") + "_" + iSalesSegment.ToString());
                    if (sRet == null) { sRet = ""; }
                }
            }
            if (sRet.Length == 0)
            {
                if (bClientNoVat)
                {
                    sRet = sAccClient_NoNeedVat;
                }
                else
                {
                    sRet = sAccClient_MustVat;
                }
            }
            if (!_CashAccClient.ContainsKey(sKey))
            {
                _CashAccClient.Add(sKey, sRet);
            }
            return sRet;
        }
        /// <summary>
        /// This cache holds every GetAccClient result for the lifetime of the instance.
        /// </summary>
        Dictionary<string, string> _CashAccClient = new Dictionary<string, string>();
        public DataSet ToDataSet()
        {
            DataSet ds = new DataSet();
            DataTable dt = new DataTable();
            ds.Tables.Add(dt);
            dt.Columns.Add("iInvoiceType", typeof(int));

            return ds;
        }
        public List<wsMoveInLine> ToList_wsMoveInLine()
        {
            // Returns the same lines as the MOVEIN file.
            bool bMoveInY = false;// MoveIn
            return ToList_wsMoveInLine(bMoveInY);
        }
        public List<wsMoveInLine> ToList_wsMoveInYLine()
        {
            // Returns only receipt and deposit lines, as in the MOVEINY file.
            bool bMoveInY = true;// MoveInY
            return ToList_wsMoveInLine(bMoveInY);
        }
        public List<wsMoveInLine> ToList_wsMoveInLine(bool bMoveInY)
        {
            // Maps the collected lines to wsMoveInLine objects. With bMoveInY only lines of type 1
            // are taken, and their two debit and two credit columns collapse into one each, so
            // debit1 950 and debit2 50 become debit1 1000. Foreign amounts are copied only for
            // non-zero currency codes. Any exception returns null instead of a partial list.
            List<wsMoveInLine> lst = new List<wsMoveInLine>();
            try
            {
                wsMoveInLine dr;
                foreach (CHash_MoveInLine drH in lstMoveInLines)
                {
                    if (!bMoveInY || (bMoveInY && drH.iInvoiceType == 1))
                    {
                        dr = new wsMoveInLine();
                        dr.sMoveType = drH.sMoveType;
                        dr.sRef1 = drH.sRef1;
                        dr.sRef2 = drH.sRef2;
                        dr.dtRef1 = drH.dtRef1;
                        dr.dtValue = drH.dtValue;
                        // Currency codes 0 and 1 both print "$". Code 2 prints "EUR" in the DOS or
                        // bArdani layouts and a Hebrew word otherwise, and code 3 prints a fixed
                        // Hebrew abbreviation. Other codes take the short description from
                        // _Params.CurrencyList, or an empty string if the lookup fails. Hebrew
                        // text is reversed when bReverseHeb is set.
                        switch (drH.iCurrency)
                        {
                            case 0: dr.Currency = "$"; break;
                            case 1: dr.Currency = "$"; break;
                            case 2: dr.Currency = _Params.bReverseHeb ? CStr.ReverseHeb(_Params.bHashDos || _Params.bArdani ? "EUR" : "אירו") : (_Params.bHashDos || _Params.bArdani ? "EUR" : "אירו"); break;
                            case 3: dr.Currency = _Params.bReverseHeb ? CStr.ReverseHeb("לש") : "לש"; break;
                            default: string s = ""; try { s = _Params.CurrencyList[drH.iCurrency].sShortDesc; } catch { } dr.Currency = _Params.bReverseHeb ? CStr.ReverseHeb(s) : s; break;
                        }
                        dr.sDetails = drH.sDetails;
                        if (!bMoveInY)
                        {
                            dr.sAccDebit1 = drH.sAccDebit1;
                            dr.sAccDebit2 = drH.sAccDebit2;
                            dr.sAccCredit1 = drH.sAccCredit1;
                            dr.sAccCredit2 = drH.sAccCredit2;
                            dr.cAccDebit1 = drH.cAccDebit1;
                            dr.cAccDebit2 = drH.cAccDebit2;
                            dr.cAccCredit1 = drH.cAccCredit1;
                            dr.cAccCredit2 = drH.cAccCredit2;
                            if (drH.iCurrency != 0)
                            {
                                dr.cAccDebit1_Forign = drH.cAccDebit1_Forign;
                                dr.cAccDebit2_Forign = drH.cAccDebit2_Forign;
                                dr.cAccCredit1_Forign = drH.cAccCredit1_Forign;
                                dr.cAccCredit2_Forign = drH.cAccCredit2_Forign;
                            }
                        }
                        else
                        {
                            dr.sAccDebit1 = drH.sAccDebit1;
                            dr.sAccDebit2 = "";
                            dr.sAccCredit1 = drH.sAccCredit1;
                            dr.sAccCredit2 = "";
                            dr.cAccDebit1 = drH.cAccDebit1 + drH.cAccDebit2;
                            dr.cAccDebit2 = 0;
                            dr.cAccCredit1 = drH.cAccCredit1 + drH.cAccCredit2;
                            dr.cAccCredit2 = 0;
                            if (drH.iCurrency != 0)
                            {
                                dr.cAccDebit1_Forign = drH.cAccDebit1_Forign + drH.cAccDebit2_Forign;
                                dr.cAccDebit2_Forign = 0;
                                dr.cAccCredit1_Forign = drH.cAccCredit1_Forign + drH.cAccCredit2_Forign;
                                dr.cAccCredit2_Forign = 0;
                            }
                        }

                        // These three fields stay at their defaults on lines built under the DOS
                        // layout, because FormatLine_InvoiceLine fills them only outside it.
                        dr.dtValue3 = drH.dtValue3;
                        dr.sRef3 = drH.sRef3;
                        dr.dQty = drH.dQty;
                        lst.Add(dr);
                    }
                }
                return lst;
            }
            catch { }
            return null;
        }
        public List<wsMoveInXLine> ToList_wsMoveInXLine()
        {
            // Builds the same summary groups as the MOVEINX file from the lines whose type is not
            // 1 and maps each group to a wsMoveInXLine. Any exception returns null. Example: two
            // lines of invoice 88 sharing accounts, currency, day, segments and profit center give
            // one row with dQty 2 and summed amounts.
            List<wsMoveInXLine> lst = new List<wsMoveInXLine>();
            try
            {
                Dictionary<string, CHash_MoveInLine> dicRows = new Dictionary<string, CHash_MoveInLine>();
                string sTarget;
                bool bOK = true;
                CHash_MoveInLine drH, drA;
                wsMoveInXLine dr;
                for (int i = 0; bOK && i < lstMoveInLines.Count; i++)
                {
                    drH = (CHash_MoveInLine)lstMoveInLines[i];
                    if (drH.iInvoiceType != 1)
                    {
                        sTarget = drH.sRef1 + "~" + drH.sAccDebit1 + "~" + drH.sAccCredit1 + "~" + drH.iCurrency.ToString()
                            + "~" + drH.dtValue.ToShortDateString() + "~" + drH.dtRef1.ToShortDateString() + "~" + drH.iSalesSegment.ToString() + "~" + drH.iEventSegment.ToString() + "~" + drH.sProfitCenter;
                        if (dicRows.ContainsKey(sTarget))
                        {
                            drA = dicRows[sTarget];
                            drA.cAccCredit1 += drH.cAccCredit1 + drH.cAccCredit2;
                            drA.cAccDebit1 += drH.cAccDebit1 + drH.cAccDebit2;
                            // dQty counts merged lines, not item quantities.
                            drA.dQty += 1;
                        }
                        else
                        {
                            drA = new CHash_MoveInLine(_Params);
                            drA.sMoveType = drA.sRef1 = drA.sRef2 = "";
                            drA.sRef1 = drH.sRef1;
                            drA.sAccDebit1 = drH.sAccDebit1;
                            drA.sAccCredit1 = drH.sAccCredit1;
                            // As in MOVEINX, parsing the short date back drops the time of day.
                            drA.dtValue = Convert.ToDateTime(drH.dtValue.ToShortDateString());
                            drA.dtRef1 = Convert.ToDateTime(drH.dtRef1.ToShortDateString());
                            drA.iCurrency = drH.iCurrency;
                            drA.iSalesSegment = drH.iSalesSegment;
                            drA.sAccSalesSegment = "0000";
                            drA.iEventSegment = drH.iEventSegment;
                            drA.sProfitCenter = drH.sProfitCenter;
                            drA.cAccCredit1 = drH.cAccCredit1 + drH.cAccCredit2;
                            drA.cAccDebit1 = drH.cAccDebit1 + drH.cAccDebit2;
                            drA.dQty = 1;
                            dicRows.Add(sTarget, drA);
                        }
                    }
                }

                foreach (CHash_MoveInLine drA2 in dicRows.Values)
                {
                    // Only quantity, first reference, first accounts, summed amounts, dates and
                    // profit center reach the result; currency and segments serve only to keep
                    // groups apart.
                    dr = new wsMoveInXLine();
                    dr.dQty = drA2.dQty;
                    dr.sRef1 = drA2.sRef1;
                    dr.cAccCredit1 = drA2.cAccCredit1;
                    dr.cAccDebit1 = drA2.cAccDebit1;
                    dr.dtValue = drA2.dtValue;
                    dr.dtRef1 = drA2.dtRef1;
                    dr.sAccCredit1 = drA2.sAccCredit1;
                    dr.sAccDebit1 = drA2.sAccDebit1;
                    dr.sProfitCenter = drA2.sProfitCenter;
                    lst.Add(dr);
                }
                return lst;
            }
            catch { }
            return null;
        }
    }
}
