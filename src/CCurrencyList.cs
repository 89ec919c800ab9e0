/*
 * Maps currency ids to currency info, filled lazily on the first index. Four fixed entries for ids
 * 0 to 3 go in first, then rows from the item's currency table are added. Lookups of an unknown id
 * never fail; they add and return a neutral entry.
 */
using EZCommon;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace GalvaRix
{
    public class CCurrencyList
    {
        /// <summary>
        /// Null until the first indexer call; once filled it is never reloaded, so later changes in
        /// the database are not seen by this instance.
        /// </summary>
        private Dictionary<Int16, CCurrencyInfo> _lst;
        private BCDBInterface _DBInterface;
        private Int16 _iItemId;

        public CCurrencyList(BCDBInterface a_DBInterface, Int16 a_iItemId)
        {
            _DBInterface = a_DBInterface;
            _iItemId = a_iItemId;
        }

        public CCurrencyInfo this[Int16 iCurrencyId]
        {
            get
            {
                if (_lst == null)
                    Fill();

                // An unknown id gets an entry with exchange rate 1 and empty symbol and
                // description, stored so that repeat lookups return the same entry.
                if (!_lst.ContainsKey(iCurrencyId))
                {
                    CCurrencyInfo temp;
                    temp = default(CCurrencyInfo);
                    temp.cExchangeRate = 1;
                    temp.sCurrencySymbol = "";
                    temp.sShortDesc = "";
                    _lst.Add(iCurrencyId, temp);
                }
                return _lst[iCurrencyId];
            }
        }

        private void Fill()
        {
            _lst = new Dictionary<Int16, CCurrencyInfo>();
            CCurrencyInfo tmp;
            // Symbols for the fixed entries come from .NET culture data for Israel, the United
            // States, France and the United Kingdom.
            CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
            culture = new CultureInfo("he-IL");
            tmp = default(CCurrencyInfo);
            tmp.iCurrency = 0;
            tmp.sCurrencySymbol = culture.NumberFormat.CurrencySymbol;
            tmp.sShortDesc = "NIS";
            _lst.Add(tmp.iCurrency, tmp);
            culture = new CultureInfo("en-US");
            tmp = default(CCurrencyInfo);
            tmp.iCurrency = 1;
            tmp.sCurrencySymbol = culture.NumberFormat.CurrencySymbol;
            tmp.sShortDesc = "USD";
            _lst.Add(tmp.iCurrency, tmp);
            culture = new CultureInfo("fr-FR");
            tmp = default(CCurrencyInfo);
            tmp.iCurrency = 2;
            tmp.sCurrencySymbol = culture.NumberFormat.CurrencySymbol;
            tmp.sShortDesc = "EURO";
            _lst.Add(tmp.iCurrency, tmp);
            culture = new CultureInfo("en-GB");
            tmp = default(CCurrencyInfo);
            tmp.iCurrency = 3;
            tmp.sCurrencySymbol = culture.NumberFormat.CurrencySymbol;
            tmp.sShortDesc = "GBP";
            _lst.Add(tmp.iCurrency, tmp);

            System.Data.DataSet ds = _DBInterface.dsCurrency(this._iItemId);

            // Each row is added with Dictionary.Add inside its own try, so a row whose id is
            // already present, including ids 0 to 3, or whose id does not convert to Int16 is
            // skipped and the earlier entry wins, while the remaining rows still load.
            for (Int32 i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                DataRow row = ds.Tables[0].Rows[i];
                Int16 iCurrencyId = 0;
                string sShortDesc = "";
                string sCurrencySymbol = "";
                try
                {
                    iCurrencyId = Convert.ToInt16(row["iCurrencyId"]);
                    sShortDesc = row["sShortDesc"].ToString();
                    if (sShortDesc == null) { sShortDesc = "xxx"; }
                    sCurrencySymbol = row["sCurrencySymbol"].ToString();
                    if (sCurrencySymbol == null) { sCurrencySymbol = "x"; }
                        
                    tmp = default(CCurrencyInfo);
                    tmp.iCurrency = iCurrencyId;
                    tmp.sCurrencySymbol = sCurrencySymbol;
                    tmp.sShortDesc = sShortDesc;
                    _lst.Add(tmp.iCurrency, tmp);
                }
                catch
                {

                }
                
            }
        }
    }
}
