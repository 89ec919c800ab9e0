/*
 * Image terms-setting line whose line type is chosen by the caller or subclass.
 */
namespace EZCommon
{
    public class CResTermsSetting_IMG : BCResTermsSetting
    {
        public string LocalPath = "";

        public CResTermsSetting_IMG(eResTermsSettings_LineType_t a_eLineType) : base(a_eLineType)
        {
        }
    }
}
