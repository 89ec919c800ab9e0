/*
 * Terms-setting line of type WebSiteAddress that carries a text value.
 */
namespace EZCommon
{
    public class CResTermsSetting_WebSiteAddress : BCResTermsSetting
    {
        public string sValue = "";

        public CResTermsSetting_WebSiteAddress() : base(eResTermsSettings_LineType_t.WebSiteAddress)
        {
        }
    }
}
