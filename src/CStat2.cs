/*
 * Builds ADO.NET DataSets for statistics reports in the partial class CStat2. dsListToDs turns the
 * in-memory list lstStatLines into one table named "StatTable". The columns of that table come
 * from dsAddAllColumns. For each line, dsListToDs copies the fields and works out per-row totals:
 * cLina, cExtras, cTotalLine and cTotalLine_Minus_cAgent. AddColumns_To_dsGroupBy takes a table
 * that already exists and adds quantity and money columns to it. It then appends translated
 * "without" rows for the chosen grouping and sets every row's numeric columns to 0 instead of
 * DBNull. The public FillStatLines overloads form a chain: each one adds a single default and
 * calls the next wider overload.
 */
using System;
using System.Data;
using EZCommon;

namespace GalvaRix
{
    public partial class CStat2
    {
        /// <summary>
        /// Changes table 0 of dsData in place and returns the same DataSet. Only the adds for
        /// iItemId and cAgent are guarded. Every other added column must not already be in the
        /// table, or Columns.Add throws DuplicateNameException out of the method.
        /// </summary>
        private DataSet AddColumns_To_dsGroupBy(short iItemId, DataSet dsData, cStat2_EntityType_e eByWhat)
        {
            // Records whether iItemId was already present. When it was, the existing rows keep
            // their own iItemId values, and only the rows added below get the iItemId argument.
            bool bExists = false;
            try
            {
                // Columns.Add throws when the name is already taken, so any failure here is
                // treated as "the column exists" and sets bExists in the catch.
                dsData.Tables[0].Columns.Add("iItemId", typeof(System.Int16));
            }
            catch
            {
                bExists = true;
            }
            dsData.Tables[0].Columns.Add("iQty", typeof(System.Int32));
            dsData.Tables[0].Columns.Add("iQtyBeds", typeof(System.Int32));
            dsData.Tables[0].Columns.Add("cLina_NoCoupons", typeof(System.Decimal));
            dsData.Tables[0].Columns.Add("cLina_CouponsOnly", typeof(System.Decimal));
            dsData.Tables[0].Columns.Add("cExtras_NoCoupons", typeof(System.Decimal));
            dsData.Tables[0].Columns.Add("cExtras_CouponsOnly", typeof(System.Decimal));
            // cAgent may already be in the incoming table. If the add fails, the error is
            // swallowed and the existing column keeps its own type. If that type is not Decimal,
            // the zeroing loop below leaves its values alone.
            try
            {
                dsData.Tables[0].Columns.Add("cAgent", typeof(System.Decimal));
            }
            catch 
            {
            }
            dsData.Tables[0].Columns.Add("cDiscount", typeof(System.Decimal));
            dsData.Tables[0].Columns.Add("cLina_Turists", typeof(System.Decimal));
            dsData.Tables[0].Columns.Add("cExtras_Turists", typeof(System.Decimal));
            dsData.Tables[0].Columns.Add("cLina", typeof(System.Decimal));
            dsData.Tables[0].Columns.Add("cExtras", typeof(System.Decimal));
            dsData.Tables[0].Columns.Add("cTotalLine", typeof(System.Decimal));
            dsData.Tables[0].Columns.Add("cTotalLine_Minus_cAgent", typeof(System.Decimal));
            dsData.Tables[0].Columns.Add("cTotal_Percent", typeof(System.Decimal));
            dsData.Tables[0].Columns.Add("cIncomeDivQty", typeof(System.Decimal));
            dsData.Tables[0].Columns.Add("cIncomeDivQtyBeds", typeof(System.Decimal));
            dsData.Tables[0].Columns.Add("cTotal_Discount", typeof(System.Decimal));
            DataRow newDataRow;
            // Each case appends one or more rows that stand for "no entity", with a key of 0 (or
            // -1 for price level). Their sEntityName is built from words translated for _eLang.
            // Any other eByWhat value adds no row. Rows added here are also reached by the zeroing
            // loop at the end.
            switch (eByWhat)
            {
                // In this case and the next three, the key and name assignments have no guard. If
                // iRoomId, iAgentId, iSalesSegment, iAdvertiserId or sEntityName is missing, the
                // DataRow indexer throws ArgumentException out of the method.
                case cStat2_EntityType_e.ByRoomNum:
                    newDataRow = dsData.Tables[0].NewRow();
                    newDataRow["iItemId"] = iItemId;
                    newDataRow["iRoomId"] = 0;
                    newDataRow["sEntityName"] = _DBInterface.Translate("Without", _eLang) + " " + _DBInterface.Translate("Room", _eLang);
                    dsData.Tables[0].Rows.Add(newDataRow);
                    break;
                case cStat2_EntityType_e.ByAgent:
                    newDataRow = dsData.Tables[0].NewRow();
                    newDataRow["iItemId"] = iItemId;
                    newDataRow["iAgentId"] = 0;
                    newDataRow["sEntityName"] = _DBInterface.Translate("Without", _eLang) + " " + _DBInterface.Translate("Agent", _eLang);
                    dsData.Tables[0].Rows.Add(newDataRow);
                    break;
                case cStat2_EntityType_e.BySalesSegment:
                    newDataRow = dsData.Tables[0].NewRow();
                    newDataRow["iItemId"] = iItemId;
                    newDataRow["iSalesSegment"] = 0;
                    newDataRow["sEntityName"] = _DBInterface.Translate("Without", _eLang) + " " + _DBInterface.Translate("SalesSegment", _eLang);
                    dsData.Tables[0].Rows.Add(newDataRow);
                    break;
                case cStat2_EntityType_e.ByAdvertiserId:
                    newDataRow = dsData.Tables[0].NewRow();
                    newDataRow["iItemId"] = iItemId;
                    newDataRow["iAdvertiserId"] = 0;
                    newDataRow["sEntityName"] = _DBInterface.Translate("Without", _eLang) + " " + _DBInterface.Translate("Advertisers", _eLang);
                    dsData.Tables[0].Rows.Add(newDataRow);
                    break;
                // Only an iAdvertiserId key of 0 is set here; the name joins "without agent" and
                // "without advertisers" with a slash. If any assignment or the add fails, the
                // catch drops the row silently.
                case cStat2_EntityType_e.ByAgentOrAdvertiser:
                    newDataRow = dsData.Tables[0].NewRow();
                    newDataRow["iItemId"] = iItemId;
                    try
                    {
                        newDataRow["iAdvertiserId"] = 0;
                        newDataRow["sEntityName"] = _DBInterface.Translate("Without", _eLang) + " " + _DBInterface.Translate("Agent", _eLang) + "/" + _DBInterface.Translate("Without", _eLang) + " " + _DBInterface.Translate("Advertisers", _eLang);
                        dsData.Tables[0].Rows.Add(newDataRow);
                    }
                    catch
                    {
                    }
                    break;
                // Adds up to three rows keyed by the pair iRefType and iValue: type 1 with -1 for
                // "without price level", type 1 with 254 named by the translated "Internet", and
                // type 2 with -1 for "without coupon". Each row has its own try, so a failure
                // skips only that row.
                case cStat2_EntityType_e.ByPriceLevel:
                    newDataRow = dsData.Tables[0].NewRow();
                    newDataRow["iItemId"] = iItemId;
                    try
                    {
                        newDataRow["iRefType"] = 1;
                        newDataRow["iValue"] = -1;
                        newDataRow["sEntityName"] = _DBInterface.Translate("Without", _eLang) + " " + _DBInterface.Translate("PriceLevel", _eLang);
                        dsData.Tables[0].Rows.Add(newDataRow);
                    }
                    catch
                    {
                    }
                    // NewRow gives a detached row. It joins the table only through Rows.Add, so a
                    // row whose block fails never appears in the result.
                    newDataRow = dsData.Tables[0].NewRow();
                    newDataRow["iItemId"] = iItemId;
                    try
                    {
                        newDataRow["iRefType"] = 1;
                        newDataRow["iValue"] = 254;
                        newDataRow["sEntityName"] = _DBInterface.Translate("Internet", _eLang) ;
                        dsData.Tables[0].Rows.Add(newDataRow);
                    }
                    catch
                    {
                    }
                    newDataRow = dsData.Tables[0].NewRow();
                    newDataRow["iItemId"] = iItemId;
                    try
                    {
                        newDataRow["iRefType"] = 2;
                        newDataRow["iValue"] = -1;
                        newDataRow["sEntityName"] = _DBInterface.Translate("Without", _eLang) + " " + _DBInterface.Translate("Coupon", _eLang);
                        dsData.Tables[0].Rows.Add(newDataRow);
                    }
                    catch
                    {
                    }
                    break;
            }
            // Walks every row, both incoming and added. When iItemId was just created, it writes
            // the argument into that column so incoming rows do not keep DBNull. It also sets the
            // Decimal columns and the two quantity columns to 0.
            for (int i = 0; i < dsData.Tables[0].Rows.Count; i++)
            {
                if (!bExists)
                    dsData.Tables[0].Rows[i]["iItemId"] = iItemId;
                for (int j = 0; j < dsData.Tables[0].Columns.Count; j++)
                {
                    // The Decimal test covers every decimal column of the table, not only the ones
                    // added above. Any decimal values the incoming rows already carried are
                    // overwritten: a row arriving with a Decimal cAgent of 15 leaves with 0. iQty
                    // and iQtyBeds are Int32 here, so they are matched by name instead.
                    if (dsData.Tables[0].Columns[j].DataType == typeof(System.Decimal))
                        dsData.Tables[0].Rows[i][j] = 0;
                    else if (dsData.Tables[0].Columns[j].ColumnName == "iQty" || dsData.Tables[0].Columns[j].ColumnName == "iQtyBeds")
                        dsData.Tables[0].Rows[i][j] = 0;
                }
            }
            // The DataSet returned is the same instance that was passed in, now holding the extra
            // columns and rows.
            return dsData;
        }

        /// <summary>
        /// Builds a new DataSet with one table named "StatTable" and one row per entry of
        /// lstStatLines, in list order. An empty list gives the table with all its columns and no
        /// rows.
        /// </summary>
        private DataSet dsListToDs()
        {
            DataSet dsData = new DataSet();
            System.Data.DataTable dtData = new System.Data.DataTable("StatTable");
            dsData.Tables.Add(dtData);
            // dsAddAllColumns catches its own exceptions, so this outer catch only guards the call
            // itself.
            try
            {
                dsData = dsAddAllColumns(dsData);
            }
            catch
            {
            }
            // Any exception while building or adding a row sets dsData to null. Each later pass
            // then fails on dsData.Tables inside the same try and sets null again, so one bad line
            // makes the whole method return null.
            for (int i = 0; i < lstStatLines.Count; i++)
            {
                try
                {
                    // Each value goes through the DataRow indexer, which converts it to the column
                    // type set in dsAddAllColumns. A value that cannot be converted to that type
                    // throws and falls into the catch.
                    DataRow newDataRow = dsData.Tables[0].NewRow();
                    newDataRow["iStatus"] = lstStatLines[i].iStatus;
                    newDataRow["iItemId"] = lstStatLines[i].iItemId;
                    newDataRow["iSubItemId"] = lstStatLines[i].iSubItemId;
                    newDataRow["iOrderId"] = lstStatLines[i].iOrderId;
                    newDataRow["iRoomId"] = lstStatLines[i].iRoomId;
                    newDataRow["iExtraId"] = lstStatLines[i].iExtraId;
                    newDataRow["iTotalNights"] = lstStatLines[i].iTotalNights;
                    newDataRow["iNightsInRange"] = lstStatLines[i].iNightsInRange;
                    newDataRow["cLina_NoCoupons"] = lstStatLines[i].cLina_NoCoupons;
                    newDataRow["cLina_CouponsOnly"] = lstStatLines[i].cLina_CouponsOnly;
                    // cLina is read back from the row after conversion, not from the list entry.
                    // For example, 100 without coupons plus 20 from coupons only gives cLina 120.
                    newDataRow["cLina"] = Convert.ToDecimal(newDataRow["cLina_NoCoupons"]) + Convert.ToDecimal(newDataRow["cLina_CouponsOnly"]);
                    newDataRow["cExtras_NoCoupons"] = lstStatLines[i].cExtras_NoCoupons;
                    newDataRow["cExtras_CouponsOnly"] = lstStatLines[i].cExtras_CouponsOnly;
                    newDataRow["cExtras"] = Convert.ToDecimal(newDataRow["cExtras_NoCoupons"]) + Convert.ToDecimal(newDataRow["cExtras_CouponsOnly"]);
                    newDataRow["cAgent"] = lstStatLines[i].cAgent;
                    // Continuing the example, cExtras of 30 plus 0 gives 30, so cTotalLine is 120
                    // + 30 = 150.
                    newDataRow["cTotalLine"] = Convert.ToDecimal(newDataRow["cLina"]) + Convert.ToDecimal(newDataRow["cExtras"]);
                    // With cAgent 15 the row gets 135. These derived values are written once and
                    // are not column expressions, so later edits to the source columns do not
                    // update them.
                    newDataRow["cTotalLine_Minus_cAgent"] = Convert.ToDecimal(newDataRow["cTotalLine"]) - Convert.ToDecimal(newDataRow["cAgent"]);
                    newDataRow["cLina_Turists"] = lstStatLines[i].cLina_Turists;
                    newDataRow["cExtras_Turists"] = lstStatLines[i].cExtras_Turists;
                    newDataRow["iCurrency"] = lstStatLines[i].iCurrency;
                    newDataRow["cLina_NoCoupons_ForiegnCurrency"] = lstStatLines[i].cLina_NoCoupons_ForiegnCurrency;
                    newDataRow["iReservationLineId"] = lstStatLines[i].iReservationLineId;
                    newDataRow["iAdvertiserId"] = lstStatLines[i].iAdvertiserId;
                    newDataRow["iSelfCustFld_0"] = lstStatLines[i].iSelfCustFld_0;
                    newDataRow["iSelfCustFld_1"] = lstStatLines[i].iSelfCustFld_1;
                    newDataRow["iSelfCustFld_2"] = lstStatLines[i].iSelfCustFld_2;
                    newDataRow["iPayClientId"] = lstStatLines[i].iPayClientId;
                    newDataRow["iAgentId"] = lstStatLines[i].iAgentId;
                    newDataRow["iClientId"] = lstStatLines[i].iClientId;
                    newDataRow["iRoomClientId"] = lstStatLines[i].iRoomClientId;
                    newDataRow["sClientName"] = lstStatLines[i].sClientName;
                    newDataRow["iSalesSegment"] = lstStatLines[i].iSalesSegment;
                    newDataRow["iPriceLevel"] = lstStatLines[i].iPriceLevel;
                    newDataRow["iCouponId"] = lstStatLines[i].iCouponId;
                    newDataRow["iCouponItemId"] = lstStatLines[i].iCouponItemId;
                    newDataRow["iDeptId"] = lstStatLines[i].iDeptId;
                    newDataRow["sDeptDesc"] = lstStatLines[i].sDeptDesc;
                    newDataRow["iLineSource"] = lstStatLines[i].iLineSource;
                    newDataRow["iBoardBase"] = lstStatLines[i].iBoardBase;
                    newDataRow["iQty"] = lstStatLines[i].iQty;
                    newDataRow["iQty_Childs"] = lstStatLines[i].iQty_Childs;
                    newDataRow["iQtyBeds"] = lstStatLines[i].iQtyBeds;
                    // bCoupon is stored as 1 or 0 because its column is Int16, not Boolean.
                    newDataRow["bCoupon"] = (lstStatLines[i].bCoupon ? 1 : 0);
                    newDataRow["iRoomStatus"] = lstStatLines[i].iRoomStatus;
                    newDataRow["iCompanyId"] = lstStatLines[i].iCompanyId;
                    // A quantity of exactly 0 is stored as 1, for iQty and iQtyBeds alike.
                    // Negative or fractional values pass through unchanged, and iQty_Childs is
                    // never adjusted.
                    if (Convert.ToDecimal(newDataRow["iQty"]) == 0)
                        newDataRow["iQty"] = 1;
                    if (Convert.ToDecimal(newDataRow["iQtyBeds"]) == 0)
                        newDataRow["iQtyBeds"] = 1;
                    newDataRow["dtStart"] = lstStatLines[i].dtStart;
                    newDataRow["dtEnd"] = lstStatLines[i].dtEnd;
                    newDataRow["dtStart_AsIs"] = lstStatLines[i].dtStart_AsIs;
                    newDataRow["dtEnd_AsIs"] = lstStatLines[i].dtEnd_AsIs;
                    newDataRow["cExtras_PropertyOwner"] = lstStatLines[i].cExtras_PropertyOwner;
                    newDataRow["cPropertyOwnerFixed"] = lstStatLines[i].cPropertyOwnerFixed;
                    newDataRow["cAgentFixed"] = lstStatLines[i].cAgentFixed;
                    newDataRow["cExchangeRate"] = lstStatLines[i].cExchangeRate;
                    newDataRow["iExtraId"] = lstStatLines[i].iExtraId;
                    newDataRow["iAddsLineId"] = lstStatLines[i].iAddsLineId;
                    newDataRow["sAddsRemark"] = lstStatLines[i].sAddsRemark;
                    newDataRow["cDiscount"] = lstStatLines[i].cDiscount;
                    // The enum is cast to int to match the Int32 column eExtraDebitType.
                    newDataRow["eExtraDebitType"] = (int)lstStatLines[i].eExtraDebitType;
                    dsData.Tables[0].Rows.Add(newDataRow);
                }
                catch (Exception)
                {
                    dsData = null ;
                }
            }
            // Returns null if any line failed, otherwise the filled DataSet, so callers have to
            // test for null before using Tables.
            return dsData;
        }

        /// <summary>
        /// Defines the fixed StatTable columns on table 0 and returns the same DataSet. All adds
        /// share one try, so the first failure, such as a name already present, stops the sequence
        /// and leaves the remaining columns missing. dsListToDs would then fail on the first row
        /// write to one of those columns.
        /// </summary>
        private DataSet dsAddAllColumns(DataSet dsData)
        {
            try
            {
                dsData.Tables[0].Columns.Add("iStatus", typeof(System.Int16));
                dsData.Tables[0].Columns.Add("iItemId", typeof(System.Int16));
                dsData.Tables[0].Columns.Add("iSubItemId", typeof(System.Int32));
                dsData.Tables[0].Columns.Add("iOrderId", typeof(System.Int32));
                dsData.Tables[0].Columns.Add("iRoomId", typeof(System.Int16));
                dsData.Tables[0].Columns.Add("iExtraId", typeof(System.Int16));
                dsData.Tables[0].Columns.Add("iAddsLineId", typeof(System.Int32));
                dsData.Tables[0].Columns.Add("sAddsRemark", typeof(System.String));

                dsData.Tables[0].Columns.Add("iResLineId", typeof(System.Int16));
                dsData.Tables[0].Columns.Add("iTotalNights", typeof(System.Int16));
                dsData.Tables[0].Columns.Add("iNightsInRange", typeof(System.Int16));
                dsData.Tables[0].Columns.Add("cLina_NoCoupons", typeof(System.Decimal));
                dsData.Tables[0].Columns.Add("cLina_CouponsOnly", typeof(System.Decimal));
                dsData.Tables[0].Columns.Add("cExtras_NoCoupons", typeof(System.Decimal));
                dsData.Tables[0].Columns.Add("cExtras_CouponsOnly", typeof(System.Decimal));
                dsData.Tables[0].Columns.Add("cAgent", typeof(System.Decimal));
                dsData.Tables[0].Columns.Add("cLina_Turists", typeof(System.Decimal));
                dsData.Tables[0].Columns.Add("cExtras_Turists", typeof(System.Decimal));
                dsData.Tables[0].Columns.Add("iCurrency", typeof(System.Int16));
                dsData.Tables[0].Columns.Add("cLina_NoCoupons_ForiegnCurrency", typeof(System.Decimal));
                dsData.Tables[0].Columns.Add("iReservationLineId", typeof(System.Int32));
                dsData.Tables[0].Columns.Add("iAdvertiserId", typeof(System.Int16));
                dsData.Tables[0].Columns.Add("iSelfCustFld_0", typeof(System.Int32));
                dsData.Tables[0].Columns.Add("iSelfCustFld_1", typeof(System.Int32));
                dsData.Tables[0].Columns.Add("iSelfCustFld_2", typeof(System.Int32));
                dsData.Tables[0].Columns.Add("iPayClientId", typeof(System.Int32));
                dsData.Tables[0].Columns.Add("iClientId", typeof(System.Int32));
                dsData.Tables[0].Columns.Add("iRoomClientId", typeof(System.Int32));
                dsData.Tables[0].Columns.Add("iAgentId", typeof(System.Int32));
                dsData.Tables[0].Columns.Add("sClientName", typeof(System.String));
                dsData.Tables[0].Columns.Add("iSalesSegment", typeof(System.Int16));
                dsData.Tables[0].Columns.Add("iPriceLevel", typeof(System.Int16));
                dsData.Tables[0].Columns.Add("iCouponId", typeof(System.Int16));
                dsData.Tables[0].Columns.Add("iCouponItemId", typeof(System.Int16));
                dsData.Tables[0].Columns.Add("sDeptDesc", typeof(System.String));
                dsData.Tables[0].Columns.Add("iDeptId", typeof(System.Int16));
                dsData.Tables[0].Columns.Add("iLineSource", typeof(System.Int16));
                dsData.Tables[0].Columns.Add("iBoardBase", typeof(System.Int16));
                // The quantity columns are Double here, while AddColumns_To_dsGroupBy adds iQty
                // and iQtyBeds as Int32.
                dsData.Tables[0].Columns.Add("iQty", typeof(System.Double));
                dsData.Tables[0].Columns.Add("iQty_Childs", typeof(System.Double));
                dsData.Tables[0].Columns.Add("iQtyBeds", typeof(System.Double));
                dsData.Tables[0].Columns.Add("bCoupon", typeof(System.Int16));
                dsData.Tables[0].Columns.Add("iRoomStatus", typeof(System.Int16));
                dsData.Tables[0].Columns.Add("cLina", typeof(System.Decimal));
                dsData.Tables[0].Columns.Add("cExtras", typeof(System.Decimal));
                dsData.Tables[0].Columns.Add("cTotalLine", typeof(System.Decimal));
                dsData.Tables[0].Columns.Add("cTotalLine_Minus_cAgent", typeof(System.Decimal));
                dsData.Tables[0].Columns.Add("iCompanyId", typeof(System.Int32));
                dsData.Tables[0].Columns.Add("dtStart", typeof(System.DateTime));
                dsData.Tables[0].Columns.Add("dtEnd", typeof(System.DateTime));
                dsData.Tables[0].Columns.Add("dtStart_AsIs", typeof(System.DateTime));
                dsData.Tables[0].Columns.Add("dtEnd_AsIs", typeof(System.DateTime));
                dsData.Tables[0].Columns.Add("cExtras_PropertyOwner", typeof(System.Decimal));
                dsData.Tables[0].Columns.Add("cExchangeRate", typeof(System.Decimal));
                dsData.Tables[0].Columns.Add("cPropertyOwnerFixed", typeof(System.Decimal));
                dsData.Tables[0].Columns.Add("cAgentFixed", typeof(System.Decimal));
                dsData.Tables[0].Columns.Add("cDiscount", typeof(System.Decimal));
                dsData.Tables[0].Columns.Add("eExtraDebitType", typeof(System.Int32));
            }
            catch
            {
            }
            return dsData;
        }

        /// <summary>
        /// Each FillStatLines overload fills in exactly one argument and forwards to the next wider
        /// one. This one passes false for bIncludeCancelaed.
        /// </summary>
        public bool FillStatLines(eFillSource_t eFillSource, Int16 a_iItemId, Int16 a_iItemBranchId, DateTime _dtStart, DateTime _dtEnd, EZCommon.cStat2_ReportType_e eReportType, bool bRptPropOwner, bool bIgnoreProfitCenters)
        {
            bool bGetCanceled = false;
            return FillStatLines(eFillSource, a_iItemId, a_iItemBranchId, _dtStart, _dtEnd, eReportType, bRptPropOwner, bIgnoreProfitCenters, bGetCanceled);
        }
        /// <summary>
        /// Passes false for bByPackages and forwards to the next overload.
        /// </summary>
        public bool FillStatLines(eFillSource_t eFillSource, Int16 a_iItemId, Int16 a_iItemBranchId, DateTime _dtStart, DateTime _dtEnd, EZCommon.cStat2_ReportType_e eReportType, bool bRptPropOwner, bool bIgnoreProfitCenters, bool bIncludeCancelaed)
        {
            bool bByPackages = false;
            return FillStatLines(eFillSource, a_iItemId, a_iItemBranchId, _dtStart, _dtEnd, eReportType, bRptPropOwner, bIgnoreProfitCenters, bIncludeCancelaed, bByPackages);
        }
        /// <summary>
        /// Passes 0 for iOrderId and forwards to the next overload.
        /// </summary>
        public bool FillStatLines(eFillSource_t eFillSource, Int16 a_iItemId, Int16 a_iItemBranchId, DateTime _dtStart, DateTime _dtEnd, EZCommon.cStat2_ReportType_e eReportType, bool bRptPropOwner, bool bIgnoreProfitCenters, bool bIncludeCancelaed, bool bByPackages)
        {
            int iOrderId = 0;
            return FillStatLines(eFillSource, a_iItemId, a_iItemBranchId, _dtStart, _dtEnd, eReportType, bRptPropOwner, bIgnoreProfitCenters, bIncludeCancelaed, bByPackages, iOrderId);

        }
        /// <summary>
        /// Passes 0 for iExtraId and forwards to the next overload.
        /// </summary>
        public bool FillStatLines(eFillSource_t eFillSource, Int16 a_iItemId, Int16 a_iItemBranchId, DateTime _dtStart, DateTime _dtEnd, EZCommon.cStat2_ReportType_e eReportType, bool bRptPropOwner, bool bIgnoreProfitCenters, bool bIncludeCancelaed, bool bByPackages, int iOrderId)
        {
            Int16 iExtraId = 0;
            return FillStatLines(eFillSource, a_iItemId, a_iItemBranchId, _dtStart, _dtEnd, eReportType, bRptPropOwner, bIgnoreProfitCenters, bIncludeCancelaed, bByPackages, iOrderId, iExtraId);
        }
        /// <summary>
        /// Passes 0 for iAgentId and forwards to the next overload.
        /// </summary>
        public bool FillStatLines(eFillSource_t eFillSource, Int16 a_iItemId, Int16 a_iItemBranchId, DateTime _dtStart, DateTime _dtEnd, EZCommon.cStat2_ReportType_e eReportType, bool bRptPropOwner, bool bIgnoreProfitCenters, bool bIncludeCancelaed, bool bByPackages, int iOrderId, Int16 iExtraId)
        {
            Int16 iAgentId = 0;
            return FillStatLines(eFillSource, a_iItemId, a_iItemBranchId, _dtStart, _dtEnd, eReportType, bRptPropOwner, bIgnoreProfitCenters, bIncludeCancelaed, bByPackages, iOrderId, iExtraId, iAgentId);
        }
        /// <summary>
        /// Last step of the chain. It adds a fixed void date, placed just before eReportType, and
        /// calls the overload that takes that extra DateTime.
        /// </summary>
        public bool FillStatLines(eFillSource_t eFillSource, Int16 a_iItemId, Int16 a_iItemBranchId, DateTime _dtStart, DateTime _dtEnd, EZCommon.cStat2_ReportType_e eReportType, bool bRptPropOwner, bool bIgnoreProfitCenters, bool bIncludeCancelaed, bool bByPackages, int iOrderId, Int16 iExtraId, Int16 iAgentId)
        {
            // Convert.ToDateTime parses the literal by the current culture's rules, and the result
            // is passed on as dtVoid.
            DateTime dtVoid = Convert.ToDateTime("2001-01-01");
            return FillStatLines(eFillSource, a_iItemId, a_iItemBranchId, _dtStart, _dtEnd, dtVoid, eReportType, bRptPropOwner, bIgnoreProfitCenters, bIncludeCancelaed, bByPackages, iOrderId, iExtraId, iAgentId);
        }
    }
}
