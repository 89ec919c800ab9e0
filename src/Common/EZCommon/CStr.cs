/*
 * Static string helpers. They build fixed-width fields (truncated or padded text, integers and
 * signed decimals) and ddMMyy dates, decrypt digits through EzEncryptor, and reorder mixed Hebrew
 * and left-to-right text by reversing its segments.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using GalvaRix;

namespace EZCommon
{
    public static class CStr
    {
        public static string DeCode_CreditCardNo(string sCardNo)
        {
            // Passes 0 as the second argument of DecryptDigits and returns the result unchanged.
            return new EzEncryptor().DecryptDigits(sCardNo, 0);
        }

        public static string Format(string s, int n, string sPad)
        {
            // Zero padding right-aligns and any other pad left-aligns: ("42", 5, "0") gives
            // "00042", while ("ab", 4, " ") gives "ab  ".
            return Format(s, n, sPad, sPad == "0");
        }

        public static string Format(string s, int n, string sPad, bool bRight)
        {
            s = s ?? "";
            // Longer text is cut to its first n characters, so the result is exactly n characters
            // long; null counts as empty.
            if (s.Length >= n)
            {
                return s.Substring(0, n);
            }
            return bRight ? s.PadLeft(n, sPad[0]) : s.PadRight(n, sPad[0]);
        }

        public static string Format(int iValue, int n, string sPad)
        {
            return Format(iValue.ToString(CultureInfo.InvariantCulture), n, sPad, true);
        }

        public static string Format(decimal cValue, int n, int iDecimals)
        {
            // Math.Round uses banker's rounding, so 2.345 at 2 decimals becomes 2.34. The sign is
            // added after padding, so -3.456 with n 7 and 2 decimals gives "-003.46". Values
            // longer than n are not cut.
            string s = Math.Abs(Math.Round(cValue, iDecimals)).ToString("F" + iDecimals, CultureInfo.InvariantCulture);
            return cValue < 0 ? "-" + s.PadLeft(n - 1, '0') : s.PadLeft(n, '0');
        }

        public static string FormatDate_DDMMYY(DateTime dt)
        {
            return dt.ToString("ddMMyy", CultureInfo.InvariantCulture);
        }

        public static string ReverseHeb(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return "";
            }
            // Splits s into segments and reverses their order. A segment that starts at a
            // non-Hebrew letter or digit runs to the last such character before the next Hebrew
            // one, keeping spaces inside it; every other character is a segment of its own. So a
            // Hebrew word, a space and "abc 12" become "abc 12", the space, then the Hebrew
            // letters reversed.
            List<string> lstParts = new List<string>();
            int i = 0;
            while (i < s.Length)
            {
                int iEnd = i;
                if (IsLeftToRight(s[i]))
                {
                    for (int j = i; j < s.Length && !IsHebrew(s[j]); j++)
                    {
                        if (IsLeftToRight(s[j]))
                        {
                            iEnd = j;
                        }
                    }
                }
                lstParts.Add(s.Substring(i, iEnd - i + 1));
                i = iEnd + 1;
            }
            lstParts.Reverse();
            return string.Concat(lstParts);
        }

        private static bool IsHebrew(char ch)
        {
            // The Unicode Hebrew block, U+0590 to U+05FF.
            return ch >= '\u0590' && ch <= '\u05FF';
        }

        private static bool IsLeftToRight(char ch)
        {
            return char.IsLetterOrDigit(ch) && !IsHebrew(ch);
        }
    }
}
