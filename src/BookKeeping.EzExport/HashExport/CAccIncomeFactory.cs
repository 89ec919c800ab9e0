/*
 * Builds a barcode repository for one item. It picks the items that belong with that item. When
 * the item is a head office or has a different parent, that means every row from dsItems (of the
 * item or its parent) sharing its invoice item. Otherwise it is just the item itself. Each picked
 * item's barcode rows are then copied into the private _BarcodesRepo, indexed by item, sales
 * segment and a key built from room, type and internal key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using EZCommon;
using GalvaRix;


namespace GalvaRix.HashExport
{
    public class CAccIncomeFactory
    {
        CBarcodesRepo _BarcodesRepo;
        private BCDBInterface _DBInterface;
        short _iInvoiceItemId;
        public CAccIncomeFactory(BCDBInterface a_DBInterface, short a_iItemId)
        {
            _DBInterface = a_DBInterface;
            
            List<CItem> lstItem = new List<CItem>();
            CItem itm = new CItem(_DBInterface);
            itm.iItemId = a_iItemId;
            _iInvoiceItemId = itm.iInvoiceItemId;

            CItem iimm = null;
            // A differing parent makes the parent's item list the one scanned, so siblings under
            // the same parent are gathered.
            if (itm.iItemId != itm.iParentItemId)
            {
                iimm = new CItem(_DBInterface);
                iimm.iItemId = itm.iParentItemId;
            }

            if (itm.bHeadOffice || iimm != null)
            {
                // Only rows whose invoice item matches the original item's are kept, so items
                // billed under another invoice item are skipped even when they share the parent.
                foreach (DataRow dr in _DBInterface.dsItems(itm.bHeadOffice ? itm.iItemId : iimm.iItemId).Tables[0].Rows)
                {
                    CItem itmN = new CItem(_DBInterface);
                    itmN.iItemId = Convert.ToInt16(dr["iItemId"]);
                    if (itmN.iInvoiceItemId == itm.iInvoiceItemId)
                        lstItem.Add(itmN);
                }
            }
            else
                lstItem.Add(itm);

            CItems items = new CItems(_DBInterface, EZCommon.eLang_t.English);
            _BarcodesRepo = new CBarcodesRepo(_DBInterface, items, eLang_t.English, a_iItemId);

            foreach (CItem its in lstItem)
            {
                foreach (DataRow dr in items[its.iItemId].tblBarcodes.Tables[0].Rows)
                {
                    Int16 iBarcodeItemId = Convert.ToInt16(dr["iItemId"]);
                    Int16 iItemType = Convert.ToInt16(dr["iItemType"]);
                    int iItemInternalKey = Convert.ToInt32(dr["iItemInternalKey"]);
                    Int16 iRoomId = Convert.ToInt16(dr["iRoomId"]);
                    string sInternalBarcode = dr["sInternalBarcode"].ToString();
                    int iSalesSegment = Convert.ToInt16(dr["iSalesSegment"]);

                    // Add runs before the indexer so the line exists. The indexer is given the key
                    // sKey builds from the same room, type and internal key passed to Add.
                    // Barcode, second barcode and profit center are then written onto that line.
                    _BarcodesRepo.Add(iBarcodeItemId, iSalesSegment, iRoomId, iItemType, iItemInternalKey);
                    string key = _BarcodesRepo.sKey(iRoomId, iItemType, iItemInternalKey);
                    CBarcodes_Line barcodeLine = _BarcodesRepo[iBarcodeItemId, iSalesSegment, key];
                    barcodeLine.sBarcode = dr["sBarcode"].ToString();
                    barcodeLine.sBarcode_2 = dr["sBarcode2"].ToString();
                    barcodeLine.sProfitCenter = dr["sProfitCenter"].ToString();
                }
            }
        }
    }
}
