/*
 * Terms-setting line of type ImgLink that carries a link and an image URL.
 */
namespace EZCommon
{
    public class CResTermsSetting_ImgLink : BCResTermsSetting
    {
        public string LnkUrl = "";
        public string ImageUrl = "";

        public CResTermsSetting_ImgLink() : base(eResTermsSettings_LineType_t.ImgLink)
        {
        }
    }
}
