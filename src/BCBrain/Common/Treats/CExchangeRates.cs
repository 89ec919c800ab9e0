/*
 * Fills the inherited rate dictionary from the exchange-rate row for dtDate. Key 0 always maps to
 * 1, and keys 1 to 3 come from the three rate columns; any exception is swallowed.
 */
namespace GalvaRix
{
    using System;
    using System.Collections.Generic;
    using System.Data;

    using EZCommon;

    public class CExchangeRates : BCExchangeRates
    {
        private BCDBInterface _DBInterface;

        public CExchangeRates(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }

        public override void Fill()
        {

            try
            {
                // Reset is called when dtDate is not today, and the query then uses dtDate as it
                // stands after that call.
                if (DateTime.Today != dtDate)
                {
                    this.Reset();
                }

                // A new dictionary replaces the old one before the query. No row leaves it empty,
                // and a failure leaves it empty or partly filled.
                _dic = new Dictionary<short, decimal>();
                DataSet ds = _DBInterface.dsExchangeRates(dtDate);
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    DataRow dr = ds.Tables[0].Rows[0];
                    _dic.Add(0, 1M);
                    _dic.Add(1, Convert.ToDecimal(dr["cExchangeRate_1"]));
                    _dic.Add(2, Convert.ToDecimal(dr["cExchangeRate_2"]));
                    _dic.Add(3, Convert.ToDecimal(dr["cExchangeRate_3"]));
                }
            }
            catch
            {
            }
        }
    }
}
