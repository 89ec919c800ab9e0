/*
 * Loads an item's settings from the database when its id is assigned. The iItemId setter first
 * sets the parent and invoice ids to the new id. If a BCDBInterface was supplied, it then copies
 * settings from each matching row of dsItems. An object built with the parameterless constructor
 * only stores the ids.
 */
using System;
using System.Data;

namespace EZCommon
{
    public class CItem
    {
        private BCDBInterface _DBInterface;
        private short _iItemId;

        public short iParentItemId;
        public short iInvoiceItemId;
        public bool bHeadOffice;
        public short iChainStatus;
        public short iCountryCurrency;
        public short iUseSelfCustomField_0;
        public short iUseSelfCustomField_1;
        public short iUseSelfCustomField_2;
        public bool bDontInsertToCashBox;
        public short iWeekendDays_Extras;

        public CItem()
        {
        }

        public CItem(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }

        public short iItemId
        {
            get
            {
                return _iItemId;
            }
            set
            {
                _iItemId = value;
                // Both ids default to the item itself, and that is what remains if no row matches
                // or there is no database.
                iParentItemId = iInvoiceItemId = value;
                if (_DBInterface == null)
                {
                    return;
                }
                // Only the first table is read, and if several rows carry the id, the last row's
                // values remain. With no match, the other fields keep whatever they held before,
                // so reassigning the id does not clear them.
                foreach (DataRow dr in _DBInterface.dsItems(value).Tables[0].Rows)
                {
                    if (Convert.ToInt16(dr["iItemId"]) == value)
                    {
                        iParentItemId = Convert.ToInt16(dr["iParentItemId"]);
                        iInvoiceItemId = Convert.ToInt16(dr["iInvoiceItemId"]);
                        bHeadOffice = Convert.ToBoolean(dr["bHeadOffice"]);
                        iChainStatus = Convert.ToInt16(dr["iChainStatus"]);
                        iCountryCurrency = Convert.ToInt16(dr["iCountryCurrency"]);
                        iUseSelfCustomField_0 = Convert.ToInt16(dr["iUseSelfCustomField_0"]);
                        iUseSelfCustomField_1 = Convert.ToInt16(dr["iUseSelfCustomField_1"]);
                        iUseSelfCustomField_2 = Convert.ToInt16(dr["iUseSelfCustomField_2"]);
                        bDontInsertToCashBox = Convert.ToBoolean(dr["bDontInsertToCashBox"]);
                        iWeekendDays_Extras = Convert.ToInt16(dr["iWeekendDays_Extras"]);
                    }
                }
            }
        }
    }
}
