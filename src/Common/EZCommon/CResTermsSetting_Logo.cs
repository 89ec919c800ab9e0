/*
 * Logo terms-setting line with a style, a width (default 100) and a take-from-site flag, filled
 * from two stored strings.
 */
using System;

namespace EZCommon
{
    public class CResTermsSetting_Logo : CResTermsSetting_IMG
    {
        public eResTermsSettings_Style_t Style;
        public int Width = 100;
        public bool bLogo_TakeFromSite;

        public CResTermsSetting_Logo() : base(eResTermsSettings_LineType_t.Logo)
        {
        }

        public void Fill(string sValue_0, string sValue_1)
        {
            LocalPath = sValue_0;
            // sValue_1 holds the style, width and flag separated by '^', so "2^150^True" sets
            // Style 2, Width 150 and the flag. A missing or unparsable part leaves Style or Width
            // unchanged, and the flag needs exactly "True".
            string[] aValues = sValue_1.Split('^');
            int iValue;
            if (int.TryParse(aValues[0], out iValue))
            {
                Style = (eResTermsSettings_Style_t)iValue;
            }
            if (aValues.Length > 1 && int.TryParse(aValues[1], out iValue))
            {
                Width = iValue;
            }
            bLogo_TakeFromSite = aValues.Length > 2 && aValues[2] == true.ToString();
        }
    }
}
