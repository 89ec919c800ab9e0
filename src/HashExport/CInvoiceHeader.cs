/*
 * Holds one invoice's header and derives its totals from the line and tender lists it owns. Fill
 * loads the header columns, including the price mode, invoice type and document discount percent
 * that CInvoiceLine.Fill also takes; the lists start empty and Fill does not touch them. Totals
 * are recomputed on every read. The pre-discount net comes from the tenders or the lines depending
 * on invoice type, then the document discount and credit sign are applied to it. VAT is summed
 * from the lines, and the gross total snaps to a whole number when it lies exactly 0.01 away.
 */
using System;
using System.Collections.Generic;
using EZCommon;
using System.Data;

namespace GalvaRix.HashExport
{
    class CInvoiceHeader
    {
        public Int16 iItemId = 0;
        public int iInvoiceInternalKey = 0;
        public Int16 iInvoiceType = 0;
        public int iInvoiceId = 0;
        public int iClientId = 0;
        public Int16 iResItemId = 0;
        public int iOrderId = 0;
        public DateTime dtValue;
        public DateTime dtCreated;
        /// <summary>
        /// Composite key in the form item~type~internalKey, e.g. item 3, type 1 and key 1050 give
        /// "3~1~1050".
        /// </summary>
        public string sKey
        {
            get
            {
                return iItemId.ToString() + "~" + iInvoiceType.ToString() + "~" + iInvoiceInternalKey.ToString();
            }
        }
        public string sClientName = "";
        public string sClientAddress = "";
        public string sClientTel1 = "";

        List<CInvoiceLine> _lstLines = new List<CInvoiceLine>();
        public List<CInvoiceLine> lstLines
        {
            get
            {
                return _lstLines;
            }
        }

        List<CTenderLine> _lstTenderLines = new List<CTenderLine>();
        public List<CTenderLine> lstTenderLines
        {
            get
            {
                return _lstTenderLines;
            }
        }

        /// <summary>
        /// Tax and direct invoices sum the tender amounts as stored. Every other type sums each
        /// line's net unit price times quantity minus its line discount, both already converted by
        /// exchange rate. Only the final sum is rounded to 2 places.
        /// </summary>
        public decimal cAmount_BeforeDescount_NoVat
        {
            get
            {
                decimal cRes = 0;
                if (iInvoiceType == (Int16)eEzInvoiceType.TaxInvoice || iInvoiceType == (Int16)eEzInvoiceType.DirectInvoice)
                {
                    for (int i = 0; i < _lstTenderLines.Count; i++)
					{
                        CTenderLine Line = _lstTenderLines[i];
                        decimal cAmount = 0;
                        cAmount = Line.cAmount;
                        cRes += cAmount;
					}

				}
                else {
                    for (int i = 0; i < _lstLines.Count; i++)
                    {
                        CInvoiceLine Line = _lstLines[i];
                        cRes += Line.cUnitPrice_NoVat * Line.iQty - Line.cLineDiscount;
                    }
                }
                
                return Math.Round(cRes,2);
            }
        }
        /// <summary>
        /// Document discount in money, e.g. a net of 200.00 at 10% gives 20.00. The credit sign is
        /// not applied here.
        /// </summary>
        public decimal cDiscount_NoVat
        {
            get
            {
                return Math.Round(cAmount_BeforeDescount_NoVat * _cDocDiscountPercent / Convert.ToDecimal(100), 2);
            }
        }
        /// <summary>
        /// Subtracts the unrounded discount, rounds the result, then negates it for credit
        /// invoices: 200.00 at 10% gives 180.00, or -180.00 on a credit.
        /// </summary>
        public decimal cAmount_NoVat
        {
            get
            {
                decimal cRes = 0;
                cRes = cAmount_BeforeDescount_NoVat - (cAmount_BeforeDescount_NoVat * _cDocDiscountPercent / Convert.ToDecimal(100));
                return (iInvoiceType == (Int16)eEzInvoiceType.Credit ? -1 : 1) * Math.Round(cRes, 2);
            }
        }
        /// <summary>
        /// Sums VAT line by line, rounding each line to 2 places first, so the result can differ by
        /// a few hundredths from VAT taken on the total. Each line's net already includes the
        /// document discount and the credit sign. Tender lines are not used here, even for tax
        /// invoices.
        /// </summary>
        public decimal cVat
        {
            get
            {
                decimal cRes = 0;
                decimal cCalcedVat = 0;
                for (int i = 0; i < _lstLines.Count; i++)
                {
                    CInvoiceLine Line = _lstLines[i];
                    cCalcedVat = Line.cAmount_NoVat * (Line.cVatPercent / Convert.ToDecimal(100));
                    cRes += Math.Round(cCalcedVat, 2);
                }
                return cRes;
            }
        }

        /// <summary>
        /// Smallest currency code among the lines, seeded from the first line, or 0 when there are
        /// no lines. For codes 1, 0 and 2 this gives 0 while iMaxCurrency gives 2; equal values
        /// mean all lines share one currency.
        /// </summary>
        public Int16 iMinCurrency
        {
            get
            {
                Int16 iRes = 0;
                for (int s = 0; s < _lstLines.Count; s++)
                {
                    CInvoiceLine l = _lstLines[s];
                    if (s == 0)
                    {
                        iRes = l.iCurrency;
                    }
                    if (l.iCurrency < iRes)
                    {
                        iRes = l.iCurrency;
                    }
                }
                return iRes;
            }
        }
        public Int16 iMaxCurrency
        {
            get
            {
                Int16 iRes = 0;
                for (int s = 0; s < _lstLines.Count; s++)
                {
                    CInvoiceLine l = _lstLines[s];
                    if (s == 0)
                    {
                        iRes = l.iCurrency;
                    }
                    if (l.iCurrency > iRes)
                    {
                        iRes = l.iCurrency;
                    }
                }
                return iRes;
            }
        }
        protected bool _bPriceWithNoVat = false;
        public bool bPriceWithNoVat
        {
            get
            {
                return _bPriceWithNoVat;
            }
            set
            {
                _bPriceWithNoVat = value;
            }
        }
        protected decimal _cDocDiscountPercent = 0;
        public decimal cDocDiscountPercent
        {
            get
            {
                return _cDocDiscountPercent;
            }
        }
        public decimal _cBase_Amount = 0;
        /// <summary>
        /// Net plus VAT, snapped to the whole number when exactly 0.01 away: 117.99 and 118.01 both
        /// become 118, while 117.98 is kept as is.
        /// </summary>
        public decimal cAmountIncVat
        {
            get
            {
                decimal cRes = cAmount_NoVat + cVat;

                if (Math.Abs(Math.Round(cRes, 0) - cRes) == 0.01M)
                {
                    cRes = Math.Round(cRes, 0);
                }


     
                return cRes;
            }
        }
        public Int16 iSalesSegment = 0;
        /// <summary>
        /// Columns read with a bare Convert throw when the column is absent or holds DBNull.
        /// bPriceWithNoVat is optional and keeps its current value on any failure, and iResItemId
        /// falls back to iItemId when it is missing, unreadable or 0.
        /// </summary>
        public void Fill(DataRowView drHeader)
        {
            iItemId = Convert.ToInt16(drHeader["iItemId"]);
            iInvoiceInternalKey = Convert.ToInt32(drHeader["iInvoiceInternalKey"]);
            iInvoiceId = Convert.ToInt32(drHeader["iInvoiceId"]);
            try
            {
                bPriceWithNoVat = Convert.ToBoolean(drHeader["bPriceWithNoVat"]);
            }
            catch
            {
            }
            iInvoiceType = Convert.ToInt16(drHeader["iInvoiceType"]);
            dtValue = Convert.ToDateTime(drHeader["dtValue"]);
            dtCreated = Convert.ToDateTime(drHeader["dtCreated"]);
            iClientId = Convert.ToInt32(drHeader["iClientId"]);
            try
            {
                iResItemId = Convert.ToInt16(drHeader["iResItemId"]);
            }
            catch
            {
                iResItemId = iItemId;
            }
            if (iResItemId == 0)
            {
                iResItemId = iItemId;
            }
            iOrderId = Convert.ToInt32(drHeader["iOrderId"]);
            iSalesSegment = Convert.ToInt16(drHeader["iSalesSegment"]);

            // The cDiscount column is stored as a percent: the totals above divide it by 100, so
            // 10 means 10%.
            _cDocDiscountPercent = Convert.ToDecimal(drHeader["cDiscount"]);
        }

        public string sId = "";
        public string sHashClientId = "";
		public bool bClientNoVat = false;
	}
}
