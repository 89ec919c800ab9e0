/*
 * Builds an in-memory table of barcode lines for a group of related items and answers
 * profit-center and income-account lookups from it, falling back to less specific keys when an
 * exact match is missing. The constructor decides which items belong to the group. Fill then
 * copies each item's barcode rows into a three-level dictionary keyed by item id, sales segment
 * and a composite string from sKey. GetProfitCenter and GetIncomeAcc both go through GetBarcode,
 * which calls GetBarcode_ with wider keys in turn. GetBarcode_ adds type-specific fallbacks of its
 * own for extras and rooms.
 */
using EZCommon;
using System;
using System.Collections.Generic;
using System.Data;

namespace GalvaRix.HashExport
{

    public class CBarcodesRepo
    {

        private BCDBInterface _DBInterface;
        private eLang_t _eLang;
        private CItems _Items;
        /// <summary>
        /// Holds the invoice item id of the item passed to the constructor. Group members are
        /// matched on that same value, read from the local item object.
        /// </summary>
        private Int16 _iInvoiceItemId;

        /// <summary>
        /// Items whose barcode tables Fill loads; filled completely before Fill runs.
        /// </summary>
        private List<CItem> _aItems;
        //---------------------------------//
        //ItemId/SalesSegment/Key
        private Dictionary<Int16, Dictionary<Int32, Dictionary<String, CBarcodes_Line>>> lst = new Dictionary<Int16, Dictionary<Int32, Dictionary<String, CBarcodes_Line>>>();
        /// <summary>
        /// If the item's parent id differs from its own id, the parent is treated as the head
        /// office. When the item is itself head office, or has such a parent, every item that
        /// dsItems lists for the head office id and that shares the given item's invoice item id is
        /// collected. Otherwise only the given item is used. Lookups are usable as soon as
        /// construction returns.
        /// </summary>
        public CBarcodesRepo(BCDBInterface a_DBInterface, CItems a_Items, eLang_t a_eLang, Int16 a_iItemId)
        {
            _DBInterface = a_DBInterface;
            _Items = a_Items;
            _eLang = a_eLang;

            _aItems = new List<CItem>();

            CItem TheItem = new CItem(_DBInterface);
            TheItem.iItemId = a_iItemId;
            _iInvoiceItemId = TheItem.iInvoiceItemId;

            CItem HeadOfficeItem = null;
            if (TheItem.iItemId != TheItem.iParentItemId)
            {
                HeadOfficeItem = new CItem(_DBInterface);
                HeadOfficeItem.iItemId = TheItem.iParentItemId;
            }

            if (TheItem.bHeadOffice || HeadOfficeItem != null)
            {
                // When the item is head office and also has a different parent, its own id is
                // used, so HeadOfficeItem is never dereferenced while null.
                foreach (DataRow dr in _DBInterface.dsItems(TheItem.bHeadOffice ? TheItem.iItemId : HeadOfficeItem.iItemId).Tables[0].Rows)
                {
                    CItem Item = new CItem(_DBInterface);
                    Item.iItemId = Convert.ToInt16(dr["iItemId"]);

                    // The given item is included only if dsItems lists it for the head office id.
                    if (Item.iInvoiceItemId == TheItem.iInvoiceItemId)
                    {
                        _aItems.Add(Item);
                    }
                }
            }
            else
            {
                _aItems.Add(TheItem);
            }

            // Must come after _aItems is complete, since Fill iterates it.
            Fill();

        }

        //------------------------------------------------
        private void Fill()
        {
            foreach (CItem Item in _aItems)
            {
                // Rows are keyed by their own iItemId column, not by Item.iItemId.
                foreach (DataRow dr in _Items[Item.iItemId].tblBarcodes.Tables[0].Rows)
                {
                    Int16 iItemId = Convert.ToInt16(dr["iItemId"]);
                    Int16 iItemType = Convert.ToInt16(dr["iItemType"]);
                    Int32 iItemInternalKey = Convert.ToInt32(dr["iItemInternalKey"]);
                    Int16 iRoomId = Convert.ToInt16(dr["iRoomId"]);
                    String sInternalBarcode = dr["sInternalBarcode"].ToString();
                    // The value is converted through Int16 before widening, so a segment outside
                    // Int16 range throws OverflowException.
                    Int32 iSalesSegment = Convert.ToInt16(dr["iSalesSegment"]);

                    // Add creates the line only when the key is new. The indexer below then
                    // returns the stored object, so the assignments persist.
                    Add(iItemId, iSalesSegment, iRoomId, iItemType, iItemInternalKey);
                    String sKey = this.sKey(iRoomId, iItemType, iItemInternalKey);
                    //------------------------------                   

                    CBarcodes_Line Line = this[iItemId, iSalesSegment, sKey];
                    // A later row with the same item, segment and key overwrites these three
                    // strings on the shared line.
                    Line.sBarcode = dr["sBarcode"].ToString();
                    Line.sBarcode_2 = dr["sBarcode2"].ToString();
                    Line.sProfitCenter = dr["sProfitCenter"].ToString();
                }
            }
        }
        //-------------------------------------------------------------------------
        public String sKey(Int16 iRoomId, Int16 iItemType, Int32 iItemInternalKey)
        {
            // Room id joins the key only for room rows (type 1) with a positive room. For example,
            // type 1, key 5, room 12 gives "1-5-12"; the same with room 0 gives "1-5"; type 2, key
            // 7, room 12 gives "2-7".
            if (iItemType == 1 && iRoomId > 0)    //room type and match by room is true
            {
                return String.Format("{0}-{1}-{2}", iItemType, iItemInternalKey, iRoomId);
            }
            else
            {
                return String.Format("{0}-{1}", iItemType, iItemInternalKey);
            }
        }
        /// <summary>
        /// Creates missing dictionary levels as needed. An existing line is left untouched, so
        /// repeated calls keep the first line object.
        /// </summary>
        public void Add(Int16 iResItemId, Int32 iSalesSegment, Int16 iRoomId, Int16 iItemType, Int32 iItemInternalKey)
        {
            String sKey = this.sKey(iRoomId, iItemType, iItemInternalKey);

            if (!lst.ContainsKey(iResItemId))
            {
                lst.Add(iResItemId, new Dictionary<Int32, Dictionary<String, CBarcodes_Line>>());
            }
            if (!lst[iResItemId].ContainsKey(iSalesSegment))
            {
                lst[iResItemId].Add(iSalesSegment, new Dictionary<String, CBarcodes_Line>());
            }
            if (!lst[iResItemId][iSalesSegment].ContainsKey(sKey))
            {
                CBarcodes_Line Line = new CBarcodes_Line();

                Line.iItemId = iResItemId;
                Line.iRoomId = iRoomId;
                Line.iItemType = iItemType;
                Line.iItemInternalKey = iItemInternalKey;

                lst[iResItemId][iSalesSegment].Add(sKey, Line);
            }
        }

        /// <summary>
        /// A missing key yields a new empty line that is not stored. Writes to it are lost, and its
        /// strings are empty.
        /// </summary>
        public CBarcodes_Line this[Int16 iResItemId, Int32 iSalesSegment, String sKey]
        {
            get
            {
                if (lst.ContainsKey(iResItemId) && lst[iResItemId].ContainsKey(iSalesSegment) && lst[iResItemId][iSalesSegment].ContainsKey(sKey))
                {
                    return lst[iResItemId][iSalesSegment][sKey];
                }
                else
                {
                    return new CBarcodes_Line();
                }
            }
        }

        /// <summary>
        /// Builds the key through sKey exactly as Add does, so room ids are ignored for non-room
        /// types here too.
        /// </summary>
        public Boolean ContainsKey(Int16 iResItemId, Int32 iSalesSegment, Int16 iRoomId, Int16 iItemType, Int32 iItemInternalKey)
        {
            if (lst.ContainsKey(iResItemId) && lst[iResItemId].ContainsKey(iSalesSegment) && lst[iResItemId][iSalesSegment].ContainsKey(sKey(iRoomId, iItemType, iItemInternalKey)))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// bClientNoNeedVat is passed as false because GetBarcode_ ignores it when the profit
        /// center is requested.
        /// </summary>
        public String GetProfitCenter(Int16 iInvoiceItemId, Int16 iResItemId, Int32 iSalesSegment, Int16 iRoomId, Int16 iItemType, Int32 iItemInternalKey)
        {
            return GetBarcode(iInvoiceItemId, iResItemId, iSalesSegment, iRoomId, iItemType, iItemInternalKey, true, false);
        }
        /// <summary>
        /// Returns sBarcode_2 when bClientNoNeedVat is true, otherwise sBarcode.
        /// </summary>
        public String GetIncomeAcc(Int16 iInvoiceItemId, Int16 iResItemId, Int32 iSalesSegment, Int16 iRoomId, Int16 iItemType, Int32 iItemInternalKey, Boolean bClientNoNeedVat)
        {
            return GetBarcode(iInvoiceItemId, iResItemId, iSalesSegment, iRoomId, iItemType, iItemInternalKey, false, bClientNoNeedVat);
        }

        /// <summary>
        /// An empty string means nothing was found, and a stored line with an empty value counts
        /// the same. For a positive segment 3 and extra 7, the order is (res, 3, "2-7") with its
        /// extra fallbacks, then (res, 0, "20-3"), then (res, 0, "2-7"), and last (invoice, 0,
        /// "21-res").
        /// </summary>
        private String GetBarcode(Int16 iInvoiceItemId, Int16 iResItemId, Int32 iSalesSegment, Int16 iRoomId, Int16 iItemType, Int32 iItemInternalKey, Boolean bProfitCenter, Boolean bClientNoNeedVat)
        {
            String sRet = GetBarcode_(iResItemId, iSalesSegment, iRoomId, iItemType, iItemInternalKey, bProfitCenter, bClientNoNeedVat);

            // try without sales segment
            if (sRet.Length == 0 && iSalesSegment > 0)
            {
                //find by salespoint
                sRet = GetBarcode_(iResItemId, 0, 0, 20, iSalesSegment, bProfitCenter, bClientNoNeedVat);

                //find by  item without sales segment
                if (sRet.Length == 0)
                {
                    // Clearing the segment here only affects this call; the final step below sets
                    // it to 0 again.
                    iSalesSegment = 0;
                    sRet = GetBarcode_(iResItemId, iSalesSegment, iRoomId, iItemType, iItemInternalKey, bProfitCenter, bClientNoNeedVat);
                }
            }

            //try less specific barcode
            if (sRet.Length == 0)
            {
                iSalesSegment = 0;
                iRoomId = 0;
                // The last fallback looks under the invoice item id, using the reservation item id
                // as the internal key of a type-21 entry.
                sRet = GetBarcode_(iInvoiceItemId, iSalesSegment, iRoomId, 21, iResItemId, bProfitCenter, bClientNoNeedVat);
            }
            return sRet;
        }
        /// <summary>
        /// Searches only the given item and segment. The exact key is tried first, then
        /// type-specific fallbacks, and the result is empty if none match.
        /// </summary>
        private String GetBarcode_(Int16 iResItemId, Int32 iSalesSegment, Int16 iRoomId, Int16 iItemType, Int32 iItemInternalKey, Boolean bProfitCenter, Boolean bClientNoNeedVat)
        {
            String sRet = "";
            CExtra Extra = null;
            String sKey = this.sKey(iRoomId, iItemType, iItemInternalKey);

            if (ContainsKey(iResItemId, iSalesSegment, iRoomId, iItemType, iItemInternalKey))
            {

                if (bProfitCenter)
                {
                    sRet = lst[iResItemId][iSalesSegment][sKey].sProfitCenter; ;
                }
                else
                {
                    sRet = bClientNoNeedVat ? lst[iResItemId][iSalesSegment][sKey].sBarcode_2 : lst[iResItemId][iSalesSegment][sKey].sBarcode;
                }
            }

            // For an extra, the search widens to its sub-department (type 11), then its extra type
            // (type 10). Both use the same item, segment and room.
            if (iItemType == 2)//extra
            {
                if (sRet.Length == 0)
                {
                    //level 2 -subdept
                    Extra = _Items[iResItemId].Extras.GetExtraBy_iExtraId(iItemInternalKey);

                    // The room id has no effect on this key, because sKey only adds it for type 1.
                    sKey = this.sKey(iRoomId, 11, Extra.iSubDeptId);
                    if (ContainsKey(iResItemId, iSalesSegment, iRoomId, 11, Extra.iSubDeptId))
                    {
                        if (bProfitCenter)
                        {
                            sRet = lst[iResItemId][iSalesSegment][sKey].sProfitCenter;
                        }
                        else
                        {
                            sRet = bClientNoNeedVat ? lst[iResItemId][iSalesSegment][sKey].sBarcode_2 : lst[iResItemId][iSalesSegment][sKey].sBarcode;
                        }
                    }
                }
                // Reached with an empty result only when the sub-department step also ran, so
                // Extra has already been assigned here.
                if (sRet.Length == 0)
                {
                    //level 3 -extra type
                    sKey = this.sKey(iRoomId, 10, (Int32)Extra.eExtraType);
                    if (ContainsKey(iResItemId, iSalesSegment, iRoomId, 10, (Int32)Extra.eExtraType))
                    {
                        if (bProfitCenter)
                        {
                            sRet = lst[iResItemId][iSalesSegment][sKey].sProfitCenter;
                        }
                        else
                        {
                            sRet = bClientNoNeedVat ? lst[iResItemId][iSalesSegment][sKey].sBarcode_2 : lst[iResItemId][iSalesSegment][sKey].sBarcode;
                        }
                    }
                }
            }
            else if (iItemType == 1)//room
            {
                //find room type irespective if its the same room
                if (iRoomId > 0 && sRet.Length == 0)
                {
                    // With the room id cleared, the key becomes the room-type key, for example
                    // "1-5" instead of "1-5-12".
                    iRoomId = 0;
                    sKey = this.sKey(iRoomId, iItemType, iItemInternalKey);
                    if (ContainsKey(iResItemId, iSalesSegment, iRoomId, iItemType, iItemInternalKey))
                    {
                        if (bProfitCenter)
                        {
                            sRet = lst[iResItemId][iSalesSegment][sKey].sProfitCenter;
                        }
                        else
                        {
                            sRet = bClientNoNeedVat ? lst[iResItemId][iSalesSegment][sKey].sBarcode_2 : lst[iResItemId][iSalesSegment][sKey].sBarcode;
                        }
                    }
                }
            }
            return sRet;
        }

    }

    /// <summary>
    /// One row of the lookup table. Its strings default to empty, so GetBarcode_ can test Length on
    /// a fresh line without null checks.
    /// </summary>
    public class CBarcodes_Line
    {
        public Int16 iItemId;
        public Int16 iRoomId;
        public Int16 iItemType;
        public Int32 iItemInternalKey;
        public String sBarcode = "";
        public String sBarcode_2 = "";
        public String sProfitCenter = "";

    }

}
