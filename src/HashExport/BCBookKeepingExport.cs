/*
 * Loads invoice headers, invoice lines, tenders, deposit lines and a client table for one invoice
 * item into DataSets. Each set is fetched on first access and then cached, and subclasses turn
 * them into export lines through FillLines, Fill, WriteToFile and FileLines. One StartParams
 * overload must run first: the date overload selects queries by date range, while the key overload
 * resets the dates to the 2001-01-01 sentinel so queries go by invoice internal key range. Reading
 * the header set also loads the line and tender sets to count them per invoice, and it fills the
 * client cache that the client set is built from. Subclasses put their results in lstMoveInLines,
 * exposed as ResultLines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using EZCommon;

namespace GalvaRix.HashExport
{
    public abstract class BCBookKeepingExport
    {
        #region protected members
        /// <summary>
        /// Source of every query below; set by both StartParams overloads, so no DataSet property
        /// works before one of them runs.
        /// </summary>
        protected BCDBInterface _DBInterface;
        protected CItems _Items;
        protected short _iInvoiceItemId;
        /// <summary>
        /// Built on _iInvoiceItemId; its iParentItemId is passed to each CClientLight created while
        /// loading headers.
        /// </summary>
        protected CItem _InvoiceItem;
        /// <summary>
        /// Lower and upper invoice internal keys passed unchanged to the key-range queries; the
        /// date overload sets both to 0.
        /// </summary>
        protected int _iLastHashExport_InvoiceInternalKey;
        protected int _iMax_InvoiceInternalKey;
        /// <summary>
        /// Deposit lines are fetched from this id plus 1 up to the current maximum deposit id.
        /// </summary>
        protected int _iLastDepositExport_DepositId;

        /// <summary>
        /// Backing fields of the lazy DataSet properties; null means not loaded yet, and nothing
        /// here sets them back to null, so a second StartParams on the same instance keeps the
        /// earlier data.
        /// </summary>
        protected DataSet __dsHeader;
        protected DataSet __dsLines;
        protected DataSet __dsTender;
        protected DataSet __dsDepositLines;
        protected DataSet __dsClients;

        /// <summary>
        /// Client cache keyed by client id, filled while the header set loads and read by
        /// _dsClients to build the client table.
        /// </summary>
        protected Dictionary<int, CClientLight> _lstClients;

        /// <summary>
        /// Created on first need by either _dsLines or _dsDepositLines and then shared by both.
        /// </summary>
        private CHash_InMemory_MetaData _InMemory_MetaData;
        protected CBarcodesRepo _BarcodesRepo;
        protected CAccKupa _AccKupa;

        protected bool _bByLineId;

        /// <summary>
        /// Filled by subclasses and returned by ResultLines.
        /// </summary>
        protected List<BCBookKeepingExport_MoveInLine> lstMoveInLines = new List<BCBookKeepingExport_MoveInLine>();

        /// <summary>
        /// 2001-01-01 is the sentinel: only a start date later than it switches the DataSet
        /// properties to date-range queries.
        /// </summary>
        protected DateTime _dtStart = Convert.ToDateTime("2001-01-01");
        protected DateTime _dtEnd = Convert.ToDateTime("2001-01-01");

        protected DateTime _dtLastExport_End;

        /// <summary>
        /// Header rows keyed by iInvoiceInternalKey, used to add line and tender counts to each
        /// header; Add throws if a key repeats.
        /// </summary>
        protected Dictionary<int, DataRow> _drHeader = new Dictionary<int, DataRow>();
        protected CBookKeepingExportParams _Params;
        #endregion

        #region abstract section
        /// <summary>
        /// fill lines from _dsHeader & dsLines
        /// if data issue - return false
        /// </summary>
        /// <param name="sErrMsg"></param>
        /// <returns></returns>
        protected abstract bool FillLines(ref string sErrMsg);
        /// <summary>
        /// Fill the lines list after acquiring lines and header
        /// </summary>
        /// <param name="sErrMsg"></param>
        /// <returns></returns>
        public abstract bool Fill(ref string sErrMsg);
        public abstract bool WriteToFile(string sDirPath);
        public abstract string[] FileLines();
        #endregion

        #region public methods
        /// <summary>
        /// for choose by Date - evenBeforeFileHash
        /// </summary>
        /// <param name="a_iInvoiceItemId"></param>
        /// <param name="a_dtStart"></param>
        /// <param name="a_dtEnd"></param>
        /// <param name="a_iLastDepositExport_DepositId"></param>
        public void StartParams(short a_iInvoiceItemId, DateTime a_dtStart, DateTime a_dtEnd, int a_iLastDepositExport_DepositId, BCDBInterface a_DBInterface, CBookKeepingExportParams a_Params)
        {
            // Date mode: both invoice key bounds are zeroed at the end, so only the date range
            // decides what the queries return.
            _DBInterface = a_DBInterface;
            _Params = a_Params;
            
            _iInvoiceItemId = a_iInvoiceItemId;
            _InvoiceItem = new CItem(_DBInterface);
            _InvoiceItem.iItemId = _iInvoiceItemId;
            _Items = new CItems(_DBInterface, eLang_t.Hebrew);

            _dtStart = a_dtStart;
            _dtEnd = a_dtEnd;
            _iLastDepositExport_DepositId = a_iLastDepositExport_DepositId;

            _iLastHashExport_InvoiceInternalKey = _iMax_InvoiceInternalKey = 0;
        }

        /// <summary>
        /// for choose by Values - hashconsole export or hash exe
        /// </summary>
        /// <param name="a_iInvoiceItemId"></param>
        /// <param name="a_iLastHashExport_InvoiceInternalKey"></param>
        /// <param name="a_iMax_InvoiceInternalKey"></param>
        /// <param name="a_iLastDepositExport_DepositId"></param>
        /// <param name="a_DBInterface"></param>
        public void StartParams(short a_iInvoiceItemId, int a_iLastHashExport_InvoiceInternalKey, int a_iMax_InvoiceInternalKey, int a_iLastDepositExport_DepositId, BCDBInterface a_DBInterface, CBookKeepingExportParams a_Params)
        {
            // Key mode: the dates are reset to the sentinel at the end, so the DataSet properties
            // choose the key-range queries.
            _DBInterface = a_DBInterface;
            _iInvoiceItemId = a_iInvoiceItemId;
            _InvoiceItem = new CItem(_DBInterface);
            _InvoiceItem.iItemId = _iInvoiceItemId;

            _Items = new CItems(_DBInterface, eLang_t.Hebrew);

            _iLastHashExport_InvoiceInternalKey = a_iLastHashExport_InvoiceInternalKey;
            _iMax_InvoiceInternalKey = a_iMax_InvoiceInternalKey;
            _iLastDepositExport_DepositId = a_iLastDepositExport_DepositId;
            _Params = a_Params;

            _dtStart = _dtEnd = Convert.ToDateTime("2001-01-01");
        }
        #endregion

        #region properties
        public List<BCBookKeepingExport_MoveInLine> ResultLines { get { return lstMoveInLines; } }
       
        //bookkeeper
        protected DataView _dvHeader
        {
            get
            {
                // DefaultView is one view per table, so this getter rewrites the filter and sort
                // on every access, and the view each caller sees is the same object. With iHPIndex
                // 3 and bIgnoreReciepts set, the filter becomes "iInvoiceType < 6 and cAmount <> 0
                // and iHPIndex = 3 and iInvoiceType <> 1".
                DataView dv = _dsHeader.Tables[0].DefaultView;
                dv.RowFilter = "iInvoiceType < 6 and cAmount <> 0 and iHPIndex = " + _Params.iHPIndex.ToString();
                if (_Params.bIgnoreReciepts)
                {
                    dv.RowFilter += " and iInvoiceType <> 1";
                }
                dv.Sort = "iInvoiceInternalKey";
                return dv;
            }
        }
        protected DataView _dvLines
        {
            get
            {
                DataView dv = _dsLines.Tables[0].DefaultView;
                dv.RowFilter = "iInvoiceType < 6 and IH_cAmount <> 0 and iHPIndex = " + _Params.iHPIndex.ToString();
                // Unlike the header and tender views, the lines view drops invoice type 1 whatever
                // bIgnoreReciepts is; the "< 6" test also hides rows set to type 99 by
                // MultipleLinesReduction.
                dv.RowFilter += " and iInvoiceType <> 1";
                dv.Sort = "iInvoiceInternalKey";
                return dv;
            }
        }
        protected DataView _dvTender
        {
            get
            {
                // Tenders are not filtered on amount, only on type and iHPIndex.
                DataView dv = _dsTender.Tables[0].DefaultView;
                dv.RowFilter = "iInvoiceType < 6 and iHPIndex = " + _Params.iHPIndex.ToString();
                if (_Params.bIgnoreReciepts)
                {
                    dv.RowFilter += " and iInvoiceType <> 1";
                }
                dv.Sort = "iInvoiceInternalKey";
                return dv;
            }
        }
        public DataView dvClients
        {
            get
            {
                // Unfiltered view over the client table built from the header clients.
                return _dsClients.Tables[0].DefaultView;
            }
        }
        protected DataView _dvDepositsLines
        {
            get
            {
                // Unfiltered view over the deposit lines loaded since the last exported deposit.
                return _dsDepositLines.Tables[0].DefaultView;
            }
        }
        //DataSets
        protected DataSet _dsHeader
        {
            get
            {
                // The first read loads headers, adds name, hash id and count columns, and then
                // reads the line and tender sets, so both of those are loaded as a side effect.
                if (__dsHeader == null)
                {
                    if (_dtStart > Convert.ToDateTime("2001-01-01"))
                    {
                        __dsHeader = _DBInterface.dsInvoiceHeader_BydtValue(_iInvoiceItemId, _dtStart, _dtEnd, Convert.ToInt16(0));
                    }
                    else
                    {
                        __dsHeader = _DBInterface.dsInvoiceHeader(_iInvoiceItemId, _iLastHashExport_InvoiceInternalKey, _iMax_InvoiceInternalKey, Convert.ToInt16(0));
                    }

                    // The four added columns are not in the query result; they are filled per row
                    // below.
                    DataTable dt = __dsHeader.Tables[0];
                    dt.Columns.Add("sClientName", typeof(string));
                    dt.Columns.Add("sHashClientId", typeof(string));
                    dt.Columns.Add("iCount_ILines", typeof(int));
                    dt.Columns.Add("iCount_ITender", typeof(int));

                    if (_lstClients == null)
                    {
                        _lstClients = new Dictionary<int, CClientLight>();
                    }

                    int iClientId, iInvoiceInternalKey;
                    CClientLight Client;
                    DataRow dr2;

                    foreach (DataRow dr in __dsHeader.Tables[0].Rows)
                    {
                        iClientId = Convert.ToInt32(dr["iClientId"]);
                        
                        // Each distinct client id gets one CClientLight, reused for every later
                        // header of the same client and for _dsClients.
                        if (!_lstClients.ContainsKey(iClientId))
                        {
                            Client = new CClientLight(_InvoiceItem.iParentItemId, _DBInterface);
                            Client.iClientId = iClientId;
                            _lstClients.Add(iClientId, Client);
                        }

                        Client = _lstClients[iClientId];

                        dr["sClientName"] = Client.sFullName;
                        dr["sHashClientId"] = Client.sHashClientId;
                        dr["iCount_ILines"] = 0;
                        dr["iCount_ITender"] = 0;

                        iInvoiceInternalKey = Convert.ToInt32(dr["iInvoiceInternalKey"]);

                        _drHeader.Add(iInvoiceInternalKey, dr);
                    }

                    // Reading _dsLines here loads it if needed; every row counts, including rows
                    // merged into type 99, and a line whose invoice key has no header makes the
                    // indexer throw.
                    foreach (DataRow dr in _dsLines.Tables[0].Rows)
                    {
                        iInvoiceInternalKey = Convert.ToInt32(dr["iInvoiceInternalKey"]);

                        dr2 = _drHeader[iInvoiceInternalKey];

                        dr2["iCount_ILines"] = Convert.ToInt32(dr2["iCount_ILines"]) + 1;

                        _drHeader[iInvoiceInternalKey] = dr2;
                    }

                    // Tender rows are counted the same way into iCount_ITender; a tender whose
                    // invoice key has no header throws.
                    foreach (DataRow dr in _dsTender.Tables[0].Rows)
                    {
                        iInvoiceInternalKey = Convert.ToInt32(dr["iInvoiceInternalKey"]);

                        dr2 = _drHeader[iInvoiceInternalKey];

                        dr2["iCount_ITender"] = Convert.ToInt32(dr2["iCount_ITender"]) + 1;

                        _drHeader[iInvoiceInternalKey] = dr2;
                    }
                }

                return __dsHeader;
            }
        }
        protected DataSet _dsLines
        {
            get
            {
                // The date or key choice follows the same sentinel test as the header set; the
                // trailing 0 argument is passed unchanged.
                if (__dsLines == null)
                {
                    if (_dtStart > Convert.ToDateTime("2001-01-01"))
                    {
                        __dsLines = _DBInterface.dsInvoiceHeaderLines_BydtValue(_iInvoiceItemId, _dtStart, _dtEnd, Convert.ToInt16(0), 0);
                    }
                    else
                    {
                        __dsLines = _DBInterface.dsInvoiceHeaderLines(_iInvoiceItemId, _iLastHashExport_InvoiceInternalKey, _iMax_InvoiceInternalKey, Convert.ToInt16(0), 0);
                    }

                    // Only for these three bookkeeper software values are the parent-room columns
                    // added; for any other value the columns do not exist.
                    if (_Params.eBookKeeperSoftware == eBookKeeperSoftware_t.Zoom ||
                        _Params.eBookKeeperSoftware == eBookKeeperSoftware_t.Hahsvshevet ||
                        _Params.eBookKeeperSoftware == eBookKeeperSoftware_t.Hahsvshevet_Dos)
                    {
                        DataTable dt = __dsLines.Tables[0];
                        dt.Columns.Add("iParentRoom_SubItemId", typeof(int));
                        dt.Columns.Add("iParentRoom_RoomId", typeof(int));

                        foreach (DataRow dr in __dsLines.Tables[0].Rows)
                        {
                            dr["iParentRoom_SubItemId"] = 0;
                            dr["iParentRoom_RoomId"] = 0;

                            // For rows with iRefType 2, iRefId is read as a reservation add id;
                            // the add row gives the reservation line, and that line gives the
                            // sub-item and room stored on the invoice line.
                            if (Convert.ToInt32(dr["iRefType"]) == 2)
                            {
                                int iReservationAddId = Convert.ToInt32(dr["iRefId"]);
                                if (iReservationAddId > 0)
                                {
                                    short iResItemId = Convert.ToInt16(dr["iResItemId"]);

                                    // Two queries per matching line, so the cost grows with the
                                    // number of such lines.
                                    DataSet dsAdds = _DBInterface.dsAdds(iResItemId, iReservationAddId);

                                    int iReservationLineId = 0;
                                    try
                                    {
                                        // If the add query returns no row or an unconvertible
                                        // value, the id stays 0 and the room lookup is skipped.
                                        iReservationLineId = Convert.ToInt32(dsAdds.Tables[0].Rows[0]["iReservationLineId"]);
                                    }
                                    catch { }

                                    if (iReservationLineId > 0)
                                    {
                                        DataSet dsResLine = _DBInterface.dsResLine(iResItemId, iReservationLineId);

                                        // On any failure here the parent-room columns keep the 0
                                        // set above.
                                        try
                                        {
                                            dr["iParentRoom_SubItemId"] = Convert.ToInt32(dsResLine.Tables[0].Rows[0]["iSubItemId"]);
                                            dr["iParentRoom_RoomId"] = Convert.ToInt32(dsResLine.Tables[0].Rows[0]["iRoomId"]);
                                        }
                                        catch { }
                                    }
                                }
                            }
                        }
                    }

                    // bHashOneInvLine merges lines per invoice, currency and VAT rate; otherwise
                    // the in-memory metadata expands package lines. The merge's success flag is
                    // not checked.
                    if (_Params.bHashOneInvLine)
                    {
                        MultipleLinesReduction(ref __dsLines);
                    }
                    else
                    {
                        if (_InMemory_MetaData == null)
                        {
                            _InMemory_MetaData = new CHash_InMemory_MetaData(_DBInterface, _InvoiceItem, _Items);
                        }
                        _InMemory_MetaData.FillUpPackageLines(ref __dsLines);
                    }
                }

                return __dsLines;
            }
        }
        protected DataSet _dsTender
        {
            get
            {
                if (__dsTender == null)
                {
                    // Same sentinel test as the header and line sets, so all three sets cover the
                    // same range.
                    if (_dtStart > Convert.ToDateTime("2001-01-01"))
                    {
                        __dsTender = _DBInterface.dsInvoiceHeaderTender_BydtValue(_iInvoiceItemId, _dtStart, _dtEnd);
                    }
                    else
                    {
                        __dsTender = _DBInterface.dsInvoiceHeaderTender(_iInvoiceItemId, _iLastHashExport_InvoiceInternalKey, _iMax_InvoiceInternalKey);
                    }
                }

                return __dsTender;
            }
        }
        protected DataSet _dsDepositLines
        {
            get
            {
                if (__dsDepositLines == null)
                {
                    // Range example: last exported deposit 120 and maximum 135 give deposits 121
                    // through 135.
                    int iMaxDepositId = _DBInterface.dsDeposits_MaxDepositId(_iInvoiceItemId);
                    DataSet dsTemp = _DBInterface.dsDepositsLines(_iInvoiceItemId, _iLastDepositExport_DepositId + 1, iMaxDepositId);

                    if (_InMemory_MetaData == null)
                    {
                        _InMemory_MetaData = new CHash_InMemory_MetaData(_DBInterface, _InvoiceItem, _Items);
                    }

                    __dsDepositLines = dsTemp;

                    DataTable dt = __dsDepositLines.Tables[0];

                    // These columns arrive empty from the query and are filled by
                    // FillUp_DepositDetails.
                    dt.Columns.Add("iTenderId", typeof(short));
                    dt.Columns.Add("iInvoiceInternalKey", typeof(int));
                    dt.Columns.Add("iCurrency", typeof(short));
                    dt.Columns.Add("cExchangeRate", typeof(decimal));
                    dt.Columns.Add("cLineAmount", typeof(decimal));
                    dt.Columns.Add("iInvoiceType", typeof(short));
                    dt.Columns.Add("iOrderId", typeof(int));
                    dt.Columns.Add("bClientNoVat", typeof(bool));
                    dt.Columns.Add("dtOrderCreated", typeof(DateTime));
                    dt.Columns.Add("iClientId", typeof(int));

                    _InMemory_MetaData.FillUp_DepositDetails(ref __dsDepositLines);
                }

                return __dsDepositLines;
            }
        }
        protected DataSet _dsClients
        {
            get
            {
                if (__dsClients == null)
                {
                    // Reading the header set first guarantees that _lstClients exists and holds
                    // every client before it is iterated below.
                    DataSet dsHeader = _dsHeader;

                    __dsClients = new DataSet();
                    DataTable dt = new DataTable();
                    __dsClients.Tables.Add(dt);

                    dt.Columns.Add("iClientId", typeof(int));
                    dt.Columns.Add("sHashClientId", typeof(string));
                    dt.Columns.Add("sFullName", typeof(string));
                    dt.Columns.Add("sTel1", typeof(string));
                    dt.Columns.Add("sID", typeof(string));
                    dt.Columns.Add("bNoVat", typeof(bool));

                    DataRow dr;

                    // One row per distinct client seen in the headers, in the dictionary's
                    // enumeration order.
                    foreach (CClientLight Client in _lstClients.Values)
                    {
                        dr = dt.NewRow();
                        dr["iClientId"] = Client.iClientId;
                        dr["sHashClientId"] = Client.sHashClientId;
                        dr["sFullName"] = Client.sFullName;
                        dr["sTel1"] = Client.sTel1;
                        dr["sID"] = Client.sID;
                        dr["bNoVat"] = Client.bClientNoVat;

                        dt.Rows.Add(dr);
                    }
                }

                return __dsClients;
            }
        }
        #endregion

        #region protected methods
        protected bool InitParams()
        {
            // Loads parameters for the invoice item when none were given; StartParams assigns
            // _Params even when the passed value is null.
            if (_Params == null)
            {
                _Params = new CBookKeepingExportParams(_DBInterface, _iInvoiceItemId);
            }

            // Returns false when either debit account is missing, so callers can stop before
            // filling lines.
            if (_Params.sAccDebit1 == null || _Params.sAccDebit2 == null)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Merges rows sharing invoice key, currency and VAT into the first such row. Its discount,
        /// amounts and quantity are summed, and later rows get type 99 so the lines view hides
        /// them. Two lines of invoice 500, currency 1, VAT 17, with cLineAmount 100 and 50, leave
        /// the first at 150 and the second at type 99.
        /// </summary>
        private bool MultipleLinesReduction(ref DataSet ds)
        {
            bool bOK = true;

            Dictionary<string, DataRow> Check = new Dictionary<string, DataRow>();

            try
            {
                int iInvoiceInternalKey;
                short iCurrency;
                decimal cVat;
                string sKey;

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    iInvoiceInternalKey = Convert.ToInt32(dr["iInvoiceInternalKey"]);
                    iCurrency = Convert.ToInt16(dr["iCurrency"]);
                    cVat = Convert.ToDecimal(dr["cVat"]);
                    // The string key makes each invoice, currency and VAT combination one group.
                    sKey = string.Format("{0}~{1}~{2}", iInvoiceInternalKey, iCurrency, cVat);


                    if (!Check.ContainsKey(sKey))
                    {
                        Check.Add(sKey, dr);
                    }
                    else
                    {
                        Check[sKey]["IL_cDiscount"] = Convert.ToDecimal(Check[sKey]["IL_cDiscount"]) + Convert.ToDecimal(dr["IL_cDiscount"]);
                        Check[sKey]["cLineAmount"] = Convert.ToDecimal(Check[sKey]["cLineAmount"]) + Convert.ToDecimal(dr["cLineAmount"]);
                        Check[sKey]["iQty"] = Convert.ToInt32(Check[sKey]["iQty"]) + Convert.ToInt32(dr["iQty"]);
                        Check[sKey]["IL_cAmount"] = Convert.ToDecimal(Check[sKey]["IL_cAmount"]) + Convert.ToDecimal(dr["IL_cAmount"]);
                        Check[sKey]["cLineAmount_NoVat"] = Convert.ToDecimal(Check[sKey]["cLineAmount_NoVat"]) + Convert.ToDecimal(dr["cLineAmount_NoVat"]);
                        dr["iInvoiceType"] = 99;
                    }
                }
            }
            catch
            {
                // Any conversion failure returns false, and rows merged before the failure stay
                // merged.
                bOK = false;
            }

            return bOK;
        }
        #endregion
    }
}
