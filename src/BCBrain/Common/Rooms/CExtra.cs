/*
 * Wraps a single extra record. Fill copies one database row into the inherited BCExtra fields, and
 * InsUpd and Delete send the current object back through the database interface. Delete does not
 * remove the row: it clears bActive and saves, so the record stays in the data. Extras with a
 * package id also get the summed price of their package lines.
 */
namespace GalvaRix
{
    using System;
    using System.Data;

    using EZCommon;

    public class CExtra : BCExtra
    {
        private BCDBInterface _DBInterface;

        public CExtra(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }

        /// <summary>
        /// Succeeds when InsUpdExtra returns a positive value. bActive stays false on this object
        /// even if the save fails.
        /// </summary>
        public bool Delete()
        {
            bActive = false;
            return _DBInterface.InsUpdExtra(this) > 0;
        }

        public short InsUpd()
        {
            return _DBInterface.InsUpdExtra(this);
        }

        /// <summary>
        /// Every returned row overwrites all fields, so with several rows the last one wins, and
        /// with none the object keeps its previous values. Integer, decimal and boolean columns go
        /// through Convert, which throws on DBNull. Text columns use ToString, which gives an empty
        /// string for DBNull.
        /// </summary>
        public void Fill(short iItemId, short iExtraId)
        {
            DataSet ds = _DBInterface.dsExtraInfo(iItemId, iExtraId);

            for (int i = 0; ds != null && ds.Tables.Count > 0 && i < ds.Tables[0].Rows.Count; i++)
            {
                DataRow dr = ds.Tables[0].Rows[i];

                iExtraId = Convert.ToInt16(dr["iExtraId"]);

                this.iItemId = iItemId;
                this.iExtraId = Convert.ToInt16(dr["iExtraId"]);
                eExtraType = (eExtraType_t)Convert.ToInt16(dr["iExtraType"]);
                // iDeptId is read from the iExtraType column, the same column as eExtraType.
                iDeptId = Convert.ToInt16(dr["iExtraType"]);
                sDesc = dr["sDesc"].ToString();
                eDebitType = (eDebitType_t)Convert.ToInt16(dr["iDebitType"]);
                cPrice = Convert.ToDecimal(dr["cPrice"]);
                cChildPrice = Convert.ToDecimal(dr["cChildPrice"]);
                bActive = Convert.ToBoolean(dr["bActive"]);
                bIsActivity = Convert.ToBoolean(dr["bIsActivity"]);
                cCost = Convert.ToDecimal(dr["cCost"]);
                bCostOnly = Convert.ToBoolean(dr["bCostOnly"]);
                cPropertyOwnerPercent = Convert.ToDecimal(dr["cPropertyOwnerPercent"]);
                iPackageId = Convert.ToInt16(dr["iPackageId"]);
                bPackageWithRoom = Convert.ToBoolean(dr["bPackageWithRoom"]);
                bPackageVirtual = Convert.ToBoolean(dr["bPackageVirtual"]);
                bPackageDynamic = Convert.ToBoolean(dr["bPackageDynamic"]);

                iActivityDefaultDuiration = Convert.ToInt16(dr["iActivityDefaultDuiration"]);
                bCPI = Convert.ToBoolean(dr["bCPI"]);
                bTuristNoVat = Convert.ToBoolean(dr["bTuristNoVat"]);

                // Relies on iPackageId having been set above from the same row. The sum is the
                // first cell of the Sum_PackageLines query, and any failure leaves
                // cPrice_PackageLines unchanged.
                if (iPackageId > 0)
                {
                    try
                    {
                        cPrice_PackageLines = Convert.ToDecimal(
                            _DBInterface.dsSwitch(iItemId,
                            "Sum_PackageLines", new string[] { "iPackageId", iPackageId.ToString() }).Tables[0].Rows[0][0]);
                    }
                    catch
                    {
                    }
                }

                iSubDeptId = Convert.ToInt16(dr["iSubDeptId"]);
                sSubDeptDesc = dr["sSubDeptDesc"].ToString();
                sBarcode = dr["sBarcode"].ToString();
                iSort = Convert.ToInt16(dr["iSort"]);
                cWeekendDiff = Convert.ToDecimal(dr["cWeekendDiff"]);
                string sTmp = dr["sCookOptions"].ToString();
                sBonCookOptions = sTmp;
                iBonType = Convert.ToInt16(dr["iBonType"]);
                bFixedMenu = Convert.ToBoolean(dr["bFixedMenu"]);
                bNoCommissionToClerk = Convert.ToBoolean(dr["bNoCommissionToClerk"]);
                bByCouponOnly = Convert.ToBoolean(dr["bByCouponOnly"]);
                bTiming = Convert.ToBoolean(dr["bTiming"]);
                bProfitCenters = Convert.ToBoolean(dr["bProfitCenters"]);
                bPriceCategory = Convert.ToBoolean(dr["bPriceCategory"]);
                iFlag = Convert.ToInt16(dr["iFlag"]);
                iStock = Convert.ToInt16(dr["iStock"]);
                iDefaultQty = Convert.ToInt16(dr["iDefaultQty"]);
                iPack_ExtraId = Convert.ToInt16(dr["iPack_ExtraId"]);
                iPack_Qty = Convert.ToInt16(dr["iPack_Qty"]);
            }
        }
    }
}
