/*
 * Builds a '|'-separated bookkeeping export from invoice data held in three DataViews: headers,
 * item lines and tenders. Fill creates the barcode and cash-account lookups if they are missing,
 * then runs InitParams, LoadDataSets and FillLines in that order, each step only when the previous
 * one succeeded. LoadDataSets groups line and tender rows under their header in lstHeaders.
 * FillLines turns each header into CNextERP_MoveInLine objects in lstMoveInLines: item lines (none
 * for invoice type 1), then one or more lines per tender. FileLines and WriteToFile render those
 * objects through CNextERP_MoveInLine.ToString, so Fill must run before either of them.
 */
using EZCommon;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;


namespace GalvaRix.HashExport
{
    /// <summary>
    /// Different Export for NextERP
    /// </summary>
    public class CNextERP : BCBookKeepingExport
    {
        /// <summary>
        /// Invoices keyed by CInvoiceHeader.sKey. LoadDataSets clears and refills it, and FillLines
        /// reads it. A duplicate key makes Add throw, which LoadDataSets reports as false.
        /// </summary>
        Dictionary<string, CInvoiceHeader>    lstHeaders    = new Dictionary<string, CInvoiceHeader>();

        /// <summary>
        /// Returns false if any step fails or throws. Only FillLines writes to sErrMsg, and it
        /// appends to the existing text rather than replacing it.
        /// </summary>
        public override bool   Fill( ref string sErrMsg )
        {
            bool     bOK = true;

            try
	        {
	            // Each lookup is created once, on the first call, and reused by later calls to
	            // Fill.
	            if (_BarcodesRepo == null)
	            {
                    _BarcodesRepo = new CBarcodesRepo( _DBInterface, _Items, eLang_t.clsLanguageEng, _iInvoiceItemId);
	            }

                if(_AccKupa == null)
	            {
                    _AccKupa = new CAccKupa( _DBInterface );
	            }
	            // InitParams must come first; LoadDataSets and FillLines read _Params and the data
	            // views it prepares.
	            bOK = InitParams();
	            if (bOK)
	            {
	                bOK = LoadDataSets();
	            }
	            if (bOK)
	            {
	                bOK = FillLines( ref sErrMsg );
	            }
            }
	        catch (Exception)
	        {
                // Any exception that reaches this point, such as one from a lookup constructor or
                // InitParams, is reported only as false and leaves sErrMsg unchanged.
                bOK = false;
	        }
            return bOK;
        }

        /// <summary>
        /// Renders every entry of lstMoveInLines in list order. Each entry must be a
        /// CNextERP_MoveInLine, or the cast throws and nothing here catches it. An empty list gives
        /// an empty array.
        /// </summary>
        public override string[]   FileLines()
        {
            CNextERP_MoveInLine     Line;
            ArrayList           lst = new ArrayList();

            for (int n = 0; n < lstMoveInLines.Count; n++)
            {
                Line = (CNextERP_MoveInLine)lstMoveInLines[n];
                lst.Add( Line.ToString() );
            }
            return (string[])lst.ToArray( typeof(string) );
        }

        /// <summary>
        /// Appends all lines to the export file
        /// </summary>
        /// <param name="sDirPath"></param>
        /// <returns></returns>
        public override bool WriteToFile( string sDirPath )
        {
            // The result is false only when opening or writing the file throws; directory problems
            // alone do not set it.
            bool     bOK = true;
            CNextERP_MoveInLine  Line = null;

            // Check if directory exists
            if ( !System.IO.Directory.Exists( sDirPath ) )
            {
                // Errors from directory creation are swallowed; the Exists check that follows
                // decides what happens next.
                try
                {
                    System.IO.Directory.CreateDirectory( sDirPath );
                }
                catch { }
            }
            if ( !System.IO.Directory.Exists( sDirPath ) )
            {
                // If the requested directory still does not exist, the path switches to a folder
                // named Hash at the root of the drive that holds the current working directory,
                // and that folder is created if needed.
                sDirPath = System.IO.Path.Combine(System.IO.Path.GetPathRoot(Environment.CurrentDirectory), "Hash");
            }
            if ( !System.IO.Directory.Exists( sDirPath ) )
            {
                try
                {
                    System.IO.Directory.CreateDirectory( sDirPath );
                }
                catch { }
            }

            // Write the full text to new file
            string  sFullFileName = _Params.sFileName;
            try
            {
                // Opens _Params.sFileName in append mode (second argument true), so repeated runs
                // add to an existing file. An unknown sEncoding name makes GetEncoding throw, and
                // the method then returns false.
                using ( System.IO.StreamWriter sw = new System.IO.StreamWriter( sFullFileName, true, Encoding.GetEncoding( _Params.sEncoding ) ) ) 
                {
                    for (int n = 0; bOK && n < lstMoveInLines.Count; n++)
                    {
                        Line = (CNextERP_MoveInLine)lstMoveInLines[n];
                        // Each row is the same text that FileLines returns for that entry.
                        sw.WriteLine( Line.ToString() );
                    }
	                sw.Flush();
	                sw.Close();
                }
            }
            catch (System.Exception)
            {
                bOK = false;
            }
            
            return bOK;
        }

        /// <summary>
        /// Walks lstHeaders and appends move-in lines for each invoice, item lines first and then
        /// tender lines. Returns false if a tender has no cash account or anything throws. Item
        /// lines cannot make the result false.
        /// </summary>
        protected override bool     FillLines( ref string sErrMsg )
        {
            bool        bOK = true;
            
            bool        bDBLinesOK = true;
            bool        bTenderLinesOK = true;

            short               iTenderType;
            short               iTenderCard;
            CNextERP_MoveInLine     Line;

            string              sClientId = "";
            int                 iCounter = 0;

	        ArrayList          DBs      = new ArrayList();

            try
            {
                foreach (KeyValuePair<String, CInvoiceHeader> item in lstHeaders)
	            {
                    CInvoiceHeader   Invoice = item.Value;
                    // iCounter counts invoices but does not affect the output.
                    iCounter++;
                    Int16   iInvoiceType    = Invoice.iInvoiceType;
                    sClientId = Invoice.sHashClientId;
                    // a1 is 1 when the invoice's cVat is exactly 0, which selects the NoNeedVat
                    // client and income accounts below. Any non-zero VAT, including a negative
                    // value, selects the MustVat accounts.
                    int     a1 = (Invoice.cVat == 0 ? 1 : 0);
	                // An invoice without its own client id falls back to the configured generic
	                // client for its VAT case.
	                if (sClientId.Length == 0)
	                {
                        sClientId = a1 == 1 ? _Params.sAccClient_NoNeedVat : _Params.sAccClient_MustVat;
	                }

                    Int16   iTypeTxt = 0;

                    // Invoice type 1 produces no item lines, only tender lines. For every other
                    // type, each CInvoiceLine becomes one line, numbered from 1 in list order.
                    for (int n = 0; bOK && (Invoice.iInvoiceType != 1 && n < Invoice.lstLines.Count); n++)
                    {
                        CInvoiceLine    Line1 = Invoice.lstLines[n];
                        // Code 82 is used for type 0, and for type 3 only when the invoice has no
                        // tenders; every other type gets 81. Example: a type 3 invoice with one
                        // tender gets 81.
                        if ( iInvoiceType == 0 || ( iInvoiceType == 3 && Invoice.lstTenderLines.Count == 0 ) )
                        {
                            iTypeTxt = 82;
                        }
                        else
                        {
                            iTypeTxt = 81;
                        }
                        Line = new CNextERP_MoveInLine( _Params );
                            
                        Line.iInvoiceType = iInvoiceType;
                        Line.iInvoiceTypeCode = iTypeTxt;
                        Line.iInvoiceId = Invoice.iInvoiceId;
                        Line.dtCreated = Invoice.dtCreated;
                        Line.dtValue = Invoice.dtValue;
                        Line.sClientName = Invoice.sClientName;
                        Line.sHashClientId = sClientId;
                        Line.sID = Invoice.sId;
                        Line.cInvTotal = Invoice.cAmountIncVat;
                        Line.iTotalPayments = 1;

                        int TransInternalKey = Line1.iItemInternalKey;
                        Int16 iRefType = Line1.iRefType;
                        short iRefInternalKey = 0;

                        // The income account comes from the barcode repository, using the
                        // invoice's item, resource item and sales segment plus the line's ref type
                        // and item key. iRefInternalKey is always passed as 0.
                        Line.sAcc = _BarcodesRepo.GetIncomeAcc(Invoice.iItemId, Invoice.iResItemId, Invoice.iSalesSegment, iRefInternalKey, iRefType, TransInternalKey, a1 == 1 ? true : false);
                        // If the repository returns an empty account, the configured income
                        // account for the invoice's VAT case is used instead.
                        if (Line.sAcc.Length == 0)
                        {
                            Line.sAcc = a1 == 1 ? _Params.sAccIncome_NoNeedVat : _Params.sAccIncome_MustVat;
                        }

                        // The item amount is gross, meaning net plus VAT: a net of 100 with a VAT
                        // of 17 gives 117.
                        Line.cAmount = Line1.cAmount_NoVat + Line1.cVat;
                        Line.cVat = Line1.cVat;
                        Line.iQty = Line1.iQty;
                        Line.iLineCount = n+1;
                        lstMoveInLines.Add( Line );
                    }

                    // After one tender lacks a cash account, bTenderLinesOK stays false. This loop
                    // then stops after that tender, and no tender lines are produced for later
                    // invoices, although their item lines still are.
                    for (int n = 0; bDBLinesOK && bTenderLinesOK && n < Invoice.lstTenderLines.Count; n++)
                    {
                        CTenderLine     TenderLine = (CTenderLine)Invoice.lstTenderLines[n];

                        // Tender lines use code 79 for invoice type 1 and 71 for every other type.
                        if (iInvoiceType == 1)
                        {
                            iTypeTxt = 79;
                        }
                        else
                        {
                            iTypeTxt = 71;
                        }
                        Line = new CNextERP_MoveInLine( _Params );
                        DBs.Add( Line );

                        Line.iInvoiceType = iInvoiceType;
                        Line.iInvoiceTypeCode = iTypeTxt;
                        Line.iInvoiceId = Invoice.iInvoiceId;
                        Line.dtCreated = Invoice.dtCreated;
                        Line.dtValue = Invoice.dtValue;
                        Line.sClientName = Invoice.sClientName;
                        Line.sHashClientId = sClientId;
                        Line.sID = Invoice.sId;
                        Line.cInvTotal = Invoice.cAmountIncVat;
                        Line.iTotalPayments = 1;

                        iTenderType = TenderLine.iTenderId;
                        // For tender type 3 the card code is the first character of sDetails. A
                        // missing or non-digit first character falls back to 1. The code feeds the
                        // cash-account lookup together with the tender type and currency.
                        iTenderCard = 0; try { if (iTenderType == 3) iTenderCard = Convert.ToInt16(TenderLine.sDetails.Substring(0, 1)); } catch { iTenderCard = 1; }
                        short iPaymentsCount = 1;
                        string[] lst = null;

                        Line.sAcc = _AccKupa.GetAccKupa(Invoice.iItemId, Invoice.iResItemId, iTenderType, TenderLine.iCurrency, iTenderCard);
                        // When there is no cash account, the error text gets the invoice id, a
                        // fixed message, a newline, a tender-type label (one for each of types 1
                        // to 4, another for any other type) and a currency label chosen by whether
                        // iCurrency is 0. The line is still added below, with an empty account.
                        if (Line.sAcc.Length == 0)
                        {
                            bTenderLinesOK = false;
                            string s1 = "";
                            switch (iTenderType)
                            {
                                case 1: s1 += "מזומן"; break;
                                case 2: s1 += "שיקים"; break;
                                case 3: s1 += "כ. אשראי"; break;
                                case 4: s1 += "העבר בנקאית"; break;
                                default: s1 += "סוג תשלום לא ידוע"; break;
                            }
                            if (TenderLine.iCurrency == 0)
                            {
                                s1 += " שקלי";
                            }
                            else
                            {
                                s1 += " מטבע חוץ";
                            }
                            // Messages build up across tenders and invoices because sErrMsg is
                            // appended to.
                            sErrMsg = sErrMsg + Line.iInvoiceId.ToString() + ": חשבון קופה אינו מוגדר" + "\n" + s1;
                        }

                        // Card details are split on ';'. Field 2 is the payment count, field 3 the
                        // first installment amount, field 4 the amount of each later installment,
                        // and field 5 a number of which only the last four characters are kept.
                        // For example, '1234567890' becomes '7890'.
                        if (iTenderType == 3)
                        {
                            // Credit card
                            string sDetails = TenderLine.sDetails;
                            try
                            {
                                iTenderCard = Convert.ToInt16(sDetails.Substring(0, 1));
	                        }
                            catch
                            {
                                iTenderCard = 1;
	                        }
	                        lst = sDetails.Split(Convert.ToChar(";"));

                            try
                            {
                                // A missing or non-numeric field 2 leaves iPaymentsCount at 1, so
                                // the tender is written as a single line.
                                iPaymentsCount = Convert.ToInt16 ( lst[2] );
                            }
                            catch
                            {
                            }
                            try
                            {
                                Line.sChekNo = lst[5];
                                if (Line.sChekNo.Length > 4) { Line.sChekNo = Line.sChekNo.Substring(Line.sChekNo.Length - 4); }
                            }
                            catch
                            {
                            }

                        }
                        else if (iTenderType == 2)
                        {
                            // Checks
	                        try
                            {
	                            // Check details are split on ';' as check number, bank, branch,
	                            // account and an optional value date. A short list throws at the
	                            // first missing index and keeps the fields assigned before it. A
	                            // date that cannot be parsed keeps the invoice's dtValue.
	                            lst = TenderLine.sDetails.Split(Convert.ToChar(";"));	       // KODS format

		                        Line.sBankCode 	= lst[1];
		                        Line.sBranchCode 	= lst[2];
		                        Line.sChekNo 		= lst[0];
		                        Line.sBankAcc 	= lst[3];
                                try
                                {
                                    Line.dtValue = Convert.ToDateTime(lst[4]);
	                            }
                                catch
                                {
	                            }
                            }
                            catch
                            {
                            }
                        }

                        // Non-card tenders and single-payment cards become one line carrying the
                        // full tender amount and the tender's position n+1 as line number.
                        if (iTenderType != 3 || iPaymentsCount <= 1)
                        {
                            Line.cAmount = TenderLine.cAmount;
                            Line.iLineCount = n + 1;
                            lstMoveInLines.Add(Line);
                        }
                        else
                        {
                            // The first installment line uses field 3 and every later one uses
                            // field 4, each signed like the tender amount. Example: 3 payments,
                            // fields 100 and 50, tender -200 give -100, -50 and -50, dated the
                            // invoice's creation date plus 0, 1 and 2 months and numbered 1 to 3.
                            // A non-numeric amount throws to the outer catch, which ends
                            // processing with false.
                            decimal fFirstPaymentAmount = Convert.ToDecimal(lst[3]);
                            decimal fSecondPaymentAmount = Convert.ToDecimal(lst[4]);
                            decimal fTenderAmount = TenderLine.cAmount;
                            DateTime dtDate = Invoice.dtCreated;
                            // line2 is a template copied before the first line is changed further.
                            // Dup copies every data field except iLineCount and cVat.
                            CNextERP_MoveInLine line2 = new CNextERP_MoveInLine(_Params);
                            line2.Dup( Line );
                            // Only the first installment line carries the payment count. Later
                            // copies set iTotalPayments to 0, which ToString prints as a blank
                            // field.
                            Line.iTotalPayments = iPaymentsCount;
                            Line.cInvTotal = Invoice.cAmountIncVat;
                            for (int i2 = 0; i2 < iPaymentsCount; i2++)
                            {
                                if(i2 > 0 )
                                {
                                    Line = new CNextERP_MoveInLine(_Params);
                                    Line.Dup(line2);
                                    Line.iTotalPayments = 0;
                                }
                                decimal fAmount = (i2 == 0 ? fFirstPaymentAmount : fSecondPaymentAmount) * (fTenderAmount < 0 ? -1 : 1 );
                                Line.cAmount = fAmount;
                                Line.dtValue = dtDate.AddMonths( i2 );
	                            Line.iLineCount = i2 + 1;
                                lstMoveInLines.Add( Line );
                            }
                        }
                    }
	            }
            }
            catch (System.Exception)
	        {
                // Any exception, such as an installment amount that cannot be parsed, stops all
                // further processing. Lines already added stay in lstMoveInLines.
                bTenderLinesOK = false;
            }

            return bTenderLinesOK;
        }

        /// <summary>
        /// LoadDataSets
        /// Fill all collections from the ADO data recived from EZCashPayment
        /// </summary>
        /// <returns></returns>
        private bool        LoadDataSets()
        {
            bool        bOK = true;

            CLstClients      LstClients         = new CLstClients( _DBInterface );

	        // Clearing first lets Fill run again without duplicate-key failures from an earlier
	        // load.
	        lstHeaders.Clear();

            try
	        {
                DataView           dvHeaderView   = _dvHeader;
                DataView           dvLinesView    = _dvLines;
                DataView           dvTenderView   = _dvTender;

                DataRowView     row;

		        for( int n=0 ; n<dvHeaderView.Count ; n++ )
		        {	        
			        row = dvHeaderView[n];
			        CInvoiceHeader   header = new CInvoiceHeader();
			        header.Fill( row );
                    // Client name and hash client id are read only when iClientId is positive;
                    // otherwise they are empty, and FillLines falls back to the generic client.
                    header.sClientName = header.iClientId > 0 ? row["sClientName"].ToString() : "";
                    header.sHashClientId = header.iClientId > 0 ? row["sHashClientId"].ToString() : "";
                    lstHeaders.Add( header.sKey, header );
		        }

		        for( int n=0 ; n<dvLinesView.Count ; n++ )
		        {	        
			        row = dvLinesView[n];
			        Int16           iItemId = Convert.ToInt16( row["iItemId"] );
			        Int16           iInvoiceType;
			        int             iInvoiceInternalKey = Convert.ToInt32( row["iInvoiceInternalKey"] );
                    iInvoiceType = Convert.ToInt16(row["iInvoiceType"]);

                    // A line or tender row is attached only if this key equals a header's sKey.
                    // For example, item 5, type 0 and internal key 123 give '5~0~123'. Rows with
                    // no matching header are skipped silently.
                    string      sKey = iItemId.ToString() + "~" + iInvoiceType.ToString() + "~" + iInvoiceInternalKey.ToString();
                    if (lstHeaders.ContainsKey(sKey))
			        {
				        CInvoiceHeader  Header = (CInvoiceHeader)lstHeaders[ sKey];
				        CInvoiceLine    Line = new CInvoiceLine();

				        // The line is filled using the header's price-without-VAT flag, invoice
				        // type and document discount, which is why headers are loaded before
				        // lines.
				        Line.Fill( row,
                                    Header.bPriceWithNoVat, 
						            Header.iInvoiceType,
                                    Header.cDocDiscountPercent
					             );
				        Header.lstLines.Add( Line );
			        }
		        }

		        // Tender rows are matched to headers the same way and kept in row order, which
		        // becomes the tender line order in FillLines.
		        for( int n=0 ; n<dvTenderView.Count ; n++ )
		        {	        
			        row = dvTenderView[n];
			        Int16           iItemId = Convert.ToInt16( row["iItemId"] );
			        Int16           iInvoiceType;
			        int             iInvoiceInternalKey = Convert.ToInt32( row["iInvoiceInternalKey"] );
                    iInvoiceType = Convert.ToInt16(row["iInvoiceType"]);

                    string      sKey = iItemId.ToString() + "~" + iInvoiceType.ToString() + "~" + iInvoiceInternalKey.ToString();
                    if (lstHeaders.ContainsKey(sKey))
			        {
				        CInvoiceHeader  Header = (CInvoiceHeader)lstHeaders[ sKey];
				        CTenderLine     Line = new CTenderLine();

				        Line.Fill( row );
				        Header.lstTenderLines.Add( Line );
			        }
		        }
	        }
	        catch
            {
		        // Any conversion or lookup error returns false with lstHeaders partly filled.
		        // Examples are a non-numeric iItemId or an item id outside the Int16 range.
		        bOK = false;
	        }
            return bOK;
	    }
    }

    /// <summary>
    /// One output row of this export, either an item line or a tender line. FillLines builds it and
    /// ToString renders it as '|'-separated fixed-width fields.
    /// </summary>
    internal class CNextERP_MoveInLine : BCBookKeepingExport_MoveInLine
    {
        public EZCommon.eLineType_t    eLineType;		// Line type

        public int          iInvoiceId                  = 0;            // Id of Invoice
        public Int16        iInvoiceType                = 0;            // Type of Invoice
        public Int16        iInvoiceTypeCode            = 0;            // Type of Invoice (81, 82, 71 or 79)
        /// <summary>
        /// sBankCode, sBranchCode and sBankAcc are set only for check tenders. sChekNo holds the
        /// check number, or the last four characters of card field 5.
        /// </summary>
        public string       sBankCode;
        public string       sBranchCode;
        public string       sBankAcc                    = "";
        public string       sChekNo                     = "";
        public string       sAcc;                                       // Account
        public DateTime     dtValue;                                    // DB - Date of service. TN - Date of Tender
        public decimal      cAmount;                                    // Amount of tender/DB
        public Int16        iTotalPayments              = 0;            // Number of payments
        public decimal      cInvTotal;                                  // Total invoice amount
        public DateTime     dtCreated;                                  // Invoice date
        public string       sID;                                        // Invoice ID
        public string       sClientName;                                // Leda.stDescription
        public string       sHashClientId = "";                         // Leda.sIndex
        public int          iLineCount;                                 // Line number
        public decimal      cVat;                                       // Total Vat
        public Int16        iQty;                                       // Quantity

        /// <summary>
        /// Copies every field from Source except iLineCount and cVat. FillLines uses it to clone
        /// installment lines from a template.
        /// </summary>
        public void Dup( CNextERP_MoveInLine Source )
	    {
		    eLineType		= Source.eLineType		;	
		    iInvoiceId		= Source.iInvoiceId		;
		    iInvoiceType		= Source.iInvoiceType		;
		    iInvoiceTypeCode		= Source.iInvoiceTypeCode		;
		    sBankCode		= Source.sBankCode		;
		    sBranchCode		= Source.sBranchCode		;
		    sBankAcc		= Source.sBankAcc		;
		    sChekNo		= Source.sChekNo		;
		    sAcc		= Source.sAcc		;
		    dtCreated		= Source.dtCreated		;
		    dtValue		= Source.dtValue		;
		    cAmount		= Source.cAmount		;
		    iTotalPayments		= Source.iTotalPayments		;
		    cInvTotal		= Source.cInvTotal		;
		    sID		= Source.sID		;
		    sClientName		= Source.sClientName		;
		    sHashClientId		= Source.sHashClientId		;
            iQty = Source.iQty;
	    }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="a_Params"></param>
        public CNextERP_MoveInLine(CBookKeepingExportParams a_Params)
        {
            _Params = a_Params;
        }

        /// <summary>
        /// Convert to string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Each field is passed to CStr.Format with width n and a fill character, then a
            // one-character '|'. Field order: bank, branch, an extra empty column, bank account,
            // check number, value date, a blank column, payment count, amount, invoice total, a
            // blank column, account, creation date, invoice id text, client name, client id, line
            // number, numeric invoice id and type code. The last field has no separator after it.
            string      s = "";
            int         n;

            n = 2;      s += CStr.Format( sBankCode			, n, " ", true );	s += CStr.Format( "|"	    , 1, " " );
            n = 3;      s += CStr.Format( sBranchCode		, n, " ", true );	s += CStr.Format( "|"	    , 1, " " );	s += CStr.Format( "|"	    , 1, " " );
            n = 8;      s += CStr.Format( sBankAcc	        , n, " ", true );   s += CStr.Format( "|"	    , 1, " " );
            n = 8;      s += CStr.Format( sChekNo		    , n, " ", true );   s += CStr.Format( "|"	    , 1, " " );
            // The dd/MM/yy pattern gives day, month and two-digit year, using the current
            // culture's date separator.
            n = 8;      s += CStr.Format( dtValue.ToString( "dd/MM/yy" )	, n, " " );	s += CStr.Format( "|"	    , 1, " " );
                        s += CStr.Format( " "   , 7, " " );                          s += CStr.Format("|"     , 1, " "); 
            // A payment count of 0, as on later installment lines, prints as a blank field.
            n = 6;      s += CStr.Format( iTotalPayments > 0 ? iTotalPayments.ToString() : ""	, n, " ", true );		s += CStr.Format( "|"	, 1, " " );
            // The amount is rounded to 2 places, formatted N2 and stripped of group commas.
            // Example: 1234.567 gives '1234.57' under a culture that groups with ','. An invoice
            // total of 0 prints as a blank.
            n = 10;     s += CStr.Format( Math.Round( cAmount, 2 ).ToString( "N2").Replace( ",", "")	, n, " ", true );	s += CStr.Format( "|"	,1, " " );
            n = 11;     s += CStr.Format( cInvTotal == 0 ? "" : Math.Round( cInvTotal, 2 ).ToString( "N2" ).Replace( ",", "")	, n, " ", true );	s += CStr.Format( "|"	, 1, " " );
                        s += CStr.Format( ""    , 10, " " );                          s += CStr.Format("|"     , 1, " "); 
            n = 2;      s += CStr.Format( sAcc			, n, " ", true );	s += CStr.Format( "|"	, 1, " " );
            n = 8;      s += CStr.Format( dtCreated.ToString( "dd/MM/yy" )	, n, " " );		s += CStr.Format( "|"	, 1, " " );
            n = 9;      s += CStr.Format( sID			, n, " ", true );	s += CStr.Format( "|"	, 1, " " );
            n = 10;     s += CStr.Format( sClientName		, n, " ", true );	s += CStr.Format( "|"	, 1, " " );
            // The client id is filled with '0' instead of spaces.
            n = 10;     s += CStr.Format( sHashClientId		, n, "0", true );	s += CStr.Format( "|"	, 1, " " );
            n = 5;      s += CStr.Format( iLineCount			, n, "0" );		    s += CStr.Format( "|"	, 1, " " );
            // Only the last six digits of the invoice id are kept, so 12345678 becomes '345678'.
            n = 6;      s += CStr.Format( iInvoiceId.ToString().Length > 6 ? iInvoiceId.ToString().Substring( iInvoiceId.ToString().Length - 6 ) : iInvoiceId.ToString(), n, " ", true );		s += CStr.Format( "|"	, 1, " " );
            n = 2;      s += CStr.Format( (int)iInvoiceTypeCode	, n, " ");

            return( s );
        }
    }
}
