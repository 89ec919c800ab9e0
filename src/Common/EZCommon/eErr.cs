/*
 * Error codes 1 to 5; none uses 0, which GeneralResponse.bStatus treats as success.
 */
namespace EZCommon
{
    public enum eErr
    {
        NoRoomId = 1,
        Not_CheckIn_FutureDate = 2,
        Not_CheckOut_FutureDate = 3,
        FailedGen = 4,
        ActionFailed = 5
    }
}
