/*
 * Line display option codes 0 to 2, with None as zero.
 */
namespace EZCommon
{
    public enum eCStat2_Show_Line_Status
    {
        None = 0,
        ShowConfirmedToRequest = 1,
        ShowWaiting = 2
    }
}
