/*
 * Holds the sub-items of one item in a dictionary keyed by sub-item id. The dictionary is filled
 * from the database interface given to the constructor the first time GetSI runs. GetSI then
 * returns the stored sub-item, or a placeholder that carries only the item and sub-item ids.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace EZCommon
{
    public class CSubItemList
    {
        private BCDBInterface _DBInterface;
        private short _iItemId;

        public Dictionary<int, CSubItem> _lst;

        public CSubItemList(BCDBInterface a_DBInterface, short a_iItemId)
        {
            _DBInterface = a_DBInterface;
            _iItemId = a_iItemId;
        }

        public void LoadFromDB(BCDBInterface a_DBInterface, short iItemId)
        {
            _lst = new Dictionary<int, CSubItem>();
            foreach (DataRow dr in a_DBInterface.dsSubItems(iItemId, 0).Tables[0].Rows)
            {
                CSubItem SubItem = new CSubItem();
                SubItem.iItemId = Convert.ToInt16(dr["iItemId"]);
                SubItem.iSubItemId = Convert.ToInt32(dr["iSubItemId"]);
                SubItem.iItemBranchId = Convert.ToInt16(dr["iItemBranchId"]);
                SubItem.sName = dr["sName"].ToString();
                // Dictionary.Add throws on a repeated sub-item id, which ends the load at that
                // row.
                _lst.Add(SubItem.iSubItemId, SubItem);
            }
        }

        public CSubItem GetSI(int iSubItemId)
        {
            if (_lst == null)
            {
                LoadFromDB(_DBInterface, _iItemId);
            }
            // A missing id gives a new object that is never added to the list, so each miss
            // returns a separate placeholder with no name.
            if (!_lst.ContainsKey(iSubItemId))
            {
                CSubItem Unknown = new CSubItem();
                Unknown.iItemId = _iItemId;
                Unknown.iSubItemId = iSubItemId;
                return Unknown;
            }
            return _lst[iSubItemId];
        }
    }
}
