/*
 * Reads reservation payment data through a BCDBInterface and sets the paid marks on a
 * reservation's lines. Most methods pass straight through to the interface. Upd_Paid_Marks either
 * clears marks for a known kind of change or, for any other change, fetches the needed, extras and
 * paid totals and compares them within a tolerance. It then marks the whole order paid, clears all
 * room marks, or marks only the lines whose own totals match. Every write goes through
 * Res_Mark_Paid with a mode string and a list of line ids.
 */
using EZCommon;
using System;
using System.Collections.Generic;
using System.Data;

namespace GalvaRix
{
    public class CPaidProcs
    {
        /// <summary>
        /// Set once by the constructor and used by every method; nothing here replaces it.
        /// </summary>
        private BCDBInterface _DBInterface = null;

        public CPaidProcs(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }

        //----------------------

        public DataSet dsPaidPerOrder(Int16 iItemId, Int32 iOrderId)
        {
            return _DBInterface.dsPaidPerOrder(iItemId, iOrderId);
        }

        //----------------------

        public DataSet dsReservationAmount_ToPay(Int16 iItemId, Int32 iOrderId)
        {
            return _DBInterface.dsReservationAmount_ToPay(iItemId, iOrderId);
        }

        //----------------------

        public bool Upd_Paid_Marks(Int16 iInvoiceItemId, Int16 iItemId, Int32 iOrderId, eResPaidMark_WhatChanged_t eResPaidMark_WhatChanged)
        {
            // Same as the five-argument overload with iReservationsLineId set to 0.
            return Upd_Paid_Marks(iInvoiceItemId, iItemId, iOrderId, eResPaidMark_WhatChanged, 0);
        }

        /// <summary>
        /// Returns the result of the last Res_Mark_Paid call, or false if any step throws. That
        /// includes reading Rows[0] of an empty paid result. The listed change kinds only clear
        /// marks with an empty id list; every other kind runs the comparison below.
        /// </summary>
        public bool Upd_Paid_Marks(Int16 iInvoiceItemId, Int16 iItemId, Int32 iOrderId, eResPaidMark_WhatChanged_t eResPaidMark_WhatChanged, int iReservationsLineId)
        {
            DataSet ds1; 
            DataSet ds2; 
            DataSet ds3; 
            DataSet ds4; 
            DataSet ds5;
            DataSet ds6;
            decimal cNeedSigned = decimal.Zero;
            decimal cInv = 0;
            decimal cNeed = 0;
            decimal cDiscount = 0;
            bool bPriceWithNoVat = false;
            bool bIsMatchingAmountsExactly;
            bool bMakeAsPaidNotByRoom = false;
            bool bResult = true;
            int iResLineId;
            bool bFoundRow;
            int iResLineIndex;
            bool bRecieptsOnly;
            short iWantedCurrency = 0;
            short iAgentId = 0;
            // Stays empty except on the BY_ARRAY path, where it collects the iLineId of each line
            // judged paid.
            List<int> liLineIdResetSelect = new List<int>();
            DateTime dtPaidShouldBeDownUntilThisDate = DateTime.Now.AddMinutes(2);

            try
            {
                // No amounts are compared in these cases; iReservationsLineId is passed on with
                // the clearing mode.
                switch (eResPaidMark_WhatChanged)
                {
                    case eResPaidMark_WhatChanged_t.RoomExtrasAdded:
                    case eResPaidMark_WhatChanged_t.DebitRoom:
                        bResult = _DBInterface.Res_Mark_Paid(iItemId, "Zero_ROOM", iOrderId, iReservationsLineId, liLineIdResetSelect.ToArray());
                        break;
                    case eResPaidMark_WhatChanged_t.Before_Create_Invoice_Credit:
                    case eResPaidMark_WhatChanged_t.Before_Res_Changed:
                        bResult = _DBInterface.Res_Mark_Paid(iItemId, "Zero_ALL_ROOMS", iOrderId, iReservationsLineId, liLineIdResetSelect.ToArray());
                        break;

                    case eResPaidMark_WhatChanged_t.ResExtrasAdded:
                    case eResPaidMark_WhatChanged_t.DebitRes:
                        bResult = _DBInterface.Res_Mark_Paid(iItemId, "Zero_RES", iOrderId, iReservationsLineId, liLineIdResetSelect.ToArray());
                        break;
			        default:

                        // Read from the invoice item's parameters, not iItemId. Any value other
                        // than the exact text "True" selects the Paid_Per_Order queries instead of
                        // the _by_Reciepts ones, both here and in the per-line step.
                        bRecieptsOnly = _DBInterface.GetParam(iInvoiceItemId, "bRecieptsOnly") == "True";

                        try
                        {
                            // A missing or non-numeric parameter leaves the wanted currency at 0,
                            // which is still passed to every query.
                            iWantedCurrency = Convert.ToInt16(_DBInterface.GetParam(iItemId, "iCountryCurrency"));
                        }
                        catch { }

                        //0) Discount

                        DataSet dsRes = null;

                        dsRes = _DBInterface.dsResHeader(iItemId, iOrderId, 0);

                        // If the header has no row or no numeric cDiscount, the discount stays 0;
                        // it is passed to every query below.
                        try { cDiscount = Convert.ToDecimal(dsRes.Tables[0].Rows[0]["cDiscount"]); } catch { }

                        //Agent

                        try { iAgentId = Convert.ToInt16(dsRes.Tables[0].Rows[0]["iAgentId"]); } catch { }
                        // The agent only receives an id when the header holds a positive one. The
                        // Net-agent reductions below test Agent.iAgentId > 0 again before using
                        // the percent.
                        CAgentLignt Agent = new CAgentLignt(_DBInterface, iItemId);
                        if (iAgentId > 0)
                        { Agent.iAgentId = iAgentId; }

                        //1) Fetch Per DB

                        ds1 = _DBInterface.dsResLines_Paid("Order_iResLineId_List", iItemId, iOrderId, iWantedCurrency, cDiscount);

                        // Starts true and turns false for good at the first row whose currency
                        // differs from the wanted one. It then picks the tolerance and decides
                        // whether the per-currency recheck runs.
                        bool bSameCurrency = true;

                        #region Need_Per_Order_Rooms

                        // Only the first row's amount is taken as the rooms total, but every row
                        // is checked for currency.
                        ds2 = _DBInterface.dsResLines_Paid("Need_Per_Order_Rooms", iItemId, iOrderId, iWantedCurrency, cDiscount);
                        cNeed = 0;
                        if (ds2.Tables[0].Rows.Count > 0)
                        {
                            // The VAT flag must be set before the paid totals are read, since it
                            // picks which paid column is used; with no rows it stays false.
                            bPriceWithNoVat = Convert.ToBoolean(ds2.Tables[0].Rows[0]["bPriceWithNoVat"]);
                            cNeed = Convert.ToDecimal(ds2.Tables[0].Rows[0]["cAmount"]);
                            if (Agent.iAgentId > 0 && Agent.eAgentType == eAgentType_t.Net && Agent.cAgentPercent > 0)
                            {
                                // Net agents pay less by their percent; for example, 1000 at 10
                                // percent becomes 900.
                                cNeed -= cNeed * Agent.cAgentPercent / 100;
                            }
                            foreach (DataRow row in ds2.Tables[0].Rows)
                                if (bSameCurrency)
                                    bSameCurrency = iWantedCurrency == Convert.ToInt16(row["iCurrency"]);
                        }
                        #endregion

                        #region Need_Per_Order_Adds

                        ds3 = _DBInterface.dsResLines_Paid("Need_Per_Order_Adds", iItemId, iOrderId, iWantedCurrency, cDiscount);
                        // cNeedSigned holds the extras total here and is added to cNeed in the
                        // comparison.
                        cNeedSigned= 0;
                        decimal iResAdds = 0;//ResAdds
                        if (ds3.Tables[0].Rows.Count > 0)
                        {
                            // When extras rows exist this overwrites the flag taken from the rooms
                            // query, so the extras query decides the paid column.
                            bPriceWithNoVat = Convert.ToBoolean(ds3.Tables[0].Rows[0]["bPriceWithNoVat"]);
                            cNeedSigned = Convert.ToDecimal(ds3.Tables[0].Rows[0]["cAmount"]);
                            // If both split columns exist, the total is rebuilt as room extras
                            // plus reservation extras, and the Net-agent percent comes off the
                            // reservation extras only. If either column is missing, the plain
                            // cAmount stays.
                            try
                            {
                                decimal RoomsExtras = Convert.ToDecimal(ds3.Tables[0].Rows[0]["cAmount_RoomsExtras"]);
                                iResAdds = Convert.ToDecimal(ds3.Tables[0].Rows[0]["cAmount_ResExtras"]);
                                if (Agent.iAgentId > 0 && Agent.eAgentType == eAgentType_t.Net && Agent.cAgentPercent > 0)
                                {
                                    iResAdds -= iResAdds * Agent.cAgentPercent / 100;
                                }
                                cNeedSigned = RoomsExtras + iResAdds;
                            }
                            catch { }
                            // This currency check walks the rows of ds2, the rooms query, again.
                            foreach (DataRow row in ds2.Tables[0].Rows)
                                if (bSameCurrency)
                                    bSameCurrency = iWantedCurrency == Convert.ToInt16(row["iCurrency"]);
                        }
                        #endregion

                        #region Paid_Per_Order

                        //Paid before marking

                        if (!bRecieptsOnly)
                        {
                            // Rows[0] must exist or the outer catch returns false; the VAT flag
                            // chooses the column without or with VAT.
                            ds4 = _DBInterface.dsResLines_Paid("Paid_Per_Order", iItemId, iOrderId, iWantedCurrency, cDiscount);
                            if (bPriceWithNoVat)
                                cInv = Convert.ToDecimal(ds4.Tables[0].Rows[0]["cAmountNoVat"]);
                            else
                                cInv = Convert.ToDecimal(ds4.Tables[0].Rows[0]["cAmountIncVat"]);
                        }
                        else
                        {
                            ds4 = _DBInterface.dsResLines_Paid("Paid_Per_Order_by_Reciepts", iItemId, iOrderId, iWantedCurrency, cDiscount);
                            cInv = Convert.ToDecimal(ds4.Tables[0].Rows[0]["cAmount"]);
                        }

                        try
                        {
                            // A row whose min and max currency differ marks payments in several
                            // currencies; missing columns leave the flag as it was.
                            foreach (DataRow row in ds4.Tables[0].Rows)
                                if (bSameCurrency)
                                    bSameCurrency = Convert.ToInt16(row["iMinCurrency"]) == Convert.ToInt16(row["iMaxCurrency"]);//i.e. same currency
                        }
                        catch { }

                        #endregion

                        #region Compare totals

                        // Mixed currencies get a looser relative tolerance. For example, cInv
                        // 10000 gives cMaxDiff = max(2, 0.1) = 2 in one currency and max(2, 2.5) =
                        // 2.5 in mixed ones.
                        decimal cTolerance = bSameCurrency ? 0.00001M : 0.00025M;
                        decimal cMaxDiff = Math.Max(2M, cInv * cTolerance);
                        // Example: a need of 900 plus extras of 100 against 1001.5 paid differs by
                        // 1.5, which is within 2, so the order counts as matched.
                        bIsMatchingAmountsExactly = Math.Abs(cNeed + cNeedSigned - cInv) <= cMaxDiff;

                        // Runs only for mixed currencies that missed but lie within 10 percent of
                        // the paid total. The totals are split into wanted-currency and
                        // other-currency buckets, and each bucket must match within cMaxDiff.
                        if (!bSameCurrency && !bIsMatchingAmountsExactly && Math.Abs(cNeed + cNeedSigned - cInv) <= cInv * 0.1M)
                        {
                            try
                            {
                                DataSet dsPaidByCurrency = _DBInterface.dsResLines_Paid("Paid_Per_Order_Group_by_Currency", iItemId, iOrderId, iWantedCurrency, cDiscount);
                                DataSet dsNeedByCurrency = _DBInterface.dsResLines_Paid("Need_Per_Order_Group_by_Currency", iItemId, iOrderId, iWantedCurrency, cDiscount);
                                DataSet dsAddsByCurrency = _DBInterface.dsResLines_Paid("Adds_Group_by_Currency", iItemId, iOrderId, iWantedCurrency, cDiscount);
                                decimal cPaidInCurrency = 0;
                                decimal cPaidOtherCurrency = 0;
                                decimal cNeedInCurrency = 0;
                                decimal cNeedOtherCurrency = 0;

                                foreach (DataRow row in dsPaidByCurrency.Tables[0].Rows)
                                {
                                    if (Convert.ToInt16(row["iCurrency"]) == iWantedCurrency)
                                        cPaidInCurrency += Convert.ToDecimal(row["cAmount"]);
                                    else
                                        cPaidOtherCurrency += Convert.ToDecimal(row["cAmount"]);
                                }
                                foreach (DataRow row in dsNeedByCurrency.Tables[0].Rows)
                                {
                                    if (Convert.ToInt16(row["iCurrency"]) == iWantedCurrency)
                                        cNeedInCurrency += Convert.ToDecimal(row["cAmount"]);
                                    else
                                        cNeedOtherCurrency += Convert.ToDecimal(row["cAmount"]);
                                }
                                // Extras join the need buckets, as cNeedSigned joined cNeed above.
                                foreach (DataRow row in dsAddsByCurrency.Tables[0].Rows)
                                {
                                    if (Convert.ToInt16(row["iCurrency"]) == iWantedCurrency)
                                        cNeedInCurrency += Convert.ToDecimal(row["cAmount"]);
                                    else
                                        cNeedOtherCurrency += Convert.ToDecimal(row["cAmount"]);
                                }

                                // If any of these queries or conversions throws, the earlier false
                                // result stands.
                                bIsMatchingAmountsExactly = Math.Abs(cNeedInCurrency - cPaidInCurrency) <= cMaxDiff && Math.Abs(cNeedOtherCurrency - cPaidOtherCurrency) <= cMaxDiff;
                            }
                            catch (Exception) { }
                        }

                        #endregion

                        #region mark stuff

                        if (bIsMatchingAmountsExactly)
                        {
                            // ds1 is the working table of lines, read through the columns
                            // iResLineId, iLineId, bPaid, cInv and cNeed. On a full match every
                            // row is flagged, while the write below uses SET_PAID_RES.
                            for (iResLineIndex = 0; iResLineIndex < ds1.Tables[0].Rows.Count; iResLineIndex++)
                            {
                                ds1.Tables[0].Rows[iResLineIndex]["bPaid"] = 1;
                            }
                        }
                        else //mark by Periods
                        {
                            // Per-line paid amounts come from receipts or invoices, following the
                            // same switch as the totals; ds5 and ds6 supply the per-line need.
                            if (bRecieptsOnly)
                            {
                                ds2 = _DBInterface.dsResLines_Paid("PaidPerRoom_by_Reciepts", iItemId, iOrderId, iWantedCurrency, cDiscount);
                                ds3 = _DBInterface.dsResLines_Paid("Paid_Per_Adds_by_Reciepts", iItemId, iOrderId, iWantedCurrency, cDiscount);
                            }
                            else
                            {
                                ds2 = _DBInterface.dsResLines_Paid("dsInvRes", iItemId, iOrderId, iWantedCurrency, cDiscount);
                                ds3 = _DBInterface.dsResLines_Paid("dsInvAdds", iItemId, iOrderId, iWantedCurrency, cDiscount);
                            }
                            ds5 = _DBInterface.dsResLines_Paid("dsRes", iItemId, iOrderId, iWantedCurrency, cDiscount);
                            ds6 = _DBInterface.dsResLines_Paid("dsAdds", iItemId, iOrderId, iWantedCurrency, cDiscount);

                            for (int r2 = 0; r2 < ds2.Tables[0].Rows.Count; r2++)
                            {
                                // Column 0 of each row is the reservation line id; its paid amount
                                // is added to that line's cInv in ds1.
                                iResLineId = Convert.ToInt32(ds2.Tables[0].Rows[r2][0]);
                                if (bPriceWithNoVat)
                                    cInv = Convert.ToDecimal(ds2.Tables[0].Rows[r2]["cAmountNoVat"]);
                                else
                                    cInv = Convert.ToDecimal(ds2.Tables[0].Rows[r2]["cAmountIncVat"]);
                                bFoundRow = false;
                                iResLineIndex = 0;
                                // Linear search whose index ends one past the hit, hence the
                                // decrement below. Amounts for lines absent from ds1 are dropped,
                                // and several rows for one line add up.
                                while(!bFoundRow && iResLineIndex < ds1.Tables[0].Rows.Count)
                                {
                                    bFoundRow = Convert.ToInt32(ds1.Tables[0].Rows[iResLineIndex]["iResLineId"]) == iResLineId;
                                    iResLineIndex += 1;
                                }
                                if (bFoundRow)
                                {
                                    iResLineIndex -=1;
                                    ds1.Tables[0].Rows[iResLineIndex]["cInv"] = cInv + Convert.ToDecimal(ds1.Tables[0].Rows[iResLineIndex]["cInv"]);
                                }
                            }
                            // Same accumulation for the paid amounts of extras.
                            for (int r3 = 0; r3 < ds3.Tables[0].Rows.Count; r3++)
                            {
                                iResLineId = Convert.ToInt32(ds3.Tables[0].Rows[r3][0]);
                                if (bPriceWithNoVat)
                                    cInv = Convert.ToDecimal(ds3.Tables[0].Rows[r3]["cAmountNoVat"]) ;
                                else
                                    cInv = Convert.ToDecimal(ds3.Tables[0].Rows[r3]["cAmountIncVat"]);
                                bFoundRow = false;
                                iResLineIndex = 0;
                                while (!bFoundRow && iResLineIndex < ds1.Tables[0].Rows.Count)
                                {
                                    bFoundRow = Convert.ToInt32(ds1.Tables[0].Rows[iResLineIndex]["iResLineId"]) == iResLineId;
                                    iResLineIndex = iResLineIndex + 1;
                                }
                                if (bFoundRow)
                                {
                                    iResLineIndex -= 1;
                                    ds1.Tables[0].Rows[iResLineIndex]["cInv"] = cInv + Convert.ToDecimal(ds1.Tables[0].Rows[iResLineIndex]["cInv"]);
                                }
                            }

                            // Need amounts come from column 1 and are added to the line's cNeed;
                            // cNeedSigned only serves as a scratch value here.
                            for (int r5 = 0; r5 < ds5.Tables[0].Rows.Count; r5++)
                            {
                                iResLineId = Convert.ToInt32(ds5.Tables[0].Rows[r5][0]);
                                cNeedSigned = Convert.ToDecimal(ds5.Tables[0].Rows[r5][1]);
                                bFoundRow = false;
                                iResLineIndex = 0;
                                while (!bFoundRow && iResLineIndex < ds1.Tables[0].Rows.Count)
                                {
                                    bFoundRow = Convert.ToInt32(ds1.Tables[0].Rows[iResLineIndex]["iResLineId"]) == iResLineId;
                                    iResLineIndex = iResLineIndex + 1;
                                }
                                if (bFoundRow)
                                {
                                    iResLineIndex -= 1;
                                    ds1.Tables[0].Rows[iResLineIndex]["cNeed"] = cNeedSigned + Convert.ToDecimal(ds1.Tables[0].Rows[iResLineIndex]["cNeed"]);
                                }
                            }
                            for (int r6 = 0; r6 < ds6.Tables[0].Rows.Count; r6++)
                            {
                                iResLineId = Convert.ToInt32(ds6.Tables[0].Rows[r6][0]);
                                cNeedSigned = Convert.ToDecimal(ds6.Tables[0].Rows[r6][1]);
                                bFoundRow = false;
                                iResLineIndex = 0;
                                while (!bFoundRow && iResLineIndex < ds1.Tables[0].Rows.Count)
                                {
                                    bFoundRow = Convert.ToInt32(ds1.Tables[0].Rows[iResLineIndex]["iResLineId"]) == iResLineId;
                                    iResLineIndex = iResLineIndex + 1;
                                }
                                if (bFoundRow)
                                {
                                    iResLineIndex -= 1;
                                    ds1.Tables[0].Rows[iResLineIndex]["cNeed"] = cNeedSigned + Convert.ToDecimal(ds1.Tables[0].Rows[iResLineIndex]["cNeed"]);
                                }
                            }

                            // When both exist, the row with iResLineId 99 is folded into the row
                            // with iResLineId 0. Its cInv and cNeed are added there, its cInv is
                            // zeroed, and its cNeed is left as it is.
                            bool bFoundResLine = false;
                            bool bFoundResExtLine = false;
                            int iResLineIndex_Res = -1;//Res
                            int iResLineIndex_ResExt = -1;//ResExt
                            for (int r2 = 0; r2 < ds1.Tables[0].Rows.Count; r2++)
                            {
                                if (Convert.ToInt32(ds1.Tables[0].Rows[r2]["iResLineId"]) == 0)
                                {
                                    bFoundResLine = true;
                                    iResLineIndex_Res = r2;
                                }
                                if (Convert.ToInt32(ds1.Tables[0].Rows[r2]["iResLineId"]) == 99)
                                {
                                    bFoundResExtLine = true;
                                    iResLineIndex_ResExt = r2;
                                }
                            }
                            if (bFoundResLine && bFoundResExtLine)
                            {
                                ds1.Tables[0].Rows[iResLineIndex_Res]["cInv"] = Convert.ToDecimal(ds1.Tables[0].Rows[iResLineIndex_Res]["cInv"]) + Convert.ToDecimal(ds1.Tables[0].Rows[iResLineIndex_ResExt]["cInv"]);
                                ds1.Tables[0].Rows[iResLineIndex_Res]["cNeed"] = Convert.ToDecimal(ds1.Tables[0].Rows[iResLineIndex_Res]["cNeed"]) + Convert.ToDecimal(ds1.Tables[0].Rows[iResLineIndex_ResExt]["cNeed"]);
                                ds1.Tables[0].Rows[iResLineIndex_ResExt]["cInv"] = 0;
                            }
                            //marking invoices by matching cInv and cNeed

                            for (int DS_IndexOfResLines_ = 0; DS_IndexOfResLines_ < ds1.Tables[0].Rows.Count; DS_IndexOfResLines_++)
                            {
                                cInv = Convert.ToDecimal(ds1.Tables[0].Rows[DS_IndexOfResLines_]["cInv"]);
                                cNeedSigned = Convert.ToDecimal(ds1.Tables[0].Rows[DS_IndexOfResLines_]["cNeed"]);
                                
                                // Strict per-line test with no floor of 2: cInv 500 in one
                                // currency allows a gap under 0.005. A line with cInv 0 or less is
                                // never marked, since the bound is then not positive.
                                if (Math.Abs(cNeedSigned - cInv) < cInv * cTolerance)
                                {
                                    ds1.Tables[0].Rows[DS_IndexOfResLines_]["bPaid"] = 1;
                                    // One matching line is enough to take the BY_ARRAY path below
                                    // instead of clearing all rooms.
                                    bMakeAsPaidNotByRoom = true;
                                }
                            }
                        }

                        #endregion

                        // Three outcomes: the whole order matched; nothing matched, so all room
                        // marks are cleared; or some lines matched and only those are set.
                        if (bIsMatchingAmountsExactly)
                            bResult = _DBInterface.Res_Mark_Paid(iItemId, "SET_PAID_RES", iOrderId, iReservationsLineId, liLineIdResetSelect.ToArray());
                        else if (!bIsMatchingAmountsExactly && !bMakeAsPaidNotByRoom)
                            bResult = _DBInterface.Res_Mark_Paid(iItemId, "Zero_ALL_ROOMS", iOrderId, iReservationsLineId, liLineIdResetSelect.ToArray());

                        if (!bIsMatchingAmountsExactly && bMakeAsPaidNotByRoom)
                        {
                            for (int DS_IndexOfResLines_ = 0; DS_IndexOfResLines_ < ds1.Tables[0].Rows.Count; DS_IndexOfResLines_++) 
							{
                                int iLineId = System.Convert.ToInt32(ds1.Tables[0].Rows[DS_IndexOfResLines_]["iLineId"]);
                                int iResLineId__ = System.Convert.ToInt32(ds1.Tables[0].Rows[DS_IndexOfResLines_]["iResLineId"]);

                                // Only lines flagged by the per-line test add their iLineId to the
                                // list sent with BY_ARRAY.
                                if (System.Convert.ToInt32(ds1.Tables[0].Rows[DS_IndexOfResLines_]["bPaid"]) == 1)
                                {
                                    liLineIdResetSelect.Add(iLineId);
                                }
							}
                            bResult = _DBInterface.Res_Mark_Paid(iItemId, "BY_ARRAY", iOrderId, iReservationsLineId, liLineIdResetSelect.ToArray());
                        }
                        break;
                }
            }//try
            catch (Exception)
            {
                // An exception from a query or from a Res_Mark_Paid call ends as false; calls
                // already made are not undone here.
                bResult = false;
            }
            return bResult;
        }

        public DataSet dsPaidPerOrderByLine(Int16 iInvoiceItemId, Int16 iItemId, Int32 iOrderId)
        {
            return _DBInterface.dsPaidPerOrderByLine(iInvoiceItemId, iItemId, iOrderId);
        }

        //----------------------

    }
}
