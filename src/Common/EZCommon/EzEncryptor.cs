/*
 * Turns a string of decimal digits into characters of a fixed alphabet and back, shifting each
 * digit by a salt. The full pair of methods uses a 36-character alphabet and the soft pair a
 * 10-character one. Every method first reduces the salt with ToSalt, so encrypting and decrypting
 * with the same salt agree. A negative salt makes any method return an empty string. Decryption
 * also returns an empty string when a character cannot be mapped back to a digit.
 */
using System;

namespace GalvaRix
{
    /// <summary>
    /// Encrypts digits only.
    /// </summary>
    public class EzEncryptor
    {
        /// <summary>
        /// Each digit d becomes the alphabet character at position d + Salt, wrapping to 0 past the
        /// end; with 36 positions and Salt 2, digit 7 maps to position 9. A non-digit character
        /// makes Convert.ToInt16 throw a FormatException, and an empty Text gives an empty result.
        /// </summary>
        public string EncryptDigits(string Text, int Salt)
        {
            if (Salt < 0)
            {
                return string.Empty;
            }

            string Numbers = "8QC6RFXH7J2LM5WPBESTUVOGYZ1K34NDIA90";
            Salt = ToSalt(Salt, Numbers.Length);
            string sResult = string.Empty;
            for (int i = 0; i < Text.Length; i++)
            {
                int inPos = Convert.ToInt16(Text[i].ToString());
                for (int j = 0; j < Salt; j++)
                {
                    inPos++;
                    if (inPos >= Numbers.Length)
                    {
                        inPos = 0;
                    }
                }
                sResult += Numbers[inPos].ToString();
            }
            return sResult;
        }

        /// <summary>
        /// Inverts EncryptDigits by starting at position Salt, stepping forward with wrap-around
        /// and counting steps until the character matches; the count is the digit. Only ten
        /// positions are tried, so any character encryption could not have produced ends the whole
        /// call with an empty string.
        /// </summary>
        public string DecryptDigits(string Code, int Salt)
        {
            if (Salt < 0)
            {
                return string.Empty;
            }

            string Numbers = "8QC6RFXH7J2LM5WPBESTUVOGYZ1K34NDIA90";
            Salt = ToSalt(Salt, Numbers.Length);
            string sResult = string.Empty;
            for (int i = 0; i < Code.Length; i++)
            {
                string s = Code[i].ToString();
                int CurrPos = Salt;
                int RealValue = 0;
                while (true)
                {
                    if (RealValue > 9)
                    {
                        return string.Empty;
                    }
                    if (CurrPos >= Numbers.Length)
                    {
                        CurrPos = 0;
                    }
                    string st = Numbers[CurrPos].ToString();
                    if (s == st)
                    {
                        break;
                    }
                    CurrPos++;
                    RealValue++;
                }
                sResult += RealValue.ToString();
            }
            return sResult;
        }

        public string SoftlyEncryptDigits(string Text, int Salt)
        {
            if (Salt < 0)
            {
                return string.Empty;
            }

            string Numbers = "8672513490";
            Salt = ToSalt(Salt, Numbers.Length);
            string sResult = string.Empty;
            for (int i = 0; i < Text.Length; i++)
            {
                int inPos = Convert.ToInt16(Text[i].ToString());
                // With 10 positions and Salt 2, digit 9 steps to 10, wraps to 0, then moves on to
                // 1.
                for (int j = 0; j < Salt; j++)
                {
                    inPos++;
                    if (inPos >= Numbers.Length)
                    {
                        inPos = 0;
                    }
                }
                sResult += Numbers[inPos].ToString();
            }
            return sResult;
        }

        public string SoftlyDecryptDigits(string Code, int Salt)
        {
            if (Salt < 0)
            {
                return string.Empty;
            }

            string Numbers = "8672513490";
            Salt = ToSalt(Salt, Numbers.Length);
            string sResult = string.Empty;
            for (int i = 0; i < Code.Length; i++)
            {
                string s = Code[i].ToString();
                int CurrPos = Salt;
                int RealValue = 0;
                while (true)
                {
                    if (RealValue > 9)
                    {
                        return string.Empty;
                    }
                    if (CurrPos >= Numbers.Length)
                    {
                        CurrPos = 0;
                    }
                    string st = Numbers[CurrPos].ToString();
                    if (s == st)
                    {
                        break;
                    }
                    CurrPos++;
                    RealValue++;
                }
                sResult += RealValue.ToString();
            }
            return sResult;
        }

        /// <summary>
        /// Repeatedly divides the salt by the length until it is below the length. With length 36,
        /// Salt 100 becomes 2 and Salt 40 becomes 1; with length 10, Salt 25 becomes 2. Salt 0
        /// leaves each digit at its own position.
        /// </summary>
        private int ToSalt(int Salt, int Length)
        {
            while (Salt >= Length)
            {
                Salt = Salt / Length;
            }
            return Salt;
        }
    }
}
