/*
 * Holds card details and parses them from a '~'-separated string in field order: type, number,
 * expiry, ID, CVV, checked flag and authorization number.
 */
using System;

namespace EZCommon
{
    public class CCard
    {
        public short iCardType;
        public string sCardNo = "";
        public string sExp = "";
        public string sID = "";
        public string sCVV = "";
        public bool bChecked;
        public string sAouthorizationNo = "";

        public void FromString(string sCard)
        {
            // Null input is treated as empty. Split returns at least one element, so aFields[0]
            // always exists, and any missing later fields become empty.
            string[] aFields = (sCard ?? "").Split('~');
            // If the type can't be parsed, TryParse writes 0 into iCardType.
            short.TryParse(aFields[0], out iCardType);
            sCardNo = aFields.Length > 1 ? aFields[1] : "";
            sExp = aFields.Length > 2 ? aFields[2] : "";
            sID = aFields.Length > 3 ? aFields[3] : "";
            sCVV = aFields.Length > 4 ? aFields[4] : "";
            // Only the exact text "True" (bool.ToString()) sets the flag; "true" or "1" do not.
            bChecked = aFields.Length > 5 && aFields[5] == true.ToString();
            sAouthorizationNo = aFields.Length > 6 ? aFields[6] : "";
        }
    }
}
