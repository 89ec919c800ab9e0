/*
 * Plain data holder for one booking movement: its type, references and dates, a details text, two
 * debit and two credit accounts with amounts in local and foreign currency, and a quantity.
 */
using System;

namespace GalvaRix.HashExport
{
    public class wsMoveInLine
    {
        public string sMoveType;
        public string sRef1;
        public string sRef2;
        public DateTime dtRef1;
        public DateTime dtValue;
        public string Currency;
        public string sDetails;
        public string sAccDebit1;
        public string sAccDebit2;
        public string sAccCredit1;
        public string sAccCredit2;
        public decimal cAccDebit1;
        public decimal cAccDebit2;
        public decimal cAccCredit1;
        public decimal cAccCredit2;
        public decimal cAccDebit1_Forign;
        public decimal cAccDebit2_Forign;
        public decimal cAccCredit1_Forign;
        public decimal cAccCredit2_Forign;
        public DateTime dtValue3;
        public string sRef3;
        public decimal dQty;
    }
}
