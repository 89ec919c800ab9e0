/*
 * Reads parameters for an item id and key through the injected database interface, whose dsParams
 * result feeds the base class. Clean maps each DataRow into a bxParams, and the Copy overloads
 * duplicate single entries or lists as xParams. GetParam and GetdtParam return the string or date
 * field of the entry produced by the inherited Get.
 */
using EZCommon.Cash_Interface;
using System;
using System.Collections.Generic;
using System.Data;

namespace GalvaRix.Cash {

    public class CCash_Params : BCCash_Params {
        private EZCommon.BCDBInterface _DBInterface;

        public CCash_Params(EZCommon.BCDBInterface a_DBInterface) {
            _DBInterface = a_DBInterface;
        }

        /// <summary>
        /// Sets only the item id and key, leaving sValue and dtValue at their defaults.
        /// </summary>
        public override bxParams NewLine(short iItemId, string PK) {
            bxParams L = new xParams();
            L.iItemId = iItemId;
            L.sParam = PK;
            return L;
        }

        public override string GetParam(short iItemId, string PK) {
            return Get(iItemId, PK).sValue;
        }

        public override DateTime GetdtParam(short iItemId, string PK) {
            return Get(iItemId, PK).dtValue;
        }

        protected override DataSet _ds(short iItemId, string PK) {
            return _DBInterface.dsParams(iItemId, PK);
        }

        protected override void Clean(ref bxParams L, DataRow dr) {
            try {
                // A null row leaves L untouched.
                if (dr != null) {
                    L.iItemId = Convert.ToInt16(dr["iItemId"]);
                    L.sParam = (dr.IsNull("sParam")) ? "" : dr["sParam"].ToString();
                    L.sValue = (dr.IsNull("sValue")) ? "" : dr["sValue"].ToString();
                    // A null dtValue becomes 2001-01-01 instead of failing the conversion.
                    L.dtValue = (dr.IsNull("dtValue")) ? Convert.ToDateTime("2001-01-01") : Convert.ToDateTime(dr["dtValue"]);
                }
            } catch (Exception e) {
                throw e;
            }
        }

        protected override bxParams Copy(bxParams ToCopy) {
            return new xParams(ToCopy);
        }

        /// <summary>
        /// Builds a fresh list, wrapping each entry in a new xParams, so the returned list is not
        /// lstToCopy itself.
        /// </summary>
        protected override List<bxParams> Copy(List<bxParams> lstToCopy) {
            List<bxParams> L = new List<bxParams>();

            foreach (var toCopy in lstToCopy) {
                L.Add(new xParams(toCopy));
            }

            return L;
        }
    }
}
