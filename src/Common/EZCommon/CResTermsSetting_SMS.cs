/*
 * Terms-setting line of type SMS that holds a text value.
 */
namespace EZCommon
{
    public class CResTermsSetting_SMS : BCResTermsSetting
    {
        public string sValue = "";

        public CResTermsSetting_SMS() : base(eResTermsSettings_LineType_t.SMS)
        {
        }
    }
}
