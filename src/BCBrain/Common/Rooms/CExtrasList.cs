/*
 * Keeps an in-memory cache of an item's extras, indexed by extra id in dicExtras and by barcode in
 * dictBarCode, and fills it from the database on demand. The lookup members reload lazily when
 * dicExtras is empty and an item id was given. LoadFromDB does a full load, clearing both
 * dictionaries, when the last successful load is older than ten days. Otherwise it passes the last
 * load time to every query and merges the returned rows into the existing objects. After the main
 * rows it applies join data for coupon-only flags, profit centers, price categories and treats to
 * extras already cached.
 */
namespace GalvaRix
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;

    using EZCommon;

    /// <summary>
    /// This class is a list of extras
    /// </summary>
    public class CExtrasList
    {
        /// <summary>
        /// extras list - all extras
        /// </summary>
        public Dictionary<int, CExtra> dicExtras;

        private string _sSQL_Select;

        private string sSQL;

        /// <summary>
        /// Overwritten by each LoadFromDB call; holds only the last load's data.
        /// </summary>
        private DataSet ds;

        private DataRow dr;

        /// <summary>
        /// Created by the first load that filters by parent department and reused afterwards. It
        /// therefore keeps the parent item id and language of that first load.
        /// </summary>
        private CDeptsRelations _DeptsTree;

        private short _iItemId;

        private short _iParentItemId;

        private EZCommon.BCDBInterface _DBInterface;

        public List<CExtra> lstExtras
        {
            get
            {
                // Lazy load when nothing is cached and an item id is set. It requests profit
                // centers and price categories as well.
                if (dicExtras.Count == 0 && _iItemId > 0)
                {
                    LoadFromDB(_iItemId, 0, _iParentItemId, eItemsType_t.All, true, true, _eLang);
                }
                // Builds a new list from the dictionary values on every access. Changes to the
                // list do not change the cache, but the CExtra objects are shared.
                return dicExtras.Values.ToList();
            }
        }

        /// <summary>
        /// Maps each non-empty barcode to the first cached extra that claimed it. A later extra
        /// with the same barcode is not added.
        /// </summary>
        private Dictionary<string, CExtra> dictBarCode = new Dictionary<string, CExtra>();

        private eLang_t _eLang = eLang_t.English;

        /// <summary>
        /// Time of the last successful LoadFromDB. The initial value is more than ten days in the
        /// past, so the first load is always full.
        /// </summary>
        private DateTime _dtLastLoad = Convert.ToDateTime("2001-01-01");

        /// <summary>
        /// Without an item id the lazy reloads never run, so this instance is filled only by
        /// explicit LoadFromDB calls.
        /// </summary>
        public CExtrasList(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
            dicExtras = new Dictionary<int, CExtra>();
        }

        public CExtrasList(BCDBInterface a_DBInterface, short iItemId, short iParentItemId, eLang_t eLang)
        {
            _iItemId = iItemId;
            _iParentItemId = iParentItemId;
            _eLang = eLang;
            _DBInterface = a_DBInterface;
            dicExtras = new Dictionary<int, CExtra>();
        }

        /// <summary>
        /// Clear on existed list
        /// </summary>
        public void Clear()
        {
            dicExtras.Clear();
            dictBarCode.Clear();
            // Resetting the load time makes the next LoadFromDB a full load instead of a merge.
            _dtLastLoad = Convert.ToDateTime("2001-01-01");
        }

        /// <summary>
        /// Refresh on existed list
        /// </summary>
        public void Refresh()
        {
            dt.Now();
            // Does not clear first. Within ten days of the last load this merges changes into the
            // cache; otherwise it reloads everything.
            LoadFromDB(_iItemId, 0, _iParentItemId, eItemsType_t.All, true, true, _eLang);
        }

        public CExtra GetExtraBy_sDesc(string sDesc)
        {
            if (dicExtras.Count == 0 && _iItemId > 0)
            {
                LoadFromDB(_iItemId, 0, _iParentItemId, eItemsType_t.All, true, true, _eLang);
            }

            CExtra result = null;
            CExtra extra = null;
            // Also matches stored descriptions whose quotes were doubled in the argument:
            // "Chef''s" finds a stored "Chef's". Returns the first match in the order of the
            // dictionary values, or null.
            for (int i = 0; result == null && i < lstExtras.Count; i++)
            {
                extra = lstExtras[i];
                if (extra.sDesc == sDesc || extra.sDesc == sDesc.Replace("''", "'"))
                {
                    result = extra;
                }
            }

            return result;
        }
        /// <summary>
        /// Returns the cached extra, trying the database at most twice before falling back to a
        /// placeholder CExtra with this id and an empty sDesc. The placeholder is stored in
        /// dicExtras but not in dictBarCode, and later calls return it without a query. The result
        /// is null only when the id is not positive and either no item id is set or the cache was
        /// loaded at the start of this call.
        /// </summary>
        public CExtra GetExtraBy_iExtraId(int iExtraId)
        {
            bool bAlreadyTried = false;
            if (dicExtras.Count == 0 && _iItemId > 0)
            {
                LoadFromDB(_iItemId, 0, _iParentItemId, eItemsType_t.All, true, true, _eLang);
                bAlreadyTried = true;
            }

            CExtra result = null;
            if (!dicExtras.ContainsKey(iExtraId))
            {
                // The cache was not empty, so the id may simply be newer than the cache. Clear
                // forces a full reload before falling back to a placeholder.
                if (_iItemId > 0 && !bAlreadyTried)
                {
                    Clear();
                    LoadFromDB(_iItemId, 0, _iParentItemId, eItemsType_t.All, true, true, _eLang);
                    if (!dicExtras.ContainsKey(iExtraId))
                    {
                        result = new CExtra(_DBInterface);
                        result.iExtraId = Convert.ToInt16(iExtraId);
                        result.sDesc = "";
                        dicExtras.Add(iExtraId, result);
                    }
                }
                else if (_iItemId > 0 && iExtraId > 0)
                {
                    // Requests just this extra. When the load earlier in this call succeeded,
                    // _dtLastLoad is recent, so this merges instead of clearing.
                    LoadFromDB(_iItemId, Convert.ToInt16(iExtraId), _iParentItemId, eItemsType_t.All, true, true, _eLang);
                    if (!dicExtras.ContainsKey(iExtraId))
                    {
                        result = new CExtra(_DBInterface);
                        result.iExtraId = Convert.ToInt16(iExtraId);
                        result.sDesc = "";
                        dicExtras.Add(iExtraId, result);
                    }
                }
                else if (iExtraId > 0)
                {
                    // With no item id there is nothing to query, so a placeholder is cached
                    // directly.
                    result = new CExtra(_DBInterface);
                    result.iExtraId = Convert.ToInt16(iExtraId);
                    result.sDesc = "";
                    dicExtras.Add(iExtraId, result);
                }
            }

            // Covers both an id found by a load and a placeholder just added.
            if (dicExtras.ContainsKey(iExtraId))
            {
                result = dicExtras[iExtraId];
            }


            return result;

        }
        /// <summary>
        /// This method returns CExtra from the list by its barCode.
        /// </summary>
        /// <param name="sBarCode">The barCode to search in the dictionary</param>
        /// <returns>CExtra item with barCode==sBarCode</returns>
        public CExtra GetExtraBy_sBarCode(string sBarCode)
        {
            //reload the list if no items exists
            if (dicExtras.Count == 0 && _iItemId > 0)
            {
                LoadFromDB(_iItemId, 0, _iParentItemId, eItemsType_t.All, true, true, _eLang);
            }

            CExtra result = null;
            // Tilde, tab and newline characters are removed before an exact, case-sensitive
            // lookup. A miss returns null without reloading, unlike GetExtraBy_iExtraId.
            sBarCode = sBarCode.Replace("~", "");
            sBarCode = sBarCode.Replace("\t", "");
            sBarCode = sBarCode.Replace("\n", "");
            if (dictBarCode.ContainsKey(sBarCode))
            {
                return dictBarCode[sBarCode];
            }

            return result;
        }

        /// <summary>
        /// Max Id on all extras. Using for add new extra on the list.
        /// </summary>
        public int iMaxExtraId
        {
            get
            {
                if (dicExtras.Count == 0 && _iItemId > 0)
                {
                    LoadFromDB(_iItemId, 0, _iParentItemId, eItemsType_t.All, true, true, _eLang);
                }

                // Starts at 0, so an empty cache, or one holding only non-positive ids, gives 0.
                int Result = 0;
                for (int i = 0; i < lstExtras.Count; ++i)
                {
                    CExtra extra = lstExtras[i];
                    if (extra.iExtraId > Result)
                    {
                        Result = extra.iExtraId;
                    }
                }

                return Result;
            }
        }

        /// <summary>
        /// These convenience overloads use iItemId as the parent item id too, and load neither
        /// profit centers nor price categories.
        /// </summary>
        public bool LoadFromDB(short iItemId, eLang_t eLang)
        {
            return LoadFromDB(iItemId, 0, iItemId, eItemsType_t.All, eLang);
        }

        public bool LoadFromDB(short iItemId, eItemsType_t eItemsType, eLang_t eLang)
        {
            return LoadFromDB(iItemId, 0, iItemId, eItemsType, eLang);
        }

        public bool LoadFromDB(short iItemId, short iExtraId, eLang_t eLang)
        {
            // A positive extra id selects SingleExtra; otherwise All is used.
            return LoadFromDB(iItemId, iExtraId, iItemId, iExtraId > 0 ? eItemsType_t.SingleExtra : eItemsType_t.All, eLang);
        }

        /// <summary>
        /// Profit centers and price categories are skipped here. The lazy loads in this class ask
        /// for both through the longer overload.
        /// </summary>
        public bool LoadFromDB(short iItemId, short iExtraId, short iParentItemId, eItemsType_t eItemsType, eLang_t eLang)
        {
            bool bWithProfitCenters = false;
            bool bWithPriceCategory = false;
            return LoadFromDB(iItemId, iExtraId, iParentItemId, eItemsType, bWithProfitCenters, bWithPriceCategory, eLang);
        }

        /// <summary>
        /// Returns false if anything throws. The cache then keeps whatever was merged before the
        /// failure; after a full load's clearing, that is only part of the rows. _dtLastLoad stays
        /// unchanged, so the next call repeats the same date range.
        /// </summary>
        public bool LoadFromDB(short iItemId, short a_iExtraId, short iParentItemId, eItemsType_t eItemsType, bool bWithProfitCenters, bool bWithPriceCategory, eLang_t eLang)
        {
            int iTmp;
            int iProblemIndex = 0;
            bool bIsLoaded = true;
            // Captured before any query runs, and stored as _dtLastLoad only on success.
            DateTime dtNow = dt.Now();
            // Example: a last load three days ago gives an incremental load, while one eleven days
            // ago, or the initial value, gives a full load.
            bool bOptimizedLoad = _dtLastLoad > DateTime.Today.AddDays(-10);

            try
            {
                if (!bOptimizedLoad)
                {
                    dicExtras.Clear();
                    dictBarCode.Clear();
                }

                // Full loads pass the fixed date 2000-01-01 instead of _dtLastLoad. Every join
                // query below makes the same choice.
                ds = _DBInterface.dsExtraInfo(iItemId, a_iExtraId, !bOptimizedLoad ? Convert.ToDateTime("2000-01-01") : _dtLastLoad);
                for (int i = 0; ds != null && ds.Tables.Count > 0 && i < ds.Tables[0].Rows.Count; i++)
                {
                    iProblemIndex = i;

                    dr = ds.Tables[0].Rows[i];

                    iTmp = Convert.ToInt16(dr["iExtraId"]);
                    CExtra extra;
                    // Existing CExtra objects are updated in place, so references handed out
                    // earlier see the new values.
                    if (dicExtras.ContainsKey(iTmp))
                    {
                        extra = dicExtras[iTmp];
                    }
                    else
                    {
                        extra = new CExtra(_DBInterface);
                    }

                    extra.iItemId = iItemId;
                    extra.iExtraId = Convert.ToInt16(dr["iExtraId"]);

                    extra.eExtraType = (eExtraType_t)Convert.ToInt16(dr["iExtraType"]);
                    extra.iDeptId = Convert.ToInt16(dr["iExtraType"]);
                    extra.sDesc = dr["sDesc"].ToString();
                    extra.eDebitType = (eDebitType_t)Convert.ToInt16(dr["iDebitType"]);
                    extra.cPrice = Convert.ToDecimal(dr["cPrice"]);
                    extra.cChildPrice = Convert.ToDecimal(dr["cChildPrice"]);
                    extra.bActive = Convert.ToBoolean(dr["bActive"]);
                    extra.bIsActivity = Convert.ToBoolean(dr["bIsActivity"]);
                    extra.cCost = Convert.ToDecimal(dr["cCost"]);
                    extra.bCostOnly = Convert.ToBoolean(dr["bCostOnly"]);
                    extra.cPropertyOwnerPercent = Convert.ToDecimal(dr["cPropertyOwnerPercent"]);
                    extra.iPackageId = Convert.ToInt16(dr["iPackageId"]);
                    extra.bPackageWithRoom = Convert.ToBoolean(dr["bPackageWithRoom"]);
                    extra.bPackageVirtual = Convert.ToBoolean(dr["bPackageVirtual"]);
                    extra.bPackageDynamic = Convert.ToBoolean(dr["bPackageDynamic"]);

                    extra.iActivityDefaultDuiration = Convert.ToInt16(dr["iActivityDefaultDuiration"]);
                    extra.bCPI = Convert.ToBoolean(dr["bCPI"]);
                    extra.bTuristNoVat = Convert.ToBoolean(dr["bTuristNoVat"]);

                    // The package total is reset before summing, so a reused object does not add
                    // to its old total. Lines whose cPrice cannot be converted are skipped: prices
                    // 30, 20 and DBNull give 50. A failure reading the lines table itself ends the
                    // whole load through the outer catch.
                    if (extra.iPackageId > 0)
                    {
                        extra.cPrice_PackageLines = 0;
                        DataSet dsPackageLines = _DBInterface.dsPackageLines(iItemId, extra.iPackageId);
                        foreach (DataRow drPackageLine in dsPackageLines.Tables[0].Rows)
                        {
                            try
                            {
                                extra.cPrice_PackageLines +=
                                  Convert.ToDecimal(drPackageLine["cPrice"]);
                            }
                            catch
                            {
                            }
                        }
                    }

                    extra.iSubDeptId = Convert.ToInt16(dr["iSubDeptId"]);
                    extra.sSubDeptDesc = dr["sSubDeptDesc"].ToString();
                    // Drops the old barcode key only when it points to this same object. A changed
                    // barcode then leaves no outdated entry, and another extra's claim on the old
                    // key is kept.
                    if (extra.sBarcode != null && dictBarCode.ContainsKey(extra.sBarcode) && dictBarCode[extra.sBarcode] == extra)
                    {
                        dictBarCode.Remove(extra.sBarcode);
                    }
                    extra.sBarcode = dr["sBarcode"].ToString();
                    extra.iSort = Convert.ToInt16(dr["iSort"]);
                    extra.cWeekendDiff = Convert.ToDecimal(dr["cWeekendDiff"]);
                    string sTmp = dr["sCookOptions"].ToString();
                    extra.sBonCookOptions = sTmp;
                    extra.iBonType = Convert.ToInt16(dr["iBonType"]);
                    extra.bFixedMenu = Convert.ToBoolean(dr["bFixedMenu"]);
                    extra.bNoCommissionToClerk = Convert.ToBoolean(dr["bNoCommissionToClerk"]);
                    extra.bByCouponOnly = Convert.ToBoolean(dr["bByCouponOnly"]);
                    extra.bTiming = Convert.ToBoolean(dr["bTiming"]);
                    extra.bProfitCenters = Convert.ToBoolean(dr["bProfitCenters"]);
                    extra.bPriceCategory = Convert.ToBoolean(dr["bPriceCategory"]);
                    extra.iFlag = Convert.ToInt16(dr["iFlag"]);
                    extra.iStock = Convert.ToInt16(dr["iStock"]);
                    extra.iDefaultQty = Convert.ToInt16(dr["iDefaultQty"]);
                    extra.iPack_ExtraId = Convert.ToInt16(dr["iPack_ExtraId"]);
                    extra.iPack_Qty = Convert.ToInt16(dr["iPack_Qty"]);

                    // In this mode only active extras whose iSubDeptId is 7, or lies under 7 in
                    // the department tree, are cached.
                    if (eItemsType == eItemsType_t.AllByParentDept)
                    {
                        if (extra.bActive)
                        {
                            short iDeptId = -1;
                            bool bValidDept = false;
                            if (_DeptsTree == null)
                            {
                                _DeptsTree = new CDeptsRelations(_DBInterface, iParentItemId, eLang);
                            }

                            iDeptId = extra.iSubDeptId;
                            if (iDeptId == 7) //Restaurant
                            {
                                bValidDept = true;
                            }
                            else
                            {
                                bValidDept = _DeptsTree.IsSonOf(7, iDeptId);
                            }

                            // An extra already cached that fails these checks is not removed; it
                            // stays with its updated fields.
                            if (bValidDept)
                            {
                                if (dicExtras.ContainsKey(iTmp))
                                {
                                    dicExtras[iTmp] = extra;
                                }
                                else
                                {
                                    dicExtras.Add(extra.iExtraId, extra);
                                }

                                if (extra.sBarcode != null && extra.sBarcode.Length > 0 && !dictBarCode.ContainsKey(extra.sBarcode))
                                {
                                    dictBarCode.Add(extra.sBarcode, extra);
                                }
                            }
                        }
                    }
                    else if (extra.bActive || eItemsType == eItemsType_t.SingleExtra || eItemsType == eItemsType_t.All)
                    {
                        // For Selected this is reached only with active extras. When no single
                        // extra is requested, Selected leaves out packages, coupon-debit extras
                        // and the BedsPrices, CategoryPrices, Comments and PriceChildsAdults
                        // types. All and SingleExtra keep inactive extras too.
                        if (eItemsType == eItemsType_t.Selected && a_iExtraId == 0 && (extra.bIsPackage || extra.eDebitType == eDebitType_t.Coupons || extra.eExtraType == eExtraType_t.BedsPrices || extra.eExtraType == eExtraType_t.CategoryPrices || extra.eExtraType == eExtraType_t.Comments || extra.eExtraType == eExtraType_t.PriceChildsAdults))
                        {
                            //nothing
                        }
                        else
                        {
                            if (dicExtras.ContainsKey(iTmp))
                            {
                                dicExtras[iTmp] = extra;
                            }
                            else
                            {
                                dicExtras.Add(extra.iExtraId, extra);
                            }

                            if (extra.sBarcode != null && extra.sBarcode.Length > 0 && !dictBarCode.ContainsKey(extra.sBarcode))
                            {
                                dictBarCode.Add(extra.sBarcode, extra);
                            }
                        }
                    }
                }

                //By Coupon Only
                DataView dv = _DBInterface.dvTblJoin_ByLeftId(iItemId, eJoinType_t.ExtrasByCouponOnly, a_iExtraId, !bOptimizedLoad ? Convert.ToDateTime("2000-01-01") : _dtLastLoad);
                // Coupon-only joins only ever set the flag to true, and rows whose extra is not
                // cached are ignored. The flag is cleared only by the bByCouponOnly column of a
                // reloaded main row.
                for (int i = 0; i < dv.Count; ++i)
                {
                    DataRowView drv = dv[i];

                    int iJoinType = Convert.ToInt32(drv["iJoinType"]);
                    iTmp = Convert.ToInt16(drv["iLeftId"]);
                    CExtra extra;
                    if (dicExtras.ContainsKey(iTmp))
                    {
                        extra = dicExtras[iTmp];
                    }
                    else
                    {
                        extra = null;
                    }//if we don't have the extra ??

                    if (extra != null)
                    {
                        extra.bByCouponOnly = true;
                    }
                }

                // Same handling for the meals coupon-only join.
                dv = _DBInterface.dvTblJoin_ByLeftId(iItemId, eJoinType_t.MealsByCouponOnly, a_iExtraId, !bOptimizedLoad ? Convert.ToDateTime("2000-01-01") : _dtLastLoad);
                for (int i = 0; i < dv.Count; ++i)
                {
                    DataRowView drv = dv[i];

                    int iJoinType = Convert.ToInt32(drv["iJoinType"]);
                    iTmp = Convert.ToInt16(drv["iLeftId"]);
                    CExtra extra;
                    if (dicExtras.ContainsKey(iTmp))
                    {
                        extra = dicExtras[iTmp];
                    }
                    else
                    {
                        extra = null;
                    }//if we don't have the extra ??

                    if (extra != null)
                    {
                        extra.bByCouponOnly = true;
                    }
                }

                #region ProfitCenters
                // Each row appends a profit center with iRightId as the department and sText as
                // the percent. The list is created when null but is not emptied here, so entries
                // are added after those from earlier loads.
                if (bWithProfitCenters)
                {
                    dv = _DBInterface.dvTblJoin_ByLeftId(iItemId, eJoinType_t.ExtrasByProfitCenters, a_iExtraId, !bOptimizedLoad ? Convert.ToDateTime("2000-01-01") : _dtLastLoad);
                    for (int i = 0; i < dv.Count; ++i)
                    {
                        DataRowView drv = dv[i];

                        short iLeftId = Convert.ToInt16(drv["iLeftId"]);
                        iTmp = Convert.ToInt16(drv["iLeftId"]);
                        CExtra extra;
                        if (dicExtras.ContainsKey(iTmp))
                        {
                            extra = dicExtras[iTmp];
                        }
                        else
                        {
                            extra = null;
                        }//if we don't have the extra ??

                        if (extra != null)
                        {
                            decimal dPercent;
                            try
                            {
                                // Converted with the current culture's number format; anything
                                // unconvertible gives 0.
                                dPercent = Convert.ToDecimal(drv["sText"]);
                            }
                            catch
                            {
                                dPercent = 0;
                            }

                            short iRightId = Convert.ToInt16(drv["iRightId"]);
                            if (extra.lstProfitCenters == null)
                            {
                                extra.lstProfitCenters = new List<CExtraProfitCenter>();
                            }

                            CExtraProfitCenter newItem = new CExtraProfitCenter();
                            newItem.iDeptId = iRightId;
                            newItem.cPercent = dPercent;
                            extra.lstProfitCenters.Add(newItem);
                        }
                    }
                }
                #endregion ProfitCenters

                #region PriceCategory
                // sText holds a price and an optional weekend price separated by a semicolon:
                // "120;150" gives 120 and 150, and "120" gives 120 and 0. If conversion fails, the
                // price becomes 0. Entries are keyed by category id, so a repeated category
                // replaces the earlier one.
                if (bWithPriceCategory)
                {
                    dv = _DBInterface.dvTblJoin_ByLeftId(iItemId, eJoinType_t.ExtrasByCategoryPrices, a_iExtraId, !bOptimizedLoad ? Convert.ToDateTime("2000-01-01") : _dtLastLoad);
                    decimal dPrice, dWeekendPrice;
                    dWeekendPrice = new decimal();
                    for (int i = 0; i < dv.Count; ++i)
                    {
                        DataRowView drv = dv[i];

                        short iLeftId = Convert.ToInt16(drv["iLeftId"]);
                        iTmp = Convert.ToInt16(drv["iLeftId"]);

                        CExtra extra;
                        if (dicExtras.ContainsKey(iTmp))
                        {
                            extra = dicExtras[iTmp];
                        }
                        else
                        {
                            extra = null;
                        }//if we don't have the extra ??

                        if (extra == null)
                        {
                        }
                        else
                        {
                            try
                            {
                                string[] sArr = drv["sText"].ToString().Split(Convert.ToChar(";"));
                                dPrice = Convert.ToDecimal(sArr[0]);
                                dWeekendPrice = 0;
                                if (sArr.Length > 1)
                                {
                                    dWeekendPrice = Convert.ToDecimal(sArr[1]);
                                }
                            }
                            catch
                            {
                                dPrice = 0;
                            }

                            short iRightId = Convert.ToInt16(drv["iRightId"]);
                            if (extra.lstPriceCategorys == null)
                            {
                                extra.lstPriceCategorys = new Dictionary<int, CExtraPriceCategory>();
                            }

                            CExtraPriceCategory newItem = new CExtraPriceCategory();
                            newItem.iCategoryId = iRightId;
                            newItem.cPrice = dPrice;
                            newItem.cWeekendPrice = dWeekendPrice;

                            extra.lstPriceCategorys[iRightId] = newItem;
                        }
                    }
                }
                #endregion PriceCategory

                #region Treats
                // Treats from TreatsToExtra are tagged with this item's id, and those from
                // TreatsByRelatedExtra below with iParentItemId. Both are stored under sKey, so an
                // equal key replaces the earlier entry.
                dv = _DBInterface.dvTblJoin_ByLeftId(iItemId, eJoinType_t.TreatsToExtra, a_iExtraId, !bOptimizedLoad ? Convert.ToDateTime("2000-01-01") : _dtLastLoad);
                for (int i = 0; i < dv.Count; ++i)
                {
                    DataRowView drv = dv[i];

                    short iLeftId = Convert.ToInt16(drv["iLeftId"]);
                    iTmp = Convert.ToInt16(drv["iLeftId"]);
                    CExtra extra;
                    if (dicExtras.ContainsKey(iTmp))
                    {
                        extra = dicExtras[iTmp];
                    }
                    else
                    {
                        extra = null;
                    }//if we don't have the extra ??

                    if (extra != null)
                    {
                        int iRightId = Convert.ToInt32(drv["iRightId"]);
                        if (extra.lstTreats == null)
                        {
                            extra.lstTreats = new Dictionary<string, CExtraTreat>();
                        }

                        CExtraTreat newItem = new CExtraTreat();
                        newItem.iTreatItemId = iItemId;
                        newItem.iTreatId = iRightId;

                        //add
                        extra.lstTreats[newItem.sKey] = newItem;
                    }
                }


                dv = _DBInterface.dvTblJoin_ByLeftId(iItemId, eJoinType_t.TreatsByRelatedExtra, a_iExtraId, !bOptimizedLoad ? Convert.ToDateTime("2000-01-01") : _dtLastLoad);
                for (int i = 0; i < dv.Count; ++i)
                {
                    DataRowView drv = dv[i];

                    short iLeftId = Convert.ToInt16(drv["iLeftId"]);
                    iTmp = Convert.ToInt16(drv["iLeftId"]);
                    CExtra extra;
                    if (dicExtras.ContainsKey(iTmp))
                    {
                        extra = dicExtras[iTmp];
                    }
                    else
                    {
                        extra = null;
                    }//if we don't have the extra ??

                    if (extra != null)
                    {
                        int iRightId = Convert.ToInt32(drv["iRightId"]);
                        if (extra.lstTreats == null)
                        {
                            extra.lstTreats = new Dictionary<string, CExtraTreat>();
                        }

                        CExtraTreat newItem = new CExtraTreat();
                        newItem.iTreatItemId = iParentItemId;
                        newItem.iTreatId = iRightId;

                        //add
                        extra.lstTreats[newItem.sKey] = newItem;
                    }
                }
                #endregion Treats
            }
            catch (Exception)
            {
                bIsLoaded = false;
            }

            if (bIsLoaded)
            {
                _dtLastLoad = dtNow;
            }

            return bIsLoaded;
        }
    }
}
