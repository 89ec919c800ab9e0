/*
 * Post-processes export datasets in memory. FillUpPackageLines splits each line of a package extra
 * into one line per component, sharing the amounts out in proportion to each component's cAdds.
 * FillUp_DepositDetails fills each tender row with fields copied from its invoice tender line and
 * invoice header. Both change the passed DataSet in place and return false if an exception stops
 * them. Rows already changed before the exception stay changed, and rows queued for adding by
 * FillUpPackageLines are not added. The constructor creates both client dictionaries empty.
 */
using System;
using System.Collections.Generic;
using EZCommon;
using System.Data;

namespace GalvaRix.HashExport
{
    public class CHash_InMemory_MetaData
    {
        private Dictionary<String, String> _lstClient_FullName;

        private Dictionary<String, String> _lstClients_HashNo;
        private BCDBInterface _DBInterface;
        private CItem _InvoiceItem;
        private CItems _Items;

        public CHash_InMemory_MetaData(BCDBInterface a_DBInterface, CItem a_InvoiceItem, CItems a_Items)
        {
            _DBInterface = a_DBInterface;
            _InvoiceItem = a_InvoiceItem;
            _Items = a_Items;
            _lstClient_FullName = new Dictionary<string, string>();
            _lstClients_HashNo = new Dictionary<string, string>();
        }

        /// <summary>
        /// A row is split only if it meets three conditions: iRefType is 2, its extra is a package,
        /// and its iOrderId is nonzero. Its components come from dsAdds for that order, filtered to
        /// rows with iLineStatus 1 whose iPackageParentLineId equals the row's iRefId.
        /// </summary>
        public bool FillUpPackageLines(ref DataSet ds)
        {
            bool bRes = true;
            try
            {
                // New rows are collected here and appended after the loop, because adding to Rows
                // while it is enumerated with foreach would throw.
                List<DataRow> lstToAdd = new List<DataRow>();
                foreach (DataRow dsRow in ds.Tables[0].Rows)
                {
                    if (Convert.ToInt16(dsRow["iRefType"]) == 2)
                    {
                        short iExtraIdToCheck = Convert.ToInt16(dsRow["iItemInternalKey"]);
                        Convert.ToInt16(dsRow["iResItemId"]);
                        // _Items is indexed by the row's iResItemId; the extras list found there
                        // also supplies each component's description below.
                        CExtrasList Extras = _Items[Convert.ToInt16(dsRow["iResItemId"])].Extras;
                        CExtra exp = Extras.GetExtraBy_iExtraId(iExtraIdToCheck);
                        if (exp.bIsPackage && Convert.ToInt32(dsRow["iOrderId"]) != 0)
                        {
                            short iItemIdIn = Convert.ToInt16(dsRow["iResItemId"]);
                            int iOrderId = Convert.ToInt32(dsRow["iOrderId"]);
                            short iBillToAccountId = 0;
                            DataSet adds = _DBInterface.dsAdds(iItemIdIn, iOrderId, iBillToAccountId);
                            DataView dvPackageSons = adds.Tables[0].DefaultView;
                            dvPackageSons.RowFilter = String.Format("iLineStatus = 1 and iPackageParentLineId = {0}", Convert.ToInt32(dsRow["iRefId"]));
                            if (dvPackageSons.Count == 0) //package revenue
                                continue;
                            //normal package
                            decimal cTotalEssence /* סך מרכיבי חבילת התשומה */= 0;
                            bool bAddXExistsButItemTavlatMaamadEsko = false;
                            
                            // A component with cAdds 0 leaves the whole package line unsplit.
                            // Otherwise cTotalEssence, the sum of all cAdds, is the denominator
                            // for every share.
                            foreach (DataRowView drv in dvPackageSons)
                            {
                                if (bAddXExistsButItemTavlatMaamadEsko == false && Convert.ToDecimal(drv["cAdds"]) == 0)
                                    bAddXExistsButItemTavlatMaamadEsko = true;
                                cTotalEssence += Convert.ToDecimal(drv["cAdds"]);
                            }
                            if (!bAddXExistsButItemTavlatMaamadEsko)
                            {
                                // The totals are captured before the first component overwrites
                                // dsRow, so every share is computed from the original amounts.
                                decimal cLineAmount = Convert.ToDecimal(dsRow["cLineAmount"]);
                                decimal cLineAmount_NoVat = Convert.ToDecimal(dsRow["cLineAmount_NoVat"]), cAmount = Convert.ToDecimal(dsRow["IL_cAmount"]);
                                decimal cSumOfAllSplits = 0;

                                // The first component reuses the original row, and later
                                // components become copies of it. The last takes the remainder, so
                                // the cLineAmount values add up exactly. Example: cLineAmount 100
                                // with cAdds 1, 1, 1 gives 33.33, 33.33 and 34.34 minus 1, i.e.
                                // 33.34.
                                for (int i = 0; i < dvPackageSons.Count; i++)
                                {
                                    DataRowView drv = dvPackageSons[i];
                                    if (i == 0)
                                    {
                                        decimal PortionOfLine =  /* יחסי מתיקרת החבילה לכל מרכיביה*/ cLineAmount *
                                   (cTotalEssence == 0 ? 0 : Convert.ToDecimal(drv["cAdds"]) / cTotalEssence);
                                        PortionOfLine = Math.Round(PortionOfLine, 2);
                                        cSumOfAllSplits += PortionOfLine;

                                        SetPortion(dsRow, PortionOfLine, cLineAmount, cLineAmount_NoVat, cAmount);
                                        // The original row is repointed at the first component's
                                        // extra id, description and quantity.
                                        dsRow["iItemInternalKey"] = dvPackageSons[i]["iExtraId"];
                                        exp = Extras.GetExtraBy_iExtraId(Convert.ToInt16(dvPackageSons[i]["iExtraId"]));
                                        dsRow["sLineDesc"] = exp.sDesc;
                                        dsRow["iQty"] = dvPackageSons[i]["iQty"];
                                    }
                                    else if (i == dvPackageSons.Count - 1) //הרץ הראשון מעגל, האחרון מפסיד עודפים
                                    {
                                        decimal PortionOfLine = cLineAmount - cSumOfAllSplits;
                                        DataRow dr = ds.Tables[0].NewRow();
                                        // ItemArray copies every column of the already-edited
                                        // original row. The amounts and component fields are then
                                        // overwritten, so only the shared columns keep the copied
                                        // values.
                                        dr.ItemArray = dsRow.ItemArray;
                                        SetPortion(dr, PortionOfLine, cLineAmount, cLineAmount_NoVat, cAmount);
                                        dr["iItemInternalKey"] = dvPackageSons[i]["iExtraId"];
                                        exp = Extras.GetExtraBy_iExtraId(Convert.ToInt16(dvPackageSons[i]["iExtraId"]));
                                        dr["sLineDesc"] = exp.sDesc;
                                        dr["iQty"] = dvPackageSons[i]["iQty"];
                                        lstToAdd.Add(dr);
                                    }
                                    else
                                    {
                                        decimal PortionOfLine =  /* יחסי מתיקרת החבילה לכל מרכיביה*/ cLineAmount *
                                   (cTotalEssence == 0 ? 0 : Convert.ToDecimal(dvPackageSons[i]["cAdds"]) / cTotalEssence);
                                        PortionOfLine = Math.Round(PortionOfLine, 2);
                                        cSumOfAllSplits += PortionOfLine;

                                        DataRow dr = ds.Tables[0].NewRow();
                                        dr.ItemArray = dsRow.ItemArray;
                                        SetPortion(dr, PortionOfLine, cLineAmount, cLineAmount_NoVat, cAmount);
                                        dr["iItemInternalKey"] = dvPackageSons[i]["iExtraId"];
                                        exp = Extras.GetExtraBy_iExtraId(Convert.ToInt16(dvPackageSons[i]["iExtraId"]));
                                        dr["sLineDesc"] = exp.sDesc;
                                        dr["iQty"] = dvPackageSons[i]["iQty"];
                                        lstToAdd.Add(dr);
                                    }
                                }
                            }
                        }
                    }
                }
                foreach (DataRow dr in lstToAdd)
                {
                    ds.Tables[0].Rows.Add(dr);
                }
            }
            catch (Exception exp)
            {
                bRes = false;
            }
            return bRes;
        }

        /// <summary>
        /// The line amount becomes the portion itself. The no-VAT amount and IL_cAmount are scaled
        /// by the same share and rounded to 2 places. Example: portion 33.33 of 100 with no-VAT
        /// 85.47 gives share 0.3333 and 28.49. A zero line amount gives share 0 and zeroes both
        /// scaled amounts.
        /// </summary>
        private static void SetPortion(DataRow dr, decimal cPortion, decimal cLineAmount, decimal cLineAmount_NoVat, decimal cAmount)
        {
            decimal cShare = cLineAmount == 0 ? 0 : cPortion / cLineAmount;
            dr["cLineAmount"] = cPortion;
            dr["cLineAmount_NoVat"] = Math.Round(cLineAmount_NoVat * cShare, 2);
            dr["IL_cAmount"] = Math.Round(cAmount * cShare, 2);
        }

        /// <summary>
        /// For each row, this reads the invoice tender line by iItemId and iInvoiceTenderLineId. It
        /// then reads the invoice header by the internal key found there and writes the eleven
        /// gathered fields back into the row. The table must already have all those columns.
        /// </summary>
        public bool FillUp_DepositDetails(ref DataSet ds)
        {
            bool bRes = true;
            int i = 0;
            try
            {
                for (i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    DataRow dsRowTender = ds.Tables[0].Rows[i];
                    short iResItemId_Invoice = 0;
                    int iInvoiceInternalKey = 0;
                    short iInvoiceType = 0;
                    short iTenderId = 0;
                    short iCurrency = 0;
                    // These defaults are written when a lookup finds no row or a field fails to
                    // convert: exchange rate and amount 1, order date today, and zero or false for
                    // the rest.
                    decimal cExchangeRate = 1;
                    decimal cLineAmount = 1;
                    int orderId = 0;
                    DateTime dtOrderCreated = DateTime.Today;
                    int iClientId = 0;
                    bool bClientNoVat = false;

                    short iItemId = Convert.ToInt16(dsRowTender["iItemId"]);
                    int iInvoiceTenderLineId = Convert.ToInt32(dsRowTender["iInvoiceTenderLineId"]);
                    DataSet dsT = _DBInterface.dsInvoiceHeaderTender(iItemId,
                        iInvoiceTenderLineId);
                    if (dsT.Tables.Count > 0 && dsT.Tables[0].Rows.Count > 0)
                    {
                        DataRow drInvHeadTender = dsT.Tables[0].Rows[0];
                        // Each field is converted in its own try, so a DBNull or bad value keeps
                        // only that field's default.
                        try { iTenderId = Convert.ToInt16(drInvHeadTender["iTenderId"]); }
                        catch { }
                        try { iInvoiceInternalKey = Convert.ToInt32(drInvHeadTender["iInvoiceInternalKey"]); }
                        catch { }
                        try { iCurrency = Convert.ToInt16(drInvHeadTender["iCurrency"]); }
                        catch { }
                        try { cExchangeRate = Convert.ToDecimal(drInvHeadTender["cExchangeRate"]); }
                        catch { }
                        try { cLineAmount = Convert.ToDecimal(drInvHeadTender["cLineAmount"]); }
                        catch { }
                    }
                    // If no tender line was found, iInvoiceInternalKey is still 0, and the header
                    // is looked up with key 0 for both bounds.
                    dsT = _DBInterface.dsInvoiceHeader(iItemId, iInvoiceInternalKey, iInvoiceInternalKey, 0);
                    if (dsT.Tables.Count > 0 && dsT.Tables[0].Rows.Count > 0)
                    {
                        DataRow drInvHead = dsT.Tables[0].Rows[0];
                        try { iResItemId_Invoice = Convert.ToInt16(drInvHead["iResItemId"]); }
                        catch { }
                        try { iInvoiceType = Convert.ToInt16(drInvHead["iInvoiceType"]); }
                        catch { }
                        try { orderId = Convert.ToInt32(drInvHead["iOrderId"]); }
                        catch { }
                        try { dtOrderCreated = Convert.ToDateTime(drInvHead["dtCreated"]); }
                        catch { }
                        try { bClientNoVat = Convert.ToBoolean(drInvHead["bClientNoVat"]); }
                        catch { }
                        try { iClientId = Convert.ToInt32(drInvHead["iClientId"]); }
                        catch { }
                    }
                    // Values are written even when both lookups failed, so every row ends with
                    // either copied data or the defaults above.
                    dsRowTender["iInvoiceInternalKey"] = iInvoiceInternalKey;
                    dsRowTender["iTenderId"] = iTenderId;
                    dsRowTender["iCurrency"] = iCurrency;
                    dsRowTender["cExchangeRate"] = cExchangeRate;
                    dsRowTender["cLineAmount"] = cLineAmount;
                    dsRowTender["iResItemId"] = iResItemId_Invoice;
                    dsRowTender["iInvoiceType"] = iInvoiceType;
                    dsRowTender["iOrderId"] = orderId;
                    dsRowTender["dtOrderCreated"] = dtOrderCreated;
                    dsRowTender["bClientNoVat"] = bClientNoVat;
                    dsRowTender["iClientId"] = iClientId;
                }
            }
            catch (Exception exp)
            {
                bRes = false;
            }
            return bRes;
        }
    }
}
