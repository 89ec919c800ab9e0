/*
 * Reads and writes one remark keyed by item id, reference type and reference id. Set those public
 * fields before calling LoadFromDB or InsUpd; both go through the interface given to the
 * constructor.
 */
using System;
using EZCommon;

namespace GalvaRix
{
    public class CtblRemarkLine
    {
        private EZCommon.BCDBInterface _DBInterface = null;

        public short iItemId = 0;
        public etblTextRefType_t etblTextRefType;
        public int iRefId = 0;
        public string sRemark;

        public CtblRemarkLine(EZCommon.BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }

        public bool LoadFromDB()
        {
            // Cleared first, so a failed or empty lookup leaves an empty remark.
            sRemark = "";
            try
            {
                sRemark = _DBInterface.dstblRemarks(iItemId, etblTextRefType, iRefId).Tables[0].Rows[0]["sRemark"].ToString();
            }
            catch (Exception)
            {
            }
            return true;//only reader , no actions
        }

        public bool InsUpd()
        {
            return _DBInterface.InsUpdtblRemarks(iItemId, etblTextRefType, iRefId, sRemark);
        }
    }
}
