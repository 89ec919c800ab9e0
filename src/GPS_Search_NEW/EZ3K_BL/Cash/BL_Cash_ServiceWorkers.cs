/*
 * Turns database rows about service workers into bxServiceWorkers objects for the base class
 * BCCash_ServiceWorkers, querying through the injected BCDBInterface. A key of 0 is answered
 * without touching the database. The whole-item query sends 0 as the key to the database call.
 * Clean copies worker fields from a DataRow, and the Copy overloads return new xServiceWorkers
 * instances.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace GalvaRix.Cash
{
    public class CCash_ServiceWorkers : EZCommon.Cash_Interface.BCCash_ServiceWorkers
    {
        private EZCommon.BCDBInterface _DBInterface = null;


        public CCash_ServiceWorkers(EZCommon.BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }

        public override EZCommon.Cash_Interface.bxServiceWorkers NewLine(Int16 iItemId, Int16 iPK)
        {
            EZCommon.Cash_Interface.bxServiceWorkers L = new EZCommon.Cash_Interface.xServiceWorkers();
            L.iItemId = iItemId;
            L.iWorkerId = iPK;
            return L;

        }

        protected override DataSet _ds(Int16 iItemId, Int16 iPK)
        {
            DataSet ds = null;
            // Key 0 returns a DataSet holding one table with no columns or rows. Code that reads
            // Tables[0] finds it present but empty, not a database result.
            if (iPK == 0)
            {
                ds = new DataSet();
                ds.Tables.Add(new DataTable());
            }
            else
            {
                ds = _DBInterface.dsServiceWorkers(iItemId, iPK);
            }
            return ds;
        }


        protected override DataSet _ds(Int16 iItemId)
        {
            // This overload sends key 0 to dsServiceWorkers instead of short-circuiting, so it can
            // give a different result from _ds(iItemId, 0) for the same item.
            return _DBInterface.dsServiceWorkers(iItemId, Convert.ToInt16(0));
        }

        protected override void Clean(ref EZCommon.Cash_Interface.bxServiceWorkers L, DataRow dr)
        {
            // There is no try block here, so conversion errors reach the caller with their own
            // type, such as OverflowException for an iWorkerType of 40000. iWorkerId and iItemId
            // have no null default, so a null in either fails conversion.
            if (dr != null)
            {
                L.bActive = dr.IsNull("bActive") || Convert.ToBoolean(dr["bActive"]);
                L.iItemId = Convert.ToInt16(dr["iItemId"]);
                L.iTreats = dr.IsNull("iTreats") ? 0 : Convert.ToInt32(dr["iTreats"]);
                L.iWorkerType = dr.IsNull("iWorkerType") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iWorkerType"]);
                L.iWorkerId = Convert.ToInt16(dr["iWorkerId"]);
                L.sColor = dr.IsNull("sColor") ? "" : dr["sColor"].ToString();
                L.sEMailAdd = dr.IsNull("sEMailAdd") ? "" : dr["sEMailAdd"].ToString();
                L.sName = dr.IsNull("sName") ? "" : dr["sName"].ToString();
                L.sTel1 = dr.IsNull("sTel1") ? "" : dr["sTel1"].ToString();
            }
        }

        protected override List<EZCommon.Cash_Interface.bxServiceWorkers> Copy(List<EZCommon.Cash_Interface.bxServiceWorkers> lstToCopy)
        {
            List<EZCommon.Cash_Interface.bxServiceWorkers> lstCopie = new List<EZCommon.Cash_Interface.bxServiceWorkers>();
            foreach (EZCommon.Cash_Interface.bxServiceWorkers item in lstToCopy)
            {
                lstCopie.Add(new EZCommon.Cash_Interface.xServiceWorkers(item));
            }
            return lstCopie;
        }

        protected override EZCommon.Cash_Interface.bxServiceWorkers Copy(EZCommon.Cash_Interface.bxServiceWorkers ToCopy)
        {
            return new EZCommon.Cash_Interface.xServiceWorkers(ToCopy);
        }


    }
}
