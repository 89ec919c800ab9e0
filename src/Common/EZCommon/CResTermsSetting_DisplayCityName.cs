/*
 * Terms-setting line of type DisplayCityName that carries a text value.
 */
namespace EZCommon
{
    public class CResTermsSetting_DisplayCityName : BCResTermsSetting
    {
        public string sValue = "";

        public CResTermsSetting_DisplayCityName() : base(eResTermsSettings_LineType_t.DisplayCityName)
        {
        }
    }
}
