/*
 * Client record filled from the first row of the client details query, which is looked up by item
 * and client id.
 */
using System;
using System.Data;

namespace EZCommon
{
    public abstract class BCClient
    {
        public int iClientId;
        public int iCountryId;
        public short iLang;
        public bool bNoVat;
        public string sFullName = "";
        public string sEmailAdd = "";
        public string sAddress = "";
        public string sAddress2 = "";
        public string sZipCode = "";
        public string sTel1 = "";
        public string sTel2 = "";
        public string sFax = "";
        public string sID = "";
        public string sRemark = "";

        /// <summary>
        /// Returns false and leaves every field unchanged when no row comes back; otherwise it
        /// copies the first row. iClientId is taken from the argument, not the row. Numeric and
        /// boolean columns throw if they hold DBNull, while text columns become empty strings.
        /// </summary>
        public bool Fill(BCDBInterface a_DBInterface, short iItemId, int a_iClientId)
        {
            DataTable dtbl = a_DBInterface.dsClientDetails(iItemId, a_iClientId).Tables[0];
            if (dtbl.Rows.Count == 0)
            {
                return false;
            }
            DataRow dr = dtbl.Rows[0];
            iClientId = a_iClientId;
            iCountryId = Convert.ToInt32(dr["iCountryId"]);
            iLang = Convert.ToInt16(dr["iLang"]);
            bNoVat = Convert.ToBoolean(dr["bNoVat"]);
            sFullName = dr["sFullName"].ToString();
            sEmailAdd = dr["sEmailAdd"].ToString();
            sAddress = dr["sAddress"].ToString();
            sAddress2 = dr["sAddress2"].ToString();
            sZipCode = dr["sZipCode"].ToString();
            sTel1 = dr["sTel1"].ToString();
            sTel2 = dr["sTel2"].ToString();
            sFax = dr["sFax"].ToString();
            sID = dr["sID"].ToString();
            sRemark = dr["sRemark"].ToString();
            return true;
        }
    }
}
