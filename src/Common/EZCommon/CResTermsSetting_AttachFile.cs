/*
 * Terms-setting line of type AttachFile that carries a file path.
 */
namespace EZCommon
{
    public class CResTermsSetting_AttachFile : BCResTermsSetting
    {
        public string sPath = "";

        public CResTermsSetting_AttachFile() : base(eResTermsSettings_LineType_t.AttachFile)
        {
        }
    }
}
