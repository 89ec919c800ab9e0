/*
 * Plain data holder for a movement line with one debit and one credit account, amounts, dates, a
 * reference, quantity and profit center.
 */
using System;

namespace GalvaRix.HashExport
{
    public class wsMoveInXLine
    {
        public decimal dQty;
        public string sRef1;
        public DateTime dtValue;
        public DateTime dtRef1;
        public string sAccDebit1;
        public decimal cAccDebit1;
        public string sAccCredit1;
        public decimal cAccCredit1;
        public string sProfitCenter;
    }
}
