/*
 * Two status codes, 4 and 5; no lower values are defined.
 */
namespace EZCommon
{
    public enum eRoomReceptionStatus_t
    {
        RecIn_Customer_Smoke = 4,
        RecIn_Customer_noSmoke = 5
    }
}
