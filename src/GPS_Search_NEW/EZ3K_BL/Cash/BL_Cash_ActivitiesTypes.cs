/*
 * Turns database rows about activity types into bxActivitiesTypes objects for the base class
 * BCCash_ActivitiesTypes. Queries go through the injected BCDBInterface, either by item alone or
 * by item and Int16 key. Clean converts each DataRow into field values and gives nulls a default.
 * NewLine builds a blank entry for a given item and key, and the two Copy overloads return new
 * xActivitiesTypes instances built from existing ones.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace GalvaRix.Cash
{
    public class CCash_ActivitiesTypes : EZCommon.Cash_Interface.BCCash_ActivitiesTypes
    {
        /// <summary>
        /// Set by the constructor and read by both _ds overloads for every query.
        /// </summary>
        private EZCommon.BCDBInterface _DBInterface = null;

        public CCash_ActivitiesTypes(EZCommon.BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }

        public override EZCommon.Cash_Interface.bxActivitiesTypes NewLine(Int16 iItemId, Int16 iPK)
        {
            EZCommon.Cash_Interface.bxActivitiesTypes L = new EZCommon.Cash_Interface.xActivitiesTypes();
            L.iItemId = iItemId;
            L.iActivityId = iPK;
            return L;
        }

        protected override DataSet _ds(Int16 iItemId)
        {
            return _DBInterface.dsActivitiesTypes(iItemId);

        }

        protected override DataSet _ds(Int16 iItemId, Int16 iPK)
        {
            return _DBInterface.dsActivitiesTypes(iItemId, iPK);
        }

        protected override void Clean(ref EZCommon.Cash_Interface.bxActivitiesTypes L, DataRow dr)
        {
            // Any conversion failure leaves this method as a new plain Exception. For example, an
            // iQty of 40000 is over the Int16 limit and raises OverflowException inside the block.
            // Fields assigned before the failing column keep their new values.
            try
            {
                if (dr != null)
                {
                    // A null bActive counts as active: null gives true, 1 gives true and 0 gives
                    // false. The other numeric columns default to 0 on null. iItemId has no null
                    // check, so a null there fails Convert.ToInt16.
                    L.bActive = dr.IsNull("bActive") || Convert.ToBoolean(dr["bActive"]);
                    L.iItemId = Convert.ToInt16(dr["iItemId"]);
                    L.iActivityId = dr.IsNull("iActivityId") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iActivityId"]);
                    L.iDefaultCleanId = dr.IsNull("iDefaultCleanId") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iDefaultCleanId"]);
                    L.iDeptId = dr.IsNull("iDeptId") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iDeptId"]);
                    L.iQty = dr.IsNull("iQty") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iQty"]);
                    L.iSort = dr.IsNull("iSort") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iSort"]);
                    L.iType = dr.IsNull("iType") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iType"]);

                    L.sDesc = dr.IsNull("sDesc") ? "" : dr["sDesc"].ToString();

                }
            }
            catch (Exception ex)
            {
                throw new Exception();
            }
        }

        protected override List<EZCommon.Cash_Interface.bxActivitiesTypes> Copy(List<EZCommon.Cash_Interface.bxActivitiesTypes> lstToCopy)
        {
            List<EZCommon.Cash_Interface.bxActivitiesTypes> lstCopie = new List<EZCommon.Cash_Interface.bxActivitiesTypes>();
            // A null list throws at the foreach, and an empty list gives an empty result.
            foreach (EZCommon.Cash_Interface.bxActivitiesTypes item in lstToCopy)
            {
                lstCopie.Add(new EZCommon.Cash_Interface.xActivitiesTypes(item));
            }
            return lstCopie;
        }

        protected override EZCommon.Cash_Interface.bxActivitiesTypes Copy(EZCommon.Cash_Interface.bxActivitiesTypes ToCopy)
        {
            return new EZCommon.Cash_Interface.xActivitiesTypes(ToCopy);
        }
    }
}
