/*
 * Loads an item's special boards from a stored text parameter and lists them for drop-down lists.
 * The constructor reads the parameter and passes it to the base class's FromString, which fills
 * _dicSpecialBoard. GetBoardsListForDdl then turns each board into a key/text list item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EZCommon;

namespace GalvaRix
{
    public class CSpecialBoards : BCSpecialBoards
    {
        public CSpecialBoards(Int16 a_iItemId, BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
            _iItemId = a_iItemId;
            // A missing parameter is passed on as an empty string.
            string sDBField = _DBInterface.GetParamLong(_iItemId, "SpecialBoards");
            if (sDBField == null)
            {
                sDBField = "";
            }
            FromString(sDBField);
        }

        public ArrayList GetBoardsListForDdl(eBoardDesc_t eDesc)
        {
            return GetBoardsListForDdl(eDesc, false);
        }

        /// <summary>
        /// Keys are board ids. The text is short plus long joined by a dash, the long description
        /// alone, or, for any other eDesc, the short description. Inactive boards are skipped only
        /// when bActiveOnly is set, and the order follows the dictionary's enumeration.
        /// </summary>
        public ArrayList GetBoardsListForDdl(eBoardDesc_t eDesc, bool bActiveOnly)
        {
            ArrayList alResult = new ArrayList();
            foreach (KeyValuePair<Int16, CSpecialBoard> kv in _dicSpecialBoard)
            {
                CSpecialBoard sb = kv.Value;
                if (bActiveOnly && !sb.bActive)
                {
                    continue;
                }
                CListItem li = new CListItem();
                li.sKey = sb.iBoardId.ToString();
                if (eDesc == eBoardDesc_t.Concatenated)
                {
                    li.sText = sb.sBoardShortDesc + " - " + sb.sBoardDesc;
                }
                else if (eDesc == eBoardDesc_t.LongDesc)
                {
                    li.sText = sb.sBoardDesc;
                }
                else
                {
                    li.sText = sb.sBoardShortDesc;
                }
                alResult.Add(li);
            }
            return alResult;
        }
    }
}
