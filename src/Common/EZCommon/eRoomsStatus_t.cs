/*
 * Two room status codes, 1 and 2; zero is not defined.
 */
namespace EZCommon
{
    public enum eRoomsStatus_t
    {
        CheckedIn_inProgress = 1,
        CheckedOut = 2
    }
}
