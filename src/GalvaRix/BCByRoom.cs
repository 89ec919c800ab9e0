/*
 * Holds one display line of a by-room listing and writes it into an XmlDocument as a Line element
 * with one child element per field. Numeric fields default to -999, which Xsl writes as the
 * literal text "-999" so that a reader of the XML can tell an unset value from a real one; other
 * special prices become words or empty text. A grand-total line also writes an sTotal element onto
 * the order node that is passed in, so one call can change two parents.
 */
using EZCommon;
using System;
using System.Collections.Generic;
using System.Xml;

namespace GalvaRix
{
    public class ByRoomLine
    {
        public eResConfLineType_t eLineType;
        public string sDesc = "";
        public List<ByRoomLine> lstSubLines = new List<ByRoomLine>();
        public string sDescDate = "";
        public string sDescTime = "";
        public string sDate = "";
        /// <summary>
        /// -999 marks an unset value; iQty and iCurrency are written raw, while cUnitPrice,
        /// cDiscount and cPrice are tested for it before formatting.
        /// </summary>
        public Int16 iQty = -999;
        public decimal cUnitPrice = -999;
        /// <summary>
        /// Has no marker default, so an unset value is 0 and is written as "0.00" under en-US.
        /// </summary>
        public decimal cUnitPrice_AfterDiscount;
        public decimal cPrice = -999;
        public decimal cDiscount = -999;
        public Int16 iCurrency = -999;
        public eFontSize_t eFontSize = eFontSize_t.Normal;
        public bool bTotal;
        public bool bGrandTotal;
        public bool bBold;
        public bool bUpperDevideLine;
        public bool bLineDevider;
        public bool bPic;
        public bool bAdd;
        public bool bSmoking;
        public bool bDiscountPercent;
        public string sImage = "";
        /// <summary>
        /// LineNode is attached to RootNode before it is filled, so the element order in the output
        /// follows the statements below; the N2 formats use the current culture, e.g. 1234.5
        /// becomes "1,234.50" under en-US.
        /// </summary>
        public void Xsl(ref XmlDocument xmlDoc, ref XmlElement RootNode, BCDBInterface _DBInterface, eLang_t eLang, ref XmlElement OrderNode)
        {
            XmlElement LineNode = xmlDoc.CreateElement("Line");
            RootNode.AppendChild(LineNode);
            XmlElement parentNode = xmlDoc.CreateElement("bAdd");
            // Boolean fields are written as "1" or "0", and enums as their integer value.
            XmlText text = xmlDoc.CreateTextNode(this.bAdd ? "1" : "0");
            parentNode.AppendChild(text);
            LineNode.AppendChild(parentNode);
            parentNode = xmlDoc.CreateElement("eLineType");
            text = xmlDoc.CreateTextNode(((Int32)eLineType).ToString());
            parentNode.AppendChild(text);
            LineNode.AppendChild(parentNode);
            parentNode = xmlDoc.CreateElement("sDesc");
            text = xmlDoc.CreateTextNode(sDesc);
            parentNode.AppendChild(text);
            LineNode.AppendChild(parentNode);
            parentNode = xmlDoc.CreateElement("sDescDate");
            text = xmlDoc.CreateTextNode(sDescDate);
            parentNode.AppendChild(text);
            LineNode.AppendChild(parentNode);
            parentNode = xmlDoc.CreateElement("sDescTime");
            text = xmlDoc.CreateTextNode(sDescTime);
            parentNode.AppendChild(text);
            LineNode.AppendChild(parentNode);
            parentNode = xmlDoc.CreateElement("iQty");
            text = xmlDoc.CreateTextNode(iQty.ToString());
            parentNode.AppendChild(text);
            LineNode.AppendChild(parentNode);
            parentNode = xmlDoc.CreateElement("cUnitPrice");
            // Three cases: -999 stays "-999", 0 becomes empty text, and any other value is N2,
            // e.g. 85 gives "85.00".
            string sLocUnitPrice = (cUnitPrice == -999) ? cUnitPrice.ToString() : ((cUnitPrice == 0) ? "" : cUnitPrice.ToString("N2"));
            text = xmlDoc.CreateTextNode(sLocUnitPrice);
            parentNode.AppendChild(text);
            LineNode.AppendChild(parentNode);
            parentNode = xmlDoc.CreateElement("cUnitPrice_AfterDiscount");
            string sUnitPrice_AfterDiscount = cUnitPrice_AfterDiscount.ToString("N2");

            text = xmlDoc.CreateTextNode(sUnitPrice_AfterDiscount);
            parentNode.AppendChild(text);
            LineNode.AppendChild(parentNode);
            parentNode = xmlDoc.CreateElement("cDiscount");
            // Unlike the unit price, a zero discount is written as "0.00", not as empty text.
            string sDiscount = (cDiscount == -999) ? cDiscount.ToString() : cDiscount.ToString("N2");
            text = xmlDoc.CreateTextNode(sDiscount);
            parentNode.AppendChild(text);
            LineNode.AppendChild(parentNode);


            parentNode = xmlDoc.CreateElement("bDiscount");
            // Derived flag: 1 only for a positive discount, so both 0 and the -999 marker give 0.
            text = xmlDoc.CreateTextNode(cDiscount > 0 ? 1.ToString() : 0.ToString());
            parentNode.AppendChild(text);
            LineNode.AppendChild(parentNode);
            parentNode = xmlDoc.CreateElement("cPrice");
            string sLocPrice = "";
            // Price codes: -999 stays literal, -888 becomes the translated word Coupon, -777
            // becomes the translated Coupon and Agent joined by " - ", 0 becomes empty text, and
            // any other value is N2.
            if (cPrice == -999)
            {
                sLocPrice = cPrice.ToString();
            }
            else if (cPrice == -888 /* coupon */)
            {
                sLocPrice = _DBInterface.Translate("Coupon", (Int16)eLang);
            }
            else if (cPrice == -777 /* agent coupon */)
            {
                sLocPrice = _DBInterface.Translate("Coupon", (Int16)eLang) + " - " + _DBInterface.Translate("Agent", (Int16)eLang);
            }
            else if (cPrice == 0 /* empty string */)
            {
                sLocPrice = "";
            }
            else
            {
                sLocPrice = cPrice.ToString("N2");
            }
            text = xmlDoc.CreateTextNode(sLocPrice);
            parentNode.AppendChild(text);
            LineNode.AppendChild(parentNode);

            // The grand total is copied onto OrderNode as the price text, a space and the symbol
            // from GetCurrencySymbol, e.g. cPrice 1250 gives "1,250.00" followed by the symbol;
            // each grand-total line written adds another sTotal.
            if (bGrandTotal)
            {
                XmlElement TotalNode = xmlDoc.CreateElement("sTotal");
                XmlText TotalNodeText = xmlDoc.CreateTextNode(string.Format("{0} {1}", sLocPrice, _DBInterface.GetCurrencySymbol(iCurrency)));
                TotalNode.AppendChild(TotalNodeText);
                OrderNode.AppendChild(TotalNode);
            }

            parentNode = xmlDoc.CreateElement("iCurrency");
            text = xmlDoc.CreateTextNode(iCurrency.ToString());
            parentNode.AppendChild(text);
            LineNode.AppendChild(parentNode);
            parentNode = xmlDoc.CreateElement("sCurrencySymbol");
            // A zero price gets no symbol, matching its empty cPrice text; the -999 and coupon
            // codes still get one.
            text = xmlDoc.CreateTextNode((cPrice == 0) ? "" : _DBInterface.GetCurrencySymbol(iCurrency));
            parentNode.AppendChild(text);
            LineNode.AppendChild(parentNode);
            parentNode = xmlDoc.CreateElement("eFontSize");
            text = xmlDoc.CreateTextNode(((Int32)this.eFontSize).ToString());
            parentNode.AppendChild(text);
            LineNode.AppendChild(parentNode);

            parentNode = xmlDoc.CreateElement("bTotal");
            text = xmlDoc.CreateTextNode(bTotal ? "1" : "0");
            parentNode.AppendChild(text);
            LineNode.AppendChild(parentNode);
            parentNode = xmlDoc.CreateElement("bGrandTotal");
            text = xmlDoc.CreateTextNode(bGrandTotal ? "1" : "0");
            parentNode.AppendChild(text);
            LineNode.AppendChild(parentNode);
            parentNode = xmlDoc.CreateElement("bBold");
            text = xmlDoc.CreateTextNode(bBold ? "1" : "0");
            parentNode.AppendChild(text);
            LineNode.AppendChild(parentNode);
            parentNode = xmlDoc.CreateElement("sDate");
            // An empty date is written as "-999", the same marker that the numeric fields use.
            text = xmlDoc.CreateTextNode(((sDate.Length == 0) ? "-999" : sDate));
            parentNode.AppendChild(text);
            LineNode.AppendChild(parentNode);
            parentNode = xmlDoc.CreateElement("bUpperDevideLine");
            text = xmlDoc.CreateTextNode(bUpperDevideLine ? "1" : "0");
            parentNode.AppendChild(text);
            LineNode.AppendChild(parentNode);
            parentNode = xmlDoc.CreateElement("bPic");
            text = xmlDoc.CreateTextNode(bPic ? "1" : "0");
            parentNode.AppendChild(text);
            LineNode.AppendChild(parentNode);
            parentNode = xmlDoc.CreateElement("sImage");
            text = xmlDoc.CreateTextNode(sImage);
            parentNode.AppendChild(text);
            LineNode.AppendChild(parentNode);
            parentNode = xmlDoc.CreateElement("bLineDevider");
            text = xmlDoc.CreateTextNode(bLineDevider ? "1" : "0");
            parentNode.AppendChild(text);
            LineNode.AppendChild(parentNode);
            parentNode = xmlDoc.CreateElement("bSmoking");
            text = xmlDoc.CreateTextNode(bSmoking ? "1" : "0");
            parentNode.AppendChild(text);
            LineNode.AppendChild(parentNode);
            parentNode = xmlDoc.CreateElement("bDiscountPercent");
            text = xmlDoc.CreateTextNode(bDiscountPercent ? "1" : "0");
            parentNode.AppendChild(text);
            LineNode.AppendChild(parentNode);

            // Extra-charge lines also get sFee, which formats cPrice as N2 directly, so the -888
            // and -777 codes appear here as numbers, e.g. "-888.00".
            if (bAdd)
            {
                parentNode = xmlDoc.CreateElement("sFee");
                text = xmlDoc.CreateTextNode(string.Format("{0} {1}", cPrice.ToString("N2"), _DBInterface.GetCurrencySymbol(iCurrency)));
                parentNode.AppendChild(text);
                LineNode.AppendChild(parentNode);
            }
        }
    }
}
