/*
 * Builds income report lines for one item and date range, appending them to lstStatLines. It loads
 * three datasets from _DBInterface (reservation lines, room extras, order extras) and turns each
 * into CStat2_AddsLine_AsIs lists with CStat3.Fill_AsIs. Each list is then filtered by branch,
 * agent and status, and every surviving line becomes one or more CStatLine objects through
 * Process_Extra. A line is split per profit center and, when packages are not kept whole, per
 * package component. The fields _Items and lstCouponTypes are filled lazily and reused,
 * _bRptsWithNoVat is reset on every call, and this method only appends to lstStatLines.
 */
using EZCommon;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace GalvaRix
{
    public partial class CStat2
    {
        /// <summary>
        /// a_iItemBranchId and iAgentId act as filters only when greater than zero. iExtraId of -99
        /// switches to department mode and iExtraId above zero restricts to one extra, and both
        /// skip the reservation-line pass. The result is false if any stage threw, but lines
        /// already appended stay in lstStatLines.
        /// </summary>
        public bool FillStatLines(eFillSource_t eFillSource, short a_iItemId, short a_iItemBranchId, DateTime _dtStart, DateTime _dtEnd, DateTime dtTimePoint, cStat2_ReportType_e eReportType,
            bool bRptPropOwner, bool bIgnoreProfitCenters, bool bIncludeCancelaed, bool bByPackages, int iOrderId, short iExtraId, short iAgentId)
        {
            bool bRes = true;
            CStatLine oStatLine = null;
            DataSet dsResLines = null;
            DataSet dsRoomAdds, dsResAdds;
            // Only iItemId is set on this CItem. Its bHeadOffice is passed to every query exactly
            // as the constructor left it.
            CItem oItem = new CItem(_DBInterface);
            oItem.iItemId = a_iItemId;
            // The item cache is built once and kept in the field, so later calls reuse it. Every
            // loop below indexes it by the line's iItemId.
            if (_Items == null)
            {
                _Items = new CItems(_DBInterface, _eLang);
            }

            // Live data always reports without VAT. Otherwise the stored parameter must equal
            // true.ToString() ("True") exactly, so any other text or a missing value means VAT is
            // included.
            if (eFillSource == eFillSource_t.fromLive)
                _bRptsWithNoVat = true;
            else
                _bRptsWithNoVat = _DBInterface.GetParam(oItem.iItemId, "bRptsWithNoVat") == true.ToString();

            // This is still null when the reservation-line loop passes it to Process_Extra. Only
            // the extras loops assign it.
            CExtra oExtraDep = null; ;
            bool bShowDep = false;
            // -99 is a mode flag rather than a real extra id. It is reset to 0 so the room and
            // order extra queries below are not filtered by extra.
            if (iExtraId == -99)
            {
                bShowDep = true;
                iExtraId = 0;
            }

            try
            {
                CStat3 oStat3Helper = new CStat3();
                List<CStat2_AddsLine_AsIs> lstResAdds = null;
                // Reservation lines are reported only in the plain mode (no department mode and no
                // single extra).
                if (bShowDep == false && iExtraId <= 0)
                {
                    dsResLines   = _DBInterface.dsRptIncome_Lina(oItem.iItemId, oItem.bHeadOffice, eReportType, _dtStart, _dtEnd, dtTimePoint, bByPackages, bIncludeCancelaed, 
                        bIgnoreProfitCenters, iExtraId, iOrderId);

                    lstResAdds = oStat3Helper.Fill_AsIs(dsResLines, EZCommon.eCStat3_LineSource_t.fromReservationLines);
                }
                else
                {
                    // In the other modes the reservation list stays empty. With a branch filter
                    // the dataset is still loaded, with extra id 0, because the order-extras loop
                    // scans its rows to find each order's sub item.
                    if (a_iItemBranchId > 0)
                        dsResLines = _DBInterface.dsRptIncome_Lina(oItem.iItemId, oItem.bHeadOffice, eReportType, _dtStart, _dtEnd, dtTimePoint, bByPackages, bIncludeCancelaed,
                            bIgnoreProfitCenters, 0, iOrderId);
                    lstResAdds = new List<CStat2_AddsLine_AsIs>();
                }
                dsRoomAdds    = _DBInterface.dsRptIncome_RoomExtras(oItem.iItemId, oItem.bHeadOffice, eReportType, _dtStart, _dtEnd, dtTimePoint, bByPackages, bIncludeCancelaed,
                    bIgnoreProfitCenters, iExtraId, iOrderId);
                // Room extras are queried with the current iExtraId, which is 0 after department
                // mode was chosen.
                List<CStat2_AddsLine_AsIs> lstRoomAdds = oStat3Helper.Fill_AsIs(dsRoomAdds, EZCommon.eCStat3_LineSource_t.fromRoomExtras);

                dsResAdds     = _DBInterface.dsRptIncome_ResExtras(oItem.iItemId, oItem.bHeadOffice, eReportType, _dtStart, _dtEnd, dtTimePoint, bByPackages, bIncludeCancelaed,
                    bIgnoreProfitCenters, iExtraId, iOrderId);
                List<CStat2_AddsLine_AsIs> lstResExtras = oStat3Helper.Fill_AsIs(dsResAdds, EZCommon.eCStat3_LineSource_t.fromOrderExtras);

                // Shared by all three loops and overwritten before each Process_Extra call.
                Int16 iProfitCenterID = 0;
                decimal profitCenterPercent;
                try
                {
                    foreach (CStat2_AddsLine_AsIs line in lstResAdds)
                    {
                        if (a_iItemBranchId > 0)
                        {
                            // make sure this line is from a subItem that is related to the requested branch
                            if (_Items[line.iItemId].SubItems.GetSI(line.iSubItemId).iItemBranchId != a_iItemBranchId)
                                continue;
                        }

                        if (iAgentId > 0)
                        {
                            if (line.iAgentId != iAgentId)
                                continue;
                        }

                        // Without cancelled lines only iStatus 1 passes. With them every status is
                        // kept.
                        if (bIncludeCancelaed == true || (bIncludeCancelaed == false && line.iStatus == 1))
                        {
                            // Only lines attached to an order and not marked house use are
                            // counted. They always go to the fixed profit center id 17 at 100
                            // percent.
                            if (line.iOrderId > 0 && line.bHouseUse == false)
                            {
                                profitCenterPercent = 100;
                                iProfitCenterID = 17;
                                oStatLine = Process_Extra(
                                    eCStat3_LineSource_t.fromReservationLines,
                                    oItem, oItem.iItemId, _dtStart, _dtEnd, line, bByPackages, bRptPropOwner, iProfitCenterID, profitCenterPercent, oExtraDep, eReportType);

                                // When the item is set to split room and meals, the stat line is
                                // changed by ref before it is stored. The split uses the item's
                                // three default meals, extras, price-list VAT mode and VAT rate.
                                if (_Items[oItem.iItemId].bRptIncome_SaparateRoomAndMeals)
                                {
                                    SaparateRoomAndMeals(oItem, ref oStatLine,
                                        _Items[oItem.iItemId].iDefaultInPriceMeal_1, _Items[oItem.iItemId].iDefaultInPriceMeal_2, _Items[oItem.iItemId].iDefaultInPriceMeal_3,
                                        _Items[oItem.iItemId].Extras, _Items[oItem.iItemId].eExtrasPriceListIncVat, _bRptsWithNoVat,
                                        _Items[oItem.iItemId].cVat, line);
                                }

                                lstStatLines.Add(oStatLine);
                                oStatLine = null;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // An exception stops only the reservation loop. Lines added before it remain,
                    // and the room and order extra loops still run.
                    bRes = false;
                }

                // add room extras
                try
                {
                    foreach (CStat2_AddsLine_AsIs line in lstRoomAdds)
                    {
                        // A missing extra is replaced by a new CExtra so the profit-center checks
                        // below can dereference it. The lookup happens before the branch and agent
                        // filters.
                        oExtraDep = _Items[line.iItemId].Extras.GetExtraBy_iExtraId(line.iExtraId);
                        if (oExtraDep == null)
                            oExtraDep = new CExtra(_DBInterface);

                        if (a_iItemBranchId > 0)
                        {
                            // make sure this line is from a subItem that is related to the requested branch
                            if (_Items[line.iItemId].SubItems.GetSI(line.iSubItemId).iItemBranchId != a_iItemBranchId)
                                continue;
                        }

                        if (iAgentId > 0)
                        {
                            if (line.iAgentId != iAgentId)
                                continue;
                        }

                        // One stat line is made per profit center, or one line if there are none
                        // or they are ignored. For example, an extra with centers at 60 and 40
                        // percent yields two lines, with profitCenterPercent 60 and then 40.
                        int iNumOfProfitCenters = 0;
                        if (oExtraDep != null && bIgnoreProfitCenters == false && oExtraDep.lstProfitCenters != null && oExtraDep.lstProfitCenters.Count > 0)
                            iNumOfProfitCenters = oExtraDep.lstProfitCenters.Count;
                        else
                            iNumOfProfitCenters = 1;

                        for (int iPCPositionInList = 0; iPCPositionInList < iNumOfProfitCenters; iPCPositionInList++)
                        {
                            iProfitCenterID = 0;
                            // Without profit centers the whole amount (100) goes to the sub
                            // department when one is set (non-zero), and otherwise to the
                            // department.
                            if (bIgnoreProfitCenters == true || oExtraDep.lstProfitCenters == null || oExtraDep.lstProfitCenters.Count == 0)
                            {
                                profitCenterPercent = 100;
                                if (oExtraDep.iSubDeptId == 0)
                                    iProfitCenterID = oExtraDep.iDeptId;
                                else
                                    iProfitCenterID = oExtraDep.iSubDeptId;
                            }
                            else
                            {
                                profitCenterPercent = oExtraDep.lstProfitCenters[iPCPositionInList].cPercent;
                                iProfitCenterID = oExtraDep.lstProfitCenters[iPCPositionInList].iDeptId;
                            }

                            // Coupon types are loaded with the first coupon line only and kept in
                            // the field for later lines and later calls.
                            if (line.bCoupon && lstCouponTypes == null)
                            {
                                lstCouponTypes = _DBInterface.dicCouponTypes(oItem.iItemId, 0);
                            }

                            oStatLine = Process_Extra(eCStat3_LineSource_t.fromRoomExtras, oItem, oItem.iItemId, _dtStart, _dtEnd, line, bByPackages, bRptPropOwner, 
                                iProfitCenterID, profitCenterPercent, oExtraDep, eReportType);

                            // When packages are split, the header's own stat line from the call
                            // above is dropped and its components are added instead. The
                            // components are expanded only on the first profit-center pass, so a
                            // header with three centers and two single-center components gives two
                            // lines, not six.
                            if (bByPackages == false && line.bIsPackageHeader && line.PackageLines != null)
                            {
                                // need to split the line into the package's individual lines
                                if (iPCPositionInList == 0)
                                foreach (CStat2_AddsLine_AsIs packageLine in line.PackageLines.Values)
                                {
                                    CExtra x = _Items[packageLine.iItemId].Extras.GetExtraBy_iExtraId(packageLine.iExtraId);
                                    if (x == null)
                                        x = new CExtra(_DBInterface);

                                    int iXPCPositionInList = 0;
                                    // Each component is split by its own extra's profit centers,
                                    // not the header's. The bound is 1 when it has none or they
                                    // are ignored, and otherwise the count of its centers.
                                    while (iXPCPositionInList < (x == null || bIgnoreProfitCenters == true || x.lstProfitCenters == null || x.lstProfitCenters.Count == 0 ? 1 : x.lstProfitCenters.Count))
                                    {
                                        Int16 iProfitCenterID2 = 0;
                                        if (bIgnoreProfitCenters == true || x.lstProfitCenters == null || x.lstProfitCenters.Count == 0)
                                        {
                                            profitCenterPercent = 100;
                                            if (x.iSubDeptId == 0)
                                                iProfitCenterID2 = x.iDeptId;
                                            else
                                                iProfitCenterID2 = x.iSubDeptId;
                                        }
                                        else
                                        {
                                            profitCenterPercent = x.lstProfitCenters[iXPCPositionInList].cPercent;
                                            iProfitCenterID2 = x.lstProfitCenters[iXPCPositionInList].iDeptId;
                                        }

                                        if (line.bCoupon && lstCouponTypes == null)
                                        {
                                            lstCouponTypes = _DBInterface.dicCouponTypes(oItem.iItemId, 0);
                                        }

                                        // The component line and its own extra are passed, so
                                        // amounts and departments come from the component and not
                                        // from the header.
                                        oStatLine = Process_Extra(eCStat3_LineSource_t.fromRoomExtras, oItem, oItem.iItemId, _dtStart, _dtEnd, packageLine, bByPackages, bRptPropOwner, 
                                            iProfitCenterID2, profitCenterPercent, x, eReportType);
                                        lstStatLines.Add(oStatLine);
                                        oStatLine = null;
                                        iXPCPositionInList++;
                                    }
                                }
                            }
                            else
                            {
                                // Lines that are not split package headers are stored once per
                                // profit-center pass.
                                lstStatLines.Add(oStatLine);
                                oStatLine = null;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failure here drops the rest of the room extras but still lets the order
                    // extras run.
                    bRes = false;
                }

                // add order extras
                try
                {
                    foreach (CStat2_AddsLine_AsIs line in lstResExtras)
                    {
                        // Order extras follow the same steps as room extras. Only the branch check
                        // differs, because the order extra line's sub item is not used for it.
                        oExtraDep = _Items[line.iItemId].Extras.GetExtraBy_iExtraId(line.iExtraId);
                        if (oExtraDep == null)
                            oExtraDep = new CExtra(_DBInterface);

                        if (a_iItemBranchId > 0)
                        {
                            // With a branch filter, lines whose iResMode is 7 are always skipped.
                            if (line.iResMode == 7)
                                continue;

                            // The sub item is the one on the last reservation row with the same
                            // item and order. It stays 0 if no row matches or dsResLines was not
                            // loaded. A conversion error ends the scan silently and keeps whatever
                            // was found so far.
                            int iSubItemId = 0;
                            try
                            {
                                if (dsResLines != null)
                                {
                                    foreach (DataRow dr in dsResLines.Tables[0].Rows)
                                    {
                                        if (Convert.ToInt16(dr["iItemId"]) == line.iItemId && Convert.ToInt32(dr["iOrderId"]) == line.iOrderId)
                                        {
                                            iSubItemId = Convert.ToInt32(dr["iSubItemId"]);
                                        }
                                    }
                                }
                            }
                            catch { }

                            // keep only lines whose order's sub item belongs to the requested branch
                            int iRoomBranchID = _Items[line.iItemId].SubItems.GetSI(iSubItemId).iItemBranchId;
                            if (iRoomBranchID != a_iItemBranchId)
                                continue;
                        }

                        if (iAgentId > 0)
                        {
                            if (line.iAgentId != iAgentId)
                                continue;
                        }

                        // Profit-center count, as for room extras: the extra's center count, or 1.
                        int iNumOfProfitCenters = 0;
                        if (oExtraDep != null && bIgnoreProfitCenters == false && oExtraDep.lstProfitCenters != null && oExtraDep.lstProfitCenters.Count > 0)
                            iNumOfProfitCenters = oExtraDep.lstProfitCenters.Count;
                        else
                            iNumOfProfitCenters = 1;

                        for (int iPCPositionInList = 0; iPCPositionInList < iNumOfProfitCenters; iPCPositionInList++)
                        {
                            iProfitCenterID = 0;
                            // Fallback to the sub department or department at 100 percent, as in
                            // the room extras loop.
                            if (bIgnoreProfitCenters == true || oExtraDep.lstProfitCenters == null || oExtraDep.lstProfitCenters.Count == 0)
                            {
                                profitCenterPercent = 100;
                                if (oExtraDep.iSubDeptId == 0)
                                    iProfitCenterID = oExtraDep.iDeptId;
                                else
                                    iProfitCenterID = oExtraDep.iSubDeptId;
                            }
                            else
                            {
                                profitCenterPercent = oExtraDep.lstProfitCenters[iPCPositionInList].cPercent;
                                iProfitCenterID = oExtraDep.lstProfitCenters[iPCPositionInList].iDeptId;
                            }

                            // The same lazy coupon-type load as in the room extras loop, sharing
                            // the same field.
                            if (line.bCoupon && lstCouponTypes == null)
                            {
                                lstCouponTypes = _DBInterface.dicCouponTypes(oItem.iItemId, 0);
                            }

                            oStatLine = Process_Extra(eCStat3_LineSource_t.fromOrderExtras, oItem, oItem.iItemId, _dtStart, _dtEnd, line,
                                bByPackages, bRptPropOwner, iProfitCenterID, profitCenterPercent, oExtraDep,
                                eReportType);

                            // Package headers are split into their components only on the first
                            // profit-center pass. The header line itself is discarded, as for room
                            // extras.
                            if (bByPackages == false && line.bIsPackageHeader && line.PackageLines != null)
                            {
                                // need to split the line into the package's individual lines
                                if (iPCPositionInList == 0)
                                foreach (CStat2_AddsLine_AsIs packageLine in line.PackageLines.Values)
                                {
                                    CExtra x = _Items[packageLine.iItemId].Extras.GetExtraBy_iExtraId(packageLine.iExtraId);
                                    if (x == null)
                                        x = new CExtra(_DBInterface);

                                    int iXPCPositionInList = 0;
                                    // The loop runs once per profit center of the component's own
                                    // extra, or once when there are none or they are ignored.
                                    while (iXPCPositionInList < (x == null || bIgnoreProfitCenters == true || x.lstProfitCenters == null || x.lstProfitCenters.Count == 0 ? 1 : x.lstProfitCenters.Count))
                                    {
                                        Int16 iProfitCenterID2 = 0;
                                        if (bIgnoreProfitCenters == true || x.lstProfitCenters == null || x.lstProfitCenters.Count == 0)
                                        {
                                            profitCenterPercent = 100;
                                            if (x.iSubDeptId == 0)
                                                iProfitCenterID2 = x.iDeptId;
                                            else
                                                iProfitCenterID2 = x.iSubDeptId;
                                        }
                                        else
                                        {
                                            profitCenterPercent = x.lstProfitCenters[iXPCPositionInList].cPercent;
                                            iProfitCenterID2 = x.lstProfitCenters[iXPCPositionInList].iDeptId;
                                        }

                                        if (line.bCoupon && lstCouponTypes == null)
                                        {
                                            lstCouponTypes = _DBInterface.dicCouponTypes(oItem.iItemId, (Int16)0);
                                        }

                                        // Each component and profit-center pair adds exactly one
                                        // stat line with the component's extra and percentage.
                                        oStatLine = Process_Extra(eCStat3_LineSource_t.fromOrderExtras, oItem, oItem.iItemId, _dtStart, _dtEnd, packageLine, bByPackages, bRptPropOwner, iProfitCenterID2, profitCenterPercent, x, eReportType);
                                        lstStatLines.Add(oStatLine);
                                        oStatLine = null;
                                        iXPCPositionInList++;
                                    }
                                }
                            }
                            else
                            {
                                // Non-package lines, or packages kept whole, are stored once per
                                // profit-center pass.
                                lstStatLines.Add(oStatLine);
                                oStatLine = null;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failure inside the order extras loop ends only that loop.
                    bRes = false;
                }
            }
            catch (Exception e)
            {
                // This catches failures while loading or converting the datasets. In that case
                // none of the loops run and no lines are added by this call.
                bRes = false;
            }
            // True only when none of the four catch blocks ran. A partial result still leaves its
            // lines in lstStatLines.
            return bRes;
        }
    }
}
