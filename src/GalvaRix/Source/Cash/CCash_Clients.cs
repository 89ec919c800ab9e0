/*
 * Gives the client cache its client-specific pieces: fetching client rows through the database
 * interface, turning a row into a light client object, and making new copies for callers. The
 * BCCash_Clients base decides when each of these overrides is called.
 */
using System;
using System.Collections.Generic;
using System.Data;

using EZCommon;
using EZCommon.Cash_Interface;

namespace GalvaRix.Cash
{
    public class CCash_Clients : BCCash_Clients
    {
        #region::Members
        #region::DB Interface
        private BCDBInterface _DBInterface;
        #endregion
        #endregion


        #region::CTR&DTR
        public CCash_Clients(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }
        #endregion

        /// <summary>
        /// Builds an empty client keyed only by item id and client id; every other field keeps its
        /// xClientLight default until Clean fills it.
        /// </summary>
        public override bxClientLight NewLine(short iItemId, int iPK)
        {
            bxClientLight NewClient = new xClientLight();
            NewClient.iItemId = iItemId;
            NewClient.iClientId = iPK;

            return NewClient;
        }

        protected override DataSet _ds(short iItemId)
        {
            // The item-only fetch passes 0 as the key to the same call the keyed overload uses.
            return _DBInterface.dsClientLight(iItemId, 0);
        }

        protected override DataSet _ds(short iItemId, int iPK)
        {
            return _DBInterface.dsClientLight(iItemId, iPK);
        }

        /// <summary>
        /// Fills L from dr and leaves L as it was when dr is null. Null columns take defaults:
        /// no-VAT true, VIP false, Hebrew language and empty strings. Any conversion failure is
        /// rethrown as a plain Exception that carries no inner exception.
        /// </summary>
        protected override void Clean(ref bxClientLight L, DataRow dr)
        {
            try
            {
                if (dr != null)
                {
                    L.bClientNoVat = dr.IsNull("bNoVat") == false ? Convert.ToBoolean(dr["bNoVat"]) : true;
                    L.bVIP = dr.IsNull("bVIP") == false ? Convert.ToBoolean(dr["bVIP"]) : false;
                    L.eLang = dr.IsNull("iLang") == false ? (eLang_t)Convert.ToInt16(dr["iLang"]) : eLang_t.langHebrew;
                    L.sAddress = dr.IsNull("sAddress") == false ? dr["sAddress"].ToString() : "";
                    L.sFullName = dr.IsNull("sFullName") == false ? dr["sFullName"].ToString() : "";
                    L.sHashClientId = dr.IsNull("sHashClientId") == false ? dr["sHashClientId"].ToString() : "";
                    L.sTel1 = dr.IsNull("sTel1") == false ? dr["sTel1"].ToString() : "";
                    L.sID = dr.IsNull("sID") == false ? dr["sID"].ToString() : "";
                }
            }
            catch (Exception)
            {
                throw new Exception();
            }
        }

        protected override bxClientLight Copy(bxClientLight ToCopy)
        {
            return new xClientLight(ToCopy);
        }

        protected override
            List<bxClientLight> Copy(List<bxClientLight> lstToCopy)
        {
            // Each element is wrapped in a new xClientLight built from it, and the list itself is
            // new, so adding or removing entries in the result leaves lstToCopy untouched.
            List<bxClientLight> lst = new List<bxClientLight>();
            foreach(bxClientLight L in lstToCopy)
                lst.Add(new xClientLight(L));
            return lst;
        }
    }

    public class CCash_CClientLight : xClientLight
    {
        public bool bClean;

        public CCash_CClientLight()
        {
        }
    }


}
