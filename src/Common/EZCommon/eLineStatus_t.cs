/*
 * A single line status code, Closed, with value 1.
 */
namespace EZCommon
{
    public enum eLineStatus_t
    {
        Closed = 1
    }
}
