/*
 * Builds income report datasets from detail lines. The dsIncomeDetails overloads fill in default
 * arguments and pass them down to one full overload, which loads the lines through FillStatLines,
 * stores the requested start and end dates and converts the lines with dsListToDs.
 * dsIncome_GroupBy then takes a DataView of detail lines and hands it to one builder chosen by the
 * grouping. The builders shown create one row per month, item, room type or room, add the value
 * columns and sum each line into its matching row. dsIncome_GroupBy then derives totals, per-unit
 * averages and each row's share of the grand total. The month builder reads the stored start and
 * end dates, so a details call or the date setters must run before grouping by month.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.PerformanceData;

using EZCommon;


namespace GalvaRix
{
    public partial class CStat2
    {
        /// <summary>
        /// Language given at construction; used here to translate the name of the catch-all row in
        /// room-type grouping.
        /// </summary>
        private eLang_t _eLang;
        /// <summary>
        /// Detail lines owned by this instance. The constructor creates the list empty, and Clear
        /// empties it in place rather than replacing it, so the list returned by lstDataAsIs stays
        /// the same object.
        /// </summary>
        private List<CStatLine> lstStatLines;
        /// <summary>
        /// Created inline, so the dictionary exists before the constructor body or any method runs.
        /// </summary>
        private Dictionary<string, bool> _lstClient_bClientNoVat = new Dictionary<string, bool>();
        /// <summary>
        /// Backed by _dtStart. The full dsIncomeDetails overload overwrites it on every call, and
        /// dsRptByMonth reads it to find the first month row.
        /// </summary>
        public DateTime dtStart
        {
            get { return _dtStart; }
            set { _dtStart = value; }
        }
        /// <summary>
        /// Backed by _dtEnd. dsRptByMonth treats the day before this value as the last day covered,
        /// so the month holding that day is the last month row.
        /// </summary>
        public DateTime dtEnd
        {
            get { return _dtEnd; }
            set { _dtEnd = value; }
        }
        /// <summary>
        /// Returns the live list rather than a copy, so a later Clear is visible through a
        /// reference taken earlier.
        /// </summary>
        public List<CStatLine> lstDataAsIs
        {
            get { return lstStatLines; }
        }

        /// <summary>
        /// The last grouping chosen. The constructor sets it to ByItem, and each dsIncome_GroupBy
        /// call replaces it before the builder is picked.
        /// </summary>
        private cStat2_EntityType_e eEntityType;
        private Dictionary<string, CCouponType> lstCouponTypes;
        private bool _bRptsWithNoVat;
        private Dictionary<Int16, Decimal> _lstAgentsPercent;
        /// <summary>
        /// Database access shared by the builders here: items, sub-items, rooms and translations
        /// are all read through it.
        /// </summary>
        BCDBInterface _DBInterface;
        CExchangeRates _aExchangeRates;
        private CItems _Items;
        private DateTime _dtStart;
        private DateTime _dtEnd;


        /// <summary>
        /// Empties the detail lines in place. The null check lets this run without error even when
        /// there is no list to clear.
        /// </summary>
        public void Clear()
        {
            if (lstStatLines != null)
            {
                lstStatLines.Clear();
            }
        }

        //------------
        // Methods
        //------------
        public CStat2(BCDBInterface a_DBInterface, eLang_t a_eLang)
        {
            // Starts with an empty detail list and item grouping. The exchange-rate helper is
            // built on the same database interface as this instance.
            _eLang = a_eLang;
            eEntityType = cStat2_EntityType_e.ByItem;
            lstStatLines = new List<CStatLine>();
            _DBInterface = a_DBInterface;
            _aExchangeRates = new CExchangeRates(_DBInterface);
        }


        /// <summary>
        /// Shortest overload: forwards with bRptPropOwner set to false. Each overload in this chain
        /// fixes one more argument to false or 0 until the full overload does the work.
        /// </summary>
        public DataSet dsIncomeDetails(eFillSource_t eFillSource
            , Int16 iItemId
            , Int16 iItemBranchId
            , String sRptName
            , DateTime dtStart
            , DateTime dtEnd
            , cStat2_ReportType_e eReportType
            )
        {
            return dsIncomeDetails(
                eFillSource               
                , iItemId 
                , iItemBranchId 
                , sRptName 
                , dtStart 
                , dtEnd 
                , eReportType 
                , false
                );
        }


        /// <summary>
        /// Passes the caller's time point straight to the full overload, with every flag false and
        /// the order, extra and agent ids set to 0.
        /// </summary>
        public DataSet dsIncomeDetails_WithTimePoint(eFillSource_t eFillSource
            , Int16 iItemId
            , Int16 iItemBranchId
            , String sRptName
            , DateTime dtStart
            , DateTime dtEnd
            , DateTime dtTimePoint
            , cStat2_ReportType_e eReportType
            )
        {
            return dsIncomeDetails(
                eFillSource
                , iItemId
                , iItemBranchId
                , sRptName
                , dtStart
                , dtEnd
                , dtTimePoint
                , eReportType
                , false
                , false
                , false
                , false
                , 0
                , 0
                , 0
                );

        }


        /// <summary>
        /// Forwards with bIgnoreProfitCenters set to false.
        /// </summary>
        public DataSet dsIncomeDetails(eFillSource_t eFillSource
            , Int16 iItemId
            , Int16 iItemBranchId
            , String sRptName
            , DateTime dtStart
            , DateTime dtEnd
            , cStat2_ReportType_e eReportType
            , bool bRptPropOwner
            )
        { 
            return dsIncomeDetails(
                eFillSource
                , iItemId
                , iItemBranchId
                , sRptName
                , dtStart
                , dtEnd
                , eReportType
                , bRptPropOwner
                , false
                );
        }


        /// <summary>
        /// Forwards with bIncludeCancelaed set to false.
        /// </summary>
        public DataSet dsIncomeDetails(eFillSource_t eFillSource
            , Int16 iItemId
            , Int16 iItemBranchId
            , String sRptName
            , DateTime dtStart
            , DateTime dtEnd
            , cStat2_ReportType_e eReportType
            , bool bRptPropOwner
            , bool bIgnoreProfitCenters
            )
        {
            return dsIncomeDetails(
                eFillSource
                , iItemId
                , iItemBranchId
                , sRptName
                , dtStart
                , dtEnd
                , eReportType
                , bRptPropOwner
                , bIgnoreProfitCenters
                , false
                );

        }

        /// <summary>
        /// Forwards with bByPackages set to false.
        /// </summary>
        public DataSet dsIncomeDetails(
            eFillSource_t eFillSource
            , Int16 iItemId
            , Int16 iItemBranchId
            , String sRptName
            , DateTime dtStart
            , DateTime dtEnd
            , cStat2_ReportType_e eReportType
            , bool bRptPropOwner
            , bool bIgnoreProfitCenters
            , bool bIncludeCancelaed
            )
        {
            return dsIncomeDetails(
                eFillSource                
                , iItemId         
                , iItemBranchId    
                , sRptName        
                , dtStart         
                , dtEnd           
                , eReportType              
                , bRptPropOwner            
                , bIgnoreProfitCenters     
                , bIncludeCancelaed
                , false
                );
        }

        /// <summary>
        /// Forwards with iOrderId set to 0.
        /// </summary>
        public DataSet dsIncomeDetails(
            eFillSource_t eFillSource       
            , Int16 iItemId       
            , Int16 iItemBranchId 
            , String sRptName     
            , DateTime dtStart    
            , DateTime dtEnd      
            , cStat2_ReportType_e eReportType    
            , bool bRptPropOwner         
            , bool bIgnoreProfitCenters  
            , bool bIncludeCancelaed    
            , bool bByPackages
            )
        {
            return dsIncomeDetails(
                eFillSource
                , iItemId
                , iItemBranchId
                , sRptName
                , dtStart
                , dtEnd
                , eReportType
                , bRptPropOwner
                , bIgnoreProfitCenters
                , bIncludeCancelaed
                , bByPackages
                , 0
                );
        }

        /// <summary>
        /// Forwards with iExtraId set to 0.
        /// </summary>
        public DataSet dsIncomeDetails(
            eFillSource_t eFillSource
            , Int16 iItemId
            , Int16 iItemBranchId
            , String sRptName
            , DateTime dtStart
            , DateTime dtEnd
            , cStat2_ReportType_e eReportType
            , bool bRptPropOwner
            , bool bIgnoreProfitCenters
            , bool bIncludeCancelaed
            , bool bByPackages
            , int iOrderId
            )
        {
            return dsIncomeDetails(
                eFillSource
                , iItemId
                , iItemBranchId
                , sRptName
                , dtStart
                , dtEnd
                , eReportType
                , bRptPropOwner
                , bIgnoreProfitCenters
                , bIncludeCancelaed
                , bByPackages
                , iOrderId
                , 0
            );
        }

        /// <summary>
        /// Forwards with a fixed time point parsed from a literal and with iAgentId set to 0. Only
        /// dsIncomeDetails_WithTimePoint lets a caller choose the time point.
        /// </summary>
        public DataSet dsIncomeDetails(
            eFillSource_t eFillSource
            , Int16 iItemId
            , Int16 iItemBranchId
            , String sRptName
            , DateTime dtStart
            , DateTime dtEnd
            , cStat2_ReportType_e eReportType
            , bool bRptPropOwner
            , bool bIgnoreProfitCenters
            , bool bIncludeCancelaed
            , bool bByPackages
            , int iOrderId
            , Int16 iExtraId
        )
        {
            return dsIncomeDetails(
                eFillSource
                , iItemId
                , iItemBranchId
                , sRptName
                , dtStart
                , dtEnd
                , Convert.ToDateTime("2001-01-01")
                , eReportType
                , bRptPropOwner
                , bIgnoreProfitCenters
                , bIncludeCancelaed
                , bByPackages
                , iOrderId
                , iExtraId
                , 0
            );

        }

        /// <summary>
        /// The overload every other one reaches. It fills the detail lines, stores the requested
        /// range and converts the lines to a dataset.
        /// </summary>
        public DataSet dsIncomeDetails(eFillSource_t eFillSource, 
            Int16 iItemId, 
            Int16 iItemBranchId,
            String sRptName, 
            DateTime dtStart, 
            DateTime dtEnd, 
            DateTime dtTimePoint,
            cStat2_ReportType_e eReportType,
            bool bRptPropOwner, 
            bool bIgnoreProfitCenters,
            bool bIncludeCancelaed,
            bool bByPackages,
            int iOrderId,
            Int16 iExtraId,
            Int16 iAgentId)
        {

            // FillStatLines receives dtStart and dtEnd as arguments, and it runs before the fields
            // below are updated.
            bool bRes = FillStatLines(eFillSource, 
                iItemId, 
                iItemBranchId, 
                dtStart, 
                dtEnd, 
                dtTimePoint, 
                eReportType,
                bRptPropOwner, 
                bIgnoreProfitCenters,
                bIncludeCancelaed,
                bByPackages,
                iOrderId,
                iExtraId,
                iAgentId);


            // The dates are stored even when the fill fails, so dsRptByMonth later uses the most
            // recent request, whether or not that request succeeded.
            _dtStart = dtStart;
            _dtEnd = dtEnd;
            // A failed fill returns null rather than an empty dataset, so callers must check for
            // null before using the result.
            if (!bRes)
            {
                return null;
            }

            // Converts the filled lines into the returned dataset.
            return dsListToDs();
        }

        /// <summary>
        /// Convenience overload that passes -1 as the top-level department id. Only the department
        /// builder uses that id.
        /// </summary>
        public DataSet dsIncome_GroupBy(CItem a_Item,
            bool bHeadOffice,
            Int16 iItemId,
            System.Data.DataView dv,
            cStat2_EntityType_e eByWhat
            )
        {
            Int16 iTopLevelDeptId = -1;

            return dsIncome_GroupBy(
                a_Item
                , bHeadOffice
                , iItemId
                , dv
                , eByWhat
                , iTopLevelDeptId
                );
        }

        /// <summary>
        /// Groups the detail lines in dv with one builder chosen by eByWhat. It then fills derived
        /// columns on every row: line income, extras, their sum, the sum less agent, averages per
        /// unit and per bed, and each row's percentage of the grand total.
        /// </summary>
        public DataSet dsIncome_GroupBy(CItem a_Item, 
            bool bHeadOffice, 
            Int16 iItemId,
            System.Data.DataView dv, 
            cStat2_EntityType_e eByWhat,
            Int16 iTopLevelDeptId
            )
        {
            // Stored in the field; the switch below reads the field, not the argument.
            eEntityType = eByWhat;
            
            DataSet dsResult = null;
            
            switch (eEntityType)
            {
                // ByItem and ByRoomType share one builder. The eByWhat argument tells it whether
                // its rows are items or sub-items.
                case cStat2_EntityType_e.ByItem:
                    dsResult = dsRptBySubItem(a_Item, bHeadOffice, iItemId, dv, eByWhat);
                    break;
                case cStat2_EntityType_e.ByRoomType:
                    dsResult = dsRptBySubItem(a_Item, bHeadOffice, iItemId, dv, eByWhat);
                    break;
                case cStat2_EntityType_e.ByRoomNum:
                    // The room builder falls back to room-type rows when the item has no rooms.
                    dsResult = dsRptByRoomId(a_Item, bHeadOffice, iItemId, dv);
                    break;
                case cStat2_EntityType_e.ByAgent:
                    dsResult = dsRptByAgentId(a_Item, bHeadOffice, iItemId, dv);
                    break;
                case cStat2_EntityType_e.BySalesSegment:
                    dsResult = dsRptBySalesSegment(a_Item, bHeadOffice, iItemId, dv);
                    break;
                case cStat2_EntityType_e.ByAdvertiserId:
                    dsResult = dsRptByAdvertiser(a_Item, bHeadOffice, iItemId, dv);
                    break;
                case cStat2_EntityType_e.ByDeptId:
                    dsResult = dsRptByDeptId(a_Item, bHeadOffice, iItemId, dv, iTopLevelDeptId);
                    break;
                case cStat2_EntityType_e.ByPayClientId:
                    // This flag reaches dsRptByPayClient as its last argument: false here, and
                    // true in the all-clients case below.
                    bool bByPayClientNoLines = false;
                    dsResult = dsRptByPayClient(a_Item, bHeadOffice, iItemId, dv, bByPayClientNoLines);
                    break;
                case cStat2_EntityType_e.ByPayClientId_AllClients:
                    bool bByPayClientNoLines_AllClients = true;
                    dsResult = dsRptByPayClient(a_Item, bHeadOffice, iItemId, dv, bByPayClientNoLines_AllClients);
                    break;
                case cStat2_EntityType_e.ByOrder:
                    dsResult = dsRptByOrderId(a_Item, bHeadOffice, iItemId, dv);
                    break;
                case cStat2_EntityType_e.ByCustom1:
                    dsResult = dsRptByCustom1(a_Item, bHeadOffice, iItemId, dv);
                    break;
                case cStat2_EntityType_e.ByCompany:
                    dsResult = dsRptByCompany(a_Item, bHeadOffice, iItemId, dv);
                    break;
                case cStat2_EntityType_e.ByMonth:
                    dsResult = dsRptByMonth(a_Item, bHeadOffice, iItemId, dv);
                    break;

                case cStat2_EntityType_e.ByAgentOrAdvertiser:
                    dsResult = dsRptByAgentOrAdvertiser(a_Item, bHeadOffice, iItemId, dv);
                    break;

                case cStat2_EntityType_e.ByPriceLevel:
                    dsResult = dsRptByPriceLevel(a_Item, bHeadOffice, iItemId, dv);
                    break;

                case cStat2_EntityType_e.ByExtraId:
                    dsResult = dsRptByExtraId(a_Item, bHeadOffice, iItemId, dv);
                    break;
            }
            // Default view of the builder's first table. Edits made through its DataRowView
            // objects change the underlying rows, so the derived values end up in dsResult.
            DataView dvTable = dsResult.Tables[0].DefaultView;

            // Grand total of cTotalLine, taken before the agent amount is subtracted. The second
            // pass uses it for percentages.
            decimal cTotal = 0;
            DataRowView dr;
            for (int iRow = 0; iRow < dvTable.Count; iRow++)
            {
                dr = dvTable[iRow];
                // If either part cannot be converted, cLina is set to 0 instead of stopping the
                // loop.
                try
                {
                    dr["cLina"] = Convert.ToDecimal(dr["cLina_NoCoupons"]) + Convert.ToDecimal(dr["cLina_CouponsOnly"]);
                }
                catch
                {
                    dr["cLina"] = 0;
                }

                dr["cExtras"] = Convert.ToDecimal(dr["cExtras_NoCoupons"])
                        + Convert.ToDecimal(dr["cExtras_CouponsOnly"]);

                dr["cTotalLine"] = Convert.ToDecimal(dr["cLina"])
                        + Convert.ToDecimal(dr["cExtras"]);

                // Net income after the agent amount. For example, cTotalLine 1000 and cAgent 100
                // give 900.
                dr["cTotalLine_Minus_cAgent"] = Convert.ToDecimal(dr["cTotalLine"])
                        - Convert.ToDecimal(dr["cAgent"]);

                // The per-unit average is set only when iQty is not zero, so zero-quantity rows
                // keep whatever the column already held. For example, a net of 900 over iQty 3
                // gives 300.
                if (Convert.ToDecimal(dr["iQty"]) != 0)
                {
                    dr["cIncomeDivQty"] = Convert.ToDecimal(dr["cTotalLine_Minus_cAgent"]) / Convert.ToDecimal(dr["iQty"]);
                }
                // The same zero guard applies to the per-bed average. For example, a net of 900
                // over 6 beds gives 150.
                if (Convert.ToDecimal(dr["iQtyBeds"]) != 0)
                {
                    dr["cIncomeDivQtyBeds"] = Convert.ToDecimal(dr["cTotalLine_Minus_cAgent"]) / Convert.ToDecimal(dr["iQtyBeds"]);
                }

                cTotal = cTotal + Convert.ToDecimal(dr["cTotalLine"]);
            }

            // A second pass is needed because each percentage depends on cTotal, which is complete
            // only after the first loop.
            for (int iRow = 0; iRow < dvTable.Count; iRow++)
            {
                dr = dvTable[iRow];

                // For example, rows with totals 300 and 100 make cTotal 400 and get 75 and 25. A
                // zero grand total gives 0 on every row and avoids dividing by zero.
                dr["cTotal_Percent"] = (cTotal == 0 ? 0 : 100 * Convert.ToDecimal(dr["cTotalLine"]) / cTotal);
            }

            return dsResult;
        }

        /// <summary>
        /// Builds one row per calendar month in the stored range and spreads each detail line over
        /// the months it spans. Each month's share of the line's money is set by a ratio that
        /// depends on the line source and debit type.
        /// </summary>
        private DataSet dsRptByMonth(CItem a_Item, bool bHeadOffice, Int16 iItemId, System.Data.DataView dv)
        {
            // Month keys are kept in row order, so an IndexOf result is also the row index in the
            // table.
            List<Int32> lstMyRows = new List<Int32>();
            DataSet dsLocalRpt = new DataSet();
            DataTable dtTable = new DataTable("MonthTable");

            Int32 iMonthId = 0;
            Int32 iCount = 0;
            try
            {
                dsLocalRpt.Tables.Add(dtTable);

                dtTable.Columns.Add("iEntityId", typeof(System.Int32));
                dtTable.Columns.Add("sEntityName", typeof(System.String));

                // First day of the start month.
                DateTime dtMonth = new DateTime(_dtStart.Year, _dtStart.Month, 1);
                // The last covered day is the day before _dtEnd. So an end on the first of a month
                // stops the rows at the previous month.
                DateTime dtTheEnd = _dtEnd.AddDays(-1);
                DataRow dr;
                Int32 iLoop;
                DateTime dt1, dt2, dt11, dt22;
                double dRatio;
                Int32 iNumOfMonthRows;
                // A do-while loop, so at least one month row exists even when the end is not after
                // the start.
                do
                {
                    // The key is year*100 plus month, so month 7 of year Y becomes Y*100+7. The
                    // detail loop below builds the same key to find the row.
                    iMonthId = dtMonth.Year * 100 + dtMonth.Month;
                    dr = dsLocalRpt.Tables[0].NewRow();
                    dr["iEntityId"] = iMonthId;
                    // Display label is "month/year", with the month written without a leading
                    // zero.
                    dr["sEntityName"] = String.Format("{0}/{1}", dtMonth.Month, dtMonth.Year);

                    dsLocalRpt.Tables[0].Rows.Add(dr);
                    lstMyRows.Add(iMonthId);
                    dtMonth = dtMonth.AddMonths(1);
                } while (dtMonth <= dtTheEnd);


                // If adding the value columns throws, the error is ignored and dsLocalRpt keeps
                // the table built above.
                try
                {
                    dsLocalRpt = AddColumns_To_dsGroupBy(a_Item.iItemId, dsLocalRpt, cStat2_EntityType_e.ByMonth);
                }
                catch
                {
                }

                Int32 iIndex = -1;
                iMonthId = 0;
                dRatio = 1;

                // Each line is cut into month segments. The first segment runs from the line's
                // start to the end of that month or to the line's end; each later segment covers
                // the next month.
                foreach (DataRowView drNext in dv)
                {
                    iCount++;
                    dt1 = Convert.ToDateTime(drNext["dtStart"]);
                    dt2 = Convert.ToDateTime(drNext["dtEnd"]);
                    dt11 = dt1;
                    // The first segment ends at the last day of the line's start month.
                    dt22 = new DateTime(dt1.Year, dt1.Month, DateTime.DaysInMonth(dt1.Year, dt1.Month));

                    Int32 iOrder = Convert.ToInt32(drNext["iOrderId"]);
                    do
                    {
                        // Each segment's month key. A month with no row, such as one before the
                        // report start, adds into row 0, the first month.
                        iMonthId = dt11.Year * 100 + dt11.Month;
                        iIndex = lstMyRows.IndexOf(iMonthId);
                        if (iIndex < 0)
                        {
                            iIndex = 0;
                        }
                        dr = dsLocalRpt.Tables[0].Rows[iIndex];

                        double iQty = Convert.ToInt32(drNext["iQty"]);
                        double iQtyBeds = Convert.ToInt32(drNext["iQtyBeds"]);
                        Int32 iOrderId = Convert.ToInt32(drNext["iOrderId"]);

                        // Inclusive day count: a segment from the 30th to the 31st differs by 1
                        // day, plus 1, which gives 2.
                        Int32 iNumOfNights = Convert.ToInt32(((dt2 > dt22 ? dt22 : dt2) - dt11).Days) + 1;
                        Int16 iLineSource = Convert.ToInt16(drNext["iLineSource"]);
                        eDebitType_t eDebitType = (eDebitType_t)Convert.ToInt32(drNext["eExtraDebitType"]);

                        // The ratio sets how much of the line's money goes to this segment. For
                        // this debit type it is the segment's nights over the line's iQty; iQty is
                        // a double, so the division keeps fractions.
                        if (iLineSource == (int)eLineSource_t.OrderItem && eDebitType == eDebitType_t.HalfRateFirstNight)
                        {
                            dRatio = iNumOfNights / iQty;
                        }
                        else if (iLineSource == (int)eLineSource_t.OrderItem && (eDebitType == eDebitType_t.RateAll || eDebitType == eDebitType_t.HalfRateAll))
                        {
                            // The line's nights in range are shared by segment. For example, 2
                            // nights of 4 gives 0.5 to each of two segments.
                            iNumOfMonthRows = Convert.ToInt32(drNext["iNightsInRange"]);
                            dRatio = (double)iNumOfNights / (double)iNumOfMonthRows;

                        }
                        else if (iLineSource == (int)eLineSource_t.OrderItem && eDebitType == eDebitType_t.Normal)
                        {
                            dRatio = 1;
                        }
                        else if (iLineSource == (int)eLineSource_t.OrderItem)
                        {
                            // Other order-item debit types keep a ratio of 1 for every segment.
                            dRatio = 1;
                        }
                        else if (iNumOfNights < iQty && iLineSource == (int)eLineSource_t.PackageOrCoupon)
                        {
                            // Package or coupon lines are prorated only when the segment is
                            // shorter than the line's quantity. For example, 2 nights of iQty 5
                            // gives 0.4.
                            dRatio = iNumOfNights / iQty;
                        }
                        else
                        {
                            dRatio = 1;
                        }

                        // Quantity grows by the segment's nights, not by the line's iQty.
                        dr["iQty"] = Convert.ToDouble(dr["iQty"]) + iNumOfNights;
                        // Beds are scaled by the line's beds per unit. For example, iQtyBeds 6
                        // over iQty 3 is 2 per night, so 2 nights add 4.
                        dr["iQtyBeds"] = iQty == 0 ? 0 : (double)(iNumOfNights * (iQtyBeds / iQty)) + Convert.ToDouble(dr["iQtyBeds"]);

                        Decimal dCouponVal1 = Convert.ToDecimal(drNext["cLina_NoCoupons"]);
                        // Money is scaled through double and converted back to decimal before it
                        // is added.
                        dr["cLina_NoCoupons"] = Convert.ToDecimal(dr["cLina_NoCoupons"]) + Convert.ToDecimal(Convert.ToDouble(drNext["cLina_NoCoupons"]) * dRatio);
                        dr["cLina_CouponsOnly"] = Convert.ToDecimal(dr["cLina_CouponsOnly"]) + Convert.ToDecimal(Convert.ToDouble(drNext["cLina_CouponsOnly"]) * dRatio);
                        Decimal dCouponVal2 = Convert.ToDecimal(drNext["cExtras_NoCoupons"]);
                        dr["cExtras_NoCoupons"] = Convert.ToDecimal(dr["cExtras_NoCoupons"]) + Convert.ToDecimal(Convert.ToDouble(drNext["cExtras_NoCoupons"]) * dRatio);
                        dr["cExtras_CouponsOnly"] = Convert.ToDecimal(dr["cExtras_CouponsOnly"]) + Convert.ToDecimal(Convert.ToDouble(drNext["cExtras_CouponsOnly"]) * dRatio);
                        dr["cAgent"] = Convert.ToDecimal(dr["cAgent"]) + Convert.ToDecimal(Convert.ToDouble(drNext["cAgent"]) * dRatio);

                        dr["cLina_Turists"] = Convert.ToDecimal(dr["cLina_Turists"]) + Convert.ToDecimal(Convert.ToDouble(drNext["cLina_Turists"]) * dRatio);
                        dr["cExtras_Turists"] = Convert.ToDecimal(dr["cExtras_Turists"]) + Convert.ToDecimal(Convert.ToDouble(drNext["cExtras_Turists"]) * dRatio);

                        dr["cDiscount"] = Convert.ToDecimal(dr["cDiscount"]) + Convert.ToDecimal(Convert.ToDouble(drNext["cDiscount"]) * dRatio);

                        // The next segment starts the day after this one ends. It ends at the
                        // line's end if that falls in the same month, and at the last day of its
                        // month otherwise.
                        dt11 = dt22.AddDays(1);
                        dt22 = dt2;
                        if (dt11.Year != dt22.Year || dt11.Month != dt22.Month)
                        {
                            dt22 = new DateTime(dt11.Year, dt11.Month, DateTime.DaysInMonth(dt11.Year, dt11.Month));
                        }
                    } while (dt11 <= dt2);
                }

                // Walks backwards so that removing a row does not shift rows not yet checked.
                Int32 iC = 0;
                for (iLoop = dsLocalRpt.Tables[0].Rows.Count; iLoop > 0; iLoop--)
                {
                    iC = iLoop - 1;
                    dr = dsLocalRpt.Tables[0].Rows[iC];
                    // Removes rows where quantity plus the income columns sum to zero. cAgent and
                    // cDiscount are not part of this check.
                    if (Convert.ToDecimal(dr["iQty"])
                        + Convert.ToDecimal(dr["cLina_NoCoupons"])
                        + Convert.ToDecimal(dr["cLina_CouponsOnly"])
                        + Convert.ToDecimal(dr["cExtras_CouponsOnly"])
                        + Convert.ToDecimal(dr["cExtras_NoCoupons"])
                        + Convert.ToDecimal(dr["cExtras_Turists"])
                        + Convert.ToDecimal(dr["cLina_Turists"]) == 0)
                    {
                        dsLocalRpt.Tables[0].Rows.Remove(dr);
                    }
                }
            }
            catch (Exception)
            {
            }
            // Any exception inside the outer try is swallowed, so the caller gets whatever rows
            // were built up to that point.
            return dsLocalRpt;
        }

        /// <summary>
        /// Builds one row per item, or per sub-item plus a catch-all row, and sums each detail line
        /// into the row whose key matches.
        /// </summary>
        private DataSet dsRptBySubItem(CItem a_Item, bool bHeadOffice, Int16 iItemId, System.Data.DataView dv, cStat2_EntityType_e eByWhat)
        {
            DataSet dsLocalRpt = new DataSet();
            DataTable dtTable = new DataTable();
            dsLocalRpt.Tables.Add(dtTable);

            // Columns
            dtTable.Columns.Add("iItemId", typeof(System.Int32));
            // Key columns. Grouping by item reads the iItemId key; grouping by room type reads the
            // iSubItemId key.
            dtTable.Columns.Add("iSubItemId", typeof(System.Int32));
            dtTable.Columns.Add("sEntityName", typeof(System.String));

            List<Int32> lstMyRows = new List<Int32>();

            // Rows
            if (eByWhat==cStat2_EntityType_e.ByItem)
            {
                // One line per property in report
                foreach (DataRow dr in _DBInterface.dsItems(iItemId).Tables[0].Rows)
                {
                    // For item rows both id columns hold the item id.
                    DataRow drNew = dsLocalRpt.Tables[0].NewRow();
                    drNew["iItemId"] = dr["iItemId"];
                    drNew["iSubItemId"] = dr["iItemId"];
                    drNew["sEntityName"] = dr["sName"];
                    dsLocalRpt.Tables[0].Rows.Add(drNew);
                }
            }
            else
            {
                // One line per Room Type in report
                List<short> colItems = new List<short>();

                // At head office, rows are built for every item returned for a_Item except a_Item
                // itself; otherwise only a_Item is used.
                if (bHeadOffice)
                {
                    foreach (DataRow dr in _DBInterface.dsItems(a_Item.iItemId).Tables[0].Rows)
                    {
                        if (a_Item.iItemId != Convert.ToInt16(dr["iItemId"]))
                        {
                            colItems.Add(Convert.ToInt16(dr["iItemId"]));
                        }
                    }
                }
                else
                {
                    colItems.Add(a_Item.iItemId);
                }

                foreach (short iNextItem in colItems)
                {
                    // Adds one row per sub-item of each item, passing 0 as the second argument.
                    foreach (DataRow dr in _DBInterface.dsSubItems(iNextItem, 0).Tables[0].Rows)
                    {
                        DataRow drNew = dsLocalRpt.Tables[0].NewRow();
                        drNew["iItemId"] = dr["iItemId"];
                        drNew["iSubItemId"] = dr["iSubItemId"];
                        drNew["sEntityName"] = dr["sName"];
                        dsLocalRpt.Tables[0].Rows.Add(drNew);
                    }
                }

                // Catch-all row with sub-item id 0 and a translated name, added last. Lines whose
                // sub-item id is 0 land here.
                DataRow drNoRow = dsLocalRpt.Tables[0].NewRow();
                drNoRow["iItemId"] = iItemId;
                drNoRow["iSubItemId"] = 0;
                drNoRow["sEntityName"] = _DBInterface.Translate("WithNoRoom", _eLang);

                dsLocalRpt.Tables[0].Rows.Add(drNoRow);
            }

            // Keys are built parallel to row order, so an IndexOf result is the row index.
            for (int iLoop = 0; iLoop < dsLocalRpt.Tables[0].Rows.Count; iLoop++)
            {
                lstMyRows.Add(Convert.ToInt32(dsLocalRpt.Tables[0].Rows[iLoop][eByWhat == cStat2_EntityType_e.ByItem ? "iItemId": "iSubItemId"]));
            }

            try
            {
                dsLocalRpt = AddColumns_To_dsGroupBy(a_Item.iItemId, dsLocalRpt, eByWhat);
            }
            catch
            {
            }

            Int32 iIndex = -1;
            DataRow dr1;
            Int32 iSubId = 0;

            try
            {
                foreach (DataRowView dr in dv)
                {
                    dr1 = dr.Row;
                    // IndexOf returns the first match, so equal sub-item ids under different items
                    // all add into the first such row.
                    iSubId = eByWhat == cStat2_EntityType_e.ByItem ? Convert.ToInt16(dr1["iItemId"]) : Convert.ToInt32(dr1["iSubItemId"]);
                    iIndex = lstMyRows.IndexOf(iSubId);
                    // Lines whose key has no row are left out, whereas the month and room builders
                    // add them into row 0.
                    if (iIndex < 0)
                    {
                        continue;
                    }
                    dr1 = dsLocalRpt.Tables[0].Rows[iIndex];
                    // The row's item id is overwritten by each line's id, so it ends up holding
                    // the last added line's item.
                    dr1["iItemId"] = Convert.ToInt16(dr["iItemId"]);
                    dr1["iQty"] = Convert.ToDouble(dr1["iQty"]) + Convert.ToDouble(dr["iQty"]);
                    dr1["iQtyBeds"] = Convert.ToDouble(dr1["iQtyBeds"]) + Convert.ToDouble(dr["iQtyBeds"]);
                    dr1["cLina_NoCoupons"] = Convert.ToDecimal(dr1["cLina_NoCoupons"]) + Convert.ToDecimal(dr["cLina_NoCoupons"]);
                    dr1["cLina_CouponsOnly"] = Convert.ToDecimal(dr1["cLina_CouponsOnly"]) + Convert.ToDecimal(dr["cLina_CouponsOnly"]);
                    dr1["cExtras_NoCoupons"] = Convert.ToDecimal(dr1["cExtras_NoCoupons"]) + Convert.ToDecimal(dr["cExtras_NoCoupons"]);
                    dr1["cExtras_CouponsOnly"] = Convert.ToDecimal(dr1["cExtras_CouponsOnly"]) + Convert.ToDecimal(dr["cExtras_CouponsOnly"]);
                    dr1["cAgent"] = Convert.ToDecimal(dr1["cAgent"]) + Convert.ToDecimal(dr["cAgent"]);
                    dr1["cLina_Turists"] = Convert.ToDecimal(dr1["cLina_Turists"]) + Convert.ToDecimal(dr["cLina_Turists"]);
                    dr1["cExtras_Turists"] = Convert.ToDecimal(dr1["cExtras_Turists"]) + Convert.ToDecimal(dr["cExtras_Turists"]);
                    dr1["cDiscount"] = Convert.ToDecimal(dr1["cDiscount"]) + Convert.ToDecimal(dr["cDiscount"]);
                }

                Int32 iC = 0;
                Int32 iLoop = 0;
                // Walks backwards so that removals do not skip rows. Rows whose quantity and
                // income columns sum to zero are removed.
                for (iLoop = dsLocalRpt.Tables[0].Rows.Count; iLoop > 0; iLoop--)
                {
                    iC = iLoop - 1;
                    dr1 = dsLocalRpt.Tables[0].Rows[iC];
                    if (Convert.ToDecimal(dr1["iQty"])
                        + Convert.ToDecimal(dr1["cLina_NoCoupons"])
                        + Convert.ToDecimal(dr1["cLina_CouponsOnly"])
                        + Convert.ToDecimal(dr1["cExtras_CouponsOnly"])
                        + Convert.ToDecimal(dr1["cExtras_NoCoupons"])
                        + Convert.ToDecimal(dr1["cExtras_Turists"])
                        + Convert.ToDecimal(dr1["cLina_Turists"]) == 0)
                    {
                        dsLocalRpt.Tables[0].Rows.Remove(dr1);
                    }
                }
            }
            catch(Exception)
            {
            }
            // Exceptions inside the try are swallowed, so a partly summed table can be returned.
            return dsLocalRpt;
        }

        /// <summary>
        /// Builds one row per room of item iItemId and sums each detail line into the row with its
        /// room id. If the item has no rooms, it uses room-type rows instead.
        /// </summary>
        private DataSet dsRptByRoomId(CItem a_Item, bool bHeadOffice, Int16 iItemId, System.Data.DataView dv)
        {
            DataSet dsLocalRpt = new DataSet();

            // One line per room in report
            List<Int32> lstMyRows = new List<Int32>();

            // The rooms table itself becomes the report table, so its own columns stay alongside
            // the value columns.
            dsLocalRpt = _DBInterface.dsRooms(iItemId);

            // Renamed so the name column matches the other builders.
            dsLocalRpt.Tables[0].Columns["sRoomName"].ColumnName = "sEntityName";

            // No rooms: fall back to room-type grouping.
            if (dsLocalRpt.Tables[0].Rows.Count == 0)
            {
                dsLocalRpt = dsRptBySubItem(a_Item, bHeadOffice, iItemId, dv, cStat2_EntityType_e.ByRoomType);
            }
            else
            {
                try
                {
                    dsLocalRpt = AddColumns_To_dsGroupBy(a_Item.iItemId, dsLocalRpt, cStat2_EntityType_e.ByRoomNum);
                }
                catch
                {
                }

               
                DataRow dr, dr1;

                for (Int32 iLoop = 0; iLoop < dsLocalRpt.Tables[0].Rows.Count; iLoop++)
                {
                    // Room keys are built in row order, so an IndexOf result is the row index.
                    lstMyRows.Add(Convert.ToInt32(dsLocalRpt.Tables[0].Rows[iLoop]["iRoomId"]));
                }

                Int32 iIndex = -1;
                Int32 iRoomId = 0;
                // This builder has no try block around its sums, so an exception here reaches the
                // caller.
                foreach (DataRowView dr2 in dv)
                {
                    dr1 = dr2.Row;
                    iRoomId = Convert.ToInt16(dr1["iRoomId"]);
                    iIndex = lstMyRows.IndexOf(iRoomId);
                    // Lines with an unknown room id add into row 0, the first room.
                    if (iIndex < 0)
                    {
                        iIndex = 0;
                    }
                    dr = dsLocalRpt.Tables[0].Rows[iIndex];
                    dr["iQty"] = Convert.ToDouble(dr["iQty"]) + Convert.ToDouble(dr1["iQty"]);
                    dr["iQtyBeds"] = Convert.ToDouble(dr["iQtyBeds"]) + Convert.ToDouble(dr1["iQtyBeds"]);
                    dr["cLina_NoCoupons"] = Convert.ToDecimal(dr["cLina_NoCoupons"]) + Convert.ToDecimal(dr1["cLina_NoCoupons"]);
                    dr["cLina_CouponsOnly"] = Convert.ToDecimal(dr["cLina_CouponsOnly"]) + Convert.ToDecimal(dr1["cLina_CouponsOnly"]);
                    dr["cExtras_NoCoupons"] = Convert.ToDecimal(dr["cExtras_NoCoupons"]) + Convert.ToDecimal(dr1["cExtras_NoCoupons"]);
                    dr["cExtras_CouponsOnly"] = Convert.ToDecimal(dr["cExtras_CouponsOnly"]) + Convert.ToDecimal(dr1["cExtras_CouponsOnly"]);
                    dr["cAgent"] = Convert.ToDecimal(dr["cAgent"]) + Convert.ToDecimal(dr1["cAgent"]);
                    dr["cLina_Turists"] = Convert.ToDecimal(dr["cLina_Turists"]) + Convert.ToDecimal(dr1["cLina_Turists"]);
                    dr["cExtras_Turists"] = Convert.ToDecimal(dr["cExtras_Turists"]) + Convert.ToDecimal(dr1["cExtras_Turists"]);
                    dr["cDiscount"] = Convert.ToDecimal(dr["cDiscount"]) + Convert.ToDecimal(dr1["cDiscount"]);
                }

                Int32 iC = 0;
                // Walks backwards and removes rows whose quantity and income columns sum to zero,
                // the same check the other builders use.
                for (Int32 iLoop = dsLocalRpt.Tables[0].Rows.Count; iLoop > 0; iLoop--)
                {
                    iC = iLoop - 1;
                    dr = dsLocalRpt.Tables[0].Rows[iC];
                    if (Convert.ToDecimal(dr["iQty"])
                        + Convert.ToDecimal(dr["cLina_NoCoupons"])
                        + Convert.ToDecimal(dr["cLina_CouponsOnly"])
                        + Convert.ToDecimal(dr["cExtras_CouponsOnly"])
                        + Convert.ToDecimal(dr["cExtras_NoCoupons"])
                        + Convert.ToDecimal(dr["cExtras_Turists"])
                        + Convert.ToDecimal(dr["cLina_Turists"]) == 0)
                    {
                        dsLocalRpt.Tables[0].Rows.Remove(dr);
                    }
                }
            }
            return dsLocalRpt;
        }
    }
}
