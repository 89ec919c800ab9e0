/*
 * Holds one invoice line and converts its stored amounts into net, VAT and gross figures in local
 * currency. Fill copies the row along with the header's price mode, invoice type and document
 * discount, normalizing quantity, exchange rate and discount on the way. The unit price and line
 * discount getters strip VAT when prices include it, and apply the exchange rate for non-zero
 * currencies. CalcAmounts combines them once and caches the rounded net and VAT, which the public
 * amount properties return.
 */
using System;
using System.Data;

namespace GalvaRix.HashExport
{
    class CInvoiceLine
    {
        public Int16 iItemId = 0;
        public string sDesc;
        public Int32 iInvoiceInternalKey = 0;
        public Int32 iInvoiceType = 0;
        public Int32 iExtraId = 0;
        public Int16 iQty = 0;
        public Int16 iCurrency = 0;
        decimal _cExchangeRate = 1;
        /// <summary>
        /// Reports 1 when the stored rate is 0. The price getters below use the stored field
        /// directly, which Fill never leaves at 0.
        /// </summary>
        public decimal cExchangeRate
        {
            get
            {
                if(_cExchangeRate != 0)
                {
                  return _cExchangeRate;
				}
                return 1;
            }
        }
        public Int16 iStatus = (Int16)eStatus.enNew;
        public bool _bPriceWithNoVat = false;
        public bool bTurist = false;
        public bool bTuristVatFree = false;

        decimal _cAmount_AsIs = 0;
        decimal _cUnitPrice_AsIs = 0;
        decimal _cLineDiscountFixed_AsIs = 0;
        decimal _cVatPercent = 0;
        decimal _cDocDiscountPercent = 0;

        public decimal cVatPercent
        {
            get
            {
                return _cVatPercent;
            }
        }

        /// <summary>
        /// Example: amount 234.00, quantity 2, VAT 17%, prices including VAT and no unit price give
        /// 117.00 / 1.17 = 100.00. With currency 1 at rate 3.5 the result is 350.00; currency 0 is
        /// left unconverted.
        /// </summary>
        public decimal cUnitPrice_NoVat
        {
            get
            {
                decimal cRes = 0;
                if (_cUnitPrice_AsIs == 0)
                {
                    if (_bPriceWithNoVat == false)
                    {
                        cRes = (_cAmount_AsIs / iQty) / (1 + _cVatPercent / Convert.ToDecimal(100));
                    }
                    else
                    {
                        cRes = _cAmount_AsIs / iQty;
                    }
                }
                else
                {
                    if (_bPriceWithNoVat == true)
                    {
                        cRes = _cUnitPrice_AsIs;
                    }
                    else
                    {
                        cRes = _cUnitPrice_AsIs / (1 + cVatPercent / Convert.ToDecimal(100));
                    }
                }
                if (iCurrency > 0)
                {
                    cRes = cRes * _cExchangeRate;
				}
                return cRes;
            }
        }

        /// <summary>
        /// Applies the same VAT stripping and exchange-rate step as the unit price, here to the
        /// fixed line discount.
        /// </summary>
        public decimal cLineDiscount
        {
            get
            {
                decimal cRes = 0;
                if (_bPriceWithNoVat == true)
                {
                    cRes = _cLineDiscountFixed_AsIs;
                }
                else
                {
                    cRes = _cLineDiscountFixed_AsIs / (1 + cVatPercent / Convert.ToDecimal(100));
                }
                if (iCurrency > 0)
                {
                    cRes = cRes * _cExchangeRate;
                }
                return cRes;
            }
        }
        public int iItemInternalKey = 0;
        public Int16 iRefType = 0;
        bool _bAmountsCalced = false;
        decimal _cAmount_NoVat = 0;
        decimal _cVat = 0;
        /// <summary>
        /// Runs once per instance, and later reads return the cached values even if fields change.
        /// Reading the amounts before Fill therefore locks in zeros.
        /// </summary>
        private void CalcAmounts()
        {
            if (_bAmountsCalced == false)
            {
                _cAmount_NoVat = 0;
                decimal cAmount = 0;
                cAmount = cUnitPrice_NoVat * iQty - cLineDiscount;

                if (_cDocDiscountPercent > 0)
                {
                    cAmount -= cAmount * _cDocDiscountPercent / Convert.ToDecimal(100);
                }

                // Credit invoices carry a negative net, so their VAT comes out negative too.
                _cAmount_NoVat = (iInvoiceType == (Int32)eEzInvoiceType.Credit ? -1 : 1) * cAmount;
                _cVat = _cAmount_NoVat * (cVatPercent / Convert.ToDecimal(100));

                decimal cCalcedTotal1 = _cAmount_NoVat + _cVat;

                _cAmount_NoVat = Math.Round(_cAmount_NoVat, 2);
                _cVat = Math.Round(_cVat, 2);


                decimal cCalcedTotal2 = _cAmount_NoVat + _cVat;

                // Rounding net and VAT separately can lose a cent, so VAT absorbs the difference
                // and the parts add up to the rounded total. Example: net 10.005 rounds to 10.00
                // (to even) and VAT 1.70085 to 1.70, but the total 11.70585 rounds to 11.71, so
                // VAT becomes 1.71.
                if (Math.Round(cCalcedTotal1, 2) != cCalcedTotal2)
                {
                    _cVat = Math.Round(cCalcedTotal1, 2) - _cAmount_NoVat;
                }

                _bAmountsCalced = true;
            }
        }
        public decimal cAmount_NoVat
        {
            get
            {
                CalcAmounts();
                return _cAmount_NoVat;
            }
        }
        public decimal cVat
        {
            get
            {
                CalcAmounts();
                return _cVat;
            }
        }
        public decimal cAmount_IncVat
        {
            get
            {
                return cAmount_NoVat + cVat;
            }
        }


        public void Fill(DataRowView dr, bool bPriceWithNoVat, Int32 a_iInvoiceType, decimal a_cDocDiscountPercent)
        {
            _bPriceWithNoVat = bPriceWithNoVat;
            _cDocDiscountPercent = a_cDocDiscountPercent;
            iItemId = Convert.ToInt16(dr["iItemId"]);
            iInvoiceInternalKey = Convert.ToInt32(dr["iInvoiceInternalKey"]);
            try
            {
                iCurrency = Convert.ToInt16(dr["iCurrency"]);
            }
            catch
            {
                iCurrency = 0;
			}
			// A missing or unreadable rate keeps the current value, which starts at 1, and a
			// stored 0 also becomes 1.
			try
			{
				_cExchangeRate = Convert.ToDecimal(dr["cExchangeRate"]);
                if(_cExchangeRate == 0)
                {
                    _cExchangeRate = 1;
				}
			}
			catch
			{
			}
            _cVatPercent = Convert.ToDecimal(dr["cVat"]);
            sDesc = Convert.ToString(dr["sLineDesc"]);
            // A null, DBNull or 0 quantity becomes 1, so the amount / quantity divisions never
            // divide by zero.
            iQty = dr["iQty"] == null || dr["iQty"] == DBNull.Value ? Convert.ToInt16(1) : Convert.ToInt16(dr["iQty"]);
            if(iQty == 0)
            {
                iQty = 1;
			}
            _cAmount_AsIs = Convert.ToDecimal(dr["IL_cAmount"]);
            iItemInternalKey = Convert.ToInt32(dr["iItemInternalKey"]);
            iRefType = Convert.ToInt16(dr["iRefType"]);
            try
            {
                _cLineDiscountFixed_AsIs = Convert.ToDecimal(dr["IL_cDiscount"]);
            }
            catch
            {
                _cLineDiscountFixed_AsIs = 0;
            }
            _cUnitPrice_AsIs = Convert.ToDecimal(dr["cUnitPrice"]);
            // When the amount differs from unit price × quantity − discount, the stored amount
            // wins: the discount is dropped and the unit price becomes amount / quantity. Example:
            // amount 95, price 50, quantity 2 and discount 10 give a price of 47.5 and no
            // discount.
            if (_cAmount_AsIs != _cUnitPrice_AsIs * iQty - _cLineDiscountFixed_AsIs)
            {
                _cLineDiscountFixed_AsIs = 0;
                _cUnitPrice_AsIs = _cAmount_AsIs / iQty;
            }

            iInvoiceType = a_iInvoiceType;
        }
    }
}
