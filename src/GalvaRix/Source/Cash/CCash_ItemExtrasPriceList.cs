/*
 * Supplies the item-extras price-list cache with its row handling: fetching rows per item, or per
 * item and extra id, through the database interface, mapping each row onto an
 * xItemExtrasPriceList, and producing new copies for callers. NewLine creates a blank entry keyed
 * by item and extra id, and Clean fills an existing entry field by field from a row. The
 * BCCash_ItemExtrasPriceList base decides when each override runs.
 */
using System;
using System.Collections.Generic;
using System.Data;

using EZCommon;
using EZCommon.Cash_Interface;

namespace GalvaRix.Cash
{
    public class CCash_ItemExtrasPriceList : BCCash_ItemExtrasPriceList
    {
        #region::Members
        #region::DB Interface
        private BCDBInterface _DBInterface;
        #endregion
        #endregion

        #region::CTR&DTR
        public CCash_ItemExtrasPriceList(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }
        #endregion

        /// <summary>
        /// Only iItemId and iExtraId are set; prices, flags and texts keep their
        /// xItemExtrasPriceList defaults until Clean fills them.
        /// </summary>
        public override bxItemExtrasPriceList NewLine(short iItemId, int iPK)
        {
            bxItemExtrasPriceList NewClient = new xItemExtrasPriceList();
            NewClient.iItemId = iItemId;
            NewClient.iExtraId = iPK;

            return NewClient;
        }

        protected override DataSet _ds(short iItemId)
        {
            // The item-only fetch passes 0 as the extra id to the call the keyed overload uses.
            return _DBInterface.dsItemExtrasPriceList(iItemId, 0);
        }

        protected override DataSet _ds(short iItemId, int iPK)
        {
            return _DBInterface.dsItemExtrasPriceList(iItemId, iPK);
        }

        /// <summary>
        /// Copies each listed column of dr into L, and leaves L as it was when dr is null. Null
        /// columns take defaults: every boolean flag becomes true, decimals and integers 0, and
        /// strings empty. Any failure, including a bad cast, is rethrown as a plain Exception that
        /// carries no inner exception.
        /// </summary>
        protected override void Clean(ref bxItemExtrasPriceList L, DataRow dr)
        {
            try
            {
                if (dr != null)
                {
                    // A null bActive, like every flag here, reads as true, so a row with no value
                    // is treated as active.
                    L.bActive = dr.IsNull("bActive") == false ? Convert.ToBoolean(dr["bActive"]) : true;
                    L.bBon = dr.IsNull("bBon") == false ? Convert.ToBoolean(dr["bBon"]) : true;
                    L.bCostOnly = dr.IsNull("bCostOnly") == false ? Convert.ToBoolean(dr["bCostOnly"]) : true;
                    L.bCPI = dr.IsNull("bCPI") == false ? Convert.ToBoolean(dr["bCPI"]) : true;
                    L.bFixedMenu = dr.IsNull("bFixedMenu") == false ? Convert.ToBoolean(dr["bFixedMenu"]) : true;
                    L.bIsJoinActivity = dr.IsNull("bIsJoinActivity") == false ? Convert.ToBoolean(dr["bIsJoinActivity"]) : true;
                    L.bNoCommissionToClerk = dr.IsNull("bNoCommissionToClerk") == false ? Convert.ToBoolean(dr["bNoCommissionToClerk"]) : true;
                    L.bTiming = dr.IsNull("bTiming") == false ? Convert.ToBoolean(dr["bTiming"]) : true;
                    L.bTuristNoVat = dr.IsNull("bTuristNoVat") == false ? Convert.ToBoolean(dr["bTuristNoVat"]) : true;
                    L.cChildPrice = dr.IsNull("cChildPrice") == false ? Convert.ToDecimal(dr["cChildPrice"]) : 0;
                    L.cCost = dr.IsNull("cCost") == false ? Convert.ToDecimal(dr["cCost"]) : 0;
                    L.cPrice = dr.IsNull("cPrice") == false ? Convert.ToDecimal(dr["cPrice"]) : 0;
                    L.cPropertyOwnerPercent = dr.IsNull("cPropertyOwnerPercent") == false ? Convert.ToDecimal(dr["cPropertyOwnerPercent"]) : 0;
                    L.cWeekendDiff = dr.IsNull("cWeekendDiff") == false ? Convert.ToDecimal(dr["cWeekendDiff"]) : 0;
                    // iItemId is the only column read without a null check; a DBNull there makes
                    // Convert.ToInt16 throw, which ends in the catch below.
                    L.iItemId = Convert.ToInt16(dr["iItemId"]);
                    L.iActivityDefaultDuiration = dr.IsNull("iActivityDefaultDuiration") == false ? Convert.ToInt16(dr["iActivityDefaultDuiration"]) : (Int16)0;
                    L.iDebitType = dr.IsNull("iDebitType") == false ? Convert.ToInt16(dr["iDebitType"]) : (Int16)0;
                    L.iDefaultQty = dr.IsNull("iDefaultQty") == false ? Convert.ToInt16(dr["iDefaultQty"]) : (Int16)0;
                    // iExtraId and iFlag are read as 32-bit ints and the other integer columns as
                    // 16-bit, so a stored value above 32767 in a 16-bit column makes
                    // Convert.ToInt16 throw an OverflowException.
                    L.iExtraId = dr.IsNull("iExtraId") == false ? Convert.ToInt32(dr["iExtraId"]) : 0;
                    L.iSort = dr.IsNull("iSort") == false ? Convert.ToInt16(dr["iSort"]) : (Int16)0;
                    L.iExtraType = dr.IsNull("iExtraType") == false ? Convert.ToInt16(dr["iExtraType"]) : (Int16)0;
                    L.iFlag = dr.IsNull("iFlag") == false ? Convert.ToInt32(dr["iFlag"]) : 0;
                    L.iPack_ExtraId = dr.IsNull("iPack_ExtraId") == false ? Convert.ToInt16(dr["iPack_ExtraId"]) : (Int16)0;
                    L.iPack_Qty = dr.IsNull("iPack_Qty") == false ? Convert.ToInt16(dr["iPack_Qty"]) : (Int16)0;
                    L.iStock = dr.IsNull("iStock") == false ? Convert.ToInt16(dr["iStock"]) : (Int16)0;
                    L.iSubDeptId = dr.IsNull("iSubDeptId") == false ? Convert.ToInt16(dr["iSubDeptId"]) : (Int16)0;
                    L.sBarcode = dr.IsNull("sBarcode") == false ? dr["sBarcode"].ToString() : "";
                    L.sCookOptions = dr.IsNull("sCookOptions") == false ? dr["sCookOptions"].ToString() : "";
                    L.sDesc = dr.IsNull("sDesc") == false ? dr["sDesc"].ToString() : "";
                    L.sDesc_1 = dr.IsNull("sDesc_1") == false ? dr["sDesc_1"].ToString() : "";
                }
            }
            catch (Exception)
            {
                throw new Exception();
            }
        }


        protected override bxItemExtrasPriceList Copy(bxItemExtrasPriceList ToCopy)
        {
            return new xItemExtrasPriceList(ToCopy);
        }

        protected override
            List<bxItemExtrasPriceList> Copy(List<bxItemExtrasPriceList> lstToCopy)
        {
            // Each element is wrapped in a new xItemExtrasPriceList built from it, and the list is
            // new, so adding or removing entries in the result leaves lstToCopy untouched.
            List<bxItemExtrasPriceList> lst = new List<bxItemExtrasPriceList>();
            foreach (bxItemExtrasPriceList L in lstToCopy)
                lst.Add(new xItemExtrasPriceList(L));
            return lst;
        }
    }
}
