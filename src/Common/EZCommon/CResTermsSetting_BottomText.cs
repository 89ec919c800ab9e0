/*
 * Terms-setting line of type BottomText that carries a text value.
 */
namespace EZCommon
{
    public class CResTermsSetting_BottomText : BCResTermsSetting
    {
        public string sValue = "";

        public CResTermsSetting_BottomText() : base(eResTermsSettings_LineType_t.BottomText)
        {
        }
    }
}
