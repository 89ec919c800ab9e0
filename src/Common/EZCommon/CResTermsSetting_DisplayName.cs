/*
 * Terms-setting line of type DisplayName that carries a text value.
 */
namespace EZCommon
{
    public class CResTermsSetting_DisplayName : BCResTermsSetting
    {
        public string sValue = "";

        public CResTermsSetting_DisplayName() : base(eResTermsSettings_LineType_t.DisplayName)
        {
        }
    }
}
