/*
 * Turns database user rows into bxUsers objects for the base class BCCash_Users, querying through
 * the injected BCDBInterface by item alone or by item and Int32 user key. Clean sets account,
 * contact and permission fields from a DataRow. NewLine starts a blank entry for a given item and
 * user, and the Copy overloads return new xUsers instances built from existing ones.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace GalvaRix.Cash
{
    public class CCash_Users : EZCommon.Cash_Interface.BCCash_Users
    {
        private EZCommon.BCDBInterface _DBInterface = null;

        public CCash_Users(EZCommon.BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }

        public override EZCommon.Cash_Interface.bxUsers NewLine(Int16 iItemId, Int32 iPK)
        {
            EZCommon.Cash_Interface.bxUsers L = new EZCommon.Cash_Interface.xUsers();
            L.iItemId = iItemId;
            L.iUserId = iPK;
            return L;

        }

        protected override DataSet _ds(Int16 iItemId)
        {
            return _DBInterface.dsUsers(iItemId);
        }

        protected override DataSet _ds(Int16 iItemId, Int32 iPK)
        {
            return _DBInterface.dsUsers(iItemId, iPK);
        }



        protected override void Clean(ref EZCommon.Cash_Interface.bxUsers L, DataRow dr)
        {
            // Any failure inside this block leaves the method as a new plain Exception. That
            // includes a null iItemId, which Convert.ToInt16 cannot convert. Fields set before the
            // failing column keep their new values.
            try
            {
                if (dr != null)
                {
                    // The two flags default in opposite directions: a null bActive gives true,
                    // while a null bMidaliaNewsLetter gives false. iBranchItemId and iPermission
                    // are read as Int16, so 40000 in either raises OverflowException. iUserId is
                    // read as Int32 and defaults to 0.
                    L.bActive = dr.IsNull("bActive") || Convert.ToBoolean(dr["bActive"]);
                    L.iItemId = Convert.ToInt16(dr["iItemId"]);
                    L.bMidaliaNewsLetter = (dr.IsNull("bMidaliaNewsLetter") ? false : Convert.ToBoolean(dr["bMidaliaNewsLetter"]));
                    L.iBranchItemId = dr.IsNull("iBranchItemId") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iBranchItemId"]);
                    L.iPermission = dr.IsNull("iPermission") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iPermission"]);
                    L.iUserId = dr.IsNull("iUserId") ? 0 : Convert.ToInt32(dr["iUserId"]);
                    L.sEMailAdd = dr.IsNull("sEMailAdd") ? "" : dr["sEMailAdd"].ToString();
                    L.sFullName = dr.IsNull("sFullName") ? "" : dr["sFullName"].ToString();
                    L.sTel1 = dr.IsNull("sTel1") ? "" : dr["sTel1"].ToString();
                    L.sUserName = dr.IsNull("sUserName") ? "" : dr["sUserName"].ToString();
                    L.sUserPwd = dr.IsNull("sUserPwd") ? "" : dr["sUserPwd"].ToString();
                }
            }
            catch (Exception ex)
            {
                throw new Exception();
            }

        }



        protected override List<EZCommon.Cash_Interface.bxUsers> Copy(List<EZCommon.Cash_Interface.bxUsers> lstToCopy)
        {
            List<EZCommon.Cash_Interface.bxUsers> lstCopie = new List<EZCommon.Cash_Interface.bxUsers>();
            foreach (EZCommon.Cash_Interface.bxUsers item in lstToCopy)
            {
                lstCopie.Add(new EZCommon.Cash_Interface.xUsers(item));
            }
            return lstCopie;
        }

        protected override EZCommon.Cash_Interface.bxUsers Copy(EZCommon.Cash_Interface.bxUsers ToCopy)
        {
            return new EZCommon.Cash_Interface.xUsers(ToCopy);
        }


    }
}
