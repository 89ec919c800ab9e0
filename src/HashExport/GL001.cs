/*
 * Holds one bookkeeping export line and renders it in three formats: a fixed-width text record
 * (ToString), a comma-separated record that can collapse paired accounts (To_CSV_String), and a
 * short comma-separated record for selected item ids (To_MoveInX_CSV_String). Callers fill the
 * public fields and then call a renderer. Field widths, currency labels and Hebrew reversal come
 * from the CBookKeepingExportParams held in _Params. When bHashDos is off, ToString and
 * To_CSV_String raise dtValue3 to a floor date and keep the raised value on the object.
 */
using EZCommon;
using System;

namespace GalvaRix.HashExport
{
    public class CHash_MoveInLine : BCBookKeepingExport_MoveInLine
    {
        // Invariant data for all lines:
        public bool             bStorno;                        // Is a storno invoice

        public int              iInvoiceType	            = -1;	// Invoice type
        public string           sMoveType; 	                    // Document group ("מס"/"חש"/"מש"/"זח")
        public string           sRef1; 	                        // Movement ID
        public string           sRef2; 	                        // Line id
        public string           sDetails	                = ""; 	// Detail for entry
        public string           sAccDebit1	                = ""; 	// First debit account
        public string           sAccDebit2	                = ""; 	// Second debit account
        public string           sAccCredit1	                = ""; 	// First credit account
        public string           sAccCredit2	                = ""; 	// Second credit account
        public string           sRef3		                = ""; 	// External movement ID
        public DateTime         dtRef1                      ; 	    // Date external movement was created
        public DateTime         dtValue                     ;	    // Date of movement
        /// <summary>
        /// Codes 0 to 3 get fixed labels in the renderers, and any other code is looked up in
        /// _Params.CurrencyList. Only code 0 zeroes the foreign amount columns.
        /// </summary>
        public Int16            iCurrency	                ;	    // Currency. 0-shekel / 1-Dollar / 2-Euro / 3-Lira
        public decimal		    cAccDebit1	                ; 	    // First debit account
        public decimal		    cAccDebit2	                ; 	    // Second debit account
        public decimal		    cAccCredit1           	    ; 	    // First credit account
        public decimal		    cAccCredit2             	; 	    // Second credit account
        /// <summary>
        /// The four _Forign amounts are written only when iCurrency is not 0.
        /// </summary>
        public decimal		    cAccDebit1_Forign           ; 	    // First debit account
        public decimal		    cAccDebit2_Forign          	; 	    // Second debit account
        public decimal		    cAccCredit1_Forign          ; 	    // First credit account
        public decimal		    cAccCredit2_Forign         	; 	    // Second credit account
        /// <summary>
        /// Defaults to one unit. ToString and To_CSV_String write it only when bHashDos is off, and
        /// To_MoveInX_CSV_String always writes it first.
        /// </summary>
        public decimal          dQty                        = 1;    // Quantity
        /// <summary>
        /// Values before 2001-01-01 are overwritten with that date during non-HashDos rendering, so
        /// the field itself changes.
        /// </summary>
        public DateTime         dtValue3                    ;       // Date of movement

        // From item BOAccount
        public int              iSalesSegment               ;       // Segment to tag sale to.
        public int              iEventSegment               ;       // Event segment to tag sale to.
        
        public string           sAccSalesSegment            = "";   // Acc to write segment code
        public string           sAccEventSegment            = "";   // Acc to write segment code

        /// <summary>
        /// Written only by To_MoveInX_CSV_String, in the column just before the sRef3 number.
        /// </summary>
        public string           sProfitCenter               = "";   // MOVE_IN_X

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="a_Params"></param>
        public   CHash_MoveInLine( CBookKeepingExportParams a_Params )
        {
            // Every renderer reads _Params, so a null here fails only when a line is rendered, not
            // at construction.
            _Params     = a_Params;
        }

        /// <summary>
        /// Convert to string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            int        n;
            string      sLine = "";

            // The move type is reversed first when bReverseHeb is set, then formatted to width 3
            // with space fill.
            sLine += CStr.Format( _Params.bReverseHeb ? CStr.ReverseHeb( sMoveType ) : sMoveType    , 3, " " );
            n = _Params.bHashDos ? 5 : 9;   // HashDos = 5, otherwise 9
            // The width depends on bHashDos. For example, sRef1 "42" becomes a width-5 zero-filled
            // field under HashDos and width 9 otherwise. A null sRef1 converts to 0.
            sLine += CStr.Format( System.Convert.ToInt32(sRef1), n, "0" );	// If the code is Alpha numeric this will cause a C-Error!
	        bool b = true;
            sLine += CStr.Format( sRef2         , 5, " ", b);
	        sLine += CStr.FormatDate_DDMMYY(dtRef1	    );
	        sLine += CStr.FormatDate_DDMMYY( dtValue	);

            // The currency label is 2 characters wide under HashDos and 4 otherwise.
            n = _Params.bHashDos ? 2 : 4;
            switch (iCurrency)
            {
                case 0: sLine += CStr.Format("$", n, " "); break;
                case 1: sLine += CStr.Format("$", n, " "); break;
                // ASCII "EUR" is used for HashDos or Ardani output and the Hebrew word otherwise.
                // Either one is reversed when bReverseHeb is set.
                case 2: sLine += CStr.Format(_Params.bReverseHeb ? CStr.ReverseHeb(_Params.bHashDos || _Params.bArdani ? "EUR" : "אירו") : (_Params.bHashDos || _Params.bArdani ? "EUR" : "אירו"),
                                                       n, " "); break;
			    case 3: sLine += CStr.Format( _Params.bReverseHeb ? CStr.ReverseHeb("לש") : "לש", n, " " ); break;
                default:
                    // Any other currency
                    string sShortDescription = "";
                    // Any failure in the lookup, such as an unknown code or no list, leaves the
                    // label empty, so the record still gets a blank label of the same width.
                    try
                    {
                    sShortDescription = _Params.CurrencyList[iCurrency].sShortDesc;
                    }
                    catch (Exception)
                    {
                    }
                    sLine += CStr.Format(_Params.bReverseHeb ? CStr.ReverseHeb(sShortDescription) : sShortDescription, n, " ");
                    break;
            }

            // Details take 22 characters under HashDos and 50 otherwise. The four account codes
            // that follow take 8 each.
            n = _Params.bHashDos ? 22 : 50;
	        sLine += CStr.Format( sDetails      , n, " " );
	        sLine += CStr.Format( sAccDebit1    , 8, " " );
	        sLine += CStr.Format( sAccDebit2    , 8, " " );
	        sLine += CStr.Format( sAccCredit1   , 8, " " );
	        sLine += CStr.Format( sAccCredit2   , 8, " " );
	        // Each amount is formatted to width 9 with 2 decimals.
	        sLine += CStr.Format( cAccDebit1	    , 9, 2 );
	        sLine += CStr.Format( cAccDebit2	    , 9, 2 );
	        sLine += CStr.Format( cAccCredit1    , 9, 2 );
	        sLine += CStr.Format( cAccCredit2    , 9, 2 );
	        // For code 0 four zero amounts are still written, so the record keeps the same column
	        // layout whatever the currency.
	        if( iCurrency != 0 )
	        {
	            // Only if foriegn currency
		        sLine += CStr.Format( cAccDebit1_Forign, 9, 2 );
		        sLine += CStr.Format( cAccDebit2_Forign, 9, 2 );
		        sLine += CStr.Format( cAccCredit1_Forign, 9, 2 );
		        sLine += CStr.Format( cAccCredit2_Forign, 9, 2 );
            }
	        else
	        {
	            // Shekel
		        sLine += CStr.Format( 0m    , 9, 2 );;
		        sLine += CStr.Format( 0m    , 9, 2 );;
		        sLine += CStr.Format( 0m    , 9, 2 );;
		        sLine += CStr.Format( 0m    , 9, 2 );;
            }

            // For Hash dos this field is not define
            if (!_Params.bHashDos)
            {
                // The floor replaces any earlier date, including the DateTime default left by an
                // unset field, and the assignment persists on the object.
                if ( dtValue3 < Convert.ToDateTime( "2001-01-01" ) )
                {
	                dtValue3 = Convert.ToDateTime( "2001-01-01" );
                }
	            sLine += CStr.FormatDate_DDMMYY( dtValue3	);
	            // An sRef3 that does not parse as an integer becomes 0 instead of aborting the
	            // line. The number is then zero-filled to width 8.
	            try { n = System.Convert.ToInt32( sRef3 ); }
                catch { n = 0; }
                sLine += CStr.Format( n, 8, "0" );
	            // The quantity gets 3 decimals, for example 1 becomes a width-9 field holding
	            // 1.000.
	            sLine += CStr.Format( System.Convert.ToDecimal(dQty), 9, 3 );
            }
            return( sLine );
        }

        /// <summary>
        /// Convert to string in CSV format
        /// </summary>
        /// <returns></returns>
        public string To_CSV_String()
        {
            // The parameterless form keeps all four account and amount columns.
            bool bReduceToAccToOne = false;

            return To_CSV_String(bReduceToAccToOne);
        }

        /// <summary>
        /// Convert to string in CSV format
        /// </summary>
        /// <param name="bReduceToAccToOne">If true swrite credit to debit account</param>
        /// <returns></returns>
        public string To_CSV_String(bool bReduceToAccToOne)
        {
            string      sLine = "";

            // Fields are not quoted, and a comma follows every field, so the record ends with a
            // trailing comma.
            sLine += _Params.bReverseHeb ? CStr.ReverseHeb( sMoveType ) : sMoveType;
	        sLine += ",";

            sLine += sRef1;
            sLine += ",";
            sLine += sRef2;
            sLine += ",";
            // ToShortDateString follows the current culture, so the date text depends on the
            // thread's culture settings.
            sLine += dtRef1.ToShortDateString		        (	);
            sLine += ",";
            sLine += dtValue.ToShortDateString			(	);
            sLine += ",";
            switch (iCurrency)
            {
                case 0: sLine += "$"; break;
                case 1: sLine += "$"; break;
                case 2: sLine += _Params.bReverseHeb ? CStr.ReverseHeb(_Params.bHashDos || _Params.bArdani ? "EUR" : "אירו") : (_Params.bHashDos || _Params.bArdani ? "EUR" : "אירו"); break;
                case 3: sLine += _Params.bReverseHeb ? CStr.ReverseHeb("לש") : "לש"; break;
                default:
                    // Any other currency
                    string sShortDescription = "";
                    try
                    {
                        sShortDescription = _Params.CurrencyList[iCurrency].sShortDesc;
                    }
                    catch (Exception)
                    {
                    }
                    sLine += _Params.bReverseHeb ? CStr.ReverseHeb(sShortDescription) : sShortDescription; 
                    break;
            }
            sLine += ",";
            // Commas in the details are replaced with periods so free text cannot add columns.
            sLine += (_Params.bReverseHeb ? CStr.ReverseHeb(sDetails) : sDetails).Replace( ",", "."	);
            sLine += ",";
            
            // The full layout has four accounts, four amounts and four foreign amounts. The
            // collapsed layout below has two of each.
            if (!bReduceToAccToOne)
            {
                sLine += sAccDebit1;
                sLine += ",";
                sLine += sAccDebit2;
                sLine += ",";
                sLine += sAccCredit1;
                sLine += ",";
                sLine += sAccCredit2;
                sLine += ",";
                // Commas are removed from each amount's text so the value stays in one column.
                sLine += cAccDebit1.ToString().Replace( ",", ""	);
                sLine += ",";
                sLine += cAccDebit2.ToString().Replace( ",", ""	);
                sLine += ",";
                sLine += cAccCredit1.ToString().Replace( ",",  "" );
                sLine += ",";
                sLine += cAccCredit2.ToString().Replace( ",",  "" );
                sLine += ",";
                // Zeros are written for code 0 so the column count matches foreign-currency lines.
                if( iCurrency != 0 )
                {
                    // Only if foriegn currency
                    sLine += cAccDebit1_Forign.ToString().Replace( ",",  "" );
                    sLine += ",";
                    sLine += cAccDebit2_Forign.ToString().Replace( ",",  "" );
                    sLine += ",";
                    sLine += cAccCredit1_Forign.ToString().Replace( ",",  "" );
                    sLine += ",";
                    sLine += cAccCredit2_Forign.ToString().Replace( ",",  "" );
                    sLine += ",";
                }
                else
                {
                    // Shekel
                    sLine += 0.ToString().Replace( ",", ""	);
                    sLine += ",";
                    sLine += 0.ToString().Replace( ",", ""	);
                    sLine += ",";
                    sLine += 0.ToString().Replace( ",", ""	);
                    sLine += ",";
                    sLine += 0.ToString().Replace( ",", ""	);
                    sLine += ",";
                }
            }
            else
            {
                // Credit to the debit account
                sLine += sAccDebit1;
                sLine += ",";
                sLine += sAccCredit1;
                sLine += ",";
                sLine += (cAccDebit1 + cAccDebit2).ToString().Replace( ",", ""	);
                sLine += ",";
                sLine += (cAccCredit1 + cAccCredit2).ToString().Replace( ",", ""	);
                sLine += ",";

                // As in the full layout, code 0 writes zeros so both branches produce the same
                // number of columns.
                if( iCurrency != 0 )
                {
                    // Only if foriegn currency
                    sLine += (cAccDebit1_Forign + cAccDebit2_Forign).ToString().Replace( ",",  "" );
                    sLine += ",";
                    sLine += (cAccCredit1_Forign + cAccCredit2_Forign).ToString().Replace( ",",  "" );
                    sLine += ",";
                }
                else
                {
                    // Shekel
                    sLine += 0.ToString().Replace( ",", ""	);
                    sLine += ",";
                    sLine += 0.ToString().Replace( ",", ""	);
                    sLine += ",";
                }
            }

            // The date, external ID and quantity columns are added only when bHashDos is off, so
            // HashDos lines are three columns shorter.
            if (!_Params.bHashDos)
            {
                // For Hash dos this field is not define
                if ( dtValue3 < Convert.ToDateTime( "2001-01-01" ) )
                {
	                dtValue3 = Convert.ToDateTime( "2001-01-01" );
                }
                sLine += dtValue3.ToShortDateString		(	);
                sLine += ",";
                Int32 n;
                // A non-numeric or empty sRef3 is written as 0, the same as in ToString.
                try { n = System.Convert.ToInt32( sRef3 ); }
                catch { n = 0; }
                sLine += n.ToString(); 
                sLine += ",";
                sLine += System.Convert.ToDecimal( dQty ).ToString().Replace( ",", ""	);
                sLine += ",";
            }
            
            return( sLine );
        }

        /// <summary>
        /// Move_in-X exporst
        /// </summary>
        /// <param name="iItemId"></param>
        /// <returns></returns>
        public string To_MoveInX_CSV_String( Int16 iItemId )
        {
            string      sLine = "";

            // Only item ids 1002 and 6969 produce a record, and every other id returns an empty
            // string. Callers can use the empty result to skip the line.
            if (iItemId == 1002  ||  iItemId == 6969)
            {
                // Item ids exported via MOVE_IN_X
                sLine += System.Convert.ToDecimal( dQty ).ToString().Replace( ",", ""	);
                sLine += ",";
                sLine += sRef1;
                sLine += ",";
                sLine += dtValue.ToShortDateString			(	);
                sLine += ",";
                sLine += dtRef1.ToShortDateString		        (	);
                sLine += ",";
                sLine += sAccDebit1;
                sLine += ",";
                sLine += cAccDebit1.ToString().Replace( ",", ""	);
                sLine += ",";
                sLine += sAccCredit1;
                sLine += ",";
                sLine += cAccCredit1.ToString().Replace( ",", ""	);
                sLine += ",";
                // Seven empty columns are written between the credit amount and the profit center
                // to keep the positions fixed.
                sLine += ",";
                sLine += ",";
                sLine += ",";
                sLine += ",";
                sLine += ",";
                sLine += ",";
                sLine += ",";
                sLine += sProfitCenter;
                sLine += ",";       // Profit Center
                
                Int32 n;
                try { n = System.Convert.ToInt32( sRef3 ); }
                catch { n = 0; }
                // Unlike To_CSV_String, this record ends with the sRef3 number and no trailing
                // comma.
                sLine += n.ToString(); 
            }
            return( sLine );
        }
    }
}
