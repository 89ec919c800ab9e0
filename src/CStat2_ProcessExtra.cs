/*
 * Builds one report row (CStatLine) from a single source line L, which may be a reservation (room)
 * line, an extra, or an add-on. Every row first gets the same base fields from L: identity,
 * currency, board base, custom fields and exchange rate. ReservationLine rows then count nights in
 * the report range and split the room price into non-coupon and coupon revenue. Every other source
 * splits the extra amount the same way, scaled by the profit-center share, and also computes a
 * property-owner share and a discount against the extra's list price. State shared across calls
 * includes the agent-percent and client-no-VAT caches, the class members dtStart/dtEnd,
 * _bRptsWithNoVat and _aExchangeRates. Many steps run inside empty catch blocks, so a failing read
 * leaves that field at its default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using EZCommon;

namespace GalvaRix
{
    public partial class CStat2
    {
        /// <summary>
        /// Returns a new CStatLine and never changes L. eLineSource chooses the branch:
        /// ReservationLine takes the room-price path, and every other source takes the extras path.
        /// _dtStart and _dtEnd are the report range, and _dtEnd is treated as exclusive, so the
        /// last counted day is _dtEnd minus one day. cProfitCenterPercent is a percentage such as
        /// 50, not a fraction, and it scales extra quantities and amounts.
        /// </summary>
        private CStatLine Process_Extra(eCStat3_LineSource_t eLineSource, CItem a_Item, Int16 _iItemId, DateTime _dtStart, DateTime _dtEnd, CStat2_AddsLine_AsIs L, bool bByPackage, bool bRptPropOwner, Int16 iDeptId, decimal cProfitCenterPercent, CExtra _Extra, EZCommon.cStat2_ReportType_e eReportType)
        {
            // Working amounts for this row. All of them start at zero, and each branch sets only
            // some of them. cExchangeRate stays at 1 if resolving the rate throws.
            decimal cAdds = new decimal(0.00), cOCommission = new decimal(0.00), cOPrice = new decimal(0.00), cOVat = new decimal(0.00), cVat = new decimal(0.00), cRPrice = new decimal(0.00);
            decimal cExchangeRate = new decimal(1), cMidaliaCommission = new decimal(0);
            short _iDeptId = iDeptId;
            string sKey = ""; //CLIENT NO VAT

            // _iItemId3 is 0 when the item has no chain status. In that case the status-suffix
            // lookup below reads the parent item instead of _iItemId.
            Int16 _iItemId3 = a_Item.iChainStatus == 0 ? (Int16)0 : _iItemId;
            Int16 _iChainStatus = a_Item.iChainStatus;
            Int16 _iParentItemId = a_Item.iParentItemId;
            // A null extra is replaced by a placeholder with department 0 and the description "Not
            // Exists". The department fallback further down compares sDesc with that exact text,
            // so the two strings must stay the same.
            if (_Extra == null)
            {
                _Extra = new CExtra(_DBInterface);
                _Extra.iDeptId = _Extra.iSubDeptId = 0;
                _Extra.sDesc = "Not Exists";
            }
            CStatLine oResult = new CStatLine();
            #region Base

            // The base region copies identity and audit fields from L unchanged, whatever the line
            // source.
            oResult.iItemId = L.iItemId;
            oResult.iStatus = L.iStatus;
            oResult.iOrderId = L.iOrderId;

            oResult.iLineSource = (Int16)eLineSource;

            oResult.iStatus = L.iStatus;
            oResult.iResMode = L.iResMode;

            oResult.iReservationLineId = L.iReservationLineId;

            // Sub-item and room are copied only for Extra and ReservationLine sources. The report
            // mode is copied only for Extra.
            if (eLineSource == eCStat3_LineSource_t.Extra || eLineSource == eCStat3_LineSource_t.ReservationLine)
            {
                oResult.iSubItemId = L.iSubItemId;
                oResult.iRoomId = L.iRoomId;
                if (eLineSource == eCStat3_LineSource_t.Extra)
                {
                    oResult.eCStat_ReportsMode = L.eCStat_ReportsMode;
                }
            }
            // Add-on service rows are one-day charges. Both night counts start at 1 and the extras
            // branch does not recompute them for this source, so later divisions by iTotalNights
            // stay defined.
            if (eLineSource == eCStat3_LineSource_t.AddsOnServices)
            {
                oResult.iNightsInRange = 1;
                oResult.iTotalNights = 1;
            }
            if (eLineSource == eCStat3_LineSource_t.ReservationLine)
            {
                //איזה מטבע נבחר
                oResult.iCurrency = L.iOCurrency;
                // A room id equal to the included-in-packages value labels the row as a package
                // price instead of a room. Hebrew and English use literal text; any other language
                // goes through Translate.
                if (L.iRoomId == (int)EZCommon.eExtrasSpecialValue.iIncludedInPackages)
                {
                    oResult.sDeptDesc = _eLang == EZCommon.eLang_t.Hebrew ? "מחיר חבילה" : _eLang == EZCommon.eLang_t.English ? "Package Price" : _DBInterface.Translate("Package Price", _eLang);
                }
                else
                {
                    oResult.sDeptDesc = _eLang == EZCommon.eLang_t.Hebrew ? "חדר" : _eLang == EZCommon.eLang_t.English ? "Room" : _DBInterface.Translate("Room", _eLang);
                }


                oResult.iAdults = L.iQty_Adult;
                oResult.iChilds = L.iQty_Child;
                oResult.iInfants = L.iInfants;

                oResult.sPriceExpList = L.sPriceExpList;

                // Appends an "On Request" or "Waiting" suffix to the label, based on the status
                // setting of the item chosen through _iItemId3 (the parent item when it is 0).
                if (_iItemId3 == 0)
                {
                    if (_Items[_iParentItemId].eCStatReports_Show_Line_Status == EZCommon.eCStat2_Show_Line_Status.ShowConfirmedToRequest)
                    {
                        oResult.sDeptDesc = oResult.sDeptDesc + "(" + _DBInterface.Translate("On Request", oResult.iClientId, _DBInterface.UserEzlangid) + ")";
                    }
                    else if (_Items[_iParentItemId].eCStatReports_Show_Line_Status == EZCommon.eCStat2_Show_Line_Status.ShowWaiting)
                    {
                        oResult.sDeptDesc = oResult.sDeptDesc + "(" + _DBInterface.Translate("Waiting", oResult.iClientId, _DBInterface.UserEzlangid) + ")";
                    }
                }
                else
                {
                    if (_Items[_iItemId3].eCStatReports_Show_Line_Status == EZCommon.eCStat2_Show_Line_Status.ShowConfirmedToRequest)
                    {
                        oResult.sDeptDesc = oResult.sDeptDesc + "(" + _DBInterface.Translate("On Request", oResult.iClientId, _DBInterface.UserEzlangid) + ")";
                    }
                    else if (_Items[_iItemId3].eCStatReports_Show_Line_Status == EZCommon.eCStat2_Show_Line_Status.ShowWaiting)
                    {
                        oResult.sDeptDesc = oResult.sDeptDesc + "(" + _DBInterface.Translate("Waiting", oResult.iClientId, _DBInterface.UserEzlangid) + ")";
                    }
                }

            }
            else
            {
                // Rows that are not reservation lines take the A currency from L instead of the O
                // currency.
                oResult.iCurrency = L.iACurrency;
            }
            oResult.bCoupon = L.bCoupon;
            // The getter may throw; the empty catch then leaves iRoomStatus at its default.
            try
            {
                oResult.iRoomStatus = L.iRoomStatus;
            }
            catch { }
            // Add-on services use the order's board base. Other sources prefer the room's board
            // base and fall back to the order's when the room value is 0 or reading it throws.
            if (eLineSource == eCStat3_LineSource_t.AddsOnServices)
            {
                try
                {
                    oResult.iBoardBase = L.iO_BoardBase;
                }
                catch { }
            }
            else
            {
                //נובע מסטטוס חדר .. אם לא תפוסה יטען את של ההזמנה
                Int16 i4 = 0;
                try
                {
                    i4 = L.iR_BoardBase;
                }
                catch { }
                if (i4 == 0)
                {
                    oResult.iBoardBase = L.iO_BoardBase;
                }
                else
                {
                    oResult.iBoardBase = i4;
                }
            }
            oResult.iAdvertiserId = L.iAdvertiserId;
            // Each self custom field is copied only when the item enables it (value above 0).
            // Otherwise the row keeps the default.
            if (a_Item.iUseSelfCustomField_0 > 0)
            {
                oResult.iSelfCustFld_0 = L.iSelfCustFld_0;
            }
            if (a_Item.iUseSelfCustomField_1 > 0)
            {
                oResult.iSelfCustFld_1 = L.iSelfCustFld_1;
            }
            if (a_Item.iUseSelfCustomField_2 > 0)
            {
                oResult.iSelfCustFld_2 = L.iSelfCustFld_2;
            }
            oResult.iSalesSegment = L.iSalesSegment;
            oResult.iPriceLevel = L.iPriceLevel;
            oResult.iCompanyId = L.iCompanyId;
            _iDeptId = iDeptId;
            oResult.iDeptId = _iDeptId;

            oResult.dtCreated = L.dtCreated;
            oResult.dtUpdate = L.dtUpdate;
            oResult.bPaid = L.bPaid;
            #endregion
            // Resolves the rate that converts the row's currency. A row already in the item's
            // country currency always gets 1. Otherwise L's rate is used, and 0 or 1 count as
            // unset. For example, a rate of 0 on a report that is not for a property owner tries
            // the automatic rate; if that is also 0 or 1 and the currency is 2, _aExchangeRates[2]
            // is used. Any other currency falls back to 1.
            try
            {
                decimal d = 1;
                if (oResult.iCurrency != a_Item.iCountryCurrency)
                {
                    d = L.cExchangeRate;
                    if (!bRptPropOwner)
                    {
                        if (d == 0 || d == 1)
                        {
                            //In eStat We must take the exchange rate from the invoice and the invoice from the cashbox.  
                            try
                            {
                                d = L.cExchangeRate_StatAuto;
                            }
                            catch
                            {
                            }
                        }
                    }
                    if (d == 0 || d == 1)
                    {
                        switch (oResult.iCurrency)
                        {
                            case 1:
                                d = _aExchangeRates[1];
                                break;
                            case 2:
                                d = _aExchangeRates[2];
                                break;
                            default:
                                d = 1;
                                break;
                        }
                    }
                }
                else
                {

                    d = 1;
                }

                // The rate is stored both on the row and in the local cExchangeRate, which every
                // amount below is multiplied by. If the block throws first, the local keeps its
                // initial 1.
                cExchangeRate = oResult.cExchangeRate = d;
            }
            catch
            {
            }
            // Client ids come from L for every source. They are assigned only after the label code
            // above has already read oResult.iClientId.
            oResult.iPayClientId = L.iPayClientId;
            oResult.iClientId = L.iClientId;
            oResult.iBaseClientId = L.iBaseClientId;

            // Reservation-line path. Almost all of it runs inside one try block whose empty catch
            // at the end swallows any error. The row is then returned with whatever was set before
            // the failure.
            if (eLineSource == eCStat3_LineSource_t.ReservationLine)
            {
                try
                {
                    oResult.iRoomClientId = L.R_iClientId;
                }
                catch { }

                // cODiscount is a percentage of the room price. cRDiscount is an amount, treated
                // below as the coupon-covered part of the price and added to cDiscount.
                decimal cODiscount = L.dcODiscount;
                decimal cRDiscount = L.dcRDiscount;
                try
                {
                    // Coupon ids are looked up only for coupon lines, and not when the item skips
                    // the cash box, unless this is a property-owner report. Only the first
                    // returned row is read.
                    if (oResult.bCoupon && !(a_Item.bDontInsertToCashBox == true && !bRptPropOwner))
                    {
                        DataSet dsCoupon = _DBInterface.dsResLinesLines(oResult.iItemId, oResult.iReservationLineId, (short)EZCommon.eResLinesRecordType_t.CouponRepaiedValue);
                        if (dsCoupon.Tables[0].Rows.Count > 0)
                        {
                            oResult.iCouponId = Convert.ToInt16(dsCoupon.Tables[0].Rows[0]["iValue"]);
                            oResult.iCouponItemId = Convert.ToInt16(dsCoupon.Tables[0].Rows[0]["iCouponItemId"]);
                        }
                    }

                    // dtStart and dtEnd are class members, not locals. Each call overwrites them,
                    // and after the call they hold this line's stay dates.
                    dtStart = L.R_dtStart;
                    dtEnd = L.R_dtEnd;


                    oResult.dtStart_AsIs = dtStart;
                    oResult.dtEnd_AsIs = dtEnd;

                    // Counts the nights that fall in the report. If the dates are reversed, the
                    // row gets one night on the start day. NightsInRange and Stay reports count
                    // the whole stay inclusively. Other reports clip the stay to the range: a stay
                    // on days 3–10 with a range from day 5 to exclusive day 8 gives start 5 and
                    // end 7, so 3 nights.
                    if (dtEnd < dtStart)
                    {
                        oResult.iNightsInRange = 1;
                        oResult.dtStart = dtStart;
                        oResult.dtEnd = dtStart;
                    }
                    else if (eReportType == cStat2_ReportType_e.NightsInRange || eReportType == cStat2_ReportType_e.Stay)
                    {
                        oResult.dtStart = dtStart;
                        oResult.dtEnd = dtEnd;
                        oResult.iNightsInRange = Convert.ToInt16((dtEnd - dtStart).Days + 1);
                    }
                    else
                    {
                        DateTime dtFinalStart;

                        if (dtStart < _dtStart)
                        {
                            dtFinalStart = _dtStart;
                        }
                        else
                        {
                            dtFinalStart = dtStart;
                        }

                        DateTime dtFinalEnd;
                        if (dtEnd > _dtEnd.AddDays(-1))
                        {
                            dtFinalEnd = _dtEnd.AddDays(-1);
                        }
                        else
                        {
                            dtFinalEnd = dtEnd;
                        }

                        oResult.iNightsInRange = Convert.ToInt16((dtFinalEnd - dtFinalStart).Days + 1);

                        oResult.dtStart = dtFinalStart;
                        oResult.dtEnd = dtFinalEnd;
                    }
                    // When a clipped stay lies outside the range, the count is zero or negative,
                    // so it is raised to 1.
                    if (oResult.iNightsInRange <= 0)
                    {
                        oResult.iNightsInRange = 1;
                    }
                    // iTotalNights is the inclusive length of the whole stay (days 3–10 give 8).
                    // It is the denominator of every proration below, so a result of 0 is replaced
                    // by 1.
                    TimeSpan ts4 = dtEnd - dtStart;
                    oResult.iTotalNights = Convert.ToInt16(ts4.Days + 1);
                    if (oResult.iTotalNights == 0)
                    {
                        oResult.iTotalNights = 1;
                    }

                    // iQtyBeds counts person-nights: 2 adults and 1 child over 3 nights give 9.
                    oResult.iQty = oResult.iNightsInRange;
                    oResult.iQtyBeds = (L.iQty_Adult + L.iQty_Child) * oResult.iNightsInRange;

                    // Lines flagged bOTH contribute no price, VAT or room price.
                    if (!L.bOTH)
                    {
                        cOVat = L.dcOVat;
                        cOPrice = L.dcOPrice;
                        cRPrice = L.dcRPrice;
                    }
                    else
                    {
                        cRPrice = cOVat = cOPrice = 0;
                    }
                    Int16 iAgentId_2 = 0;



                    if (((_iChainStatus & 1) > 0) && iAgentId_2 > 0)
                    {
                        cMidaliaCommission = L.cMidaliaCommission;
                    }
                    else
                    {
                        cMidaliaCommission = 0;
                    }


                    // Derives the VAT percentage from the order price and VAT amount. For a gross
                    // price, 118 with 18 VAT gives 100×18/(118−18) = 18. For a net price
                    // (bPriceWithNoVat), 100 with 18 gives 18. A zero price or zero net gives 0,
                    // and the next step then falls back to the item's configured VAT.
                    if (cOPrice == 0 || (cOPrice - cOVat) == 0)
                    {
                        cOCommission = 0;
                    }
                    else if (L.bPriceWithNoVat)
                    {
                        cOCommission = ((new decimal(100)) * cOVat) / (cOPrice);
                    }
                    else
                    {
                        cOCommission = ((new decimal(100)) * cOVat) / (cOPrice - cOVat);
                    }



                    // cOCommission holds the derived VAT percentage. Only a zero result triggers
                    // the item's fallback rate.
                    cVat = cOCommission;
                    if (System.Convert.ToDouble(cVat) == 0)
                        cVat = System.Convert.ToDecimal(_Items[L.iItemId].cVat);

                    cRPrice += cMidaliaCommission;

                    // cRPrice2 keeps the price before the percentage discount for the coupon split
                    // below. The discount then reduces the price, for example 200 less 10% gives
                    // 180.
                    decimal cRPrice2 = cRPrice;
                    cRPrice = cRPrice - ((cRPrice * cODiscount) / 100);

                    // Non-coupon revenue. A coupon line without cRDiscount contributes 0 here,
                    // because its whole price is counted as coupon revenue. Reports with VAT add
                    // VAT to net prices (100 becomes 118). The amount is then converted and
                    // prorated: 118 × 1 / 8 nights × 3 in range = 44.25.
                    if (!_bRptsWithNoVat)
                    {
                        if (oResult.bCoupon && cRDiscount == 0)
                        {
                            oResult.cLina_NoCoupons = 0;
                        }
                        else if (L.bPriceWithNoVat)
                        {
                            oResult.cLina_NoCoupons = cRPrice + ((cRPrice * cVat) / 100);
                        }
                        else if (!L.bPriceWithNoVat)
                        {
                            oResult.cLina_NoCoupons = cRPrice;
                        }

                        oResult.cLina_NoCoupons = oResult.cLina_NoCoupons * cExchangeRate;
                        oResult.cLina_NoCoupons = (oResult.cLina_NoCoupons) / oResult.iTotalNights * oResult.iNightsInRange;
                    }
                    else
                    {
                        if (oResult.bCoupon && cRDiscount == 0)
                        {
                            oResult.cLina_NoCoupons = 0;
                        }
                        else if (!L.bPriceWithNoVat)
                        {
                            oResult.cLina_NoCoupons = cRPrice / (1 + cVat / 100);
                        }
                        else if (L.bPriceWithNoVat)
                        {
                            oResult.cLina_NoCoupons = cRPrice;
                        }

                        oResult.cLina_NoCoupons = oResult.cLina_NoCoupons * cExchangeRate;
                        oResult.cLina_NoCoupons = (oResult.cLina_NoCoupons) / oResult.iTotalNights * oResult.iNightsInRange;
                    }
                    // Coupon revenue for reports with VAT. Non-coupon lines get 0. When cRDiscount
                    // is set, it (plus cMidaliaCommission) is the coupon share, with VAT added if
                    // it is net. Zeroing it afterwards means the cDiscount step at the end adds
                    // nothing for it, and the foreign-currency block below sees it as 0.
                    if (!_bRptsWithNoVat)
                    {
                        if (!oResult.bCoupon)
                        {
                            oResult.cLina_CouponsOnly = 0;
                        }
                        else if (oResult.bCoupon && cRDiscount > 0)
                        {
                            cRDiscount = cRDiscount + cMidaliaCommission;
                            if (L.bPriceWithNoVat)
                            {
                                oResult.cLina_CouponsOnly = cRDiscount + cRDiscount * cVat / 100;
                            }
                            else
                            {
                                oResult.cLina_CouponsOnly = cRDiscount;
                            }
                            cRDiscount = 0;
                        }
                        else if (oResult.bCoupon && cRDiscount == 0)
                        {
                            if (cRPrice == 0 && oResult.iCouponId > 0)
                            {
                                decimal cCouponValue = 0;
                                DataSet dsCouponType = _DBInterface.dsCouponTypes(oResult.iCouponItemId, oResult.iCouponId);

                                try
                                {
                                    cCouponValue = Convert.ToDecimal(dsCouponType.Tables[0].Rows[0]["cCouponValue"]);
                                }
                                catch
                                {
                                }
                                cRPrice = cCouponValue;
                            }

                            if (L.bPriceWithNoVat)
                            {
                                oResult.cLina_CouponsOnly = cRPrice + cRPrice * cVat / 100;
                            }
                            else
                            {
                                oResult.cLina_CouponsOnly = cRPrice;
                            }

                        }

                        // Coupon revenue is converted and prorated the same way as the non-coupon
                        // amount, so the two add up for the agent commission.
                        oResult.cLina_CouponsOnly = oResult.cLina_CouponsOnly * cExchangeRate;
                        oResult.cLina_CouponsOnly = (oResult.cLina_CouponsOnly) / oResult.iTotalNights * oResult.iNightsInRange;
                    }
                    else
                    {
                        // Coupon revenue for reports without VAT. It is built from cRPrice2 (the
                        // price before discount) and cODiscount. cRDiscount is not zeroed on this
                        // path, so it still reaches cDiscount.
                        if (!oResult.bCoupon)
                        {
                            oResult.cLina_CouponsOnly = 0;
                        }
                        else if (oResult.bCoupon && cRDiscount > 0)
                        {
                            cRDiscount = cRDiscount + cMidaliaCommission;
                            if (!L.bPriceWithNoVat)
                            {
                                oResult.cLina_CouponsOnly = cRPrice2 == 0 ? 0 : cRDiscount - ((cRDiscount * cODiscount) / 100) / cRPrice2;
                            }
                            else
                            {
                                oResult.cLina_CouponsOnly = cRDiscount - ((cRDiscount * cODiscount) / 100);
                            }
                        }
                        else if (oResult.bCoupon && cRDiscount == 0)
                        {
                            if (!L.bPriceWithNoVat)
                            {
                                oResult.cLina_CouponsOnly = cRPrice2 / (1 + cVat / 100);
                            }
                            else
                            {
                                oResult.cLina_CouponsOnly = cRPrice2 * cODiscount / 100;
                            }
                        }


                        oResult.cLina_CouponsOnly = oResult.cLina_CouponsOnly * cExchangeRate;
                        oResult.cLina_CouponsOnly = (oResult.cLina_CouponsOnly) / oResult.iTotalNights * oResult.iNightsInRange;
                    }
                    #region cLina_NoCoupons_ForiegnCurrency
                    // The same split as cLina_NoCoupons, but without the exchange rate and without
                    // proration. It stays in the line's own currency and covers the whole stay.
                    if (!_bRptsWithNoVat)
                    {
                        if (oResult.bCoupon && cRDiscount == 0)
                        {
                            oResult.cLina_NoCoupons_ForiegnCurrency = 0;
                        }
                        else if (L.bPriceWithNoVat)
                        {
                            oResult.cLina_NoCoupons_ForiegnCurrency = cRPrice + ((cRPrice * cVat) / 100);
                        }
                        else if (!L.bPriceWithNoVat)
                        {
                            oResult.cLina_NoCoupons_ForiegnCurrency = cRPrice;
                        }
                    }
                    else
                    {
                        if (oResult.bCoupon && cRDiscount == 0)
                        {
                            oResult.cLina_NoCoupons_ForiegnCurrency = 0;
                        }
                        else if (!L.bPriceWithNoVat)
                        {
                            oResult.cLina_NoCoupons_ForiegnCurrency = cRPrice / (1 + cVat / 100);
                        }
                        else if (L.bPriceWithNoVat)
                        {
                            oResult.cLina_NoCoupons_ForiegnCurrency = cRPrice;
                        }
                    }
                    #endregion


                    // Fixed property-owner and agent amounts are copied only for property-owner
                    // reports.
                    if (bRptPropOwner)
                    {
                        oResult.cPropertyOwnerFixed = L.cPropertyOwnerFixed;
                        oResult.cAgentFixed = L.cAgentFixed;
                    }


                    // The agent percentage comes from a map built once per instance, using the
                    // agent list of the parent item of the first line that needs it. Later lines
                    // reuse that map. Dictionary.Add needs unique agent ids; a repeated id throws,
                    // and the surrounding catch ends this path.
                    Int16 _iAgentId = L.iAgentId;

                    oResult.iAgentId = _iAgentId;
                    decimal cAgentPercent = 0;
                    if (_iAgentId > 0)
                    {
                        if (_lstAgentsPercent == null)
                        {
                            _lstAgentsPercent = new Dictionary<short, decimal>();
                            DataSet dsAgents = _DBInterface.dsAgents(_iParentItemId);
                            for (int i = 0; i < dsAgents.Tables[0].Rows.Count; i++)
                            {
                                EZCommon.eAgentType_t eAgentType = (EZCommon.eAgentType_t)Convert.ToInt32(dsAgents.Tables[0].Rows[i]["iAgentType"]);
                                Int16 iAgentId = Convert.ToInt16(dsAgents.Tables[0].Rows[i]["iAgentId"]);
                                decimal cAgentPerc = Convert.ToDecimal(dsAgents.Tables[0].Rows[i]["cAgent"]);
                                if (eAgentType == EZCommon.eAgentType_t.lTypePercent || eAgentType == EZCommon.eAgentType_t.ftPercent && cAgentPerc > 0)
                                {
                                    _lstAgentsPercent.Add(iAgentId, cAgentPerc);
                                }
                            }
                        }
                        // An agent missing from the map, or an agent id of 0, gives 0 percent, and
                        // the commission fields stay at their defaults.
                        if (_lstAgentsPercent.ContainsKey(Convert.ToInt16(oResult.iAgentId)))
                        {
                            cAgentPercent = _lstAgentsPercent[Convert.ToInt16(oResult.iAgentId)];
                        }
                    }
                    else
                    {
                        cAgentPercent = 0;
                    }
                    // Commission is charged on all revenue, coupon and non-coupon: 1000 at 10%
                    // gives 100. Both fields use the same formula on amounts already in the
                    // report's VAT mode.
                    if (cAgentPercent > 0)
                    {
                        oResult.cAgent = ((oResult.cLina_NoCoupons + oResult.cLina_CouponsOnly) * cAgentPercent) / Convert.ToDecimal(100);
                        oResult.cAgent_NoVat = ((oResult.cLina_NoCoupons + oResult.cLina_CouponsOnly) * cAgentPercent) / Convert.ToDecimal(100);
                    }

                    // Recovers the discount amount from the discounted price: 180 / (100 − 10) ×
                    // 10 = 20. A 100% discount divides by zero and the catch sets 0. Any
                    // cRDiscount still set is then added.
                    try
                    {
                        if (cODiscount > 0)
                        {
                            oResult.cDiscount = cRPrice / (100 - cODiscount) * cODiscount;
                        }
                        oResult.cDiscount = oResult.cDiscount + cRDiscount;
                    }
                    catch
                    {
                        oResult.cDiscount = 0;
                    }
                }
                catch { }
            }
            else
            {
                // Extras path. Quantities are doubles scaled by the profit-center share: a
                // quantity of 4 at 50% gives 2.
                oResult.dtStart = L.dtValue;

                oResult.iQty = oResult.iQtyBeds = (Convert.ToDouble(L.iQty)) * Convert.ToDouble((cProfitCenterPercent / 100));
                oResult.iQty_Childs = Convert.ToDouble(L.iQty_Child) * Convert.ToDouble((cProfitCenterPercent / 100));
                decimal cODiscount_Extra = L.dcODiscount;
                cOVat = L.dcOVat;
                cOPrice = L.dcOPrice;
                cAdds = L.cAdds;
                // Coupon data is read only for coupon lines that are not package lines, under the
                // same cash-box rule as the room path. The coupon type is found by the key
                // "itemId~couponId"; a missing key throws and the catch ignores it.
                if (oResult.bCoupon && !(a_Item.bDontInsertToCashBox == true && !bRptPropOwner))
                {
                    try
                    {
                        if (L.bIsPackageLine == false)
                        {
                            oResult.iCouponId = L.iCouponId;
                            oResult.iCouponItemId = L.iCouponItemId;
                            CCouponType objCouponType = lstCouponTypes[oResult.iCouponItemId.ToString() + "~" + oResult.iCouponId.ToString()];
                            if (objCouponType.bMultiplyQty == true && objCouponType.bMyCoupons == false && objCouponType.eCouponType == EZCommon.eCouponType_t.cct_ez)
                            {
                                cAdds = Convert.ToDecimal(oResult.iQty) * objCouponType.cCouponValue;
                            }
                        }
                    }
                    catch { }
                }
                cAdds = Convert.ToDecimal(L.cAdds) * Convert.ToDecimal((cProfitCenterPercent / 100));
                // Extra, add-line id and remark are copied from L for every source on this path.
                oResult.iExtraId = L.iExtraId;
                oResult.iAddsLineId = L.iAddsLineId;
                oResult.sAddsRemark = L.sAddRemark;
                // The department label comes from the extra, except for AddsOnReservationLine.
                // When the caller passes department 0, the extra's department is used, and the
                // placeholder extra from the start maps to 98.
                if (!(_Extra == null))
                {
                    if (eLineSource == eCStat3_LineSource_t.Extra)
                    {
                        oResult.iDebitType = _Extra.iDebitType;
                    }
                    if (eLineSource != EZCommon.eCStat3_LineSource_t.AddsOnReservationLine)
                    {
                        oResult.sDeptDesc = _Extra.sDesc;
                    }

                    if (_iDeptId == 0)
                    {
                        if (_Extra.sDesc == "Not Exists")
                        {
                            oResult.iDeptId = 98;
                        }
                        else
                        {
                            oResult.iDeptId = _Extra.iDeptId;
                        }
                    }

                }

                // Extra rows sit on one day, clamped into the range: before _dtStart moves to
                // _dtStart, and after the last day (_dtEnd minus one) moves to _dtEnd.
                if (eLineSource == eCStat3_LineSource_t.Extra)
                {
                    oResult.dtStart = L.dtValue;

                    if (oResult.dtStart < _dtStart)
                        oResult.dtStart = _dtStart;
                    else if (oResult.dtStart > _dtEnd.AddDays(-1))
                        oResult.dtStart = _dtEnd;
                    oResult.dtEnd = oResult.dtStart;

                    oResult.eExtraDebitType = _Extra.eDebitType;

                    if (!(_Extra == null))
                    {
                        // Nightly extras and Extras_Days_NoVat recompute their night counts with
                        // the same rules as the room path. Days_NoVat spans from the value date
                        // for iQty days (quantity 3 gives 4 inclusive days). Nightly types use the
                        // room's stay dates.
                        switch (_Extra.eDebitType)
                        {
                            case EZCommon.eDebitType_t.Extras_Nights_NoVat:
                            case EZCommon.eDebitType_t.Extras_Nights_Vat:
                            case EZCommon.eDebitType_t.Extras_Nights_Builtin_NoVat:
                            case EZCommon.eDebitType_t.Extras_Nights_Builtin_Vat:
                            case EZCommon.eDebitType_t.Extras_Days_NoVat:

                                if (_Extra.eDebitType == EZCommon.eDebitType_t.Extras_Days_NoVat)
                                {
                                    dtStart = L.dtValue;
                                    dtEnd = dtStart.AddDays(L.iQty);
                                }
                                else
                                {
                                    dtStart = L.R_dtStart;
                                    dtEnd = L.R_dtEnd;
                                }
                                if (dtEnd < dtStart)
                                {
                                    oResult.iNightsInRange = 1;
                                    oResult.dtStart = dtStart;
                                    oResult.dtEnd = dtStart;
                                }
                                else if (eReportType == cStat2_ReportType_e.NightsInRange || eReportType == cStat2_ReportType_e.Stay)
                                {
                                    oResult.dtStart = dtStart;
                                    oResult.dtEnd = dtEnd;
                                    oResult.iNightsInRange = Convert.ToInt16((dtEnd - dtStart).Days + 1);
                                }
                                else
                                {
                                    DateTime dtFinalStart;

                                    if (dtStart < _dtStart)
                                    {
                                        dtFinalStart = _dtStart;
                                    }
                                    else
                                    {
                                        dtFinalStart = dtStart;
                                    }

                                    DateTime dtFinalEnd;
                                    if (dtEnd > _dtEnd.AddDays(-1))
                                    {
                                        dtFinalEnd = _dtEnd.AddDays(-1);
                                    }
                                    else
                                    {
                                        dtFinalEnd = dtEnd;
                                    }

                                    oResult.iNightsInRange = Convert.ToInt16((dtFinalEnd - dtFinalStart).Days + 1);

                                    oResult.dtStart = dtFinalStart;
                                    oResult.dtEnd = dtFinalEnd;
                                }
                                if (oResult.iNightsInRange <= 0)
                                {
                                    oResult.iNightsInRange = 1;
                                }
                                TimeSpan ts4 = dtEnd - dtStart;
                                oResult.iTotalNights = Convert.ToInt16(ts4.Days + 1);
                                if (oResult.iTotalNights == 0)
                                {
                                    oResult.iTotalNights = 1;
                                }
                                break;
                        }
                    }

                    // Prorates the quantity by nights: a quantity of 8 over 8 total nights with 3
                    // in range gives 3.
                    oResult.iQty = Convert.ToDouble(Convert.ToDouble(oResult.iQty) / Convert.ToDouble(oResult.iTotalNights) * Convert.ToDouble(oResult.iNightsInRange));
                    oResult.iQtyBeds = Convert.ToDouble(Convert.ToDouble(oResult.iQtyBeds) / Convert.ToDouble(oResult.iTotalNights) * Convert.ToDouble(oResult.iNightsInRange));
                }
                // The VAT percentage is derived exactly as in the room path, with the same
                // fallback to the item's VAT.
                if (cOPrice == 0 || (cOPrice - cOVat) == 0)
                {
                    cOCommission = 0;
                }
                else if (L.bPriceWithNoVat)
                {
                    cOCommission = ((new decimal(100)) * cOVat) / (cOPrice);
                }
                else
                {
                    cOCommission = ((new decimal(100)) * cOVat) / (cOPrice - cOVat);
                }

                cVat = cOCommission;
                if (Convert.ToDouble(cVat) == 0)
                    cVat = Convert.ToDecimal(_Items[L.iItemId].cVat);

                // For add-on services the commission is added only when bit 1 of the chain status
                // is set, scaled by the profit-center share. The percentage discount is then
                // applied: 100 less 10% gives 90.
                if (eLineSource == eCStat3_LineSource_t.AddsOnServices)
                {
                    if ((_iChainStatus & 1) > 0)
                    {
                        cMidaliaCommission = System.Convert.ToDecimal(L.cMidaliaCommission) * System.Convert.ToDecimal((cProfitCenterPercent / 100));
                    }
                    else
                    {
                        cMidaliaCommission = 0;
                    }

                    cAdds = cAdds + cMidaliaCommission;
                    cAdds = cAdds - ((cAdds * cODiscount_Extra) / 100);
                }
                else
                {
                    cAdds = cAdds - ((cAdds * cODiscount_Extra) / 100);
                }
                // Non-coupon extras revenue. Coupon lines get 0 here and their amount appears only
                // in cExtras_CouponsOnly, so each line counts in exactly one of the two. The VAT
                // handling mirrors the room path and is followed by conversion.
                if (!_bRptsWithNoVat)
                {
                    if (oResult.bCoupon)
                    {
                        oResult.cExtras_NoCoupons = 0;
                    }
                    else if (L.bPriceWithNoVat)
                    {
                        oResult.cExtras_NoCoupons = cAdds + (cAdds * cVat) / 100;
                    }
                    else
                    {
                        oResult.cExtras_NoCoupons = cAdds;
                    }

                    oResult.cExtras_NoCoupons = oResult.cExtras_NoCoupons * cExchangeRate;
                }
                else
                {
                    if (oResult.bCoupon)
                    {
                        oResult.cExtras_NoCoupons = 0;
                    }
                    else if (!L.bPriceWithNoVat)
                    {
                        oResult.cExtras_NoCoupons = cAdds / (1 + cVat / 100);
                    }
                    else
                    {
                        oResult.cExtras_NoCoupons = cAdds;
                    }

                    oResult.cExtras_NoCoupons = oResult.cExtras_NoCoupons * cExchangeRate;
                }
                // Only Extra rows are prorated by nights. Add-on amounts are counted in full.
                if (eLineSource == eCStat3_LineSource_t.Extra)
                {
                    oResult.cExtras_NoCoupons = (oResult.cExtras_NoCoupons) / oResult.iTotalNights * oResult.iNightsInRange;
                }

                // Coupon extras revenue, the mirror of the block above. Non-coupon lines get 0.
                if (!_bRptsWithNoVat)
                {
                    if (!oResult.bCoupon)
                    {
                        oResult.cExtras_CouponsOnly = 0;
                    }
                    else if (L.bPriceWithNoVat)
                    {
                        oResult.cExtras_CouponsOnly = cAdds + (cAdds * cVat / 100);
                    }
                    else
                    {
                        oResult.cExtras_CouponsOnly = cAdds;
                    }



                    oResult.cExtras_CouponsOnly = oResult.cExtras_CouponsOnly * cExchangeRate;
                }
                else
                {
                    if (!oResult.bCoupon)
                    {
                        oResult.cExtras_CouponsOnly = 0;
                    }
                    else if (!L.bPriceWithNoVat)
                    {
                        oResult.cExtras_CouponsOnly = cAdds / (1 + cVat / 100);
                    }
                    else
                    {
                        oResult.cExtras_CouponsOnly = cAdds;
                    }

                    oResult.cExtras_CouponsOnly = oResult.cExtras_CouponsOnly * cExchangeRate;
                }
                if (eLineSource == eCStat3_LineSource_t.Extra)
                {
                    oResult.cExtras_CouponsOnly = (oResult.cExtras_CouponsOnly) / oResult.iTotalNights * oResult.iNightsInRange;
                }

                // The property-owner share adjusts VAT only when the report mode and the price
                // mode differ. It is then taken at the extra's owner percent and converted: 200 at
                // 30% gives 60. Coupon lines get 0.
                if (bRptPropOwner)
                {
                    if (oResult.bCoupon)
                    {
                        oResult.cExtras_PropertyOwner = 0;
                    }
                    else if (!_bRptsWithNoVat && L.bPriceWithNoVat)
                    {
                        oResult.cExtras_PropertyOwner = cAdds + (cAdds * cVat) / 100;
                    }
                    else if (_bRptsWithNoVat && !L.bPriceWithNoVat)
                    {
                        oResult.cExtras_PropertyOwner = cAdds / (1 + cVat / 100);
                    }
                    else
                    {
                        oResult.cExtras_PropertyOwner = cAdds;
                    }

                    oResult.cExtras_PropertyOwner = oResult.cExtras_PropertyOwner * (_Extra.cPropertyOwnerPercent / 100) * cExchangeRate;
                    if (eLineSource == eCStat3_LineSource_t.Extra)
                    {
                        oResult.cExtras_PropertyOwner = (oResult.cExtras_PropertyOwner) / oResult.iTotalNights * oResult.iNightsInRange;
                    }
                }


                // Extra rows carry no tourist amount and no agent commission. Nightly debit types
                // recompute their night counts from the room stay after the amounts were already
                // prorated. The new counts therefore change only the row's night fields and the
                // discount proration below.
                if (eLineSource == eCStat3_LineSource_t.Extra)
                {
                    oResult.cExtras_Turists = 0;
                    oResult.cExtras_Turists = oResult.cExtras_Turists * cExchangeRate;
                    oResult.cExtras_Turists = (oResult.cExtras_Turists) / oResult.iTotalNights * oResult.iNightsInRange;
                    if (_Extra.eDebitType == eDebitType_t.Extras_Nights_Vat || _Extra.eDebitType
                        == eDebitType_t.Extras_Nights_NoVat
                        || _Extra.eDebitType == eDebitType_t.Extras_Nights_Builtin_Vat
                        || _Extra.eDebitType == eDebitType_t.Extras_Nights_Builtin_NoVat)
                    {
                        dtStart = L.R_dtStart;
                        dtEnd = L.R_dtEnd;
                        if (dtEnd < dtStart)
                        {
                            oResult.iNightsInRange = 1;
                            oResult.dtStart = dtStart;
                            oResult.dtEnd = dtStart;
                        }
                        else if (eReportType == cStat2_ReportType_e.NightsInRange || eReportType == cStat2_ReportType_e.Stay)
                        {
                            oResult.dtStart = dtStart;
                            oResult.dtEnd = dtEnd;
                            oResult.iNightsInRange = Convert.ToInt16((dtEnd - dtStart).Days + 1);
                        }
                        else
                        {
                            DateTime dtFinalStart;

                            if (dtStart < _dtStart)
                            {
                                dtFinalStart = _dtStart;
                            }
                            else
                            {
                                dtFinalStart = dtStart;
                            }

                            DateTime dtFinalEnd;
                            if (dtEnd > _dtEnd.AddDays(-1))
                            {
                                dtFinalEnd = _dtEnd.AddDays(-1);
                            }
                            else
                            {
                                dtFinalEnd = dtEnd;
                            }

                            oResult.iNightsInRange = Convert.ToInt16((dtFinalEnd - dtFinalStart).Days + 1);

                            oResult.dtStart = dtFinalStart;
                            oResult.dtEnd = dtFinalEnd;
                        }
                        if (oResult.iNightsInRange <= 0)
                        {
                            oResult.iNightsInRange = 1;
                        }
                        TimeSpan ts4 = dtEnd - dtStart;
                        oResult.iTotalNights = Convert.ToInt16(ts4.Days + 1);
                        if (oResult.iTotalNights == 0)
                        {
                            oResult.iTotalNights = 1;
                        }
                    }
                    oResult.cAgent = oResult.cAgent_NoVat = 0;
                }
                else
                {
                    oResult.iAgentId = L.iAgentId;
                    decimal cAgentPercent = 0;
                    if (oResult.iAgentId > 0)
                    {
                        if (_lstAgentsPercent == null)
                        {
                            _lstAgentsPercent = new Dictionary<short, decimal>();
                            DataSet dsAgents = _DBInterface.dsAgents(_iParentItemId);
                            for (int i = 0; i < dsAgents.Tables[0].Rows.Count; i++)
                            {
                                EZCommon.eAgentType_t eAgentType = (EZCommon.eAgentType_t)Convert.ToInt16(dsAgents.Tables[0].Rows[i]["iAgentType"]);
                                Int16 iAgentId = Convert.ToInt16(dsAgents.Tables[0].Rows[i]["iAgentId"]);
                                decimal cAgentPerc = Convert.ToDecimal(dsAgents.Tables[0].Rows[i]["cAgent"]);
                                if (eAgentType == EZCommon.eAgentType_t.lTypePercent || eAgentType == EZCommon.eAgentType_t.ftPercent && cAgentPerc > 0)
                                {
                                    _lstAgentsPercent.Add(iAgentId, cAgentPerc);
                                }
                            }
                        }
                        if (_lstAgentsPercent.ContainsKey(Convert.ToInt16(oResult.iAgentId)))
                        {
                            cAgentPercent = _lstAgentsPercent[Convert.ToInt16(oResult.iAgentId)];
                        }
                    }
                    else
                    {
                        cAgentPercent = 0;
                    }
                    if (cAgentPercent > 0)
                    {
                        oResult.cAgent = ((oResult.cExtras_NoCoupons + oResult.cExtras_CouponsOnly) * cAgentPercent) / Convert.ToDecimal(100);
                        oResult.cAgent_NoVat = ((oResult.cExtras_NoCoupons + oResult.cExtras_CouponsOnly) * cAgentPercent) / Convert.ToDecimal(100);
                    }
                }
                // Add-on service rows get one date clamped into the range, by the same rule as
                // Extra rows.
                if (eLineSource == eCStat3_LineSource_t.AddsOnServices)
                {
                    oResult.dtStart = L.dtValue;
                    if (oResult.dtStart < _dtStart)
                        oResult.dtStart = _dtStart;
                    else if (oResult.dtStart > _dtEnd.AddDays(-1)) oResult.dtStart = _dtEnd;
                    oResult.dtEnd = oResult.dtStart;
                }

                // The list-price discount is skipped for property-owner reports and for coupon
                // lines of items that skip the cash box. Any exception inside sets cDiscount to 0.
                if (!(oResult.bCoupon && a_Item.bDontInsertToCashBox == true) && !bRptPropOwner)
                {

                    try
                    {
                        // Recovers the percentage discount from the discounted amount, as in the
                        // room path: 90 / (100 − 10) × 10 = 10.
                        if (L.dcODiscount > 0)
                        {
                            oResult.cDiscount = cAdds / (100 - L.dcODiscount) * L.dcODiscount;
                        }
                        decimal cOriginalVal;
                        cOriginalVal = 0;
                        // The extra's base list price, read with fixed arguments and the item's
                        // weekend days. The VAT blocks below may replace it.
                        decimal cPrice = _Extra.GetPrice(0, 0, Convert.ToDateTime("2001-01-01"), a_Item.iWeekendDays_Extras);
                        CClientLight obj = null;
                        bool bClientNoVat = false;

                        // For these two price-list settings the list price is adjusted toward the
                        // line's own price mode. Net lines divide out the item VAT. Gross lines
                        // add it, 100 becoming 118, unless the client is marked no-VAT for a
                        // tourist-no-VAT extra.
                        if ((_Items[L.iItemId].eExtrasPriceListIncVat == EZCommon.eExtraPriceListIncVat_e.ForeignCustomersOnly_NotFail && !L.bPriceWithNoVat) || (L.bPriceWithNoVat && _Items[L.iItemId].eExtrasPriceListIncVat == EZCommon.eExtraPriceListIncVat_e.NoVatPrice_UseForSuppliers))
                        {
                            //Price list including vat
                            if (L.bPriceWithNoVat)
                            {
                                cPrice = _Extra.GetPrice(0, 0, Convert.ToDateTime("2001-01-01"), a_Item.iWeekendDays_Extras) / (1 + _Items[L.iItemId].cVat / 100);
                            }
                            else
                            {
                                bClientNoVat = false;
                                if (_Extra.bTuristNoVat && !_Items[oResult.iItemId].bHotel_Gets_Turist_Vat)
                                {
                                    // The client no-VAT flag is cached per "parentItemId~clientId"
                                    // across calls. A client is loaded through CClientLight only
                                    // the first time its key is seen.
                                    sKey = _iParentItemId + "~" + oResult.iClientId;
                                    if (_lstClient_bClientNoVat.ContainsKey(sKey) == false)
                                    {
                                        if  (obj == null)
                                        {
                                            obj = new CClientLight(a_Item.iParentItemId, _DBInterface);
                                        }
                                        obj.iClientId = oResult.iClientId;
                                        _lstClient_bClientNoVat.Add(sKey, obj.bClientNoVat);
                                    }
                                    bClientNoVat = _lstClient_bClientNoVat[sKey];
                                }

                                if (!bClientNoVat)
                                {
                                    cPrice = _Extra.GetPrice(0, 0, Convert.ToDateTime("2001-01-01"), a_Item.iWeekendDays_Extras) * (1 + _Items[L.iItemId].cVat / 100);
                                }
                            }
                        }
                        // For no-VAT price lists, a gross line on a tourist-no-VAT extra with a
                        // no-VAT client has the item VAT divided out of the list price.
                        if ((((_Items[L.iItemId].eExtrasPriceListIncVat == EZCommon.eExtraPriceListIncVat_e.NoVatPrice_UseForSuppliers) || (_Items[L.iItemId].eExtrasPriceListIncVat == EZCommon.eExtraPriceListIncVat_e.NoVatPrice_NotUseForSuppliers))))
                        {
                            //Price list not including vat
                            if (!L.bPriceWithNoVat && _Extra.bTuristNoVat && !_Items[L.iItemId].bHotel_Gets_Turist_Vat)
                            {
                                bClientNoVat = false;
                                sKey = _iParentItemId + "~" + oResult.iClientId;
                                if (_lstClient_bClientNoVat.ContainsKey(sKey) == false)
                                {
                                    if (obj == null)
                                    {
                                        obj = new CClientLight(a_Item.iParentItemId, _DBInterface);
                                    }
                                    obj.iClientId = oResult.iClientId;
                                    _lstClient_bClientNoVat.Add(sKey, obj.bClientNoVat);
                                }
                                bClientNoVat = _lstClient_bClientNoVat[sKey];
                                if (bClientNoVat)
                                {
                                    cPrice = _Extra.GetPrice(0, 0, Convert.ToDateTime("2001-01-01"), a_Item.iWeekendDays_Extras) / (1 + _Items[L.iItemId].cVat / 100);
                                }
                            }
                        }
                        // Builds the undiscounted list value. Per-child types charge adults at the
                        // adult price and children at the child price: 2 × 50 + 1 × 30 = 130.
                        // Extras_Days_NoVat gives 0, so it adds no discount. Every other type
                        // multiplies price by the row quantity.
                        switch (_Extra.eDebitType)
                        {
                            case EZCommon.eDebitType_t.Extras_ByChild:
                            case EZCommon.eDebitType_t.Extras_Child_Builtin:

                                short iAdults = L.iQty_Adult;
                                Decimal iQty_Child = L.iQty_Child;

                                cOriginalVal = cPrice * iAdults + _Extra.GetChildPrice(0, 0, Convert.ToDateTime("2001-01-01"), a_Item.iWeekendDays_Extras) * iQty_Child;
                                break;
                            case EZCommon.eDebitType_t.Extras_Days_NoVat:
                                cOriginalVal = 0;
                                break;
                            default:
                                cOriginalVal = cPrice * Convert.ToDecimal(oResult.iQty);
                                break;
                        }

                        // After the line's discount percent, a positive value is scaled by the
                        // profit-center share and by nights in range over total nights. For a
                        // non-coupon line the excess over the charged amount is added: 150 against
                        // 120 adds 30. If the charged amount is higher, nothing is added.
                        cOriginalVal = cOriginalVal - cOriginalVal * L.dcODiscount / 100;

                        if (cOriginalVal > 0)
                        {
                            cOriginalVal = cOriginalVal * Convert.ToDecimal(Convert.ToDouble(cProfitCenterPercent) / Convert.ToDouble(100));
                            cOriginalVal = Convert.ToDecimal(Convert.ToDouble(cOriginalVal) / Convert.ToDouble(oResult.iTotalNights) * Convert.ToDouble(oResult.iNightsInRange));
                            if (!oResult.bCoupon)
                            {
                                oResult.cDiscount += cOriginalVal > cAdds ? cOriginalVal - cAdds : 0;
                            }
                        }
                    }
                    catch 
                    {
                        oResult.cDiscount = 0;
                    }
                }
            }
            // Fields not reached on the chosen path, or left behind by a swallowed exception, keep
            // the defaults of a new CStatLine.
            return oResult;
        }
    }
}
