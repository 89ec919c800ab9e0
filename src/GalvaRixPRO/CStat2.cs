/*
 * Merges a current-period report table with a previous-period table so the two periods can be
 * shown side by side. Both methods work only on Tables[0] of each DataSet and change both DataSets
 * in place. First they turn blank cells into "0" and add the same *_Prev columns, in the same
 * order, to both tables. Next they index the current rows by a key. Then, for each previous row,
 * they move its measures into the *_Prev columns and either pair the row with a current row or
 * append it to dsRpt by position. Only dsMergeForComparingPeriods then adds *_Diff
 * percentage-change columns.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;


namespace GalvaRix
{
    public partial class CStat2
    {
        /// <summary>
        /// Chooses which columns form the match key in dsMergeForComparingPeriods; a current row
        /// and a previous row are paired when their key strings are equal.
        /// dsMergeForComparingPeriods_RevenueByInv2 does not take this value and keys on
        /// iParentDeptId instead.
        /// </summary>
        public enum cStat2_EntityType_e
        {
            /// <summary>
            /// Key is iItemId alone.
            /// </summary>
            ByItem,
            /// <summary>
            /// Key is iSubItemId alone.
            /// </summary>
            ByRoomType,
            /// <summary>
            /// Key is iItemId and iRoomId joined by a tilde, e.g. item 12 and room 7 give "12~7".
            /// </summary>
            ByRoomNum,
            /// <summary>
            /// Key is iAgentId alone.
            /// </summary>
            ByAgent,
            /// <summary>
            /// Key is iSalesSegment alone.
            /// </summary>
            BySalesSegment,
            /// <summary>
            /// Key is iAdvertiserId alone.
            /// </summary>
            ByAdvertiserId,
            /// <summary>
            /// Key is iItemId~iEntityId, the same composite used by ByPayClientId_AllClients,
            /// ByOrder, ByCustom1 and ByCompany.
            /// </summary>
            ByPayClientId,
            /// <summary>
            /// Key is iEntityId alone, as for ByMonth.
            /// </summary>
            ByDeptId,
            ByOrder,
            ByCustom1,
            ByMonth,
            ByCompany,
            /// <summary>
            /// Key is iAgentId only, exactly as for ByAgent; iAdvertiserId plays no part in
            /// matching.
            /// </summary>
            ByAgentOrAdvertiser,
            ByPayClientId_AllClients, 
            /// <summary>
            /// Key is iRefType~iValue, without iItemId, so equal pairs from different items merge
            /// into one key.
            /// </summary>
            ByPriceLevel,
            /// <summary>
            /// Key is iItemId~iRefType~iValue.
            /// </summary>
            ByExtraId
        }
        

        /// <summary>
        /// Requires both tables to have the same columns in the same order, including the key
        /// columns for eEntityType and the fifteen measure columns read below. Previous rows are
        /// appended to dsRpt by position, so the column order matters. Calling it twice on the same
        /// DataSet throws, because Columns.Add rejects a name that already exists.
        /// </summary>
        public DataSet dsMergeForComparingPeriods(DataSet dsRpt, DataSet dsRpt_prev, cStat2_EntityType_e eEntityType)
        {
            // Written as the change when the previous value is nonzero and the current value is
            // zero. It equals what the formula gives for a drop to zero, since 100*(0-p)/p is
            // -100.
            const decimal decNA = -100;

            // A DBNull cell prints as an empty string, so null and empty cells both become "0".
            // Without this, Convert.ToDecimal would throw on DBNull in the diff loop, and a null
            // ID would produce an empty key part instead of "0".
            for (var i = 0; i != dsRpt.Tables[0].Rows.Count; ++i)
            {
                var datatableRow = dsRpt.Tables[0].Rows[i];
                for (var j = 0; j != dsRpt.Tables[0].Columns.Count; ++j)
                {
                    var x = datatableRow[j].ToString();

                    if (string.IsNullOrEmpty(datatableRow[j].ToString()))
                    {
                        datatableRow[j] = "0";

                    }
                }
            }

            // The previous table gets the same treatment; its values are later copied into *_Prev
            // columns and into dsRpt, so nulls would carry over.
            for (var i = 0; i != dsRpt_prev.Tables[0].Rows.Count; ++i)
            {
                var datatableRow = dsRpt_prev.Tables[0].Rows[i];
                for (var j = 0; j != dsRpt_prev.Tables[0].Columns.Count; ++j)
                {
                    var x = datatableRow[j].ToString();

                    if (string.IsNullOrEmpty(datatableRow[j].ToString()))
                    {
                        datatableRow[j] = "0";

                    }
                }
            }

            // Maps each key string to the row that receives previous-period figures. It is filled
            // first from current rows and then from unmatched previous rows.
            Dictionary<string, DataRow> dicEntity = new Dictionary<string, DataRow>();

            // These columns let a current row carry the previous period's figures. They start as
            // DBNull until the indexing loop sets them to 0.
            dsRpt.Tables[0].Columns.Add("iQty_Prev", typeof(Int32));
            dsRpt.Tables[0].Columns.Add("iQtyBeds_Prev", typeof(Int32));
            dsRpt.Tables[0].Columns.Add("cTotalLine_Prev", typeof(decimal));
            dsRpt.Tables[0].Columns.Add("cAgent_Prev", typeof(decimal));
            dsRpt.Tables[0].Columns.Add("cTotalLine_Minus_cAgent_Prev", typeof(decimal));
            dsRpt.Tables[0].Columns.Add("cTotal_Percent_Prev", typeof(decimal));
            dsRpt.Tables[0].Columns.Add("cIncomeDivQty_Prev", typeof(decimal));
            dsRpt.Tables[0].Columns.Add("cIncomeDivQtyBeds_Prev", typeof(decimal));
            dsRpt.Tables[0].Columns.Add("cTotal_Discount_Prev", typeof(decimal));
            dsRpt.Tables[0].Columns.Add("cLina_Prev", typeof(decimal));
            dsRpt.Tables[0].Columns.Add("cExtras_Prev", typeof(decimal));
            dsRpt.Tables[0].Columns.Add("cLina_NoCoupons_Prev", typeof(decimal));
            dsRpt.Tables[0].Columns.Add("cLina_CouponsOnly_Prev", typeof(decimal));
            dsRpt.Tables[0].Columns.Add("cExtras_NoCoupons_Prev", typeof(decimal));
            dsRpt.Tables[0].Columns.Add("cExtras_CouponsOnly_Prev", typeof(decimal));

           

            // Same fifteen names in the same order as the columns added to dsRpt above. This keeps
            // both tables' column positions aligned, so the ItemArray of a previous row lands in
            // the right dsRpt columns when it is appended.
            dsRpt_prev.Tables[0].Columns.Add("iQty_Prev", typeof(Int32));
            dsRpt_prev.Tables[0].Columns.Add("iQtyBeds_Prev", typeof(Int32));
            dsRpt_prev.Tables[0].Columns.Add("cTotalLine_Prev", typeof(decimal));
            dsRpt_prev.Tables[0].Columns.Add("cAgent_Prev", typeof(decimal));
            dsRpt_prev.Tables[0].Columns.Add("cTotalLine_Minus_cAgent_Prev", typeof(decimal));
            dsRpt_prev.Tables[0].Columns.Add("cTotal_Percent_Prev", typeof(decimal));
            dsRpt_prev.Tables[0].Columns.Add("cIncomeDivQty_Prev", typeof(decimal));
            dsRpt_prev.Tables[0].Columns.Add("cIncomeDivQtyBeds_Prev", typeof(decimal));
            dsRpt_prev.Tables[0].Columns.Add("cTotal_Discount_Prev", typeof(decimal));
            dsRpt_prev.Tables[0].Columns.Add("cLina_Prev", typeof(decimal));
            dsRpt_prev.Tables[0].Columns.Add("cExtras_Prev", typeof(decimal));
            dsRpt_prev.Tables[0].Columns.Add("cLina_NoCoupons_Prev", typeof(decimal));
            dsRpt_prev.Tables[0].Columns.Add("cLina_CouponsOnly_Prev", typeof(decimal));
            dsRpt_prev.Tables[0].Columns.Add("cExtras_NoCoupons_Prev", typeof(decimal));
            dsRpt_prev.Tables[0].Columns.Add("cExtras_CouponsOnly_Prev", typeof(decimal));



            // First pass. It builds each current row's key, resets its *_Prev values to 0 and
            // registers the row for matching.
            for (int i = 0; i < dsRpt.Tables[0].Rows.Count; i++)
            {
                var sKey = "";
                DataRow dsrRowCurr = dsRpt.Tables[0].Rows[i];



                // Keys are built as strings; composite keys are joined with "~", e.g. iItemId 12
                // and iEntityId 3 give "12~3". The previous-period loop builds keys with an
                // identical switch, so any change here must be made there as well. A value outside
                // these cases leaves sKey as "", which puts every row under one key.
                switch (eEntityType)
                {
                    case cStat2_EntityType_e.ByItem:
                        sKey = dsrRowCurr["iItemId"].ToString();
                        break;
                    case cStat2_EntityType_e.ByRoomType:
                        sKey = dsrRowCurr["iSubItemId"].ToString();
                        break;
                    case cStat2_EntityType_e.ByRoomNum:
                        sKey = dsrRowCurr["iItemId"].ToString() + "~" + dsrRowCurr["iRoomId"].ToString();
                        break;
                    case cStat2_EntityType_e.ByAgent:
                        sKey = dsrRowCurr["iAgentId"].ToString();
                        break;
                    case cStat2_EntityType_e.BySalesSegment:
                        sKey = dsrRowCurr["iSalesSegment"].ToString();
                        break;
                    case cStat2_EntityType_e.ByAdvertiserId:
                        sKey = dsrRowCurr["iAdvertiserId"].ToString();
                        break;
                    case cStat2_EntityType_e.ByDeptId:
                        sKey = dsrRowCurr["iEntityId"].ToString();
                        break;
                    case cStat2_EntityType_e.ByPayClientId:
                        sKey = dsrRowCurr["iItemId"].ToString() + "~" + dsrRowCurr["iEntityId"].ToString();
                        break;
                    case cStat2_EntityType_e.ByPayClientId_AllClients:
                        sKey = dsrRowCurr["iItemId"].ToString() + "~" + dsrRowCurr["iEntityId"].ToString();
                        break;
                    case cStat2_EntityType_e.ByOrder:
                        sKey = dsrRowCurr["iItemId"].ToString() + "~" + dsrRowCurr["iEntityId"].ToString();
                        break;
                    case cStat2_EntityType_e.ByCustom1:
                        sKey = dsrRowCurr["iItemId"].ToString() + "~" + dsrRowCurr["iEntityId"].ToString();
                        break;
                    case cStat2_EntityType_e.ByCompany:
                        sKey = dsrRowCurr["iItemId"].ToString() + "~" + dsrRowCurr["iEntityId"].ToString();
                        break;
                    case cStat2_EntityType_e.ByMonth:
                        sKey = dsrRowCurr["iEntityId"].ToString();
                        break;
                    case cStat2_EntityType_e.ByAgentOrAdvertiser:
                        sKey = dsrRowCurr["iAgentId"].ToString();
                        break;
                    case cStat2_EntityType_e.ByPriceLevel:
                        sKey= dsrRowCurr["iRefType"].ToString() + "~" + dsrRowCurr["iValue"].ToString();
                        break;
                    case cStat2_EntityType_e.ByExtraId:
                        sKey = dsrRowCurr["iItemId"].ToString() + "~" + dsrRowCurr["iRefType"].ToString() + "~" + dsrRowCurr["iValue"].ToString();
                        break;

                }

                // Zero rather than DBNull, so a current row with no previous match still converts
                // cleanly in the diff loop. It then falls into the prev = 0 branch: 100 if the
                // current value is nonzero, else 0.
                dsRpt.Tables[0].Rows[i]["iQty_Prev"] = 0;
                dsRpt.Tables[0].Rows[i]["iQtyBeds_Prev"] = 0;
                dsRpt.Tables[0].Rows[i]["cTotalLine_Prev"] = 0;
                dsRpt.Tables[0].Rows[i]["cAgent_Prev"] = 0;
                dsRpt.Tables[0].Rows[i]["cTotalLine_Minus_cAgent_Prev"] = 0;
                dsRpt.Tables[0].Rows[i]["cTotal_Percent_Prev"] = 0;
                dsRpt.Tables[0].Rows[i]["cIncomeDivQty_Prev"] = 0;
                dsRpt.Tables[0].Rows[i]["cIncomeDivQtyBeds_Prev"] = 0;
                dsRpt.Tables[0].Rows[i]["cTotal_Discount_Prev"] = 0;
                dsRpt.Tables[0].Rows[i]["cLina_Prev"] = 0;
                dsRpt.Tables[0].Rows[i]["cExtras_Prev"] = 0;
                dsRpt.Tables[0].Rows[i]["cLina_NoCoupons_Prev"] = 0;
                dsRpt.Tables[0].Rows[i]["cLina_CouponsOnly_Prev"] = 0;
                dsRpt.Tables[0].Rows[i]["cExtras_NoCoupons_Prev"] = 0;
                dsRpt.Tables[0].Rows[i]["cExtras_CouponsOnly_Prev"] = 0;

                // Only the first current row with a given key is registered. Later current rows
                // with the same key keep 0 in every *_Prev column.
                if (!dicEntity.ContainsKey(sKey))
                {

                    dicEntity.Add(sKey, dsrRowCurr);
                 
                }
            }

            // Second pass over the previous rows. Each row is rewritten in place before it is
            // either matched or appended.
            for (int i = 0; i < dsRpt_prev.Tables[0].Rows.Count; i++)
            {
                var sKey = "";
                DataRow dsrRowPrev = dsRpt_prev.Tables[0].Rows[i];

                // Must build keys case for case like the current-period switch, otherwise rows
                // that belong together are not paired.
                switch (eEntityType)
                {
                    case cStat2_EntityType_e.ByItem:
                        sKey = dsrRowPrev["iItemId"].ToString();
                        break;
                    case cStat2_EntityType_e.ByRoomType:
                        sKey = dsrRowPrev["iSubItemId"].ToString();
                        break;
                    case cStat2_EntityType_e.ByRoomNum:
                        sKey = dsrRowPrev["iItemId"].ToString() + "~" + dsrRowPrev["iRoomId"].ToString();
                        break;
                    case cStat2_EntityType_e.ByAgent:
                        sKey = dsrRowPrev["iAgentId"].ToString();
                        break;
                    case cStat2_EntityType_e.BySalesSegment:
                        sKey = dsrRowPrev["iSalesSegment"].ToString();
                        break;
                    case cStat2_EntityType_e.ByAdvertiserId:
                        sKey = dsrRowPrev["iAdvertiserId"].ToString();
                        break;
                    case cStat2_EntityType_e.ByDeptId:
                        sKey = dsrRowPrev["iEntityId"].ToString();
                        break;
                    case cStat2_EntityType_e.ByPayClientId:
                        sKey = dsrRowPrev["iItemId"].ToString() + "~" + dsrRowPrev["iEntityId"].ToString();
                        break;
                    case cStat2_EntityType_e.ByPayClientId_AllClients:
                        sKey = dsrRowPrev["iItemId"].ToString() + "~" + dsrRowPrev["iEntityId"].ToString();
                        break;
                    case cStat2_EntityType_e.ByOrder:
                        sKey = dsrRowPrev["iItemId"].ToString() + "~" + dsrRowPrev["iEntityId"].ToString();
                        break;
                    case cStat2_EntityType_e.ByCustom1:
                        sKey = dsrRowPrev["iItemId"].ToString() + "~" + dsrRowPrev["iEntityId"].ToString();
                        break;
                    case cStat2_EntityType_e.ByCompany:
                        sKey = dsrRowPrev["iItemId"].ToString() + "~" + dsrRowPrev["iEntityId"].ToString();
                        break;
                    case cStat2_EntityType_e.ByMonth:
                        sKey = dsrRowPrev["iEntityId"].ToString();
                        break;
                    case cStat2_EntityType_e.ByAgentOrAdvertiser:
                        sKey = dsrRowPrev["iAgentId"].ToString();
                        break;
                    case cStat2_EntityType_e.ByPriceLevel:
                        sKey = dsrRowPrev["iRefType"].ToString() + "~" + dsrRowPrev["iValue"].ToString();
                        break;
                    case cStat2_EntityType_e.ByExtraId:
                        sKey = dsrRowPrev["iItemId"].ToString() + "~" + dsrRowPrev["iRefType"].ToString() + "~" + dsrRowPrev["iValue"].ToString();
                        break;
                }

                // Copies the previous measures into the row's own *_Prev columns. This has to
                // happen before the zeroing below, or the *_Prev columns would receive zeros.
                dsRpt_prev.Tables[0].Rows[i]["iQty_Prev"] = dsrRowPrev["iQty"];
                dsRpt_prev.Tables[0].Rows[i]["iQtyBeds_Prev"] = dsrRowPrev["iQtyBeds"];
                dsRpt_prev.Tables[0].Rows[i]["cTotalLine_Prev"] = dsrRowPrev["cTotalLine"];
                dsRpt_prev.Tables[0].Rows[i]["cAgent_Prev"] = dsrRowPrev["cAgent"];
                dsRpt_prev.Tables[0].Rows[i]["cTotalLine_Minus_cAgent_Prev"] = dsrRowPrev["cTotalLine_Minus_cAgent"];
                dsRpt_prev.Tables[0].Rows[i]["cTotal_Percent_Prev"] = dsrRowPrev["cTotal_Percent"];
                dsRpt_prev.Tables[0].Rows[i]["cIncomeDivQty_Prev"] = dsrRowPrev["cIncomeDivQty"];
                dsRpt_prev.Tables[0].Rows[i]["cIncomeDivQtyBeds_Prev"] = dsrRowPrev["cIncomeDivQtyBeds"];
                dsRpt_prev.Tables[0].Rows[i]["cTotal_Discount_Prev"] = dsrRowPrev["cTotal_Discount"];
                dsRpt_prev.Tables[0].Rows[i]["cLina_Prev"] = dsrRowPrev["cLina"];
                dsRpt_prev.Tables[0].Rows[i]["cExtras_Prev"] = dsrRowPrev["cExtras"];
                dsRpt_prev.Tables[0].Rows[i]["cLina_NoCoupons_Prev"] = dsrRowPrev["cLina_NoCoupons"];
                dsRpt_prev.Tables[0].Rows[i]["cLina_CouponsOnly_Prev"] = dsrRowPrev["cLina_CouponsOnly"];
                dsRpt_prev.Tables[0].Rows[i]["cExtras_NoCoupons_Prev"] = dsrRowPrev["cExtras_NoCoupons"];
                dsRpt_prev.Tables[0].Rows[i]["cExtras_CouponsOnly_Prev"] = dsrRowPrev["cExtras_CouponsOnly"];

                // Clears the current-period measures of the previous row. A row appended to dsRpt
                // from it then shows 0 for the current period, e.g. cTotalLine 500 becomes
                // cTotalLine 0 with cTotalLine_Prev 500.
                dsRpt_prev.Tables[0].Rows[i]["iQty"] = 0;
                dsRpt_prev.Tables[0].Rows[i]["iQtyBeds"] = 0;
                dsRpt_prev.Tables[0].Rows[i]["cTotalLine"] = 0;
                dsRpt_prev.Tables[0].Rows[i]["cAgent"] = 0;
                dsRpt_prev.Tables[0].Rows[i]["cTotalLine_Minus_cAgent"] = 0;
                dsRpt_prev.Tables[0].Rows[i]["cTotal_Percent"] = 0;
                dsRpt_prev.Tables[0].Rows[i]["cIncomeDivQty"] = 0;
                dsRpt_prev.Tables[0].Rows[i]["cIncomeDivQtyBeds"] = 0;
                dsRpt_prev.Tables[0].Rows[i]["cTotal_Discount"] = 0;
                dsRpt_prev.Tables[0].Rows[i]["cLina"] = 0;
                dsRpt_prev.Tables[0].Rows[i]["cExtras"] = 0;
                dsRpt_prev.Tables[0].Rows[i]["cLina_NoCoupons"] = 0;
                dsRpt_prev.Tables[0].Rows[i]["cLina_CouponsOnly"] = 0;
                dsRpt_prev.Tables[0].Rows[i]["cExtras_NoCoupons"] =0 ;
                dsRpt_prev.Tables[0].Rows[i]["cExtras_CouponsOnly"] = 0;

                // Matched key: the *_Prev values are assigned, not added. If a key registered by a
                // current row is matched by two previous rows, the later row's figures are what
                // remain.
                if (dicEntity.ContainsKey(sKey))
                {
                    var dsrRowCurr = dicEntity[sKey];
                    dsrRowCurr["iQty_Prev"] = dsrRowPrev["iQty_Prev"];
                    dsrRowCurr["iQtyBeds_Prev"] = dsrRowPrev["iQtyBeds_Prev"];
                    dsrRowCurr["cTotalLine_Prev"] = dsrRowPrev["cTotalLine_Prev"];
                    dsrRowCurr["cAgent_Prev"] = dsrRowPrev["cAgent_Prev"];
                    dsrRowCurr["cTotalLine_Minus_cAgent_Prev"] = dsrRowPrev["cTotalLine_Minus_cAgent_Prev"];
                    dsrRowCurr["cTotal_Percent_Prev"] = dsrRowPrev["cTotal_Percent_Prev"];
                    dsrRowCurr["cIncomeDivQty_Prev"] = dsrRowPrev["cIncomeDivQty_Prev"];
                    dsrRowCurr["cIncomeDivQtyBeds_Prev"] = dsrRowPrev["cIncomeDivQtyBeds_Prev"];
                    dsrRowCurr["cTotal_Discount_Prev"] = dsrRowPrev["cTotal_Discount_Prev"];
                    dsrRowCurr["cLina_Prev"] = dsrRowPrev["cLina_Prev"];
                    dsrRowCurr["cExtras_Prev"] = dsrRowPrev["cExtras_Prev"];
                    dsrRowCurr["cLina_NoCoupons_Prev"] = dsrRowPrev["cLina_NoCoupons_Prev"];
                    dsrRowCurr["cLina_CouponsOnly_Prev"] = dsrRowPrev["cLina_CouponsOnly_Prev"];
                    dsrRowCurr["cExtras_NoCoupons_Prev"] = dsrRowPrev["cExtras_NoCoupons_Prev"];
                    dsrRowCurr["cExtras_CouponsOnly_Prev"] = dsrRowPrev["cExtras_CouponsOnly_Prev"];
                   
                    dicEntity[sKey] = dsrRowCurr;



                }
                else
                {
                    dicEntity.Add(sKey, dsrRowPrev);
                    // Unmatched key: Rows.Add copies the values by position into a new dsRpt row.
                    // That row carries zero current measures and the previous figures in *_Prev,
                    // so the diff loop gives it decNA wherever the previous value is nonzero.
                    dsRpt.Tables[0].Rows.Add(dsrRowPrev.ItemArray);
                }


            }

            #region Add Diff columns

            // Diff columns are added only after the merge, so rows appended from the previous
            // table get them too. All are filled in the loop below.
            dsRpt.Tables[0].Columns.Add("iQty_Diff", typeof(Int32));
            dsRpt.Tables[0].Columns.Add("iQtyBeds_Diff", typeof(Int32));
            dsRpt.Tables[0].Columns.Add("cTotalLine_Diff", typeof(decimal));
            dsRpt.Tables[0].Columns.Add("cAgent_Diff", typeof(decimal));
            dsRpt.Tables[0].Columns.Add("cTotalLine_Minus_cAgent_Diff", typeof(decimal));
            dsRpt.Tables[0].Columns.Add("cTotal_Percent_Diff", typeof(decimal));
            dsRpt.Tables[0].Columns.Add("cIncomeDivQty_Diff", typeof(decimal));
            dsRpt.Tables[0].Columns.Add("cIncomeDivQtyBeds_Diff", typeof(decimal));
            dsRpt.Tables[0].Columns.Add("cTotal_Discount_Diff", typeof(decimal));
            dsRpt.Tables[0].Columns.Add("cLina_Diff", typeof(decimal));
            dsRpt.Tables[0].Columns.Add("cExtras_Diff", typeof(decimal));
            dsRpt.Tables[0].Columns.Add("cLina_NoCoupons_Diff", typeof(decimal));
            dsRpt.Tables[0].Columns.Add("cLina_CouponsOnly_Diff", typeof(decimal));
            dsRpt.Tables[0].Columns.Add("cExtras_NoCoupons_Diff", typeof(decimal));
            dsRpt.Tables[0].Columns.Add("cExtras_CouponsOnly_Diff", typeof(decimal));
            // The two *_All_Diff columns compare the sum of the NoCoupons and CouponsOnly parts,
            // not a single stored column.
            dsRpt.Tables[0].Columns.Add("cLina_All_Diff", typeof(decimal));
            dsRpt.Tables[0].Columns.Add("cExtras_All_Diff", typeof(decimal));
            #endregion 
            // Runs over every row of dsRpt, both the original current rows and the ones appended
            // from the previous table.
            foreach (DataRow dsrRow in dsRpt.Tables[0].Rows)
            {
                decimal decCurrValue, decPrevValue,decDiff;
                decDiff =0;
                decCurrValue = Convert.ToDecimal(((DataRow)dsrRow)["iQty"]);
                decPrevValue = (Convert.ToDecimal(((DataRow)dsrRow)["iQty_Prev"]));
                // Percentage change from the previous value. With both nonzero it is
                // 100*(curr-prev)/prev, e.g. prev 120 and curr 150 give 25, while prev 80 and curr
                // 200 give 150. With a negative prev the sign flips: prev -50 and curr 50 give
                // -200. Prev nonzero with curr 0 gives decNA. Prev 0 gives 100 for any nonzero
                // curr, e.g. 0 to 40 is 100, and 0 when both are zero. Testing prev first is what
                // avoids a division by zero. The same expression repeats for each measure below.
                decDiff = ((decPrevValue != 0 ) ? ((decCurrValue != 0) ? ((100 * (decCurrValue - decPrevValue)) / (decPrevValue)) : decNA) : ((decCurrValue != 0) ? 100 : 0));
                dsrRow["iQty_Diff"] = decDiff;

                decCurrValue = Convert.ToDecimal(((DataRow)dsrRow)["iQtyBeds"]);
                decPrevValue = (Convert.ToDecimal(((DataRow)dsrRow)["iQtyBeds_Prev"]));
                decDiff = ((decPrevValue != 0) ? ((decCurrValue != 0) ? ((100 * (decCurrValue - decPrevValue)) / (decPrevValue)) : decNA) : ((decCurrValue != 0) ? 100 : 0));
                dsrRow["iQtyBeds_Diff"] = decDiff;

                decCurrValue = Convert.ToDecimal(((DataRow)dsrRow)["cTotalLine"]);
                decPrevValue = (Convert.ToDecimal(((DataRow)dsrRow)["cTotalLine_Prev"]));
                decDiff = ((decPrevValue != 0) ? ((decCurrValue != 0) ? ((100 * (decCurrValue - decPrevValue)) / (decPrevValue)) : decNA) : ((decCurrValue != 0) ? 100 : 0));
                dsrRow["cTotalLine_Diff"] = decDiff;

                decCurrValue = Convert.ToDecimal(((DataRow)dsrRow)["cAgent"]);
                decPrevValue = (Convert.ToDecimal(((DataRow)dsrRow)["cAgent_Prev"]));
                decDiff = ((decPrevValue != 0) ? ((decCurrValue != 0) ? ((100 * (decCurrValue - decPrevValue)) / (decPrevValue)) : decNA) : ((decCurrValue != 0) ? 100 : 0));
                dsrRow["cAgent_Diff"] = decDiff;

                decCurrValue = Convert.ToDecimal(((DataRow)dsrRow)["cTotalLine_Minus_cAgent"]);
                decPrevValue = (Convert.ToDecimal(((DataRow)dsrRow)["cTotalLine_Minus_cAgent_Prev"]));
                decDiff = ((decPrevValue != 0) ? ((decCurrValue != 0) ? ((100 * (decCurrValue - decPrevValue)) / (decPrevValue)) : decNA) : ((decCurrValue != 0) ? 100 : 0));
                dsrRow["cTotalLine_Minus_cAgent_Diff"] = decDiff;

                decCurrValue = Convert.ToDecimal(((DataRow)dsrRow)["cTotal_Percent"]);
                decPrevValue = (Convert.ToDecimal(((DataRow)dsrRow)["cTotal_Percent_Prev"]));
                decDiff = ((decPrevValue != 0) ? ((decCurrValue != 0) ? ((100 * (decCurrValue - decPrevValue)) / (decPrevValue)) : decNA) : ((decCurrValue != 0) ? 100 : 0));
                dsrRow["cTotal_Percent_Diff"] = decDiff;

                decCurrValue = Convert.ToDecimal(((DataRow)dsrRow)["cIncomeDivQty"]);
                decPrevValue = (Convert.ToDecimal(((DataRow)dsrRow)["cIncomeDivQty_Prev"]));
                decDiff = ((decPrevValue != 0) ? ((decCurrValue != 0) ? ((100 * (decCurrValue - decPrevValue)) / (decPrevValue)) : decNA) : ((decCurrValue != 0) ? 100 : 0));
                dsrRow["cIncomeDivQty_Diff"] = decDiff;

                decCurrValue = Convert.ToDecimal(((DataRow)dsrRow)["cIncomeDivQtyBeds"]);
                decPrevValue = (Convert.ToDecimal(((DataRow)dsrRow)["cIncomeDivQtyBeds_Prev"]));
                decDiff = ((decPrevValue != 0) ? ((decCurrValue != 0) ? ((100 * (decCurrValue - decPrevValue)) / (decPrevValue)) : decNA) : ((decCurrValue != 0) ? 100 : 0));
                dsrRow["cIncomeDivQtyBeds_Diff"] = decDiff;

                decCurrValue = Convert.ToDecimal(((DataRow)dsrRow)["cTotal_Discount"]);
                decPrevValue = (Convert.ToDecimal(((DataRow)dsrRow)["cTotal_Discount_Prev"]));
                decDiff = ((decPrevValue != 0) ? ((decCurrValue != 0) ? ((100 * (decCurrValue - decPrevValue)) / (decPrevValue)) : decNA) : ((decCurrValue != 0) ? 100 : 0));
                dsrRow["cTotal_Discount_Diff"] = decDiff;

                decCurrValue = Convert.ToDecimal(((DataRow)dsrRow)["cLina"]);
                decPrevValue = (Convert.ToDecimal(((DataRow)dsrRow)["cLina_Prev"]));
                decDiff = ((decPrevValue != 0) ? ((decCurrValue != 0) ? ((100 * (decCurrValue - decPrevValue)) / (decPrevValue)) : decNA) : ((decCurrValue != 0) ? 100 : 0));
                dsrRow["cLina_Diff"] = decDiff;

                decCurrValue = Convert.ToDecimal(((DataRow)dsrRow)["cExtras"]);
                decPrevValue = (Convert.ToDecimal(((DataRow)dsrRow)["cExtras_Prev"]));
                decDiff = ((decPrevValue != 0) ? ((decCurrValue != 0) ? ((100 * (decCurrValue - decPrevValue)) / (decPrevValue)) : decNA) : ((decCurrValue != 0) ? 100 : 0));
                dsrRow["cExtras_Diff"] = decDiff;

                decCurrValue = Convert.ToDecimal(((DataRow)dsrRow)["cLina_NoCoupons"]);
                decPrevValue = (Convert.ToDecimal(((DataRow)dsrRow)["cLina_NoCoupons_Prev"]));
                decDiff = ((decPrevValue != 0) ? ((decCurrValue != 0) ? ((100 * (decCurrValue - decPrevValue)) / (decPrevValue)) : decNA) : ((decCurrValue != 0) ? 100 : 0));
                dsrRow["cLina_NoCoupons_Diff"] = decDiff;

                decCurrValue = Convert.ToDecimal(((DataRow)dsrRow)["cLina_CouponsOnly"]);
                decPrevValue = (Convert.ToDecimal(((DataRow)dsrRow)["cLina_CouponsOnly_Prev"]));
                decDiff = ((decPrevValue != 0) ? ((decCurrValue != 0) ? ((100 * (decCurrValue - decPrevValue)) / (decPrevValue)) : decNA) : ((decCurrValue != 0) ? 100 : 0));
                dsrRow["cLina_CouponsOnly_Diff"] = decDiff;

                decCurrValue = Convert.ToDecimal(((DataRow)dsrRow)["cExtras_NoCoupons"]);
                decPrevValue = (Convert.ToDecimal(((DataRow)dsrRow)["cExtras_NoCoupons_Prev"]));
                decDiff = ((decPrevValue != 0) ? ((decCurrValue != 0) ? ((100 * (decCurrValue - decPrevValue)) / (decPrevValue)) : decNA) : ((decCurrValue != 0) ? 100 : 0));
                dsrRow["cExtras_NoCoupons_Diff"] = decDiff;

                decCurrValue = Convert.ToDecimal(((DataRow)dsrRow)["cExtras_CouponsOnly"]);
                decPrevValue = (Convert.ToDecimal(((DataRow)dsrRow)["cExtras_CouponsOnly_Prev"]));
                decDiff = ((decPrevValue != 0) ? ((decCurrValue != 0) ? ((100 * (decCurrValue - decPrevValue)) / (decPrevValue)) : decNA) : ((decCurrValue != 0) ? 100 : 0));
                dsrRow["cExtras_CouponsOnly_Diff"] = decDiff;

                // Current and previous totals are each the sum of both parts, e.g. 300+100 against
                // 250+150 gives 400 against 400, so the diff is 0.
                decCurrValue = Convert.ToDecimal(((DataRow)dsrRow)["cLina_NoCoupons"]) + Convert.ToDecimal(((DataRow)dsrRow)["cLina_CouponsOnly"]);
                decPrevValue = (Convert.ToDecimal(((DataRow)dsrRow)["cLina_NoCoupons_Prev"]) + Convert.ToDecimal(((DataRow)dsrRow)["cLina_CouponsOnly_Prev"]));
                decDiff = ((decPrevValue != 0) ? ((decCurrValue != 0) ? ((100 * (decCurrValue - decPrevValue)) / (decPrevValue)) : decNA) : ((decCurrValue != 0) ? 100 : 0));
                dsrRow["cLina_All_Diff"] = decDiff;

                // Same summed comparison for the extras columns.
                decCurrValue = Convert.ToDecimal(((DataRow)dsrRow)["cExtras_NoCoupons"]) + Convert.ToDecimal(((DataRow)dsrRow)["cExtras_CouponsOnly"]);
                decPrevValue = (Convert.ToDecimal(((DataRow)dsrRow)["cExtras_NoCoupons_Prev"]) + Convert.ToDecimal(((DataRow)dsrRow)["cExtras_CouponsOnly_Prev"]));
                decDiff = ((decPrevValue != 0) ? ((decCurrValue != 0) ? ((100 * (decCurrValue - decPrevValue)) / (decPrevValue)) : decNA) : ((decCurrValue != 0) ? 100 : 0));
                dsrRow["cExtras_All_Diff"] = decDiff;
            }
            // Returns the same dsRpt instance that was passed in, now holding the merged rows.
            // dsRpt_prev is left changed too: its current measures are zeroed and its *_Prev
            // columns are filled.
            return dsRpt;
        }

        /// <summary>
        /// Variant keyed only on iParentDeptId, with five measures. Previous figures are summed
        /// into the matching row rather than assigned, and no Diff columns are added. Any exception
        /// is caught and discarded.
        /// </summary>
        public static DataSet dsMergeForComparingPeriods_RevenueByInv2(DataSet dsRpt, DataSet dsRpt_prev)
        {
            // An exception anywhere below, such as a missing column or a *_Prev column that
            // already exists, ends the merge silently. dsRpt is then returned in whatever state it
            // had reached.
            try
            {
                // Blank and DBNull cells become "0", so the Convert.ToDecimal sums below do not
                // throw on DBNull.
                for (var i = 0; i != dsRpt.Tables[0].Rows.Count; ++i)
                {
                    var datatableRow = dsRpt.Tables[0].Rows[i];
                    for (var j = 0; j != dsRpt.Tables[0].Columns.Count; ++j)
                    {
                        var x = datatableRow[j].ToString();

                        if (string.IsNullOrEmpty(datatableRow[j].ToString()))
                        {
                            datatableRow[j] = "0";

                        }
                    }
                }

                // A failure while normalizing the previous table is ignored, and the merge goes on
                // with whatever cells were already converted.
                try
                {
                    for (var i = 0; i != dsRpt_prev.Tables[0].Rows.Count; ++i)
                    {
                        var datatableRow = dsRpt_prev.Tables[0].Rows[i];
                        for (var j = 0; j != dsRpt_prev.Tables[0].Columns.Count; ++j)
                        {
                            var x = datatableRow[j].ToString();

                            if (string.IsNullOrEmpty(datatableRow[j].ToString()))
                            {
                                datatableRow[j] = "0";

                            }
                        }
                    }
                }
                catch (Exception ex) { }
                // Maps iParentDeptId, as a string, to the row that accumulates previous-period
                // sums.
                Dictionary<string, DataRow> dicEntity = new Dictionary<string, DataRow>();

                // Same five names, in the same order, as the columns added to dsRpt_prev below, so
                // appended previous rows line up by position.
                dsRpt.Tables[0].Columns.Add("iQty_Prev", typeof(Int32));
                dsRpt.Tables[0].Columns.Add("cSumPatur_Prev", typeof(decimal));
                dsRpt.Tables[0].Columns.Add("cSumHayav_Prev", typeof(decimal));
                dsRpt.Tables[0].Columns.Add("cSumVat_Prev", typeof(decimal));
                dsRpt.Tables[0].Columns.Add("cDiscount_Prev", typeof(decimal));

                dsRpt_prev.Tables[0].Columns.Add("iQty_Prev", typeof(Int32));
                dsRpt_prev.Tables[0].Columns.Add("cSumPatur_Prev", typeof(decimal));
                dsRpt_prev.Tables[0].Columns.Add("cSumHayav_Prev", typeof(decimal));
                dsRpt_prev.Tables[0].Columns.Add("cSumVat_Prev", typeof(decimal));
                dsRpt_prev.Tables[0].Columns.Add("cDiscount_Prev", typeof(decimal));





                for (int i = 0; i < dsRpt.Tables[0].Rows.Count; i++)
                {

                    dsRpt.Tables[0].Rows[i]["iQty_Prev"] = 0;
                    dsRpt.Tables[0].Rows[i]["cSumPatur_Prev"] = 0;
                    dsRpt.Tables[0].Rows[i]["cSumHayav_Prev"] = 0;
                    dsRpt.Tables[0].Rows[i]["cSumVat_Prev"] = 0;
                    dsRpt.Tables[0].Rows[i]["cDiscount_Prev"] = 0;

                }

                // Indexes the current rows by parent department. Their *_Prev values start at 0
                // because the sums below add onto them.
                for (int i = 0; i < dsRpt.Tables[0].Rows.Count; i++)
                {

                    DataRow dsrRowCurr = dsRpt.Tables[0].Rows[i];
                    string sKey = dsrRowCurr["iParentDeptId"].ToString();



                    dsRpt.Tables[0].Rows[i]["iQty_Prev"] = 0;
                    dsRpt.Tables[0].Rows[i]["cSumPatur_Prev"] = 0;
                    dsRpt.Tables[0].Rows[i]["cSumHayav_Prev"] = 0;
                    dsRpt.Tables[0].Rows[i]["cSumVat_Prev"] = 0;
                    dsRpt.Tables[0].Rows[i]["cDiscount_Prev"] = 0;

                    // Only the first current row per parent department collects previous totals;
                    // later rows with the same key keep 0.
                    if (!dicEntity.ContainsKey(sKey))
                    {
                        dicEntity.Add(sKey, dsrRowCurr);


                    }
                }

                // Each previous row has its measures moved into *_Prev and its current measures
                // zeroed, in that order, before matching.
                for (int i = 0; i < dsRpt_prev.Tables[0].Rows.Count; i++)
                {

                    DataRow dsrRowPrev = dsRpt_prev.Tables[0].Rows[i];
                    var sKey = dsrRowPrev["iParentDeptId"].ToString();


                    dsRpt_prev.Tables[0].Rows[i]["iQty_Prev"] = dsrRowPrev["iQty"];
                    dsRpt_prev.Tables[0].Rows[i]["cSumPatur_Prev"] = dsrRowPrev["cSumPatur"];
                    dsRpt_prev.Tables[0].Rows[i]["cSumHayav_Prev"] = dsrRowPrev["cSumHayav"];
                    dsRpt_prev.Tables[0].Rows[i]["cSumVat_Prev"] = dsrRowPrev["cSumVat"];
                    dsRpt_prev.Tables[0].Rows[i]["cDiscount_Prev"] = dsrRowPrev["cDiscount"];



                    // After this the row carries only previous figures. If it is appended, it
                    // shows 0 for the current period.
                    dsRpt_prev.Tables[0].Rows[i]["iQty"] = 0;
                    dsRpt_prev.Tables[0].Rows[i]["cSumPatur"] = 0;
                    dsRpt_prev.Tables[0].Rows[i]["cSumHayav"] = 0;
                    dsRpt_prev.Tables[0].Rows[i]["cSumVat"] = 0;
                    dsRpt_prev.Tables[0].Rows[i]["cDiscount"] = 0;

                    // Matched: the values are added, so several previous rows for one department
                    // accumulate. For example, a current row for department 5 with previous rows
                    // whose cSumVat is 10 and 15 ends with cSumVat_Prev 25.
                    if (dicEntity.ContainsKey(sKey))
                    {
                        var dsrRowCurr = dicEntity[sKey];
                        dsrRowCurr["iQty_Prev"] = Convert.ToDecimal(dsrRowCurr["iQty_Prev"]) + Convert.ToDecimal(dsrRowPrev["iQty_Prev"]);
                        dsrRowCurr["cSumPatur_Prev"] = Convert.ToDecimal(dsrRowCurr["cSumPatur_Prev"]) + Convert.ToDecimal(dsrRowPrev["cSumPatur_Prev"]);
                        dsrRowCurr["cSumHayav_Prev"] = Convert.ToDecimal(dsrRowCurr["cSumHayav_Prev"]) + Convert.ToDecimal(dsrRowPrev["cSumHayav_Prev"]);
                        dsrRowCurr["cSumVat_Prev"] = Convert.ToDecimal(dsrRowCurr["cSumVat_Prev"]) + Convert.ToDecimal(dsrRowPrev["cSumVat_Prev"]);
                        dsrRowCurr["cDiscount_Prev"] = Convert.ToDecimal(dsrRowCurr["cDiscount_Prev"]) + Convert.ToDecimal(dsrRowPrev["cDiscount_Prev"]);

                        dicEntity[sKey] = dsrRowCurr;



                    }
                    else
                    {
                        // Unmatched: Rows.Add returns the new dsRpt row, and that row is
                        // registered under the key, so later previous rows for the same department
                        // add into it. For example, department 9 with iQty 3 and then 4, and no
                        // current row, gives one appended row with iQty 0 and iQty_Prev 7.
                        dicEntity.Add(sKey, dsRpt.Tables[0].Rows.Add(dsrRowPrev.ItemArray));
                    }





                }






            }
            catch (Exception ex)
            {

            }
            // Reached on success and also after a swallowed exception, so a caller cannot tell
            // from the result whether the merge completed.
            return dsRpt;
        }

    }
}
