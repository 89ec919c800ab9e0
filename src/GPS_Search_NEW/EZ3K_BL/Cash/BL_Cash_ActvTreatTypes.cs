/*
 * Turns database rows about activity treatment types into bxActvTreatTypes objects for the base
 * class BCCash_ActvTreatTypes, querying through the injected BCDBInterface. Here the key is Int32
 * rather than Int16. The whole-item query is the same database call with key 0. Clean fills each
 * object from a DataRow, and the Copy overloads return new xActvTreatTypes instances built from
 * existing ones.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace GalvaRix.Cash
{
    public class CCash_ActvTreatTypes : EZCommon.Cash_Interface.BCCash_ActvTreatTypes
    {
        private EZCommon.BCDBInterface _DBInterface = null;

        public CCash_ActvTreatTypes(EZCommon.BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }

        public override EZCommon.Cash_Interface.bxActvTreatTypes NewLine(Int16 iItemId, Int32 PK)
        {
            EZCommon.Cash_Interface.bxActvTreatTypes L = new EZCommon.Cash_Interface.xActvTreatTypes();
            L.iItemId = iItemId;
            L.iTreatId = PK;
            return L;
        }

        protected override DataSet _ds(Int16 iItemId)
        {
            // Because it passes 0 as the key, this overload issues exactly the same query as
            // _ds(iItemId, 0).
            return _DBInterface.dsActvTreatTypes(iItemId, 0);

        }

        protected override DataSet _ds(Int16 iItemId, Int32 iPK)
        {
            return _DBInterface.dsActvTreatTypes(iItemId, iPK);
        }

        protected override void Clean(ref EZCommon.Cash_Interface.bxActvTreatTypes L, DataRow dr)
        {
            try
            {
                if (dr != null)
                {
                    L.bActive = dr.IsNull("bActive") || Convert.ToBoolean(dr["bActive"]);
                    L.iDeptId = dr.IsNull("iDeptId") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iDeptId"]);
                    L.iItemId = Convert.ToInt16(dr["iItemId"]);
                    // iTreatId is read as Int32, so a value such as 40000, which the Int16 columns
                    // would reject, loads here. A null defaults to 0, and null sColor or sDesc
                    // become empty strings.
                    L.iTreatId = dr.IsNull("iTreatId") ? 0 : Convert.ToInt32(dr["iTreatId"]);
                    L.sDesc = dr.IsNull("sDesc") ? "" : dr["sDesc"].ToString();
                    L.sColor = dr.IsNull("sColor") ? "" : dr["sColor"].ToString();
                }
            }
            catch (Exception ex)
            {
                throw new Exception();
            }
        }

        protected override List<EZCommon.Cash_Interface.bxActvTreatTypes> Copy(List<EZCommon.Cash_Interface.bxActvTreatTypes> lstToCopy)
        {
            List<EZCommon.Cash_Interface.bxActvTreatTypes> lstCopie = new List<EZCommon.Cash_Interface.bxActvTreatTypes>();
            foreach (EZCommon.Cash_Interface.bxActvTreatTypes item in lstToCopy)
            {
                lstCopie.Add(new EZCommon.Cash_Interface.xActvTreatTypes(item));
            }
            return lstCopie;
        }

        protected override EZCommon.Cash_Interface.bxActvTreatTypes Copy(EZCommon.Cash_Interface.bxActvTreatTypes ToCopy)
        {
            return new EZCommon.Cash_Interface.xActvTreatTypes(ToCopy);
        }


    }
}
