/*
 * Terms-setting line of type Text that carries a header and a body.
 */
namespace EZCommon
{
    public class CResTermsSetting_ResTermText : BCResTermsSetting
    {
        public string sHeader = "";
        public string sBody = "";

        public CResTermsSetting_ResTermText() : base(eResTermsSettings_LineType_t.Text)
        {
        }
    }
}
