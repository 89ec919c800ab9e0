using System;
using System.Data;
using System.Linq;


using EZCommon;

namespace GalvaRix
{
    /// <summary>
    /// This is a statistics report class, based on the partial class CHotelPlus.cs.
    /// It must handle BOTH types of stats reports cs. the format used by classes.CStat:
    /// A) Per number in date-range. 
    /// B) Per number overal, i.e. not per night in range.
    /// Both types of items will have the Fields Defined in the DataSet xsd, projecting the values
    /// This class...
    /// 1) Takes all required values from the structure used in the database models
    /// 2) Converts all required values to the local currency
    /// 3) Converts all required values by profit/no profit based
    ///     on <CProcessCard> in use via USER's SECURITY,
    /// 4) Saves the values in the DataSet,
    /// 5) Returns the Stats output.
    /// </summary>
    public partial class CStat2
    {
        #region Private ----
        /// <param name="iDefaultInPriceMeal_1">+++NB: if NULL, use breakfast extra.</param>
        /// <param name="iDefaultInPriceMeal_2">+++NB: if NULL, use lunch extra.</param>
        /// <param name="iDefaultInPriceMeal_3">+++NB: if NULL, use dinner extra.</param>
        /// <param name="cVat">Extrsa vat rate</param>
        private void SaparateRoomAndMeals(
            CItem a_Item,
            ref CStatLine Line,
            Int16 iDefaultInPriceMeal_1,
            Int16 iDefaultInPriceMeal_2,
            Int16 iDefaultInPriceMeal_3,
            CExtrasList _lstExtras,
            eExtraPriceListIncVat_e eExtrasPriceListIncVat,
            bool _bRptsWithNoVat,
            decimal cVat, //+++ extras-vat-rate
            CStat2_AddsLine_AsIs L)
        {
            // A zero first meal id means no meal extras are configured, so the room line is left
            // whole and no meal lines are added.
            if (iDefaultInPriceMeal_1 == 0)
            {
                return;
            }
            // Ids fall back down the chain: lunch uses the breakfast id and dinner uses the lunch
            // id. With only the first id set, all three meal lines use the same extra.
            if (iDefaultInPriceMeal_2 == 0)
            {
                iDefaultInPriceMeal_2 = iDefaultInPriceMeal_1;
            }
            if (iDefaultInPriceMeal_3 == 0)
            {
                iDefaultInPriceMeal_3 = iDefaultInPriceMeal_2;
            }

            CStatLine _line = null;
            // All three lookups run before the board base is checked, so they happen even for
            // board bases that add no meal lines.
            var _Extra1 = _lstExtras.GetExtraBy_iExtraId(iDefaultInPriceMeal_1);
            var _Extra2 = _lstExtras.GetExtraBy_iExtraId(iDefaultInPriceMeal_2);
            var _Extra3 = _lstExtras.GetExtraBy_iExtraId(iDefaultInPriceMeal_3);

            decimal cPrice;
            // Bed and breakfast gets one line (breakfast), all inclusive gets two (breakfast,
            // dinner), and full board gets three (breakfast, lunch, dinner). Any other board base
            // adds nothing and leaves Line unchanged.
            switch (Line.iBoardBase)
            {
                case (Int16)eBoardBase_t.BedAndBreakfast:
                case (Int16)eBoardBase_t.AllInclusive:
                case (Int16)eBoardBase_t.FullBoard: // BREAKFAST
                                                    // Add for the room itself, less the lunch already added from above (by which we call "this" function):
                    _line = new CStatLine();

                    #region Copied from parent...
                    _line.iStatus = Line.iStatus;
                    _line.iItemId = Line.iItemId;
                    _line.iAddsLineId = 0; // Must be 0.
                    _line.iOrderId = Line.iOrderId;
                    // The rate stays 1 because the line is kept in a_Item's country currency, set
                    // below, not in the parent's currency.
                    _line.cExchangeRate = 1; // default
                    _line.iClientId = Line.iClientId;
                    _line.iAgentId = Line.iAgentId;
                    _line.iAdvertiserId = Line.iAdvertiserId;
                    _line.iSelfCustFld_0 = Line.iSelfCustFld_0;
                    _line.iSelfCustFld_1 = Line.iSelfCustFld_1;
                    _line.iSelfCustFld_2 = Line.iSelfCustFld_2;
                    _line.iPayClientId = Line.iPayClientId;
                    _line.iCurrency = a_Item.iCountryCurrency; // Work with Country currency
                    _line.iCompanyId = Line.iCompanyId;
                    _line.iSalesSegment = Line.iSalesSegment;
                    _line.iPriceLevel = Line.iPriceLevel;
                    _line.iReservationLineId = Line.iReservationLineId;
                    _line.iSubItemId = Line.iSubItemId;
                    _line.iRoomId = Line.iRoomId;
                    _line.iBoardBase = Line.iBoardBase;
                    _line.dtStart = Line.dtStart;
                    _line.dtEnd = Line.dtEnd;
                    _line.bCoupon = Line.bCoupon;
                    // Also set attributes listed at the top of this module:
                    _line.iLineSource = (Int16)eStatsLineSource_t.FromExtras;
                    
                    _line.iExtraId = _Extra1.iExtraId; // Ids must match
                    _line.iDeptId = _Extra1.iDeptId; // Ids must match
                    _line.sDeptDesc = _Extra1.sDesc;

                    // For example, iNightsInRange 3 with 2 adults and 1 child gives iQty =
                    // iQtyBeds = 9.
                    _line.iQty          // The "qty" is the nights in range in the line AS IS
                        = _line.iQtyBeds                // room-list keeps "qty" and "qty-beds" the same
                        = _line.iNightsInRange          // ... multiplied by the room qty in the booking line. !Never 0!
                        * Convert.ToInt32(L.iQty_Adult  // !Never 0!
                                          + L.iQty_Child);

                    cPrice = default(decimal);
                    cPrice = _Extra1.cBasePrice;
                    // Only two of the four cases change the price. With cVat 17, a NotInc price of
                    // 100 becomes 117 when the report shows vat, and an including price of 117
                    // becomes 100 when it doesn't. Otherwise the base price is used as is.
                    if (eExtrasPriceListIncVat == eExtraPriceListIncVat_e.NotInc)
                    { // If we work with no prices including vat, and UI is displaying vat, include vat:
                        if (!_bRptsWithNoVat)
                            cPrice *= (decimal.One + cVat / 100);
                    }
                    else
                    { // If we work with prices including vat, and UI is displaying no vat, dis-regard vat:
                        if (_bRptsWithNoVat)
                            cPrice /= (decimal.One + cVat / 100);
                    }

                    // The meal amount goes to the same coupon or non-coupon bucket as the parent
                    // and is taken off the parent's matching total. The parent plus its meal lines
                    // then still add up to the amount it had on entry.
                    if (Line.bCoupon)
                    {
                        _line.cExtras_CouponsOnly = Convert.ToDecimal(_line.iQty) * cPrice;
                        Line.cLina_CouponsOnly -= _line.cExtras_CouponsOnly;
                    }
                    else
                    {
                        _line.cExtras_NoCoupons = Convert.ToDecimal(_line.iQty) * cPrice;
                        Line.cLina_NoCoupons -= _line.cExtras_NoCoupons;
                    }
                    #endregion

                    // Meal lines are appended in the order breakfast, lunch, dinner, after
                    // whatever lstStatLines already holds.
                    lstStatLines.Add(_line); // Add the meals as separate lines now.
                    break;

                default:
                    break;
            }

            // Only full board gets a lunch line; all inclusive skips lunch here.
            if (Line.iBoardBase == (Int16)eBoardBase_t.FullBoard)
            { // Lunch line, append:
                #region Append lunch
                _line = new CStatLine();

                #region Copied from parent...
                _line.iStatus = Line.iStatus;
                _line.iItemId = Line.iItemId;
                _line.iAddsLineId = 0; // Must be 0.
                _line.iOrderId = Line.iOrderId;
                _line.cExchangeRate = 1; // default
                _line.iClientId = Line.iClientId;
                _line.iAgentId = Line.iAgentId;
                _line.iAdvertiserId = Line.iAdvertiserId;
                _line.iSelfCustFld_0 = Line.iSelfCustFld_0;
                _line.iSelfCustFld_1 = Line.iSelfCustFld_1;
                _line.iSelfCustFld_2 = Line.iSelfCustFld_2;
                _line.iPayClientId = Line.iPayClientId;
                _line.iCurrency = a_Item.iCountryCurrency; // Work with Country currency
                _line.iCompanyId = Line.iCompanyId;
                _line.iSalesSegment = Line.iSalesSegment;
                _line.iPriceLevel = Line.iPriceLevel;
                _line.iReservationLineId = Line.iReservationLineId;
                _line.iSubItemId = Line.iSubItemId;
                _line.iRoomId = Line.iRoomId;
                _line.iBoardBase = Line.iBoardBase;
                _line.dtStart = Line.dtStart;
                _line.dtEnd = Line.dtEnd;
                _line.bCoupon = Line.bCoupon;
                // Also set attributes listed at the top of this module:
                _line.iLineSource = (Int16)eStatsLineSource_t.FromExtras;

                // Lunch uses _Extra2, which is the breakfast extra when no lunch id was given.
                _line.iExtraId = _Extra2.iExtraId; // Ids must match
                _line.iDeptId = _Extra2.iDeptId; // Ids must match
                _line.sDeptDesc = _Extra2.sDesc;

                _line.iQty          // The "qty" is the nights in range in the line AS IS
                    = _line.iQtyBeds                // room-list keeps "qty" and "qty-beds" the same
                    = _line.iNightsInRange                // ... multiplied by the room qty in the booking line. !Never 0!
                    * Convert.ToInt32(L.iQty_Adult        // !Never 0!
                                        + L.iQty_Child);

                cPrice = default(decimal);
                cPrice = _Extra2.cBasePrice;
                if (eExtrasPriceListIncVat == eExtraPriceListIncVat_e.NotInc)
                { // If we work with no prices including vat, and UI is displaying vat, include vat:
                    if (!_bRptsWithNoVat)
                        cPrice *= (decimal.One + cVat / 100);
                }
                else
                { // If we work with prices including vat, and UI is displaying no vat, dis-regard vat:
                    if (_bRptsWithNoVat)
                        cPrice /= (decimal.One + cVat / 100);
                }

                if (Line.bCoupon)
                {
                    _line.cExtras_CouponsOnly = Convert.ToDecimal(_line.iQty) * cPrice;
                    // Each meal line takes its own share off the parent, so after full board the
                    // parent total has lost breakfast, lunch and dinner.
                    Line.cLina_CouponsOnly -= _line.cExtras_CouponsOnly;
                }
                else
                {
                    _line.cExtras_NoCoupons = Convert.ToDecimal(_line.iQty) * cPrice;
                    Line.cLina_NoCoupons -= _line.cExtras_NoCoupons;
                }
                #endregion

                lstStatLines.Add(_line); // Add the meals as separate lines now.
                #endregion
            }

            switch (Line.iBoardBase)
            {
                case (Int16)eBoardBase_t.AllInclusive:
                case (Int16)eBoardBase_t.FullBoard:
                    // Dinner Line, append, add for the room itself, less the lunch already added from above (by which we call "this" function):
                    _line = new CStatLine();

                    #region Copied from parent...
                    _line.iStatus = Line.iStatus;
                    _line.iItemId = Line.iItemId;
                    _line.iAddsLineId = 0; // Must be 0.
                    _line.iOrderId = Line.iOrderId;
                    _line.cExchangeRate = 1; // default
                    _line.iClientId = Line.iClientId;
                    _line.iAgentId = Line.iAgentId;
                    _line.iAdvertiserId = Line.iAdvertiserId;
                    _line.iSelfCustFld_0 = Line.iSelfCustFld_0;
                    _line.iSelfCustFld_1 = Line.iSelfCustFld_1;
                    _line.iSelfCustFld_2 = Line.iSelfCustFld_2;
                    _line.iPayClientId = Line.iPayClientId;
                    _line.iCurrency = a_Item.iCountryCurrency; // Work with Country currency
                    _line.iCompanyId = Line.iCompanyId;
                    _line.iSalesSegment = Line.iSalesSegment;
                    _line.iPriceLevel = Line.iPriceLevel;
                    _line.iReservationLineId = Line.iReservationLineId;
                    _line.iSubItemId = Line.iSubItemId;
                    _line.iRoomId = Line.iRoomId;
                    _line.iBoardBase = Line.iBoardBase;
                    _line.dtStart = Line.dtStart;
                    _line.dtEnd = Line.dtEnd;
                    _line.bCoupon = Line.bCoupon;
                    // Also set attributes listed at the top of this module:
                    _line.iLineSource = (Int16)eStatsLineSource_t.FromExtras;

                    // Dinner uses _Extra3, which falls back to the lunch extra, then to the
                    // breakfast extra.
                    _line.iExtraId = _Extra3.iExtraId; // Ids must match
                    _line.iDeptId = _Extra3.iDeptId; // Ids must match
                    _line.sDeptDesc = _Extra3.sDesc;

                    _line.iQty          // The "qty" is the nights in range in the line AS IS
                        = _line.iQtyBeds                // room-list keeps "qty" and "qty-beds" the same
                        = _line.iNightsInRange          // ... multiplied by the room qty in the booking line. !Never 0!
                        * Convert.ToInt32(L.iQty_Adult  // !Never 0!
                                          + L.iQty_Child);

                    cPrice = default(decimal);
                    cPrice = _Extra3.cBasePrice;
                    if (eExtrasPriceListIncVat == eExtraPriceListIncVat_e.NotInc)
                    { // If we work with no prices including vat, and UI is displaying vat, include vat:
                        if (!_bRptsWithNoVat)
                            cPrice *= (decimal.One + cVat / 100);
                    }
                    else
                    { // If we work with prices including vat, and UI is displaying no vat, dis-regard vat:
                        if (_bRptsWithNoVat)
                            cPrice /= (decimal.One + cVat / 100);
                    }

                    if (Line.bCoupon)
                    {
                        _line.cExtras_CouponsOnly = Convert.ToDecimal(_line.iQty) * cPrice;
                        // As above, this subtraction is what leaves only the room part on the
                        // parent line.
                        Line.cLina_CouponsOnly -= _line.cExtras_CouponsOnly;
                    }
                    else
                    {
                        _line.cExtras_NoCoupons = Convert.ToDecimal(_line.iQty) * cPrice;
                        Line.cLina_NoCoupons -= _line.cExtras_NoCoupons;
                    }

                    #endregion

                    lstStatLines.Add(_line); // Add the meals as separate lines now.

                    break;

                default:
                    break;
            }


        }
        #endregion Private ----

        #region Public -----
        /// <summary>
        /// Exportable into a Excel report.
        /// </summary>
        /// <returns>A formatted XML to be then read by a DataSet, which is the basis for all reports in CHotelPlus.</returns>
        public string xmlIncome_Detailed(
            CItem a_Item,
            bool bHeadOffice,
            Int16 iItemId,
            string sRptName,
            DateTime dtStart,
            DateTime dtEnd,
            cStat2_EntityType_e eByWhat)
        {
            // The entity type is stored on the instance before the DataSet is built for this
            // report.
            this.eEntityType = eByWhat;

            // The details are always fetched as a user request of the nights-in-range type, and
            // only the first table's default view is grouped.
            DataSet DS = dsIncome_GroupBy(a_Item, bHeadOffice, iItemId, dsIncomeDetails(eFillSource_t.UserRequest, iItemId, 0, sRptName, dtStart, dtEnd, cStat2_ReportType_e.NightsInRange).Tables[0].DefaultView, eByWhat);

            // Write to xml string:
            string sXml = DS.GetXml();
            // Every Replace inserts directly after the opening NewDataSet tag, so later inserts
            // come before earlier ones. The final order is _eLang, cExchangeRate_2,
            // cExchangeRate_1, bHeadOffice, then sRptName. If the DataSet is not named NewDataSet,
            // none of these elements are added.
            sXml = sXml.Replace("<NewDataSet>", $"<NewDataSet><sRptName>{sRptName}</sRptName>");
            if (bHeadOffice)
            {
                // bHeadOffice appears only when true; readers must treat a missing element as
                // false, since no 0 is ever written.
                sXml = sXml.Replace("<NewDataSet>", $"<NewDataSet><bHeadOffice>1</bHeadOffice>");
            }
            // Both exchange rates are taken from _aExchangeRates, indexed by eHowLookup_t, and
            // written as their ToString() text.
            sXml = sXml.Replace("<NewDataSet>", $"<NewDataSet><cExchangeRate_1>{_aExchangeRates[(Int16)eHowLookup_t.One].ToString()}</cExchangeRate_1>");
            sXml = sXml.Replace("<NewDataSet>", $"<NewDataSet><cExchangeRate_2>{_aExchangeRates[(Int16)eHowLookup_t.Two].ToString()}</cExchangeRate_2>");
            // The language is written as the enum's name, not its numeric value.
            sXml = sXml.Replace("<NewDataSet>", $"<NewDataSet><_eLang>{_eLang.ToString()}</_eLang>");
            return sXml;
        }
        #endregion Public -----
    }
}
