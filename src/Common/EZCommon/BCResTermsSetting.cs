/*
 * Base for terms-setting lines. Each subclass fixes eLineType in its constructor, and CompareTo
 * orders lines by iSort so that lists of them can be sorted.
 */
using System;

namespace EZCommon
{
    public class BCResTermsSetting : IComparable
    {
        public eResTermsSettings_LineType_t eLineType;
        public bool bActive;
        public bool bNeedUpdate;
        public int iLineId;
        public int iFlag_eOrderLineType;
        public int iFlag_eOrderType2;
        public int iSalesSegment;
        public int iSelfCustField_0;
        public Int16 iItemId;
        public Int16 iItemBranchId;
        public Int16 iLang;
        public Int16 iSort;
        public string lstSIs = "";
        public string lstDepts = "";

        public BCResTermsSetting(eResTermsSettings_LineType_t a_eLineType)
        {
            eLineType = a_eLineType;
        }

        /// <summary>
        /// Casts oOther directly, so comparing with another type throws InvalidCastException. Equal
        /// iSort values compare as 0, which leaves their relative order to the sort.
        /// </summary>
        public int CompareTo(object oOther)
        {
            return iSort.CompareTo(((BCResTermsSetting)oOther).iSort);
        }
    }
}
