/*
 * Converts a query result into CStat2_AddsLine_AsIs objects for one source: rooms, extras or OTH.
 * Each row becomes one line object; which columns are read depends on the source, and fields a
 * source does not read are left at zero. For extras and OTH sources, lines that belong to a
 * package are attached to their header instead of being returned. The returned list therefore
 * holds room lines or top-level extras lines, with package children reachable through each
 * header's PackageLines. Any failure while reading rows makes the whole call return null rather
 * than a partial list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EZCommon;

namespace GalvaRix
{
    public class CStat3
    {
        public CStat3()
        { }
        public List<CStat2_AddsLine_AsIs> Fill_AsIs(DataSet dsLines, eCStat3_LineSource_t eLineSource)
        {
            // Keys are item id with reservation line id for rooms, or item id with adds line id
            // for extras and OTH. A repeated key makes Add throw, and the result becomes null.
            Dictionary<Tuple<Int16, Int32>, CStat2_AddsLine_AsIs> dic = new Dictionary<Tuple<short, int>, CStat2_AddsLine_AsIs>();
            bool bOk = true;
            DataView dv = dsLines.Tables[0].DefaultView;
            if (eLineSource == eCStat3_LineSource_t.Adds || eLineSource == eCStat3_LineSource_t.Oth)
            {
                // Sorting headers first (true before false) puts each package header into the
                // dictionary before its children, so the children can find it. The sort stays set
                // on the table's DefaultView after the call.
                dv.Sort = "A_bIsPackageHeader desc";
            }
            try
            {
                foreach (DataRowView r in dv)
                {
                    CStat2_AddsLine_AsIs line = new CStat2_AddsLine_AsIs();
                    // Stores the source as its enum's integer value.
                    line.iLineSource = (int)eLineSource;
                    line.iItemId = Convert.ToInt16(r["iItemId"]);
                    line.iStatus = Convert.ToInt16(r["iStatus"]);
                    if (eLineSource == eCStat3_LineSource_t.Oth || eLineSource == eCStat3_LineSource_t.Adds)
                    {
                        line.iAddsLineId = Convert.ToInt32(r["iAddsLineId"]);
                        // A missing sAddsRemark column is tolerated and leaves the remark null.
                        try
                        {
                            line.sAddRemark = r["sAddsRemark"].ToString();
                        }
                        catch
                        {
                        }
                        line.iPackageId = Convert.ToInt16(r["A_iPackageId"]);
                        line.bIsPackageHeader = Convert.ToBoolean(r["A_bIsPackageHeader"]);
                        line.iPackageParentLineId = Convert.ToInt32(r["iPackageParentLineId"]);
                        line.iExtraId = Convert.ToInt16(r["iExtraId"]);
                        line.iOCurrency = Convert.ToInt16(r["iOCurrency"]);
                        line.iACurrency = Convert.ToInt16(r["iACurrency"]);
                        // Both the working value and the original copy start from the row's cAdds.
                        line.cAdds = line.cAdds_OriginalValue = Convert.ToDecimal(r["cAdds"]);
                        line.iQty = Convert.ToInt16(r["iQty"]);
                        line.iCouponId = Convert.ToInt16(r["iCouponId"]);
                        line.iCouponItemId = Convert.ToInt16(r["iCouponItemId"]);
                    }
                    else//eCStat3_LineSource_t.Room
                    {
                        // Room rows read a single currency column and use it for both currencies.
                        line.iOCurrency = Convert.ToInt16(r["iCurrency"]);
                        line.iACurrency = Convert.ToInt16(r["iCurrency"]);
                        line.cAdds = 0;
                        line.iCouponId = 0;
                        line.iCouponItemId = 0;
                    }
                    line.iOrderId = Convert.ToInt32(r["iOrderId"]);
                    line.iLineType = Convert.ToInt16(r["iLineType"]);
                    line.iResMode = Convert.ToInt16(r["iResMode"]);
                    line.iResLineId = Convert.ToInt16(r["iResLineId"]);
                    line.iReservationLineId = Convert.ToInt32(r["iReservationLineId"]);
                    line.iSubItemId = Convert.ToInt32(r["iSubItemId"]);
                    line.iRoomId = Convert.ToInt16(r["iRoomId"]);
                    line.iRoomStatus = Convert.ToInt16(r["iRoomStatus"]);
                    line.bPriceWithNoVat = Convert.ToBoolean(r["bPriceWithNoVat"]);
                    line.dcODiscount = Convert.ToDecimal(r["dcODiscount"]);
                    line.dcOPrice = Convert.ToDecimal(r["dcOPrice"]);
                    // Only room rows read dcRPrice; extras lines get 0.
                    if (eLineSource == eCStat3_LineSource_t.Room)
                    {
                        line.dcRPrice = Convert.ToDecimal(r["dcRPrice"]);
                    }
                    else
                    {
                        line.dcRPrice = 0;
                    }
                    line.dcOVat = Convert.ToDecimal(r["dcOVat"]);
                    line.cExchangeRate = Convert.ToDecimal(r["cExchangeRate"]);
                    line.cMidaliaCommission = Convert.ToDecimal(r["cMidaliaCommission"]);
                    line.cExchangeRate_StatAuto = Convert.ToDecimal(r["cExchangeRate_StatAuto"]);
                    line.dcRDiscount = Convert.ToDecimal(r["dcRDiscount"]);
                    line.iQty_Adult = Convert.ToInt16(r["iAdults"]);
                    line.iQty_Child = Convert.ToInt16(r["iChilds"]);
                    // Infants, the room client and the two fixed amounts are read only for room
                    // rows and are 0 on extras lines.
                    if (eLineSource == eCStat3_LineSource_t.Room)
                    {
                        line.iInfants = Convert.ToInt16(r["iInfants"]);
                        line.R_iClientId = Convert.ToInt32(r["R_iClientId"]);
                        line.cPropertyOwnerFixed = Convert.ToDecimal(r["cPropertyOwnerFixed"]);
                        line.cAgentFixed = Convert.ToDecimal(r["cAgentFixed"]);
                    }
                    else
                    {
                        line.iInfants = 0;
                        line.R_iClientId = 0;
                        line.cAgentFixed = line.cPropertyOwnerFixed = 0;
                    }
                    line.iClientId = Convert.ToInt32(r["iClientId"]);
                    line.iAgentId = Convert.ToInt16(r["iAgentId"]);
                    line.iAdvertiserId = Convert.ToInt16(r["iAdvertiserId"]);
                    line.iSelfCustFld_0 = Convert.ToInt16(r["iSelfCustFld_0"]);
                    line.iSelfCustFld_1 = Convert.ToInt16(r["iSelfCustFld_1"]);
                    line.iSelfCustFld_2 = Convert.ToInt16(r["iSelfCustFld_2"]);
                    line.iPayClientId = Convert.ToInt32(r["iPayClientId"]);
                    line.iCompanyId = Convert.ToInt32(r["iCompanyId"]);
                    line.iSalesSegment = Convert.ToInt16(r["iSalesSegment"]);
                    line.iClerkId = Convert.ToInt16(r["iClerkId"]);
                    line.iPriceLevel = Convert.ToInt16(r["iPriceLevel"]);
                    line.iCallCenter = Convert.ToInt16(r["iCallCenter"]);
                    // On a child this stores its own flag. Once ParentPackage is set below, the
                    // getter returns the header's flag instead.
                    line.bCoupon = Convert.ToBoolean(r["bCoupon"]);
                    try
                    {
                        // The board base columns are optional: a missing column or a null value
                        // leaves 0.
                        line.iO_BoardBase = Convert.ToInt16(r["iO_BoardBase"]);
                    }
                    catch
                    {
                    }
                    try
                    {
                        line.iR_BoardBase = Convert.ToInt16(r["iR_BoardBase"]);
                    }
                    catch
                    {
                    }
                    line.iOTH_HU = Convert.ToInt16(r["iOTH_HU"]);
                    line.bPaid = Convert.ToBoolean(r["bPaid"]);

                    DateTime dtStart, dtEnd;
                    // Only OTH and room rows carry a stay range. Extras lines keep R_dtStart and
                    // R_dtEnd at DateTime.MinValue.
                    if (eLineSource == eCStat3_LineSource_t.Oth)
                    {
                        line.R_dtStart = dtStart = Convert.ToDateTime(r["R_dtStart"]);
                        line.R_dtEnd = dtEnd = Convert.ToDateTime(r["R_dtEnd"]);
                    }
                    else if (eLineSource == eCStat3_LineSource_t.Room)
                    {
                        line.R_dtStart = dtStart = Convert.ToDateTime(r["dtStart"]);
                        line.R_dtEnd = dtEnd = Convert.ToDateTime(r["dtEnd"]);
                    }
                    
                    line.dtCreated = Convert.ToDateTime(r["dtCreated"]);
                    line.dtUpdate = Convert.ToDateTime(r["dtUpdate"]);
                    // Room lines do not read dtValue and keep it at DateTime.MinValue.
                    if (eLineSource != eCStat3_LineSource_t.Room)
                    {
                        line.dtValue = Convert.ToDateTime(r["dtValue"]);
                    }

                    if (eLineSource == eCStat3_LineSource_t.Room)
                    {
                        dic.Add(new Tuple<Int16, Int32>(line.iItemId, line.iReservationLineId), line);
                    }
                    else
                    {
                        // Headers, and lines whose parent id is 0 or less, go in under their own
                        // adds line id.
                        if (eLineSource == eCStat3_LineSource_t.Room || line.bIsPackageHeader || line.iPackageParentLineId <= 0)
                        {
                            dic.Add(new Tuple<Int16, Int32>(line.iItemId, line.iAddsLineId), line);
                        }
                        else
                        {
                            if (dic.ContainsKey(new Tuple<short, int>(line.iItemId, line.iPackageParentLineId)))
                            {
                                CStat2_AddsLine_AsIs parent = dic[new Tuple<Int16, Int32>(line.iItemId, line.iPackageParentLineId)];
                                if (parent.PackageLines == null)
                                {
                                    parent.PackageLines = new Dictionary<Tuple<short, int>, CStat2_AddsLine_AsIs>();
                                }
                                line.ParentPackage = parent;
                                parent.PackageLines.Add(new Tuple<short, int>(line.iItemId, line.iAddsLineId), line);
                                dic[new Tuple<Int16, Int32>(line.iItemId, line.iPackageParentLineId)] = parent;
                            }
                            else
                            {
                                // If the header is not in this result set, the child is kept as an
                                // ordinary top-level line, and its ParentPackage stays null.
                                dic.Add(new Tuple<Int16, Int32>(line.iItemId, line.iAddsLineId), line);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Bad conversions, Int16 overflow, missing required columns and duplicate keys all
                // end up here.
                bOk = false;
            }
            if (!bOk)
            {
                return null;
            }
            // Lines come out in the dictionary's enumeration order.
            return dic.Values.ToList<CStat2_AddsLine_AsIs>();
        }
    }
}
