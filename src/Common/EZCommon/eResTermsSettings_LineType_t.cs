/*
 * Terms line type codes 0 to 10 plus aliases: CalcTable shares 0 with Text, ResForm shares 2 with
 * Logo, PictureLink shares 4 with ImgLink, and Id8_WebSiteAddress shares 8 with WebSiteAddress. A
 * second enum gives the alignment codes 0 to 2.
 */
namespace EZCommon
{
    public enum eResTermsSettings_LineType_t
    {
        Text = 0,
        BottomText = 1,
        Logo = 2,
        AttachFile = 3,
        ImgLink = 4,
        BottomPicture = 5,
        HeaderPicture = 6,
        DisplayCityName = 7,
        WebSiteAddress = 8,
        DisplayName = 9,
        SMS = 10,
        CalcTable = Text,
        ResForm = Logo,
        PictureLink = ImgLink,
        Id8_WebSiteAddress = WebSiteAddress
    }

    public enum eResTermsSettings_Style_t
    {
        Left = 0,
        RightCorner = 1,
        Center = 2
    }
}
