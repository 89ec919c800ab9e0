/*
 * Reads and writes one text keyed by item id, reference type and reference id. Set those public
 * fields before calling LoadFromDB or InsUpd, which use the constructor's interface.
 */
using EZCommon;

namespace GalvaRix
{
    public class CtblTextLine
    {
        private EZCommon.BCDBInterface _DBInterface = null;

        public short iItemId = 0;
        public etblTextRefType_t etblTextRefType;
        public int iRefId = 0;
        public string sText;

        public CtblTextLine(EZCommon.BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }

        public bool LoadFromDB()
        {
            // Cleared first, so a failed or empty lookup leaves empty text.
            sText = "";
            try
            {
                sText = _DBInterface.dstblTexts(iItemId, etblTextRefType, iRefId).Tables[0].Rows[0]["sText"].ToString();
            }
            catch
            {
            }
            return true;//only reader , no actions
        }

        public bool InsUpd()
        {
            return _DBInterface.InsUpdtblTexts(iItemId, etblTextRefType, iRefId, sText);
        }
    }
}
