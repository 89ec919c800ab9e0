/*
 * Supplies per-currency rates through an indexer that loads the dictionary lazily via the
 * subclass's Fill. Reset forces a reload on the next read.
 */
using System;
using System.Collections.Generic;

namespace EZCommon
{
    public abstract class BCExchangeRates
    {
        protected Dictionary<short, decimal> _dic;
        public DateTime dtDate = DateTime.Today;

        public abstract void Fill();

        public void Reset()
        {
            _dic = null;
            dtDate = DateTime.Today;
        }

        public decimal this[short iCurrency]
        {
            get
            {
                if (_dic == null)
                {
                    // Fill must assign _dic; otherwise the lookup below throws.
                    Fill();
                }
                // A currency missing from the table gets a rate of one.
                return _dic.ContainsKey(iCurrency) ? _dic[iCurrency] : decimal.One;
            }
        }
    }
}
