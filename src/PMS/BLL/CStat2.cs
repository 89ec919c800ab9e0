/*
 * Turns the rows of a statistics DataView into one summary DataSet per grouping: by agent, sales
 * segment, price level, extra or sub item, advertiser, or department. Each builder lists the
 * candidate entities from _DBInterface and passes that table through AddColumns_To_dsGroupBy with
 * its grouping enum to get the value columns. It then maps each view row to an entity row and adds
 * that row's quantities and amounts into it. The agent, sales segment, price level, extra and
 * advertiser builders send unmatched rows to a fallback row and finally drop rows whose main
 * totals are zero. The department builder instead creates a row the first time each group appears,
 * and returns null if anything fails.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EZCommon;

namespace GalvaRix
{
    public partial class CStat2
    {

        #region dsRptByAgentId
        /// <summary>
        /// Groups by agent. It first makes one row per agent of the parent item, with a blank name.
        /// It then fills in names for positive agent ids and adds each view row into the row at
        /// that agent's list position. Finally it removes the rows that stay at zero. The
        /// bHeadOffice and iItemId arguments are not read; the parent item comes from a_Item.
        /// </summary>
        private DataSet dsRptByAgentId(CItem a_Item, bool bHeadOffice, short iItemId, DataView dv)
        {
            DataSet ds = new DataSet();
            DataTable dtAgents = new DataTable();
            CClientLight client = null;
            ds.Tables.Add(dtAgents);
            // Only the key and name columns are created here; the quantity and amount columns used
            // in the summing loop come from AddColumns_To_dsGroupBy.
            dtAgents.Columns.Add("iAgentId", typeof(int));
            dtAgents.Columns.Add("iClientId", typeof(int));
            dtAgents.Columns.Add("sEntityName", typeof(String));

            List<int> lstAgentIds = new List<int>();
            DataRow dr;
            int iIdx = -1;
            int iAgentId = 0;

            // Each agent gets a row with an empty sEntityName so that rows whose name lookup is
            // skipped or fails still show a string rather than DBNull.
            foreach (DataRow agentRow in _DBInterface.dsAgents(a_Item.iParentItemId).Tables[0].Rows)
            {
                DataRow row = ds.Tables[0].NewRow();
                row["iAgentId"] = agentRow["iAgentId"];
                row["iClientId"] = agentRow["iClientId"];
                row["sEntityName"] = "";
                ds.Tables[0].Rows.Add(row);
            }

            try
            {
                // Any exception here is swallowed and ds keeps the table built above. The summing
                // loop below still expects columns such as iQty and cAgent to exist.
                ds = AddColumns_To_dsGroupBy(a_Item.iItemId, ds, cStat2_EntityType_e.ByAgent);
            }
            catch
            {
            }

            /// take all the agent ids and put them in List<int> lstAgentIds
            /// 
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                // Every row's id is appended, including ids of zero or less, so position i in
                // lstAgentIds always matches row i in the table and IndexOf can stand in for a row
                // lookup.
                lstAgentIds.Add(Convert.ToInt32(ds.Tables[0].Rows[i]["iAgentId"]));
                // Names are looked up only for positive agent ids; the other rows keep the empty
                // name set when the rows were created.
                if (Convert.ToInt32(ds.Tables[0].Rows[i]["iAgentId"]) > 0)
                {
                    try
                    {
                        // One CClientLight is created on the first positive agent and reused for
                        // every later row. Only its item and client ids are changed before each
                        // name is read.
                        if (client == null)
                        {
                            client = new CClientLight(a_Item.iParentItemId, _DBInterface);
                        }
                        // The item id is reset only when it differs, so the client object always
                        // reads names under the parent item.
                        if (client.iItemId != a_Item.iParentItemId)
                        {
                            client.iItemId = a_Item.iParentItemId;
                        }
                        // Setting the client id and then reading sFullName yields the name for
                        // that row. Any exception in this block is ignored, and the row keeps an
                        // empty name.
                        client.iClientId = Convert.ToInt32(ds.Tables[0].Rows[i]["iClientID"]);
                        ds.Tables[0].Rows[i]["sEntityName"] = client.sFullName;
                    }
                    catch { }
                }
            }

            /// add view data
            /// 
            foreach (DataRowView rowView in dv)
            {
                DataRow row = rowView.Row;
                iAgentId = Convert.ToInt32(row["iAgentId"]);
                // IndexOf returns the first match. If an agent id appears twice in the table, only
                // its first row ever receives view data.
                iIdx = lstAgentIds.IndexOf(iAgentId);
                /// find the index of this agent in data table 
                /// i use the index so i can use and write to data table. 

                if (iIdx < 0)
                {
                    // A view row whose agent is not in the table is added into row 0. This
                    // requires the table to have at least one row; with none, Rows[0] throws.
                    iIdx = 0;
                }
                dr = ds.Tables[0].Rows[iIdx];

                /// sum the values
                /// 
                dr["iQty"] = Convert.ToDouble(dr["iQty"]) + Convert.ToDouble(row["iQty"]);
                // Quantities are summed as double and money columns as decimal. Both the table row
                // and the view row must hold numeric values, because Convert throws on DBNull. For
                // example, a table row with cAgent 100 and a view row with cAgent 25 leaves 125.
                dr["iQtyBeds"] = Convert.ToDouble(dr["iQtyBeds"]) + Convert.ToDouble(row["iQtyBeds"]);
                dr["cLina_NoCoupons"] = Convert.ToDecimal(dr["cLina_NoCoupons"]) + Convert.ToDecimal(row["cLina_NoCoupons"]);
                dr["cLina_CouponsOnly"] = Convert.ToDecimal(dr["cLina_CouponsOnly"]) + Convert.ToDecimal(row["cLina_CouponsOnly"]);
                dr["cExtras_NoCoupons"] = Convert.ToDecimal(dr["cExtras_NoCoupons"]) + Convert.ToDecimal(row["cExtras_NoCoupons"]);
                dr["cExtras_CouponsOnly"] = Convert.ToDecimal(dr["cExtras_CouponsOnly"]) + Convert.ToDecimal(row["cExtras_CouponsOnly"]);
                dr["cAgent"] = Convert.ToDecimal(dr["cAgent"]) + Convert.ToDecimal(row["cAgent"]);
                dr["cLina_Turists"] = Convert.ToDecimal(dr["cLina_Turists"]) + Convert.ToDecimal(row["cLina_Turists"]);
                dr["cExtras_Turists"] = Convert.ToDecimal(dr["cExtras_Turists"]) + Convert.ToDecimal(row["cExtras_Turists"]);
                dr["cDiscount"] = Convert.ToDecimal(dr["cDiscount"]) + Convert.ToDecimal(row["cDiscount"]);
            }

            iIdx = 0;
            // The loop walks from the last row down to the first, so removing row i shifts only
            // rows that have already been checked.
            for (int i = ds.Tables[0].Rows.Count; i > 0; i--)
            {
                iIdx = i - 1;
                dr = ds.Tables[0].Rows[iIdx];
                // The zero test sums iQty and the six lina and extras amounts; iQtyBeds, cAgent
                // and cDiscount are left out. For example, a row with iQty 0, all six amounts 0
                // and cDiscount 40 is still removed.
                if (Convert.ToDecimal(dr["iQty"]) + Convert.ToDecimal(dr["cLina_NoCoupons"]) + Convert.ToDecimal(dr["cLina_CouponsOnly"]) + Convert.ToDecimal(dr["cExtras_CouponsOnly"]) + Convert.ToDecimal(dr["cExtras_NoCoupons"]) + Convert.ToDecimal(dr["cExtras_Turists"]) + Convert.ToDecimal(dr["cLina_Turists"]) == 0)
                {
                    ds.Tables[0].Rows.Remove(dr);
                }
            }
            return ds;
        }
        #endregion dsRptByAgentId

        #region dsRptBySalesSegment
        /// <summary>
        /// Groups by sales segment, using the parent item's SalesSegment status list as the entity
        /// rows. It follows the same list-index, summing and zero-pruning steps as the agent
        /// grouping.
        /// </summary>
        private DataSet dsRptBySalesSegment(CItem a_Item, bool bHeadOffice, short iItemId, DataView dv)
        {
            DataSet ds = new DataSet();

            List<int> lstSalesSegment = new List<int>();
            // The DataSet from dstblStatus replaces the empty one created above, so its first
            // table is the one renamed, extended and summed.
            ds = _DBInterface.dstblStatus(a_Item.iParentItemId, "SalesSegment");
            // The columns are renamed so the key matches the view's iSalesSegment column and the
            // name appears under the shared sEntityName column.
            ds.Tables[0].Columns["iStatusId"].ColumnName = "iSalesSegment";
            ds.Tables[0].Columns["sDesc"].ColumnName = "sEntityName";
            try
            {
                ds = AddColumns_To_dsGroupBy(a_Item.iItemId, ds, cStat2_EntityType_e.BySalesSegment);
            }
            catch
            {
            }

            DataRow dr;
            int iIdx = -1;
            short iSalesSegment = 0;

            /// take all the sales segments and put them in List<int> lstSalesSegment
            /// 
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                // Ids are stored in table order, so a list position is also a row index into
                // ds.Tables[0].
                lstSalesSegment.Add(Convert.ToInt16(ds.Tables[0].Rows[i]["iSalesSegment"]));
            }

            /// add view data
            foreach (DataRowView rowView in dv)
            {
                DataRow row = rowView.Row;
                iSalesSegment = Convert.ToInt16(row["iSalesSegment"]);
                // The short segment id is widened to int for IndexOf on List<int>. An unlisted
                // segment yields -1.
                iIdx = lstSalesSegment.IndexOf(iSalesSegment);
                /// find the index of this sales segment in data table 
                /// i use the index so i can use and write to data table. 

                if (iIdx < 0)
                {
                    // Unknown segments fall into row 0, which must exist.
                    iIdx = 0;
                }
                dr = ds.Tables[0].Rows[iIdx];

                /// sum the values
                /// 
                dr["iQty"] = Convert.ToDouble(dr["iQty"]) + Convert.ToDouble(row["iQty"]);
                dr["iQtyBeds"] = Convert.ToDouble(dr["iQtyBeds"]) + Convert.ToDouble(row["iQtyBeds"]);
                dr["cLina_NoCoupons"] = Convert.ToDecimal(dr["cLina_NoCoupons"]) + Convert.ToDecimal(row["cLina_NoCoupons"]);
                dr["cLina_CouponsOnly"] = Convert.ToDecimal(dr["cLina_CouponsOnly"]) + Convert.ToDecimal(row["cLina_CouponsOnly"]);
                dr["cExtras_NoCoupons"] = Convert.ToDecimal(dr["cExtras_NoCoupons"]) + Convert.ToDecimal(row["cExtras_NoCoupons"]);
                dr["cExtras_CouponsOnly"] = Convert.ToDecimal(dr["cExtras_CouponsOnly"]) + Convert.ToDecimal(row["cExtras_CouponsOnly"]);
                dr["cAgent"] = Convert.ToDecimal(dr["cAgent"]) + Convert.ToDecimal(row["cAgent"]);
                dr["cLina_Turists"] = Convert.ToDecimal(dr["cLina_Turists"]) + Convert.ToDecimal(row["cLina_Turists"]);
                dr["cExtras_Turists"] = Convert.ToDecimal(dr["cExtras_Turists"]) + Convert.ToDecimal(row["cExtras_Turists"]);
                dr["cDiscount"] = Convert.ToDecimal(dr["cDiscount"]) + Convert.ToDecimal(row["cDiscount"]);
            }

            iIdx = 0;
            // This is the same backward zero-pruning pass as in the agent grouping, with the same
            // column set in the test.
            for (int i = ds.Tables[0].Rows.Count; i > 0; i--)
            {
                iIdx = i - 1;
                dr = ds.Tables[0].Rows[iIdx];
                if (Convert.ToDecimal(dr["iQty"]) + Convert.ToDecimal(dr["cLina_NoCoupons"]) + Convert.ToDecimal(dr["cLina_CouponsOnly"]) + Convert.ToDecimal(dr["cExtras_CouponsOnly"]) + Convert.ToDecimal(dr["cExtras_NoCoupons"]) + Convert.ToDecimal(dr["cExtras_Turists"]) + Convert.ToDecimal(dr["cLina_Turists"]) == 0)
                {
                    ds.Tables[0].Rows.Remove(dr);
                }
            }
            return ds;
        }
        #endregion dsRptBySalesSegment

        #region dsRptByPriceLevel
        /// <summary>
        /// Groups by price level and coupon type in one table. iRefType 1 marks price levels and 2
        /// marks coupons. A string key built from iRefType and iValue maps each view row to its
        /// row, and dedicated "-1" rows catch unmatched price levels and coupons.
        /// </summary>
        private DataSet dsRptByPriceLevel(CItem a_Item, bool bHeadOffice, short iItemId, DataView dv)
        {
            DataSet ds = new DataSet();
            DataTable dtPriceLevel = new DataTable();
            ds.Tables.Add(dtPriceLevel);
            // iValue is a string column because coupon rows store a composite of coupon id and
            // item id, while price level rows store the level alone.
            dtPriceLevel.Columns.Add("iItemId", typeof(Int16));
            dtPriceLevel.Columns.Add("iRefType", typeof(Int32));
            dtPriceLevel.Columns.Add("iValue", typeof(String));
            dtPriceLevel.Columns.Add("sEntityName", typeof(String));

            Dictionary<String, int> dictionary = new Dictionary<String, int>();

            // Price levels come from the parent item and are tagged with iRefType 1 and the parent
            // item id.
            foreach (DataRow priceLevelRow in _DBInterface.dsPriceLevels(a_Item.iParentItemId).Tables[0].Rows)
            {
                DataRow row = ds.Tables[0].NewRow();
                row["iItemId"] = a_Item.iParentItemId;
                row["iRefType"] = 1;
                row["iValue"] = priceLevelRow["iPriceLevel"].ToString();
                row["sEntityName"] = priceLevelRow["sDesc"];
                ds.Tables[0].Rows.Add(row);
            }

            List<Int16> lstItems = new List<Int16>();

            // A head-office item gathers coupon types from every item returned by dsItems. Any
            // other item uses only its own coupons.
            if (a_Item.bHeadOffice)
            {
                foreach (DataRow itemRow in _DBInterface.dsItems(a_Item.iItemId).Tables[0].Rows)
                {
                    lstItems.Add(Convert.ToInt16(itemRow["iItemId"]));
                }
            }
            else
            {
                lstItems.Add(a_Item.iItemId);  // add the item id to the item ids list
            }

            Dictionary<String, String> dictionaryHelpCoupon = new Dictionary<String, String>();
            foreach (short iiItemId in lstItems)
            {
                // Coupon types are read per item, so the same coupon id can appear under several
                // items.
                foreach (DataRow couponRow in _DBInterface.dsCouponTypes(iiItemId, (short)0).Tables[0].Rows)
                {
                    // The dedup key includes the item id. For example, coupon 5 of item 12 gives
                    // "12~2~5", so it is added once even if several items return it.
                    string s1 = string.Format("{0}~{1}~{2}", couponRow["iItemId"].ToString(), 2, couponRow["iCouponId"].ToString());
                    if (!dictionaryHelpCoupon.ContainsKey(s1))
                    {
                        DataRow row = ds.Tables[0].NewRow();
                        row["iItemId"] = couponRow["iItemId"];
                        row["iRefType"] = 2;
                        // For example, coupon 5 of item 12 stores iValue "5!12". Keeping the item
                        // id in iValue keeps coupon keys distinct across items in the lookup
                        // dictionary below.
                        row["iValue"] = couponRow["iCouponId"].ToString() + "!" + couponRow["iItemId"].ToString();
                        row["sEntityName"] = couponRow["sDesc"];
                        ds.Tables[0].Rows.Add(row);
                        dictionaryHelpCoupon.Add(s1, row["sEntityName"].ToString());
                    }
                }
            }

            try
            {
                // A failure here is ignored, but the summing loop below needs the value columns
                // this call adds.
                ds = AddColumns_To_dsGroupBy(a_Item.iItemId, ds, cStat2_EntityType_e.ByPriceLevel);
            }
            catch
            {
            }

            /// index every price level and coupon row by its key
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                // The key is "iRefType~iValue". For example, price level 3 gives "1~3" and coupon
                // 5 of item 12 gives "2~5!12".
                string s1 = ds.Tables[0].Rows[i]["iRefType"].ToString() + "~" + ds.Tables[0].Rows[i]["iValue"].ToString();

                // Dictionary.Add throws on a repeated key, so two rows with the same type and
                // value stop the method with an exception.
                dictionary.Add(s1, i);
            }

            /// add view data
            /// 

            int iIdx = -1;
            Int16 iPriceLevel = 0;
            Int16 iRefType = 0;
            bool bCoupon = false;
            Int16 iCouponId = 0;
            Int16 iCouponItemId = 0;
            string s = "";

            foreach (DataRowView rowView in dv)
            {
                DataRow row = rowView.Row;
                iPriceLevel = Convert.ToInt16(row["iPriceLevel"]);

                bCoupon = Convert.ToBoolean(row["bCoupon"]);
                // Both ids are cleared on every row, so a non-coupon row never carries the
                // previous row's coupon values into its key.
                iCouponId = iCouponItemId = 0;

                if (bCoupon)
                {
                    iCouponId = Convert.ToInt16(row["iCouponId"]);
                    iCouponItemId = Convert.ToInt16(row["iCouponItemId"]);
                }
                // A coupon row uses type 2 and a price level row uses type 1, matching the
                // iRefType values given to the table rows.
                iRefType = Convert.ToInt16(bCoupon ? 2 : 1);
                if (bCoupon && iCouponId > 0)
                {
                    // For example, a coupon row with coupon id 5 and coupon item 12 builds
                    // "2~5!12", the same key as its table row.
                    s = iRefType.ToString() + "~" + iCouponId.ToString() + "!" + iCouponItemId.ToString();
                }
                else
                {
                    // A coupon row with coupon id 0 or less maps to "2~-1". A price level row maps
                    // to "1~" plus its level, such as "1~3".
                    s = iRefType.ToString() + "~" + (bCoupon ? "-1" : iPriceLevel.ToString());
                }
                if (dictionary.ContainsKey(s))
                {
                    iIdx = dictionary[s];
                }
                else
                {
                    // Unmatched rows fall back to the "2~-1" or "1~-1" row. That row must exist in
                    // the table; if it is missing, the dictionary indexer throws
                    // KeyNotFoundException.
                    s = bCoupon ? "2~-1" : "1~-1";
                    iIdx = dictionary[s];
                }

                // The dictionary value is the row's position at the time the index was built, and
                // no rows are removed before summing, so it still points at the right row.
                DataRow dr = ds.Tables[0].Rows[iIdx];

                /// sum the values
                /// 
                dr["iQty"] = Convert.ToDouble(dr["iQty"]) + Convert.ToDouble(row["iQty"]);
                dr["iQtyBeds"] = Convert.ToDouble(dr["iQtyBeds"]) + Convert.ToDouble(row["iQtyBeds"]);
                dr["cLina_NoCoupons"] = Convert.ToDecimal(dr["cLina_NoCoupons"]) + Convert.ToDecimal(row["cLina_NoCoupons"]);
                dr["cLina_CouponsOnly"] = Convert.ToDecimal(dr["cLina_CouponsOnly"]) + Convert.ToDecimal(row["cLina_CouponsOnly"]);
                dr["cExtras_NoCoupons"] = Convert.ToDecimal(dr["cExtras_NoCoupons"]) + Convert.ToDecimal(row["cExtras_NoCoupons"]);
                dr["cExtras_CouponsOnly"] = Convert.ToDecimal(dr["cExtras_CouponsOnly"]) + Convert.ToDecimal(row["cExtras_CouponsOnly"]);
                dr["cAgent"] = Convert.ToDecimal(dr["cAgent"]) + Convert.ToDecimal(row["cAgent"]);
                dr["cLina_Turists"] = Convert.ToDecimal(dr["cLina_Turists"]) + Convert.ToDecimal(row["cLina_Turists"]);
                dr["cExtras_Turists"] = Convert.ToDecimal(dr["cExtras_Turists"]) + Convert.ToDecimal(row["cExtras_Turists"]);
                dr["cDiscount"] = Convert.ToDecimal(dr["cDiscount"]) + Convert.ToDecimal(row["cDiscount"]);
            }

            iIdx = 0;
            // This is the same backward zero-pruning pass, run after every view row has been
            // summed.
            for (int i = ds.Tables[0].Rows.Count; i > 0; i--)
            {
                iIdx = i - 1;
                DataRow dr = ds.Tables[0].Rows[iIdx];
                if (Convert.ToDecimal(dr["iQty"]) + Convert.ToDecimal(dr["cLina_NoCoupons"]) + Convert.ToDecimal(dr["cLina_CouponsOnly"]) + Convert.ToDecimal(dr["cExtras_CouponsOnly"]) + Convert.ToDecimal(dr["cExtras_NoCoupons"]) + Convert.ToDecimal(dr["cExtras_Turists"]) + Convert.ToDecimal(dr["cLina_Turists"]) == 0)
                {
                    ds.Tables[0].Rows.Remove(dr);
                }
            }

            return ds;
        }
        #endregion dsRptByPriceLevel

        #region dsRptByExtraId
        /// <summary>
        /// Groups by extra and sub item for each relevant item. Extras are tagged iRefType 2 and
        /// sub items iRefType 1. Each row is indexed by "itemId~refType~value", so the same id
        /// under different items stays separate.
        /// </summary>
        private DataSet dsRptByExtraId(CItem a_Item, bool bHeadOffice, short iItemId, DataView dv)
        {
            DataSet ds = new DataSet();
            DataTable dtItemType = new DataTable();
            ds.Tables.Add(dtItemType);
            dtItemType.Columns.Add("iItemId", typeof(Int16));
            dtItemType.Columns.Add("iRefType", typeof(Int32));
            dtItemType.Columns.Add("iValue", typeof(Int32));
            dtItemType.Columns.Add("sEntityName", typeof(String));

            Dictionary<string, int> dictionary = new Dictionary<string, int>();

            List<Int16> lstItems = new List<Int16>();

            // A head-office item collects every item from dsItems except itself. Any other item
            // uses only its own id.
            if (a_Item.bHeadOffice)
            {
                foreach (DataRow itemRow in _DBInterface.dsItems(a_Item.iItemId).Tables[0].Rows)
                {
                    if (a_Item.iItemId != Convert.ToInt16(itemRow["iItemId"]))
                    {
                        lstItems.Add(Convert.ToInt16(itemRow["iItemId"]));
                    }
                }
            }
            else
            {
                lstItems.Add(a_Item.iItemId);  // add the item id to the item ids list
            }

            foreach (Int16 iiItemId in lstItems)
            {
                /// take all the extra ids from extrainfo table
                /// 
                foreach (DataRow extraRow in _DBInterface.dsExtraInfo(iiItemId, (short)0).Tables[0].Rows)
                {
                    // Extra rows take their item id from the loop variable and their value from
                    // iExtraId.
                    DataRow row = ds.Tables[0].NewRow();
                    row["iItemId"] = iiItemId;
                    row["iRefType"] = 2;
                    row["iValue"] = extraRow["iExtraId"];
                    row["sEntityName"] = extraRow["sDesc"];
                    ds.Tables[0].Rows.Add(row);
                }

                /// take all the sub items from Subitems table
                /// 
                foreach (DataRow subItemRow in _DBInterface.dsSubItems(iiItemId, 0).Tables[0].Rows)
                {
                    // Sub item rows take iItemId from the sub item row itself rather than from the
                    // loop variable, and the string id is converted back to Int32 by the iValue
                    // column.
                    DataRow row = ds.Tables[0].NewRow();
                    row["iItemId"] = subItemRow["iItemId"];
                    row["iRefType"] = 1;
                    row["iValue"] = subItemRow["iSubItemId"].ToString();
                    row["sEntityName"] = subItemRow["sName"];
                    ds.Tables[0].Rows.Add(row);
                }
            }

            try
            {
                ds = AddColumns_To_dsGroupBy(a_Item.iItemId, ds, cStat2_EntityType_e.ByExtraId);
            }
            catch
            {
            }

            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                // For example, extra 3 of item 4 gives "4~2~3", and sub item 7 of item 4 gives
                // "4~1~7".
                string s = ds.Tables[0].Rows[i]["iItemId"].ToString() + "~" + ds.Tables[0].Rows[i]["iRefType"].ToString() + "~" + ds.Tables[0].Rows[i]["iValue"].ToString();

                // A repeated item, type and value combination makes Add throw and ends the method.
                dictionary.Add(s, i);
            }

            /// add view data

            int iIdx = -1;
            Int16 iRefType = 0;
            Int32 iExtraId = 0;
            Int32 iValue = 0;

            foreach (DataRowView rowView in dv)
            {
                DataRow row = rowView.Row;
                Int16 iRowItemId = Convert.ToInt16(row["iItemId"]);
                iValue = Convert.ToInt32(row["iSubItemId"]);
                // A view row with an extra id of zero is treated as a sub item (type 1); any other
                // extra id, including a negative one, gives type 2.
                iExtraId = Convert.ToInt16(row["iExtraId"]);

                iRefType = Convert.ToInt16(iExtraId == 0 ? 1 : 2);

                // The value part is the extra id when it is positive, otherwise the sub item id.
                // For example, item 4, extra 0, sub item 7 builds "4~1~7". A negative extra id
                // builds a type 2 key holding the sub item id.
                string s = iRowItemId.ToString() + "~" + iRefType.ToString() + "~" + (iExtraId > 0 ? iExtraId.ToString() : iValue.ToString());

                if (dictionary.ContainsKey(s))
                {
                    iIdx = dictionary[s];
                }
                else
                {
                    // Keys with no table row are added into row 0, which must exist.
                    iIdx = 0;
                }

                DataRow dr = ds.Tables[0].Rows[iIdx];

                /// sum the values
                /// 
                dr["iQty"] = Convert.ToDouble(dr["iQty"]) + Convert.ToDouble(row["iQty"]);
                dr["iQtyBeds"] = Convert.ToDouble(dr["iQtyBeds"]) + Convert.ToDouble(row["iQtyBeds"]);
                dr["cLina_NoCoupons"] = Convert.ToDecimal(dr["cLina_NoCoupons"]) + Convert.ToDecimal(row["cLina_NoCoupons"]);
                dr["cLina_CouponsOnly"] = Convert.ToDecimal(dr["cLina_CouponsOnly"]) + Convert.ToDecimal(row["cLina_CouponsOnly"]);
                dr["cExtras_NoCoupons"] = Convert.ToDecimal(dr["cExtras_NoCoupons"]) + Convert.ToDecimal(row["cExtras_NoCoupons"]);
                dr["cExtras_CouponsOnly"] = Convert.ToDecimal(dr["cExtras_CouponsOnly"]) + Convert.ToDecimal(row["cExtras_CouponsOnly"]);
                dr["cAgent"] = Convert.ToDecimal(dr["cAgent"]) + Convert.ToDecimal(row["cAgent"]);
                dr["cLina_Turists"] = Convert.ToDecimal(dr["cLina_Turists"]) + Convert.ToDecimal(row["cLina_Turists"]);
                dr["cExtras_Turists"] = Convert.ToDecimal(dr["cExtras_Turists"]) + Convert.ToDecimal(row["cExtras_Turists"]);
                dr["cDiscount"] = Convert.ToDecimal(dr["cDiscount"]) + Convert.ToDecimal(row["cDiscount"]);
            }

            iIdx = 0;
            // Rows left at zero are removed from the end backwards, so earlier indexes are
            // unaffected.
            for (int i = ds.Tables[0].Rows.Count; i > 0; i--)
            {
                iIdx = i - 1;
                DataRow dr = ds.Tables[0].Rows[iIdx];
                if (Convert.ToDecimal(dr["iQty"]) + Convert.ToDecimal(dr["cLina_NoCoupons"]) + Convert.ToDecimal(dr["cLina_CouponsOnly"]) + Convert.ToDecimal(dr["cExtras_CouponsOnly"]) + Convert.ToDecimal(dr["cExtras_NoCoupons"]) + Convert.ToDecimal(dr["cExtras_Turists"]) + Convert.ToDecimal(dr["cLina_Turists"]) == 0)
                {
                    ds.Tables[0].Rows.Remove(dr);
                }
            }

            return ds;
        }
        #endregion dsRptByExtraId

        #region dsRptByAdvertiser
        /// <summary>
        /// Groups by advertiser of the parent item. It uses the same pattern as the agent grouping:
        /// list positions as row indexes, row 0 as the fallback, and zero-row pruning.
        /// </summary>
        private DataSet dsRptByAdvertiser(CItem a_Item, bool bHeadOffice, short iItemId, DataView dv)
        {
            DataSet ds = new DataSet();
            DataTable dtAdvertisers = new DataTable();
            ds.Tables.Add(dtAdvertisers);
            dtAdvertisers.Columns.Add("iAdvertiserId", typeof(Int32));
            dtAdvertisers.Columns.Add("sEntityName", typeof(String));
            List<int> lstAdvertiser = new List<int>();

            // Each advertiser row takes its name directly from sDesc, so no separate name lookup
            // is needed.
            foreach (DataRow advertiserRow in _DBInterface.dsAdvertisers(a_Item.iParentItemId, (short)0).Tables[0].Rows)
            {
                DataRow row = ds.Tables[0].NewRow();
                row["iAdvertiserId"] = advertiserRow["iAdvertiserId"];
                row["sEntityName"] = advertiserRow["sDesc"];
                ds.Tables[0].Rows.Add(row);
            }

            try
            {
                ds = AddColumns_To_dsGroupBy(a_Item.iItemId, ds, cStat2_EntityType_e.ByAdvertiserId);
            }
            catch
            {
            }

            /// take all the  advertisers  and put them in List<int> lstAdvertiser
            /// 
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                // Ids pass through Int16 before being stored, so table ids and view ids are
                // compared as the same narrowed values.
                lstAdvertiser.Add(Convert.ToInt16(ds.Tables[0].Rows[i]["iAdvertiserId"]));
            }

            /// add view data
            /// 

            DataRow dr;
            int iIdx = -1;
            short iAdvertiserId = 0;

            foreach (DataRowView rowView in dv)
            {
                DataRow row = rowView.Row;
                iAdvertiserId = Convert.ToInt16(row["iAdvertiserId"]);
                // IndexOf finds the first row with this advertiser id, or returns -1.
                iIdx = lstAdvertiser.IndexOf(iAdvertiserId);
                /// find the index of this advertiser in data table 
                /// i use the index so i can use and write to data table. 

                if (iIdx < 0)
                {
                    // Unknown advertisers are summed into row 0.
                    iIdx = 0;
                }

                dr = ds.Tables[0].Rows[iIdx];

                /// sum the values
                /// 
                dr["iQty"] = Convert.ToDouble(dr["iQty"]) + Convert.ToDouble(row["iQty"]);
                dr["iQtyBeds"] = Convert.ToDouble(dr["iQtyBeds"]) + Convert.ToDouble(row["iQtyBeds"]);
                dr["cLina_NoCoupons"] = Convert.ToDecimal(dr["cLina_NoCoupons"]) + Convert.ToDecimal(row["cLina_NoCoupons"]);
                dr["cLina_CouponsOnly"] = Convert.ToDecimal(dr["cLina_CouponsOnly"]) + Convert.ToDecimal(row["cLina_CouponsOnly"]);
                dr["cExtras_NoCoupons"] = Convert.ToDecimal(dr["cExtras_NoCoupons"]) + Convert.ToDecimal(row["cExtras_NoCoupons"]);
                dr["cExtras_CouponsOnly"] = Convert.ToDecimal(dr["cExtras_CouponsOnly"]) + Convert.ToDecimal(row["cExtras_CouponsOnly"]);
                dr["cAgent"] = Convert.ToDecimal(dr["cAgent"]) + Convert.ToDecimal(row["cAgent"]);
                dr["cLina_Turists"] = Convert.ToDecimal(dr["cLina_Turists"]) + Convert.ToDecimal(row["cLina_Turists"]);
                dr["cExtras_Turists"] = Convert.ToDecimal(dr["cExtras_Turists"]) + Convert.ToDecimal(row["cExtras_Turists"]);
                dr["cDiscount"] = Convert.ToDecimal(dr["cDiscount"]) + Convert.ToDecimal(row["cDiscount"]);
            }

            iIdx = 0;
            // This is the same backward pass, dropping rows whose quantity and six amount columns
            // sum to zero.
            for (int i = ds.Tables[0].Rows.Count; i > 0; i--)
            {
                iIdx = i - 1;
                dr = ds.Tables[0].Rows[iIdx];
                if (Convert.ToDecimal(dr["iQty"]) + Convert.ToDecimal(dr["cLina_NoCoupons"]) + Convert.ToDecimal(dr["cLina_CouponsOnly"]) + Convert.ToDecimal(dr["cExtras_CouponsOnly"]) + Convert.ToDecimal(dr["cExtras_NoCoupons"]) + Convert.ToDecimal(dr["cExtras_Turists"]) + Convert.ToDecimal(dr["cLina_Turists"]) == 0)
                {
                    ds.Tables[0].Rows.Remove(dr);
                }
            }

            return ds;
        }
        #endregion dsRptByAdvertiser

        #region dsRptByDeptId
        /// <summary>
        /// Groups view rows by department under a_iTopLevelDeptId, where -1 means no top-level
        /// department. Each view row resolves to a group key: a first-level child department, an
        /// extra of the top department, or a room sub item. A table row is created on the first
        /// occurrence of a key and added to on later ones. Any exception returns null.
        /// </summary>
        private DataSet dsRptByDeptId(CItem a_Item, bool bHeadOffice, short iItemId, DataView dv, short a_iTopLevelDeptId)
        {
            DataSet ds = new DataSet();
            DataRow row;

            List<int> lstDepts = new List<int>();
            List<int> lstSubDept = new List<int>();
            // Here dr is the department relations helper, not a DataRow. It resolves first-level
            // children and department names for the parent item.
            CDeptsRelations dr = new CDeptsRelations(_DBInterface, a_Item.iParentItemId, _eLang); /// take all the sons from all levels

            DataTable dtDepts = new DataTable("DeptTable");
            ds.Tables.Add(dtDepts);
            // The table is built empty; its rows are added only while the view is scanned.
            dtDepts.Columns.Add("iEntityType", typeof(Int16));
            dtDepts.Columns.Add("iEntityId", typeof(Int16));
            dtDepts.Columns.Add("sEntityName", typeof(String));
            dtDepts.Columns.Add("bIsExtra", typeof(Int16));

            try
            {
                // The value columns written below, such as cAgent and iQty, are expected to come
                // from this call. Its exceptions are ignored.
                ds = AddColumns_To_dsGroupBy(a_Item.iItemId, ds, cStat2_EntityType_e.ByDeptId);
            }
            catch
            {
            }

            // Every exception raised while scanning the view is caught below and turned into a
            // null result, so callers get null rather than a partly filled table.
            try
            {
                // returns subitems from a top level department ( revenue)
                Int16 iTmpTopLevelDept = a_iTopLevelDeptId;
                // lstDepts holds one group key per row of dtDepts in the same order, so a key's
                // list index is its row index.
                foreach (DataRowView drv in dv)
                {
                    int iDept = Convert.ToInt16(drv["iDeptId"]);
                    int iFirstLevelSonOf = 0;
                    int iEntityType = 0;
                    bool IsExtra = false;
                    bool IsRooms = false;
                    bool bAddRow = false;

                    // Department 17 gets its own branch. Depending on the top-level department,
                    // its rows are grouped as one department, split by sub item, or skipped.
                    if (iDept == 17 /*Rooms department */ )
                    {
                        // With no top-level department, all department 17 rows fall into a single
                        // group keyed 17.
                        if (a_iTopLevelDeptId == -1)
                        {
                            // get subitems
                            iFirstLevelSonOf = 17;
                        }
                        else
                        {
                            // When the top-level department is 17, each row is keyed by its sub
                            // item id instead and flagged as a room row.
                            if (iTmpTopLevelDept == 17)
                            {
                                iDept = Convert.ToInt16(drv["iSubItemId"]);
                                // get subitems
                                iFirstLevelSonOf = iDept;
                                IsRooms = true;
                            }
                            else
                            {
                                // The value -99 marks the row as excluded, because department 17
                                // is not under the selected top-level department.
                                iFirstLevelSonOf = -99; // do not deal with this department
                            }

                        }

                    }
                    else
                    {
                        if (iDept != a_iTopLevelDeptId)
                        {
                            // GetFirstLevelSon resolves the child of the top-level department that
                            // this department falls under. When iDept equals the top-level
                            // department, iFirstLevelSonOf stays 0.
                            iFirstLevelSonOf = dr.GetFirstLevelSon(a_iTopLevelDeptId, Convert.ToInt16(iDept));
                        }
                    }

                    if (iFirstLevelSonOf == -99 && a_iTopLevelDeptId == -1)
                    {
                        // With no top-level department, a -99 result (from department 17 or from
                        // GetFirstLevelSon) makes the department its own group.
                        iFirstLevelSonOf = iDept;
                    }

                    // A row is included only when it resolved to a non-negative group or belongs
                    // directly to the top-level department. Rows still at -99 are ignored.
                    if ((iFirstLevelSonOf >= 0) || (iDept == a_iTopLevelDeptId))
                    {
                        // iTmpTopLevelDept is never changed, so this tests for rows posted
                        // directly to the top-level department. Such rows are grouped by their
                        // extra id with entity type 3.
                        if (iDept == iTmpTopLevelDept)
                        {
                            iDept = Convert.ToInt32(drv["iExtraId"]);
                            iEntityType = 3; // extra
                            IsExtra = true;
                        }
                        else
                        {
                            IsExtra = false;
                            iEntityType = 0; // department
                        }
                        Int32 iTmp = 0;
                        Int32 index = -1;
                        if (IsExtra)
                        {
                            // The prefix keeps extra keys apart from department ids. For example,
                            // extra 25 gives 999925. A long extra id can overflow Int32 here, and
                            // the outer catch then returns null.
                            iTmp = Convert.ToInt32("9999" + iDept.ToString());
                            index = lstDepts.IndexOf(iTmp);
                        }
                        else if (IsRooms)
                        {
                            // Room sub items get their own prefix. For example, sub item 3 gives
                            // 88883, so it cannot collide with an extra or a department key.
                            iTmp = Convert.ToInt32("8888" + iDept.ToString());
                            index = lstDepts.IndexOf(iTmp);
                        }
                        else
                        {
                            // Ordinary departments are keyed by the first-level child itself, so
                            // all descendants of one child share one row.
                            iTmp = iFirstLevelSonOf;
                            index = lstDepts.IndexOf(iFirstLevelSonOf);
                        }
                        if (index > -1)
                        {

                            // The list index is valid as a row index because keys and rows are
                            // appended together and nothing is removed.
                            row = dtDepts.Rows[index];
                        }
                        else
                        {
                            lstDepts.Add(iTmp);
                            row = dtDepts.NewRow();
                            dtDepts.Rows.Add(row);
                            bAddRow = true;
                        }
                        if (bAddRow)
                        {
                            // A new row is filled by copying the view row's values; later
                            // occurrences of the same key take the summing branch instead.
                            row["iEntityType"] = iEntityType;
                            if (!IsExtra)
                            {
                                row["iEntityId"] = iFirstLevelSonOf;
                                // iDept is still 17 only in the no-top-level case, because the
                                // room branch replaces iDept with the sub item id; that group gets
                                // the translated word "Room".
                                if (iDept == 17) // room departmnet
                                {

                                    row["sEntityName"] = _DBInterface.Translate("Room", _eLang);
                                }
                                else if (a_iTopLevelDeptId == 17)
                                {
                                    string sName = "";
                                    try
                                    {
                                        // The room sub item name is read under the iItemId
                                        // argument. Any failure, including an empty result, leaves
                                        // the name blank.
                                        sName = _DBInterface.dsSubItems(iItemId, iFirstLevelSonOf).Tables[0].Rows[0]["sName"].ToString();
                                    }
                                    catch { }

                                    row["sEntityName"] = sName;
                                }
                                else
                                {
                                    // Other departments get the name of their first-level child
                                    // from the relations helper.
                                    row["sEntityName"] = dr.GetDeptName(Convert.ToInt16(iFirstLevelSonOf));
                                }
                            }
                            else
                            {
                                // Extra rows use the extra id as their entity id and take their
                                // name from the view's sDeptDesc.
                                row["iEntityId"] = iDept;

                                row["sEntityName"] = drv["sDeptDesc"].ToString(); ;
                            }
                            // For the room department and room sub items, the lina amounts are
                            // stored in the extras columns, so all groups report their revenue in
                            // the same pair of columns.
                            if (iDept == 17 | IsRooms == true)  // 17 is the deptarment of the room ; in reservation statistic, the rooms is a deptarment so we will put the value of the rooms in the extars fields... 
                            {

                                row["cExtras_NoCoupons"] = drv["cLina_NoCoupons"];
                                row["cExtras_CouponsOnly"] = drv["cLina_CouponsOnly"];
                            }
                            else
                            {
                                row["cExtras_NoCoupons"] = drv["cExtras_NoCoupons"];
                                row["cExtras_CouponsOnly"] = drv["cExtras_CouponsOnly"];
                            }
                            // These columns are copied as-is on the first occurrence of a key.
                            row["cAgent"] = drv["cAgent"];
                            row["cLina_Turists"] = drv["cLina_Turists"];
                            row["cExtras_Turists"] = drv["cExtras_Turists"];
                            row["iQty"] = drv["iQty"];
                            row["iQtyBeds"] = drv["iQtyBeds"];
                            row["cDiscount"] = drv["cDiscount"];
                        }
                        else
                        {
                            // Later occurrences add both the extras and the lina amounts into the
                            // extras columns for every group, not only rooms. For example, adding
                            // extras 10 and lina 30 to a stored 50 gives 90.
                            row["iQty"] = Convert.ToDecimal(row["iQty"]) + Convert.ToDecimal(drv["iQty"]);
                            row["iQtyBeds"] = Convert.ToDecimal(row["iQtyBeds"]) + Convert.ToDecimal(drv["iQtyBeds"]);
                            row["cExtras_NoCoupons"] = Convert.ToDecimal(row["cExtras_NoCoupons"]) + Convert.ToDecimal(drv["cExtras_NoCoupons"]) + Convert.ToDecimal(drv["cLina_NoCoupons"]);
                            row["cExtras_CouponsOnly"] = Convert.ToDecimal(row["cExtras_CouponsOnly"]) + Convert.ToDecimal(drv["cExtras_CouponsOnly"]) + Convert.ToDecimal(drv["cLina_CouponsOnly"]);
                            row["cAgent"] = Convert.ToDecimal(row["cAgent"]) + Convert.ToDecimal(drv["cAgent"]);
                            row["cExtras_Turists"] = Convert.ToDecimal(row["cExtras_Turists"]) + Convert.ToDecimal(drv["cExtras_Turists"]) + Convert.ToDecimal(drv["cLina_Turists"]);
                            row["cDiscount"] = Convert.ToDecimal(row["cDiscount"]) + Convert.ToDecimal(drv["cDiscount"]);
                        }

                        // The flag is written on every visit and is 1 for extra and room sub item
                        // groups, 0 for ordinary departments.
                        row["bIsExtra"] = Convert.ToInt16((IsExtra || IsRooms) ? 1 : 0);
                    }
                }

            }
            catch (Exception)
            {
                // A failure anywhere in the scan discards all rows built so far.
                ds = null;
            }
            // Unlike the other groupings, this result is returned without removing zero rows.
            return ds;
        }
        #endregion dsRptByDeptId

    }
}
