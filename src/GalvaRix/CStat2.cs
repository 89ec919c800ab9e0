/*
 * Builds per-entity summary tables for a statistics report from an already-filtered DataView of
 * source rows. Each builder groups rows by one key, such as order, a coupon/agent/other class,
 * paying client, company, or agent and advertiser. It adds the numeric columns of each source row
 * into one result row per key. The methods share one pattern: create a "DeptTable" with entity
 * columns, pass the DataSet through AddColumns_To_dsGroupBy to get the measure columns, then
 * accumulate, then drop rows whose main totals are zero. Display names are filled in last, either
 * from translated labels or from CClientLight lookups.
 */
using EZCommon;
using System;
using System.Collections.Generic;
using System.Data;

namespace GalvaRix
{
    public partial class CStat2
    {
        /// <summary>
        /// Sums the view's rows per order and branch item pair, returning one row per pair, or null
        /// if reading or summing fails.
        /// </summary>
        private DataSet dsRptByOrderId(CItem a_Item, bool bHeadOffice, short iItemId, DataView dv)
        {
            DataSet ds = new DataSet();
            DataRow dr, drV;
            // Holds each group key in the same order as the table rows, so a key's position in
            // this list is also its row index; this holds because rows are only appended during
            // the loop.
            List<long> currencies = new List<long>();
            DataTable dt = new DataTable("DeptTable");
            ds.Tables.Add(dt);
            // Only the entity columns are added here; iItemId, iQty, iQtyBeds and the money
            // columns written below are not, so the grouping call must supply them or the first
            // write throws and the outer catch returns null.
            ds.Tables[0].Columns.Add("iEntityType", typeof(Int16));
            ds.Tables[0].Columns.Add("iEntityId", typeof(Int32));
            ds.Tables[0].Columns.Add("sEntityName", typeof(string));
            try
            {
                // The call may replace the DataSet, so ds is reassigned; if it throws, the empty
                // three-column DataSet is kept.
                ds = AddColumns_To_dsGroupBy(a_Item.iItemId, ds, cStat2_EntityType_e.ByOrder);
            }
            catch { }

            int iOrderId = 0;
            long key;
            int iCurrencyRowIndex = -1;
            try
            {
                Int16 iCurrentItemId;

                foreach (DataRowView drv in dv)
                {
                    drV = drv.Row;
                    iOrderId = Convert.ToInt32(drV["iOrderId"]);
                    iCurrentItemId = Convert.ToInt16(drV["iItemId"]);
                    // Packs the item id into the high 32 bits and the order id into the low 32
                    // bits, so the same order number under two items gives two groups. For
                    // example, item 3 and order 17 give 3 × 4294967296 + 17 = 12884901905. The
                    // uint cast keeps a negative order id from sign-extending over the item bits.
                    key = ((long)iCurrentItemId << 32) | (uint)iOrderId;
                    // Linear search over all keys seen so far, so the cost grows with the number
                    // of groups times the number of source rows.
                    iCurrencyRowIndex = currencies.IndexOf(key);
                    if (iCurrencyRowIndex < 0)
                    {
                        dr = ds.Tables[0].NewRow();
                        dr["iEntityId"] = iOrderId;
                        // With bHeadOffice the branch item id is appended, so order 17 of item 3
                        // reads "17 - 3"; otherwise just "17". This is the final name, as this
                        // method does no client lookup.
                        dr["sEntityName"] = iOrderId.ToString() + (bHeadOffice ? " - " + iCurrentItemId.ToString() : "");
                        // Measures start at zero so the unconditional additions below can read
                        // them; a DBNull would make Convert throw.
                        dr["iQty"] = dr["iQtyBeds"] = 0;
                        dr["cLina_NoCoupons"] = dr["cLina_CouponsOnly"] = 0;
                        dr["cExtras_NoCoupons"] = 0;
                        dr["cExtras_CouponsOnly"] = 0;
                        dr["cAgent"] = 0;
                        dr["cDiscount"] = 0;
                        dr["cLina_Turists"] = dr["cExtras_Turists"] = 0;
                        ds.Tables[0].Rows.Add(dr);
                        currencies.Add(key);
                        // Re-reads the index of the key just appended, which is the last position
                        // and matches the new row's index.
                        iCurrencyRowIndex = currencies.IndexOf(key);
                    }

                    dr = ds.Tables[0].Rows[iCurrencyRowIndex];
                    // Overwrites iItemId on every pass with the current row's item; because the
                    // key includes the item, it is the same for all rows of a group.
                    dr["iItemId"] = Convert.ToInt16(drV["iItemId"]);
                    // Quantities are added as double and money columns as decimal; a DBNull in any
                    // source column throws and makes the whole method return null.
                    dr["iQty"] = Convert.ToDouble(dr["iQty"]) + Convert.ToDouble(drV["iQty"]);
                    dr["iQtyBeds"] = Convert.ToDouble(dr["iQtyBeds"]) + Convert.ToDouble(drV["iQtyBeds"]);
                    dr["cLina_NoCoupons"] = Convert.ToDecimal(dr["cLina_NoCoupons"]) + Convert.ToDecimal(drV["cLina_NoCoupons"]);
                    dr["cLina_CouponsOnly"] = Convert.ToDecimal(dr["cLina_CouponsOnly"]) + Convert.ToDecimal(drV["cLina_CouponsOnly"]);
                    dr["cExtras_NoCoupons"] = Convert.ToDecimal(dr["cExtras_NoCoupons"]) + Convert.ToDecimal(drV["cExtras_NoCoupons"]);
                    dr["cExtras_CouponsOnly"] = Convert.ToDecimal(dr["cExtras_CouponsOnly"]) + Convert.ToDecimal(drV["cExtras_CouponsOnly"]);
                    dr["cAgent"] = Convert.ToDecimal(dr["cAgent"]) + Convert.ToDecimal(drV["cAgent"]);
                    dr["cLina_Turists"] = Convert.ToDecimal(dr["cLina_Turists"]) + Convert.ToDecimal(drV["cLina_Turists"]);
                    dr["cExtras_Turists"] = Convert.ToDecimal(dr["cExtras_Turists"]) + Convert.ToDecimal(drV["cExtras_Turists"]);
                    dr["cDiscount"] = Convert.ToDecimal(dr["cDiscount"]) + Convert.ToDecimal(drV["cDiscount"]);
                }
                int iRow = 0;
                // Walks from the last row to the first so that removing a row does not shift rows
                // still to be visited.
                for (int i = ds.Tables[0].Rows.Count; i > 0; i--)
                {
                    iRow = i - 1;
                    dr = ds.Tables[0].Rows[iRow];
                    // A group is dropped when quantity plus the two line and four extras/tourist
                    // amounts sum to zero. iQtyBeds, cAgent and cDiscount are not part of the
                    // test, so a group with only those non-zero is removed.
                    if (Convert.ToDecimal(dr["iQty"]) + Convert.ToDecimal(dr["cLina_NoCoupons"]) + Convert.ToDecimal(dr["cLina_CouponsOnly"]) + Convert.ToDecimal(dr["cExtras_CouponsOnly"]) +
                        Convert.ToDecimal(dr["cExtras_NoCoupons"]) + Convert.ToDecimal(dr["cExtras_Turists"]) + Convert.ToDecimal(dr["cLina_Turists"]) == decimal.Zero)
                    {
                        ds.Tables[0].Rows.Remove(dr);
                    }
                }
            }
            catch (Exception) { ds = null; }
            // Returns the filled DataSet, or null when the accumulation or pruning block threw.
            return ds;
        }

        /// <summary>
        /// Splits the view's rows into at most three fixed groups: coupon rows (id 0), non-coupon
        /// rows with an agent (id 1) and all others (id 2). Coupon takes priority, so a coupon row
        /// with an agent counts as a coupon. Each group gets a translated label, and no zero-total
        /// rows are removed.
        /// </summary>
        private DataSet dsRptByCustom1(CItem a_Item, bool bHeadOffice, short iItemId, DataView dv)
        {
            DataSet ds = new DataSet();
            DataRow dr, drV;
            // Parallel to the table rows, as in the other builders; here it can hold at most the
            // three class ids.
            List<int> currencies = new List<int>();
            DataTable dt = new DataTable("DeptTable");
            ds.Tables.Add(dt);
            ds.Tables[0].Columns.Add("iEntityType", typeof(Int16));
            // iEntityId is Int16 here, unlike the Int32 used by the other builders; the class ids
            // 0 to 2 fit either way.
            ds.Tables[0].Columns.Add("iEntityId", typeof(Int16));
            ds.Tables[0].Columns.Add("sEntityName", typeof(string));
            try
            {
                ds = AddColumns_To_dsGroupBy(a_Item.iItemId, ds, cStat2_EntityType_e.ByCustom1);
            }
            catch { }

            int iCustom1, key;
            int iCurrencyRowIndex = -1;
            try
            {
                bool bCoupon;
                Int16 iAgentId;
                foreach (DataRowView drv in dv)
                {
                    drV = drv.Row;
                    bCoupon = Convert.ToBoolean(drV["bCoupon"]);
                    iAgentId = Convert.ToInt16(drV["iAgentId"]);
                    // Ids are assigned in order of first appearance, so row order follows the
                    // view, not the id; the first row may be the "Other" group.
                    if (bCoupon) iCustom1 = 0;
                    else if (iAgentId > 0) iCustom1 = 1;
                    else iCustom1 = 2;
                    key = iCustom1;
                    iCurrencyRowIndex = currencies.IndexOf(key);
                    if (iCurrencyRowIndex < 0)
                    {
                        dr = ds.Tables[0].NewRow();
                        dr["iEntityId"] = iCustom1;
                        // The label is chosen by the same conditions as iCustom1, so each id
                        // always gets the same label.
                        if (bCoupon) dr["sEntityName"] = _DBInterface.Translate("Coupons", _eLang);
                        else if (iAgentId > 0) dr["sEntityName"] = _DBInterface.Translate("Agents", _eLang);
                        else dr["sEntityName"] = _DBInterface.Translate("Other", _eLang);
                        dr["iQty"] = dr["iQtyBeds"] = 0;
                        dr["cLina_NoCoupons"] = dr["cLina_CouponsOnly"] = 0;
                        dr["cExtras_NoCoupons"] = 0;
                        dr["cExtras_CouponsOnly"] = 0;
                        dr["cAgent"] = 0;
                        dr["cDiscount"] = 0;
                        dr["cLina_Turists"] = dr["cExtras_Turists"] = 0;
                        ds.Tables[0].Rows.Add(dr);
                        currencies.Add(key);
                        iCurrencyRowIndex = currencies.IndexOf(key);
                    }

                    dr = ds.Tables[0].Rows[iCurrencyRowIndex];
                    // Groups are not split by item, so iItemId ends up holding the item of the
                    // last source row seen in each group.
                    dr["iItemId"] = Convert.ToInt16(drV["iItemId"]);
                    dr["iQty"] = Convert.ToDouble(dr["iQty"]) + Convert.ToDouble(drV["iQty"]);
                    dr["iQtyBeds"] = Convert.ToDouble(dr["iQtyBeds"]) + Convert.ToDouble(drV["iQtyBeds"]);
                    dr["cLina_NoCoupons"] = Convert.ToDecimal(dr["cLina_NoCoupons"]) + Convert.ToDecimal(drV["cLina_NoCoupons"]);
                    dr["cLina_CouponsOnly"] = Convert.ToDecimal(dr["cLina_CouponsOnly"]) + Convert.ToDecimal(drV["cLina_CouponsOnly"]);
                    dr["cExtras_NoCoupons"] = Convert.ToDecimal(dr["cExtras_NoCoupons"]) + Convert.ToDecimal(drV["cExtras_NoCoupons"]);
                    dr["cExtras_CouponsOnly"] = Convert.ToDecimal(dr["cExtras_CouponsOnly"]) + Convert.ToDecimal(drV["cExtras_CouponsOnly"]);
                    dr["cAgent"] = Convert.ToDecimal(dr["cAgent"]) + Convert.ToDecimal(drV["cAgent"]);
                    dr["cLina_Turists"] = Convert.ToDecimal(dr["cLina_Turists"]) + Convert.ToDecimal(drV["cLina_Turists"]);
                    dr["cExtras_Turists"] = Convert.ToDecimal(dr["cExtras_Turists"]) + Convert.ToDecimal(drV["cExtras_Turists"]);
                    dr["cDiscount"] = Convert.ToDecimal(dr["cDiscount"]) + Convert.ToDecimal(drV["cDiscount"]);
                }
            }
            catch (Exception) { ds = null; }
            // Returns null when reading or summing a source row failed; zero-total groups are
            // kept.
            return ds;
        }

        /// <summary>
        /// Sums the view's rows per paying client and item pair. When bAllClients is false, it
        /// folds small clients into one walk-in row and prunes zero rows. It then replaces numeric
        /// names with client full names and returns null if summing fails.
        /// </summary>
        private DataSet dsRptByPayClient(CItem a_Item, bool bHeadOffice, short iItemId, DataView dv, bool bAllClients)
        {
            DataRow dr, drV;
            List<long> currencies = new List<long>();
            DataSet ds = new DataSet();
            DataTable dt = new DataTable("DeptTable");
            ds.Tables.Add(dt);
            dt.Columns.Add("iEntityType", typeof(Int16));
            dt.Columns.Add("iEntityId", typeof(Int32));
            dt.Columns.Add("sEntityName", typeof(string));
            // clTotalLine is filled only on the small-client path, where it drives the 2%
            // threshold; otherwise it stays empty.
            dt.Columns.Add("clTotalLine", typeof(decimal)); 
            try
            {
                ds = AddColumns_To_dsGroupBy(a_Item.iItemId, ds, cStat2_EntityType_e.ByPayClientId);
            }
            catch { }

            int iPayClientId;
            long key;
            int iCurrencyRowIndex = -1;
            try
            {
                Int16 iCurrentItemId;
                foreach (DataRowView drv in dv)
                {
                    drV = drv.Row;
                    iPayClientId = Convert.ToInt32(drV["iPayClientId"]);
                    iCurrentItemId = Convert.ToInt16(drV["iItemId"]);
                    // Same 32-bit packing as for orders: item 2 and client 500 give 2 × 4294967296
                    // + 500 = 8589935092.
                    key = ((long)iCurrentItemId << 32) | (uint)iPayClientId;
                    iCurrencyRowIndex = currencies.IndexOf(key);
                    if (iCurrencyRowIndex < 0)
                    {
                        dr = ds.Tables[0].NewRow();
                        dr["iEntityId"] = iPayClientId;
                        // This numeric name is temporary for ids above zero, as the naming loop
                        // below overwrites it.
                        dr["sEntityName"] = iPayClientId.ToString() + (bHeadOffice ? " - " + iCurrentItemId.ToString() : "");
                        dr["iQty"] = dr["iQtyBeds"] = 0;
                        dr["cLina_NoCoupons"] = dr["cLina_CouponsOnly"] = 0;
                        dr["cExtras_NoCoupons"] = 0;
                        dr["cExtras_CouponsOnly"] = 0;
                        dr["cAgent"] = 0;
                        dr["cDiscount"] = 0;
                        dr["cLina_Turists"] = dr["cExtras_Turists"] = 0;
                        ds.Tables[0].Rows.Add(dr);
                        currencies.Add(key);
                        iCurrencyRowIndex = currencies.IndexOf(key);
                    }

                    dr = ds.Tables[0].Rows[iCurrencyRowIndex];
                    dr["iItemId"] = Convert.ToInt16(drV["iItemId"]);
                    dr["iQty"] = Convert.ToDouble(dr["iQty"]) + Convert.ToDouble(drV["iQty"]);
                    dr["iQtyBeds"] = Convert.ToDouble(dr["iQtyBeds"]) + Convert.ToDouble(drV["iQtyBeds"]);
                    dr["cLina_NoCoupons"] = Convert.ToDecimal(dr["cLina_NoCoupons"]) + Convert.ToDecimal(drV["cLina_NoCoupons"]);
                    dr["cLina_CouponsOnly"] = Convert.ToDecimal(dr["cLina_CouponsOnly"]) + Convert.ToDecimal(drV["cLina_CouponsOnly"]);
                    dr["cExtras_NoCoupons"] = Convert.ToDecimal(dr["cExtras_NoCoupons"]) + Convert.ToDecimal(drV["cExtras_NoCoupons"]);
                    dr["cExtras_CouponsOnly"] = Convert.ToDecimal(dr["cExtras_CouponsOnly"]) + Convert.ToDecimal(drV["cExtras_CouponsOnly"]);
                    dr["cAgent"] = Convert.ToDecimal(dr["cAgent"]) + Convert.ToDecimal(drV["cAgent"]);
                    dr["cLina_Turists"] = Convert.ToDecimal(dr["cLina_Turists"]) + Convert.ToDecimal(drV["cLina_Turists"]);
                    dr["cExtras_Turists"] = Convert.ToDecimal(dr["cExtras_Turists"]) + Convert.ToDecimal(drV["cExtras_Turists"]);
                    dr["cDiscount"] = Convert.ToDecimal(dr["cDiscount"]) + Convert.ToDecimal(drV["cDiscount"]);
                }
                // Folding runs only when a full client list is not requested; with bAllClients,
                // each client keeps its own row and zero rows are kept.
                if (!bAllClients)
                {
                    decimal total=decimal.Zero;                    
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        dr = ds.Tables[0].Rows[i];
                        // The per-row total counts only the two line and two extras amounts;
                        // quantity, tourist, agent and discount columns are not included.
                        dr["clTotalLine"] = Convert.ToDecimal(dr["cLina_NoCoupons"]) + Convert.ToDecimal(dr["cLina_CouponsOnly"]) + Convert.ToDecimal(dr["cExtras_NoCoupons"]) + Convert.ToDecimal(dr["cExtras_CouponsOnly"]);
                        total += Convert.ToDecimal(dr["clTotalLine"]);
                    }
                    // Threshold is 2% of the grand total; with a total of 5000, clients whose
                    // clTotalLine is below 100 are folded. With a total of zero or less, no row is
                    // strictly below it unless negative.
                    decimal iTotalToCheck = total * 2 / 100;

                    DataView dv1 = ds.Tables[0].DefaultView;
                    DataRow dr1Client=null;
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        dr = ds.Tables[0].Rows[i];
                        // The first row found under the threshold becomes the walk-in row. It
                        // keeps its own amounts, and the rows after it that are also below the
                        // threshold are added into it.
                        if (Convert.ToDecimal(dr["clTotalLine"]) < iTotalToCheck)
                        {
                            if (dr1Client == null)
                            {
                                // Id 0 keeps the naming loop below from replacing the translated
                                // walk-in label with a client name.
                                dr["iEntityId"] = 0;
                                dr["sEntityName"] = _DBInterface.Translate("WalkInCustomer", _eLang);
                                dr1Client = dr;
                            }
                            else
                            {
                                // The target's clTotalLine is not updated here, so after folding
                                // it still shows only the first small client's total.
                                dr1Client["iQty"] = Convert.ToInt32(dr1Client["iQty"]) + Convert.ToInt32(dr["iQty"]);
                                dr1Client["iQtyBeds"] = Convert.ToInt32(dr1Client["iQtyBeds"]) + Convert.ToInt32(dr["iQtyBeds"]);
                                dr1Client["cLina_NoCoupons"] = Convert.ToDecimal(dr1Client["cLina_NoCoupons"]) + Convert.ToDecimal(dr["cLina_NoCoupons"]);
                                dr1Client["cLina_CouponsOnly"] = Convert.ToDecimal(dr1Client["cLina_CouponsOnly"]) + Convert.ToDecimal(dr["cLina_CouponsOnly"]);
                                dr1Client["cExtras_NoCoupons"] = Convert.ToDecimal(dr1Client["cExtras_NoCoupons"]) + Convert.ToDecimal(dr["cExtras_NoCoupons"]);
                                dr1Client["cExtras_CouponsOnly"] = Convert.ToDecimal(dr1Client["cExtras_CouponsOnly"]) + Convert.ToDecimal(dr["cExtras_CouponsOnly"]);
                                dr1Client["cAgent"] = Convert.ToDecimal(dr1Client["cAgent"]) + Convert.ToDecimal(dr["cAgent"]);
                                dr1Client["cLina_Turists"] = Convert.ToDecimal(dr1Client["cLina_Turists"]) + Convert.ToDecimal(dr["cLina_Turists"]);
                                dr1Client["cExtras_Turists"] = Convert.ToDecimal(dr1Client["cExtras_Turists"]) + Convert.ToDecimal(dr["cExtras_Turists"]);
                                dr1Client["cDiscount"] = Convert.ToDecimal(dr1Client["cDiscount"]) + Convert.ToDecimal(dr["cDiscount"]);
                                // Zeroing the folded row lets the reverse pruning loop remove it.
                                // cDiscount is not reset, but the prune test ignores it, so the
                                // row is still removed.
                                dr["cLina_NoCoupons"] = dr["cLina_CouponsOnly"] = dr["cExtras_NoCoupons"] = dr["cExtras_CouponsOnly"] = dr["cAgent"] = dr["cLina_Turists"] = dr["cExtras_Turists"] = 0;
                                dr["iQty"] = dr["iQtyBeds"] = 0;
                            }
                        }
                    }
                    int iRow = 0;
                    // Reverse order so removals do not skip rows; this removes the folded rows and
                    // any client whose tested amounts were already zero.
                    for (int i = ds.Tables[0].Rows.Count; i > 0; i--)
                    {
                        iRow = i - 1;
                        dr = ds.Tables[0].Rows[iRow];
                        if (Convert.ToDecimal(dr["iQty"]) + Convert.ToDecimal(dr["cLina_NoCoupons"]) + Convert.ToDecimal(dr["cLina_CouponsOnly"]) + Convert.ToDecimal(dr["cExtras_CouponsOnly"]) + Convert.ToDecimal(dr["cExtras_NoCoupons"]) + Convert.ToDecimal(dr["cExtras_Turists"]) + Convert.ToDecimal(dr["cLina_Turists"]) == decimal.Zero)
                        {
                            ds.Tables[0].Rows.Remove(dr);
                        }
                    }
                }
                // Lookup failures are swallowed here, so one failing client stops the naming of
                // later rows but the DataSet is still returned.
                try
                {
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        dr = ds.Tables[0].Rows[i];
                        // Rows with id 0 or below keep their current name: the walk-in label, or
                        // the numeric id when nothing was folded.
                        if (Convert.ToInt32(dr["iEntityId"]) > 0)
                        {
                            // The client is read in the context of that row's own item, which
                            // matters for head-office reports that mix items.
                            CClientLight oItem = new CClientLight(Convert.ToInt16(dr["iItemId"]), _DBInterface);
                            oItem.iClientId = Convert.ToInt32(dr["iEntityId"]);
                            dr["sEntityName"] = oItem.sFullName;
                        }
                    }
                }
                catch { }
            }
            catch (Exception) { ds = null; }
            // Returns null only when the outer accumulation or folding block threw.
            return ds;
        }

        /// <summary>
        /// Sums the view's rows per company and item pair, prunes zero rows, then names each row by
        /// the company's client record, or with a translated "Without Company" label when the id is
        /// 0 or below.
        /// </summary>
        private DataSet dsRptByCompany(CItem a_Item, bool bHeadOffice, short iItemId, DataView dv)
        {
            DataRow dr, drV;
            List<long> currencies = new List<long>();
            DataSet ds = new DataSet();
            DataTable dt = new DataTable("DeptTable");
            ds.Tables.Add(dt);
            dt.Columns.Add("iEntityType", typeof(Int16));
            dt.Columns.Add("iEntityId", typeof(Int32));
            dt.Columns.Add("sEntityName", typeof(string));
            // clTotalLine is declared but never filled by this method.
            dt.Columns.Add("clTotalLine", typeof(decimal)); 
            try
            {
                ds = AddColumns_To_dsGroupBy(a_Item.iItemId, ds, cStat2_EntityType_e.ByCompany);
            }
            catch { }

            int iCompanyId;
            long key;
            int iCurrencyRowIndex = -1;
            try
            {
                Int16 iCurrentItemId;
                foreach (DataRowView drv in dv)
                {
                    drV = drv.Row;
                    iCompanyId = Convert.ToInt32(drV["iCompanyId"]);
                    iCurrentItemId = Convert.ToInt16(drV["iItemId"]);
                    // Same packing as the other builders: company id in the low 32 bits, item id
                    // in the high 32 bits.
                    key = ((long)iCurrentItemId << 32) | (uint)iCompanyId;
                    iCurrencyRowIndex = currencies.IndexOf(key);
                    if (iCurrencyRowIndex < 0)
                    {
                        dr = ds.Tables[0].NewRow();
                        dr["iEntityId"] = iCompanyId;
                        dr["sEntityName"] = iCompanyId.ToString() + (bHeadOffice ? " - " + iCurrentItemId.ToString() : "");
                        dr["iQty"] = dr["iQtyBeds"] = 0;
                        dr["cLina_NoCoupons"] = dr["cLina_CouponsOnly"] = 0;
                        dr["cExtras_NoCoupons"] = 0;
                        dr["cExtras_CouponsOnly"] = 0;
                        dr["cAgent"] = 0;
                        dr["cLina_Turists"] = dr["cExtras_Turists"] = 0;
                        dr["cDiscount"] = 0;
                        ds.Tables[0].Rows.Add(dr);
                        currencies.Add(key);
                        iCurrencyRowIndex = currencies.IndexOf(key);
                    }

                    dr = ds.Tables[0].Rows[iCurrencyRowIndex];
                    dr["iItemId"] = Convert.ToInt16(drV["iItemId"]);
                    dr["iQty"] = Convert.ToDouble(dr["iQty"]) + Convert.ToDouble(drV["iQty"]);
                    dr["iQtyBeds"] = Convert.ToDouble(dr["iQtyBeds"]) + Convert.ToDouble(drV["iQtyBeds"]);
                    dr["cLina_NoCoupons"] = Convert.ToDecimal(dr["cLina_NoCoupons"]) + Convert.ToDecimal(drV["cLina_NoCoupons"]);
                    dr["cLina_CouponsOnly"] = Convert.ToDecimal(dr["cLina_CouponsOnly"]) + Convert.ToDecimal(drV["cLina_CouponsOnly"]);
                    dr["cExtras_NoCoupons"] = Convert.ToDecimal(dr["cExtras_NoCoupons"]) + Convert.ToDecimal(drV["cExtras_NoCoupons"]);
                    dr["cExtras_CouponsOnly"] = Convert.ToDecimal(dr["cExtras_CouponsOnly"]) + Convert.ToDecimal(drV["cExtras_CouponsOnly"]);
                    dr["cAgent"] = Convert.ToDecimal(dr["cAgent"]) + Convert.ToDecimal(drV["cAgent"]);
                    dr["cLina_Turists"] = Convert.ToDecimal(dr["cLina_Turists"]) + Convert.ToDecimal(drV["cLina_Turists"]);
                    dr["cExtras_Turists"] = Convert.ToDecimal(dr["cExtras_Turists"]) + Convert.ToDecimal(drV["cExtras_Turists"]);
                    dr["cDiscount"] = Convert.ToDecimal(dr["cDiscount"]) + Convert.ToDecimal(drV["cDiscount"]);
                }
                int iRow = 0;
                // Prunes before naming, so no lookups are made for rows that will be dropped;
                // removals run backwards to keep indexes valid.
                for (int i = ds.Tables[0].Rows.Count; i > 0; i--)
                {
                    iRow = i - 1;
                    dr = ds.Tables[0].Rows[iRow];
                    if (Convert.ToDecimal(dr["iQty"]) + Convert.ToDecimal(dr["cLina_NoCoupons"]) + Convert.ToDecimal(dr["cLina_CouponsOnly"]) + Convert.ToDecimal(dr["cExtras_CouponsOnly"]) + Convert.ToDecimal(dr["cExtras_NoCoupons"]) + Convert.ToDecimal(dr["cExtras_Turists"]) + Convert.ToDecimal(dr["cLina_Turists"]) == decimal.Zero)
                    {
                        ds.Tables[0].Rows.Remove(dr);
                    }
                }
                try
                {
                    int iId = 0;
                    // Built once before the loop and used for every row without a positive company
                    // id, including a company id of 0 for several items.
                    string sWithOutCompany = _DBInterface.Translate("Without", _eLang) + " " + _DBInterface.Translate("Company", _eLang);
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        dr = ds.Tables[0].Rows[i];
                        iId = Convert.ToInt32(dr["iEntityId"]);
                        if (iId > 0)
                        {
                            // Companies are looked up through CClientLight with the row's item,
                            // the same way clients are looked up in the pay-client report.
                            CClientLight oItem = new CClientLight(Convert.ToInt16(dr["iItemId"]), _DBInterface);
                            oItem.iClientId = iId;
                            dr["sEntityName"] = oItem.sFullName;
                        }
                        else
                            dr["sEntityName"] = sWithOutCompany;
                    }
                }
                catch { }

            }
            catch (Exception) { ds = null; }
            // Returns null when accumulation or pruning threw; a naming failure only stops the
            // renaming.
            return ds;
        }

        /// <summary>
        /// Builds one row per agent and one row per advertiser of the parent item, then adds each
        /// source row into its agent's row. Rows with agent id 0 go to their advertiser's row
        /// instead. Unlike the other builders, there is no outer catch, so a conversion failure
        /// reaches the caller instead of giving null.
        /// </summary>
        private DataSet dsRptByAgentOrAdvertiser(CItem a_Item, bool bHeadOffice, short iItemId, DataView dv)
        {
            DataSet ds = new DataSet();
            DataTable dt = new DataTable();
            CClientLight oClient = null;
            ds.Tables.Add(dt);
            dt.Columns.Add("iAgentId", typeof(Int32));
            dt.Columns.Add("iClientId", typeof(Int32));
            dt.Columns.Add("sEntityName", typeof(string));
            List<int> currencies = new List<int>();

            // Every agent of the parent item gets a row before any source data is read, so agents
            // with no sales appear until the final prune removes them.
            foreach (DataRow drAgent in _DBInterface.dsAgents(a_Item.iParentItemId).Tables[0].Rows)
            {
                DataRow drA = ds.Tables[0].NewRow();
                drA["iAgentId"] = drAgent["iAgentId"];
                drA["iClientId"] = drAgent["iClientId"];
                drA["sEntityName"] = "";
                ds.Tables[0].Rows.Add(drA);
            }
            try
            {
                // Replaces ds with the version holding the measure columns, which the summing loop
                // below reads and writes.
                ds = AddColumns_To_dsGroupBy(a_Item.iItemId, ds, cStat2_EntityType_e.ByAgentOrAdvertiser);
            }
            catch { }
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                // Records the agent id at each row position, so IndexOf on an agent id gives that
                // agent's row index; only agent rows are recorded, before advertiser rows are
                // appended.
                currencies.Add(Convert.ToInt32(ds.Tables[0].Rows[i]["iAgentId"]));
                if (Convert.ToInt32(ds.Tables[0].Rows[i]["iAgentId"]) > 0)
                {
                    try
                    {
                        // One CClientLight instance is created lazily and reused for all agents,
                        // with only its client id changed per row.
                        if (oClient == null)
                        {
                            oClient = new CClientLight(a_Item.iParentItemId, _DBInterface);
                        }
                        if (oClient.iItemId != a_Item.iParentItemId)
                        {
                            oClient.iItemId = a_Item.iParentItemId;
                        }
                        // A failed lookup leaves that agent's name empty and moves on to the next
                        // agent.
                        oClient.iClientId = Convert.ToInt32(ds.Tables[0].Rows[i]["iClientID"]);
                        ds.Tables[0].Rows[i]["sEntityName"] = oClient.sFullName;
                    }
                    catch { }
                }
            }

            DataSet dsA = new DataSet();
            dt = new DataTable();
            dsA.Tables.Add(dt);
            dt.Columns.Add("iAdvertiserId", typeof(Int32));
            dt.Columns.Add("iClientId", typeof(Int32));
            dt.Columns.Add("sEntityName", typeof(string));
            Dictionary<int, int> indexMap = new Dictionary<int, int>();

            // Advertiser rows take their name from sDesc and a client id of 0, so no client lookup
            // is made for them.
            foreach (DataRow drAdvertiser in _DBInterface.dsAdvertisers(a_Item.iParentItemId, 0).Tables[0].Rows)
            {
                DataRow drA = dsA.Tables[0].NewRow();
                drA["iAdvertiserId"] = drAdvertiser["iAdvertiserId"];
                drA["iClientId"] = 0;
                drA["sEntityName"] = drAdvertiser["sDesc"];
                dsA.Tables[0].Rows.Add(drA);
            }
            try
            {
                // Grouping columns are added to the advertiser table too, so its rows have the
                // same column layout as the agent table when copied below.
                dsA = AddColumns_To_dsGroupBy(a_Item.iItemId, dsA, cStat2_EntityType_e.ByAgentOrAdvertiser);
            }
            catch { }

            foreach (DataRow drRow in dsA.Tables[0].Rows)
            {
                try
                {
                    //לחשב את המקום ואז להוסיף
                    indexMap.Add(Convert.ToInt32(drRow["iAdvertiserId"]), ds.Tables[0].Rows.Count);
                    // ItemArray copies values by position, so the advertiser id lands in the
                    // iAgentId column of the combined table.
                    ds.Tables[0].Rows.Add(drRow.ItemArray);
                }
                catch { }
            }

            // Setting Sort on the passed view also changes its order for the caller after this
            // method returns.
            dv.Sort = "iAgentId ASC, iAdvertiserId ASC";
            int iAgentId = -1;
            int key = 0;
            DataRow dr, drV;
            foreach (DataRowView drvV in dv)
            {
                drV = drvV.Row;
                key = Convert.ToInt32(drV["iAgentId"]);
                // Agent ids not found among the agent rows fall back to row 0, so their amounts go
                // into the first agent's row.
                iAgentId = currencies.IndexOf(key);
                if (iAgentId < 0)
                {
                    iAgentId = 0;
                }
                // Agent id 0 marks an advertiser sale; if the advertiser id is missing from
                // indexMap, the index already chosen above is kept.
                if (key == 0)
                {
                    try
                    {
                        key = Convert.ToInt32(drV["iAdvertiserId"]);
                        iAgentId = indexMap[key];
                    }
                    catch { }
                }
                // Throws when the table has no rows, for example with no agents and no
                // advertisers, and the exception leaves the method.
                dr = ds.Tables[0].Rows[iAgentId];
                dr["iQty"] = Convert.ToDouble(dr["iQty"]) + Convert.ToDouble(drV["iQty"]);
                dr["iQtyBeds"] = Convert.ToDouble(dr["iQtyBeds"]) + Convert.ToDouble(drV["iQtyBeds"]);
                dr["cLina_NoCoupons"] = Convert.ToDecimal(dr["cLina_NoCoupons"]) + Convert.ToDecimal(drV["cLina_NoCoupons"]);
                dr["cLina_CouponsOnly"] = Convert.ToDecimal(dr["cLina_CouponsOnly"]) + Convert.ToDecimal(drV["cLina_CouponsOnly"]);
                dr["cExtras_NoCoupons"] = Convert.ToDecimal(dr["cExtras_NoCoupons"]) + Convert.ToDecimal(drV["cExtras_NoCoupons"]);
                dr["cExtras_CouponsOnly"] = Convert.ToDecimal(dr["cExtras_CouponsOnly"]) + Convert.ToDecimal(drV["cExtras_CouponsOnly"]);
                dr["cAgent"] = Convert.ToDecimal(dr["cAgent"]) + Convert.ToDecimal(drV["cAgent"]);
                dr["cLina_Turists"] = Convert.ToDecimal(dr["cLina_Turists"]) + Convert.ToDecimal(drV["cLina_Turists"]);
                dr["cExtras_Turists"] = Convert.ToDecimal(dr["cExtras_Turists"]) + Convert.ToDecimal(drV["cExtras_Turists"]);
                dr["cDiscount"] = Convert.ToDecimal(dr["cDiscount"]) + Convert.ToDecimal(drV["cDiscount"]);
            }
            int iRow = 0;
            // Backwards prune, so agents and advertisers with zero tested totals are dropped
            // without shifting rows still to be checked.
            for (int i = ds.Tables[0].Rows.Count; i > 0; i--)
            {
                iRow = i - 1;
                dr = ds.Tables[0].Rows[iRow];
                if (Convert.ToDecimal(dr["iQty"]) + Convert.ToDecimal(dr["cLina_NoCoupons"]) + Convert.ToDecimal(dr["cLina_CouponsOnly"]) + Convert.ToDecimal(dr["cExtras_CouponsOnly"]) + Convert.ToDecimal(dr["cExtras_NoCoupons"]) + Convert.ToDecimal(dr["cExtras_Turists"]) + Convert.ToDecimal(dr["cLina_Turists"]) == decimal.Zero)
                {
                    ds.Tables[0].Rows.Remove(dr);
                }
            }

            // The result keeps its agent and advertiser column names instead of iEntityId, so its
            // shape differs from the other builders.
            return ds;
        }
    }
}
