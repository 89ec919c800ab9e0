/*
 * Holds one join row linking a left id to a right id for an item, with a text and an active flag.
 * Del and InsUpd pass these values to the database interface and return its success flag; only
 * InsUpd sends bActive.
 */
using EZCommon;


namespace GalvaRix
{
    public class CtblJoinLine
    {
        public BCDBInterface _DBInterface;
        public short iItemId;
        public eJoinType_t eJoinType;
        public int iLeftId;
        public int iLeftId_2;
        public int iLeftId_3;
        public int iRightId;
        public string sText = "";
        public bool bActive = true;
        
        public CtblJoinLine(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }

        public bool Del()
        {
            return _DBInterface.tblJoinLine_Del(iItemId, eJoinType, iLeftId, iRightId, sText);
        }

        public bool InsUpd()
        {
            return _DBInterface.tblJoinLine_InsUpd(iItemId, eJoinType, iLeftId, iRightId, sText, bActive);
        }
    }
}
