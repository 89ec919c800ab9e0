/*
 * Terms-setting line of type HeaderPicture that carries an image path.
 */
namespace EZCommon
{
    public class CResTermsSetting_HeaderPicture : BCResTermsSetting
    {
        public string sPath = "";

        public CResTermsSetting_HeaderPicture() : base(eResTermsSettings_LineType_t.HeaderPicture)
        {
        }
    }
}
