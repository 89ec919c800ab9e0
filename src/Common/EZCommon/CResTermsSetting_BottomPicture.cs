/*
 * Terms-setting line of type BottomPicture that carries an image path.
 */
namespace EZCommon
{
    public class CResTermsSetting_BottomPicture : BCResTermsSetting
    {
        public string sPath = "";

        public CResTermsSetting_BottomPicture() : base(eResTermsSettings_LineType_t.BottomPicture)
        {
        }
    }
}
