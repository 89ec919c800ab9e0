/*
 * Caches per-item data for the program. CItems hands out one CItemStruct per item id and creates
 * it on first request with its extras, sub-item and room lists. CItemStruct reads item parameters
 * through GetParam only when a property is first read, then returns the stored value. Each cached
 * property has its own flag or check value marking it as loaded. A failed read or conversion is
 * swallowed and leaves the default value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using EZCommon;

namespace GalvaRix
{



    public class CItems
    {
        private BCDBInterface _DBInterface; // Initial at constractor.
        private eLang_t _eLang;             // Initial at constractor.

        // Get all current Item Stores in a List
        public List<CItemStruct> lst
        {
            get
            {
                return _Items.Values.ToList();
            }
        }

        private Dictionary<int, CItemStruct> _Items = new Dictionary<int, CItemStruct>();

        public CItems(BCDBInterface a_DBInterface, eLang_t a_eLang)
        {
            _DBInterface = a_DBInterface;
            _eLang = a_eLang;
        }

        /// <summary>
        /// An unknown id creates and stores a new entry, so the indexer never returns null; later
        /// calls with the same id return the same object.
        /// </summary>
        public CItemStruct this[int iItemId]
        {
            get
            {
                if (!_Items.ContainsKey(iItemId))
                {
                    CItemStruct tmpItemStruct = new CItemStruct(_DBInterface);
                    tmpItemStruct.Item = new CItem();
                    tmpItemStruct.Item.iItemId = (short)iItemId;
                    // Built from the new CItem's fields right after iItemId is assigned.
                    tmpItemStruct.Extras = new CExtrasList(_DBInterface, tmpItemStruct.Item.iItemId, tmpItemStruct.Item.iParentItemId, _eLang);
                    tmpItemStruct.SubItems = new CSubItemList(_DBInterface, tmpItemStruct.Item.iItemId);
                    tmpItemStruct.Rooms = new CRoomsList(_DBInterface, tmpItemStruct.Item.iItemId);
                    _Items.Add(tmpItemStruct.Item.iItemId, tmpItemStruct);
                }
                return _Items[iItemId];
            }
        }

    }

    public class CItemStruct
    {
        private BCDBInterface _DBInterface; // Initial at constractor.

        public CItem Item;                  // Store CItem
        public CExtrasList Extras;          // Store list of Extras.
        public CSubItemList SubItems;       // Store list of SubItems.
        public CDeptsRelations DeptsRelations; // Store Departments relations.
        public CRoomsList Rooms;            // Store list Rooms of this Item.

        private DataSet _tblBarcodes;
        /// <summary>
        /// Get current tblBarcodes. 
        /// </summary>
        public DataSet tblBarcodes
        {
            get
            {
                if (_tblBarcodes == null)
                {
                    _tblBarcodes = _DBInterface.dstblBarcodes(Item.iItemId);
                }
                return _tblBarcodes;
            }
        }

        private Dictionary<int, CRoom> _Rooms;

        private eExtraPriceListIncVat_e _eExtrasPriceListIncVat;
        private bool bSet_eExtraPriceListIncVat;

        public eExtraPriceListIncVat_e eExtrasPriceListIncVat
        {
            get
            {
                // Read once: a failed read or conversion leaves the enum's default, and the flag
                // is still set, so there is no retry.
                if (!bSet_eExtraPriceListIncVat)
                {
                    try
                    {
                        _eExtrasPriceListIncVat = (eExtraPriceListIncVat_e)Convert.ToInt32(_DBInterface.GetParam(Item.iItemId, "iExtrasPriceListIncVat"));
                    }
                    catch { }
                    bSet_eExtraPriceListIncVat = true;
                }
                return _eExtrasPriceListIncVat;
            }

        }


        private bool _bHotel_Gets_Turist_Vat;
        public bool bHotel_Gets_Turist_Vat
        {
            get
            {
                if (!_bSet_Hotel_Gets_Turist_Vat)
                {
                    try
                    {
                        // True only when the parameter text equals "True"; a failed read leaves
                        // false.
                        _bHotel_Gets_Turist_Vat = _DBInterface.GetParam(Item.iItemId, "_bHotel_Gets_Turist_Vat") == true.ToString();
                    }
                    catch { }
                }
                return _bHotel_Gets_Turist_Vat;
            }
        }
        private bool _bSet_Hotel_Gets_Turist_Vat;

        private decimal _cVat = -99;
        public decimal cVat
        {
            get
            {
                // The getter treats -99 as not yet read, and it sets 0 before the attempt, so a
                // failed read gives 0 and is not retried.
                if (_cVat == -99)
                {
                    _cVat = 0;
                    try
                    {
                        // Read from the parameters of Item.iInvoiceItemId rather than
                        // Item.iItemId.
                        _cVat = Convert.ToDecimal(_DBInterface.GetParam(Item.iInvoiceItemId, "cVat"));
                    }
                    catch { }
                }
                return _cVat;
            }
        }

        private bool _bRptIncome_SaparateRoomAndMeals;
        private bool _bSet_RptIncome_SaparateRoomAndMeals;
        public bool bRptIncome_SaparateRoomAndMeals
        {
            get
            {
                // The first read also loads the three iDefaultInPriceMeal fields, each in its own
                // try so that one failure does not skip the others.
                if (!_bSet_RptIncome_SaparateRoomAndMeals)
                {
                    try
                    {
                        _bRptIncome_SaparateRoomAndMeals = _DBInterface.GetParam(Item.iItemId, "bRptIncome_SaparateRoomAndMeals") == true.ToString();
                    }
                    catch { }
                    try
                    {
                        iDefaultInPriceMeal_1 = Convert.ToInt16(_DBInterface.GetParam(Item.iItemId, "iDefaultInPriceMeal_1"));
                    }
                    catch { }
                    try
                    {
                        iDefaultInPriceMeal_2 = Convert.ToInt16(_DBInterface.GetParam(Item.iItemId, "iDefaultInPriceMeal_2"));
                    }
                    catch { }
                    try
                    {
                        iDefaultInPriceMeal_3 = Convert.ToInt16(_DBInterface.GetParam(Item.iItemId, "iDefaultInPriceMeal_3"));
                    }
                    catch { }

                    _bSet_RptIncome_SaparateRoomAndMeals = true;
                }
                return _bRptIncome_SaparateRoomAndMeals;
            }
        }
        private eCStat2_Show_Line_Status _eCStatReports_Show_Line_Status;
        private bool _bSet_eCStatReports_Show_Line_Status;
        public eCStat2_Show_Line_Status eCStatReports_Show_Line_Status
        {
            get
            {
                if (!_bSet_eCStatReports_Show_Line_Status)
                {
                    try
                    {
                        _eCStatReports_Show_Line_Status = (eCStat2_Show_Line_Status)Convert.ToInt32(_DBInterface.GetParam(Item.iItemId, "iCStatReports_Show_Line_Status"));
                    }
                    catch { }
                    _bSet_eCStatReports_Show_Line_Status = true;
                }
                return _eCStatReports_Show_Line_Status;
            }
        }
        /// <summary>
        /// These stay 0 until bRptIncome_SaparateRoomAndMeals has been read at least once.
        /// </summary>
        public short iDefaultInPriceMeal_1 = 0;
        public short iDefaultInPriceMeal_2 = 0;
        public short iDefaultInPriceMeal_3 = 0;

        public CItemStruct(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }
    }
}
