using GalvaRix;

namespace EZCommon
{
    public static class CStr
    {
        public static string DeCode_CreditCardNo(string sCardNo)
        {
            return new EzEncryptor().DecryptDigits(sCardNo, 0);
        }
    }
}
